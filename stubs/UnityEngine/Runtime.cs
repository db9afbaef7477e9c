// Engine stand-in: time, input, screen, application, saved preferences, resources and the plain
// components (camera, renderers, sound, animation, particles) that hold what the scripts set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
        internal static void Reset() { time = deltaTime = 0; timeScale = 1; frameCount = 0; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { Escape = 27 }
    public enum DeviceOrientation { Portrait = 1, PortraitUpsideDown = 2, FaceUp = 5 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input as the start sets it for each frame.</summary>
    public static class Input
    {
        static Touch[] _touches = new Touch[0];
        static bool _mouse, _mouseBefore;
        static readonly HashSet<KeyCode> _keysUp = new HashSet<KeyCode>();

        public static bool touchSupported => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        public static int touchCount => _touches.Length;
        public static Touch[] touches => _touches.ToArray();
        public static Vector3 mousePosition { get; set; }
        public static Vector3 acceleration { get; set; } = new Vector3(0, -1, 0);
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;
        /// <summary>
        /// Only button 0 is tracked in this stub, so buttons 1 and 2 always read as not pressed,
        /// unlike Unity, which also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && _mouse;
        public static bool GetMouseButtonDown(int button) => button == 0 && _mouse && !_mouseBefore;
        public static bool GetMouseButtonUp(int button) => button == 0 && !_mouse && _mouseBefore;
        public static bool GetKeyUp(KeyCode key) => _keysUp.Contains(key);

        /// <summary>Stand-in: the touches of the coming frame.</summary>
        public static void SetTouches(params Touch[] touches) => _touches = touches;
        /// <summary>Stand-in: the mouse of the coming frame.</summary>
        public static void SetMouse(Vector3 position, bool held) { mousePosition = position; _mouse = held; }
        /// <summary>Stand-in: a key released in the coming frame.</summary>
        public static void ReleaseKey(KeyCode key) => _keysUp.Add(key);

        internal static void EndFrame() { _mouseBefore = _mouse; _keysUp.Clear(); }
        internal static void Reset() { _touches = new Touch[0]; _mouse = _mouseBefore = false; _keysUp.Clear(); acceleration = new Vector3(0, -1, 0); deviceOrientation = DeviceOrientation.Portrait; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 720 by 1280 pixels and 320 dpi unless it is set, unlike Unity,
        /// which reports the real display.
        /// </summary>
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
        public static float dpi { get; set; } = 320;
        public static int sleepTimeout { get; set; }
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } }

    public enum RuntimePlatform { LinuxPlayer = 13, IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { English = 10, Portuguese = 28, Spanish = 34, Unknown = 42 }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; }
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");

        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only Portuguese, Spanish and English are mapped, from the current UI culture,
                // and every other language gives Unknown, unlike Unity, which names many more
                // languages.
                switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
                {
                    case "pt": return SystemLanguage.Portuguese;
                    case "es": return SystemLanguage.Spanish;
                    case "en": return SystemLanguage.English;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        /// <summary>
        /// Only reports the URL, whereas Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Engine.Report("URL opened: " + url);
        public static void Quit() { Engine.QuitRequested = true; Engine.Report("Quit"); }
        /// <summary>
        /// Writes a blank PNG of the screen size at once, unlike Unity, which saves the rendered
        /// frame at the end of the frame.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            var path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
            Engine.Report("Screenshot saved: " + path);
        }
    }

    /// <summary>Saved in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string _path;

        static Dictionary<string, object> Values
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
                if (_values != null && _path == path) return _values;
                _path = path;
                _values = new Dictionary<string, object>();
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        var key = Uri.UnescapeDataString(p[1]);
                        var value = Uri.UnescapeDataString(p[2]);
                        _values[key] = p[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
                            : p[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture) : (object)value;
                    }
                return _values;
            }
        }

        /// <summary>
        /// Every set rewrites the whole file, unlike Unity, which keeps changes in memory until
        /// Save or a normal quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        static T Get<T>(string key, T fallback) => Values.TryGetValue(key, out var v) && v is T t ? t : fallback;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path ?? Path.Combine(Application.persistentDataPath, "x")));
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt"), Values.Select(p =>
                (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(p.Key) + "\t"
                + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>Reads Resources/ beside the program (text as TextAsset, .png as Sprite) and the assets the start registers.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> _files = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static Object LoadFile(string file)
        {
            if (_files.TryGetValue(file, out var o)) return o;
            var name = Path.GetFileNameWithoutExtension(file);
            o = Path.GetExtension(file) == ".png" ? new Sprite { name = name } : (Object)new TextAsset(File.ReadAllText(file)) { name = name };
            return _files[file] = o;
        }

        public static Object Load(string path)
        {
            if (Engine.Assets.TryGetValue(path, out var asset)) return asset;
            var dir = Path.GetDirectoryName(Path.Combine(Root, path));
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : LoadFile(file);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            var files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(LoadFile) : Enumerable.Empty<Object>();
            var prefix = path.TrimEnd('/');
            var assets = Engine.Assets.Where(p => prefix.Length == 0 || p.Key.StartsWith(prefix + "/")).Select(p => p.Value);
            return assets.Concat(files).OfType<T>().ToArray();
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Texture : Object { }

    public class Sprite : Object { }

    public class Material : Object
    {
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public void SetTextureOffset(string name, Vector2 offset) => mainTextureOffset = offset;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        Material _material = new Material();
        public Material material { get => _material; set => _material = value; }
        /// <summary>
        /// Always holds a single material in this stub, whereas Unity gives one per material slot
        /// of the renderer.
        /// </summary>
        public Material[] materials => new[] { _material };
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] normals = new Vector3[0];
        int[][] _triangles = { new int[0] };
        public int subMeshCount => _triangles.Length;
        public int[] triangles { get => _triangles[0]; set => _triangles = new[] { value }; }
        public int[] GetTriangles(int submesh) => _triangles[submesh].ToArray();
        public void SetTriangles(int[] triangles, int submesh) => _triangles[submesh] = triangles.ToArray();
    }

    public class MeshFilter : Component { public Mesh mesh = new Mesh(); }
    public class MeshCollider : Component { public Mesh sharedMesh; }

    /// <summary>Orthographic projection honouring position, size and z rotation.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main => Engine.SceneObjects().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var rel = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(rel.x / (2 * orthographicSize * aspect) + 0.5f, rel.y / (2 * orthographicSize) + 0.5f, rel.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var rel = new Vector3((v.x - 0.5f) * 2 * orthographicSize * aspect, (v.y - 0.5f) * 2 * orthographicSize, v.z);
            return transform.position + transform.rotation * rel;
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
    }

    public class AudioClip : Object { }

    /// <summary>Keeps what was asked to play; nothing is heard.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>Stand-in: the clips started, newest last.</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();
        public void Play() { isPlaying = clip != null; if (clip != null) Played.Add(clip); }
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip c) { if (c != null) Played.Add(c); }
        /// <summary>
        /// The volume scale is ignored here, unlike Unity, which plays the clip at that scale.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale) => PlayOneShot(c);
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        /// <summary>
        /// Values are only stored: no state machine runs, so nothing reacts to them as it would in
        /// Unity.
        /// </summary>
        public void SetBool(string name, bool value) => _parameters[name] = value;
        public void SetFloat(string name, float value) => _parameters[name] = value;
    }

    /// <summary>Plays for its duration; nothing is drawn.</summary>
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        float _stopAt = -1f;
        public bool isPlaying => Time.time < _stopAt;
        public void Play() => _stopAt = Time.time + duration;
        public bool IsAlive() => isPlaying;
    }
}
