using System.Windows.Forms;

namespace Galvilix.Interop
{
    public static class Keyboard
    {
        /// <summary>True while a Shift key is held down.</summary>
        public static bool ShiftKey
        {
            get { return (Control.ModifierKeys & Keys.Shift) == Keys.Shift; }
        }
    }
}
