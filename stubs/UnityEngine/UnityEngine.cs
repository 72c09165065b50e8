// A plain stand-in for the Unity engine, not Unity: Unity cannot be had here. It holds only the members
// that the game's scripts call, and the player loop (Player) that examples/Play drives as the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Clones original's GameObject with its components, places the clone and puts it in the scene;
        // returns the clone, or its component that matches original.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var clone = new GameObject(source.name);
            clone.SetActive(source.activeInHierarchy);
            clone.components.Clear();
            foreach (var component in source.components) clone.components.Add(component.CloneFor(clone));
            clone.transform = clone.GetComponent<Transform>();
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return original is GameObject ? clone as T : clone.components[source.components.IndexOf(original as Component)] as T;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Player.scene.Add(this);
        }

        public Transform transform { get; internal set; }
        // No parents here: an object is active in the hierarchy when its own flag is set.
        public bool activeInHierarchy => active;
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            // Unity calls Awake on a component when it is added; this stub never calls Awake.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => Player.scene.Find(o => o.active && o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        // The clone's copy: fields copied, List fields as lists of their own, as Unity's serializer copies them.
        internal virtual Component CloneFor(GameObject clone)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = clone;
            foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (field.FieldType.IsGenericType && field.GetValue(this) is IList list)
                    field.SetValue(copy, Activator.CreateInstance(field.FieldType, list));
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        // Calls methodName, private too, time seconds on and then every repeatRate seconds.
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Player.invokes.Add(new Player.Invocation { target = this, method = methodName, due = Player.time + time, rate = repeatRate });
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        /// <summary>
        /// With no parents, the local rotation is the world rotation; under a parent in Unity the
        /// two differ.
        /// </summary>
        public Quaternion localRotation { get => rotation; set => rotation = value; }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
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

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double half = angle * Math.PI / 360, scale = Math.Sin(half) / Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            return new Quaternion((float)(axis.x * scale), (float)(axis.y * scale), (float)(axis.z * scale), (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var turned = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(turned.x, turned.y, turned.z);
        }

        // In degrees, each in [0, 360), turned about z, then x, then y, as Unity reads them.
        public Vector3 eulerAngles => new Vector3(
            Degrees(Math.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
            Degrees(Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y))),
            Degrees(Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z))));

        static float Degrees(double radians) => ((float)(radians * 180 / Math.PI) % 360 + 360) % 360;
    }

    public record struct Color(float r, float g, float b, float a)
    {
        public static Color red => new Color(1, 0, 0, 1);
        public static Color yellow => new Color(1, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color cyan => new Color(0, 1, 1, 1);
        public static Color magenta => new Color(1, 0, 1, 1);
    }

    public class Material
    {
        public Color color;
    }

    public class Renderer : Component
    {
        public Material material = new Material();

        // Each clone has a material of its own, so that colouring one never colours another.
        internal override Component CloneFor(GameObject clone)
        {
            var copy = (Renderer)base.CloneFor(clone);
            copy.material = new Material { color = material.color };
            return copy;
        }
    }

    public class AudioClip : Object
    {
    }

    // The stand-in for the sound device: it prints the clip's name.
    public class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip) => Console.WriteLine("sound: " + clip.name);
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public static class Debug
    {
        /// <summary>
        /// Unity sends this to its log; here it goes to standard output, where the tests count
        /// lines such as "NewBlock".
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
    }

    public enum KeyCode
    {
        W, A, S, D, UpArrow, DownArrow, LeftArrow, RightArrow, Q, E, Space, B, LeftShift, RightShift, Escape
    }

    public static class Input
    {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
    }

    public static class Application
    {
        /// <summary>
        /// Unity closes the player here; this only sets the flag the host reads, and the current
        /// frame still runs to its end.
        /// </summary>
        public static void Quit() => Player.hasQuit = true;
    }

    // The player loop, as Unity runs it, and the scene it runs: what the host drives.
    public static class Player
    {
        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float due, rate;
        }

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        internal static float time { get; private set; }
        public static bool hasQuit { get; internal set; }
        public static IEnumerable<GameObject> objects => scene;

        // Starts from an empty scene, with the clock at 0.
        public static void LoadScene()
        {
            scene.Clear();
            invokes.Clear();
            started.Clear();
            Input.held.Clear();
            time = 0;
            hasQuit = false;
        }

        // Takes the object out of the scene as a prefab asset: it never starts nor updates, and Find does not see it.
        public static GameObject Asset(GameObject prefab)
        {
            scene.Remove(prefab);
            return prefab;
        }

        // One frame with keys held: Start once on each behaviour before its first Update, then Update, then the due invokes.
        public static void Frame(float deltaTime, IEnumerable<KeyCode> keys)
        {
            Input.held = new HashSet<KeyCode>(keys);
            time += deltaTime;
            List<MonoBehaviour> starting;
            while ((starting = Behaviours().Where(started.Add).ToList()).Count > 0)
                foreach (var behaviour in starting) Call(behaviour, "Start");
            foreach (var behaviour in Behaviours().Where(started.Contains).ToList())
                if (behaviour.gameObject.activeInHierarchy) Call(behaviour, "Update");
            foreach (var invocation in invokes.ToList())
                for (; invocation.due <= time; invocation.due += invocation.rate) Call(invocation.target, invocation.method);
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>());

        static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }
}
