/*
 * Starts the installer's Windows Forms UI. It reads an optional drive letter and an update flag
 * from the command line, logs to a timestamped file and installs that logger as the global one. It
 * then asks InstallerHelper for the installer form and runs it; if no form comes back, it deletes
 * the installer temp directory and exits.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CryptUSB.Distribution;
using RenleNo.Utils;
using RenleNo.Utils.Logging;

namespace BeldaRel.Installer
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            char? preferredOSDrive = null;
            InstallerLaunchingAction launchingAction = InstallerLaunchingAction.Run;
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so a short switch such as "-E" or "/E" in the first
            // argument sets the drive to 'E'.
            if (args.Length >= 2 && args[1].Length == 2)
            {
                if (args[1][0] == '/' || args[1][0] == '-')
                {
                    if (char.IsLetter(args[1][1]))
                    {
                        preferredOSDrive = args[1][1];
                    }
                }
            }
            // Checked after the short switch, so "--drive F:" overrides it; only the first
            // character is taken, and it is not checked to be a letter.
            if (args.Contains("--drive"))
            {
                var ind = Array.IndexOf(args, "--drive") + 1;
                if (ind < args.Length && !string.IsNullOrEmpty(args[ind]))
                {
                    var drive = args[ind];
                    preferredOSDrive = drive[0];
                }
            }
            // Exact, case-sensitive match anywhere in the arguments.
            if (args.Contains("/AppUpdate"))
            {
                launchingAction = InstallerLaunchingAction.AppUpdate;
            }
            string tmpDir = Path.GetTempPath() ?? "";
            if (tmpDir.Length == 0 || tmpDir[tmpDir.Length - 1] != Path.DirectorySeparatorChar)
            {
                tmpDir = tmpDir + Path.DirectorySeparatorChar;
            }

            const string logName = "CryptUSBInstaller{0}.log";
            // The timestamp has one-second resolution, so each run in a different second gets its
            // own log file.
            var tempFileName = Path.Combine(AppUpdateManager.InstallerTmpDir,
                string.Format(logName, DateTimeOffset.Now.ToString("yyyy_MM_dd_HH_mm_ss")));
            var logger = new MultiLogger(
                new TextFileLogger(tempFileName)
            );
            LogManager.Logger = logger;
            bool testMode = false;

            logger.Log("Installing EncryptUSB: launchingAction={0} driveLetter={1}",
                launchingAction,
                preferredOSDrive
            );

            var form = InstallerHelper.InitAndGetInstaller(launchingAction, true, preferredOSDrive, testMode, logger);

            // Without a form there is nothing to run; cleanup failures are ignored so the exit
            // still happens.
            if (form == null)
            {
                try
                {
                    if (Directory.Exists(AppUpdateManager.InstallerTmpDir))
                    {
                        Directory.Delete(AppUpdateManager.InstallerTmpDir, true);
                    }
                }

                catch { }
                return;
            }
            // Blocks until the form closes.
            Application.Run(form);
        }

    }
}
