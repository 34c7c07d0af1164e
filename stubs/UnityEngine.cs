// Stand-in for the Unity engine (UnityEngine): the members the plugin calls, a scene of live
// objects, and Frame.Run, which plays one frame of the player loop. No rendering, physics or audio.
using System.Collections;
using System.Globalization;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Clones a GameObject: each component is made anew, with the public fields that
        /// hold values or engine objects copied; then every component gets Awake.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            // This stub makes a lone object: reference fields keep pointing at the original
            // targets, and a non-GameObject original fails the cast. Unity also clones children,
            // private serialized fields and lists, and remaps references within the copied
            // hierarchy.
            GameObject source = (GameObject)(Object)original;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.parent = parent;
            foreach (Component component in source.components.Skip(1))
            {
                Component clone = copy.Attach(component.GetType());
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                    if (field.FieldType.IsValueType || field.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(field.FieldType))
                        field.SetValue(clone, field.GetValue(component));
            }
            foreach (Component component in copy.components.ToList())
                component.Send("Awake");
            return (T)(Object)copy;
        }

        public static void Destroy(Object obj)
        {
            // Here destruction happens at once and only for GameObjects. Unity destroys at the end
            // of the frame and also accepts a component.
            GameObject gameObject = (GameObject)obj;
            GameObject.Scene.Remove(gameObject);
            gameObject.transform.parent = null;
            foreach (Transform child in gameObject.transform)
                Destroy(child.gameObject);
        }

        public static T[] FindObjectsOfType<T>() where T : Object => GameObject.Scene.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        readonly bool asset;

        public GameObject(string name = "GameObject") : this(name, false) { }

        /// <summary>An asset (a bundle's prefab) is never in the scene and never gets messages.</summary>
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            if (!asset)
                Scene.Add(this);
            Attach(typeof(Transform));
        }

        public Transform transform => (Transform)components[0];

        internal Component Attach(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Attach(typeof(T));
            if (!asset)
                component.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Calls the message method of that name, public or not, as the engine does.</summary>
        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Frame.Resume(this, routine);
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        /// <summary>
        /// Position here is in world space and ignores the parent. In Unity, moving a parent moves
        /// its children.
        /// </summary>
        public Vector3 position;
        public Vector3 forward = new Vector3(0, 0, 1);
        public Quaternion rotation;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// Only forward changes here. Unity turns the rotation, from which forward is derived.
        /// </summary>
        public void LookAt(Vector3 worldPosition) => forward = (worldPosition - position).normalized;

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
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

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude == 0 ? zero : this * (1 / magnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        /// <summary>The angle in degrees between two directions.</summary>
        public static float Angle(Vector3 from, Vector3 to) =>
            MathF.Acos(Math.Clamp((from.x * to.x + from.y * to.y + from.z * to.z) / (from.magnitude * to.magnitude), -1, 1)) * 180 / MathF.PI;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        /// <summary>
        /// Identity here is the all-zero default, whereas Unity's identity quaternion is (0, 0, 0,
        /// 1).
        /// </summary>
        public static Quaternion identity => default;

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The argument is ignored here. In Unity, AddComponent then also adds the required
        /// component.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

    public class AudioSource : Component
    {
        public bool isPlaying;

        public void Play() => isPlaying = true;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying;

        public void Play() => isPlaying = true;
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>Reads a bundle of plain text: a prefab a line, as
        /// "path: Component field=value ...; Component ...", where "#" starts a comment and a
        /// GameObject field names another prefab's path. A missing file gives null.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
                return null;
            AssetBundle bundle = new AssetBundle();
            string[][] lines = File.ReadAllLines(path).Where(l => !l.StartsWith('#') && l.Contains(':')).Select(l => l.Split(':', 2)).ToArray();
            foreach (string[] line in lines)
                bundle.prefabs[line[0]] = new GameObject(Path.GetFileNameWithoutExtension(line[0]), true);
            foreach (string[] line in lines)
                foreach (string[] words in line[1].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                {
                    Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(words[0])).First(t => t != null);
                    Component component = bundle.prefabs[line[0]].Attach(type);
                    foreach (string[] pair in words.Skip(1).Select(w => w.Split('=')))
                    {
                        FieldInfo field = type.GetField(pair[0]);
                        field.SetValue(component, field.FieldType == typeof(GameObject) ? bundle.prefabs[pair[1]] : Convert.ChangeType(pair[1], field.FieldType, CultureInfo.InvariantCulture));
                    }
                }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)(Object)prefabs.GetValueOrDefault(name);
    }

    /// <summary>Stand-in for the engine's player loop.</summary>
    public static class Frame
    {
        static readonly List<(MonoBehaviour owner, IEnumerator routine, double due)> routines = new List<(MonoBehaviour, IEnumerator, double)>();
        static readonly HashSet<(Collider, Collider)> inside = new HashSet<(Collider, Collider)>();
        static double time;

        /// <summary>Runs a coroutine to its next yield; a WaitForSeconds counts stepped time.</summary>
        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        /// <summary>Plays one frame of the given seconds: Start for behaviours that have not
        /// started, Update for all, due coroutines, agents' moves, then OnTriggerEnter for each
        /// collider that comes within a trigger sphere's radius.</summary>
        public static void Run(float seconds)
        {
            time += seconds;
            for (int i = 0; i < GameObject.Scene.Count; i++)
                foreach (MonoBehaviour behaviour in GameObject.Scene[i].components.OfType<MonoBehaviour>().Where(b => !b.started).ToList())
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
                behaviour.Send("Update");
            foreach (var due in routines.Where(r => r.due <= time).ToList())
            {
                routines.Remove(due);
                if (GameObject.Scene.Contains(due.owner.gameObject))
                    Resume(due.owner, due.routine);
            }
            foreach (NavMeshAgent agent in Object.FindObjectsOfType<NavMeshAgent>())
                agent.Move(seconds);
            Collider[] colliders = Object.FindObjectsOfType<Collider>();
            // Only sphere triggers are checked here, no Rigidbody is needed, and only the
            // trigger's behaviours receive OnTriggerEnter. Unity needs a Rigidbody on one side and
            // sends the message to both objects.
            foreach (SphereCollider trigger in colliders.OfType<SphereCollider>().Where(c => c.isTrigger))
                foreach (Collider other in colliders.Where(c => c.gameObject != trigger.gameObject))
                {
                    if (Vector3.Distance(trigger.transform.position, other.transform.position) > trigger.radius)
                        inside.Remove((trigger, other));
                    else if (inside.Add((trigger, other)))
                        foreach (MonoBehaviour behaviour in trigger.gameObject.components.OfType<MonoBehaviour>().ToList())
                            behaviour.Send("OnTriggerEnter", other);
                }
        }
    }
}
