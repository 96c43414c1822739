// Stand-in for part of the Unity engine: Transform (the hierarchy, local and world position,
// rotation and scale, matrices, Find by path). Not the engine rebuilt: only the members the
// plug-in and the game stand-in call, doing real maths on their data.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] private Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;

        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() { }

        // ---- Hierarchy ----

        public Transform parent => m_Parent;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || (p != null && p.IsChildOf(this)))
            {
                Debug.LogError("Can't make " + name + " a child of itself or of its own child");
                return;
            }
            if (p == m_Parent && !ReferenceEquals(p, null))
            {
                return;
            }
            Vector3 position = this.position;
            Quaternion rotation = this.rotation;
            Vector3 scale = lossyScale;
            AttachTo(p);
            if (worldPositionStays)
            {
                this.rotation = rotation;
                this.position = position;
                SetLossyScale(scale);
            }
            gameObject.SyncTree();
        }

        /// <summary>Changes the parent keeping the local values, with no messages.</summary>
        internal void AttachTo(Transform p)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
        }

        /// <summary>Sets the local scale so the world scale comes out as given (axis by axis, as far as it can).</summary>
        internal void SetLossyScale(Vector3 world)
        {
            Vector3 above = m_Parent != null ? m_Parent.lossyScale : Vector3.one;
            m_LocalScale = new Vector3(
                above.x != 0f ? world.x / above.x : m_LocalScale.x,
                above.y != 0f ? world.y / above.y : m_LocalScale.y,
                above.z != 0f ? world.z / above.z : m_LocalScale.z);
        }

        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];

        /// <summary>A child by name, or a descendant by a '/'-separated path of names.</summary>
        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            Transform at = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in at.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                at = next;
            }
            return at;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        // ---- Local values ----

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = Quaternion.Normalize(value);
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        // ---- World values ----

        public Vector3 position
        {
            get => m_Parent != null ? m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition) : m_LocalPosition;
            set => m_LocalPosition = m_Parent != null ? m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
        }

        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }

        /// <summary>
        /// Read-only here, whereas Unity's Transform.eulerAngles can also be set.
        /// </summary>
        public Vector3 eulerAngles => rotation.eulerAngles;

        /// <summary>The world scale, axis by axis (exact without rotated, non-uniformly scaled parents).</summary>
        public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.rotation = rotation;
            this.position = position;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent != null ? m_Parent.localToWorldMatrix * local : local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);
    }
}
