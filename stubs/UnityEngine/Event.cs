// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    /// <summary>The GUI event that OnGUI is handling (Layout, Repaint, or the host's mouse and key input).</summary>
    public sealed class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }

        /// <summary>In GUI points (y down from the top).</summary>
        public Vector2 mousePosition { get; set; }

        public int button { get; set; }

        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        /// <summary>Marks the event as handled: the controls after this one see Used.</summary>
        public void Use()
        {
            this.type = EventType.Used;
        }

        public EventType GetTypeForControl(int controlID)
        {
            return this.type;
        }

        internal Event Copy()
        {
            return (Event)this.MemberwiseClone();
        }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        Ignore = 11,
        Used = 12,
    }
}
