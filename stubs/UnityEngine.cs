// Stand-in for the engine (UnityEngine): not the engine itself, only the part of its API that the
// game's scripts call, with the engine's lifecycle, scenes, time, input and saved settings. It draws
// and plays nothing: what a person would see or hear is printed as one line. A host (the Player, or
// a test) builds the scenes by name and runs the frames; see Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: scenes, frames, input and the printed lines.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;

        /// <summary>Builds the objects of the named scene; scenes are not written, the host makes them.</summary>
        public static Action<string> SceneBuilder;
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> Errors = new List<string>();

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> mDestroyQueue = new List<Object>();
        static readonly List<AsyncOperation> mLoads = new List<AsyncOperation>();
        static List<GameObject> mBuilt;
        static string mPendingLoad;
        static bool mInFrame;
        internal static int SuspendWake;

        public static void Print(string line)
        {
            Log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Empties the world and opens the settings file (null: settings kept in memory only).</summary>
        public static void Reset(string prefsFile)
        {
            foreach (GameObject go in Objects.ToList()) Object.DestroyImmediate(go);
            Objects.Clear();
            Behaviours.Clear();
            mDestroyQueue.Clear();
            mLoads.Clear();
            mPendingLoad = null;
            Time.Reset();
            Input.Reset();
            Screen.width = 1280;
            Screen.height = 768;
            Application.systemLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? SystemLanguage.French : SystemLanguage.English;
            Application.loadedLevelName = string.Empty;
            PlayerPrefs.Open(prefsFile);
            Resources.Reset();
            Random.Reset();
            IAP.Reset();
            SponsorPayPluginMonoBehaviour.Reset();
            Ipop.IpopAPI.Reset();
            pumpkin.swf.MovieClipPlayer.Reset();
            Log.Clear();
            Errors.Clear();
        }

        /// <summary>Loads a scene at once: every object but those kept by DontDestroyOnLoad goes, then
        /// the host builds the scene and its objects wake as one.</summary>
        public static void LoadScene(string name)
        {
            Print("[scene] " + name);
            foreach (GameObject go in Objects.ToList())
                if (go && go.transform.parent == null && !go.mDontDestroy) Object.DestroyImmediate(go);
            Application.loadedLevelName = name;
            mBuilt = new List<GameObject>();
            try
            {
                if (SceneBuilder != null) SceneBuilder(name);
            }
            finally
            {
                List<GameObject> built = mBuilt;
                mBuilt = null;
                foreach (GameObject go in built)
                    if (go && !go.mIsAsset && go.activeInHierarchy) Wake(go, false);
            }
        }

        /// <summary>Takes an object out of the scene: it becomes an asset (a prefab) that only Instantiate copies.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            foreach (Transform t in go.transform.Tree())
            {
                t.gameObject.mIsAsset = true;
                Objects.Remove(t.gameObject);
                foreach (Component c in t.gameObject.mComponents)
                    if (c is MonoBehaviour mb) Behaviours.Remove(mb);
            }
            return go;
        }

        public static IEnumerable<Component> Components(GameObject go)
        {
            return go.mComponents.ToList();
        }

        public static void Mouse(string action, float x, float y)
        {
            Input.Set(action, x, y);
            Frame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void Frame()
        {
            mInFrame = true;
            Time.Advance();
            foreach (AsyncOperation op in mLoads.ToList())
            {
                if (--op.mFramesLeft > 0) continue;
                mLoads.Remove(op);
                LoadScene(op.mScene);
                op.isDone = true;
            }
            foreach (MonoBehaviour b in Behaviours.ToList())
            {
                if (b && b.mAwoken && !b.mStarted && b.isActiveAndEnabled)
                {
                    b.mStarted = true;
                    Call(b, "Start");
                }
            }
            // FixedUpdate runs exactly once a frame here, before Update, while Unity runs it zero
            // or more times a frame on its own fixed timestep.
            Phase("FixedUpdate");
            Phase("Update");
            Phase("LateUpdate");
            foreach (Object o in mDestroyQueue.ToList()) Object.DestroyImmediate(o);
            mDestroyQueue.Clear();
            mInFrame = false;
            Input.EndFrame();
            if (mPendingLoad != null)
            {
                string scene = mPendingLoad;
                mPendingLoad = null;
                LoadScene(scene);
            }
        }

        static void Phase(string method)
        {
            foreach (MonoBehaviour b in Behaviours.ToList())
                if (b && b.mStarted && b.isActiveAndEnabled) Call(b, method);
        }

        internal static void RequestLoad(string scene)
        {
            if (mInFrame) mPendingLoad = scene;
            else LoadScene(scene);
        }

        internal static AsyncOperation RequestLoadAsync(string scene)
        {
            // The load always finishes after a fixed three frames here, whereas Unity's
            // asynchronous load takes as long as the loading work needs.
            AsyncOperation op = new AsyncOperation { mScene = scene, mFramesLeft = 3 };
            mLoads.Add(op);
            return op;
        }

        internal static void QueueDestroy(Object o)
        {
            if (!mDestroyQueue.Contains(o)) mDestroyQueue.Add(o);
        }

        internal static void Registered(GameObject go)
        {
            Objects.Add(go);
            if (mBuilt != null) mBuilt.Add(go);
        }

        internal static bool CanWake(GameObject go)
        {
            return mBuilt == null && SuspendWake == 0 && !go.mIsAsset && go.activeInHierarchy;
        }

        /// <summary>Awake (once) and OnEnable for the components of an object that became active.</summary>
        internal static void Wake(GameObject go, bool children)
        {
            foreach (Component c in go.mComponents.ToList()) WakeComponent(c);
            if (!children) return;
            foreach (Transform child in go.transform.Children())
                if (child.gameObject.activeSelf) Wake(child.gameObject, true);
        }

        internal static void WakeComponent(Component c)
        {
            if (!c.mAwoken)
            {
                c.mAwoken = true;
                c.EngineAwake();
                if (c is MonoBehaviour) Call(c, "Awake");
            }
            if (c && c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) Call(c, "OnEnable");
        }

        internal static void Sleep(GameObject go)
        {
            foreach (Component c in go.mComponents.ToList())
                if (c.mAwoken && c is Behaviour b && b.enabled) Call(c, "OnDisable");
            foreach (Transform child in go.transform.Children())
                if (child.gameObject.activeSelf) Sleep(child.gameObject);
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> mMethods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Call(Component c, string name, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            if (!mMethods.TryGetValue((c.GetType(), name, args.Length), out MethodInfo m))
                mMethods[(c.GetType(), name, args.Length)] = m = FindMethod(c.GetType(), name, args.Length);
            if (m != null) Invoke(m, m.IsStatic ? null : c, args);
        }

        /// <summary>Runs a script method as the engine does: an exception is printed and the frame goes on.</summary>
        public static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                string line = "[error] " + e.GetType().Name + ": " + e.Message + " in " + m.DeclaringType.Name + "." + m.Name
                    + (e.StackTrace == null ? "" : " " + e.StackTrace.Split('\n')[0].Trim());
                Errors.Add(line);
                Print(line);
                return null;
            }
        }
    }

    public class Object
    {
        private string mName = string.Empty;
        internal bool mDestroyed;

        public virtual string name
        {
            get { return mName; }
            set { mName = value; }
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.mDestroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>A deep copy of a GameObject (or of the object of a component, returning the copied
        /// component): its children and components with their field values, named "X(Clone)".</summary>
        public static Object Instantiate(Object original)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            Engine.SuspendWake++;
            GameObject clone;
            try
            {
                clone = Clone(source, null, map);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                    if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            }
            finally
            {
                Engine.SuspendWake--;
            }
            if (Engine.CanWake(clone)) Engine.Wake(clone, true);
            return original is Component ? map[original] : clone;
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name) { tag = source.tag };
            go.mActiveSelf = source.mActiveSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.parent = parent;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.mComponents.Skip(1))
                map[c] = go.AddComponent(c.GetType());
            foreach (Transform child in source.transform.Children())
                Clone(child.gameObject, go.transform, map);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).mEnabled = b.mEnabled;
            for (Type t = from.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object value = f.GetValue(from);
                    // Lists get fresh copies, but arrays and serializable class objects stay
                    // shared between the original and the clone, whereas Unity's Instantiate gives
                    // the clone its own copies of them.
                    if (value is IList list && !(value is Array))
                    {
                        IList copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) copy.Add(Remap(item, map));
                        value = copy;
                    }
                    f.SetValue(to, Remap(value, map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            return value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value;
        }

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.Children()) DestroyImmediate(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.mComponents.ToList()) DestroyComponent(c, active);
                go.mDestroyed = true;
                go.transform.Unlink();
                Engine.Objects.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.mComponents.Remove(c);
            }
            else obj.mDestroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c.mAwoken && c is MonoBehaviour mb)
            {
                if (active && mb.enabled) Engine.Call(mb, "OnDisable");
                Engine.Call(mb, "OnDestroy");
            }
            c.mDestroyed = true;
            if (c is MonoBehaviour b) Engine.Behaviours.Remove(b);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // The whole tree of the root is kept even when the target is a child; Unity applies
            // DontDestroyOnLoad only to root objects and warns for a child.
            if (go) go.transform.root.gameObject.mDontDestroy = true;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        internal bool mIsAsset;
        internal bool mDontDestroy;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new Transform();
            t.gameObject = this;
            mComponents.Add(t);
            Engine.Registered(this);
        }

        public Transform transform
        {
            get { return (Transform)mComponents[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get { return !mDestroyed && mActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public AudioSource audio
        {
            get { return GetComponent<AudioSource>(); }
        }

        public Camera camera
        {
            get { return GetComponent<Camera>(); }
        }

        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public void SetActive(bool value)
        {
            if (value == mActiveSelf) return;
            bool was = activeInHierarchy;
            mActiveSelf = value;
            if (was == activeInHierarchy) return;
            if (value)
            {
                if (Engine.CanWake(this)) Engine.Wake(this, true);
            }
            else Engine.Sleep(this);
        }

        public bool CompareTag(string aTag)
        {
            return tag == aTag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is MonoBehaviour mb)
            {
                InitSerializedFields(mb);
                if (!mIsAsset) Engine.Behaviours.Add(mb);
            }
            mComponents.Add(c);
            if (Engine.CanWake(this)) Engine.WakeComponent(c);
            return c;
        }

        /// <summary>As the engine's serializer leaves them: lists, arrays, strings and serializable
        /// classes of a script are never null.</summary>
        static void InitSerializedFields(MonoBehaviour mb)
        {
            for (Type t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(mb) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(mb, string.Empty);
                    else if (ft.IsArray) f.SetValue(mb, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(mb, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0 && !typeof(Delegate).IsAssignableFrom(ft))
                        f.SetValue(mb, Activator.CreateInstance(ft));
                }
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in mComponents)
                if (c is T t && c) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            return mComponents.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        }

        /// <summary>Calls the method of that name on every script of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A method is matched on its exact parameter count, so when a value is passed a
            // receiver without parameters is not called; Unity lets the receiver ignore the
            // argument.
            object[] args = value == null ? new object[0] : new[] { value };
            bool found = false;
            foreach (Component c in mComponents.ToList())
            {
                if (!(c is MonoBehaviour) || Engine.FindMethod(c.GetType(), methodName, args.Length) == null) continue;
                found = true;
                Engine.Call(c, methodName, args);
            }
            if (!found) Engine.Print("[error] SendMessage " + methodName + " has no receiver on " + name);
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name)
        {
            // Names are compared whole; unlike Unity, a name containing "/" is not followed as a
            // path through the hierarchy.
            return Engine.Objects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, unlike Unity, which throws for
            // an undefined tag.
            return Engine.Objects.Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null here, unlike Unity, which throws for an
            // undefined tag.
            return Engine.Objects.FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal bool mAwoken;
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public AudioSource audio
        {
            get { return gameObject.audio; }
        }

        public Camera camera
        {
            get { return gameObject.camera; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>What the engine does for its own components when their object first wakes.</summary>
        internal virtual void EngineAwake()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value) return;
                mEnabled = value;
                EnabledChanged();
                if (!(this is MonoBehaviour) || !mAwoken || !gameObject.activeInHierarchy) return;
                Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled
        {
            get { return mEnabled && !mDestroyed && gameObject.activeInHierarchy; }
        }

        internal virtual void EnabledChanged()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mStarted;
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> mChildren = new List<Transform>();
        private Transform mParent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return mParent; }
            set
            {
                // The local position is kept, so the world position moves with the new parent;
                // Unity's parent setter keeps the world position instead.
                Unlink();
                mParent = value;
                if (value != null) value.mChildren.Add(this);
            }
        }

        internal void Unlink()
        {
            if (mParent != null) mParent.mChildren.Remove(this);
            mParent = null;
        }

        public Transform root
        {
            get { return mParent == null ? this : mParent.root; }
        }

        public Vector3 position
        {
            // Only parent positions are added; parent rotation and scale are ignored here, while
            // Unity's world position applies them.
            get { return mParent == null ? localPosition : mParent.position + localPosition; }
            set { localPosition = mParent == null ? value : value - mParent.position; }
        }

        public Quaternion rotation
        {
            // The world rotation is just the local one here; Unity combines it with the rotations
            // of the parents.
            get { return localRotation; }
            set { localRotation = value; }
        }

        public Transform FindChild(string name)
        {
            return mChildren.FirstOrDefault(c => c.name == name);
        }

        internal List<Transform> Children()
        {
            return mChildren.ToList();
        }

        internal IEnumerable<Transform> Tree()
        {
            return new[] { this }.Concat(mChildren.SelectMany(c => c.Tree()));
        }

        public IEnumerator GetEnumerator()
        {
            return Children().GetEnumerator();
        }
    }

    public class Camera : Behaviour
    {
        internal override void EnabledChanged()
        {
            Engine.Print("[camera] " + name + (enabled ? " on" : " off"));
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float time;
        public bool loop;
        public bool playOnAwake;
        private bool mMute;

        public bool mute
        {
            get { return mMute; }
            set
            {
                if (mMute != value) Engine.Print("[sound] " + Label + (value ? " muted" : " unmuted"));
                mMute = value;
            }
        }

        string Label
        {
            get { return clip != null ? clip.name : name.Replace("(Clone)", ""); }
        }

        public void Play()
        {
            Engine.Print("[sound] " + Label);
        }

        /// <summary>
        /// Stop has an empty body in this stub, so nothing is printed and no state changes, whereas
        /// Unity halts the playing clip.
        /// </summary>
        public void Stop()
        {
        }

        internal override void EngineAwake()
        {
            if (playOnAwake) Play();
        }
    }

    /// <summary>Plays for length seconds of game time, by itself when its object wakes.</summary>
    public class Animation : Behaviour
    {
        public bool playAutomatically = true;
        public float length = 1f;
        private float mStart = float.NegativeInfinity;

        public bool isPlaying
        {
            // isPlaying is true for length seconds after Play whatever clips there are, and Play
            // always returns true; Unity's Animation plays its clips and Play returns false when
            // there is none.
            get { return Time.time - mStart < length; }
        }

        public bool Play()
        {
            mStart = Time.time;
            return true;
        }

        internal override void EngineAwake()
        {
            if (playAutomatically) Play();
        }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool playOnAwake = true;
        private float mStart = float.NegativeInfinity;

        public bool isPlaying
        {
            get { return Time.time - mStart < duration; }
        }

        public void Play()
        {
            mStart = Time.time;
        }

        internal override void EngineAwake()
        {
            if (playOnAwake) Play();
        }
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Material : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        /// <summary>The screen rectangle, in pixels, that HitTest answers for.</summary>
        public Rect pixelInset;

        public bool HitTest(Vector3 screenPosition)
        {
            // The hit area is pixelInset alone; Unity's GUITexture places that inset relative to
            // the transform's position in the viewport.
            return isActiveAndEnabled && pixelInset.Contains(screenPosition);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Contains(Vector3 point)
        {
            return point.x >= x && point.x < x + width && point.y >= y && point.y < y + height;
        }
    }

    public sealed class AsyncOperation
    {
        internal string mScene;
        internal int mFramesLeft;
        public bool isDone { get; internal set; }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 up => new Vector2(0f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        /// <summary>The unsigned angle in degrees between the two directions.</summary>
        public static float Angle(Vector2 from, Vector2 to)
        {
            float m = from.magnitude * to.magnitude;
            if (m < 1e-15f) return 0f;
            double cos = Math.Clamp((from.x * to.x + from.y * to.y) / m, -1f, 1f);
            return (float)(Math.Acos(cos) * 180.0 / Math.PI);
        }

        public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);

        public void Scale(Vector3 scale)
        {
            x *= scale.x;
            y *= scale.y;
            z *= scale.z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        /// <summary>
        /// Components print with up to two decimals and none for whole numbers, giving "(1, 2.5,
        /// 0)", whereas Unity always prints a fixed number of decimals.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
    }

    /// <summary>A rotation kept as its Euler angles, which is all the scripts read back.</summary>
    public struct Quaternion
    {
        private Vector3 mEuler;

        public static Quaternion identity => new Quaternion();

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { mEuler = new Vector3(Wrap(x), Wrap(y), Wrap(z)) };
        }

        static float Wrap(float angle)
        {
            angle %= 360f;
            return angle < 0f ? angle + 360f : angle;
        }

        public Vector3 eulerAngles => mEuler;
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed gives the same sequence on every run and after every Engine.Reset, unlike
        /// Unity, which seeds differently each run.
        /// </summary>
        private static System.Random mRandom = new System.Random(1);

        internal static void Reset()
        {
            mRandom = new System.Random(1);
        }

        /// <summary>
        /// NextDouble never returns 1, while Unity's Random.value can return both 0 and 1.
        /// </summary>
        public static float value => (float)mRandom.NextDouble();
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Reset()
        {
            time = deltaTime = 0f;
            timeScale = 1f;
        }

        internal static void Advance()
        {
            // deltaTime is always the fixed frame time scaled by timeScale, 1/30 second at
            // timeScale 1, not the measured time of the frame as in Unity.
            deltaTime = Engine.FrameTime * timeScale;
            time += deltaTime;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; private set; }
        private static bool mDown, mUp;

        internal static void Reset()
        {
            mousePosition = Vector3.zero;
            mDown = mUp = false;
        }

        internal static void Set(string action, float x, float y)
        {
            mousePosition = new Vector3(x, y, 0f);
            if (action == "down") mDown = true;
            else if (action == "up") mUp = true;
        }

        internal static void EndFrame()
        {
            mDown = mUp = false;
        }

        /// <summary>
        /// Only the left button (0) can report a press or release here; for any other button these
        /// give false.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && mDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mUp;
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height can be set here; in Unity they are read-only and come from the actual
        /// screen.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 768;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum SystemLanguage
    {
        English,
        French
    }

    public enum SpriteAlignment
    {
        Center,
        TopLeft,
        TopCenter,
        TopRight,
        LeftCenter,
        RightCenter,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }
        public static SystemLanguage systemLanguage { get; set; }
        public static string loadedLevelName { get; internal set; } = string.Empty;

        /// <summary>The scene is loaded at the end of the frame.</summary>
        public static void LoadLevel(string name)
        {
            Engine.RequestLoad(name);
        }

        /// <summary>The scene is loaded, and the operation done, a few frames later.</summary>
        public static AsyncOperation LoadLevelAsync(string name)
        {
            return Engine.RequestLoadAsync(name);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Engine.Print("[log] " + message);
        }
    }

    /// <summary>Settings kept in a file, one "key&lt;TAB&gt;type&lt;TAB&gt;value" a line, so that a
    /// later run finds what an earlier one saved.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> mValues = new Dictionary<string, object>();
        private static string mFile;

        internal static void Open(string file)
        {
            mValues.Clear();
            mFile = file;
            if (file == null || !File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string value = Uri.UnescapeDataString(parts[2]);
                mValues[Uri.UnescapeDataString(parts[0])] = parts[1] == "int" ? int.Parse(value, CultureInfo.InvariantCulture) : (object)value;
            }
        }

        public static void Save()
        {
            // Values reach the file only when Save is called; Unity also writes PlayerPrefs by
            // itself when the application quits.
            if (mFile == null) return;
            File.WriteAllLines(mFile, mValues.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p =>
                Uri.EscapeDataString(p.Key) + "\t" + (p.Value is int ? "int" : "string") + "\t"
                + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }

        public static IEnumerable<KeyValuePair<string, object>> All()
        {
            return mValues.OrderBy(p => p.Key, StringComparer.Ordinal);
        }

        public static bool HasKey(string key) => mValues.ContainsKey(key);
        public static void SetInt(string key, int value) => mValues[key] = value;
        public static void SetString(string key, string value) => mValues[key] = value;

        public static int GetInt(string key, int defaultValue = 0)
        {
            return mValues.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return mValues.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }
    }

    /// <summary>Loads by name from the Resources folder beside the program: a "name.prefab" file (the
    /// engine component types of a placeholder prefab, one a line) or any other file as a TextAsset.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> mLoaded = new Dictionary<string, Object>();

        internal static void Reset()
        {
            mLoaded.Clear();
        }

        internal static string Find(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Path.GetFileName(full);
            return Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)
                .FirstOrDefault(f => Path.GetFileName(f) == file || Path.GetFileName(f).StartsWith(file + ".", StringComparison.Ordinal));
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type type)
        {
            if (!mLoaded.TryGetValue(path, out Object asset))
            {
                string file = Find(path);
                if (file == null) return null;
                if (file.EndsWith(".prefab", StringComparison.Ordinal))
                {
                    GameObject go = Engine.MakePrefab(new GameObject(Path.GetFileName(path)));
                    foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                        go.AddComponent(typeof(Object).Assembly.GetType("UnityEngine." + line, true));
                    asset = go;
                }
                else asset = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
                mLoaded[path] = asset;
            }
            if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded and the cache of loaded assets stays, with the operation done at
            // once, whereas Unity frees unused assets asynchronously.
            return new AsyncOperation { isDone = true };
        }
    }
}
