// Stand-in for the Timeline part of FMOD's Unity integration (FMODEventPlayable, the clip asset of
// the game's FMODEventTrack, and FMODEventPlayableBehavior, its playable's behaviour), which no
// registry serves. The behaviour plays the clip's event while the timeline time is inside the clip
// ([start, end)): it starts an instance on entering and stops and releases it on leaving.
// Called members only.
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class FMODEventPlayable : PlayableAsset
{
    [EventRef]
    public string eventName = "";

    /// <summary>Set by the track's mixer: the object the track is bound to, and this asset's clip.</summary>
    public GameObject TrackTargetObject { get; set; }
    public TimelineClip OwningClip { get; set; }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<FMODEventPlayableBehavior>.Create(graph);
        FMODEventPlayableBehavior behaviour = playable.GetBehaviour();
        behaviour.eventName = eventName;
        behaviour.OwningClip = OwningClip;
        return playable;
    }
}

public class FMODEventPlayableBehavior : PlayableBehaviour
{
    public string eventName;
    public TimelineClip OwningClip;

    private EventInstance instance;

    public void UpdateBehaviour(float time)
    {
        bool inside = OwningClip != null && time >= OwningClip.start && time < OwningClip.end;
        if (inside && !instance.isValid() && !string.IsNullOrEmpty(eventName))
        {
            RuntimeManager.GetEventDescription(eventName).createInstance(out instance);
            instance.start();
        }
        else if (!inside && instance.isValid())
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
            instance.release();
            instance.clearHandle();
        }
    }
}
