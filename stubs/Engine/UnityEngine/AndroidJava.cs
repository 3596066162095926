// Stand-in for Unity's Android bridge: a Java class name maps to the C# stand-in class of that full name, called by reflection.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected Type _type;
        protected object _instance;

        /// <summary>
        /// Unity's AndroidJavaObject is built from a Java class name and constructor arguments and
        /// is IDisposable; this one only wraps a C# type and instance, with no Dispose.
        /// </summary>
        internal AndroidJavaObject(Type type, object instance)
        {
            _type = type;
            _instance = instance;
        }

        /// <summary>
        /// Only a void Call exists here; Unity's class also has Call&lt;T&gt;, CallStatic, Get and
        /// Set, which this stub lacks.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            Invoke(_instance, methodName, args);
        }

        protected object Invoke(object target, string methodName, object[] args)
        {
            args = args ?? new object[0];
            var flags = (target == null ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.Public;
            foreach (var m in _type.GetMethods(flags))
            {
                var ps = m.GetParameters();
                if (m.Name != methodName || ps.Length != args.Length)
                {
                    continue;
                }
                var values = new object[args.Length];
                bool fits = true;
                for (int i = 0; i < args.Length && fits; i++)
                {
                    fits = TryArg(args[i], ps[i].ParameterType, out values[i]);
                }
                if (fits)
                {
                    return m.Invoke(target, values);
                }
            }
            // Unity reports a Java method that is not found with an AndroidJavaException; this
            // stub throws MissingMethodException.
            throw new MissingMethodException(_type.FullName, methodName);
        }

        // A wrapped object reaches the stand-in unwrapped; numbers are widened as Java would.
        private static bool TryArg(object arg, Type type, out object value)
        {
            value = arg is AndroidJavaObject ? ((AndroidJavaObject)arg)._instance : arg;
            if (value == null)
            {
                return !type.IsValueType;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            if (value is IConvertible && type.IsPrimitive)
            {
                value = Convert.ChangeType(value, type);
                return true;
            }
            return false;
        }

        protected static T Result<T>(object value)
        {
            if (value == null || value is T)
            {
                return (T)value;
            }
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(value.GetType(), value);
            }
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        // The C# type whose full name is the Java class name, in any loaded assembly.
        public AndroidJavaClass(string className) : base(FindType(className), null)
        {
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(null, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Result<T>(Invoke(null, methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            var f = _type.GetField(fieldName, BindingFlags.Public | BindingFlags.Static);
            if (f == null)
            {
                throw new MissingFieldException(_type.FullName, fieldName);
            }
            return Result<T>(f.GetValue(null));
        }

        private static Type FindType(string className)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = assembly.GetType(className);
                if (t != null)
                {
                    return t;
                }
            }
            throw new TypeLoadException("java.lang.ClassNotFoundException: " + className);
        }
    }

    // A C# object standing for a Java interface: the stand-in calls Invoke, which runs the
    // method of that name on the main thread next frame.
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        public void Invoke(string methodName, params object[] args)
        {
            Engine.Post(() =>
            {
                var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null)
                {
                    throw new MissingMethodException(javaInterface, methodName);
                }
                m.Invoke(this, args);
            });
        }
    }
}
