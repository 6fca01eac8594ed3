// The host's side of the engine stand-in, not an engine API: it registers scene builders, loads
// scenes, and steps frames (input edges, fixed steps with physics, Start, Update, engine components,
// Invokes, coroutines, LateUpdate, end of frame, destroys and scene loads). It also runs the
// lifecycle messages, SendMessage, Instantiate and Destroy for the object model in Object.cs.
// The example program and the tests drive the game only through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Runs the game frame by frame for the tests and the example. Scenes are builder delegates
    /// kept by name, every live GameObject sits in one list, and Step walks that list through
    /// Unity's phases in order each frame. Scene loads, timed destroys and Invokes are queued and
    /// carried out at fixed points of Step. A load first destroys the root objects that are not
    /// kept, then builds the next scene and sends Awake and OnEnable to its active objects. Game
    /// code is called by reflection through Guard, so an exception is logged into errors and the
    /// frame goes on, and a called method that returns an IEnumerator becomes a coroutine.
    /// </summary>
    public static class EngineHost
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<float, Object>> destroys = new List<KeyValuePair<float, Object>>();
        private static readonly List<Invocation> invokes = new List<Invocation>();
        private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        private static int building;
        private static float fixedTimeLeft;
        private static string sceneToLoad;
        private static AsyncOperation asyncLoad;

        /// <summary>Raised for what the game does that a player would see or hear: kind, source, detail.</summary>
        public static event Action<string, Object, string> Reported;

        /// <summary>Raised after each frame, once the frame's input has been read.</summary>
        public static event Action FrameEnded;

        /// <summary>Exceptions thrown by the game's code; the engine logs them and goes on.</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        public static string sceneName { get; private set; }
        public static int frameCount { get; private set; }
        public static bool quitRequested { get; internal set; }

        private class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }

        public static void RegisterScene(string name, Action builder)
        {
            scenes[name] = builder;
        }

        /// <summary>Clears everything, including kept objects, and builds the named scene at once.</summary>
        public static void Start(string firstScene)
        {
            foreach (GameObject go in objects.ToArray())
                DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            errors.Clear();
            sceneToLoad = null;
            asyncLoad = null;
            quitRequested = false;
            fixedTimeLeft = 0f;
            Time.Reset();
            Input.EndFrame();
            BuildScene(firstScene);
        }

        /// <summary>Builds a prefab: an object outside the scene, never started, used as a template for Instantiate.</summary>
        public static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name, false);
            go.isAsset = true;
            return go;
        }

        /// <summary>Runs one frame of the given length.</summary>
        public static void Step(float deltaTime)
        {
            frameCount++;
            Time.Advance(deltaTime);
            fixedTimeLeft += deltaTime;
            // There is no cap on the catch-up, where Unity limits it by Time.maximumDeltaTime: one
            // Step(1f) with the default 0.02 runs about fifty FixedUpdate and physics passes.
            while (fixedTimeLeft >= Time.fixedDeltaTime - 1e-6f)
            {
                fixedTimeLeft -= Time.fixedDeltaTime;
                // Only deltaTime changes during fixed steps; Time.time stays at the frame's time,
                // whereas Unity gives Time.fixedTime inside FixedUpdate.
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Running())
                    Call(mb, "FixedUpdate");
                Physics.Step(ActiveComponents<Component>());
                ResumeCoroutines(w => w is WaitForFixedUpdate);
                Time.deltaTime = deltaTime;
            }
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in Running())
                Call(mb, "Update");
            foreach (Component c in ActiveComponents<Component>())
            {
                if (!(c is MonoBehaviour) && (!(c is Behaviour b) || b.enabled))
                    Guard(c.EngineUpdate);
            }
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.time <= Time.time)
                {
                    invokes.Remove(inv);
                    if (!inv.target.destroyed)
                        Call(inv.target, inv.method);
                }
            }
            ResumeCoroutines(w => !(w is WaitForFixedUpdate) && !(w is WaitForEndOfFrame));
            foreach (MonoBehaviour mb in Running())
                Call(mb, "LateUpdate");
            foreach (MonoBehaviour mb in Running())
            {
                if (mb.GetComponent<Camera>() != null)
                    Call(mb, "OnPostRender");
            }
            ResumeCoroutines(w => w is WaitForEndOfFrame);
            // Due destroys run only after the end-of-frame coroutines. Unity carries out Destroy
            // before rendering, so objects Unity would already have removed are still seen here by
            // OnPostRender and WaitForEndOfFrame code.
            foreach (KeyValuePair<float, Object> d in destroys.ToArray())
            {
                if (d.Key <= Time.time)
                {
                    destroys.Remove(d);
                    DestroyNow(d.Value);
                }
            }
            if (asyncLoad != null)
            {
                // An async load takes at least two frames, whatever the scene. Its progress jumps
                // to 0.9 at the end of the frame that started it. The scene is built at the end of
                // the next frame in which allowSceneActivation is true. Unity's progress instead
                // climbs as the load proceeds.
                if (asyncLoad.progress < 0.9f)
                    asyncLoad.progress = 0.9f;
                else if (asyncLoad.allowSceneActivation)
                    sceneToLoad = asyncLoad.sceneName;
            }
            if (sceneToLoad != null)
            {
                string next = sceneToLoad;
                AsyncOperation op = asyncLoad;
                sceneToLoad = null;
                asyncLoad = null;
                foreach (GameObject go in objects.ToArray())
                {
                    if (!go.keptOnLoad && ReferenceEquals(go.transform.parent, null))
                        DestroyNow(go);
                }
                BuildScene(next);
                if (op != null)
                {
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
            Input.EndFrame();
            FrameEnded?.Invoke();
        }

        /// <summary>Runs frames of the given length until the given time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += deltaTime)
                Step(deltaTime);
        }

        internal static void Report(string kind, Object source, string detail)
        {
            Reported?.Invoke(kind, source, detail);
        }

        internal static void LoadScene(string name, AsyncOperation operation)
        {
            if (!scenes.ContainsKey(name))
                throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been registered with the host");
            if (operation != null)
            {
                operation.sceneName = name;
                asyncLoad = operation;
            }
            else
                sceneToLoad = name;
        }

        private static void BuildScene(string name)
        {
            sceneName = name;
            Report("scene", null, name);
            building++;
            try
            {
                scenes[name]();
            }
            finally
            {
                building--;
            }
            foreach (GameObject go in objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.components.ToArray())
                        Awaken(c);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static void MakeAsset(GameObject go)
        {
            go.isAsset = true;
            objects.Remove(go);
            foreach (Transform child in go.transform.children)
                MakeAsset(child.gameObject);
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        yield return c;
                }
            }
        }

        private static List<T> ActiveComponents<T>() where T : Component
        {
            List<T> list = new List<T>();
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components.ToArray())
                {
                    if (c is T t && !c.destroyed)
                        list.Add(t);
                }
            }
            return list;
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return ActiveComponents<MonoBehaviour>();
        }

        private static IEnumerable<MonoBehaviour> Running()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                    yield return mb;
            }
        }

        // Lifecycle ---------------------------------------------------------------------------

        internal static void ComponentAdded(Component c)
        {
            if (building == 0 && !c.gameObject.isAsset && c.gameObject.activeInHierarchy)
                Awaken(c);
        }

        private static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed || mb.gameObject.isAsset)
                return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy && !mb.destroyed)
            {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || !mb.gameObject.activeInHierarchy)
                return;
            if (mb.enabled)
                Awaken(mb);
            else
                Disable(mb);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (go.isAsset || building > 0)
                return;
            foreach (Component c in go.components.ToArray())
            {
                if (nowActive)
                    Awaken(c);
                else if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    ActivationChanged(child.gameObject, nowActive);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null))
                destroys.Add(new KeyValuePair<float, Object>(Time.time + delay, obj));
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    ActivationChanged(go, false);
                DestroyTree(go);
                if (!ReferenceEquals(go.transform.parent, null))
                    go.transform.parent.children.Remove(go.transform);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                    if (mb.awoken)
                        Call(mb, "OnDestroy");
                    StopCoroutines(mb);
                    invokes.RemoveAll(i => i.target == mb);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.gameObject);
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                    Call(mb, "OnDestroy");
            }
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    invokes.RemoveAll(i => i.target == mb);
                }
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        // Messages ----------------------------------------------------------------------------

        private static MethodInfo FindMethod(Type type, string name, Type argument, bool withArgument)
        {
            string key = type.FullName + ":" + name + ":" + (withArgument ? (argument == null ? "null" : argument.FullName) : "");
            if (methods.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Members))
                {
                    if (m.Name != name)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    bool fits = ps.Length == 0 || (withArgument && ps.Length == 1 && (argument == null
                        ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsAssignableFrom(argument)));
                    if (fits && (found == null || found.GetParameters().Length < ps.Length))
                        found = m;
                }
                if (found != null)
                    break;
            }
            methods[key] = found;
            return found;
        }

        private static bool Call(MonoBehaviour target, string name, object argument = null, bool withArgument = false)
        {
            MethodInfo m = FindMethod(target.GetType(), name, argument?.GetType(), withArgument);
            if (m == null)
                return false;
            object result = null;
            Guard(() => result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { argument }));
            if (result is IEnumerator routine)
                StartCoroutine(target, routine);
            return true;
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                errors.Add(e.InnerException);
                Console.Error.WriteLine(e.InnerException);
            }
            catch (Exception e)
            {
                errors.Add(e);
                Console.Error.WriteLine(e);
            }
        }

        internal static void SendMessage(GameObject go, string name, object value, bool withArgument, SendMessageOptions options)
        {
            bool received = false;
            if (go.activeInHierarchy)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        received |= Call(mb, name, value, withArgument);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                errors.Add(new MissingMethodException("SendMessage " + name + " has no receiver on " + go.name));
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new Invocation { target = target, method = method, time = Time.time + delay });
        }

        // Coroutines --------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            if (!owner.gameObject.activeInHierarchy)
            {
                errors.Add(new InvalidOperationException("Coroutine couldn't be started because " + owner.name + " is inactive"));
                co.done = true;
                return co;
            }
            co.routines.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            coroutines.RemoveAll(co => co.owner == owner);
        }

        private static void ResumeCoroutines(Func<object, bool> kind)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || !coroutines.Contains(co) || !kind(co.waitingOn))
                    continue;
                object w = co.waitingOn;
                bool ready = w is WaitForSeconds ? co.resumeTime <= Time.time
                    : w is AsyncOperation op ? op.isDone
                    : w is Coroutine other ? other.done
                    : w is WaitForFixedUpdate || w is WaitForEndOfFrame || co.resumeFrame <= frameCount;
                if (ready)
                    Advance(co);
            }
        }

        private static void Advance(Coroutine co)
        {
            while (co.routines.Count > 0)
            {
                IEnumerator top = co.routines.Peek();
                bool more = false;
                Guard(() => more = top.MoveNext());
                if (!coroutines.Contains(co))
                    return;
                if (!more)
                {
                    co.routines.Pop();
                    continue;
                }
                object w = top.Current;
                if (w is IEnumerator nested)
                {
                    co.routines.Push(nested);
                    continue;
                }
                co.waitingOn = w;
                co.resumeFrame = frameCount + 1;
                if (w is WaitForSeconds wait)
                    co.resumeTime = Time.time + wait.seconds;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }

        // Serialized fields and Instantiate ---------------------------------------------------

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Members))
                {
                    if (IsSerialized(f))
                        yield return f;
                }
            }
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !typeof(Object).IsAssignableFrom(type) && type != typeof(string)
                && (type.IsDefined(typeof(SerializableAttribute), false) || type == typeof(AnimationCurve))
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>Leaves a new object's serialized fields as the engine does: no null strings, lists, arrays or serializable classes.</summary>
        internal static void SetSerializedDefaults(object target, int depth = 0)
        {
            // Nesting stops at depth 8, so classes deeper than that stay null; Unity's serializer
            // stops at ten levels.
            if (depth > 7)
                return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null)
                    continue;
                Type ft = f.FieldType;
                if (ft == typeof(string))
                    f.SetValue(target, "");
                else if (ft.IsArray)
                    f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    f.SetValue(target, Activator.CreateInstance(ft));
                else if (IsSerializableClass(ft))
                {
                    object value = Activator.CreateInstance(ft, true);
                    SetSerializedDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>(), true);
                copy.name = so.name + "(Clone)";
                return (T)(Object)copy;
            }
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                    CopyFields(c, pair.Value, map, !(c.GetType().Assembly == typeof(Object).Assembly));
            }
            if (!ReferenceEquals(parent, null))
                root.transform.SetParent(parent, false);
            if (position.HasValue)
                root.transform.position = position.Value;
            if (rotation.HasValue)
                root.transform.rotation = rotation.Value;
            if (!root.isAsset)
            {
                if (building == 0 && root.activeInHierarchy)
                    ActivationChanged(root, true);
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, true);
            copy.tag = source.tag;
            copy.layer = source.layer;
            if (!source.activeSelf)
                copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                if (c is Behaviour b)
                    ((Behaviour)cc).enabled = b.enabled;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool serializedOnly)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour)
                && t != typeof(MonoBehaviour) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Members))
                {
                    if (f.IsStatic || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) || (serializedOnly && !IsSerialized(f)))
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, serializedOnly, 0));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, bool serializedOnly, int depth)
        {
            if (value == null || value is string || value.GetType().IsValueType || depth > 7)
                return value;
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, serializedOnly, depth + 1), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    copy.Add(CopyValue(item, map, serializedOnly, depth + 1));
                return copy;
            }
            // A dictionary becomes a new one holding the same keys and values. Unity does not
            // serialize dictionaries, so its Instantiate leaves such a field as the new
            // component's initializer made it.
            if (value is IDictionary dictionary)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dictionary)
                    copy[e.Key] = e.Value;
                return copy;
            }
            if (IsSerializableClass(type))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, serializedOnly);
                return copy;
            }
            // When only serialized fields are copied, a field holding any other class, such as one
            // without [Serializable], is set to null. Unity leaves such a field as the new
            // instance's constructor made it.
            return serializedOnly ? null : value;
        }
    }
}
