// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Transform,
// MonoBehaviour, ScriptableObject), lifecycle messages, coroutines and yield instructions.
// Not the engine: a plain replacement so the game's scripts run; Host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>Destroyed objects compare equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || a.destroyed;
            var bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o == null);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);

        public static void Destroy(Object obj) => Host.QueueDestroy(obj);

        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public Transform transform { get; private set; }
        public string tag = "Untagged";

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Host.Objects.Add(this);
            foreach (var t in types)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            if (activeInHierarchy) Host.Wake(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            // The name is copied once here, so renaming the GameObject later leaves its
            // components' names unchanged, whereas in Unity a component's name is always its
            // GameObject's name. The same applies to clones: a cloned root's components keep the
            // name without "(Clone)".
            c.name = name;
            components.Add(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            var wasActive = activeInHierarchy;
            active = value;
            if (!wasActive && activeInHierarchy) Host.WakeHierarchy(this);
            if (wasActive && !activeInHierarchy) Host.StopHierarchyCoroutines(this);
        }

        internal IEnumerable<Component> Components => components;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;

        /// <summary>
        /// Local values are kept as they are; the game sets them after every reparent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            // worldPositionStays is never read here; in Unity, when it is true, the local
            // position, rotation and scale are rewritten so the world pose is kept.
            var wasActive = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = newParent;
            _parent?.children.Add(this);
            if (!wasActive && gameObject.activeInHierarchy) Host.WakeHierarchy(gameObject);
            if (wasActive && !gameObject.activeInHierarchy) Host.StopHierarchyCoroutines(gameObject);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax = Vector2.one;
        public Vector2 anchoredPosition;
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so changing it sends no OnEnable or OnDisable message, which
        /// Unity's enabled property does send.
        /// </summary>
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Host.Coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.finished = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Host.Coroutines)
                if (co.owner == this) co.finished = true;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// The new() constraint is stricter than Unity's, which needs only a ScriptableObject type.
        /// Unlike Unity, this stub calls no Awake or OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public class Sprite : Object { }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    /// <summary>
    /// A running routine: a stack of iterators, so a yielded IEnumerator runs nested and its
    /// caller resumes when it ends.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal int yieldFrame;
        internal float resumeAt;
        internal bool endOfFrame;
        internal AsyncOperation operation;
        internal Coroutine awaited;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready(bool endOfFramePhase)
        {
            if (finished) return false;
            if (endOfFrame) return endOfFramePhase;
            if (endOfFramePhase || yieldFrame >= Time.frameCount) return false;
            if (operation != null) return operation.isDone;
            if (awaited != null) return awaited.finished;
            return Time.time >= resumeAt;
        }

        internal void Step()
        {
            endOfFrame = false;
            operation = null;
            awaited = null;
            resumeAt = 0;
            while (!finished && stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    finished = true;
                    Debug.LogException(e);
                    return;
                }
                if (finished) return;
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                yieldFrame = Time.frameCount;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        resumeAt = Time.time + wait.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        endOfFrame = true;
                        return;
                    case AsyncOperation op:
                        operation = op;
                        return;
                    case Coroutine co:
                        awaited = co;
                        return;
                    default:
                        return;
                }
            }
            finished = true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public class MultilineAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Print(Convert.ToString(message));
        public static void LogError(object message) => Host.Print("error: " + message);
        public static void LogException(Exception e) => Host.Print("exception: " + e);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    /// <summary>Copies a GameObject tree as Unity's Instantiate does.</summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original)
        {
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go);
                case Component c:
                    var copy = CloneTree(c.gameObject);
                    return copy.GetComponent(c.GetType());
                case ScriptableObject so:
                    var map0 = new Dictionary<Object, Object>();
                    var clone = (Object)Activator.CreateInstance(so.GetType());
                    CopyFields(so, clone, map0);
                    clone.name = so.name + "(Clone)";
                    return clone;
                // Other Object kinds, such as TextAsset or Sprite, throw here, whereas Unity's
                // Instantiate accepts any Object.
                default:
                    throw new ArgumentException("Cannot instantiate " + original);
            }
        }

        private static GameObject CloneTree(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var root = CopyObject(original, null, map);
            root.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform))
                    CopyFields(c, pair.Value, map);
            if (root.activeInHierarchy) Host.WakeHierarchy(root);
            return root;
        }

        private static GameObject CopyObject(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var isRect = original.transform is RectTransform;
            var copy = isRect ? new GameObject(original.name, typeof(RectTransform)) : new GameObject(original.name);
            copy.active = original.active;
            copy.tag = original.tag;
            map[original] = copy;
            map[original.transform] = copy.transform;
            var t = copy.transform;
            t.localPosition = original.transform.localPosition;
            t.localRotation = original.transform.localRotation;
            t.localScale = original.transform.localScale;
            if (isRect)
            {
                var src = (RectTransform)original.transform;
                var dst = (RectTransform)t;
                dst.anchorMin = src.anchorMin;
                dst.anchorMax = src.anchorMax;
                dst.anchoredPosition = src.anchoredPosition;
            }
            if (parent != null) t.SetParent(parent);
            foreach (var c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in original.transform.children.ToArray())
                CopyObject(child.gameObject, t, map);
            return copy;
        }

        /// <summary>
        /// Copies the serialized fields (public or [SerializeField]); references into the copied
        /// tree are pointed at the copy, and lists are copied.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.GetCustomAttribute<NonSerializedAttribute>() != null || f.IsInitOnly) continue;
                    f.SetValue(target, Remap(f.GetValue(source), map));
                }
            }
            if (source is Behaviour b) ((Behaviour)target).enabled = b.enabled;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && !(o is null) && map.TryGetValue(o, out var mapped)) return mapped;
            // Only generic lists are copied. An array, or an instance of a plain class, stays
            // shared with the original, whereas Unity gives the clone its own copy of serialized
            // arrays and serializable class fields.
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}
