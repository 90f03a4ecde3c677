// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass (Unity's bridge to the Java
// objects of Android SDKs), which no registry serves. No Java runs here: every construction and
// call is kept, in order, with its target and arguments, so that what reached an SDK can be read
// back; a call that returns an object returns a new one.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>One construction ("new") or call made on a Java object.</summary>
        public class JavaCall
        {
            public AndroidJavaObject Target;
            public string Method;
            public object[] Args;
            public AndroidJavaObject Result;
        }

        private static readonly List<JavaCall> journal = new List<JavaCall>();

        /// <summary>Every construction and call so far, in the order they were made.</summary>
        public static JavaCall[] Journal
        {
            get { lock (journal) { return journal.ToArray(); } }
        }

        public readonly string ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
            Keep(this, "new", args, null);
        }

        public void Call(string methodName, params object[] args)
        {
            Keep(this, methodName, args, null);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            T result = NewResult<T>(methodName);
            Keep(this, methodName, args, result as AndroidJavaObject);
            return result;
        }

        protected T NewResult<T>(string memberName)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(ClassName + "." + memberName);
            }
            return default(T);
        }

        private static void Keep(AndroidJavaObject target, string method, object[] args, AndroidJavaObject result)
        {
            lock (journal)
            {
                journal.Add(new JavaCall { Target = target, Method = method, Args = args, Result = result });
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            return NewResult<T>(fieldName);
        }
    }
}
