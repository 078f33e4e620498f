// Stand-in for Unity's Object (UnityEngine): names, "a destroyed object equals null", Instantiate (deep clone) and Destroy.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!ReferenceEquals(obj, null))
                EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!ReferenceEquals(obj, null))
                EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // On a child object this flags the hierarchy's root, so the whole tree is marked.
            // Unity accepts only root objects, or components on them, and logs a warning for a
            // child instead.
            if (go != null)
                go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => Clone(original, parent, instantiateInWorldSpace, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, false, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, true, position, rotation);

        static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                ConstructorInfo copier = original.GetType().GetConstructor(new[] { original.GetType() });
                Object copy = copier != null ? (Object)copier.Invoke(new object[] { original }) : CreateLike(original.GetType());
                if (copier == null)
                    CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    EngineLoop.Send(copy, "Awake");
                    EngineLoop.Send(copy, "OnEnable");
                }
                return (T)copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject clone = CloneTree(source, map, pairs);
            clone.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
                CopyFields(from, to, map, 0);
            if (parent != null)
                clone.transform.SetParent(parent, worldStays);
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            clone.MakeLive();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, false) { layer = source.layer, activeSelfField = source.activeSelfField };
            map[source] = go;
            foreach (Component c in source.components)
            {
                Component copy = c is Transform ? go.AddComponent(c.GetType()) : go.Attach((Component)CreateLike(c.GetType()));
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }

        internal static Object CreateLike(Type type)
        {
            if (type == typeof(Texture2D))
                return new Texture2D(1, 1);
            if (type == typeof(Material))
                return new Material((Shader)null);
            try
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return (Object)RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Fields a clone copies: Unity's serialized ones (public or [SerializeField]) for game types, every field
        /// not marked [NonSerialized] for the engine stand-in's own types.</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out FieldInfo[] fields))
                return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && (t.Assembly == typeof(Object).Assembly || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                        list.Add(f);
            return serializedFields[type] = list.ToArray();
        }

        static readonly object Skip = new object();

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object value = CopyValue(f.GetValue(from), f.FieldType, map, depth);
                if (value != Skip)
                    f.SetValue(to, value);
            }
        }

        static object CopyValue(object value, Type type, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in the clone. Unity's serializer keeps no null for
            // serializable classes, lists or arrays, so in Unity the clone gets an empty instance
            // in that field instead.
            if (value == null || type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
                return value;
            if (typeof(Object).IsAssignableFrom(type))
                return map.TryGetValue(value, out object mapped) ? mapped : value;
            if (depth > 10)
                return Skip;
            // Arrays of arrays and lists of lists, such as int[][] or List<List<int>>, are copied
            // element by element here. Unity's serializer does not serialize such nested
            // collections, so it would not copy them.
            if (type.IsArray)
            {
                var source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object v = CopyValue(source.GetValue(i), type.GetElementType(), map, depth + 1);
                    if (v == Skip)
                        return Skip;
                    array.SetValue(v, i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object v = CopyValue(item, type.GetGenericArguments()[0], map, depth + 1);
                    if (v == Skip)
                        return Skip;
                    list.Add(v);
                }
                return list;
            }
            if (type.IsClass && (type.Attributes & TypeAttributes.Serializable) != 0 && type.Namespace?.StartsWith("System") != true && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy;
                try
                {
                    // The copy takes the value's runtime type. Without [SerializeReference],
                    // Unity's serializer stores a plain field by its declared type, so a subclass
                    // instance comes back in Unity as the base class.
                    copy = Activator.CreateInstance(value.GetType(), true);
                }
                catch (MissingMethodException)
                {
                    copy = RuntimeHelpers.GetUninitializedObject(value.GetType());
                }
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}
