/*
 * Drives the game without a real engine. The constructor resets all static engine and platform
 * state, registers the scenes and assets, and loads one scene. Run turns each typed command into
 * simulated input, and any command that changes the game steps at least one Frame. Frame steps the
 * engine and prints a share whenever the Android call log shows a new startActivity. Show builds a
 * text picture of the screen and keeps `_poses` and `_heard` between calls, so it reports only the
 * movement and sounds since the previous Show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for the game: loads the first scene, steps frames of 1/60 s, turns typed
/// commands into a player's input and prints what happens and what the screen shows.
/// </summary>
public class Host
{
    /// <summary>
    /// Every wait, command and drag steps by this fixed amount, and seconds become frames by
    /// rounding: 0.5 s is 30 frames and 2 s is 120.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    readonly TextWriter _out;
    /// <summary>
    /// Index into `AndroidJavaObject.Calls` of the first call not yet covered by a printed share.
    /// </summary>
    int _sharedSeen;
    /// <summary>
    /// Pose strings from the previous Show, keyed by object. Show replaces the whole dictionary, so
    /// objects that disappear are dropped and new objects are never reported as moved on their
    /// first Show.
    /// </summary>
    Dictionary<GameObject, string> _poses = new Dictionary<GameObject, string>();
    /// <summary>
    /// Number of clips each source had played at the previous Show, so the next Show lists only the
    /// clips after that count.
    /// </summary>
    Dictionary<AudioSource, int> _heard = new Dictionary<AudioSource, int>();

    public Host(TextWriter output, string dataDir, RuntimePlatform platform, string scene = "Splash")
    {
        _out = output;
        // These are static, so they are cleared before anything else. Otherwise a new Host would
        // see the objects, ad result and Android calls left by an earlier one.
        Engine.Reset();
        Advertisement.Reset();
        AndroidJavaObject.Calls.Clear();
        Application.persistentDataPath = dataDir;
        Application.platform = platform;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Subscribed before any scene loads, so events raised while the first scene loads are
        // printed too.
        Engine.Event += Print;
        Scenes.Register();
        LevelScenes.RegisterAssets();
        // Must run before LoadNow, so the scene's scripts find the kept manager with its level
        // already set when they wake.
        if (scene != "Splash") EnterDirectly(scene);
        Engine.LoadNow(scene);
    }

    /// <summary>A scene started directly finds what the scenes before it leave: the kept GameManager
    /// (language loaded), with the level number the level selector would set, -1 outside the menu.</summary>
    static void EnterDirectly(string scene)
    {
        var manager = GameManager.Instance;
        UnityEngine.Object.DontDestroyOnLoad(manager);
        // Looks up the level whose scene name matches: for "Level001" that is its key in Levels,
        // and a scene not in the table gives -1.
        manager.CurrentLevel = scene == "Menu" ? 0 : manager.Levels.Where(l => l.Value == scene).Select(l => l.Key).DefaultIfEmpty(-1).First();
    }

    void Print(string text) => _out.WriteLine(text);

    /// <summary>Runs frames for the given seconds of game time.</summary>
    public void Wait(float seconds)
    {
        // Always at least one frame, even for 0 s: wait 0.01 rounds 0.6 up to 1 frame. The loop
        // stops early once the game asks to quit.
        for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds / FrameTime)) && !Engine.QuitRequested; i++) Frame();
    }

    void Frame()
    {
        Engine.Step(FrameTime);
        // A share is the extras put on the intent since the last share, printed once the share sheet starts.
        var calls = AndroidJavaObject.Calls;
        // Only calls after `_sharedSeen` are checked. putExtra calls made without a startActivity
        // stay pending and are printed with the next share. After printing, every call so far
        // counts as seen.
        if (calls.Skip(_sharedSeen).Any(c => c.Contains("startActivity")))
        {
            Print("Shared: " + string.Join("; ", calls.Skip(_sharedSeen).Where(c => c.Contains("putExtra"))));
            _sharedSeen = calls.Count;
        }
    }

    /// <summary>Runs one typed command; false once the game has quit.</summary>
    public bool Run(string line)
    {
        // Empty entries are dropped, so extra spaces between words do no harm.
        var p = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # do nothing and step no frame.
        if (p.Length == 0 || p[0].StartsWith("#")) return true;
        // Reads argument i with the invariant culture, so "0.5" parses the same under any locale.
        // A missing argument throws IndexOutOfRangeException and a malformed one throws
        // FormatException; neither is caught here.
        float F(int i) => float.Parse(p[i], CultureInfo.InvariantCulture);
        switch (p[0])
        {
            case "wait": Wait(F(1)); break;
            case "show": _out.Write(Show()); break;
            case "click": Click(p[1]); break;
            case "slide": Control<Slider>(p[1], s => s.value = F(2)); break;
            case "choose": Control<Dropdown>(p[1], d => d.value = (int)F(2)); break;
            // A tap is a zero-length drag lasting one frame, so it runs Began, Stationary, Ended.
            // A hold is the same for the given seconds.
            case "tap": Drag(F(1), F(2), F(1), F(2), FrameTime); break;
            case "hold": Drag(F(1), F(2), F(1), F(2), F(3)); break;
            case "drag": Drag(F(1), F(2), F(3), F(4), F(5)); break;
            // Releases Escape for a single frame.
            case "key": Input.ReleaseKey(KeyCode.Escape); Frame(); break;
            // Imitates returning to the app: pause false is sent before focus true, then one frame
            // runs.
            case "focus": Engine.SendToAll("OnApplicationPause", false); Engine.SendToAll("OnApplicationFocus", true); Frame(); break;
            case "device": Device(p[1]); break;
            // Any word other than skipped or failed makes the next ad finish.
            case "ad": Advertisement.NextResult = p[1] == "skipped" ? ShowResult.Skipped : p[1] == "failed" ? ShowResult.Failed : ShowResult.Finished; break;
            // Any word other than off makes the network reachable.
            case "network": Application.internetReachability = p[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; break;
            default: Print("Unknown command: " + line); break;
        }
        // Also false for commands that step no frame, if the game had already asked to quit.
        return !Engine.QuitRequested;
    }

    static void Device(string how)
    {
        // Any word other than flat or upsidedown means upright portrait. The acceleration vector
        // matches each pose: (0,0,-1) flat, (0,1,0) upside down, (0,-1,0) upright.
        Input.deviceOrientation = how == "flat" ? DeviceOrientation.FaceUp : how == "upsidedown" ? DeviceOrientation.PortraitUpsideDown : DeviceOrientation.Portrait;
        Input.acceleration = how == "flat" ? new Vector3(0, 0, -1) : how == "upsidedown" ? new Vector3(0, 1, 0) : new Vector3(0, -1, 0);
    }

    void Click(string name)
    {
        var button = Named<Button>(name);
        // Checked in order: missing button, then a button that is not interactable or whose
        // component is off. A frame runs only after an actual click, which calls onClick directly
        // without any pointer events.
        if (button == null) Print("No button to click: " + name);
        else if (!button.interactable || !button.enabled) Print("Button is not interactable: " + name);
        else { button.onClick.Invoke(); Frame(); }
    }

    void Control<T>(string name, Action<T> set) where T : Component
    {
        var control = Named<T>(name);
        // The message uses the lowercased type name, for example "No slider: MusicSlider".
        if (control == null) Print("No " + typeof(T).Name.ToLowerInvariant() + ": " + name);
        else { set(control); Frame(); }
    }

    /// <summary>
    /// If several objects share the name, the first component FindObjectsOfType returns wins.
    /// </summary>
    static T Named<T>(string name) where T : Component => GameObject.FindObjectsOfType<T>().FirstOrDefault(c => c.name == name);

    /// <summary>One finger (the mouse where the platform has no touch) from one point to another over seconds.</summary>
    void Drag(float x1, float y1, float x2, float y2, float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
        // Runs frames + 2 iterations. For 0.05 s, frames is 3, so t goes 0, 1/3, 2/3, 1, and the
        // last iteration is Ended at the end point because t is capped at 1.
        for (int i = 0; i <= frames + 1; i++)
        {
            float t = Math.Min(1f, (float)i / frames);
            var pos = new Vector2(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
            bool up = i == frames + 1;
            var phase = i == 0 ? TouchPhase.Began : up ? TouchPhase.Ended : x1 == x2 && y1 == y2 ? TouchPhase.Stationary : TouchPhase.Moved;
            // Without touch support, the mouse stays pressed until the Ended iteration and is
            // released there.
            if (Input.touchSupported) Input.SetTouches(new Touch { fingerId = 0, position = pos, phase = phase });
            else Input.SetMouse(pos, !up);
            Frame();
        }
        // Clears touches and releases the mouse at its current position, so frames after the drag
        // see no input.
        Input.SetTouches();
        Input.SetMouse(Input.mousePosition, false);
    }

    static string Pose(Transform t)
    {
        var e = t.eulerAngles;
        // Angles are rounded to whole degrees before they go into the string that Show compares
        // between calls.
        var pose = t.position + FormattableString.Invariant($" turned ({Mathf.RoundToInt(e.x)}, {Mathf.RoundToInt(e.y)}, {Mathf.RoundToInt(e.z)})");
        // Scale is added only when it differs from one.
        return t.localScale == Vector3.one ? pose : pose + " scaled " + t.localScale;
    }

    /// <summary>What the screen shows and plays: scene, texts, open panels, what moved since the last show, see-through
    /// pictures, the background's scroll, the sounds since the last show, the camera, the ninja, the gold.</summary>
    public string Show()
    {
        var sb = new StringBuilder();
        sb.AppendLine("Scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // Only enabled, non-empty texts with alpha above 0.01 are listed. Line breaks become " / "
        // so each text fits on one line.
        foreach (var text in GameObject.FindObjectsOfType<Text>().Where(t => t.enabled && !string.IsNullOrEmpty(t.text) && t.color.a > 0.01f))
            sb.AppendLine("  " + text.name + ": " + text.text.Replace(Environment.NewLine, " / ").Replace("\n", " / "));
        // Any object whose name ends in "Panel" is listed.
        var panels = GameObject.FindObjectsOfType<GameObject>().Where(g => g.name.EndsWith("Panel")).Select(g => g.name);
        sb.AppendLine("Panels: " + string.Join(", ", panels));
        // Only objects with a SpriteRenderer or an Image are tracked for movement.
        var poses = GameObject.FindObjectsOfType<GameObject>().Where(g => g.GetComponent<SpriteRenderer>() != null || g.GetComponent<Image>() != null)
            .ToDictionary(g => g, g => Pose(g.transform));
        // An object counts as moved only if it was in the previous snapshot and its pose string
        // changed, so the first Show never reports movement.
        var moved = poses.Where(p => _poses.TryGetValue(p.Key, out var before) && before != p.Value).Select(p => p.Key.name + " " + p.Value);
        if (moved.Any()) sb.AppendLine("Moved since the last show: " + string.Join(", ", moved));
        _poses = poses;
        var faded = GameObject.FindObjectsOfType<SpriteRenderer>().Where(r => r.enabled).Select(r => (r.name, r.color.a))
            .Concat(GameObject.FindObjectsOfType<Image>().Where(i => i.enabled).Select(i => (i.name, i.color.a)))
            .Where(p => p.a < 1).Select(p => p.name + FormattableString.Invariant($" {p.a:F2}"));
        if (faded.Any()) sb.AppendLine("See-through: " + string.Join(", ", faded));
        foreach (var scroller in GameObject.FindObjectsOfType<UVScroller>())
            sb.AppendLine(scroller.name + " texture offset: " + scroller.GetComponent<Renderer>().material.mainTextureOffset);
        var sources = GameObject.FindObjectsOfType<AudioSource>();
        // Each source skips the clips already heard. A source that is new since the last Show
        // reports every clip it has played.
        var sounds = sources.SelectMany(s => s.Played.Skip(_heard.TryGetValue(s, out var n) ? n : 0)).Select(c => c.name);
        if (sounds.Any()) sb.AppendLine("Sounds: " + string.Join(", ", sounds));
        _heard = sources.ToDictionary(s => s, s => s.Played.Count);
        if (Camera.main != null) sb.AppendLine("Camera: " + Pose(Camera.main.transform));
        var ninja = GameObject.FindObjectOfType<NinjaController>();
        if (ninja != null)
        {
            // Reads the private `_state` field by reflection. If the field does not exist,
            // GetField returns null and the state prints as empty.
            var state = typeof(NinjaController).GetField("_state", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(ninja);
            var body = ninja.GetComponent<Rigidbody2D>();
            sb.AppendLine("Ninja: " + state + " at " + ninja.transform.position + " moving " + (body != null ? body.velocity.ToString() : "-"));
        }
        // GetInt returns 0 when PlayerGold has never been saved.
        sb.AppendLine("Gold: " + PlayerPrefs.GetInt("PlayerGold"));
        return sb.ToString();
    }
}
