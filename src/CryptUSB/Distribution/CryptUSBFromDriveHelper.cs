/*
 * Starts the program on a drive and builds the arguments that tell it why it was started.
 * GetU2CFromDriveCommandLineArgsForAction turns an update type into one flag or none.
 * StartTargetAppFromDrive joins the drive root with the launcher's file name. StartApp quotes each
 * argument, starts the process and reports the outcome as a bool instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RenleNo.Utils.Logging;

namespace CryptUSB.Distribution
{
    public static class CryptUSBFromDriveHelper
    {
        /// <summary>
        /// Both flags are whole arguments that hold no space, tab or quote, so QuoteArgument passes
        /// them through unchanged.
        /// </summary>
        public const string AppUpdatedParameter = "/AppUpdated";
        public const string DriveResetCompletedParameter = "/DriveResetCompleted";

        /// <summary>
        /// The drive app's arguments telling it what just happened: none for a plain start.
        /// </summary>
        public static string[] GetU2CFromDriveCommandLineArgsForAction(AppUpdateManager.SilentNetAppUpdateType updateType)
        {
            switch (updateType)
            {
                case AppUpdateManager.SilentNetAppUpdateType.NotifyAppUpdated:
                    return new[] { AppUpdatedParameter };
                case AppUpdateManager.SilentNetAppUpdateType.NotifyDriveResetCompleted:
                    return new[] { DriveResetCompletedParameter };
                default:
                    return new string[0];
            }
        }

        /// <summary>
        /// Starts the launcher that the install puts at the drive root.
        /// </summary>
        public static bool StartTargetAppFromDrive(string driveRootPath, string[] args)
        {
            // Passing true makes the launcher's own folder the working directory, so relative
            // paths it opens resolve on the drive rather than in the caller's folder.
            return StartApp(Path.Combine(driveRootPath, AppUpdateManager.U2C_Launcher_exe_fileName), args, true);
        }

        /// <summary>
        /// Starts the program, in its own folder when startInOwnFolder is set. False when it is
        /// missing or does not start.
        /// </summary>
        public static bool StartApp(string path, string[] args, bool startInOwnFolder)
        {
            try
            {
                if (!File.Exists(path))
                {
                    LogManager.Logger.Log("CryptUSBFromDriveHelper.StartApp: {0} not found", path);
                    return false;
                }
                // Null args count as none. Quoted arguments are joined by single spaces into one
                // command line; for example, { "/AppUpdated", "a b" } becomes /AppUpdated "a b".
                var startInfo = new ProcessStartInfo(path, string.Join(" ", (args ?? new string[0]).Select(QuoteArgument)))
                {
                    // The file is started directly as an executable rather than through the shell.
                    UseShellExecute = false
                };
                if (startInOwnFolder)
                {
                    startInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(path));
                }
                // Disposing at once releases only the Process object's handle. The started program
                // keeps running and is not waited for.
                using (Process.Start(startInfo))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a start that throws, is logged and becomes false, so
                // callers only check the return value.
                LogManager.Logger.Log("CryptUSBFromDriveHelper.StartApp: could not start {0}", path);
                LogManager.Logger.Log(ex);
                return false;
            }
        }

        private static string QuoteArgument(string arg)
        {
            // An argument is left as is when it is non-empty and has no space, tab or quote.
            // Otherwise inner quotes become \" and the whole is wrapped in quotes; for example, an
            // empty string becomes "" and a b becomes "a b".
            return arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0 ? arg : "\"" + arg.Replace("\"", "\\\"") + "\"";
        }
    }
}
