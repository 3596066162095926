// Stand-in for UnityEngine.Component and Behaviour: a part of a GameObject, reaching its transform, tag and siblings.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
        }

        public override string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Virtual here so AudioSource can react to it; Unity's Behaviour.enabled is not virtual.
        /// </summary>
        public virtual bool enabled { get; set; } = true;

        public bool isActiveAndEnabled
        {
            get { return enabled && !_destroyed && _gameObject.activeInHierarchy; }
        }
    }
}
