// Stand-in for the Flash-style display-list renderer (namespaces pumpkin.events, pumpkin.display,
// pumpkin.text, pumpkin.swf): not the renderer, only the display list, frames, frame scripts and mouse
// events that the game's screens use. It draws nothing. Clips are built from the blank placeholders in
// Resources/swf/: "File.swf.txt" holds a "textures N" line, then "symbol Name [frames] [label:frame ...]"
// lines whose children follow, indented two spaces a level, as "Name [@Symbol] [frames]
// [label:frame ...] [text]" (@Symbol copies that symbol; text makes a TextField). A host can print
// the display list and click a display object by its path of names (Stage.Dump, Stage.Click).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace pumpkin.events
{
    public class CEvent
    {
        public string type;
        public object target;
        public object currentTarget;

        public CEvent(string type)
        {
            this.type = type;
        }
    }

    public class MouseEvent : CEvent
    {
        public const string CLICK = "click";
        public const string MOUSE_DOWN = "mouseDown";
        public const string MOUSE_UP = "mouseUp";
        public const string MOUSE_LEAVE = "mouseLeave";

        public MouseEvent(string type) : base(type)
        {
        }
    }

    public class EventDispatcher
    {
        public delegate void EventCallback(CEvent e);

        private readonly Dictionary<string, List<EventCallback>> mListeners = new Dictionary<string, List<EventCallback>>();

        public void addEventListener(string type, EventCallback listener)
        {
            if (!mListeners.TryGetValue(type, out List<EventCallback> list)) mListeners[type] = list = new List<EventCallback>();
            list.Add(listener);
        }

        public void removeEventListener(string type, EventCallback listener)
        {
            if (mListeners.TryGetValue(type, out List<EventCallback> list)) list.Remove(listener);
        }

        public void removeAllEventListeners()
        {
            mListeners.Clear();
        }

        public void dispatchEvent(CEvent e)
        {
            // Only currentTarget is set here, and target stays as the caller gave it (null if
            // none); Flash instead sets target to the dispatching object.
            e.currentTarget = this;
            if (!mListeners.TryGetValue(e.type, out List<EventCallback> list)) return;
            // Only this object's own listeners run. There is no capture or bubbling phase as in
            // Flash, so Stage.Click calls dispatchEvent on each parent itself.
            foreach (EventCallback listener in list.ToList()) listener(e);
        }
    }
}

namespace pumpkin.text
{
    public class TextField : pumpkin.display.DisplayObject
    {
        public string text = string.Empty;
    }
}

namespace pumpkin.display
{
    using pumpkin.events;
    using pumpkin.text;

    public class DisplayObject : EventDispatcher
    {
        public string name = string.Empty;
        public bool visible = true;
        public float alpha = 1f;
        public float x, y;
        public float scaleX = 1f, scaleY = 1f;
        public bool mouseEnabled = true;
        public object userData;

        public DisplayObjectContainer parent { get; internal set; }

        public virtual DisplayObject getChildByName(string childName)
        {
            return null;
        }

        public T getChildByName<T>(string childName) where T : DisplayObject
        {
            return getChildByName(childName) as T;
        }

        /// <summary>The point in screen pixels: the positions and scales of the parents, then the stage scale.</summary>
        public Vector2 localToGlobal(Vector2 point)
        {
            DisplayObject d = this;
            for (; d != null && !(d is Stage); d = d.parent)
                point = new Vector2(d.x + point.x * d.scaleX, d.y + point.y * d.scaleY);
            Vector2 scale = d is Stage stage ? stage.Scale : new Vector2(1f, 1f);
            return new Vector2(point.x * scale.x, point.y * scale.y);
        }
    }

    public class DisplayObjectContainer : DisplayObject
    {
        private readonly List<DisplayObject> mChildren = new List<DisplayObject>();
        public bool mouseChildrenEnabled = true;

        public int numChildren
        {
            get { return mChildren.Count; }
        }

