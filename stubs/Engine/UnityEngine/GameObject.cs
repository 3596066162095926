// Stand-in for UnityEngine.GameObject: a named, tagged object holding a transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfRaw = true;
        internal readonly bool isAsset;
        private readonly Transform _transform;

        /// <summary>
        /// Any string can be set here, with no check. Unity throws when the tag is not defined in
        /// the Tag Manager.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name) : this(name, false)
        {
        }

        // An asset (a loaded prefab) is outside the scene: no lifecycle, not found, not printed.
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            _transform = new Transform();
            _transform._gameObject = this;
            components.Add(_transform);
            if (!asset)
            {
                Engine.Objects.Add(this);
            }
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public bool activeSelf
        {
            get { return activeSelfRaw; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = _transform; !(t is null); t = t.parent)
                {
                    if (!t._gameObject.activeSelfRaw)
                    {
                        return false;
                    }
                }
                return !isAsset;
            }
        }

        /// <summary>
        /// Deactivating sends no OnDisable here, unlike Unity. Reactivating only wakes behaviours
        /// that were not awake yet.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelfRaw == value)
            {
                return;
            }
            activeSelfRaw = value;
            if (value)
            {
                WakeUp();
            }
        }

        // Awake for the behaviours in this tree that are now active and were not awake yet.
        internal void WakeUp()
        {
            if (!activeInHierarchy || _destroyed)
            {
                return;
            }
            foreach (var c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null)
                {
                    Engine.Awake(mb);
                }
            }
            foreach (var child in _transform.children.ToArray())
            {
                child._gameObject.WakeUp();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = AddComponentRaw(type);
            var mb = c as MonoBehaviour;
            if (mb != null && activeInHierarchy)
            {
                Engine.Awake(mb);
            }
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            components.Add(c);
            if (!isAsset)
            {
                if (c is MonoBehaviour)
                {
                    Engine.Behaviours.Add((MonoBehaviour)c);
                }
                else if (c is Collider2D)
                {
                    Physics2D.Colliders.Add((Collider2D)c);
                }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
            {
                if (c is T)
                {
                    return (T)(object)c;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (var c in components)
            {
                if (c is T)
                {
                    list.Add((T)(object)c);
                }
            }
            foreach (var child in _transform.children)
            {
                child._gameObject.Collect(list, includeInactive);
            }
        }

        // The first active object of the scene with this name.
        public static GameObject Find(string name)
        {
            foreach (var go in Engine.Objects)
            {
                if (!go._destroyed && go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// An undefined tag gives an empty array here. Unity throws for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (var go in Engine.Objects)
            {
                if (!go._destroyed && go.tag == tag && go.activeInHierarchy)
                {
                    list.Add(go);
                }
            }
            return list.ToArray();
        }
    }
}
