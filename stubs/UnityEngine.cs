// Stand-in for the UnityEngine runtime: objects, components and math types, with no engine, renderer or physics behind them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> live = new List<Object>();
        private string objectName;

        /// <summary>
        /// An unnamed object reports its class name here, a component included; in Unity a
        /// component's name is its game object's name, and new GameObject() is named "New Game
        /// Object".
        /// </summary>
        public string name { get => objectName ?? GetType().Name; set => objectName = value; }

        /// <summary>Copies an object; a game object is copied with all its components, as a prefab is.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go)
                return (T)(Object)go.Clone();
            if (original is Component component)
                return (T)(Object)component.gameObject.Clone().GetComponent(component.GetType());
            return (T)original.MemberwiseClone();
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            T copy = Instantiate(original);
            ((copy as GameObject)?.transform ?? (copy as Component)?.transform)?.SetParent(parent);
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Instantiate(original, position, rotation);
            ((copy as GameObject)?.transform ?? (copy as Component)?.transform)?.SetParent(parent);
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform transform = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (transform != null)
            {
                transform.position = position;
                transform.rotation = rotation;
            }
            return copy;
        }

        /// <summary>
        /// Destruction takes effect at once here: the object leaves FindObjectsOfType results
        /// straight away, whereas Unity destroys it only after the current frame's update.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.destroyed = true;
                go.activeSelf = false;
                live.Remove(go);
                foreach (Transform child in go.transform.children.ToList())
                    Destroy(child.gameObject);
            }
            else if (obj is Component component)
                component.gameObject?.RemoveComponent(component);
        }

        /// <summary>
        /// The delay is ignored and the object is destroyed at once, unlike Unity, which waits that
        /// many seconds.
        /// </summary>
        public static void Destroy(Object obj, float delay) => Destroy(obj);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            live.OfType<GameObject>().Where(g => g.activeSelf).SelectMany(g => g.GetComponents<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        internal static void Track(GameObject go) => live.Add(go);

        /// <summary>
        /// A component removed by Destroy still tests true here while its game object lives, unlike
        /// Unity, where a destroyed component tests false.
        /// </summary>
        public static implicit operator bool(Object obj) => obj != null && !(obj is GameObject g && g.destroyed) && !(obj is Component c && c.gameObject != null && c.gameObject.destroyed);
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        internal bool destroyed;

        public GameObject() : this(null)
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            // The transform is not put in the component list, so GetComponent<Transform>() and
            // GetComponents<Component>() leave it out, unlike Unity, where every game object's
            // Transform is one of its components.
            transform = new Transform { gameObject = this };
            Track(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; internal set; } = true;

        public int layer { get; set; }

        /// <summary>
        /// Parents are not consulted, unlike Unity, where an object under an inactive parent is
        /// inactive in the hierarchy.
        /// </summary>
        public bool activeInHierarchy => activeSelf;

        public GameObject gameObject => this;

        /// <summary>
        /// No OnEnable or OnDisable is sent here, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Creates the component on this object and sends it Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type));

        private Component Attach(Component component, bool awake = true)
        {
            component.gameObject = this;
            components.Add(component);
            if (awake)
                Awake(component);
            return component;
        }

        private static void Awake(Component component) => Message.Send(component, "Awake");

        internal void RemoveComponent(Component component) => components.Remove(component);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() =>
            GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too, unlike Unity, whose default skips inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// Copies the object as Unity instantiates a prefab: new components (with their own field
        /// initialisers) whose public and [SerializeField] fields take the original's values, then
        /// the children, each component sent Awake.
        /// </summary>
        internal GameObject Clone()
        {
            var copy = new GameObject(name) { layer = layer };
            copy.transform.position = transform.position;
            copy.transform.rotation = transform.rotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                var clone = (Component)Activator.CreateInstance(component.GetType());
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                                 .Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                        field.SetValue(clone, field.GetValue(component));
                copy.Attach(clone, false);
            }
            foreach (Transform child in transform.children)
                child.gameObject.Clone().transform.SetParent(copy.transform);
            foreach (Component component in copy.components.Where(c => !(c is Transform)).ToList())
                Awake(component);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject?.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// Local and world positions are one value here, with no parent offset, unlike Unity.
        /// </summary>
        public Vector3 localPosition { get => position; set => position = value; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 forward
        {
            get => rotation * new Vector3(0, 0, 1);
            set => rotation = Quaternion.Euler(0, (float)(Math.Atan2(value.x, value.z) * 180 / Math.PI), 0);
        }

        public Transform parent { get; private set; }

        /// <summary>
        /// Children keep their stored positions, so moving or rotating a parent here never moves
        /// its children, unlike Unity.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Only direct children match the whole name; Unity also takes a path such as "a/b".
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void Rotate(float x, float y, float z) => rotation = rotation * Quaternion.Euler(x, y, z);

        /// <summary>
        /// The turn is built from Euler angles of axis times angle, which equals Unity's turn about
        /// the axis only for a single unit axis such as up.
        /// </summary>
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.Euler(axis.x * angle, axis.y * angle, axis.z * angle);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its end at once: the stand-in has no frame loop to spread it over.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Yielded values are ignored: a yielded IEnumerator is not run as a nested routine, as
            // Unity would run it.
            while (routine != null && routine.MoveNext())
            {
            }
            return new Coroutine();
        }

        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null));

        /// <summary>
        /// Does nothing here, since routines have already finished; Unity stops the named routine.
        /// </summary>
        public void StopCoroutine(string methodName)
        {
        }

        public void StopCoroutine(Coroutine routine)
        {
        }
    }

    public class Coroutine
    {
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
        }
    }

    public class Camera : Behaviour
    {
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Shader : Object
    {
        /// <summary>
        /// A shader is returned for any name, unlike Unity, which returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string shaderName) => new Shader { name = shaderName };
    }

    public class Material : Object
    {
        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;

        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => properties[name] = value;

        public void SetFloat(string name, float value) => properties[name] = value;
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;

        public Material material { get; set; } = new Material();

        /// <summary>
        /// Starts empty, unlike Unity, where materials[0] is the renderer's material.
        /// </summary>
        public Material[] materials { get; set; } = new Material[0];
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized => magnitude > 0 ? this / magnitude : zero;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// Equality is exact here; Unity treats vectors closer than about 1e-5 as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;
        public override bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion Euler(float ex, float ey, float ez)
        {
            double r = Math.PI / 360;
            double cx = Math.Cos(ex * r), sx = Math.Sin(ex * r), cy = Math.Cos(ey * r), sy = Math.Sin(ey * r), cz = Math.Cos(ez * r), sz = Math.Sin(ez * r);
            return new Quaternion((float)(sx * cy * cz + cx * sy * sz), (float)(cx * sy * cz - sx * cy * sz), (float)(cx * cy * sz - sx * sy * cz), (float)(cx * cy * cz + sx * sy * sz));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Cross(u, v);
            return v + q.w * t + Cross(u, t);
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
        public static Color cyan => new Color(0, 1, 1);
        public static Color magenta => new Color(1, 0, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color grey => gray;
        public static Color clear => new Color(0, 0, 0, 0);

        public static bool operator ==(Color x, Color y) => x.Equals(y);
        public static bool operator !=(Color x, Color y) => !x.Equals(y);

        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) =>
            $"{(int)Math.Round(Mathf.Clamp01(c.r) * 255):X2}{(int)Math.Round(Mathf.Clamp01(c.g) * 255):X2}{(int)Math.Round(Mathf.Clamp01(c.b) * 255):X2}";
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float value => (float)random.NextDouble();

        public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;

        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

        public static int RandomRangeInt(int min, int max) => Range(min, max);
    }

    public static class Time
    {
        /// <summary>
        /// Settable here so tests drive the clock; Unity's deltaTime and time are read-only.
        /// </summary>
        public static float deltaTime { get; set; } = 1f / 60f;

        public static float time { get; set; }
    }

    /// <summary>The engine's frame loop: one frame sends Update to every enabled behaviour of the active objects.</summary>
    public static class PlayerLoop
    {
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // No Start is sent before a behaviour's first Update, and parents' active state is not
            // checked, unlike Unity.
            foreach (Behaviour behaviour in Object.FindObjectsOfType<Behaviour>().Where(b => b.enabled))
                Message.Send(behaviour, "Update");
        }
    }

    /// <summary>Sends a message as Unity does: the named method of the component's class or of a base class, public or private.</summary>
    internal static class Message
    {
        public static void Send(Component component, string name, params object[] args)
        {
            Type[] parameters = args.Select(a => a.GetType()).ToArray();
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, parameters, null);
                if (method != null)
                {
                    method.Invoke(component, args);
                    return;
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for the process, unlike Unity, which saves them to disk.
        /// </summary>
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void SetInt(string key, int value) => values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out object v) ? (int)v : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out object v) ? (string)v : defaultValue;
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// string.GetHashCode can change from one process to the next on .NET Core, unlike Unity's
        /// hash, which is fixed for a name.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        /// <summary>
        /// The value is discarded; no animator state is kept.
        /// </summary>
        public void SetBool(int id, bool value)
        {
        }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }
}

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Collision
    {
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    /// <summary>
    /// The physics stand-in: no colliders, only a flat ground at height 0. Each step moves every
    /// rigidbody by its velocity under gravity; one that reaches the ground stops on it, and its
    /// object receives OnCollisionEnter.
    /// </summary>
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        public static void Simulate(float step)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                body.velocity += gravity * step;
                Vector3 position = body.transform.position + body.velocity * step;
                if (position.y <= 0 && body.velocity.y < 0)
                {
                    body.transform.position = new Vector3(position.x, 0, position.z);
                    body.velocity = Vector3.zero;
                    var collision = new Collision();
                    foreach (Component component in body.GetComponents<Component>())
                        Message.Send(component, "OnCollisionEnter", collision);
                }
                else
                    body.transform.position = position;
            }
        }
    }

    public class Light : Behaviour
    {
    }

    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            public float duration;
            public Color startColor;
        }

        public MainModule main = new MainModule { duration = 1f, startColor = Color.white };

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        public void Clear()
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;

        public Sprite sprite { get; set; }
    }
}
