/*
 * Quick-formats a removable drive by running the system format command as a hidden child process.
 * It keeps the drive's current file system and label, answers the command's prompt through
 * redirected input, and waits up to a fixed timeout. Failed checks, a timeout, a nonzero exit code
 * or any exception all come back as false with a message instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CryptUSB.Distribution
{
    public static class DriveFormatter
    {
        /// <summary>
        /// Ten minutes (600000 ms) for the format to finish before the process is killed.
        /// </summary>
        private const int FormatTimeoutMS = 600000;

        /// <summary>
        /// Quick-formats a removable drive with the system's format command, keeping its label and
        /// file system. The message says why it did not.
        /// </summary>
        public static bool FormatRemovableDrive(DriveInfo driveInfo, out string message)
        {
            try
            {
                if (driveInfo.DriveType != DriveType.Removable)
                {
                    message = string.Format("{0} is not a removable drive", driveInfo.Name);
                    return false;
                }
                if (!driveInfo.IsReady)
                {
                    message = string.Format("{0} is not ready", driveInfo.Name);
                    return false;
                }
                // The trailing backslash is trimmed because format takes the drive as E:. For E:\
                // with NTFS and the label DATA, this yields E: /FS:NTFS /V:DATA /Q /X, a quick
                // format that forces the volume to dismount first.
                var arguments = string.Format("{0} /FS:{1} /V:{2} /Q /X", driveInfo.Name.TrimEnd('\\'), driveInfo.DriveFormat, driveInfo.VolumeLabel);
                var startInfo = new ProcessStartInfo("format.com", arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                using (var process = Process.Start(startInfo))
                {
                    // Answers the prompt to insert the disk and press ENTER.
                    process.StandardInput.WriteLine();
                    // Output is read asynchronously before waiting, so a full output pipe cannot
                    // stall format while this thread waits for it to exit.
                    var output = process.StandardOutput.ReadToEndAsync();
                    if (!process.WaitForExit(FormatTimeoutMS))
                    {
                        process.Kill();
                        message = "format did not finish in time";
                        return false;
                    }
                    // Success leaves the message empty. Any nonzero exit code puts the code and
                    // the captured output text into the message.
                    message = process.ExitCode == 0 ? "" : string.Format("format exited with {0}: {1}", process.ExitCode, output.Result);
                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as format.com failing to start, comes back as its message
                // together with false.
                message = ex.Message;
                return false;
            }
        }
    }
}
