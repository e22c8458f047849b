// Stand-in for the Unity engine: objects, components and the player loop as Unity runs them.
// PlayerLoop is the host's side, which Unity itself keeps hidden.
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
        private bool destroyed;

        public static void DestroyImmediate(Object obj) => obj.destroyed = true;

        // A destroyed object equals null and is false, as in Unity.
        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// Calls Awake, then OnEnable.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            PlayerLoop.Send(component, "Awake");
            if (component is Behaviour behaviour && behaviour.enabled)
                PlayerLoop.Send(component, "OnEnable");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject Find(string name) => all.Find(g => g.name == name);

        public static GameObject FindGameObjectWithTag(string tag) => all.Find(g => g.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // No hierarchy: the object's own components.
        public T[] GetComponentsInChildren<T>() => gameObject.components.OfType<T>().ToArray();
    }

    public enum Space
    {
        World,
        Self
    }

    /// <summary>
    /// No hierarchy and scale 1: the local space is the world space.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, Vector3.one);
        public Matrix4x4 worldToLocalMatrix =>
            Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(rotation), Vector3.one) * Matrix4x4.TRS(-position, Quaternion.identity, Vector3.one);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.Self ? rotation * translation : translation;

        public void Rotate(Vector3 axis, float angle, Space relativeTo) =>
            Rotate(Quaternion.AngleAxis(angle, axis), relativeTo);

        public void Rotate(Vector3 eulers, Space relativeTo) => Rotate(Quaternion.Euler(eulers), relativeTo);

        private void Rotate(Quaternion q, Space relativeTo) =>
            rotation = relativeTo == Space.Self ? rotation * q : q * rotation;

        public void LookAt(Transform target) => LookAt(target, Vector3.up);

        public void LookAt(Transform target, Vector3 worldUp) =>
            rotation = Quaternion.LookRotation(target.position - position, worldUp);

        public Vector3 TransformPoint(float x, float y, float z) => position + rotation * new Vector3(x, y, z);

        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;

        /// <summary>
        /// A change calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled)
                    return;
                isEnabled = value;
                PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Runs to the first yield at once; PlayerLoop resumes it once a frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                PlayerLoop.coroutines.Add(routine);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteAlways : Attribute
    {
    }

    public static class Time
    {
        /// <summary>
        /// One fixed frame.
        /// </summary>
        public static float deltaTime => 1f / 60f;
    }

    public static class Application
    {
        /// <summary>
        /// Host side: set by Quit, ends the run.
        /// </summary>
        public static bool hasQuit;

        public static void Quit() => hasQuit = true;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);

        // The renderer is not rebuilt: nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    /// <summary>
    /// Host side: runs the frames. Not a Unity class.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<IEnumerator> coroutines = new List<IEnumerator>();

        /// <summary>
        /// Starts a new run: no objects, coroutines, keys, devices or displays.
        /// </summary>
        public static void Reset()
        {
            GameObject.all.Clear();
            coroutines.Clear();
            // Twice: no keys this frame, nor the last.
            Input.SetKeys();
            Input.SetKeys();
            Application.hasQuit = false;
            InputSystem.Gamepad.current = null;
            SpaceNavigatorDriver.SpaceNavigatorHID.current = null;
            LookingGlass.CalibrationManager.Reset();
        }

        /// <summary>
        /// Start once before a behaviour's first Update, then Update, then the coroutines, then
        /// OnRenderImage on the behaviours of each enabled camera's object.
        /// </summary>
        public static void RunFrame()
        {
            // One enabled during the frame waits for the next.
            List<MonoBehaviour> active = GameObject.all.SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (MonoBehaviour behaviour in active.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in active.Where(b => b.enabled))
                Send(behaviour, "Update");
            foreach (IEnumerator routine in coroutines.ToList())
                if (!routine.MoveNext())
                    coroutines.Remove(routine);
            foreach (MonoBehaviour behaviour in active.Where(b => b.enabled && b.GetComponent<Camera>() is Camera camera && camera.enabled))
                Send(behaviour, "OnRenderImage", null, null);
        }

        internal static void Send(Component component, string message, params object[] args) =>
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, args, null);
    }
}
