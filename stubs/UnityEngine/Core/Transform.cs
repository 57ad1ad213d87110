// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Position, rotation and scale of a GameObject, relative to its parent; holds the children in order.</summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        protected Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = TransformMath.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get
            {
                Quaternion q = m_LocalRotation;
                for (Transform t = m_Parent; t != null; t = t.m_Parent)
                {
                    q = TransformMath.Multiply(t.m_LocalRotation, q);
                }
                return q;
            }
            set
            {
                Quaternion q = TransformMath.Normalize(value);
                m_LocalRotation = m_Parent == null ? q : TransformMath.Multiply(TransformMath.Inverse(m_Parent.rotation), q);
            }
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_LocalScale;
                for (Transform t = m_Parent; t != null; t = t.m_Parent)
                {
                    s = TransformMath.Scale(s, t.m_LocalScale);
                }
                return s;
            }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 right
        {
            get { return TransformMath.Rotate(rotation, new Vector3(1f, 0f, 0f)); }
            set { rotation = TransformMath.FromToRotation(new Vector3(1f, 0f, 0f), value); }
        }

        public Vector3 up
        {
            get { return TransformMath.Rotate(rotation, new Vector3(0f, 1f, 0f)); }
            set { rotation = TransformMath.FromToRotation(new Vector3(0f, 1f, 0f), value); }
        }

        public Vector3 forward
        {
            get { return TransformMath.Rotate(rotation, new Vector3(0f, 0f, 1f)); }
            set { rotation = TransformMath.LookRotation(value, new Vector3(0f, 1f, 0f)); }
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get { return TransformMath.ToMatrix(this); }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            ObjectLifecycle.Reparent(this, parent, worldPositionStays);
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(m_Children).GetEnumerator();
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetSiblingIndex()
        {
            return ObjectLifecycle.SiblingList(this).IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = ObjectLifecycle.SiblingList(this);
            list.Remove(this);
            if (index < 0)
            {
                index = 0;
            }
            list.Insert(index > list.Count ? list.Count : index, this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = point;
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                p = TransformMath.Add(TransformMath.Rotate(t.m_LocalRotation, TransformMath.Scale(p, t.m_LocalScale)), t.m_LocalPosition);
            }
            return p;
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return TransformMath.Rotate(rotation, direction);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
            p = TransformMath.Rotate(TransformMath.Inverse(m_LocalRotation), TransformMath.Subtract(p, m_LocalPosition));
            return TransformMath.Divide(p, m_LocalScale);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return TransformMath.Rotate(TransformMath.Inverse(rotation), direction);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
            v = TransformMath.Rotate(TransformMath.Inverse(m_LocalRotation), v);
            return TransformMath.Divide(v, m_LocalScale);
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = TransformMath.Multiply(m_LocalRotation, q);
            }
            else
            {
                rotation = TransformMath.Multiply(q, rotation);
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = TransformMath.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
            {
                localRotation = TransformMath.Multiply(m_LocalRotation, q);
            }
            else
            {
                rotation = TransformMath.Multiply(q, rotation);
            }
        }

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            Vector3 delta = relativeTo == Space.Self ? TransformDirection(translation) : translation;
            position = TransformMath.Add(position, delta);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, new Vector3(0f, 1f, 0f));
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, new Vector3(0f, 1f, 0f));
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = TransformMath.Subtract(worldPosition, position);
            if (TransformMath.Dot(direction, direction) > 1e-12f)
            {
                rotation = TransformMath.LookRotation(direction, worldUp);
            }
        }
    }
}
