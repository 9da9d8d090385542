// Stand-in for the Unity engine (not the engine itself): objects, components and transforms,
// with just the members the game's scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public override string ToString()
        {
            return name;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Components of type T on every object that is active in the hierarchy.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(go => go.activeInHierarchy)
                                 .SelectMany(go => go.components.OfType<T>())
                                 .ToArray();
        }

        /// <summary>
        /// Copies an object tree with its components under parent.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // The copy keeps the original's name and none of its behaviours get Awake here,
            // whereas Unity adds "(Clone)" to the name and calls Awake on an active copy at once.
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent, false);
            return copy;
        }

        internal Object Clone()
        {
            return (Object)MemberwiseClone();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, where Unity's GameObject constructor gives a
            // plain Transform.
            transform = AddComponent<RectTransform>();
            all.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity would also call OnEnable or OnDisable on the
            // object's behaviours.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Itself first, then its active children, depth first.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>(components.OfType<T>());
            foreach (Transform child in transform.children.Where(c => c.gameObject.activeSelf))
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        /// <summary>
        /// An active object by name, or by a path "Parent/Child".
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            foreach (GameObject root in all.Where(go => go.name == parts[0] && go.activeInHierarchy))
            {
                Transform found = root.transform.Find(string.Join("/", parts.Skip(1)));
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name);
            copy.tag = tag;
            copy.activeSelf = activeSelf;
            copy.components.Clear();
            foreach (Component component in components)
            {
                Component clone = (Component)component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform = copy.GetComponent<Transform>();
            copy.transform.parent = null;
            copy.transform.children = new List<Transform>();
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy().transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
        internal List<Transform> children = new List<Transform>();

        /// <summary>
        /// worldPositionStays is ignored and position is left as it was; in Unity, true keeps the
        /// world position by changing the local one.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
        }

        /// <summary>
        /// A child by name or by a path "A/B"; inactive children count.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal System.Collections.IEnumerator routine;
        internal bool stopped;
        internal bool done;
        internal int waitFrame;
        internal float wakeTime;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            EngineLoop.coroutines.Add(coroutine);
            EngineLoop.Step(coroutine);
            return coroutine;
        }

        /// <summary>
        /// Ends every coroutine of this behaviour, the calling one too; those started afterwards run.
        /// </summary>
        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in EngineLoop.coroutines.Where(c => c.owner == this))
            {
                coroutine.stopped = true;
            }
        }

        /// <summary>
        /// Only this behaviour's own type is searched and the method's return value is handed back,
        /// whereas Unity's SendMessage reaches every MonoBehaviour on the object and returns
        /// nothing.
        /// </summary>
        internal object SendMessage(string message, params object[] args)
        {
            MethodInfo method;
            if (!messages.TryGetValue((GetType(), message), out method))
            {
                method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(GetType(), message)] = method;
            }
            if (method == null)
            {
                return null;
            }
            return method.Invoke(this, method.GetParameters().Length == args.Length ? args : new object[0]);
        }
    }
}
