using System.Windows.Forms;
using BeldaRel.Core;

namespace RenleNo.Utils.AppControl
{
    /// <summary>
    /// Ends the installer the way its close button does: closing the open forms runs the
    /// installer form's FormClosing, which removes the temp folder and exits.
    /// </summary>
    public class AppExitImplementation : IAppExitFunctionality
    {
        public void AppExit()
        {
            Application.Exit();
        }
    }
}
