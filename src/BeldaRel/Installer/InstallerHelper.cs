/*
 * Decides whether an installer window may be opened and builds it. When a drive letter is preset
 * and the ULA was declined earlier for it, nothing is shown. A plain Run shows the ULA dialog
 * first, records a decline or an acceptance for the preset drive, and continues only on OK. The
 * form then gets its preset drive, launch action and log.
 */
using System.Windows.Forms;
using System.Diagnostics;

using RenleNo.Utils;
using CryptUSB.Distribution;

namespace BeldaRel.Installer
{
    public static class InstallerHelper
    {
        public static bool CheckIfUlaDeclinedEarlier(char driveLetter)
        {
            return ULA.CheckIfUlaDeclinedEarlier(driveLetter);
        }
        public static bool SaveFileIndicatingUlaDeclined(char driveLetter)
        {
            return ULA.SaveFileIndicatingUlaDeclined(driveLetter);
        }

        public static void RemoveFileIndicatingUlaDeclinedIfAny(char driveLetter)
        {
            ULA.RemoveFileIndicatingUlaDeclinedIfAny(driveLetter);
        }

        public static FormInstaller InitAndGetInstaller(InstallerLaunchingAction launchingAction, bool bShowUla,
            char? presetDriveLetter, bool bRunFromSecureDrive, ILog log)
        {
            // A decline stored earlier for this drive skips the dialog entirely.
            if (presetDriveLetter != null && char.IsLetter((char)presetDriveLetter) && InstallerHelper.CheckIfUlaDeclinedEarlier((char)presetDriveLetter))
            {
                return null;
            }

            if (launchingAction == InstallerLaunchingAction.Run)
            {
                var ula = new ULAForm();
                var res = ula.ShowDialog();
                // Only No stores the decline marker and only OK clears it; any other result
                // changes nothing but still stops the install.
                if ((presetDriveLetter != null) && char.IsLetter((char)presetDriveLetter))
                {
                    if (res == DialogResult.No)
                    {
                        InstallerHelper.SaveFileIndicatingUlaDeclined((char)presetDriveLetter);
                    }
                    else if (res == DialogResult.OK)
                    {
                        InstallerHelper.RemoveFileIndicatingUlaDeclinedIfAny((char)presetDriveLetter);
                    }
                }
                if (res != DialogResult.OK)
                {
                    return null;
                }
            }

            var installerForm = new FormInstaller
            {
                PresetDriveLetter = presetDriveLetter ?? '\0',
                _bRunFromSecureDrive = bRunFromSecureDrive,
                LaunchingAction = launchingAction
            };
            installerForm.Init(log);
            return installerForm;
        }

        /// <summary>
        /// Opens the help page through the shell; any failure to start it is ignored.
        /// </summary>
        public static void OpenHelpPage()
        {
            try
            {
                Process.Start("http://www.encryptusb-help.example/encryptusb/");
            }
            catch { }
        }
    }
}
