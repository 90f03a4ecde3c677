// Stand-in for Unity's player loop, which no registry serves: it keeps the scene's objects, sends
// Unity's messages (found by reflection, private or not, most-derived first), advances frames
// (Time, Starts, Updates, the coroutine and tween loops, LateUpdates, then the end-of-frame work:
// Destroy and LoadScene) and loads scenes through builders that the host registers. The host and
// the tests drive it; the game's code never calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<string, MethodInfo> _messages = new Dictionary<string, MethodInfo>();
        private static string _pendingScene;

        internal static string activeScene = "";

        // The coroutine and tween stand-ins hook into the frame here, after the Updates.
        internal static event Action CoroutineUpdate;
        internal static event Action TweenUpdate;
        // Raised by DestroyAll: what runs beside the objects (coroutines, tweens) ends with them.
        internal static event Action Cleared;

        public static int frameCount { get; private set; }

        /// <summary>Registers the builder that creates a scene's root objects.</summary>
        public static void RegisterScene(string name, Action build)
        {
            _sceneBuilders[name] = build;
        }

        /// <summary>
        /// Replaces the scene at once (the player's first scene; LoadScene waits for the end of the
        /// frame). Objects made by beforeSceneLoad (the BeforeSceneLoad methods) join the new scene.
        /// </summary>
        public static void LoadSceneNow(string name, Action beforeSceneLoad = null)
        {
            foreach (GameObject go in Roots().Where(g => !g.keepOnLoad).ToList())
            {
                DestroyNow(go);
            }
            activeScene = name;
            beforeSceneLoad?.Invoke();
            Action build;
            if (!_sceneBuilders.TryGetValue(name, out build))
            {
                throw new ArgumentException("Scene '" + name + "' has no builder");
            }
            build();
        }

        internal static void RequestScene(string name)
        {
            _pendingScene = name;
        }

        /// <summary>Advances one frame by the given game time.</summary>
        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.Advance(deltaTime);
            // One walk of the tree serves the frame: what a Start or an Update makes this frame is
            // not started, so it waits for the next frame anyway.
            List<Component> behaviours = Behaviours();
            foreach (Component c in behaviours)
            {
                if (!c.started && c.awoken && ((Behaviour)c).isActiveAndEnabled && !c.destroyed)
                {
                    c.started = true;
                    Send(c, "Start");
                }
            }
            foreach (Component c in behaviours)
            {
                if (c.started && ((Behaviour)c).isActiveAndEnabled && !c.destroyed)
                {
                    Send(c, "Update");
                }
            }
            CoroutineUpdate?.Invoke();
            TweenUpdate?.Invoke();
            foreach (Component c in behaviours)
            {
                if (c.started && ((Behaviour)c).isActiveAndEnabled && !c.destroyed)
                {
                    Send(c, "LateUpdate");
                }
            }
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            Input.EndFrame();
            foreach (var pending in _destroyQueue.ToList())
            {
                if (pending.Value <= Time.time)
                {
                    _destroyQueue.Remove(pending);
                    DestroyNow(pending.Key);
                }
            }
            if (_pendingScene != null)
            {
                string scene = _pendingScene;
                _pendingScene = null;
                LoadSceneNow(scene);
            }
        }

        /// <summary>Sends a message (OnApplicationPause, OnApplicationQuit, ...) to every live script.</summary>
        public static void SendToAll(string message, params object[] args)
        {
            foreach (Component c in Behaviours())
            {
                if (!c.destroyed && c.awoken)
                {
                    Send(c, message, args);
                }
            }
        }

        /// <summary>Destroys every object at once, as the player does when it quits.</summary>
        public static void DestroyAll()
        {
            foreach (GameObject go in Roots().ToList())
            {
                DestroyNow(go);
            }
            _objects.Clear();
            _destroyQueue.Clear();
            _pendingScene = null;
            Cleared?.Invoke();
        }

        internal static void Register(GameObject go)
        {
            go.sceneName = activeScene;
            _objects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return _objects.Where(go => !go.destroyed).ToList();
        }

        internal static IEnumerable<GameObject> Roots()
        {
            return SceneObjects().Where(go => go.transform.parent == null);
        }

        private static List<Component> Behaviours()
        {
            var list = new List<Component>();
            foreach (GameObject root in Roots())
            {
                CollectBehaviours(root, list);
            }
            return list;
        }

        private static void CollectBehaviours(GameObject go, List<Component> list)
        {
            list.AddRange(go.components.Where(c => c is MonoBehaviour));
            foreach (Transform child in go.transform.children.ToList())
            {
                CollectBehaviours(child.gameObject, list);
            }
        }

        internal static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            var b = c as Behaviour;
            if (b != null && b.enabled && !c.enabledSent && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                c.enabledSent = true;
                Send(c, "OnEnable");
            }
        }

        /// <summary>Awake and OnEnable for a tree that has just become active, in tree order.</summary>
        internal static void AwakenTree(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToList())
            {
                Awaken(c);
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                AwakenTree(child.gameObject);
            }
        }

        private static void DisableTree(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c.enabledSent)
                {
                    c.enabledSent = false;
                    Send(c, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                DisableTree(child.gameObject);
            }
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (nowActive)
            {
                AwakenTree(go);
            }
            else
            {
                DisableTree(go);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Awaken(b);
            }
            else if (b.enabledSent)
            {
                b.enabledSent = false;
                Send(b, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.IsNull(obj))
            {
                _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToList())
                {
                    DestroyComponent(c);
                }
                go.transform.SetParent(null, false);
                go.destroyed = true;
                _objects.Remove(go);
                return;
            }
            var comp = obj as Component;
            if (comp != null)
            {
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
                return;
            }
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.enabledSent)
            {
                c.enabledSent = false;
                Send(c, "OnDisable");
            }
            if (c.awoken)
            {
                Send(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>
        /// Calls a Unity message on an object; like Unity, an exception is logged and the loop goes
        /// on.
        /// </summary>
        public static void Send(object target, string message, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                object[] callArgs = m.GetParameters().Length == 0 ? null : args;
                m.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            string key = type.FullName + ":" + message;
            MethodInfo found;
            if (_messages.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == message && !mi.IsGenericMethod && mi.GetParameters().Length <= 1);
            }
            _messages[key] = found;
            return found;
        }
    }
}
