// Stand-in for UnityEngine.Transform: local position, scale and angles under a parent (world = parent + local, no rotation of children).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localEuler;

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// Parent rotation and scale are ignored here, unlike Unity, which applies the parent's
        /// full transform to the local position.
        /// </summary>
        public Vector3 position
        {
            get { return _parent is null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent is null ? value : value - _parent.position; }
        }

        public Vector3 localEulerAngles
        {
            get { return Normalize(_localEuler); }
            set { _localEuler = value; }
        }

        public Vector3 eulerAngles
        {
            get { return Normalize(_parent is null ? _localEuler : _parent.eulerAngles + _localEuler); }
            set { _localEuler = _parent is null ? value : value - _parent.eulerAngles; }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            var worldEuler = eulerAngles;
            if (!(_parent is null))
            {
                _parent.children.Remove(this);
            }
            _parent = p;
            if (!(p is null))
            {
                p.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = world;
                eulerAngles = worldEuler;
            }
            if (!(p is null) && gameObject.activeInHierarchy)
            {
                gameObject.WakeUp();
            }
        }

        // The child of that name.
        public Transform Find(string n)
        {
            return children.Find(c => c.gameObject.name == n);
        }

        private static Vector3 Normalize(Vector3 e)
        {
            return new Vector3(Mathf.Repeat(e.x, 360), Mathf.Repeat(e.y, 360), Mathf.Repeat(e.z, 360));
        }
    }
}
