// Stand-in for UnityEngine.Object: name, deferred Destroy, Instantiate, and a destroyed object that equals null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1
    }

    public class Object
    {
        private string _name = string.Empty;
        internal bool _destroyed;

        // HideInHierarchy keeps a GameObject out of the printed world.
        public HideFlags hideFlags;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        // Destroys the object at the end of the frame, or t seconds later.
        public static void Destroy(Object obj, float t = 0)
        {
            if (obj != null)
            {
                Engine.ScheduleDestroy(obj, t);
            }
        }

        // A GameObject is copied deeply: components with their fields, and children.
        public static T Instantiate<T>(T original) where T : Object
        {
            var go = original as GameObject;
            // Anything that is not a GameObject throws here, with the message for null. Unity also
            // clones components, together with their whole object, and other assets.
            if (go == null || go._destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CopyTree(go, null, map);
            copy.name = go.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            copy.WakeUp();
            return (T)(Object)copy;
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfRaw = src.activeSelf;
            var t = go.transform;
            t.SetParent(parent, false);
            t.localPosition = src.transform.localPosition;
            t.localScale = src.transform.localScale;
            t.localEulerAngles = src.transform.localEulerAngles;
            map[src] = go;
            map[src.transform] = t;
            foreach (var c in src.components)
            {
                if (!(c is Transform))
                {
                    map[c] = go.AddComponentRaw(c.GetType());
                }
            }
            foreach (var child in src.transform.children)
            {
                CopyTree(child.gameObject, t, map);
            }
            return go;
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            if (src is Behaviour)
            {
                ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
            }
            for (var type = src.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                // Every instance field is copied, including private and [NonSerialized] ones.
                // Unity copies only serialized fields.
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(src);
                    object mapped;
                    if (value != null && map.TryGetValue(value, out mapped))
                    {
                        value = mapped;
                    }
                    f.SetValue(dst, value);
                }
            }
        }

        public override bool Equals(object other)
        {
            return other is Object && this == (Object)other;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }
    }
}
