/*
 * Obsolete component, hidden from the Add Component menu, that holds only plugin paths.
 */
using UnityEngine;

[AddComponentMenu("")]
public class FMOD_Listener : MonoBehaviour
{
    [Header("This component is obsolete. Use FMODUnity.StudioListener instead")]
    public string[] pluginPaths = new string[0];
}
