/*
 * Holds one mouse event: the cursor position in image and background coordinates, both button
 * states, and any wheel movement.
 */
using System.Windows;
using System.Windows.Input;

namespace GalveTia.Sonar.Helpers
{
    public class MouseEventInfo
    {
        public Point ImageCursorPoint;
        public Point BackgroundCursorPoint;
        public MouseButtonState LeftButtonState;
        public MouseButtonState RightButtonState;
        public bool MouseWheelEvent;
        public int MouseWheelDelta;
    }
}
