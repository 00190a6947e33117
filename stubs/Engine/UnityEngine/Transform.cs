// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy, local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        [SerializeField] private Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] private Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] private Vector3 m_LocalScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        internal Vector3 lossyScale => _parent == null ? m_LocalScale : Vector3.Scale(_parent.lossyScale, m_LocalScale);

        public Vector3 position
        {
            get => _parent == null ? m_LocalPosition : _parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? m_LocalRotation : _parent.rotation * m_LocalRotation;
            set => m_LocalRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 scale = lossyScale;
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            return new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
        }

        private static float Divide(float value, float by) => by == 0f ? 0f : value / by;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>Turns about the object's own axes.</summary>
        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == _parent)
            {
                return;
            }

            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;

            if (_parent != null)
            {
                _parent.children.Remove(this);
            }

            _parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                gameObject.SetScene(newParent.gameObject.scene);
            }
            else if (!gameObject.isAsset)
            {
                gameObject.SetScene(gameObject.scene);
            }

            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent != null ? newParent.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }

            Engine.RefreshActivation(gameObject);
        }

        internal void SetParentSilently(Transform newParent)
        {
            _parent = newParent;
            newParent.children.Add(this);
            gameObject.SetScene(newParent.gameObject.scene);
        }

        internal void DetachFromParent()
        {
            if (_parent != null)
            {
                _parent.children.Remove(this);
                _parent = null;
            }
        }

        internal void MoveTo(Transform replacement)
        {
            replacement._parent = _parent;
            if (_parent != null)
            {
                _parent.children[_parent.children.IndexOf(this)] = replacement;
            }

            replacement.children.AddRange(children);
            children.ForEach(c => c._parent = replacement);
            replacement.m_LocalPosition = m_LocalPosition;
            replacement.m_LocalRotation = m_LocalRotation;
            replacement.m_LocalScale = m_LocalScale;
        }

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => _parent != null ? _parent.children.IndexOf(this) : SceneManagement.SceneManager.RootIndex(gameObject);

        public void SetSiblingIndex(int index)
        {
            // Root objects keep their order here; Unity reorders them within the scene.
            if (_parent == null)
            {
                return;
            }

            _parent.children.Remove(this);
            _parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public bool IsChildOf(Transform parent)
        {
            for (Transform current = this; current != null; current = current._parent)
            {
                if (current == parent)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches direct children by name only; Unity also accepts a "child/grandchild" path.
        /// </summary>
        public Transform Find(string childName)
        {
            foreach (Transform child in children)
            {
                if (child.name == childName)
                {
                    return child;
                }
            }

            return null;
        }

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        /// <summary>Follows the local position (x, y), as with anchors at the parent's centre.</summary>
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        /// <summary>
        /// This assumes a centred pivot and anchors that meet at one point; Unity's rect follows
        /// the pivot and anchor spread.
        /// </summary>
        public Rect rect => new Rect(-m_SizeDelta.x / 2f, -m_SizeDelta.y / 2f, m_SizeDelta.x, m_SizeDelta.y);
    }
}
