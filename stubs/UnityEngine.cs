// Stand-in for the Unity engine (UnityEngine), which no registry serves: a plain scene of objects with
// components, the life cycle called by name, a small physics step, and the input and GUI that the host holds.
// Only the members that the scripts, the example and the tests use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// Copies the object, its components and children, sets the parent, then the world position.
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            // The rotation argument is ignored here, while Unity applies it to the copy.
            GameObject copy = Copy(original, parent);
            copy.transform.position = position;
            copy.Wake();
            return copy;
        }

        // A copy's components are new, with the public fields of the original, as Unity serializes them.
        static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component clone = copy.Add((Component)Activator.CreateInstance(component.GetType()));
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    // Field values are copied as they are, so a reference into the original's
                    // hierarchy still points at the original; Unity remaps such references to the
                    // copy. Unity also copies private fields marked SerializeField, which this
                    // stub skips.
                    field.SetValue(clone, field.GetValue(component));
                }
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string name;

        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
            Scene.objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            // Only Awake is sent, while Unity also calls OnEnable and OnDisable.
            Wake();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Add(new T());
            Wake();
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// Looks on this object, then on its parents.
        public T GetComponentInParent<T>()
        {
            T component = GetComponent<T>();
            if (component != null || transform.parent == null)
            {
                return component;
            }
            return transform.parent.gameObject.GetComponentInParent<T>();
        }

        internal T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Awake for each behaviour that is active in the hierarchy for the first time.
        internal void Wake()
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
            {
                behaviour.awoken = true;
                behaviour.Send("Awake");
            }
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.Wake();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        // Calls a life cycle method by name, as Unity does.
        internal void Send(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    /// Translation only.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform m_Parent;

        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.position + localPosition;
            set => localPosition = m_Parent == null ? value : value - m_Parent.position;
        }

        /// Keeps the world position, as Unity does.
        public Transform parent
        {
            get => m_Parent;
            set
            {
                Vector3 world = position;
                m_Parent?.children.Remove(this);
                m_Parent = value;
                m_Parent?.children.Add(this);
                position = world;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }
    }

    /// Mass 1, no rotation.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public void AddForce(Vector3 force)
        {
            velocity += force * Time.fixedDeltaTime;
        }
    }

    /// Centred on its object.
    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Physics
    {
        /// Does the box overlap any collider that is active in the hierarchy.
        public static bool CheckBox(Vector3 center, Vector3 halfExtents)
        {
            return Scene.Active<BoxCollider>().Any(box =>
            {
                Vector3 reach = halfExtents + box.size * 0.5f;
                Vector3 at = box.transform.position;
                return !Apart(center.x, at.x, reach.x) && !Apart(center.y, at.y, reach.y) && !Apart(center.z, at.z, reach.z);
            });
        }

        // One step: gravity, motion, and a body that comes down onto a collider rests on its top.
        internal static void Simulate()
        {
            foreach (Rigidbody body in Scene.Active<Rigidbody>())
            {
                body.velocity += new Vector3(0, -9.81f, 0) * Time.fixedDeltaTime;
                Vector3 from = body.transform.position;
                Vector3 to = from + body.velocity * Time.fixedDeltaTime;
                BoxCollider own = body.GetComponent<BoxCollider>();
                Vector3 size = own == null ? Vector3.zero : own.size;
                foreach (BoxCollider box in Scene.Active<BoxCollider>().Where(b => b != own))
                {
                    Vector3 at = box.transform.position;
                    float top = at.y + box.size.y / 2;
                    if (from.y >= top && to.y - size.y / 2 < top
                        && !Apart(to.x, at.x, (size.x + box.size.x) / 2) && !Apart(to.z, at.z, (size.z + box.size.z) / 2))
                    {
                        to.y = top + size.y / 2;
                        body.velocity = new Vector3(body.velocity.x, 0, body.velocity.z);
                    }
                }
                body.transform.position = to;
            }
        }

        static bool Apart(float a, float b, float reach)
        {
            return Math.Abs(a - b) >= reach;
        }
    }

    /// The host's entry: it runs frames as the Unity player does, and clears the scene between runs.
    public static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        /// Each frame: pending Starts, FixedUpdates, the physics step, then OnGUIs.
        public static void Run(int frames)
        {
            for (int frame = 0; frame < frames; frame++)
            {
                bool started = true;
                while (started)
                {
                    started = false;
                    foreach (MonoBehaviour behaviour in Active<MonoBehaviour>().Where(b => !b.started))
                    {
                        behaviour.started = started = true;
                        behaviour.Send("Start");
                    }
                }
                // Exactly one FixedUpdate per frame and no Update, while Unity can run several
                // fixed steps in a frame, or none, and calls Update every frame.
                Active<MonoBehaviour>().ForEach(behaviour => behaviour.Send("FixedUpdate"));
                Physics.Simulate();
                GUI.labels.Clear();
                Active<MonoBehaviour>().ForEach(behaviour => behaviour.Send("OnGUI"));
            }
        }

        /// Clears the scene and the Academy with it.
        public static void Clear()
        {
            objects.Clear();
            Unity.MLAgents.Academy.Clear();
        }

        internal static List<T> Active<T>()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 here; in Unity this is only the default and can be set.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Input
    {
        /// The value that the host holds for each axis.
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static float GetAxis(string axisName)
        {
            // An unknown axis reads as 0 here, while Unity throws an ArgumentException for an axis
            // that is not set up.
            return axes.TryGetValue(axisName, out float value) ? value : 0;
        }
    }

    public static class GUI
    {
        /// The labels of the last frame, for the host to show.
        public static readonly List<(Rect position, string text)> labels = new List<(Rect position, string text)>();

        public static void Label(Rect position, string text)
        {
            labels.Add((position, text));
        }
    }

    public static class Random
    {
        static System.Random s_Random = new System.Random();

        public static void InitState(int seed)
        {
            s_Random = new System.Random(seed);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            // NextDouble stays below 1, so the maximum is never returned here, while Unity's float
            // Range can return it.
            return minInclusive + (float)s_Random.NextDouble() * (maxInclusive - minInclusive);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class HideInInspector : Attribute
    {
    }
}
