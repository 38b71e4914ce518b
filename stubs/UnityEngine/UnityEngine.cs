// Plain stand-in for the Unity engine, not the engine itself: only the members that the game's
// scripts, the example and the tests call, and the engine behaviour the scripts rely on (object
// lifecycle, GameObject.Find, Instantiate, deferred Destroy and scene loading, fixed steps).
// Engine.RegisterScene and Engine.FixedStep belong to the stand-in alone: the host (example/)
// registers its scene builders with the first and drives time with the second.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Setting this only marks the object, and there is no == overload here, so a destroyed
        /// object still compares unequal to null, unlike Unity, where it compares equal to null.
        /// </summary>
        internal bool destroyed;

        public virtual string name { get; set; }

        // Clones the object, its children and its components (field values copied).
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = Clone(original, parent);
            copy.name = original.name + "(Clone)";
            if (copy.activeInHierarchy && !Engine.loading)
                Engine.Walk(copy, true);
            return copy;
        }

        private static GameObject Clone(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name, parent);
            copy.active = original.activeSelf;
            copy.transform.position = original.transform.position;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.rotation = original.transform.rotation;
            foreach (Component component in original.components)
            {
                if (component is Transform)
                    continue;
                // MemberwiseClone copies every field as it stands, references included, while
                // Unity copies only serialized fields and points references within the cloned
                // hierarchy at the copies.
                Component clone = (Component)((Object)component).MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                    behaviour.awoken = behaviour.started = false;
                copy.components.Add(clone);
            }
            foreach (Transform child in original.transform.children)
                Clone(child.gameObject, copy.transform);
            return copy;
        }

        // Takes effect at the end of the current fixed step, as in Unity.
        public static void Destroy(Object obj)
        {
            // Anything other than a GameObject is ignored, so destroying a component does nothing
            // in this stub, unlike Unity, which removes that component.
            if (obj is GameObject gameObject)
                Engine.destroyQueue.Add(gameObject);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target is Component component ? component.gameObject : (GameObject)target;
            // For a child, this stub marks its topmost root instead, while Unity applies
            // DontDestroyOnLoad only to root objects and warns for any other.
            while (gameObject.transform.parent != null)
                gameObject = gameObject.transform.parent.gameObject;
            gameObject.kept = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool kept;

        public GameObject(string name) : this(name, null)
        {
        }

        internal GameObject(string name, Transform parent)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            transform.SetParent(parent);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            if (!value && activeInHierarchy && !Engine.loading)
                Engine.Walk(this, false);
            active = value;
            if (value && activeInHierarchy && !Engine.loading)
                Engine.Walk(this, true);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && activeInHierarchy && !Engine.loading)
                Engine.Enable(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
                if (component is T found)
                    return found;
            return null;
        }

        /// <summary>
        /// Inactive objects are searched too, this object included, unlike Unity's default, which
        /// returns components only from active GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }

        // Sees active objects only.
        public static GameObject Find(string name)
        {
            return Find(name, Engine.roots);
        }

        private static GameObject Find(string name, List<Transform> level)
        {
            foreach (Transform transform in level)
            {
                if (!transform.gameObject.activeSelf)
                    continue;
                if (transform.gameObject.name == name)
                    return transform.gameObject;
                GameObject found = Find(name, transform.children);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        // Calls a lifecycle method, private ones too; an exception is logged and the game goes on.
        internal void Call(string method)
        {
            MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                info?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// These are separate fields that never update each other or follow the parent, unlike
        /// Unity, where position and localPosition are derived from each other.
        /// </summary>
        public Vector3 position;
        public Vector3 localPosition;
        public Quaternion rotation;

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            Siblings().Remove(this);
            parent = newParent;
            Siblings().Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings();
            siblings.Remove(this);
            siblings.Insert(Math.Min(index, siblings.Count), this);
        }

        internal List<Transform> Siblings() => parent == null ? Engine.roots : parent.children;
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

        public override string ToString() => string.Format("({0}, {1}, {2})", x, y, z);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color black => new Color(0f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    }

    public class Material : Object
    {
    }

    public class MeshRenderer : Component
    {
        /// <summary>
        /// This is a plain field, while Unity's material property hands each renderer its own copy
        /// of the material.
        /// </summary>
        public Material material;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    // Stand-in only: what the engine does between the scripts' callbacks.
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string sceneToLoad;
        internal static bool loading;

        // As in Unity, an exception on a socket callback thread is logged and the game goes on.
        static Engine()
        {
            ExceptionHandling.SetUnhandledExceptionHandler(e =>
            {
                Debug.Log(e);
                return true;
            });
        }

        // The builder makes a scene's objects and sets their fields, as the scene file would.
        public static void RegisterScene(string name, Action builder)
        {
            scenes[name] = builder;
        }

        // One fixed step: Start where due, then FixedUpdate, unless time is frozen; then the
        // destroys and the scene load that the step asked for.
        public static void FixedStep()
        {
            // Any scale above zero runs exactly one step's callbacks, so speeds 2 and 10 step
            // alike here, while in Unity the scale changes how many fixed steps run per real
            // second.
            if (Time.timeScale > 0)
            {
                List<MonoBehaviour> live = new List<MonoBehaviour>();
                Collect(roots, live);
                foreach (MonoBehaviour behaviour in live)
                {
                    if (!behaviour.started && behaviour.gameObject.activeInHierarchy)
                    {
                        behaviour.started = true;
                        behaviour.Call("Start");
                    }
                }
                // Update and LateUpdate are never called in this stub, unlike Unity, which calls
                // them each frame.
                foreach (MonoBehaviour behaviour in live)
                {
                    if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                        behaviour.Call("FixedUpdate");
                }
            }

            while (destroyQueue.Count > 0)
            {
                GameObject gameObject = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(gameObject);
            }

            if (sceneToLoad != null)
                LoadNow();
        }

        private static void Collect(List<Transform> level, List<MonoBehaviour> live)
        {
            foreach (Transform transform in level.ToArray())
            {
                if (!transform.gameObject.activeSelf)
                    continue;
                foreach (Component component in transform.gameObject.components)
                    if (component is MonoBehaviour behaviour && behaviour.awoken)
                        live.Add(behaviour);
                Collect(transform.children, live);
            }
        }

        private static void LoadNow()
        {
            string name = sceneToLoad;
            sceneToLoad = null;
            foreach (Transform root in roots.ToArray())
                if (!root.gameObject.kept)
                    DestroyNow(root.gameObject);

            List<Transform> before = new List<Transform>(roots);
            loading = true;
            try
            {
                scenes[name]();
            }
            finally
            {
                loading = false;
            }
            foreach (Transform root in roots.ToArray())
                if (!before.Contains(root))
                    Walk(root.gameObject, true);
        }

        internal static void Enable(MonoBehaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
            behaviour.Call("OnEnable");
        }

        // Awake and OnEnable, or OnDisable, for the active objects of a subtree.
        internal static void Walk(GameObject gameObject, bool enable)
        {
            if (!gameObject.activeSelf || gameObject.destroyed)
                return;
            foreach (Component component in gameObject.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    if (enable)
                        Enable(behaviour);
                    else if (behaviour.awoken)
                        behaviour.Call("OnDisable");
                }
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
                Walk(child.gameObject, enable);
        }

        private static void DestroyNow(GameObject gameObject)
        {
            if (gameObject.destroyed)
                return;
            if (gameObject.activeInHierarchy)
                Walk(gameObject, false);
            Kill(gameObject);
            gameObject.transform.Siblings().Remove(gameObject.transform);
        }

        private static void Kill(GameObject gameObject)
        {
            gameObject.destroyed = true;
            foreach (Component component in gameObject.components)
            {
                component.destroyed = true;
                if (component is MonoBehaviour behaviour && behaviour.awoken)
                    behaviour.Call("OnDestroy");
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
                Kill(child.gameObject);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = string.Empty;
    }

    public class Image : Component
    {
        public Color color = Color.white;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Takes effect after the current fixed step.
        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }
    }
}
