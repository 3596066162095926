// Stand-in for the KBEngine client's event queues: named in-events (game to network) and
// out-events (network to game), queued by fire* and delivered by process* through reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace KBEngine
{
    public static class Event
    {
        private class Handler
        {
            public object Obj;
            public string Method;
        }

        private static readonly Dictionary<string, List<Handler>> _ins = new Dictionary<string, List<Handler>>();
        private static readonly Dictionary<string, List<Handler>> _outs = new Dictionary<string, List<Handler>>();
        private static readonly Queue<KeyValuePair<string, object[]>> _inQueue = new Queue<KeyValuePair<string, object[]>>();
        private static readonly Queue<KeyValuePair<string, object[]>> _outQueue = new Queue<KeyValuePair<string, object[]>>();
        private static readonly object _lock = new object();

        public static bool registerIn(string eventName, object obj, string method)
        {
            return Register(_ins, eventName, obj, method);
        }

        public static bool registerOut(string eventName, object obj, string method)
        {
            return Register(_outs, eventName, obj, method);
        }

        public static void deregisterIn(object obj)
        {
            Deregister(_ins, obj);
        }

        public static void deregisterOut(object obj)
        {
            Deregister(_outs, obj);
        }

        public static void fireIn(string eventName, params object[] args)
        {
            lock (_lock)
            {
                _inQueue.Enqueue(new KeyValuePair<string, object[]>(eventName, args ?? new object[0]));
            }
        }

        public static void fireOut(string eventName, params object[] args)
        {
            lock (_lock)
            {
                _outQueue.Enqueue(new KeyValuePair<string, object[]>(eventName, args ?? new object[0]));
            }
        }

        public static void processInEvents()
        {
            Process(_inQueue, _ins);
        }

        public static void processOutEvents()
        {
            Process(_outQueue, _outs);
        }

        /// <summary>Drops every registration and every queued event (tests, between runs).</summary>
        public static void clear()
        {
            lock (_lock)
            {
                _ins.Clear();
                _outs.Clear();
                _inQueue.Clear();
                _outQueue.Clear();
            }
        }

        /// <summary>
        /// Methods are matched by name among both public and non-public ones; the KBEngine client
        /// finds the method with Type.GetMethod, which sees only public methods.
        /// </summary>
        private static bool Register(Dictionary<string, List<Handler>> table, string eventName, object obj, string method)
        {
            if (FindMethods(obj.GetType(), method).Count == 0)
            {
                UnityEngine.Debug.LogError("KBEngine.Event: " + obj.GetType().Name + " has no method " + method);
                return false;
            }
            lock (_lock)
            {
                List<Handler> list;
                if (!table.TryGetValue(eventName, out list))
                {
                    list = new List<Handler>();
                    table[eventName] = list;
                }
                // The same object and method registered twice is delivered once.
                foreach (var handler in list)
                {
                    // Registering the same object and method again returns false here and keeps
                    // the first entry; the KBEngine client removes the earlier registration, adds
                    // it again and returns true.
                    if (handler.Obj == obj && handler.Method == method)
                        return false;
                }
                list.Add(new Handler { Obj = obj, Method = method });
                return true;
            }
        }

        private static void Deregister(Dictionary<string, List<Handler>> table, object obj)
        {
            lock (_lock)
            {
                foreach (var list in table.Values)
                    list.RemoveAll(h => h.Obj == obj);
            }
        }

        private static void Process(Queue<KeyValuePair<string, object[]>> queue, Dictionary<string, List<Handler>> table)
        {
            while (true)
            {
                KeyValuePair<string, object[]> item;
                Handler[] handlers;
                lock (_lock)
                {
                    if (queue.Count == 0)
                        return;
                    item = queue.Dequeue();
                    List<Handler> list;
                    handlers = table.TryGetValue(item.Key, out list) ? list.ToArray() : new Handler[0];
                }
                foreach (var handler in handlers)
                {
                    // A handler may deregister others while this event is delivered.
                    lock (_lock)
                    {
                        List<Handler> list;
                        if (!table.TryGetValue(item.Key, out list) || !list.Contains(handler))
                            continue;
                    }
                    try
                    {
                        Invoke(handler.Obj, handler.Method, item.Value);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError("KBEngine.Event " + item.Key + ": " + e);
                    }
                }
            }
        }

        internal static List<MethodInfo> FindMethods(Type type, string name)
        {
            var found = new List<MethodInfo>();
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if (method.Name == name)
                    found.Add(method);
            }
            return found;
        }

        /// <summary>
        /// Calls obj.name(args): picks the method taking that many arguments and converts
        /// primitive arguments to the parameter types (a byte reaches an Int16 parameter).
        /// </summary>
        internal static object Invoke(object obj, string name, object[] args)
        {
            foreach (var method in FindMethods(obj.GetType(), name))
            {
                var parameters = method.GetParameters();
                if (parameters.Length != args.Length)
                    continue;
                var converted = new object[args.Length];
                for (int i = 0; i < args.Length; i++)
                    converted[i] = Convert(args[i], parameters[i].ParameterType);
                try
                {
                    return method.Invoke(obj, converted);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            throw new MissingMethodException(obj.GetType().Name, name + "/" + args.Length);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value) || !(value is IConvertible))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (type.IsPrimitive)
                return System.Convert.ChangeType(value, type);
            return value;
        }
    }
}
