/*
 * Maps reward ids to a name, a sprite and a background colour for display. The editable list is
 * copied into an id lookup after each deserialization, and GetRewardVisuals reads only that
 * lookup. This is a separate type from the crate class nested in UIVisualTuning.
 */
using dortelor.tech;
using UnityEngine;
using Malee;
using System;

[CreateAssetMenu(fileName = "New CrateVisual Tuning", menuName = "Tuning/CrateVisual")]
public class CrateVisualTuning : ScriptableObject, ISerializationCallbackReceiver
{
    public void OnAfterDeserialize()
    {
        rewardVisualsById.Clear();
        foreach (RewardVisual r in rewardVisuals)
        {
            rewardVisualsById[r.Id] = r;
        }
    }

    public void OnBeforeSerialize()
    {
    }

    [Serializable] public class RewardVisualList : ReorderableArray<RewardVisual> { }

    [Reorderable]
    public RewardVisualList rewardVisuals;

    private hhDictionary<string, RewardVisual> rewardVisualsById = new hhDictionary<string, RewardVisual>();

    [Serializable]
    public class RewardVisual
    {
        public string Id;
        public string Name;
        public Sprite sprite;
        public Color bgColor = Color.white;
    }

    public RewardVisual GetRewardVisuals(string id)
    {
        return rewardVisualsById[id];
    }
}
