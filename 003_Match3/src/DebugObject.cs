/*
 * Hides its game object at Start when the flag is set; otherwise it leaves the object alone.
 */
using UnityEngine;

public class DebugObject : MonoBehaviour
{
    [SerializeField]
    private bool displayOnlyDuringDebug = true;

    void Start()
    {
        if (displayOnlyDuringDebug)
        {
            gameObject.SetActive(false);
        }
    }
}
