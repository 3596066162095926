// Stand-in for UnityEngine.MonoBehaviour: a script whose lifecycle methods (private too) are found by reflection, with coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal bool _started;
        private Hooks _hooks;

        internal Hooks hooks
        {
            get { return _hooks ?? (_hooks = Hooks.Of(GetType())); }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        // The lifecycle methods of one script type, looked up once.
        internal sealed class Hooks
        {
            private static readonly Dictionary<Type, Hooks> _cache = new Dictionary<Type, Hooks>();

            /// <summary>
            /// Only these seven messages are looked up. Unity also sends others, such as OnEnable,
            /// OnDisable and FixedUpdate, which are never looked up here.
            /// </summary>
            public MethodInfo Awake, Start, Update, LateUpdate, OnDestroy, OnApplicationFocus, OnTriggerEnter2D;

            public static Hooks Of(Type type)
            {
                Hooks h;
                if (!_cache.TryGetValue(type, out h))
                {
                    h = new Hooks
                    {
                        Awake = Find(type, "Awake", null),
                        Start = Find(type, "Start", null),
                        Update = Find(type, "Update", null),
                        LateUpdate = Find(type, "LateUpdate", null),
                        OnDestroy = Find(type, "OnDestroy", null),
                        OnApplicationFocus = Find(type, "OnApplicationFocus", typeof(bool)),
                        OnTriggerEnter2D = Find(type, "OnTriggerEnter2D", typeof(Collider2D))
                    };
                    _cache[type] = h;
                }
                return h;
            }

            private static MethodInfo Find(Type type, string name, Type arg)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(flags))
                    {
                        if (m.Name != name)
                        {
                            continue;
                        }
                        var ps = m.GetParameters();
                        if (arg == null ? ps.Length == 0 : ps.Length == 1 && ps[0].ParameterType == arg)
                        {
                            return m;
                        }
                    }
                }
                return null;
            }
        }
    }
}
