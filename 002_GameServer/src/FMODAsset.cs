/*
 * Serialized Unity asset that stores an FMOD event path and id.
 */
using UnityEngine;

public class FMODAsset : ScriptableObject
{
    public string path;
    public string id;
}
