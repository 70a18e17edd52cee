// Stand-in for the engine (UnityEngine): the level, the life cycle of components, coroutines,
// messages, copies of objects and the serializer's inspector defaults, run the way the engine runs
// them. Host is the host-side part: what the engine's player does, for tests and the example.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Errors the engine logged: exceptions in scripts and Debug.LogError.</summary>
        public static readonly List<string> errors = new List<string>();

        /// <summary>
        /// A scene load: clears the level (Random starts its sequence again), then runs build.
        /// Objects and components made there wait until build returns, so the inspector fields it
        /// sets are there before any Awake.
        /// </summary>
        public static void Load(Action build)
        {
            Clear();
            Scene.loading = true;
            try { build(); }
            finally { Scene.loading = false; }
            foreach (GameObject go in Scene.objects.ToArray())
                if (go.transform.parent == null) Scene.RefreshTree(go);
        }

        /// <summary>Makes go and its children a prefab asset: out of the level, copied by Instantiate.</summary>
        public static GameObject Prefab(GameObject go)
        {
            go.asset = true;
            Scene.objects.Remove(go);
            foreach (Transform child in go.transform.children) Prefab(child.gameObject);
            return go;
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Frame(float dt) { Scene.Frame(dt); }

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (float t = dt; t <= seconds + dt * 0.5f; t += dt) Scene.Frame(dt);
        }

        public static void Clear() { Scene.Clear(); }
    }

    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo[]> methods = new Dictionary<string, MethodInfo[]>();
        internal static bool loading;
        internal static int frame;

        internal static void Clear()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            routines.Clear();
            doomed.Clear();
            frame = 0;
            Time.Reset();
            Input.Reset();
            // A real scene load in Unity leaves Random's state, the cursor lock and the listener
            // volume as they were; this stub resets all three.
            Random.seed = 0;
            Screen.lockCursor = false;
            AudioListener.volume = 1;
            Physics.ignored.Clear();
            Host.errors.Clear();
        }

        internal static void Frame(float dt)
        {
            frame++;
            Time.Advance(dt);
            Input.BeginFrame();
            // A frame here calls no FixedUpdate, unlike Unity, which runs FixedUpdate on its own
            // fixed time step alongside the frame loop.
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
                if (!b.started && b.live)
                {
                    b.started = true;
                    Call(b, "Start", null, false);
                }
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
                if (b.started && b.live) Call(b, "Update", null, false);
            foreach (Coroutine r in routines.ToArray())
                if (r.Ready) r.Step();
            foreach (Animation a in Live<Animation>()) a.Advance(Time.deltaTime);
            foreach (AudioSource s in Live<AudioSource>()) s.Advance(dt);
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
                if (b.started && b.live) Call(b, "LateUpdate", null, false);
            foreach (var d in doomed.ToArray())
                if (d.Value <= Time.time)
                {
                    doomed.Remove(d);
                    DestroyNow(d.Key);
                }
        }

        static List<T> Live<T>() where T : Component
        {
            var found = new List<T>();
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components)
                    if (c.live && c is T) found.Add((T)c);
            return found;
        }

        /// <summary>Awake once, then OnEnable or OnDisable as the component's state asks.</summary>
        internal static void Refresh(Component c)
        {
            if (loading || c.destroyed || c.owner.asset) return;
            bool activeObject = c.owner.activeInHierarchy;
            if (activeObject && !c.awake)
            {
                c.awake = true;
                FillDefaults(c, 0);
                Call(c, "Awake", null, false);
            }
            var b = c as Behaviour;
            bool live = activeObject && !c.destroyed && (b == null || b.enabled);
            if (live == c.live) return;
            c.live = live;
            c.OnLive(live);
            Call(c, live ? "OnEnable" : "OnDisable", null, false);
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray()) Refresh(c);
            if (!go.activeInHierarchy)
                foreach (Coroutine r in routines.ToArray())
                    if (r.owner.owner == go) r.Kill();
            foreach (Transform child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj != null) doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go == null)
            {
                var c = obj as Component;
                if (c != null)
                {
                    Kill(c);
                    c.owner.components.Remove(c);
                }
                obj.destroyed = true;
                return;
            }
            foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
            foreach (Component c in go.components.ToArray()) Kill(c);
            go.destroyed = true;
            if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            objects.Remove(go);
        }

        static void Kill(Component c)
        {
            if (c.live)
            {
                c.live = false;
                c.OnLive(false);
                Call(c, "OnDisable", null, false);
            }
            if (c.awake) Call(c, "OnDestroy", null, false);
            c.destroyed = true;
            StopRoutines(c);
        }

        // Coroutines

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.owner.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Coroutine { owner = owner, routine = routine };
            routines.Add(r);
            r.Step();
            return r;
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, string methodName, object value, bool hasValue)
        {
            MethodInfo m = Find(owner.GetType(), methodName, value, hasValue);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartRoutine(owner, (IEnumerator)m.Invoke(owner, m.GetParameters().Length == 1 ? new[] { value } : null));
        }

        internal static void StopRoutines(Component owner)
        {
            foreach (Coroutine r in routines.ToArray())
                if (ReferenceEquals(r.owner, owner)) r.Kill();
        }

        // Messages and callbacks

        internal static void Message(GameObject go, string name, object value, bool hasValue, SendMessageOptions options, bool broadcast)
        {
            if (!Send(go, name, value, hasValue, broadcast) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static bool Send(GameObject go, string name, object value, bool hasValue, bool broadcast)
        {
            if (!go.activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) received |= Call(c, name, value, hasValue);
            if (broadcast)
                foreach (Transform child in go.transform.children.ToArray())
                    received |= Send(child.gameObject, name, value, hasValue, true);
            return received;
        }

        /// <summary>Calls the named method of any visibility; one that returns IEnumerator starts as a coroutine.</summary>
        static bool Call(Component c, string name, object value, bool hasValue)
        {
            var b = c as MonoBehaviour;
            if (b == null) return false;
            MethodInfo m = Find(b.GetType(), name, value, hasValue);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { value } : null);
                var routine = result as IEnumerator;
                if (routine != null) StartRoutine(b, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        static MethodInfo Find(Type type, string name, object value, bool hasValue)
        {
            MethodInfo[] all;
            string key = type.FullName + ":" + name;
            if (!methods.TryGetValue(key, out all))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !list.Exists(o => o.GetBaseDefinition() == m.GetBaseDefinition()))
                            list.Add(m);
                methods[key] = all = list.ToArray();
            }
            MethodInfo none = null;
            foreach (MethodInfo m in all)
            {
                ParameterInfo[] p = m.GetParameters();
                if (p.Length == 0) none = none ?? m;
                else if (hasValue && (value == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(value)))
                    return m;
            }
            return none;
        }

        // Copies and inspector defaults

        internal static Object Instantiate(Object original, Vector3? position, Quaternion rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool wasLoading = loading;
            loading = true;
            GameObject copy = CopyTree(source, null, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            loading = wasLoading;
            copy.name = source.name + "(Clone)";
            copy.transform.position = position ?? source.transform.position;
            copy.transform.rotation = position.HasValue ? rotation : source.transform.rotation;
            if (!loading) RefreshTree(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Component c in source.components)
                if (!(c is Transform))
                {
                    var n = (Component)Activator.CreateInstance(c.GetType());
                    n.owner = copy;
                    copy.components.Add(n);
                    map[c] = n;
                }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(to.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            var array = value as Array;
            if (array != null)
            {
                Array n = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) n.SetValue(Copy(array.GetValue(i), map), i);
                return n;
            }
            var list = value as IList;
            if (list != null && t.IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object e in list) n.Add(Copy(e, map));
                return n;
            }
            // A value of a type the serializer does not keep, such as a Dictionary, is shared by
            // reference with the copy here. Unity leaves that field of a clone as its constructor
            // or initializer set it.
            if (!IsData(t)) return value;
            object copy = New(t);
            CopyFields(value, copy, map);
            return copy;
        }

        /// <summary>
        /// The serializer never leaves a public field of a component null: arrays become empty
        /// arrays, strings "", [Serializable] classes (and null elements of their arrays) new
        /// instances, recursively.
        /// </summary>
        internal static void FillDefaults(object obj, int depth)
        {
            // Nesting stops after depth 7 here. Unity's serializer goes to a depth limit of 10, so
            // deeper nested [Serializable] fields stay null in this stub.
            if (depth > 7) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (f.DeclaringType.Namespace == "UnityEngine") continue;
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (t == typeof(string) && v == null) f.SetValue(obj, "");
                else if (t.IsArray)
                {
                    Type e = t.GetElementType();
                    Array a = (Array)v ?? Array.CreateInstance(e, 0);
                    if (IsData(e))
                        for (int i = 0; i < a.Length; i++)
                        {
                            object item = a.GetValue(i) ?? New(e);
                            FillDefaults(item, depth + 1);
                            a.SetValue(item, i);
                        }
                    f.SetValue(obj, a);
                }
                else if (IsData(t))
                {
                    v = v ?? New(t);
                    FillDefaults(v, depth + 1);
                    f.SetValue(obj, v);
                }
            }
        }

        /// <summary>The fields the serializer keeps: public ones, not [NonSerialized]; all of the engine's own.</summary>
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || t.Namespace == "UnityEngine"))
                        yield return f;
        }

        static bool IsData(Type t)
        {
            return t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && t != typeof(string) && t != typeof(object)
                && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t);
        }

        static object New(Type t)
        {
            return t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// A running routine: it resumes the frame after it yields null or any other value, once the
    /// scaled time of a WaitForSeconds has passed, or as soon as a Coroutine it yields has ended.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        int resumeFrame;
        float resumeTime;
        Coroutine waitingOn;
        readonly List<Coroutine> waiters = new List<Coroutine>();

        internal bool Ready { get { return !done && waitingOn == null && Scene.frame >= resumeFrame && Time.time >= resumeTime; } }

        internal void Step()
        {
            while (!done)
            {
                bool more;
                try { more = routine.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (done) return;
                if (!more)
                {
                    Kill();
                    foreach (Coroutine w in waiters)
                    {
                        w.waitingOn = null;
                        if (!w.done) w.Step();
                    }
                    return;
                }
                var child = routine.Current as Coroutine;
                if (child != null)
                {
                    if (child.done) continue;
                    waitingOn = child;
                    child.waiters.Add(this);
                    return;
                }
                // Any other yielded object, an IEnumerator included, only waits one frame here.
                // Unity waits for a yielded IEnumerator to finish before resuming.
                var wait = routine.Current as WaitForSeconds;
                resumeFrame = Scene.frame + 1;
                resumeTime = wait != null ? Time.time + wait.seconds : float.MinValue;
                return;
            }
        }

        internal void Kill()
        {
            done = true;
            Scene.routines.Remove(this);
        }
    }
}
