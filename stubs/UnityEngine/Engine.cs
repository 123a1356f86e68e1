// Stand-in for the Unity player itself: the frame loop, scene loading by the builders that the host registers,
// deferred destruction, Instantiate with remapped references, Unity's serialized-field defaults and the
// life-cycle messages. Its members are the stand-in's own: only the host and the tests call them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal interface IFrameDriven
    {
        void Advance(float deltaTime);
    }

    public static class Engine
    {
        public const float Step = 1f / 60f;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(Object target, double at)> destroying = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static string sceneToLoad;
        internal static bool Building;
        internal static bool QuitRequested;
        internal static double Now;

        /// <summary>Exceptions thrown by the game's scripts, logged and passed over as Unity does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        public static bool Running { get; private set; } = true;

        public static string SceneName { get; private set; }

        /// <summary>Every object alive, in the order created.</summary>
        public static IReadOnlyList<GameObject> All => Objects;

        /// <summary>Forgets every object, scene builder and setting, for a new run in the same process.</summary>
        public static void Reset()
        {
            Objects.Clear();
            scenes.Clear();
            coroutines.Clear();
            destroying.Clear();
            Errors.Clear();
            sceneToLoad = null;
            QuitRequested = false;
            Running = true;
            Now = 0;
            Time.deltaTime = 0;
            Input.Pressed.Clear();
            Input.touchCount = 0;
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void LoadScene(string name) => sceneToLoad = name;

        /// <summary>Runs one frame: Start, Update, coroutines, animations, layout, then destruction and scene loads.</summary>
        public static void Frame(float deltaTime = Step)
        {
            if (sceneToLoad != null)
            {
                LoadPendingScene();
            }
            Time.deltaTime = deltaTime;
            Now += deltaTime;
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour b in live.Where(b => !b.started))
            {
                if (IsLive(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (IsLive(b))
                {
                    // FixedUpdate runs exactly once per frame, just before Update, rather than on
                    // Unity's fixed timestep, which may run it zero or several times in one frame.
                    Send(b, "FixedUpdate");
                    Send(b, "Update");
                }
            }
            RunCoroutines();
            foreach (Component c in Objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList()))
            {
                if (c is IFrameDriven driven && (!(c is Behaviour b) || b.enabled) && !c.destroyed)
                {
                    driven.Advance(deltaTime);
                }
            }
            Input.Pressed.Clear();
            EndOfFrame();
        }

        private static void EndOfFrame()
        {
            var due = destroying.Where(d => d.at <= Now + 1e-6).ToList();
            destroying.RemoveAll(d => d.at <= Now + 1e-6);
            foreach (var d in due)
            {
                DestroyNow(d.target);
            }
            if (QuitRequested)
            {
                foreach (MonoBehaviour b in Objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList())
                {
                    Send(b, "OnApplicationQuit");
                }
                Running = false;
            }
            if (sceneToLoad != null)
            {
                LoadPendingScene();
            }
        }

        private static void LoadPendingScene()
        {
            string name = sceneToLoad;
            sceneToLoad = null;
            foreach (GameObject root in Objects.Where(g => g.transform.parent is null && !g.kept).ToList())
            {
                DestroyNow(root);
            }
            SceneName = name;
            int first = Objects.Count;
            Building = true;
            try
            {
                // A name that was never registered throws KeyNotFoundException out of Frame, and
                // by then the old roots are already destroyed; Unity instead logs an error and
                // keeps the current scene.
                scenes[name]();
            }
            finally
            {
                Building = false;
            }
            WakeAll(Objects.Skip(first).ToList());
        }

        internal static void WakeAll(IEnumerable<GameObject> created)
        {
            foreach (MonoBehaviour b in created.SelectMany(g => g.components).OfType<MonoBehaviour>().OrderBy(b => b.order).ToList())
            {
                if (!b.destroyed && b.gameObject.activeInHierarchy)
                {
                    b.Wake();
                }
            }
        }

        private static bool IsLive(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        private static List<MonoBehaviour> LiveBehaviours()
            => Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(IsLive).OrderBy(b => b.order).ToList();

        /// <summary>Calls a message such as Awake, OnValidate or OnMouseDown on a script, if it has it.</summary>
        public static bool Send(object target, string message, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), message, args.Length);
            if (method == null)
            {
                return false;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
            return true;
        }

        internal static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine("Exception: " + e);
        }

        private static MethodInfo FindMethod(Type type, string name, int arguments)
        {
            if (!methods.TryGetValue((type, name + arguments), out MethodInfo found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arguments);
                }
                methods[(type, name + arguments)] = found;
            }
            return found;
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
            {
                foreach (GameObject g in Subtree(child.gameObject))
                {
                    yield return g;
                }
            }
        }

        internal static void ActivationChanged(GameObject root, List<GameObject> before)
        {
            foreach (GameObject g in Subtree(root).ToList())
            {
                bool was = before.Contains(g), now = g.activeInHierarchy;
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!was && now && !Building)
                    {
                        b.Wake();
                    }
                    else if (was && !now && b.awake)
                    {
                        StopCoroutines(c => c.owner == b);
                        if (b.enabled)
                        {
                            Send(b, "OnDisable");
                        }
                    }
                }
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if (!(target is null) && !target.destroyed)
            {
                destroying.Add((target, Now + delay));
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }
            if (target is GameObject go)
            {
                foreach (GameObject g in Subtree(go).ToList())
                {
                    foreach (Component c in g.components.ToList())
                    {
                        DestroyComponent(c, g.activeInHierarchy);
                    }
                }
                foreach (GameObject g in Subtree(go).ToList())
                {
                    g.destroyed = true;
                    Objects.Remove(g);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
            }
            else if (target is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else
            {
                target.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour b && b.awake)
            {
                StopCoroutines(r => r.owner == b);
                if (active && b.enabled)
                {
                    Send(b, "OnDisable");
                }
                Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static void Keep(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null)
            {
                go.kept = true;
            }
        }

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                // Unity logs this as an error; here it is a plain log message, and null is
                // returned.
                Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(which).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done)
                {
                    continue;
                }
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                }
                else if (c.until != null ? c.until() : Now + 1e-6 >= c.resumeAt)
                {
                    c.until = null;
                    Advance(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        c.resumeAt = Now + wait.seconds;
                        return;
                    case WaitUntil wait:
                        c.until = wait.predicate;
                        return;
                    case Coroutine other:
                        c.until = () => other.done;
                        return;
                    default:
                        // Null, and every other value not matched above, waits half a step. At the
                        // default step it therefore resumes in the next frame's coroutine pass,
                        // but a frame shorter than half a step delays it further, whereas Unity
                        // resumes yield null on the very next frame.
                        c.resumeAt = Now + Step / 2;
                        return;
                }
            }
        }

        #endregion

        #region Serialized fields, Instantiate

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;

        /// <summary>The fields that Unity's serializer keeps for an object of this type.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field declared in this assembly's own types counts, private or not.
                    // Instantiate therefore copies these types' state as Unity copies the native
                    // data of its built-in components.
                    bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField)) || IsEngineType(t);
                    if (marked && !f.IsNotSerialized && !f.IsInitOnly && IsSerializable(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            // Fields typed object count as serializable here, so Instantiate copies the object[]
            // arguments of wired calls; Unity's serializer skips such fields.
            if (t == typeof(object))
            {
                return true;
            }
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && !t.IsGenericType;
        }

        internal static void FillDefaults(object target, int depth)
        {
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (typeof(Object).IsAssignableFrom(t))
                {
                    continue;
                }
                if (value == null)
                {
                    if (t == typeof(string))
                    {
                        value = "";
                    }
                    else if (t.IsArray)
                    {
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    }
                    else if (!t.IsValueType)
                    {
                        value = Activator.CreateInstance(t, true);
                    }
                    f.SetValue(target, value);
                }
                if (!t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !(value is IList))
                {
                    FillDefaults(value, depth + 1);
                    if (t.IsValueType)
                    {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        internal static T Clone<T>(T original, Transform parent, Vector3 position) where T : Object
        {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
            {
                foreach (FieldInfo f in SerializedFields(pair.Key.GetType()))
                {
                    f.SetValue(pair.Value, CloneValue(f.GetValue(pair.Key), map, 0));
                }
            }
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            copy.transform.position = position;
            if (!Building && copy.activeInHierarchy)
            {
                WakeAll(Subtree(copy).ToList());
            }
            return (T)map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { selfActive = source.selfActive, tagName = source.tagName };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform rs && copy.transform is RectTransform rc)
            {
                rc.sizeDelta = rs.sizeDelta;
            }
            foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed))
            {
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (Transform child in source.transform.children.Where(t => !t.destroyed))
            {
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        newArray.SetValue(CloneValue(array.GetValue(i), map, depth), i);
                    }
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list)
                    {
                        newList.Add(CloneValue(item, map, depth));
                    }
                    return newList;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 7 || !IsSerializable(t))
            {
                return value;
            }
            object copy = t.IsValueType ? value : Activator.CreateInstance(t, true);
            foreach (FieldInfo f in SerializedFields(t))
            {
                f.SetValue(copy, CloneValue(f.GetValue(value), map, depth + 1));
            }
            return copy;
        }

        #endregion
    }
}
