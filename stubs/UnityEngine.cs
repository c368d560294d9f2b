// Stand-in for the Unity engine, which is not rebuilt: a plain scene of objects and components, messages,
// coroutines and invokes on scaled time, a ground-plane physics step and the frame loop that the host runs.
// It draws nothing: its renderer prints what a player would see change (texts, objects shown and hidden).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string objectName;
        public virtual string name { get => objectName; set => objectName = value; }
        public override string ToString() => name;

        public static Object Instantiate(Object original) => Clone(original, out _);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            Object copy = Clone(original, out GameObject root);
            root.transform.position = position;
            root.transform.rotation = rotation;
            return copy;
        }

        // Deep copy of a GameObject (or of a component's GameObject) with its children and components; references
        // inside the copy point at the copy. The copy joins the scene and its scripts wake.
        static Object Clone(Object original, out GameObject root) {
            var map = new Dictionary<Object, Object>();
            root = Copy(original as GameObject ?? ((Component) original).gameObject, map);
            root.name += "(Clone)";
            foreach (Component c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object mapped)) f.SetValue(c, mapped);
            root.transform.parent = null;
            foreach (MonoBehaviour b in map.Values.OfType<MonoBehaviour>()) Engine.Call(b, "Awake");
            return map[original];
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map) {
            var copy = (GameObject) original.MemberwiseClone();
            map[original] = copy;
            copy.components = original.components.Select(c => (Component) (map[c] = (Object) c.MemberwiseClone())).ToList();
            copy.transform.children = original.transform.children.Select(t => Copy(t.gameObject, map).transform).ToList();
            return copy;
        }
    }

    public class GameObject : Object {
        public List<Component> components = new List<Component>();
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag is set that is not defined
        /// in its tag list.
        /// </summary>
        public string tag = "Untagged";
        bool active = true;

        public GameObject(string name) {
            this.name = name;
            AddComponent<Transform>();
            Engine.roots.Add(transform);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform) components[0];
        public bool activeSelf => active;

        /// <summary>
        /// Prints a shown or hidden line whenever the state changes; Unity's SetActive prints
        /// nothing.
        /// </summary>
        public void SetActive(bool value) {
            if (active != value) Debug.Log(name + (value ? " shown" : " hidden"));
            active = value;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);

        /// <summary>
        /// Awake runs at once even on an inactive object, and OnEnable is never called; Unity
        /// delays an inactive object's Awake until it is activated.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() {
            var c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour b) Engine.Call(b, "Awake");
            return c;
        }

        public void SendMessage(string methodName, object value = null) {
            if (!Engine.Active().Contains(this)) return;
            bool received = false;
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) received |= Engine.Call(b, methodName, value);
            if (!received) Debug.Log("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name) => Engine.Active().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// A tag that nothing uses gives an empty array here; Unity throws for a tag that is not
        /// defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Active().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public Rigidbody rigidbody => (Rigidbody) GetComponent(typeof(Rigidbody));
        public GUITexture guiTexture => (GUITexture) GetComponent(typeof(GUITexture));
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.Step(new Engine.Pending { owner = this, routine = routine });
        public void StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.pending.Add(new Engine.Pending { owner = this, method = methodName, due = Time.now + time, rate = repeatRate });

        public void CancelInvoke(string methodName) => Engine.pending.RemoveAll(p => p.owner == this && p.method == methodName);
    }

    public class Transform : Component {
        Vector3 place;
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        public Quaternion rotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // Moving a transform moves its children with it.
        public Vector3 position {
            get => place;
            set {
                Vector3 move = value - place;
                place = value;
                foreach (Transform child in children) child.position += move;
            }
        }

        public Transform parent {
            get => parentTransform;
            set {
                (parentTransform == null ? Engine.roots : parentTransform.children).Remove(this);
                parentTransform = value;
                (value == null ? Engine.roots : value.children).Add(this);
            }
        }

        /// <summary>
        /// up and InverseTransformPoint ignore rotation and scale; Unity's follow the transform's
        /// rotation, and its InverseTransformPoint also undoes scale.
        /// </summary>
        public Vector3 up => new Vector3(0, 1, 0);
        public Transform FindChild(string name) => children.Find(c => c.name == name);
        public Transform GetChild(int index) => children[index];
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    /// <summary>
    /// Record equality compares exactly; Unity's Vector3 == treats vectors closer than about 1e-5
    /// as equal.
    /// </summary>
    public record struct Vector3(float x, float y, float z) {
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public record struct Vector2(float x, float y) {
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    /// <summary>
    /// Holds no components, so every rotation here is the same empty value; Unity's Quaternion has
    /// x, y, z and w, and its identity is (0, 0, 0, 1).
    /// </summary>
    public struct Quaternion {
        public static readonly Quaternion identity;
    }

    public record struct Color(float a);

    public record struct Rect(float x, float y, float width, float height) {
        public bool Contains(Vector3 point) => point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
    }

    public static class Random {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public class WaitForSeconds {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class TextMesh : Component {
        string shown;
        public string text {
            get => shown;
            // Setting text prints the object's name and the text; Unity's TextMesh prints nothing.
            set { shown = value; Debug.Log(name + ": " + value); }
        }
    }

    public class MeshRenderer : Component {
        public bool active = true;
    }

    public class GUITexture : Component {
        public Color color;
        public Rect pixelInset;
        public bool HitTest(Vector3 screenPosition) => pixelInset.Contains(screenPosition);
    }

    public struct Touch {
        public Vector2 position;
    }

    public static class Input {
        public static Touch[] touches = new Touch[0];
    }

    public static class Time {
        internal static double now;
        public static float timeScale = 1;
        /// <summary>
        /// Always one 0.02 s frame times timeScale; Unity measures the real time between frames.
        /// </summary>
        public static float deltaTime => Engine.Frame * timeScale;
    }

    // The ground is the plane y = 0: a wheel is on it while its centre is at most radius + suspensionDistance above it.
    public class WheelCollider : Component {
        public float radius;
        public float suspensionDistance;

        public bool GetGroundHit(out WheelHit hit) {
            Vector3 centre = transform.position;
            hit = new WheelHit { point = new Vector3(centre.x, 0, centre.z) };
            return centre.y <= radius + suspensionDistance;
        }
    }

    public struct WheelHit {
        public Vector3 point;
    }

    // The force and the torque about the body's position, summed over the latest physics step.
    public class Rigidbody : Component {
        public Vector3 force;
        public Vector3 torque;

        /// <summary>
        /// Only sums force and torque for the step, and nothing moves the body; Unity's physics
        /// accelerates it.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position) {
            Vector3 r = position - transform.position;
            this.force += force;
            torque += new Vector3(r.y * force.z - r.z * force.y, r.z * force.x - r.x * force.z, r.x * force.y - r.y * force.x);
        }
    }

    public enum RuntimePlatform { LinuxPlayer, Android }

    public static class Application {
        public static RuntimePlatform platform;
        public static string loadedLevelName;

        /// <summary>
        /// Only prints and records the name, so the current scene stays; Unity replaces it with the
        /// named scene.
        /// </summary>
        public static void LoadLevel(string name) {
            Debug.Log("LoadLevel " + name);
            loadedLevelName = name;
        }
    }

    public static class Resources {
        internal static Dictionary<string, Object> prefabs = new Dictionary<string, Object>();

        /// <summary>
        /// The type argument is ignored; Unity returns only an asset of that type.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance) => prefabs.GetValueOrDefault(path);

        // The host registers a prefab under its name; a prefab is not in the scene.
        public static void Add(GameObject prefab) {
            Engine.roots.Remove(prefab.transform);
            prefabs[prefab.name] = prefab;
        }
    }

    /// <summary>
    /// Kept in memory for this process only; Unity keeps PlayerPrefs between runs.
    /// </summary>
    public static class PlayerPrefs {
        static readonly Dictionary<string, int> saved = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue = 0) => saved.GetValueOrDefault(key, defaultValue);
        public static void SetInt(string key, int value) => saved[key] = value;
    }

    // The loop that the host runs: frames of 0.02 s of scaled time.
    public static class Engine {
        public const float Frame = 0.02f;
        internal static List<Transform> roots = new List<Transform>();
        internal static List<Pending> pending = new List<Pending>();

        internal class Pending {
            public MonoBehaviour owner;
            public string method;
            public float rate;
            public IEnumerator routine;
            public double due;
        }

        public static void Clear() {
            roots.Clear();
            pending.Clear();
            Resources.prefabs.Clear();
            Time.now = 0;
            Time.timeScale = 1;
            Input.touches = new Touch[0];
            Application.platform = default;
            Application.loadedLevelName = null;
        }

        public static void Run(float seconds) {
            for (int frame = (int) Math.Round(seconds / Frame); frame > 0; frame--) {
                Time.now += (double) Frame * Time.timeScale;
                foreach (MonoBehaviour b in All<MonoBehaviour>().Where(b => !b.started)) {
                    b.started = true;
                    Call(b, "Start");
                }
                if (Time.timeScale > 0) {
                    foreach (Rigidbody body in All<Rigidbody>()) body.force = body.torque = default;
                    Each("FixedUpdate");
                }
                Each("Update");
                foreach (Pending p in Due(p => p.method != null).Where(pending.Contains)) {
                    if (p.rate > 0) p.due += p.rate; else pending.Remove(p);
                    Call(p.owner, p.method);
                }
                foreach (Pending p in Due(p => p.routine != null)) Step(p);
                Each("LateUpdate");
            }
        }

        static List<Pending> Due(Func<Pending, bool> kind) => pending.Where(p => kind(p) && p.due <= Time.now + 1e-6).ToList();

        // Runs a coroutine to its next yield and waits the seconds it asks for, or a frame.
        internal static void Step(Pending p) {
            pending.Remove(p);
            if (!p.routine.MoveNext()) return;
            p.due = Time.now + (p.routine.Current is WaitForSeconds wait ? wait.seconds : 0);
            pending.Add(p);
        }

        internal static IEnumerable<GameObject> Active(IEnumerable<Transform> level = null) =>
            (level ?? roots).Where(t => t.gameObject.activeSelf).SelectMany(t => Active(t.children).Prepend(t.gameObject));

        static List<T> All<T>() => Active().SelectMany(g => g.components.OfType<T>()).ToList();

        static void Each(string method) {
            foreach (MonoBehaviour b in All<MonoBehaviour>()) Call(b, method);
        }

        // Calls a script's method by name with the value when it takes one; a coroutine it returns is started.
        internal static bool Call(MonoBehaviour b, string method, object value = null) {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { value == null || ps[0].ParameterType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, ps[0].ParameterType) };
            if (m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine) b.StartCoroutine(routine);
            return true;
        }
    }
}
