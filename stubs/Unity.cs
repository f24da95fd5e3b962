// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement), not the
// engine: only the members that the plug-in, the example and the tests call. Objects live in memory,
// nothing is drawn, and Engine.RunFrame plays the engine's frame loop.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        private bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() { return id; }

        /// <summary>
        /// The components of type T on active objects, in the order they were added.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
        }

        /// <summary>
        /// Destroys at once; a GameObject takes its components and children with it.
        /// </summary>
        public static void Destroy(Object obj) { obj.Dispose(); }

        internal virtual void Dispose() { destroyed = true; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return id; }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && ((object)transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            // The engine wakes a MonoBehaviour as soon as it is added.
            MonoBehaviour m = c as MonoBehaviour;
            if ((object)m != null) m.Call("Awake");
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        /// <summary>
        /// The components of type T on this object and its descendants; inactive objects only when
        /// asked.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        internal override void Dispose()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Dispose();
            transform.parent = null;
            foreach (Component c in components.ToArray()) c.Dispose();
            all.Remove(this);
            base.Dispose();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        internal override void Dispose()
        {
            gameObject.components.Remove(this);
            base.Dispose();
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if ((object)parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if ((object)value != null) value.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        // Nothing here disables a behaviour, so only its object's activity counts.
        public bool isActiveAndEnabled { get { return gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        // The engine calls Awake, Update and LateUpdate by name, whatever their access.
        internal void Call(string method)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(this, null);
        }
    }

    /// <summary>
    /// Carries the alpha of a UI image or text.
    /// </summary>
    public class CanvasRenderer : Component
    {
        private float alpha = 1f;

        public float GetAlpha() { return alpha; }

        public void SetAlpha(float value) { alpha = value; }

        /// <summary>
        /// The alpha that CanvasGroups above pass down. This stand-in has no CanvasGroup, so it is 1.
        /// </summary>
        public float GetInheritedAlpha() { return 1f; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Sprite : Object { }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Mathf
    {
        public static float Max(float a, float b) { return a > b ? a : b; }
    }

    /// <summary>
    /// Stand-in only: the engine's frame loop and keyboard, played by the example and the tests.
    /// </summary>
    public static class Engine
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>
        /// The key goes down in the next frame.
        /// </summary>
        public static void Press(KeyCode key) { pressed.Add(key); }

        internal static bool IsDown(KeyCode key) { return down.Contains(key); }

        /// <summary>
        /// Runs one frame that lasts the given seconds: Update on every MonoBehaviour of an
        /// active object, then LateUpdate on each.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.unscaledTime += seconds;
            down.UnionWith(pressed);
            pressed.Clear();
            MonoBehaviour[] all = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour m in all) if (m != null && m.isActiveAndEnabled) m.Call("Update");
            foreach (MonoBehaviour m in all) if (m != null && m.isActiveAndEnabled) m.Call("LateUpdate");
            down.Clear();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// This stand-in has one scene.
        /// </summary>
        public static Scene GetActiveScene() { return new Scene { name = "Main" }; }
    }
}