        internal List<DisplayObject> Children()
        {
            return mChildren.ToList();
        }

        public DisplayObject addChild(DisplayObject child)
        {
            if (child.parent != null) child.parent.removeChild(child);
            mChildren.Add(child);
            child.parent = this;
            return child;
        }

        public DisplayObject removeChild(DisplayObject child)
        {
            // A display object that is not a child is returned unchanged here, where Flash throws
            // an ArgumentError.
            if (mChildren.Remove(child)) child.parent = null;
            return child;
        }

        public DisplayObject getChildAt(int index)
        {
            // An index out of range gives null here, where Flash throws a RangeError.
            return index >= 0 && index < mChildren.Count ? mChildren[index] : null;
        }

        public int getChildIndex(DisplayObject child)
        {
            return mChildren.IndexOf(child);
        }

        public void setChildIndex(DisplayObject child, int index)
        {
            // A display object that is not a child is ignored, and an index out of range is
            // clamped into range, where Flash throws an ArgumentError or a RangeError.
            if (!mChildren.Remove(child)) return;
            mChildren.Insert(Math.Clamp(index, 0, mChildren.Count), child);
        }

        public override DisplayObject getChildByName(string childName)
        {
            return mChildren.FirstOrDefault(c => c.name == childName);
        }
    }

    public class MovieClip : DisplayObjectContainer
    {
        internal int mTotalFrames = 1;
        internal Dictionary<string, int> mLabels = new Dictionary<string, int>();
        private readonly Dictionary<int, EventCallback> mScripts = new Dictionary<int, EventCallback>();
        private int mFrame = 1;
        private bool mPlaying = true;

        /// <summary>Builds the symbol of a path "swf/File.swf:Symbol" from its placeholder.</summary>
        public MovieClip(string symbolPath)
        {
            pumpkin.swf.MovieClipPlayer.Build(symbolPath, this);
        }

        internal MovieClip()
        {
        }

        public int currentFrame => mFrame;
        public int totalFrames => mTotalFrames;
        public bool isPlaying => mPlaying;

        public string currentLabel
        {
            get { return mLabels.Where(l => l.Value <= mFrame).OrderBy(l => l.Value).Select(l => l.Key).LastOrDefault(); }
        }

        public int getFrameLabel(string label)
        {
            if (!mLabels.TryGetValue(label, out int frame)) throw new ArgumentException("Frame label " + label + " not found in " + name);
            return frame;
        }

        public void addFrameScript(int frame, EventCallback script)
        {
            mScripts[frame] = script;
        }

        public void stop() => mPlaying = false;

        public void gotoAndPlay(int frame)
        {
            mPlaying = true;
            EnterFrame(frame);
        }

        public void gotoAndPlay(string label) => gotoAndPlay(getFrameLabel(label));

        public void gotoAndStop(int frame)
        {
            mPlaying = false;
            EnterFrame(frame);
        }

        public void gotoAndStop(string label) => gotoAndStop(getFrameLabel(label));

        public void stopAll() => SetPlayingAll(false);
        public void playAll() => SetPlayingAll(true);

        void SetPlayingAll(bool playing)
        {
            mPlaying = playing;
            foreach (DisplayObject child in Children())
                if (child is MovieClip clip) clip.SetPlayingAll(playing);
        }

        /// <summary>Entering a frame, by playing or by a goto, the timeline places (shows) the clip's
        /// children again, then the frame script of that frame runs.</summary>
        void EnterFrame(int frame)
        {
            mFrame = Math.Clamp(frame, 1, mTotalFrames);
            foreach (DisplayObject child in Children()) child.visible = true;
            if (mScripts.TryGetValue(mFrame, out EventCallback script))
                script(new CEvent("enterFrame") { target = this, currentTarget = this });
        }

