// Stand-in for Unity's object model: objects, game objects, components and transforms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId = 1;
        private readonly int _instanceId = _nextInstanceId++;
        internal bool destroyed;

        public virtual string name { get; set; }

        public int GetInstanceID() => _instanceId;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed;
            bool yNull = ReferenceEquals(y, null) || y.destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        /// <summary>
        /// Destruction happens at once here, with children and components removed before the call
        /// returns, unlike Unity, which delays Object.Destroy until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform.children.ToArray())
                    {
                        Destroy(child.gameObject);
                    }
                    foreach (Component component in go.components.ToArray())
                    {
                        Destroy(component);
                    }
                    GameObject.all.Remove(go);
                    go.transform.SetParent(null);
                    break;
                case Component component:
                    component.gameObject.components.Remove(component);
                    (component as MonoBehaviour)?.SendMessage("OnDestroy");
                    break;
                case RenderTexture texture:
                    texture.Release();
                    break;
            }

            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // There is a single scene here, so nothing is unloaded.
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return GameObject.all
                .Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>())
                .ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            all.Add(this);
        }

        public Transform transform { get; }

        public string tag { get; set; } = "Untagged";

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only Awake is sent on activation; OnEnable and OnDisable are never called in this
            // stub, unlike Unity, which calls them whenever a behaviour becomes active or
            // inactive.
            _activeSelf = value;
            if (activeInHierarchy)
            {
                // Objects first activated now wake their behaviours, as Unity does.
                foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>(false))
                {
                    behaviour.AwakeOnce();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (component is ParticleSystem)
            {
                AddComponent<ParticleSystemRenderer>();
            }
            // A behaviour added to an active object gets Awake at once but no OnEnable, unlike
            // Unity, which calls both before AddComponent returns.
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.AwakeOnce();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        internal IEnumerable<T> GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return Enumerable.Empty<T>();
            }
            return components.OfType<T>().Concat(transform.children.ToArray().SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)));
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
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

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private bool _awoken;
        internal bool started;

        internal void AwakeOnce()
        {
            if (!_awoken)
            {
                _awoken = true;
                SendMessage("Awake");
            }
        }

        // Calls a message method (Awake, Start, Update, OnDestroy) by name, whatever its access.
        internal void SendMessage(string methodName)
        {
            Type type = GetType();
            if (!_messages.TryGetValue((type, methodName), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                {
                    method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _messages[(type, methodName)] = method;
            }

            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                // Unity logs an exception thrown by a message and goes on with the frame.
                Console.WriteLine($"{e.InnerException}");
            }
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// worldPositionStays is ignored: local position, rotation and scale stay as they were,
        /// unlike Unity, which by default rewrites them so the world pose is unchanged.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }

        // Looks at direct children only.
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
    }
}
