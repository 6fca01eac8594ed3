// Stand-in for Unity's Android JNI bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass): own
// code written from the callers in src/, not the engine. There is no Android device or Java VM
// here: every call is reported (as "android"), and a Java member gives the default value, or, for
// a Java object, a stand-in object named by the path it came from.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Record("new " + className, args);
        }

        /// <summary>A class, or an object got from a Java member: its making is not reported.</summary>
        internal AndroidJavaObject(string className)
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
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(key);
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
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
