/*
 * Describes emotes by array position. An emote id is an index into emotes, and the three getters
 * return that entry's name, icon or audio event; an id outside the array throws.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Emote Tuning", menuName = "Tuning/Emote")]
public class EmoteTuning : ScriptableObject
{
    public SerializableEmoteTuning[] emotes;

    public string GetName(int emoteID)
    {
        return emotes[emoteID].emoteName;
    }

    public Sprite GetSprite(int emoteID)
    {
        return emotes[emoteID].icon;
    }

    public FMODEventWrapper GetAudioEvent(int emoteID)
    {
        return emotes[emoteID].audioEvent;
    }

    [Serializable]
    public class SerializableEmoteTuning
    {
        public string emoteName = "";             
        public Sprite icon;
        public FMODEventWrapper audioEvent;
    }
}
