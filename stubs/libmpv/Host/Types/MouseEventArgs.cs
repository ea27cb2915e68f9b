// Stand-in for the input event types of the mpv wrapper library's video host (libmpv.Host.Types),
// which is not part of this program's source. Written from the callers in src/.
using System;
using System.Windows;

namespace libmpv.Host.Types
{
    public enum MouseInput
    {
        None,
        Left,
        Right,
        Middle
    }

    public class MouseStateEventArgs : EventArgs
    {
        public MouseStateEventArgs(Point location, MouseInput button, int clickCount)
        {
            Location = location;
            Button = button;
            ClickCount = clickCount;
        }

        /// <summary>Where the mouse is, relative to the video view.</summary>
        public Point Location { get; }
        public MouseInput Button { get; }
        public int ClickCount { get; }
    }

    public class MouseWheelDeltaEventArgs : EventArgs
    {
        public MouseWheelDeltaEventArgs(int delta)
        {
            Delta = delta;
        }

        /// <summary>Above 0 when the wheel turns away from the user.</summary>
        public int Delta { get; }
    }

    public class MouseDragDropEventArgs : EventArgs
    {
        public MouseDragDropEventArgs(string[] files)
        {
            Files = files;
        }

        public string[] Files { get; }
    }
}
