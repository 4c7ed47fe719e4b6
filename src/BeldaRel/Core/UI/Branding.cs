/*
 * Gives a form the icon linked to the running executable.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BeldaRel.Core.UI
{
    public class Branding
    {
        public static void SetUpForm(Form form)
        {
            form.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
        }
    }
}
