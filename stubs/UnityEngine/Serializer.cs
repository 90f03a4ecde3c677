// Stand-in for Unity's serializer, which no registry serves. Unity's rules: a field is serialized
// when it is public or [SerializeField], not static, readonly or [NonSerialized], and of a type
// Unity keeps (primitives, enums, strings, engine objects, [Serializable] classes and structs,
// arrays and lists of those). Instantiate copies those fields, pointing references inside the
// cloned tree at the clones; assets and views are filled from JSON by the same rules.
//
// JSON of an asset: {"$type": "GameTuning", "field": value, ...}. A view (a prefab) is a
// GameObject tree: {"$type": "GameObject", "name": ..., "active": true, "tag": ...,
// "components": [{"$type": "BootManager", "$id": "boot", "field": value}], "children": [...]}.
// A reference to an object of the same view is {"$ref": "id"} ("$id" on a component or a
// GameObject); a reference to another asset is {"$asset": "Resources/path"}, and to a component of
// a view, where the field's type does not name it, {"$asset": "Resources/path", "$type": "Name"}.
// A key that names no field sets the public property of that name (the engine's own components).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Finds each type's serialized fields by reflection, caches them per type, and uses that one
    /// list both to copy objects for Instantiate and to fill assets and views from JSON. Clone
    /// first builds a shell of the whole GameObject tree, mapping each original GameObject and
    /// component to its clone, and only then copies fields. That way a reference to an object
    /// inside the tree is pointed at its clone, while a reference to anything outside it is kept as
    /// it is. LoadAsset works the same way for views: ViewShell creates every object and records
    /// its $id before Fill resolves any $ref, so a reference may point forward, or to a parent or a
    /// sibling.
    /// </summary>
    internal static class Serializer
    {
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        [ThreadStatic] private static int _depth;

        /// <summary>
        /// A new object as Unity makes it: its constructor when it has one without arguments, and
        /// every serialized string, array, list or serializable class field that is still null
        /// created empty (to a depth of 7, as Unity stops nesting).
        /// </summary>
        internal static object Construct(Type type)
        {
            object result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            if (_depth < 7 && ElementType(type) == null)
            {
                _depth++;
                try
                {
                    foreach (FieldInfo f in SerializedFields(type))
                    {
                        Type t = f.FieldType;
                        if (f.GetValue(result) == null && !typeof(Object).IsAssignableFrom(t))
                        {
                            f.SetValue(result, t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Construct(t));
                        }
                    }
                }
                finally
                {
                    _depth--;
                }
            }
            return result;
        }

        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (_fields.TryGetValue(type, out fields))
            {
                return fields;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            _fields[type] = fields;
            return fields;
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            Type list = type.GetInterfaces().Concat(new[] { type })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            return list != null && typeof(IList).IsAssignableFrom(type) ? list.GetGenericArguments()[0] : null;
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            Type element = ElementType(t);
            if (element != null)
            {
                return (!t.IsArray || t.GetArrayRank() == 1) && ElementType(element) == null && IsSerializable(element);
            }
            return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                Object copy = (Object)Construct(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                Engine.Send(copy, "OnEnable");
                return copy;
            }
            GameObject root = Shell(go, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            root.name = go.name + "(Clone)";
            foreach (GameObject clone in map.Values.OfType<GameObject>())
            {
                clone.isAsset = false;
                Engine.Register(clone);
            }
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
            }
            Engine.AwakenTree(root);
            return map[original];
        }

        private static GameObject Shell(GameObject original, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name, true);
            clone.tag = original.tag;
            clone.layer = original.layer;
            if (!original.activeSelf)
            {
                clone.SetActive(false);
            }
            map[original] = clone;
            foreach (Component c in original.components)
            {
                map[c] = c is Transform ? (c is RectTransform ? clone.AddComponent<RectTransform>() : clone.transform) : clone.AddComponent(c.GetType(), false);
            }
            foreach (Transform child in original.transform.children)
            {
                GameObject childClone = Shell(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        /// <summary>
        /// Unity calls OnBeforeSerialize on the source object before copying it in Instantiate.
        /// This stub never calls OnBeforeSerialize; it calls only OnAfterDeserialize, on each
        /// target after its fields are set.
        /// </summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
            (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || !IsSerializable(t))
            {
                return value;
            }
            if (t.IsArray)
            {
                var array = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (ElementType(t) != null)
            {
                var list = (IList)Construct(t);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            // The copy keeps the value's runtime type and all of that type's serialized fields.
            // Unity, without SerializeReference, stores a plain serializable class as the field's
            // declared type, so a subclass instance would come back as the base type and lose its
            // extra fields.
            object result = t.IsValueType ? RuntimeHelpers.GetObjectValue(value) : Construct(t);
            CopyFields(value, result, map);
            return result;
        }

        // ---- JSON assets and views ----

        internal static Type FindType(string name)
        {
            Type type;
            if (_types.TryGetValue(name, out type))
            {
                return type;
            }
            type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(name) ?? a.GetType("UnityEngine." + name))
                .FirstOrDefault(t => t != null);
            _types[name] = type;
            return type;
        }

        /// <summary>The asset a JSON file holds, or null when it names no engine type.</summary>
        internal static Object LoadAsset(JObject json)
        {
            string typeName = (string)json["$type"];
            Type type = typeName == null ? null : FindType(typeName);
            if (type == null || !typeof(Object).IsAssignableFrom(type))
            {
                return null;
            }
            var ids = new Dictionary<string, Object>();
            if (type == typeof(GameObject))
            {
                var fills = new List<KeyValuePair<Component, JObject>>();
                GameObject root = ViewShell(json, ids, fills);
                foreach (var fill in fills)
                {
                    Fill(fill.Key, fill.Value, ids);
                }
                return root;
            }
            var asset = (Object)Construct(type);
            Fill(asset, json, ids);
            Engine.Send(asset, "OnEnable");
            return asset;
        }

        private static GameObject ViewShell(JObject json, Dictionary<string, Object> ids, List<KeyValuePair<Component, JObject>> fills)
        {
            var go = new GameObject((string)json["name"] ?? "GameObject", true);
            go.tag = (string)json["tag"] ?? go.tag;
            if (json["active"] != null && !(bool)json["active"])
            {
                go.SetActive(false);
            }
            Register(ids, json, go);
            foreach (JObject c in (json["components"] as JArray ?? new JArray()).Cast<JObject>())
            {
                Type type = FindType((string)c["$type"]);
                if (type == null)
                {
                    throw new ArgumentException("View names a missing component type " + c["$type"]);
                }
                Component component = type == typeof(Transform) ? go.transform : go.AddComponent(type, false);
                Register(ids, c, component);
                fills.Add(new KeyValuePair<Component, JObject>(component, c));
            }
            foreach (JObject child in (json["children"] as JArray ?? new JArray()).Cast<JObject>())
            {
                ViewShell(child, ids, fills).transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static void Register(Dictionary<string, Object> ids, JObject json, Object obj)
        {
            string id = (string)json["$id"];
            if (id != null)
            {
                ids[id] = obj;
            }
        }

        private static void Fill(object target, JObject json, Dictionary<string, Object> ids)
        {
            Type type = target.GetType();
            FieldInfo[] fields = SerializedFields(type);
            foreach (JProperty p in json.Properties())
            {
                if (p.Name.StartsWith("$"))
                {
                    continue;
                }
                string m = "m_" + char.ToUpperInvariant(p.Name[0]) + p.Name.Substring(1);
                FieldInfo f = fields.FirstOrDefault(x => x.Name == p.Name) ?? fields.FirstOrDefault(x => x.Name == m);
                if (f != null)
                {
                    f.SetValue(target, FromJson(p.Value, f.FieldType, ids));
                    continue;
                }
                PropertyInfo prop = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (prop != null && prop.CanWrite)
                {
                    prop.SetValue(target, FromJson(p.Value, prop.PropertyType, ids));
                    continue;
                }
                Debug.LogWarning(string.Format("{0} has no serialized field {1}", type.Name, p.Name));
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object FromJson(JToken token, Type type, Dictionary<string, Object> ids)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object o = null;
                if (token["$ref"] != null && !ids.TryGetValue((string)token["$ref"], out o))
                {
                    throw new ArgumentException("View refers to a missing $id " + token["$ref"]);
                }
                if (token["$asset"] != null)
                {
                    o = Resources.Load((string)token["$asset"]);
                }
                var go = o as GameObject;
                if (go != null && typeof(Component).IsAssignableFrom(type))
                {
                    o = go.GetComponent(type);
                }
                else if (go != null && token["$type"] != null)
                {
                    o = go.GetComponent(FindType((string)token["$type"]));
                }
                var c = o as Component;
                if (c != null && type == typeof(GameObject))
                {
                    o = c.gameObject;
                }
                return o;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || !(token is JObject || token is JArray))
            {
                return token.ToObject(type);
            }
            Type element = ElementType(type);
            if (element != null)
            {
                var items = ((JArray)token).Select(t => FromJson(t, element, ids)).ToList();
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++)
                    {
                        array.SetValue(items[i], i);
                    }
                    return array;
                }
                var list = (IList)Construct(type);
                items.ForEach(i => list.Add(i));
                return list;
            }
            object result = Construct(type);
            Fill(result, (JObject)token, ids);
            return result;
        }
    }
}
