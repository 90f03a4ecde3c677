// Stand-in for UnityEngine.Playables (the playable graph that Timeline builds and evaluates), which
// no registry serves. A graph is plain memory: each playable keeps its behaviour, its inputs and
// its local time; nothing evaluates the graph on its own, so a test (or the host) sets the times
// and calls a behaviour's ProcessFrame. A root is a playable that is no other's input, in creation
// order. Members that the game does not call but a test needs to build a graph are marked so.
// Called members only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Playables
{
    public struct FrameData { }

    public class PlayableBehaviour
    {
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
    }

    internal sealed class PlayableNode
    {
        internal GraphState graph;
        internal PlayableBehaviour behaviour;
        internal readonly List<PlayableNode> inputs = new List<PlayableNode>();
        internal PlayableNode output;
        internal double time;

        internal static PlayableNode Create(PlayableGraph graph, int inputCount, PlayableBehaviour behaviour)
        {
            var node = new PlayableNode { graph = graph.state, behaviour = behaviour };
            node.inputs.AddRange(new PlayableNode[inputCount]);
            graph.state.nodes.Add(node);
            return node;
        }
    }

    internal sealed class GraphState
    {
        internal readonly List<PlayableNode> nodes = new List<PlayableNode>();
    }

    public struct PlayableGraph
    {
        internal GraphState state;

        /// <summary>Not called by the game: a new, empty graph.</summary>
        public static PlayableGraph Create()
        {
            return new PlayableGraph { state = new GraphState() };
        }

        public Playable GetRootPlayable(int index)
        {
            return new Playable { node = state.nodes.Where(n => n.output == null).ElementAt(index) };
        }

        /// <summary>Not called by the game: makes source the input destinationInputPort of
        /// destination (sourceOutputPort is 0: a playable has one output).</summary>
        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            if (source.node.output != null || destination.node.inputs[destinationInputPort] != null)
            {
                return false;
            }
            destination.node.inputs[destinationInputPort] = source.node;
            source.node.output = destination.node;
            return true;
        }
    }

    public struct Playable
    {
        internal PlayableNode node;

        /// <summary>Not called by the game: a playable without behaviour, with inputCount empty inputs.</summary>
        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new Playable { node = PlayableNode.Create(graph, inputCount, null) };
        }

        public PlayableGraph GetGraph()
        {
            return new PlayableGraph { state = node.graph };
        }

        public int GetInputCount()
        {
            return node.inputs.Count;
        }

        public Playable GetInput(int inputPort)
        {
            return new Playable { node = node.inputs[inputPort] };
        }

        public double GetTime()
        {
            return node.time;
        }

        /// <summary>Not called by the game: sets the local time.</summary>
        public void SetTime(double value)
        {
            node.time = value;
        }
    }

    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        internal PlayableNode node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return new ScriptPlayable<T> { node = PlayableNode.Create(graph, inputCount, new T()) };
        }

        public T GetBehaviour()
        {
            return (T)node.behaviour;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable { node = playable.node };
        }

        /// <summary>Throws InvalidCastException unless the playable's behaviour is a T.</summary>
        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.node == null || !(playable.node.behaviour is T))
            {
                throw new InvalidCastException("The playable's behaviour is not a " + typeof(T).Name);
            }
            return new ScriptPlayable<T> { node = playable.node };
        }
    }

    /// <summary>An asset that makes playables (a clip's content or a track).</summary>
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    /// <summary>Plays a timeline; it keeps which object each track is bound to.</summary>
    public class PlayableDirector : Behaviour
    {
        [Serializable]
        private struct Binding
        {
            public Object key;
            public Object value;
        }

        [SerializeField] private List<Binding> m_SceneBindings = new List<Binding>();

        public Object GetGenericBinding(Object key)
        {
            return m_SceneBindings.FirstOrDefault(b => b.key == key).value;
        }

        /// <summary>Not called by the game: binds a track to an object.</summary>
        public void SetGenericBinding(Object key, Object value)
        {
            m_SceneBindings.RemoveAll(b => b.key == key);
            m_SceneBindings.Add(new Binding { key = key, value = value });
        }
    }
}
