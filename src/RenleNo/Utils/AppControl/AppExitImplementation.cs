using System.Linq;
using System.Windows.Forms;
using BeldaRel.Core;

namespace RenleNo.Utils.AppControl
{
    /// <summary>
    /// Ends the installer the way its close button does: closing its window runs FormClosing,
    /// which removes the temp folder and exits. Without a window the message loop just ends.
    /// </summary>
    public class AppExitImplementation : IAppExitFunctionality
    {
        public void AppExit()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
            Application.Exit();
        }
    }
}
