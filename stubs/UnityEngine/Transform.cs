// Stand-in for the Unity engine's Transform (UnityEngine): the hierarchy and local/world
// position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal Transform() { }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) {
            if (ReferenceEquals(p, m_parent)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var before = EngineHost.ActiveStates(gameObject);
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            EngineHost.ApplyActivation(before);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        // A name, or a path of names separated by '/', among the descendants.
        public Transform Find(string n) {
            var t = this;
            foreach (var part in n.Split('/')) {
                Transform found = null;
                foreach (var c in t.m_children) if (c.name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        internal IEnumerable<Transform> SelfAndDescendants() {
            yield return this;
            foreach (var c in m_children.ToArray())
                foreach (var d in c.SelfAndDescendants()) yield return d;
        }

        Vector3 LocalToParent(Vector3 p) => localPosition + localRotation * Vector3.Scale(localScale, p);
        Vector3 ParentToLocal(Vector3 p) {
            var q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }

        public Vector3 TransformPoint(Vector3 p) { var q = LocalToParent(p); return m_parent == null ? q : m_parent.TransformPoint(q); }
        public Vector3 InverseTransformPoint(Vector3 p) => ParentToLocal(m_parent == null ? p : m_parent.InverseTransformPoint(p));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public Vector3 position {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        /// <summary>
        /// Multiplies the local scales component by component and ignores rotation between levels,
        /// whereas Unity's lossyScale accounts for rotated parents, so rotated and scaled
        /// hierarchies can give different values.
        /// </summary>
        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;

        public Matrix4x4 localToWorldMatrix {
            get {
                var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return m_parent == null ? m : m_parent.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
    }
}
