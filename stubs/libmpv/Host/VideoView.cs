// Stand-in for the video host control of the mpv wrapper library (libmpv.Host). The real control hosts
// mpv's video surface; the player stand-in draws nothing, so this is a black area that passes its WPF
// mouse, wheel, key and drop input on as the events the page listens to.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using libmpv.Host.Types;
using libmpv.Player;

namespace libmpv.Host
{
    public class VideoView : Border
    {
        public VideoView()
        {
            Background = Brushes.Black;
            Focusable = true;
            AllowDrop = true;
        }

        /// <summary>The player whose video this view would show.</summary>
        public IMpvPlayer Player { get; set; }

        public event EventHandler<MouseStateEventArgs> VideoMouseDown;
        public event EventHandler<MouseStateEventArgs> VideoMouseUp;
        public event EventHandler<MouseStateEventArgs> VideoMouseMove;
        public event EventHandler VideoMouseLeave;
        public event EventHandler<MouseWheelDeltaEventArgs> VideoMouseWheel;
        public event KeyEventHandler VideoPreviewKeyDown;
        public event EventHandler<MouseDragDropEventArgs> VideoDragDrop;

        /// <summary>Hides the mouse pointer over the video until the mouse moves again.</summary>
        public void HideCursor() => Cursor = Cursors.None;

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            VideoMouseDown?.Invoke(this, new MouseStateEventArgs(e.GetPosition(this), ToInput(e.ChangedButton), e.ClickCount));
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            VideoMouseUp?.Invoke(this, new MouseStateEventArgs(e.GetPosition(this), ToInput(e.ChangedButton), e.ClickCount));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Cursor = null;
            MouseInput button = e.LeftButton == MouseButtonState.Pressed ? MouseInput.Left
                : e.RightButton == MouseButtonState.Pressed ? MouseInput.Right
                : e.MiddleButton == MouseButtonState.Pressed ? MouseInput.Middle : MouseInput.None;
            VideoMouseMove?.Invoke(this, new MouseStateEventArgs(e.GetPosition(this), button, 0));
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VideoMouseLeave?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            VideoMouseWheel?.Invoke(this, new MouseWheelDeltaEventArgs(e.Delta));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            VideoPreviewKeyDown?.Invoke(this, e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length > 0)
            {
                VideoDragDrop?.Invoke(this, new MouseDragDropEventArgs(files));
                e.Handled = true;
            }
        }

        private static MouseInput ToInput(MouseButton button) => button switch
        {
            MouseButton.Left => MouseInput.Left,
            MouseButton.Right => MouseInput.Right,
            MouseButton.Middle => MouseInput.Middle,
            _ => MouseInput.None
        };
    }
}
