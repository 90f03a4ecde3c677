/*
 * Timeline track bound to a GameObject. Before it builds its FMODEventMixerBehaviour mixer, it
 * gives each FMODEventPlayable clip the bound object and its owning TimelineClip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(0.066f, 0.134f, 0.244f)]
[TrackClipType(typeof(FMODEventPlayable))]
[TrackBindingType(typeof(GameObject))]
public class FMODEventTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // The as cast yields null when the binding is missing or is not a GameObject, and that
        // null is then handed to the clips.
        GameObject trackBinding = go.GetComponent<PlayableDirector>().GetGenericBinding(this) as GameObject;

        foreach (var clip in GetClips())
        {
            var playable = clip.asset as FMODEventPlayable;
            // Clips whose asset is not an FMODEventPlayable are skipped.
            if (playable)
            {
                playable.TrackTargetObject = trackBinding;
                playable.OwningClip = clip;
            }
        }


        return ScriptPlayable<FMODEventMixerBehaviour>.Create(graph, inputCount);
    }
}
