// Stand-in for the Unity engine (UnityEngine): not Unity. Plain objects, components and a frame
// loop that StandInLoop.Step drives: Awake on AddComponent, Start and Update each frame, and
// coroutines resumed after Update (null, WaitForSeconds and nested enumerators).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId = 1;
        private readonly int _id = _nextId++;
        internal bool destroyed;

        public string name { get; set; }

        public int GetInstanceID() => _id;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in GameObject.all.ToArray())
            {
                // Unlike Unity, which leaves out inactive objects, this stub also returns
                // components of inactive GameObjects.
                if (go is T g && g) return g;
                foreach (var c in go.components)
                    if (c is T t && t) return t;
            }
            return null;
        }

        public static void Destroy(Object obj)
        {
            // The object goes at once, with OnDisable and OnDestroy run inside the call; Unity
            // waits until after the current frame's Update loop.
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (var c in go.components.ToArray()) Destroy(c);
                go.destroyed = true;
                GameObject.all.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.enabled && c.gameObject.activeSelf) StandInLoop.Call(c, "OnDisable");
                StandInLoop.Call(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject() : this("GameObject") { }

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            // Awake runs through reflection on any component type, and even when the GameObject is
            // inactive; Unity sends it only to MonoBehaviours and waits until the object is
            // active.
            StandInLoop.Call(c, "Awake");
            if (c is Behaviour b && b.enabled && activeSelf) StandInLoop.Call(c, "OnEnable");
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            // Only this GameObject's components are told; unlike Unity, child objects under its
            // Transform are not deactivated.
            foreach (var c in components.ToArray())
                if (c is Behaviour b && b.enabled) StandInLoop.Call(c, value ? "OnEnable" : "OnDisable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeSelf) StandInLoop.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal bool done;
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            coroutines.Add(co);
            StandInLoop.Advance(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines) co.done = true;
            coroutines.Clear();
        }
    }

    /// <summary>The stand-in's frame loop: what the engine does once per frame.</summary>
    public static class StandInLoop
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Hooks that run once a frame after Update, for other stand-ins' clocks.</summary>
        public static event Action<float> onFrame;

        internal static void Call(object target, string method)
        {
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, Flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                m.Invoke(target, null);
                return;
            }
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            onFrame?.Invoke(deltaTime);
            foreach (var mb in Live())
            {
                if (!mb || !mb.enabled || !mb.gameObject.activeSelf) continue;
                if (!mb.started) { mb.started = true; Call(mb, "Start"); }
                Call(mb, "Update");
            }
            foreach (var mb in Live())
                foreach (var co in mb.coroutines.ToArray())
                    if (mb && mb.gameObject.activeSelf) Advance(co);
        }

        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += deltaTime) Step(deltaTime);
        }

        private static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in GameObject.all.ToArray())
                foreach (var c in go.components)
                    if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        internal static void Advance(Coroutine co)
        {
            while (!co.done && co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                if (top is WaitRoutine w && !w.MoveNext()) { co.stack.Pop(); continue; }
                if (top is WaitRoutine) return;
                if (!top.MoveNext()) { co.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds s: co.stack.Push(new WaitRoutine(() => Time.time, s.seconds)); return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    // A yielded Coroutine resumes next frame here; Unity waits until that
                    // coroutine finishes.
                    default: return;
                }
            }
            co.done = true;
            co.owner.coroutines.Remove(co);
        }

        /// <summary>Waits until a clock has moved by the given time; first check is the next frame.</summary>
        public sealed class WaitRoutine : IEnumerator
        {
            private readonly Func<float> _clock;
            private readonly float _until;
            private bool _first = true;

            public WaitRoutine(Func<float> clock, float seconds) { _clock = clock; _until = clock() + seconds; }
            public object Current => null;
            public bool MoveNext()
            {
                if (_first) { _first = false; return true; }
                return _clock() < _until - 1e-5f;
            }
            public void Reset() { }
        }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
    }

    public static class Random
    {
        /// <summary>The stand-in's source; a test may replace it to fix the rolls.</summary>
        public static System.Random source = new System.Random();
        /// <summary>
        /// NextDouble never gives 1, so unlike Unity's inclusive value, Range(float) never returns
        /// max.
        /// </summary>
        public static float value => (float)source.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => max <= min ? min : source.Next(min, max);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        /// <summary>
        /// Math.Clamp throws when min is greater than max; Unity's Mathf.Clamp returns a value
        /// instead.
        /// </summary>
        public static float Clamp(float v, float min, float max) => Math.Clamp(v, min, max);
        public static int Clamp(int v, int min, int max) => Math.Clamp(v, min, max);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture2D : Object
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is not kept, unlike Unity.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}

namespace UnityEngine.SceneManagement
{
    // Stand-in namespace for Unity's scene management: the mod imports it and calls nothing in it.
    public sealed class SceneManager { private SceneManager() { } }
}

namespace UnityEngine.Serialization
{
    // Stand-in namespace for Unity's serialization helpers: imported, nothing in it is called.
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
