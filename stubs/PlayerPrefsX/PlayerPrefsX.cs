// Stand-in for PlayerPrefsX (the community helper that stores more types in Unity's PlayerPrefs),
// which no registry serves. A bool is kept as the int 1 or 0 under the same key in
// UnityEngine.PlayerPrefs, so PlayerPrefs.HasKey sees it. Called members only.
using UnityEngine;

public static class PlayerPrefsX
{
    public static bool GetBool(string name)
    {
        return PlayerPrefs.GetInt(name) == 1;
    }

    public static void SetBool(string name, bool value)
    {
        PlayerPrefs.SetInt(name, value ? 1 : 0);
    }
}
