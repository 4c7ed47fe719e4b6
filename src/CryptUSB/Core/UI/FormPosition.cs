using System.Drawing;
using System.Windows.Forms;

namespace CryptUSB.Core.UI
{
    public class FormPosition
    {
        public FormPosition(Point location, Size size)
        {
            this.Location = location;
            this.Size = size;
        }

        public Point Location { get; set; }
        public Size Size { get; set; }

        public static Point ComputeFormLocation(int formWidth, int formHeight)
        {
            // Rechnet die Position des aufgerufenen Fensters abhängig von der Mausposition aus (z. B. bei iconbasiertem Aufruf wichtig)
            Rectangle monitorSize = Screen.GetWorkingArea(Form.MousePosition);
            // Uses the working area of the monitor under the mouse, which leaves out the taskbar,
            // minus a 4-pixel margin: a 1920x1040 area at the origin and a 400x300 form give
            // (1516, 736).
            int x = monitorSize.Right - formWidth - 4;  //Möglichst rechts unten
            int y = monitorSize.Bottom - formHeight - 4;
            return new Point(x, y);
        }

        /// <summary>
        /// Centres the dialog over the caller, and a larger dialog overhangs it on every side. A
        /// caller at (100, 100) sized 800x600 and a 400x300 dialog give (300, 250).
        /// </summary>
        public static Point ComputeFormLocationAsCenterOfUnderlyingForm(int formWidth, int formHeight, FormPosition callerPosition)
        {
            // Rechnet die Position des Dialogs abhängig von der Absenderposition / -größe aus
            int x = callerPosition.Location.X + (callerPosition.Size.Width - formWidth) / 2;
            int y = callerPosition.Location.Y + (callerPosition.Size.Height - formHeight) / 2;
            return new Point(x, y);
        }
    }
}
