using System;
using System.Collections.Generic;
using RenleNo.Utils;

namespace CryptUSB.Distribution
{
    /// <summary>
    /// The EncryptUSB app's side of U2CManager's relay: the lines queued for that app's input, and
    /// the event for the lines it writes.
    /// </summary>
    public static class DriveSecurityManager
    {
        private static readonly Queue<string> _stdInLineQueue = new Queue<string>();

        public static event Action<string> StdOutputLineRead;

        public static void EnqueueWriteStdInLine(string line)
        {
            lock (_stdInLineQueue)
            {
                _stdInLineQueue.Enqueue(line);
            }
        }

        /// <summary>
        /// Stops the EncryptUSB app running from that drive.
        /// </summary>
        public static void Stop(string driveRootPath)
        {
            AppRunningControl.StopApp(AppUpdateManager.U2C_Launcher_exe_fileName, "", driveRootPath);
        }
    }
}
