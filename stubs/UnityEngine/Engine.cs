// Engine stand-in: the player loop (scenes, messages, coroutines, destruction, cloning) that runs the
// game's scripts by the engine's rules; the start drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Hooks of the player loop for the stand-in libraries.</summary>
    public static class PlayerLoop
    {
        /// <summary>Raised once a frame after LateUpdate: tweens advance here.</summary>
        public static event Action Tweens;
        internal static void RunTweens() => Tweens?.Invoke();
    }

    /// <summary>The stand-in's engine: the start registers scenes and assets, then steps frames.</summary>
    public static class Engine
    {
        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly List<KeyValuePair<string, Action>> _scenes = new List<KeyValuePair<string, Action>>();
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static bool _building;
        static int _pendingScene = -1;
        static bool _afterUpdate;

        /// <summary>The scene loaded now.</summary>
        public static Scene ActiveScene { get; private set; }
        /// <summary>Told of what the player would see happen outside the game: URL opened, shared, quit.</summary>
        public static event Action<string> Event;
        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static void Report(string text) => Event?.Invoke(text);

        /// <summary>Adds a scene to the build list with the code that builds it.</summary>
        public static void RegisterScene(string name, Action builder) => _scenes.Add(new KeyValuePair<string, Action>(name, builder));
        public static int SceneIndex(string name) => _scenes.FindIndex(s => s.Key == name);

        /// <summary>Makes an asset of a built object: outside every scene, no messages, found by Resources under path.</summary>
        public static T RegisterAsset<T>(string path, T asset) where T : Object
        {
            if (asset is GameObject go) MarkAsset(go.transform);
            Assets[path] = asset;
            return asset;
        }
        /// <summary>Makes a prefab of a built object: outside every scene, no messages.</summary>
        public static GameObject Prefab(GameObject go) { MarkAsset(go.transform); return go; }
        static void MarkAsset(Transform t)
        {
            t.gameObject._asset = true;
            _objects.Remove(t.gameObject);
            foreach (var c in t.gameObject._components) if (c is MonoBehaviour mb) _behaviours.Remove(mb);
            foreach (var child in t._children) MarkAsset(child);
        }

        /// <summary>Destroys every object, asset, coroutine and hook state: a fresh process.</summary>
        public static void Reset()
        {
            foreach (var go in _objects.ToList()) go._destroyed = true;
            foreach (var c in _behaviours) c._destroyed = true;
            _objects.Clear(); _behaviours.Clear(); _coroutines.Clear(); _destroyQueue.Clear(); _scenes.Clear(); Assets.Clear();
            _pendingScene = -1; QuitRequested = false; ActiveScene = default; Event = null;
            Time.Reset();
            Random.InitState(1);
            Input.Reset();
        }

        /// <summary>Loads a scene now, as the engine does at startup.</summary>
        public static void LoadNow(string name) { RequestLoad(SceneIndex(name)); DoLoad(); }

        internal static void RequestLoad(int index)
        {
            if (index < 0 || index >= _scenes.Count) throw new ArgumentException("Scene not in build list: " + index);
            _pendingScene = index;
        }

        static void DoLoad()
        {
            int index = _pendingScene;
            _pendingScene = -1;
            foreach (var go in _objects.Where(g => g.transform.parent == null && !g.transform.root.gameObject._dontDestroy).ToList())
                DestroyNow(go);
            _destroyQueue.RemoveAll(p => p.Key == null);
            ActiveScene = new Scene(_scenes[index].Key, index);
            int first = _objects.Count;
            _building = true;
            try { _scenes[index].Value(); }
            finally { _building = false; }
            foreach (var go in _objects.Skip(first).ToList())
                if (go.activeInHierarchy) foreach (var mb in Behaviours(go)) if (!mb._awoken) AwakeAndEnable(mb);
            Report("Scene loaded: " + ActiveScene.name);
        }

        /// <summary>Runs one frame of dt seconds (unscaled).</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            _afterUpdate = false;
            // Physics steps once per frame by the frame's delta and no FixedUpdate is ever sent,
            // unlike Unity, which steps physics and calls FixedUpdate on a fixed timestep.
            if (Time.deltaTime > 0) Physics2D.Step(Time.deltaTime);
            foreach (var mb in _behaviours.ToList())
                if (!mb._started && mb._awoken && Live(mb) && mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    mb._started = true;
                    Call(mb, "Start");
                }
            _afterUpdate = true;
            ForEachEnabled("Update");
            RunCoroutines(false);
            ForEachEnabled("LateUpdate");
            PlayerLoop.RunTweens();
            RunCoroutines(true);
            foreach (var p in _destroyQueue.ToList())
                if (p.Value <= Time.time) { _destroyQueue.Remove(p); if (p.Key) DestroyNow(p.Key); }
            Input.EndFrame();
            if (_pendingScene >= 0) DoLoad();
        }

        /// <summary>Sends an application message (OnApplicationFocus, OnApplicationPause) to every script.</summary>
        public static void SendToAll(string method, object arg)
        {
            foreach (var mb in _behaviours.ToList()) if (Live(mb) && mb.gameObject.activeInHierarchy) Call(mb, method, arg);
        }

        internal static void Send(GameObject go, string method, object arg)
        {
            foreach (var mb in Behaviours(go)) if (Live(mb)) Call(mb, method, arg);
        }

        static void ForEachEnabled(string method)
        {
            foreach (var mb in _behaviours.ToList())
                if (mb._started && Live(mb) && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, method);
        }

        static bool Live(Object o) => !o._destroyed;
        static IEnumerable<MonoBehaviour> Behaviours(GameObject go) => go._components.OfType<MonoBehaviour>().ToList();

        static MethodInfo Method(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return _methods[(type, name)] = m;
        }

        static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return;
            // An exception from a script message is rethrown and ends the frame here, unlike
            // Unity, which logs it and goes on calling the other scripts.
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                // Any message that returns an IEnumerator is run as a coroutine here; Unity does
                // this for Start but not for Awake, Update or LateUpdate.
                if (result is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }

        // ---- object life ----

        internal static void Register(GameObject go) => _objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects() => _objects.Where(g => !g._destroyed && g.activeInHierarchy);

        internal static IEnumerable<Object> Find(Type type)
        {
            if (typeof(GameObject) == type) return SceneObjects();
            if (typeof(Component).IsAssignableFrom(type))
                return SceneObjects().SelectMany(g => g._components).Where(c => type.IsInstanceOfType(c) && !c._destroyed);
            return Assets.Values.Where(type.IsInstanceOfType);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && !c.gameObject._asset)
            {
                _behaviours.Add(mb);
                if (!_building && c.gameObject.activeInHierarchy) AwakeAndEnable(mb);
            }
        }

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!Live(mb) || !mb.gameObject.activeInHierarchy) return;
            if (!mb._awoken) { mb._awoken = true; Call(mb, "Awake"); }
            if (Live(mb) && mb.enabled && mb.gameObject.activeInHierarchy) Enable(mb, true);
        }

        /// <summary>OnEnable, or OnDisable for a script that had OnEnable.</summary>
        static void Enable(MonoBehaviour mb, bool on)
        {
            if (mb._onEnabled == on) return;
            mb._onEnabled = on;
            Call(mb, on ? "OnEnable" : "OnDisable");
        }

        internal static void Activate(GameObject go)
        {
            if (_building || go._asset) return;
            foreach (var mb in Behaviours(go)) AwakeAndEnable(mb);
            foreach (var child in go.transform._children.ToList()) if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            if (go._asset) return;
            foreach (var mb in Behaviours(go))
            {
                StopCoroutines(mb, null);
                Enable(mb, false);
            }
            foreach (var child in go.transform._children.ToList()) if (child.gameObject._activeSelf) Deactivate(child.gameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || _building || !mb._awoken || !mb.gameObject.activeInHierarchy) return;
            Enable(mb, mb.enabled);
        }

        internal static void RequestDestroy(Object obj, float t)
        {
            // Destroying an asset or a component on one is silently ignored here; Unity refuses it
            // too but logs an error.
            if (obj is GameObject go && go._asset || obj is Component c && c.gameObject._asset) return;
            if (obj) _destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb, null);
                    Enable(mb, false);
                    if (mb._awoken) Call(mb, "OnDestroy");
                    _behaviours.Remove(mb);
                }
                c.gameObject._components.Remove(c);
                c._destroyed = true;
            }
            else obj._destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var mb in Behaviours(go))
            {
                StopCoroutines(mb, null);
                if (mb._awoken) Call(mb, "OnDestroy");
                _behaviours.Remove(mb);
            }
            foreach (var child in go.transform._children.ToList()) DestroyTree(child.gameObject);
            foreach (var c in go._components) c._destroyed = true;
            go._destroyed = true;
            _objects.Remove(go);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { _owner = owner, _routine = routine };
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in _coroutines) if (co._owner == (object)owner && (routine == null || co._routine == routine)) co._stopped = true;
        }

        static void Advance(Coroutine co)
        {
            if (co._stopped || co._done) return;
            if (!co._routine.MoveNext()) { co._done = true; return; }
            var y = co._routine.Current;
            if (y is WaitForSeconds w) y = Time.time + w._seconds;
            co._current = y;
            co._resumeFrame = Time.frameCount + (_afterUpdate ? 1 : 0);
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var y = co._current;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            switch (y)
            {
                case float until: return Time.time >= until;
                case WaitWhile ww: return !ww._predicate();
                case Coroutine other: return other._done || other._stopped;
                // Any other yielded value waits one frame here, unlike Unity, which runs a yielded
                // IEnumerator, such as a nested routine, to its end before resuming.
                default: return Time.frameCount >= co._resumeFrame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in _coroutines.ToList())
            {
                if (co._stopped || co._done || !Live(co._owner) || !co._owner.gameObject.activeInHierarchy) { co._stopped = true; continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
            _coroutines.RemoveAll(c => c._stopped || c._done);
        }

        // ---- cloning ----

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            bool was = _building;
            _building = true;
            GameObject copy;
            try
            {
                copy = CopyTree(sourceGo.transform, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), map);
            }
            finally { _building = was; }
            copy.name = sourceGo.name + "(Clone)";
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!_building && copy.activeInHierarchy) Activate(copy);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(Transform from, Dictionary<object, object> map)
        {
            var go = new GameObject(from.name, from is RectTransform);
            map[from.gameObject] = go;
            map[from] = go.transform;
            go.tag = from.gameObject.tag;
            go.layer = from.gameObject.layer;
            go._activeSelf = from.gameObject._activeSelf;
            CopyFields(from, go.transform, from.GetType(), map);
            foreach (var c in from.gameObject._components)
                if (!(c is Transform))
                {
                    var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                    nc._gameObject = go;
                    go._components.Add(nc);
                    ComponentAdded(nc);
                    map[c] = nc;
                }
            foreach (var child in from._children)
            {
                var cc = CopyTree(child, map);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    var v = CopyValue(f.GetValue(from), map, engine);
                    if (v != Skip) f.SetValue(to, v);
                }
        }

        static readonly object Skip = new object();

        static object CopyValue(object v, Dictionary<object, object> map, bool engine)
        {
            // A null field stays null in the copy here, unlike Unity, whose serializer gives a
            // null field of a serializable class a new default instance on Instantiate.
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = v.GetType();
            // Delegate fields are copied by reference here, while Unity does not serialize
            // delegates, so its clone keeps the field's own initial value.
            if (type.IsPrimitive || type.IsEnum || v is string || type.IsValueType || v is Delegate) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, engine), i);
                return na;
            }
            if (v is IList list && type.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var item in list) nl.Add(CopyValue(item, map, engine));
                return nl;
            }
            if (engine || type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                var n = Activator.CreateInstance(type, true);
                CopyFields(v, n, type, map);
                return n;
            }
            return Skip;
        }
    }
}
