/*
 * Keeps a list of id and English text pairs and serves them by id through a lookup that is rebuilt
 * after each deserialization.
 */
using UnityEngine;
using Malee;
using dortelor.tech;
using System;

[CreateAssetMenu(fileName = "New Localization Tuning", menuName = "Tuning/Loc")]
public class LocalizationTuning : ScriptableObject, ISerializationCallbackReceiver
{
    [Serializable] public class EntryList : ReorderableArray<Entry> { }

    [Reorderable(elementNameProperty = "id")]
    [SerializeField]
    EntryList strings;

    hhDictionary<string, Entry> textbible = new hhDictionary<string, Entry>();

    public void OnBeforeSerialize()
    {
    }

    /// <summary>
    /// When ids repeat, only the first entry in list order is kept.
    /// </summary>
    public void OnAfterDeserialize()
    {
        textbible.Clear();
        foreach (var entry in strings)
        {
            if (!textbible.ContainsKey(entry.id))
            {
                textbible.Add(entry.id, entry);
            }
        }
    }

    [Serializable]
    public class Entry
    {
        [SerializeField]
        public string id;

        [SerializeField]
        [Multiline]
        public string english;
    }

    public Entry Get(string id)
    {
        Entry entry;

        // A missing id yields a new entry whose text is the id in angle brackets, so "title" shows
        // as "<title>". The new entry is stored, so later calls return it until the next rebuild
        // clears the lookup.
        if(!textbible.TryGetValue(id, out entry))
        {
            entry = new Entry { id = id, english = string.Format("<{0}>", id) };
            textbible.Add(id, entry);
        }

        return entry;
    }
}
