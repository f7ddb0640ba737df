/*
 * Holds which of Shift, Control and Alt were down for a mouse event.
 */
namespace DalneTec.UI.Wpf.D2D
{
    public class ModifierKeys
    {
        internal bool Shift { get; set; }
        internal bool Control { get; set; }
        internal bool Alt { get; set; }
    }
}