        internal void Advance()
        {
            if (mPlaying && mTotalFrames > 1) EnterFrame(mFrame >= mTotalFrames ? 1 : mFrame + 1);
            foreach (DisplayObject child in Children())
                if (child is MovieClip clip) clip.Advance();
        }
    }

    public class Stage : DisplayObjectContainer
    {
        private readonly MovieClipOverlayCameraBehaviour mOwner;

        internal Stage(MovieClipOverlayCameraBehaviour owner)
        {
            mOwner = owner;
            name = "stage";
        }

        internal Vector2 Scale => mOwner.stageScale;
        public int screenWidth => Screen.width;
        public int screenHeight => Screen.height;

        internal void Advance()
        {
            foreach (DisplayObject child in Children())
                if (child is MovieClip clip) clip.Advance();
        }

        /// <summary>The display object at a path of names, from the topmost stage child of that name.</summary>
        public DisplayObject Find(string path)
        {
            string[] names = path.Split('/');
            DisplayObject found = Children().LastOrDefault(c => c.name == names[0]);
            foreach (string childName in names.Skip(1))
                found = found?.getChildByName(childName);
            return found;
        }

        /// <summary>Presses, releases and clicks the display object at a path, as the mouse would;
        /// returns why it could not be clicked, or null.</summary>
        public string Click(string path)
        {
            DisplayObject target = Find(path);
            if (target == null || target == this) return "no display object at " + path;
            for (DisplayObjectContainer p = target.parent; p != null; p = p.parent)
                if (!p.mouseChildrenEnabled && !(p is Stage)) target = p;
            for (DisplayObject d = target; d != this; d = d.parent)
                if (d == null || !d.visible) return path + " is not on the stage or not visible";
            if (!target.mouseEnabled) return path + " takes no mouse input";
            foreach (string type in new[] { MouseEvent.MOUSE_DOWN, MouseEvent.MOUSE_UP, MouseEvent.CLICK })
            {
                MouseEvent e = new MouseEvent(type) { target = target };
                for (DisplayObject d = target; d != null; d = d.parent) d.dispatchEvent(e);
            }
            return null;
        }

        /// <summary>The display list, one object a line: name, hidden, frame and label, text.</summary>
        public IEnumerable<string> Dump()
        {
            return Children().SelectMany(c => Dump(c, ""));
        }

        static IEnumerable<string> Dump(DisplayObject d, string indent)
        {
            string line = indent + d.name + (d.visible ? "" : " (hidden)");
            if (d is MovieClip clip)
                line += " " + clip.currentFrame + "/" + clip.totalFrames + (clip.currentLabel == null ? "" : " " + clip.currentLabel) + (clip.isPlaying && clip.totalFrames > 1 ? " playing" : "");
            if (d is TextField text) line += " \"" + text.text + "\"";
            yield return line;
            if (d is DisplayObjectContainer c)
                foreach (string child in c.Children().SelectMany(x => Dump(x, indent + "  "))) yield return child;
        }
    }

    /// <summary>The camera behaviour that owns the stage; its Update advances the stage one frame.</summary>
    public class MovieClipOverlayCameraBehaviour : MonoBehaviour
    {
        public static MovieClipOverlayCameraBehaviour instance;
        public static string overlayCameraName;
        public Vector2 stageScale = new Vector2(1f, 1f);
        public Stage stage;

        void Awake()
        {
            if (instance != null) return;
            instance = this;
            stage = new Stage(this);
        }

        void Update()
        {
            if (instance == this) stage.Advance();
        }

        void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}

namespace pumpkin.swf
{
    using pumpkin.display;
    using pumpkin.text;

    public class TextureManager
    {
        public static readonly TextureManager instance = new TextureManager();
        public readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();
    }

    /// <summary>Loads the placeholder of a SWF once (a ".low" path reads the same one) and gives a
    /// material to each of its textures, keyed "swf/File.swf/File.swf_Tex0".</summary>
    public static class MovieClipPlayer
    {
        class Node
        {
            public string Name, Use;
            public int Frames;
            public bool Text;
            public readonly Dictionary<string, int> Labels = new Dictionary<string, int>();
            public readonly List<Node> Children = new List<Node>();
        }

