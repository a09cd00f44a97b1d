// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): not Unity.
// It holds only the members that src/ calls, plus the Phone that the start (example/Host.cs) drives.
// Nothing is drawn; rotations are about z alone (a 2D game); there is no collision solver.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>One phone of the run: its scene, prefs, input, time and coroutines.</summary>
    public partial class Phone
    {
        public const float Step = 0.02f;
        public static Phone Current;
        public static TextWriter Out = Console.Out;
        public readonly string Name;
        public readonly List<GameObject> Objects = new List<GameObject>();
        public readonly Dictionary<string, string> Prefs = new Dictionary<string, string>();
        public string PendingScene;
        public float Time;
        public Vector3 MousePosition;
        public Touch[] Touches = new Touch[0];
        public KeyCode? Key;
        readonly List<(MonoBehaviour owner, IEnumerator routine, float at)> routines = new List<(MonoBehaviour, IEnumerator, float)>();

        public Phone(string name, string firstScene)
        {
            Name = name;
            PendingScene = firstScene;
            if (File.Exists(PrefsFile))
                foreach (var line in File.ReadAllLines(PrefsFile))
                    if (line.Contains('='))
                        Prefs[line[..line.IndexOf('=')]] = line[(line.IndexOf('=') + 1)..];
        }

        public string PrefsFile => Name + ".prefs";
        public void Print(object text) => Out.WriteLine(Name + ": " + text);

        public IEnumerable<MonoBehaviour> Behaviours =>
            Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        /// <summary>Calls the method on every active behaviour that has it, private ones too.</summary>
        public void Broadcast(string method, params object[] args)
        {
            foreach (var b in Behaviours)
                b.Send(method, args);
        }

        public void Frame()
        {
            Current = this;
            if (PendingScene != null)
            {
                foreach (var o in Objects)
                {
                    o.Send("OnDestroy");
                    o.destroyed = true;
                }
                Objects.Clear();
                routines.Clear();
                var scene = PendingScene;
                PendingScene = null;
                SceneManagement.SceneManager.Scenes[scene]();
            }
            Deliver();
            var live = Behaviours;
            foreach (var b in live.Where(b => !b.started))
            {
                b.started = true;
                b.Send("OnApplicationPause", false);
                b.Send("Start");
            }
            foreach (var b in live)
                b.Send("Update");
            foreach (var r in routines.ToList())
                if (r.owner.gameObject.activeInHierarchy && r.at <= Time + Step / 2)
                {
                    routines.Remove(r);
                    Resume(r.owner, r.routine);
                }
            foreach (var b in Behaviours)
                b.Send("FixedUpdate");
            foreach (var rb in Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Rigidbody2D>()).Where(rb => rb != null))
                rb.Step();
            Serialize();
            Time += Step;
            Key = null;
        }

        partial void Deliver();
        partial void Serialize();

        internal void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((owner, routine, Time + (routine.Current is WaitForSeconds w ? w.seconds : 0)));
        }
    }

    public class Object
    {
        string ownName;
        internal bool destroyed;
        internal virtual bool Dead => destroyed;
        public virtual string name { get => ownName; set => ownName = value; }

        public static bool operator ==(Object a, Object b) =>
            a is null || a.Dead ? b is null || b.Dead : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        public string tag = "Untagged";
        public Transform transform => (Transform)components[0];

        public GameObject(string name, Transform parent = null)
        {
            this.name = name;
            Phone.Current.Objects.Add(this);
            AddComponent<RectTransform>().parent = parent;
            parent?.children.Add(transform);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour b && activeInHierarchy)
            {
                b.Send("Awake");
                b.Send("OnEnable");
            }
            return c;
        }

        /// <summary>Calls the method on each behaviour of this object that has it, private ones too.</summary>
        internal void Send(string method, params object[] args)
        {
            foreach (var b in components.OfType<MonoBehaviour>())
                b.Send(method, args);
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

        public static GameObject Find(string name) =>
            Phone.Current.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Phone.Current.Objects.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal override bool Dead => gameObject.destroyed;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : class => gameObject.GetComponents<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this calls nothing here; in Unity it calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Send(string method, params object[] args)
        {
            var m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(this, args.Take(m.GetParameters().Length).ToArray());
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Phone.Current.Resume(this, routine);
            return new Coroutine();
        }
    }

    public class Coroutine { }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            // The parent's localScale is not applied here; Unity scales local positions by each
            // parent's scale.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Euler(0, 0, -parent.rotation.z) * (value - parent.position);
        }

        public Vector3 eulerAngles
        {
            get => new Vector3(0, 0, rotation.z);
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public float drag;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public void AddForce(Vector2 force) => velocity += force * Phone.Step;

        internal void Step()
        {
            position += velocity * Phone.Step;
            velocity *= 1f / (1f + Phone.Step * drag);
        }
    }

    public class Collider2D : Component { }

    public class Collision2D
    {
        public GameObject gameObject;
    }

    public class Texture2D : Object
    {
        public int width;
        public int height;
    }

    public class Sprite : Object
    {
        public Texture2D texture = new Texture2D();
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public bool mute;

        public void PlayOneShot(AudioClip clip)
        {
            if (!mute && enabled)
                Phone.Current.Print("sound " + clip?.name);
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    /// <summary>A rotation about z alone, in degrees from 0 to 360.</summary>
    public struct Quaternion
    {
        public float z;
        public static Quaternion identity => new Quaternion();
        /// <summary>
        /// x and y are dropped here; Unity's Euler builds a full 3D rotation from all three angles.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { z = ((z % 360) + 360) % 360 };
        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            var delta = ((b.z - a.z) % 360 + 540) % 360 - 180;
            return Euler(0, 0, a.z + delta * Mathf.Clamp01(t));
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q.z * Mathf.Deg2Rad;
            return new Vector3(v.x * Mathf.Cos(r) - v.y * Mathf.Sin(r), v.x * Mathf.Sin(r) + v.y * Mathf.Cos(r), v.z);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180);
        public const float Rad2Deg = (float)(180 / Math.PI);
        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
        public static float Clamp01(float value) => Clamp(value, 0, 1);
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Abs(float f) => Math.Abs(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        public static System.Random Source = new System.Random();
        public static int Range(int min, int max) => Source.Next(min, max);
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at one step here; Unity gives the real duration of the last frame.
        /// </summary>
        public static float deltaTime => Phone.Step;
    }

    public enum KeyCode { Escape }

    public struct Touch
    {
        public Vector2 deltaPosition;
    }

    public static class Input
    {
        public static Vector3 mousePosition => Phone.Current.MousePosition;
        public static int touchCount => Phone.Current.Touches.Length;
        public static Touch[] touches => Phone.Current.Touches;
        /// <summary>
        /// True only in the frame the key was set, since Frame clears it. Unity's GetKey stays true
        /// for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => Phone.Current.Key == key;
    }

    public class Camera
    {
        public static Camera main = new Camera();
        /// <summary>
        /// Returns the position unchanged; Unity maps screen pixels through the camera into world
        /// space.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> Prefs => Phone.Current.Prefs;
        public static int GetInt(string key) => int.TryParse(GetString(key), out var v) ? v : 0;
        public static void SetInt(string key, int value) => Prefs[key] = value.ToString();
        public static string GetString(string key) => Prefs.TryGetValue(key, out var v) ? v : "";
        public static void SetString(string key, string value) => Prefs[key] = value;
        /// <summary>
        /// Writes sorted "key=value" lines to a file named after the phone. Unity keeps prefs in
        /// the platform's own storage.
        /// </summary>
        public static void Save() =>
            File.WriteAllLines(Phone.Current.PrefsFile, Prefs.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
    }

    public static class Resources
    {
        /// <summary>The prefabs, built in code by the start.</summary>
        public static Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();

        /// <summary>Sprites from the PNG files of Resources/PATH beside the program, in name order.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            return Directory.GetFiles(folder, "*.png").OrderBy(f => f, StringComparer.Ordinal).Select(f =>
            {
                var png = File.ReadAllBytes(f);
                int Word(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
                return (T)(Object)new Sprite
                {
                    name = Path.GetFileNameWithoutExtension(f),
                    texture = new Texture2D { width = Word(16), height = Word(20) }
                };
            }).ToArray();
        }
    }

    public enum SystemLanguage { English, French, German, Turkish, Unknown }

    public static class Application
    {
        public static string identifier = "com.example.football";
        public static SystemLanguage systemLanguage =>
            Enum.TryParse<SystemLanguage>(System.Globalization.CultureInfo.CurrentUICulture.Parent.EnglishName, out var l) ? l : SystemLanguage.Unknown;
        /// <summary>
        /// Only prints a line here; Unity opens the URL.
        /// </summary>
        public static void OpenURL(string url) => Phone.Current.Print("open " + url);
        /// <summary>
        /// Only prints a line here; Unity closes the player.
        /// </summary>
        public static void Quit() => Phone.Current.Print("quit");
    }

    public static class Handheld
    {
        /// <summary>
        /// Only prints a line here; Unity vibrates the device.
        /// </summary>
        public static void Vibrate() => Phone.Current.Print("vibrate");
    }

    public static class Debug
    {
        public static void Log(object message) => Phone.Current.Print("log " + message);
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
    }

    public class InputField : Behaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scenes, built in code by the start.</summary>
        public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static void LoadScene(string name) => Phone.Current.PendingScene = name;
    }
}
