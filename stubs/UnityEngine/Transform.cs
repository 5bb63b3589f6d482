// Stand-in for UnityEngine.Transform, UnityEngine.RectTransform and UnityEngine.Rect.
// Local position, rotation and scale compose through the parents as in Unity: world = parent's TRS * local.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component
    {
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>
        /// lossyScale is internal here, while Unity's is public. It multiplies the scales down the
        /// parent chain axis by axis: a parent of (2, 1, 1) and a local scale of (3, 3, 3) give (6,
        /// 3, 3).
        /// </summary>
        internal Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        // Moves along the object's own axes (Space.Self).
        public void Translate(Vector3 translation) { position += rotation * translation; }

        // Rotates about the object's own axes (Space.Self).
        public void Rotate(Vector3 eulers) { m_localRotation = m_localRotation * Quaternion.Euler(eulers); }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

        public void SetParent(Transform p) { SetParent(p, true); }

        // worldPositionStays keeps the world position, rotation and scale; otherwise the local values are kept.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            for (var t = p; t != null; t = t.m_parent)
                if (t == this) throw new InvalidOperationException("Cannot parent a transform under its own child.");
            var go = m_gameObject;
            bool wasActive = go.activeInHierarchy, wasInScene = go.InScene;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (m_parent != null) m_parent.m_children.Remove(this);
            else EngineLoop.RemoveRoot(go);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else EngineLoop.AddRoot(go);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = go.activeInHierarchy && go.InScene;
            if ((wasActive && wasInScene) != isActive) go.Activate(isActive);
        }

        public int childCount { get { return m_children.Count; } }

        // On a placeholder the missing children up to index are made (named by their index).
        public Transform GetChild(int index)
        {
            while (m_gameObject.m_placeholder && m_children.Count <= index) MakeChild(m_children.Count.ToString());
            // On an object that is not a placeholder, an index past the end throws the list's
            // ArgumentOutOfRangeException, where Unity throws a UnityException for a child out of
            // bounds.
            return m_children[index];
        }

        Transform MakeChild(string name)
        {
            var go = new GameObject(name, typeof(RectTransform), false);
            go.m_placeholder = true;
            go.transform.SetParent(this, false);
            return go.transform;
        }

        // Finds a child by name or by a "a/b" path. On a placeholder the missing children are made.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var child in t.m_children)
                {
                    if (child.m_gameObject.m_name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    if (!t.m_gameObject.m_placeholder) return null;
                    next = t.MakeChild(part);
                }
                t = next;
            }
            return t;
        }
    }

    public partial class RectTransform : Transform
    {
        // A new UI object in Unity is 100 x 100.
        Vector2 m_sizeDelta = new Vector2(100, 100);
        Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        // With the anchors together at the parent's pivot, the anchored position is the local position's x and y.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_localPosition.x, m_localPosition.y); }
            set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        }

        public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }

        // The rectangle in local space, around the pivot.
        public Rect rect
        {
            get { return new Rect(-m_pivot.x * m_sizeDelta.x, -m_pivot.y * m_sizeDelta.y, m_sizeDelta.x, m_sizeDelta.y); }
        }
    }

    public partial struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public bool Contains(Vector2 point) { return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height; }
    }
}
