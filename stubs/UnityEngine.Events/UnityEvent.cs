// Stand-in for UnityEngine.Events (Unity's serializable callbacks), which no registry serves.
// An event keeps two lists, as in Unity: the persistent calls that the editor wires (a view writes
// them: "onClick": {"m_PersistentCalls": [{"target": {"$ref": "screen"}, "method": "OnOk"}]}),
// serialized, so Instantiate points their targets at the clone; and the runtime listeners of
// AddListener, which a clone does not keep. Invoke calls the persistent ones first, in order, then
// the runtime ones. Called members only.
#pragma warning disable 0649 // serialized fields: set by the serializer
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Object = UnityEngine.Object;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // How a persistent call takes its argument. Auto: a static argument given in the view (object
    // or string), else the event's own arguments when the method takes them, else none, else the
    // static argument of the method's one parameter type. A view writes "mode": "Static" for a
    // static int/float/bool argument that the event's own arguments would otherwise fill.
    internal enum PersistentCallMode
    {
        Auto,
        Void,
        Dynamic,
        Static
    }

    /// <summary>
    /// A public method of an engine object (an instance method, or a static one of its type, as
    /// Unity's runtime finds it), with its static argument when it takes one.
    /// </summary>
    [Serializable]
    internal sealed class PersistentCall
    {
        [SerializeField] private Object m_Target;
        [SerializeField] private string m_Method;
        [SerializeField] private PersistentCallMode m_Mode;
        [SerializeField] private Object m_ObjectArgument;
        [SerializeField] private string m_StringArgument;
        [SerializeField] private int m_IntArgument;
        [SerializeField] private float m_FloatArgument;
        [SerializeField] private bool m_BoolArgument;

        internal void Invoke(object[] eventArgs)
        {
            // A call whose target is gone is skipped, as in Unity.
            if (m_Target == null || string.IsNullOrEmpty(m_Method))
            {
                return;
            }
            MethodInfo[] methods = m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public)
                .Where(m => m.Name == m_Method && !m.IsGenericMethod).ToArray();
            MethodInfo method = null;
            object[] args = null;
            PersistentCallMode mode = m_Mode;
            if (mode == PersistentCallMode.Auto && (m_ObjectArgument != null || !string.IsNullOrEmpty(m_StringArgument)))
            {
                mode = PersistentCallMode.Static;
            }
            if (mode == PersistentCallMode.Auto || mode == PersistentCallMode.Dynamic)
            {
                method = methods.FirstOrDefault(m => eventArgs.Length > 0 && Accepts(m, eventArgs));
                args = eventArgs;
            }
            if (method == null && (mode == PersistentCallMode.Auto || mode == PersistentCallMode.Void))
            {
                method = methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                args = null;
            }
            if (method == null && (mode == PersistentCallMode.Auto || mode == PersistentCallMode.Static))
            {
                method = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && StaticArgument(m.GetParameters()[0].ParameterType, out args));
            }
            if (method == null)
            {
                Debug.LogError(string.Format("{0} has no public method {1} that this call can invoke", m_Target.GetType().Name, m_Method));
                return;
            }
            try
            {
                method.Invoke(m_Target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static bool Accepts(MethodInfo m, object[] eventArgs)
        {
            ParameterInfo[] ps = m.GetParameters();
            return ps.Length == eventArgs.Length && ps.Select((p, i) => eventArgs[i] == null
                ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(eventArgs[i])).All(ok => ok);
        }

        private bool StaticArgument(Type type, out object[] args)
        {
            object value = type == typeof(string) ? m_StringArgument
                : type == typeof(int) ? m_IntArgument
                : type == typeof(float) ? m_FloatArgument
                : type == typeof(bool) ? (object)m_BoolArgument : null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                // A view may name the GameObject of the component that the method takes.
                var go = m_ObjectArgument as GameObject;
                value = go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : m_ObjectArgument;
                value = value != null && !type.IsInstanceOfType(value) ? null : value;
            }
            else if (value == null && type != typeof(string))
            {
                args = null;
                return false;
            }
            args = new[] { value };
            return true;
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        private readonly List<Delegate> _listeners = new List<Delegate>();

        internal void AddCall(Delegate call)
        {
            _listeners.Add(call);
        }

        internal void RemoveCall(Delegate call)
        {
            _listeners.RemoveAll(call.Equals);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }

        /// <summary>Runs the persistent calls, then gives the runtime listeners (a copy of the list) to run.</summary>
        internal IEnumerable<T> Calls<T>(params object[] args) where T : class
        {
            foreach (PersistentCall call in m_PersistentCalls.ToList())
            {
                call.Invoke(args);
            }
            return _listeners.ToList().Cast<T>();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Calls<UnityAction>())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls<UnityAction<T0>>(arg0))
            {
                call(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in Calls<UnityAction<T0, T1>>(arg0, arg1))
            {
                call(arg0, arg1);
            }
        }
    }
}
