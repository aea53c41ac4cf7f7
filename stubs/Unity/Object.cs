// Stands in for Unity's UnityEngine.Object (destroyed objects compare equal to null, Instantiate, Destroy),
// ScriptableObject and the Unity attributes the scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool destroyed;
        public string name
        {
            get => this is Component c && (object)c.gameObject != null ? c.gameObject.name : _name ?? "";
            set { if (this is Component c && (object)c.gameObject != null) c.gameObject.name = value; else _name = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static void DontDestroyOnLoad(Object target) { }

        // Clones a GameObject (or a component's GameObject) with its whole hierarchy; the clone is a new root.
        public static T Instantiate<T>(T original) where T : Object
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)go == null) { var copy = (T)original.MemberwiseClone(); copy.destroyed = false; return copy; }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var clone = CloneTree(go, null, map);
            clone.name = go.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            if (clone.activeInHierarchy) Engine.Activate(clone, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform);
            dst.activeSelf = src.activeSelf;
            map[src] = dst;
            map[src.transform] = dst.transform;
            Transform st = src.transform, dt = dst.transform;
            dt.localPosition_ = st.localPosition_; dt.localRotation_ = st.localRotation_; dt.localScale_ = st.localScale_;
            if (parent != null) { dt.parent_ = parent; parent.children.Add(dt); }
            foreach (var c in src.components)
                if (!(c is Transform)) map[c] = dst.Attach((Component)Activator.CreateInstance(c.GetType(), true), false);
            foreach (var child in st.children) CloneTree(child.gameObject, dt, map);
            return dst;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour b) ((Behaviour)dst).enabled_ = b.enabled_;
            for (var t = src.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(src);
                    // Like Unity, the clone keeps its own events, delegates and dictionaries/sets (never serialized).
                    if (v is UnityEventBase && f.GetValue(dst) == null) f.SetValue(dst, Activator.CreateInstance(v.GetType()));
                    if (!(v is Object) && (v is UnityEventBase || v is Delegate || v is IEnumerable && !(v is string) && !(v is IList))) continue;
                    f.SetValue(dst, Remap(v, map));
                }
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            var t = v?.GetType();
            if (t != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(Remap(e, map));
                return list;
            }
            return v;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}
