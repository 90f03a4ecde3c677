/*
 * Hidden, obsolete emitter component whose only fields are an FMODAsset, an event path and a
 * start-on-awake flag.
 */
using UnityEngine;

[AddComponentMenu("")]
public class FMOD_StudioEventEmitter : MonoBehaviour
{
    [Header("This component is obsolete. Use FMODUnity.StudioEventEmitter instead")]
    public FMODAsset asset;
    public string path = "";

    public bool startEventOnAwake = true;
}
