// Stands in for Unity's GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        Transform transform_;

        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform_ = rect ? new RectTransform() : new Transform();
            Attach(transform_, false);
            Engine.objects.Add(this);
        }

        public Transform transform => transform_;
        public GameObject gameObject => this;
        public bool activeSelf { get => activeSelf_; internal set => activeSelf_ = value; }
        public bool activeInHierarchy => activeSelf_ && !destroyed && (transform_.parent_ == null || transform_.parent_.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            if (was != activeInHierarchy) Engine.Activate(this, value);
        }

        internal Component Attach(Component c, bool wake)
        {
            c.gameObject = this;
            components.Add(c);
            Engine.components.Add(c);
            if (wake && activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(RectTransform))
            {
                if (transform_ is RectTransform) return (T)(Component)transform_;
                var r = new RectTransform();
                transform_.MoveTo(r);
                components[components.IndexOf(transform_)] = r;
                r.gameObject = this;
                Engine.components.Add(r);
                transform_.destroyed = true;
                transform_ = r;
                return (T)(Component)r;
            }
            // as in Unity, an object holds one Graphic: adding a second fails and gives null
            if (typeof(UI.Graphic).IsAssignableFrom(typeof(T)) && components.Any(c => c is UI.Graphic))
            {
                Debug.LogError("Can't add component '" + typeof(T).Name + "' to " + name + ": it already has a Graphic");
                return null;
            }
            foreach (RequireComponent req in typeof(T).GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(c => req.m_Type0.IsInstanceOfType(c)))
                    typeof(GameObject).GetMethod(nameof(AddComponent)).MakeGenericMethod(req.m_Type0).Invoke(this, null);
            return (T)Attach((Component)Activator.CreateInstance(typeof(T), true), true);
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform_.children) Collect(child.gameObject, includeInactive, list);
        }

        // Finds an active object by name, roots first.
        public static GameObject Find(string name)
        {
            var live = Engine.objects.Where(o => o.activeInHierarchy && o.name == name);
            return live.FirstOrDefault(o => o.transform_.parent_ == null) ?? live.FirstOrDefault();
        }
    }

    public class Component : Object
    {
        internal bool awoken, enabledCalled, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        internal bool Live => !destroyed && (object)gameObject != null && gameObject.activeInHierarchy && (!(this is Behaviour b) || b.enabled_);
    }

    public class Behaviour : Component
    {
        internal bool enabled_ = true;
        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (awoken && !destroyed && gameObject.activeInHierarchy) Engine.SetEnabled(this, value);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }
}
