// Stands in for the engine's Java bridge (AndroidJavaObject, AndroidJavaClass): no phone, every call is recorded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>Every call made through the bridge, in order, as "class.method(args)".</summary>
        public static readonly List<string> Calls = new List<string>();

        private readonly string _name;

        public AndroidJavaObject(string className, params object[] args) : this(className)
        {
            Record("new " + className, args);
        }

        // Not recorded: classes, and the objects that calls return.
        protected AndroidJavaObject(string name)
        {
            _name = name;
        }

        public void Call(string methodName, params object[] args) => Record(_name + "." + methodName, args);

        public T Call<T>(string methodName, params object[] args) => Result<T>(Record(_name + "." + methodName, args));

        public T CallStatic<T>(string methodName, params object[] args) => Result<T>(Record(_name + "." + methodName, args));

        /// <summary>A string field gives its own name ("android.content.Intent.EXTRA_TEXT").</summary>
        public T GetStatic<T>(string fieldName) => Result<T>(_name + "." + fieldName);

        public void Dispose() { }

        public override string ToString() => _name;

        private static string Record(string call, object[] args)
        {
            string text = call + "(" + string.Join(", ", args.Select(a => a == null ? "null" : a.ToString())) + ")";
            Calls.Add(text);
            return text;
        }

        private static T Result<T>(string name)
        {
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(name);
            if (typeof(T) == typeof(string)) return (T)(object)name;
            return default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
