// Stand-in for the host engine's Instantiate: a deep copy of a GameObject hierarchy whose public
// and [SerializeField] fields are copied, with references into the copied hierarchy re-pointed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Copier
    {
        public static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is GameObject g)
                return Copy(g, g.name + "(Clone)", false, parent, position, rotation);
            // A component is created here on its own, with no GameObject copied, unlike Unity,
            // where instantiating a component clones its whole GameObject and returns the matching
            // component on the copy.
            var clone = (Object)Activator.CreateInstance(original.GetType());
            CopyFields(original, clone, new Dictionary<Object, Object>());
            clone.name = original.name + "(Clone)";
            return clone;
        }

        /// <summary>Copies g; a prefab copy is an inactive holder (no lifecycle), a live copy gets Awake and OnEnable.</summary>
        public static GameObject Copy(GameObject g, string name, bool prefab, Transform parent = null, Vector3? position = null, Quaternion? rotation = null)
        {
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(g, null, map, prefab);
            root.name = name;
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            if (parent != null) root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            if (!prefab)
            {
                World.Log($"object {name} at {root.transform.position}{(parent ? " under " + parent.name : "")}");
                World.Refresh(root);
            }
            return root;
        }

        static GameObject CopyTree(GameObject g, Transform parent, Dictionary<Object, Object> map, bool prefab)
        {
            var copy = new GameObject(g.name, !prefab, g.transform.GetType());
            copy.m_Active = g.m_Active; copy.layer = g.layer; copy.tag = g.tag;
            map[g] = copy;
            Transform t = g.transform, ct = copy.transform;
            ct.localPosition = t.localPosition; ct.localRotation = t.localRotation; ct.localScale = t.localScale;
            CopyFields(t, ct, map, onlyDerived: true);
            map[t] = ct;
            foreach (var c in g.components.Skip(1))
            {
                if (c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType());
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in t.children.ToList())
            {
                if (child.destroyed) continue;
                var cg = CopyTree(child.gameObject, ct, map, prefab);
                cg.transform.parentInternal(ct);
            }
            return copy;
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool onlyDerived = false)
        {
            foreach (var f in Fields(from.GetType()))
            {
                if (onlyDerived && f.DeclaringType == typeof(Transform)) continue;
                f.SetValue(to, Value(f.GetValue(from), map));
            }
        }

        static object Value(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Value(a.GetValue(i), map), i);
                return na;
            }
            // Dictionaries are copied entry by entry here, unlike Unity, whose serializer skips
            // dictionary fields, so a Unity clone keeps only the field's initial value.
            if (v is IDictionary d)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) nd[e.Key] = Value(e.Value, map);
                return nd;
            }
            if (v is IList l && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in l) nl.Add(Value(e, map));
                return nl;
            }
            if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false))
            {
                // Structs and serializable classes are made anew, with their serialized fields copied.
                object copy = Activator.CreateInstance(t);
                CopyFields(v, copy, map);
                return copy;
            }
            // Any other object is shared with the original here, unlike Unity, which does not
            // serialize a non-serializable class, so its clone gets the field's own initial value.
            return v;
        }
    }
}
