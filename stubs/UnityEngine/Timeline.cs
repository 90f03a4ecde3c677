// Stand-in for UnityEngine.Timeline (tracks of clips that build playable graphs), which no registry
// serves. A track keeps its clips; CreatePlayable builds the track as Timeline does: first its mixer
// (CreateTrackMixer, with one input per clip), then each clip's playable, connected as the mixer's
// inputs in clip order. Members that the game does not call but a test needs are marked so.
// Called members only.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type) { }
    }

    /// <summary>A span of a track (times in seconds) and the asset that plays in it.</summary>
    [Serializable]
    public class TimelineClip
    {
        [SerializeField] private Object m_Asset;
        [SerializeField] private double m_Start;
        [SerializeField] private double m_Duration = 5;

        public Object asset
        {
            get { return m_Asset; }
            set { m_Asset = value; }
        }

        /// <summary>Not called by the game.</summary>
        public double start
        {
            get { return m_Start; }
            set { m_Start = value; }
        }

        /// <summary>Not called by the game.</summary>
        public double duration
        {
            get { return m_Duration; }
            set { m_Duration = value; }
        }

        public double end
        {
            get { return m_Start + m_Duration; }
        }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips()
        {
            return m_Clips;
        }

        /// <summary>Not called by the game: adds a clip (at 0, 5 s long) playing a new T.</summary>
        public TimelineClip CreateClip<T>() where T : PlayableAsset
        {
            var clip = new TimelineClip { asset = ScriptableObject.CreateInstance<T>() };
            m_Clips.Add(clip);
            return clip;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            return Playable.Create(graph, inputCount);
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            Playable mixer = CreateTrackMixer(graph, owner, m_Clips.Count);
            for (int i = 0; i < m_Clips.Count; i++)
            {
                var asset = m_Clips[i].asset as PlayableAsset;
                if (asset != null)
                {
                    graph.Connect(asset.CreatePlayable(graph, owner), 0, mixer, i);
                }
            }
            return mixer;
        }
    }
}
