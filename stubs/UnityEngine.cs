// Stand-in for the Unity engine (not the engine): the objects, components and values that the
// plugin and the game's stand-ins use. AddComponent runs Awake at once on an active GameObject and
// at SetActive(true) on an inactive one, as the engine does; Destroy runs OnDestroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Runs OnDestroy at once; Unity defers destruction to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => obj?.OnDestroyed();

        internal virtual void OnDestroyed() { }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        internal override void OnDestroyed()
        {
            gameObject.Detach(this);
            Call("OnDestroy");
        }

        // The engine calls its messages (Awake, OnDestroy, animation events) by name, private or not.
        internal void Call(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> m_components = new List<Component>();
        private readonly List<Component> m_awaiting = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
        }

        public Transform transform { get; }
        private bool m_active = true;

        public T AddComponent<T>() where T : Component
        {
            var component = Activator.CreateInstance<T>();
            component.gameObject = this;
            component.name = name;
            m_components.Add(component);
            if (m_active) component.Call("Awake");
            else m_awaiting.Add(component);
            return component;
        }

        /// <summary>
        /// The GameObject's own Transform is not in this list, so GetComponent&lt;Transform&gt;()
        /// gives null here, unlike Unity.
        /// </summary>
        public T GetComponent<T>() where T : Component => m_components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            m_active = value;
            if (!value) return;
            var awaiting = m_awaiting.ToArray();
            m_awaiting.Clear();
            foreach (var component in awaiting) component.Call("Awake");
        }

        /// <summary>Calls the named method on every component, as an animation event does.</summary>
        public void SendMessage(string methodName, object value)
        {
            // Components without the method are passed over silently; Unity's SendMessage by
            // default logs an error when no component receives it.
            foreach (var component in m_components.ToArray()) component.Call(methodName, value);
        }

        internal void Detach(Component component) => m_components.Remove(component);

        internal override void OnDestroyed()
        {
            foreach (var component in m_components.ToArray()) component.OnDestroyed();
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

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        private Quaternion(System.Numerics.Quaternion q)
        {
            x = q.X;
            y = q.Y;
            z = q.Z;
            w = q.W;
        }

        public static Quaternion identity => new Quaternion(System.Numerics.Quaternion.Identity);

        /// <summary>Degrees, turned about z, then x, then y.</summary>
        public static Quaternion Euler(Vector3 euler)
        {
            const float toRadians = (float)(Math.PI / 180.0);
            return new Quaternion(System.Numerics.Quaternion.CreateFromYawPitchRoll(
                euler.y * toRadians, euler.x * toRadians, euler.z * toRadians));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) =>
            new Quaternion(new System.Numerics.Quaternion(a.x, a.y, a.z, a.w) * new System.Numerics.Quaternion(b.x, b.y, b.z, b.w));
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }

    /// <summary>
    /// time is writable in this stub; Unity's Time.time is read-only and the engine moves it on
    /// each frame.
    /// </summary>
    public static class Time
    {
        /// <summary>Seconds since the game started; the host (here, whoever runs the game) moves it on.</summary>
        public static float time { get; set; }
    }
}