        private static readonly Dictionary<string, Dictionary<string, Node>> mLoaded = new Dictionary<string, Dictionary<string, Node>>();

        internal static void Reset()
        {
            mLoaded.Clear();
            TextureManager.instance.materials.Clear();
        }

        public static void unloadSwf(string swfPath)
        {
            mLoaded.Remove(swfPath);
            foreach (string key in TextureManager.instance.materials.Keys.Where(k => k.StartsWith(swfPath + "/", StringComparison.Ordinal)).ToList())
                TextureManager.instance.materials.Remove(key);
        }

        internal static void Build(string symbolPath, MovieClip clip)
        {
            int colon = symbolPath.LastIndexOf(':');
            string swfPath = symbolPath.Substring(0, colon);
            if (!mLoaded.TryGetValue(swfPath, out Dictionary<string, Node> symbols)) mLoaded[swfPath] = symbols = Load(swfPath);
            string symbol = symbolPath.Substring(colon + 1);
            if (!symbols.TryGetValue(symbol, out Node node)) throw new ArgumentException("No symbol " + symbol + " in " + swfPath);
            Fill(clip, node, symbols);
        }

        static Dictionary<string, Node> Load(string swfPath)
        {
            string file = Resources.Find(swfPath.EndsWith(".low", StringComparison.Ordinal) ? swfPath.Substring(0, swfPath.Length - 4) : swfPath);
            if (file == null) throw new FileNotFoundException("No placeholder for " + swfPath);
            Dictionary<string, Node> symbols = new Dictionary<string, Node>();
            List<Node> open = new List<Node>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Split('#')[0].TrimEnd();
                if (line.Trim().Length == 0) continue;
                string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "textures")
                {
                    string swf = swfPath.Substring(swfPath.LastIndexOf('/') + 1);
                    for (int i = 0; i < int.Parse(words[1], CultureInfo.InvariantCulture); i++)
                        TextureManager.instance.materials[swfPath + "/" + swf + "_Tex" + i] = new Material { name = swf + "_Tex" + i };
                    continue;
                }
                int depth = (line.Length - line.TrimStart().Length) / 2;
                Node node = new Node { Name = words[words[0] == "symbol" ? 1 : 0] };
                foreach (string word in words.Skip(words[0] == "symbol" ? 2 : 1))
                {
                    if (word == "text") node.Text = true;
                    else if (word.StartsWith("@")) node.Use = word.Substring(1);
                    else if (word.Contains(':')) node.Labels[word.Split(':')[0]] = int.Parse(word.Split(':')[1], CultureInfo.InvariantCulture);
                    else node.Frames = int.Parse(word, CultureInfo.InvariantCulture);
                }
                if (depth == 0) symbols[node.Name] = node;
                else open[depth - 1].Children.Add(node);
                open.RemoveRange(depth, open.Count - depth);
                open.Add(node);
            }
            return symbols;
        }

        static void Fill(MovieClip clip, Node node, Dictionary<string, Node> symbols)
        {
            Node used = node.Use == null ? null : symbols[node.Use];
            if (used != null) Fill(clip, used, symbols);
            clip.name = node.Name;
            if (node.Frames > 0) clip.mTotalFrames = node.Frames;
            foreach (KeyValuePair<string, int> label in node.Labels) clip.mLabels[label.Key] = label.Value;
            clip.mTotalFrames = Math.Max(clip.mTotalFrames, clip.mLabels.Values.DefaultIfEmpty(1).Max());
            foreach (Node child in node.Children)
            {
                if (child.Text)
                {
                    clip.addChild(new TextField { name = child.Name });
                    continue;
                }
                MovieClip childClip = new MovieClip();
                Fill(childClip, child, symbols);
                clip.addChild(childClip);
            }
        }
    }
}
