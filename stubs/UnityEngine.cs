// Stand-in for the Unity engine, which can't be had here: only the members that the game's
// scripts call, and Engine, the host's part (build a registered scene, run frames, send
// collisions, triggers and the pointer). There is no physics and no rendering: nothing moves by
// itself, rotation does not move children, and the host says where the ball lands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            GameObject copy = Engine.Copy(original, parent);
            copy.transform.position = position;
            copy.transform.eulerAngles = rotation.eulerAngles;
            return copy;
        }

        public static void Destroy(GameObject obj, float t = 0)
        {
            Engine.destroys.Add((obj, Engine.time + t));
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform = new Transform();
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform.gameObject = this;
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Unity calls Awake on a new script at once. Here nothing is called, and Start waits for
        /// the next Frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Unlike Unity, whose GameObject.Find skips inactive objects, this returns the first
        /// object of that name whether active or not.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Copy(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(this, routine);
        }
    }

    public class Transform : Component
    {
        private Vector3 local;
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 eulerAngles;

        public Vector3 localPosition { get => local; set => local = value; }
        /// <summary>
        /// Always world up here. Unity turns it with the transform's rotation.
        /// </summary>
        public Vector3 up => new Vector3(0, 1, 0);
        public int childCount => children.Count;

        /// <summary>
        /// Parents add only their position. Unlike Unity, a parent's rotation and scale neither
        /// move nor scale its children.
        /// </summary>
        public Vector3 position
        {
            get { return parentTransform == null ? local : parentTransform.position + local; }
            set { local = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string name)
        {
            return children.FirstOrDefault(c => c.name == name);
        }

        /// <summary>
        /// Adds the angles as given. Unity rotates in local space and reports eulerAngles within 0
        /// to 360; here they grow without wrapping.
        /// </summary>
        public void Rotate(Vector3 eulers)
        {
            eulerAngles = eulerAngles + eulers;
        }

        /// <summary>
        /// Adds to the local position ignoring the object's rotation, which Unity's default
        /// Space.Self applies.
        /// </summary>
        public void Translate(Vector3 translation)
        {
            local = local + translation;
        }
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

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion identity => new Quaternion();

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { eulerAngles = new Vector3(x, y, z) };
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Compares all four channels exactly, whereas Unity's Color equality tolerates tiny
        /// differences.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object other) => other is Color c && this == c;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
    }

    public enum ForceMode { Impulse }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;

        /// <summary>
        /// An impulse here adds the force straight to velocity, as if the mass were 1, whereas
        /// Unity divides by the mass. Nothing moves the body afterwards.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (!isKinematic) velocity = velocity + force;
        }
    }

    public class Material
    {
        public Color color = new Color(1, 1, 1);
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();

        internal override Component Copy(GameObject owner)
        {
            MeshRenderer copy = (MeshRenderer)base.Copy(owner);
            copy.material = new Material { color = material.color };
            return copy;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;

        /// <summary>
        /// Records the clip's name instead of playing sound. A muted source records nothing,
        /// whereas Unity plays it silently.
        /// </summary>
        public void Play()
        {
            if (!mute) Engine.played.Add(clip.name);
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class Camera : Behaviour
    {
        public int pixelWidth = 1080;
        public int pixelHeight = 1920;

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }
    }

    public class TextMesh : Component
    {
        public string text;
        public Color color = new Color(1, 1, 1);
    }

    public class Collider : Component { }

    public class Collision
    {
        public GameObject gameObject;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
        /// <summary>
        /// Never returns max, whereas Unity's float Range can.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 for every frame; Unity's value follows the real frame time.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        internal static bool down, held;

        /// <summary>
        /// The button argument is ignored, so every button reads the one pointer.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => down;
        public static bool GetMouseButton(int button) => held;
    }

    /// <summary>
    /// Kept in memory; Save writes the file that PLAYERPREFS_FILE names (playerprefs.txt by
    /// default), which the next run reads.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.txt";
        private static Dictionary<string, string> Values => values ??= File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static bool HasKey(string key) => Values.ContainsKey(key);
        /// <summary>
        /// A missing key throws here. Unity's GetInt gives 0 and GetString gives an empty string.
        /// </summary>
        public static int GetInt(string key) => int.Parse(Values[key]);
        public static string GetString(string key) => Values[key];
        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        public static void SetString(string key, string value) => Values[key] = value;
        public static void Save() => File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        public static void DeleteAll() => values = new Dictionary<string, string>();
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    public class HideInInspectorAttribute : Attribute { }

    /// <summary>
    /// The host's part: the scene's objects, the frames, and what the player and physics send.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static readonly List<string> played = new List<string>();
        internal static readonly List<(GameObject obj, double at)> destroys = new List<(GameObject, double)>();
        private static readonly List<(MonoBehaviour owner, IEnumerator routine, double at)> routines = new List<(MonoBehaviour, IEnumerator, double)>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static string sceneToLoad, activeScene;
        internal static double time;

        public static void Register(string scene, Action build)
        {
            scenes[scene] = build;
        }

        /// <summary>
        /// Takes a built template and its children out of the scene: they take part in no frame.
        /// </summary>
        public static GameObject Prefab(GameObject template)
        {
            foreach (GameObject o in Tree(template)) objects.Remove(o);
            return template;
        }

        public static void Frame()
        {
            if (sceneToLoad != null)
            {
                foreach (GameObject root in objects.Where(o => o.transform.parent == null).ToArray()) Kill(root);
                routines.Clear();
                destroys.Clear();
                activeScene = sceneToLoad;
                sceneToLoad = null;
                scenes[activeScene]();
            }
            time += Time.deltaTime;
            bool starting = true;
            while (starting)
            {
                starting = false;
                for (int i = 0; i < objects.Count; i++)
                {
                    foreach (MonoBehaviour script in Scripts(objects[i]).Where(s => !s.started))
                    {
                        script.started = starting = true;
                        Send(script, "Start");
                    }
                }
            }
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (GameObject obj in objects.ToArray())
                {
                    foreach (MonoBehaviour script in Scripts(obj).Where(s => s.started)) Send(script, message);
                }
            }
            foreach (var r in routines.ToArray())
            {
                if (r.owner.gameObject.destroyed)
                {
                    routines.Remove(r);
                }
                else if (r.at <= time + 1e-6)
                {
                    routines.Remove(r);
                    Resume(r.owner, r.routine);
                }
            }
            foreach (var d in destroys.Where(d => d.at <= time + 1e-6).ToArray()) Kill(d.obj);
            destroys.RemoveAll(d => d.obj.destroyed);
            Input.down = false;
        }

        public static void Collide(GameObject obj, GameObject other, bool enter)
        {
            SendAll(obj, enter ? "OnCollisionEnter" : "OnCollisionExit", new Collision { gameObject = other });
        }

        public static void Trigger(GameObject trigger, GameObject other)
        {
            SendAll(trigger, "OnTriggerEnter", other.GetComponent<Collider>());
        }

        public static void Pointer(bool pressed, float x, float y)
        {
            Input.down = pressed && !Input.held;
            Input.held = pressed;
            Input.mousePosition = new Vector3(x, y, 0);
        }

        internal static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { tag = original.tag, active = original.active };
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            copy.transform.eulerAngles = original.transform.eulerAngles;
            copy.components.AddRange(original.components.Select(c => c.Copy(copy)));
            for (int i = 0; i < original.transform.childCount; i++) Copy(original.transform.GetChild(i).gameObject, copy.transform);
            return copy;
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext()) routines.Add((owner, routine, time + ((WaitForSeconds)routine.Current).seconds));
        }

        private static IEnumerable<GameObject> Tree(GameObject obj)
        {
            yield return obj;
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                foreach (GameObject o in Tree(obj.transform.GetChild(i).gameObject)) yield return o;
            }
        }

        private static void Kill(GameObject obj)
        {
            if (obj.destroyed) return;
            foreach (GameObject o in Tree(obj).ToArray())
            {
                o.destroyed = true;
                objects.Remove(o);
                foreach (MonoBehaviour script in o.components.OfType<MonoBehaviour>().Where(s => s.started)) Send(script, "OnDestroy");
            }
            obj.transform.parent = null;
        }

        private static MonoBehaviour[] Scripts(GameObject obj)
        {
            return obj.activeInHierarchy ? obj.components.OfType<MonoBehaviour>().Where(s => s.enabled).ToArray() : new MonoBehaviour[0];
        }

        private static void SendAll(GameObject obj, string message, object argument)
        {
            foreach (MonoBehaviour script in obj.components.OfType<MonoBehaviour>().ToArray()) Send(script, message, argument);
        }

        private static void Send(Component script, string message, params object[] arguments)
        {
            if (!methods.TryGetValue((script.GetType(), message), out MethodInfo method))
            {
                method = script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                methods[(script.GetType(), message)] = method;
            }
            method?.Invoke(script, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1;
    }

    public class Text : Behaviour
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.sceneToLoad = sceneName;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.activeScene };
        }
    }
}
