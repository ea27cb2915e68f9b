// Stand-in for the window commands of the theme library libthemes (libthemes.Shells), which is not part
// of this program's source.
using System.Windows;
using System.Windows.Input;

namespace libthemes.Shells
{
    public static class SysCommands
    {
        /// <summary>Drags the window by the mouse, as its caption would, while the left button is down.
        /// The point (where the drag started, in screen coordinates) is not needed for that.</summary>
        public static void CaptionDragMove(Window window, Point point)
        {
            if (window != null && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                window.DragMove();
            }
        }
    }
}
