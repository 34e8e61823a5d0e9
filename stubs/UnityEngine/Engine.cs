// Stand-in for Unity's object model and player loop: objects that compare equal to null once destroyed,
// components, messages sent by reflection, Instantiate, coroutines and the frame loop. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        public virtual string name { get; set; }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        /// <summary>
        /// Equals here is plain reference identity, so a destroyed object's Equals(null) is false.
        /// Unity's Equals, like ==, treats a destroyed object as equal to null.
        /// </summary>
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original) => Instantiate(original, null, true);
        public static GameObject Instantiate(GameObject original, Transform parent) => Instantiate(original, parent, false);
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            var copy = Engine.Clone(original);
            copy.transform.SetParent(parent, worldPositionStays);
            Engine.Wake(copy);
            return copy;
        }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var copy = Engine.Clone(original);
            copy.transform.SetParent(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.Wake(copy);
            return copy;
        }
        /// <summary>
        /// Destroying here sends no OnDisable or OnDestroy to the scripts that are removed, unlike
        /// Unity, which sends both.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o) Engine.doomed.Add(o);
        }
        public static void DestroyImmediate(Object o) => Engine.Kill(o);
        public static T[] FindObjectsOfType<T>() => Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.GetComponents<T>()).ToArray();
        public static void DontDestroyOnLoad(Object o) => ((o as Component)?.gameObject ?? (GameObject)o).kept = true;
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true, kept, prefab;
        public Transform transform;
        /// <summary>
        /// Any string can be set as the tag here. Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && !prefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public T AddComponent<T>() where T : Component => (T)Engine.Add(this, typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        /// <summary>
        /// Changing the active state here sends only Awake, and only to scripts not yet awoken.
        /// Unity also sends OnEnable and OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            Engine.Wake(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool CompareTag(string t) => gameObject.tag == t;
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field here, so changing it sends no OnEnable or OnDisable, unlike
        /// Unity's enabled property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.coroutines.RemoveAll(c => c.routine == routine);
        public void StopAllCoroutines() => Engine.coroutines.RemoveAll(c => c.owner == this);
    }

    public class Transform : Component
    {
        public Vector3 localPosition, localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        Transform up;
        internal List<Transform> children = new List<Transform>();

        public Transform parent => up;
        public Vector3 lossyScale => up == null ? localScale : Vector3.Scale(up.lossyScale, localScale);
        public Vector3 position
        {
            get => up == null ? localPosition : up.position + up.rotation * Vector3.Scale(up.lossyScale, localPosition);
            set
            {
                if (up == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 s = up.lossyScale, p = Quaternion.Inverse(up.rotation) * (value - up.position);
                localPosition = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
            }
        }
        public Quaternion rotation
        {
            get => up == null ? localRotation : up.rotation * localRotation;
            set => localRotation = up == null ? value : Quaternion.Inverse(up.rotation) * value;
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            up?.children.Remove(this);
            up = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => up == null ? 0 : up.children.IndexOf(this);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float resumeAt;
        internal int frame;

        internal bool MoveNext()
        {
            try
            {
                if (!routine.MoveNext())
                    return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + e);
                return false;
            }
            frame = Engine.frame;
            if (routine.Current is WaitForSeconds w)
                resumeAt = Time.time + w.seconds;
            return true;
        }

        internal bool Ready => frame != Engine.frame && (routine.Current is WaitForSeconds ? Time.time >= resumeAt - 1e-4f
            : !(routine.Current is WaitUntil u) || u.predicate());
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitUntil
    {
        internal Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }

    // The player loop. The start calls Reset, Step and Broadcast; the rest is Unity's own work.
    public static class Engine
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> doomed = new List<Object>();
        internal static bool building;
        internal static int frame;
        public static bool quit;
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            doomed.Clear();
            Physics2D.Reset();
            SceneManager.Reset();
            Input.Reset();
            Random.InitState(0);
            Time.time = 0;
            Time.timeScale = 1;
            frame = 0;
            quit = false;
        }

        // A GameObject made outside every scene: it runs nothing and outlives scene loads.
        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

        /// <summary>
        /// Each frame here runs exactly one FixedUpdate and one physics step, with deltaTime fixed
        /// at fixedDeltaTime times timeScale. In Unity the frame time varies, and a frame may run
        /// zero or several fixed steps.
        /// </summary>
        public static void Step()
        {
            frame++;
            Time.deltaTime = Time.fixedDeltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            for (var fresh = Live().Where(b => b.enabled && !b.started).ToList(); fresh.Count > 0; fresh = Live().Where(b => b.enabled && !b.started).ToList())
                foreach (var b in fresh)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            if (Time.timeScale > 0)
            {
                Broadcast("FixedUpdate");
                Physics2D.Step(Time.deltaTime);
            }
            Broadcast("Update");
            foreach (var c in coroutines.ToArray())
            {
                if (!coroutines.Contains(c))
                    continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy || (c.Ready && !c.MoveNext()))
                    coroutines.Remove(c);
            }
            Input.EndFrame();
            foreach (var o in doomed.ToArray())
                Kill(o);
            doomed.Clear();
            SceneManager.Tick();
        }

        // What Destroy has doomed gets no more messages, though it goes only at the end of the frame.
        static List<MonoBehaviour> Live() => objects.Where(o => o.activeInHierarchy && !doomed.Contains(o)).SelectMany(o => o.components)
            .OfType<MonoBehaviour>().Where(b => !doomed.Contains(b)).ToList();

        public static void Broadcast(string message, params object[] args)
        {
            foreach (var b in Live())
                if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
                    Send(b, message, args);
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            if (!methods.TryGetValue((c.GetType(), message), out var m))
                methods[(c.GetType(), message)] = m = c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                m?.Invoke(c, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("Exception: " + e.InnerException);
            }
        }

        internal static Coroutine Run(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            if (c.MoveNext())
                coroutines.Add(c);
            return c;
        }

        internal static void Wake(GameObject go)
        {
            if (building || !go.activeInHierarchy)
                return;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray())
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
            foreach (var t in go.transform.children.ToArray())
                Wake(t.gameObject);
        }

        internal static void Wake()
        {
            foreach (var go in objects.ToArray())
                Wake(go);
        }

        internal static void Kill(Object o)
        {
            if (o is GameObject go)
            {
                foreach (var t in go.transform.children.ToArray())
                    Kill(t.gameObject);
                foreach (var c in go.components)
                    c.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component c)
                c.gameObject.components.Remove(c);
            if (o != null)
                o.destroyed = true;
        }

        internal static Component Add(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = go;
            go.components.Add(c);
            Fill(c);
            Wake(go);
            return c;
        }

        // Unity gives a script's serialized fields of list, array, string and [Serializable] class type empty values.
        static void Fill(object o, int depth = 0)
        {
            for (var type = o.GetType(); type != typeof(object) && type.Assembly != typeof(Object).Assembly && depth < 5; type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type t = f.FieldType;
                    if (!Serialized(f) || f.GetValue(o) != null)
                        continue;
                    object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                        : typeof(IList).IsAssignableFrom(t) || (t.IsSerializable && t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)) ? Activator.CreateInstance(t) : null;
                    f.SetValue(o, v);
                    if (v != null && !(v is IList) && !(v is string))
                        Fill(v, depth + 1);
                }
        }

        static bool Serialized(FieldInfo f) => !f.IsNotSerialized && (f.IsPublic || f.DeclaringType.Assembly == typeof(Object).Assembly || f.IsDefined(typeof(SerializeField)));

        // Instantiate: a copy of the whole hierarchy, with references into it pointed at the copies.
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<object, object>();
            var pairs = new List<(Component, Component)>();
            var copy = Copy(original, map, pairs);
            copy.name = original.name + "(Clone)";
            copy.transform.localPosition = original.transform.position;
            copy.transform.localRotation = original.transform.rotation;
            foreach (var (from, to) in pairs)
                CopyFields(from, to, map);
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer, active = original.active };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var c in original.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = copy;
                copy.components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in original.transform.children)
                Copy(child.gameObject, map, pairs).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v is Delegate || v.GetType().IsValueType)
                return v;
            if (map.TryGetValue(v, out var mapped))
                return mapped;
            if (v is Object)
                return v;
            if (v is IList list)
            {
                var type = v.GetType();
                IList copy = type.IsArray ? Array.CreateInstance(type.GetElementType(), list.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < list.Count; i++)
                    if (type.IsArray)
                        copy[i] = CopyValue(list[i], map);
                    else
                        copy.Add(CopyValue(list[i], map));
                return copy;
            }
            if (!v.GetType().IsSerializable || v.GetType().Assembly == typeof(object).Assembly)
                return v;
            var n = Activator.CreateInstance(v.GetType());
            map[v] = n;
            CopyFields(v, n, map);
            return n;
        }
    }
}
