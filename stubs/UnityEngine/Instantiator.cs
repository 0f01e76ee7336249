// Stand-in for the Unity engine (UnityEngine), not the real engine: the copy made by Object.Instantiate.
// A GameObject is copied with its children and components; component fields are copied as Unity's
// serializer would (public or [SerializeField] fields; lists, arrays and [Serializable] classes deep;
// references into the copied hierarchy point at the copy). Stand-in components copy all their fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Instantiator
    {
        static readonly object Skip = new object();

        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.m_Destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if ((object)go == null && (object)comp != null) go = comp.gameObject;
            if ((object)go == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            List<GameObject> made = new List<GameObject>();
            GameObject clone = CopyTree(go, null, map, made);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                Component src = pair.Key as Component;
                if ((object)src != null && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            }
            clone.name = go.name + "(Clone)";
            if (place)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            foreach (GameObject g in made) g.m_Building = false;
            if (clone.activeInHierarchy) Engine.PropagateActivation(clone, true);
            if ((object)comp != null) return map[comp];
            return clone;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
        {
            GameObject dst = new GameObject(src.name, true);
            made.Add(dst);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            if ((object)parent != null)
            {
                dst.transform.m_Parent = parent;
                parent.m_Children.Add(dst.transform);
            }
            dst.transform.CopyLocalFrom(src.transform);
            foreach (Component c in src.m_Components)
            {
                if (c.m_Destroyed || c is Transform) continue;
                Component copy = dst.AddComponentInternal(c.GetType());
                Behaviour b = c as Behaviour;
                if ((object)b != null) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                if (!child.m_Destroyed) CopyTree(child.gameObject, dst.transform, map, made);
            }
            return dst;
        }

        static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool standIn = IsStandIn(t);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsCopied(f, standIn)) continue;
                    object value = CopyValue(f.GetValue(src), map, standIn, 0);
                    if (value != Skip) f.SetValue(dst, value);
                }
            }
        }

        /// <summary>Unity serializes public and [SerializeField] fields that are not [NonSerialized]; stand-ins copy all.</summary>
        static bool IsCopied(FieldInfo f, bool standIn)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return standIn || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, bool standIn, int depth)
        {
            // A null field of a [Serializable] class stays null in the copy, while Unity's
            // serializer gives such a field a new default instance.
            if (value == null) return null;
            Object o = value as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            // The copy is built from the value's runtime type, so a derived object in a base-typed
            // field stays derived, unlike Unity's serializer, which keeps only the field's
            // declared type.
            Type type = value.GetType();
            // Any struct is copied whole here, all its fields included, whereas Unity copies only
            // its own value types and [Serializable] structs, and only their serialized fields.
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return value;
            // A field value starts at depth 0, so anything nested more than eight levels below it
            // is dropped, sooner than Unity's limit of ten levels.
            if (depth > 7) return Skip;
            Array array = value as Array;
            if (array != null)
            {
                if (!standIn && !IsSerializable(type.GetElementType())) return Skip;
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object v = CopyValue(array.GetValue(i), map, standIn, depth + 1);
                    if (v != Skip) copy.SetValue(v, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // A list of lists is copied here, because List<T> is marked [Serializable] in
                // .NET, whereas Unity does not serialize nested lists.
                if (!standIn && !IsSerializable(type.GetGenericArguments()[0])) return Skip;
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object v = CopyValue(item, map, standIn, depth + 1);
                    copy.Add(v == Skip ? null : v);
                }
                return copy;
            }
            if (IsSerializable(type))
            {
                // Like Unity: a new instance (its constructor sets the fields Unity does not keep), then the kept fields.
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsCopied(f, false)) continue;
                        object v = CopyValue(f.GetValue(value), map, standIn, depth + 1);
                        if (v != Skip) f.SetValue(copy, v);
                    }
                }
                return copy;
            }
            return standIn ? value : Skip;
        }

        /// <summary>What Unity keeps in a field: objects, primitives, enums, strings, structs and [Serializable] classes.</summary>
        static bool IsSerializable(Type t)
        {
            if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public bool Equals(Object a, Object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(Object o) { return RuntimeHelpers.GetHashCode(o); }
        }
    }
}
