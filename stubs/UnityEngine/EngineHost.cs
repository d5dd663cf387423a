// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>The host entry for the player and the tests: a fresh world, frames in Unity's order, input, and
    /// what the last frame drew.</summary>
    public static class EngineHost
    {
        /// <summary>One thing drawn by the GUI: kind (Label, Box, Button, Texture...), where, its text and texture.</summary>
        public sealed class DrawItem
        {
            public string Kind { get; internal set; }
            public Rect Rect { get; internal set; }
            public string Text { get; internal set; }
            public string Texture { get; internal set; }
            public bool Enabled { get; internal set; }

            public override string ToString()
            {
                StringBuilder line = new StringBuilder(this.Kind);
                line.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " [{0:0.#},{1:0.#} {2:0.#}x{3:0.#}]",
                    this.Rect.x, this.Rect.y, this.Rect.width, this.Rect.height);
                if (!string.IsNullOrEmpty(this.Text))
                    line.Append(" \"").Append(this.Text.Replace("\n", "\\n")).Append('"');
                if (!string.IsNullOrEmpty(this.Texture))
                    line.Append(" <").Append(this.Texture).Append('>');
                if (!this.Enabled)
                    line.Append(" (disabled)");
                return line.ToString();
            }
        }

        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<Event> pendingEvents = new List<Event>();
        private static List<DrawItem> drawing = new List<DrawItem>();
        private static List<DrawItem> screen = new List<DrawItem>();
        private static string pendingLevel;
        private static bool inFrame;
        private static GUISkin defaultSkin;

        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<string> LoadedLevels = new List<string>();
        public static readonly List<string> Log = new List<string>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The editor outside play mode: Application.isPlaying is false and only [ExecuteInEditMode] scripts get
        /// their messages.</summary>
        public static bool EditMode { get; set; }

        /// <summary>Debug.Log lines also go to standard output.</summary>
        public static bool EchoLog { get; set; }

        /// <summary>What the last frame drew, in drawing order.</summary>
        public static IList<DrawItem> Screen
        {
            get { return screen.AsReadOnly(); }
        }

        public static string ScreenText()
        {
            StringBuilder text = new StringBuilder();
            foreach (DrawItem item in screen)
                text.AppendLine(item.ToString());
            return text.ToString();
        }

        internal static GUISkin DefaultSkin
        {
            get
            {
                if (defaultSkin == null)
                {
                    defaultSkin = new GUISkin();
                    defaultSkin.name = "DefaultSkin";
                }
                return defaultSkin;
            }
        }

        /// <summary>What Application.LoadLevel(name) builds.</summary>
        public static void RegisterScene(string name, Action create)
        {
            scenes[name] = create;
        }

        /// <summary>A fresh world: no objects, time at 0, no input, PlayerPrefs read from the save folder.</summary>
        public static void Start(string dataFolder, string saveFolder, int width, int height)
        {
            foreach (Object o in Object.All.ToArray())
            {
                GameObject go = o as GameObject;
                if (go != null && go.transform.parent == null)
                    go.DestroyNow();
            }
            foreach (Object o in Object.All)
                o.destroyed = true;
            Object.All.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            pendingEvents.Clear();
            drawing = new List<DrawItem>();
            screen = new List<DrawItem>();
            pendingLevel = null;
            inFrame = false;
            defaultSkin = null;
            OpenedUrls.Clear();
            LoadedLevels.Clear();
            Log.Clear();
            QuitRequested = false;
            EditMode = false;
            Time.Reset();
            Input.Reset();
            GUI.ResetState();
            GUIUtility.Reset();
            Resources.Reset();
            UnityEngine.Screen.width = width;
            UnityEngine.Screen.height = height;
            UnityEngine.Screen.orientation = width >= height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
            Application.SetFolders(dataFolder, saveFolder);
            AudioListener.volume = 1f;
            PlayerPrefs.Load();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++)
                RunFrame();
        }

        /// <summary>One frame: Start, Update, coroutines, the animations' clips, LateUpdate, the cameras' rendering, OnGUI (Layout and each input event, then Layout
        /// and Repaint), end-of-frame coroutines, a requested level load; time advances 1/30 s × timeScale.</summary>
        public static void RunFrame()
        {
            inFrame = true;
            Time.Advance();
            RunStarts();
            ForEachBehaviour("Update");
            ProcessDestroys();
            StepCoroutines(false);
            ProcessDestroys();
            foreach (Animation animation in Object.FindObjectsOfType<Animation>())
            {
                if (animation.enabled)
                    animation.Update();
            }
            ForEachBehaviour("LateUpdate");
            ProcessDestroys();
            drawing = new List<DrawItem>();
            RenderCameras();
            ProcessDestroys();
            RunGui();
            ProcessDestroys();
            StepCoroutines(true);
            ProcessDestroys();
            inFrame = false;
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevelNow(level);
            }
            EndFrameInput();
        }

        /// <summary>Mouse and touch down at (x, y) in GUI points (y down) for one frame, up on the next.</summary>
        public static void Click(float x, float y)
        {
            Vector2 gui = new Vector2(x, y);
            Vector2 screenPos = new Vector2(x, UnityEngine.Screen.height - y);
            Input.mousePosition = new Vector3(screenPos.x, screenPos.y, 0f);
            Input.buttonHeld[0] = Input.buttonDown[0] = true;
            Input.touchList = new Touch[] { new Touch { fingerId = 0, position = screenPos, phase = TouchPhase.Began } };
            pendingEvents.Add(new Event { type = EventType.MouseDown, mousePosition = gui, button = 0 });
            RunFrame();
            Input.buttonHeld[0] = false;
            Input.buttonUp[0] = true;
            Input.touchList = new Touch[] { new Touch { fingerId = 0, position = screenPos, phase = TouchPhase.Ended } };
            pendingEvents.Add(new Event { type = EventType.MouseUp, mousePosition = gui, button = 0 });
            RunFrame();
        }

        /// <summary>Clicks the centre of the last item drawn last frame whose text is text; false if there is none.</summary>
        public static bool Press(string text)
        {
            for (int i = screen.Count - 1; i >= 0; i--)
            {
                if (screen[i].Text == text)
                {
                    Rect r = screen[i].Rect;
                    Click(r.x + r.width / 2f, r.y + r.height / 2f);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Types the text into the focused field (one key event a character), in one frame.</summary>
        public static void Type(string text)
        {
            foreach (char c in text)
            {
                KeyCode code = c == '\b' ? KeyCode.Backspace : KeyCode.None;
                pendingEvents.Add(new Event { type = EventType.KeyDown, keyCode = code, character = code == KeyCode.None ? c : '\0', mousePosition = GuiMouse() });
            }
            Input.inputString = text;
            RunFrame();
        }

        /// <summary>Presses the key for one frame and releases it on the next (Escape is the phone's back key).</summary>
        public static void Key(KeyCode key)
        {
            Input.keysHeld.Add(key);
            Input.keysDown.Add(key);
            char c = key == KeyCode.Return ? '\n' : '\0';
            pendingEvents.Add(new Event { type = EventType.KeyDown, keyCode = key, character = c, mousePosition = GuiMouse() });
            RunFrame();
            Input.keysHeld.Remove(key);
            pendingEvents.Add(new Event { type = EventType.KeyUp, keyCode = key, mousePosition = GuiMouse() });
            RunFrame();
        }

        /// <summary>Sets the acceleration (tilt); it stays until set again.</summary>
        public static void Tilt(Vector3 acceleration)
        {
            Input.acceleration = acceleration;
        }

        private static Vector2 GuiMouse()
        {
            return new Vector2(Input.mousePosition.x, UnityEngine.Screen.height - Input.mousePosition.y);
        }

        private static void EndFrameInput()
        {
            for (int i = 0; i < 3; i++)
                Input.buttonDown[i] = Input.buttonUp[i] = false;
            Input.keysDown.Clear();
            Input.inputString = string.Empty;
            List<Touch> still = new List<Touch>();
            foreach (Touch t in Input.touchList)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                    continue;
                Touch held = t;
                held.phase = TouchPhase.Stationary;
                still.Add(held);
            }
            Input.touchList = still.ToArray();
        }

        internal static void RegisterBehaviour(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            coroutines.Add(coroutine);
        }

        private static bool Alive(MonoBehaviour b)
        {
            return !b.destroyed && b.enableCalled;
        }

        /// <summary>Start before the first Update of each enabled script (also for scripts made during Start).</summary>
        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour b in behaviours.ToArray())
                {
                    if (Alive(b) && !b.started)
                    {
                        b.started = true;
                        any = true;
                        b.SendEngineMessage("Start");
                    }
                }
            }
        }

        private static void ForEachBehaviour(string message)
        {
            behaviours.RemoveAll(b => b.destroyed);
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (Alive(b) && b.started)
                    b.SendEngineMessage(message);
            }
        }

        /// <summary>Sends the message to every live script (Application.Quit's OnApplicationQuit).</summary>
        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.destroyed && b.awoken)
                    b.SendEngineMessage(message);
            }
        }

        private static void StepCoroutines(bool endOfFrame)
        {
            coroutines.RemoveAll(c => c.done);
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.Ready(endOfFrame))
                    c.Step();
            }
        }

        /// <summary>Each enabled camera renders (there is nothing to draw): OnPreRender, then OnPostRender, of the
        /// scripts on its object.</summary>
        private static void RenderCameras()
        {
            foreach (Camera camera in Object.FindObjectsOfType<Camera>())
            {
                if (!camera.enabled)
                    continue;
                foreach (string message in new[] { "OnPreRender", "OnPostRender" })
                {
                    foreach (MonoBehaviour b in camera.GetComponents<MonoBehaviour>())
                    {
                        if (Alive(b) && b.started)
                            b.SendEngineMessage(message);
                    }
                }
            }
        }

        /// <summary>OnGUI of every live script: for each input event a Layout pass and the event's pass, then a
        /// Layout and a Repaint pass; the Repaint pass's draw calls become the frame's Screen.</summary>
        private static void RunGui()
        {
            List<Event> events = new List<Event>(pendingEvents);
            pendingEvents.Clear();
            List<MonoBehaviour> gui = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours)
            {
                if (Alive(b) && b.started && b.HasMessage("OnGUI"))
                    gui.Add(b);
            }
            foreach (Event e in events)
            {
                EventType type = e.type;
                GuiPass(gui, new Event { type = EventType.Layout, mousePosition = e.mousePosition });
                GuiPass(gui, e);
                // A press that no control took takes the keyboard focus away, as in Unity.
                if (type == EventType.MouseDown && e.type != EventType.Used)
                    GUIUtility.keyboardControl = 0;
                // A release ends any hold, also of a control that is no longer drawn.
                if (type == EventType.MouseUp)
                    GUIUtility.hotControl = 0;
            }
            GuiPass(gui, new Event { type = EventType.Layout, mousePosition = GuiMouse() });
            GuiPass(gui, new Event { type = EventType.Repaint, mousePosition = GuiMouse() });
            screen = drawing;
        }

        private static void GuiPass(List<MonoBehaviour> gui, Event e)
        {
            Event.current = e;
            GUI.BeginPass();
            foreach (MonoBehaviour b in gui)
            {
                if (!Alive(b))
                    continue;
                GUI.ResetState();
                b.SendEngineMessage("OnGUI");
            }
            Event.current = null;
        }

        internal static void RecordDraw(string kind, Rect rect, string text, string texture, bool enabled)
        {
            drawing.Add(new DrawItem { Kind = kind, Rect = rect, Text = text, Texture = texture, Enabled = enabled });
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            foreach (KeyValuePair<Object, float> pending in pendingDestroys.ToArray())
            {
                if (pending.Value <= Time.time)
                {
                    pendingDestroys.Remove(pending);
                    if (!pending.Key.destroyed)
                        pending.Key.DestroyNow();
                }
            }
        }

        /// <summary>Application.LoadLevel: during a frame the load happens at its end; outside a frame, now.</summary>
        internal static void RequestLevel(string name)
        {
            LoadedLevels.Add(name);
            if (inFrame)
                pendingLevel = name;
            else
                LoadLevelNow(name);
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad, then builds the registered scene (scenes the
        /// host did not register have no content).</summary>
        private static void LoadLevelNow(string name)
        {
            foreach (Object o in Object.All.ToArray())
            {
                GameObject go = o as GameObject;
                if (go != null && !go.destroyed && go.transform.parent == null && !go.keepOnLoad)
                    go.DestroyNow();
            }
            Application.loadedLevelName = name;
            BuildScene(name);
        }

        internal static void LoadLevelAdditive(string name)
        {
            LoadedLevels.Add(name);
            BuildScene(name);
        }

        private static void BuildScene(string name)
        {
            Action create;
            if (scenes.TryGetValue(name, out create))
                create();
            else
                Debug.Log("Application.LoadLevel: level '" + name + "' has no scene here; nothing is built");
        }

        internal static void AddLog(string line)
        {
            Log.Add(line);
            if (EchoLog)
                Console.WriteLine(line);
        }
    }
}
