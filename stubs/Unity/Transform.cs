// Stands in for Unity's Transform and RectTransform: a parent/child tree with local position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPosition_ = Vector3.zero, localScale_ = Vector3.one;
        internal Quaternion localRotation_ = Quaternion.identity;
        internal Transform parent_;
        internal List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Transform parent { get => parent_; set => SetParent(value); }
        public Vector3 localPosition { get => localPosition_; set => localPosition_ = value; }
        public Quaternion localRotation { get => localRotation_; set => localRotation_ = value; }
        public Vector3 localScale { get => localScale_; set => localScale_ = value; }
        public Vector3 localEulerAngles { get => localRotation_.eulerAngles; set => localRotation_ = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => parent_ == null ? localPosition_ : parent_.TransformPoint(localPosition_);
            set => localPosition_ = parent_ == null ? value : parent_.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parent_ == null ? localRotation_ : parent_.rotation * localRotation_;
            set => localRotation_ = parent_ == null ? value : Quaternion.Inverse(parent_.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        Vector3 lossyScale => parent_ == null ? localScale_ : Vector3.Scale(parent_.lossyScale, localScale_);

        public Vector3 TransformPoint(Vector3 p)
        {
            var q = localPosition_ + localRotation_ * Vector3.Scale(localScale_, p);
            return parent_ == null ? q : parent_.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = Quaternion.Inverse(localRotation_) * ((parent_ == null ? p : parent_.InverseTransformPoint(p)) - localPosition_);
            return new Vector3(Div(q.x, localScale_.x), Div(q.y, localScale_.y), Div(q.z, localScale_.z));
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parent_) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool was = gameObject.activeInHierarchy;
            parent_?.children.Remove(this);
            parent_ = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale_ = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (was != gameObject.activeInHierarchy) Engine.Activate(gameObject, !was);
        }

        public void SetAsLastSibling()
        {
            if (parent_ == null) return;
            parent_.children.Remove(this);
            parent_.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        // Finds a descendant by a slash-separated path of child names.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        // Hands this transform's place in the tree to a replacement (AddComponent<RectTransform>).
        internal void MoveTo(Transform r)
        {
            r.localPosition_ = localPosition_; r.localRotation_ = localRotation_; r.localScale_ = localScale_; r.parent_ = parent_; r.children = children;
            if (parent_ != null) parent_.children[parent_.children.IndexOf(this)] = r;
            foreach (var c in children) c.parent_ = r;
            children = new List<Transform>();
        }
    }

    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
