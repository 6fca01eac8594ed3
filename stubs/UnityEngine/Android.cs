// Stand-in for Unity's Android JNI bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass): own
// code written from the callers in src/, not the engine. There is no Android device or Java VM
// here: every call is recorded (and reported as "android"), and what a Java member answers is what
// the host set for it (host side: AndroidJavaObject.answers). A member with no answer
// gives the default value, or, for a Java object, a stand-in object named by the path it came from.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        /// <summary>Host side: what the device answers, by "className.member"; the function gets
        /// the call's arguments. Java objects handed out without an answer are named by their path,
        /// e.g. "com.unity3d.player.UnityPlayer.currentActivity".</summary>
        public static readonly Dictionary<string, Func<object[], object>> answers = new Dictionary<string, Func<object[], object>>();

        /// <summary>Host side: every call made, in order, as "className.member(arguments)".</summary>

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Record("new " + className, args);
        }

        internal AndroidJavaObject(string className, bool record)
        {
            this.className = className;
        }

        /// <summary>The Java class name, or the path the object was got from.</summary>
        public string className { get; private set; }

        public T Call<T>(string methodName, params object[] args)
        {
            return Answer<T>(methodName, args);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Answer<object>(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Answer<T>(methodName, args);
        }

        public T GetStatic<T>(string fieldName)
        {
            return Answer<T>(fieldName, new object[0]);
        }

        public override string ToString()
        {
            return className;
        }

        private T Answer<T>(string member, object[] args)
        {
            string key = className + "." + member;
            Record(key, args);
            Func<object[], object> answer;
            if (answers.TryGetValue(key, out answer))
            {
                object value = answer(args);
                if (value == null)
                    return default(T);
                if (value is T typed)
                    return typed;
                return (T)Convert.ChangeType(value, typeof(T));
            }
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(key, false);
            return default(T);
        }

        private static void Record(string what, object[] args)
        {
            string[] shown = new string[args == null ? 0 : args.Length];
            for (int i = 0; i < shown.Length; i++)
                shown[i] = args[i] == null ? "null" : args[i].ToString();
            string call = what + "(" + string.Join(", ", shown) + ")";
            EngineHost.Report("android", null, call);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, false)
        {
        }
    }
}
