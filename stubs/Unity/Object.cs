// Stand-in for part of the Unity engine: UnityEngine.Object (names, "destroyed equals null",
// Instantiate, Destroy, Find) and ScriptableObject. Not the engine rebuilt: only the members the
// plug-in and the game stand-in call, working on their data. Destroy is immediate here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;

        private readonly int m_InstanceID = ++_nextId;
        private string m_Name = "";
        internal bool m_Destroyed;

        public string name
        {
            get => NameCore;
            set => NameCore = value;
        }

        /// <summary>Components answer with their GameObject's name.</summary>
        internal virtual string NameCore
        {
            get => m_Name;
            set => m_Name = value ?? "";
        }

        /// <summary>Null, or destroyed.</summary>
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other == null ? m_Destroyed : ReferenceEquals(this, other);
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Clone(original, null, false, position, rotation);

        private static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                // An asset-like object: materials, meshes, ScriptableObjects...
                var map = new Dictionary<object, object>(ReferenceComparer.Instance);
                Object copy = (Object)Copier.NewInstance(original.GetType());
                map[original] = copy;
                Copier.CopyFields(original, copy, map);
                copy.CopyEngineData(original);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    so.Created();
                }
                return copy;
            }

            var cloneMap = new Dictionary<object, object>(ReferenceComparer.Instance);
            GameObject root = CloneTree(sourceObject, cloneMap);
            // Every component's fields are copied before any Awake runs.
            foreach (var pair in cloneMap.ToList())
            {
                if (pair.Key is Component from && pair.Value is Component to)
                {
                    Copier.CopyFields(from, to, cloneMap);
                    to.CopyEngineData(from);
                }
            }
            root.name = sourceObject.name + "(Clone)";

            Transform t = root.transform;
            Transform src = sourceObject.transform;
            if (parent != null)
            {
                t.AttachTo(parent);
                if (worldStays)
                {
                    t.rotation = src.rotation;
                    t.position = src.position;
                    t.SetLossyScale(src.lossyScale);
                }
            }
            if (position.HasValue)
            {
                t.rotation = rotation.Value;
                t.position = position.Value;
            }
            root.SyncTree();
            return original is Component c ? (Object)cloneMap[c] : root;
        }

        /// <summary>A copy of the hierarchy: GameObjects and new (empty) components, no Awake, no parent.</summary>
        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            copy.layer = source.layer;
            copy.m_Active = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var made = (Component)Copier.NewInstance(c.GetType());
                copy.Attach(made);
                map[c] = made;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.AttachTo(copy.transform);
            }
            return copy;
        }

        /// <summary>Extra data of engine classes that is not kept in serialized fields (a material's properties).</summary>
        internal virtual void CopyEngineData(Object original) { }

        // ---- Destroy ----

        public static void Destroy(Object obj) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// Both overloads destroy at once and never check allowDestroyingAssets. In Unity,
        /// destroying an asset gives an error unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj))
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    go.DestroyTree();
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    c.gameObject?.Detach(c);
                    break;
                default:
                    obj.OnDestroyed();
                    obj.m_Destroyed = true;
                    break;
            }
        }

        /// <summary>Called once just before an object is marked destroyed (not for GameObjects and components).</summary>
        internal virtual void OnDestroyed() { }

        /// <summary>
        /// The body is empty, so the call has no effect. In Unity it moves the target's root
        /// GameObject to a scene that is kept when another scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // ---- Find ----

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (go == null || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                found.AddRange(go.m_Components.Where(type.IsInstanceOfType));
            }
            found.AddRange(ScriptableObject.s_All.Where(s => s != null && type.IsInstanceOfType(s)));
            return found.ToArray();
        }
    }

    /// <summary>Data assets: created by CreateInstance (which calls Awake and OnEnable), cloned by Instantiate.</summary>
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();

        private bool m_Awoken;

        public ScriptableObject()
        {
            s_All.Add(this);
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var made = (ScriptableObject)Copier.NewInstance(type);
            made.Created();
            return made;
        }

        internal void Created()
        {
            if (m_Awoken)
            {
                return;
            }
            m_Awoken = true;
            Messages.Call(this, "Awake");
            Messages.Call(this, "OnEnable");
        }

        internal override void OnDestroyed()
        {
            if (m_Awoken)
            {
                Messages.Call(this, "OnDisable");
                Messages.Call(this, "OnDestroy");
            }
            s_All.Remove(this);
        }
    }

    /// <summary>Compares by reference (Object overrides Equals).</summary>
    internal sealed class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();
        public new bool Equals(object x, object y) => ReferenceEquals(x, y);
        public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
    }

    /// <summary>
    /// The engine's copy of serialized fields, as Instantiate does it: public instance fields not
    /// marked [NonSerialized] and non-public ones marked [SerializeField], in the class and its
    /// bases up to Component / Object. Plain values are copied; references to objects inside the
    /// cloned hierarchy are pointed at their clones, others kept; arrays and lists are new; instances
    /// of [Serializable] classes are new copies; anything else keeps the new instance's own value.
    /// </summary>
    internal static class Copier
    {
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();
        private const int MaxDepth = 10;

        internal static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, nonPublic: true);
            }
            catch (MissingMethodException)
            {
                return System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo field in FieldsOf(from.GetType()))
            {
                object value = CopyValue(field.GetValue(from), map, depth);
                if (value != Skip)
                {
                    field.SetValue(to, value);
                }
            }
        }

        private static FieldInfo[] FieldsOf(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var cached))
                {
                    return cached;
                }
                var fields = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                        {
                            continue;
                        }
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        {
                            fields.Add(f);
                        }
                    }
                }
                return FieldCache[type] = fields.ToArray();
            }
        }

        private static bool IsSystemType(Type t) =>
            t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"));

        private static bool IsSerializableClassOrStruct(Type t) =>
            (t.Attributes & TypeAttributes.Serializable) != 0 && !IsSystemType(t) && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(Object).IsAssignableFrom(t);

        /// <summary>Whether a collection of this element type is serialized at all.</summary>
        private static bool Copyable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsValueType
            || typeof(Object).IsAssignableFrom(t) || IsSerializableClassOrStruct(t)
            || (t.IsArray && Copyable(t.GetElementType()))
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Copyable(t.GetGenericArguments()[0]));

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in the copy. Unity's serializer differs: after Instantiate,
            // a null array, a null List or a null field of a [Serializable] class comes back as an
            // empty collection or a new default instance.
            if (value == null)
            {
                return null;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
            {
                return value;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out object clone) ? clone : o;
            }
            if (depth >= MaxDepth)
            {
                return Skip;
            }
            if (t.IsArray)
            {
                if (t.GetArrayRank() != 1 || !Copyable(t.GetElementType()))
                {
                    return Skip;
                }
                var source = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element = CopyValue(source.GetValue(i), map, depth + 1);
                    copy.SetValue(element == Skip ? null : element, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (!Copyable(t.GetGenericArguments()[0]))
                {
                    return Skip;
                }
                var list = (System.Collections.IList)Activator.CreateInstance(t);
                foreach (object item in (System.Collections.IList)value)
                {
                    object element = CopyValue(item, map, depth + 1);
                    list.Add(element == Skip ? null : element);
                }
                return list;
            }
            if (IsSerializableClassOrStruct(t))
            {
                object copy = t.IsValueType ? value : NewInstance(t);
                // A boxed struct is a private copy already; its fields are copied field by field
                // so the Object references inside are remapped.
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            if (t.IsValueType)
            {
                return value;
            }
            return Skip;
        }
    }

    /// <summary>Finds and calls the engine's messages (Awake, Update, ...) by name on a type and its bases.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue((type, name), out var found))
                {
                    return found;
                }
                MethodInfo method = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && (m.GetParameters().Length == 0
                            || (name == "OnAnimatorIK" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(int))));
                    if (method != null)
                    {
                        break;
                    }
                }
                return Cache[(type, name)] = method;
            }
        }

        /// <summary>Calls the message if the type has it; an exception it throws is logged, as the engine does.</summary>
        internal static void Call(Object target, string name, params object[] args)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException, target);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
        }
    }
}
