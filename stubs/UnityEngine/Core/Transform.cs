// Stand-in for the Unity engine's Transform: hierarchy, sibling order and the local/world transform maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public bool hasChanged { get; set; }

        internal virtual void CopyFrom(Transform other)
        {
            m_LocalPosition = other.m_LocalPosition;
            m_LocalRotation = other.m_LocalRotation;
            m_LocalScale = other.m_LocalScale;
            m_Parent = other.m_Parent;
            m_Children.AddRange(other.m_Children);
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(other)] = this;
            foreach (var c in m_Children) c.m_Parent = this;
        }

        // ---- hierarchy ----
        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public virtual void SetParent(Transform p, bool worldPositionStays)
        {
            // Only an unchanged parent or the object itself is turned away. A descendant given as
            // the new parent is not checked, which Unity refuses with an error.
            if (p == m_Parent || p == this) return;
            var go = gameObject;
            bool wasActive = go.activeInHierarchy;
            var oldScene = root.gameObject.sceneRef;
            bool wasAsset = root.gameObject.isAsset;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
            else
            {
                go.sceneRef = oldScene;
                go.isAsset = wasAsset;
            }
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            hasChanged = true;
            OnParentChanged();
            bool nowActive = go.activeInHierarchy;
            if (wasActive != nowActive) Stubs.Engine.ActiveChanged(go, nowActive);
            Stubs.Messages.SendToObject(go, "OnTransformParentChanged");
        }

        internal virtual void OnParentChanged() { }

        private static float Div(float a, float b) => b == 0 ? a : a / b;

        public Transform Find(string n)
        {
            if (n == null) return null;
            var parts = n.Split('/');
            Transform cur = this;
            foreach (var part in parts)
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in cur.m_Children)
                    if (c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }

        public Transform FindChild(string n) => Find(n);

        public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : Stubs.Engine.RootIndex(gameObject);

        public void SetSiblingIndex(int index)
        {
            // A root object keeps its place, while Unity reorders the scene's root objects.
            if (m_Parent == null) return;
            var list = m_Parent.m_Children;
            list.Remove(this);
            if (index < 0) index = 0;
            if (index > list.Count) index = list.Count;
            list.Insert(index, this);
            OnSiblingOrderChanged();
        }

        internal virtual void OnSiblingOrderChanged() { }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(m_Parent != null ? m_Parent.m_Children.Count : 0);

        public void DetachChildren()
        {
            foreach (var c in m_Children.ToArray()) c.SetParent(null, true);
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.m_Parent)
                if (t == p) return true;
            return false;
        }

        /// <summary>
        /// Walks a copy of the child list, so reparenting children inside the loop still visits
        /// each original child. Unity's enumerator reads the live list by index.
        /// </summary>
        public IEnumerator GetEnumerator() => new List<Transform>(m_Children).GetEnumerator();

        // ---- local values ----
        public virtual Vector3 localPosition
        {
            get => m_LocalPosition;
            set { m_LocalPosition = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set { m_LocalRotation = value.normalized; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set { m_LocalScale = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        // ---- world values ----
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale
        {
            get
            {
                var s = m_LocalScale;
                // Multiplies local scales component by component and ignores rotations, so a
                // rotated parent with non-uniform scale gives a different result from Unity, which
                // folds rotation into lossyScale.
                for (var p = m_Parent; p != null; p = p.m_Parent) s = Vector3.Scale(s, p.m_LocalScale);
                return s;
            }
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            rotation = r;
            position = p;
        }

        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r)
        {
            localRotation = r;
            localPosition = p;
        }

        public void GetPositionAndRotation(out Vector3 p, out Quaternion r)
        {
            p = position;
            r = rotation;
        }

        // ---- conversions ----
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        // ---- movement ----
        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
        public void Translate(Vector3 translation, Transform relativeTo) =>
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
        public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude < 1e-12f) return;
            rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}
