// Engine stand-in: the UI scripts (text, image, button, slider, dropdown, scroll view, outline, canvas,
// event system) as MonoBehaviours holding what the game sets; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextAnchor { UpperCenter = 1, MiddleCenter = 4 }

    /// <summary>A UI object's transform: screen pixels, with a size.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The rect is built from pivot and sizeDelta alone, as if the anchors met at one point,
        /// whereas Unity's rect also depends on the anchors.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
        /// <summary>
        /// Does nothing here, whereas Unity rebuilds the layout of every canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    /// <summary>Makes a UI object: its transform is a RectTransform.</summary>
    public static class UIObject
    {
        public static GameObject Create(string name) => new GameObject(name, true);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void Invoke() { foreach (var l in _listeners.ToList()) l(); }
    }

    public class UnityEvent<T>
    {
        readonly List<UnityAction<T>> _listeners = new List<UnityAction<T>>();
        public void AddListener(UnityAction<T> call) => _listeners.Add(call);
        public void Invoke(T arg) { foreach (var l in _listeners.ToList()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Outline : MonoBehaviour { }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public bool IsActive() => isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public float minValue, maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        float _value;
        public float value
        {
            get => _value;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }
        public List<string> options = new List<string>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int _value;
        public int value
        {
            get => _value;
            set
            {
                var v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
        public void ClearOptions() { options.Clear(); _value = 0; }
        public void AddOptions(List<string> list) => options.AddRange(list);
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition = 1f;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public int pixelDragThreshold = 10;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int index) { this.name = name; buildIndex = index; }
        public string name { get; }
        public int buildIndex { get; }
    }

    public class AsyncOperation : YieldInstruction
    {
    }

    /// <summary>Loads at the end of the frame through the builders the start registered.</summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine.ActiveScene;
        public static void LoadScene(string sceneName) => Engine.RequestLoad(Engine.SceneIndex(sceneName));
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(string sceneName) { LoadScene(sceneName); return new AsyncOperation(); }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed floats asked for.</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        /// <summary>
        /// Always stores the value and returns true, unlike Unity, which returns false for a name
        /// that is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { _floats[name] = value; return true; }
        /// <summary>
        /// Returns false for any name not set here before, whereas Unity reads the current value of
        /// any exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) => _floats.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    /// <summary>Plain stand-in for the ad service: supported on Android and iOS, ready once initialized.</summary>
    public static class Advertisement
    {
        /// <summary>Stand-in: what the next shown ad ends with.</summary>
        public static ShowResult NextResult = ShowResult.Finished;
        public static bool isSupported => Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        public static bool isInitialized { get; private set; }
        public static void Initialize(string gameId, bool testMode)
        {
            if (isSupported && Application.internetReachability != NetworkReachability.NotReachable) isInitialized = true;
        }
        public static bool IsReady() => isInitialized;
        public static bool IsReady(string placementId) => isInitialized;
        public static void Show(string placementId, ShowOptions options)
        {
            Engine.Report("Ad shown: " + placementId + " -> " + NextResult);
            // The callback runs at once, before Show returns, with no check that an ad is ready,
            // unlike Unity, which calls it once the ad closes.
            options?.resultCallback?.Invoke(NextResult);
        }
        /// <summary>Stand-in: forgets the initialization, as a new process would.</summary>
        public static void Reset() { isInitialized = false; NextResult = ShowResult.Finished; }
    }
}
