// Stand-in for the KBEngine client's Entity: a server object mirrored on the client, with typed
// properties, calls to its base/cell parts and the hooks the game's entity classes override.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace KBEngine
{
    public class Entity
    {
        public int id;
        public string className;
        public object renderObj;
        public Vector3 position;

        private readonly Dictionary<string, object> _props = new Dictionary<string, object>();

        public object getDefinedProperty(string name)
        {
            object value;
            return _props.TryGetValue(name, out value) ? value : null;
        }

        public void setDefinedProperty(string name, object value)
        {
            _props[name] = value;
        }

        /// <summary>
        /// Any method name and argument count is sent here, and the same holds for cellCall; the
        /// KBEngine client's baseCall and cellCall look the name up in the entity's method
        /// definitions and log an error instead of sending when it is missing or the argument count
        /// differs.
        /// </summary>
        public void baseCall(string methodName, params object[] arguments)
        {
            Send("base", methodName, arguments);
        }

        public void cellCall(string methodName, params object[] arguments)
        {
            Send("cell", methodName, arguments);
        }

        public bool isPlayer()
        {
            return KBEngineApp.app != null && KBEngineApp.app.entity_id == id;
        }

        public virtual void __init__()
        {
        }

        public virtual void onDestroy()
        {
        }

        public virtual void onEnterWorld()
        {
        }

        public virtual void onLeaveWorld()
        {
        }

        public virtual void onEnterSpace()
        {
        }

        public virtual void onLeaveSpace()
        {
        }

        public virtual void onUpdateVolatileData()
        {
        }

        public virtual void set_position(object old)
        {
        }

        public virtual void set_direction(object old)
        {
        }

        private void Send(string type, string methodName, object[] arguments)
        {
            if (KBEngineApp.app == null)
                return;
            KBEngineApp.app.Send(type, new Dictionary<string, object>
            {
                { "id", id },
                { "method", methodName },
                { "args", arguments ?? new object[0] }
            });
        }

        /// <summary>Stores the props; with notify, runs set_prop(previous) for each after storing.</summary>
        internal void UpdateProps(Dictionary<string, object> props, bool notify)
        {
            var olds = new List<KeyValuePair<string, object>>();
            foreach (var pair in props)
            {
                olds.Add(new KeyValuePair<string, object>(pair.Key, getDefinedProperty(pair.Key)));
                _props[pair.Key] = pair.Value;
            }
            if (notify)
            {
                foreach (var old in olds)
                    CallSetter(old.Key, old.Value);
            }
        }

        /// <summary>Runs every set_prop with the current value, in the order props arrived.</summary>
        internal void CallAllSetters()
        {
            foreach (var pair in new List<KeyValuePair<string, object>>(_props))
                CallSetter(pair.Key, pair.Value);
        }

        private void CallSetter(string name, object old)
        {
            // Only set_x(object) methods: C# property setters share the prefix.
            var method = GetType().GetMethod("set_" + name, BindingFlags.Public | BindingFlags.Instance,
                null, new[] { typeof(object) }, null);
            if (method == null)
                return;
            try
            {
                method.Invoke(this, new[] { old });
            }
            catch (TargetInvocationException e)
            {
                UnityEngine.Debug.LogError(className + ".set_" + name + ": " + e.InnerException);
            }
        }
    }
}
