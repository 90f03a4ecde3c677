// Stand-in for UnityEngine.GameObject (an object of a scene, holding components), which no
// registry serves. AddComponent runs Awake and OnEnable at once on an active object; SetActive
// sends OnEnable/OnDisable through the tree (Engine). Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        // A prefab asset (a loaded view) or an object under construction gets no messages.
        internal bool isAsset;
        internal string sceneName;
        private bool _activeSelf = true;
        private Transform _transform;

        /// <summary>
        /// Here tag is a plain field, so any string can be set. In Unity, tag is a property whose
        /// setter throws for a tag that is not defined.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            _transform = new Transform();
            _transform.Attach(this);
            components.Add(_transform);
            if (!asset)
            {
                Engine.Register(this);
            }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Scene scene
        {
            get { return new Scene(sceneName); }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform p = _transform.parent;
                return _activeSelf && !isAsset && !destroyed && (p == null || p.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (value == _activeSelf)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (wasActive != activeInHierarchy)
            {
                Engine.ActiveChanged(this, !wasActive);
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return AddComponent(componentType, true);
        }

        // Clones and views list every component themselves, so they add no required ones.
        internal Component AddComponent(Type componentType, bool addRequired)
        {
            // This stub adds only m_Type0 of each RequireComponent. Unity also adds the second and
            // third types that the attribute can name.
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (addRequired && GetComponent(r.m_Type0) == null)
                {
                    AddComponent(r.m_Type0);
                }
            }
            Component c = Serializer.Construct(componentType) as Component;
            if (c is Transform)
            {
                // A RectTransform takes the place of the plain Transform, keeping its place in the tree.
                ((Transform)c).ReplaceOf(_transform);
                components[components.IndexOf(_transform)] = c;
                _transform = (Transform)c;
                return c;
            }
            c.Attach(this);
            components.Add(c);
            if (activeInHierarchy)
            {
                Engine.Awaken(c);
            }
            return c;
        }

        internal void SetTransform(Transform t)
        {
            _transform = t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T && !c.destroyed)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.isAsset)
            {
                return;
            }
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children.ToList())
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            // The walk up the parents here ignores whether objects are active. Unity's
            // GetComponentInParent skips inactive objects unless includeInactive is set.
            for (Transform t = _transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // This stub matches only whole names. Unity treats a name that contains '/' as a path
            // down the hierarchy.
            return Engine.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
    }
}
