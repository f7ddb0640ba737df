/*
 * Carries one pointer event to the D2D layers: its kind, position, pressed buttons and modifier
 * keys, plus Handled and Cursor, which a receiving layer can set; RoiBehaviourCreate sets Handled
 * and acts on the Up kind.
 */
using System.Windows.Input;

namespace DalneTec.UI.Wpf.D2D
{
    public class MouseEvent
    {
        internal enum MouseEventType
        {
            Enter,
            Leave,
            Down,
            Up,
            Move,
            Wheel,
            Right
        }

        /// <summary>
        /// Bits of ButtonMask, one per pressed button.
        /// </summary>
        internal const int ButtonMaskLeft = 1;
        /// <summary>
        /// The masks combine with OR, so left and right held together give 3.
        /// </summary>
        internal const int ButtonMaskRight = 2;
        internal const int ButtonMaskMiddle = 4;

        internal static class MouseEventButtons
        {
            internal const int LeftButton = ButtonMaskLeft;
        }

        internal MouseEventType EventType { get; set; }
        internal SharpDX.Vector2 Location { get; set; }
        internal int ButtonMask { get; set; }

        internal int Value { get; set; }

        internal bool Handled { get; set; }

        internal Cursor Cursor { get; set; }

        internal ModifierKeys ModifierKeys { get; } = new ModifierKeys();
    }
}
