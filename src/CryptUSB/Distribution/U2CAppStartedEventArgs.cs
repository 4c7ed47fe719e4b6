/*
 * Carries the outcome of starting either the launcher or the main app. Instances are built only
 * through the two factory methods.
 */
using System;

namespace CryptUSB.Distribution
{
    /// <summary>
    /// Says whether the launcher or the main app started, and why not.
    /// </summary>
    public class U2CAppStartedEventArgs : EventArgs
    {
        public bool IsLauncher { get; private set; }

        public bool IsStarted { get; private set; }

        public string ErrorMessage { get; private set; }

        public static U2CAppStartedEventArgs GenerateOk(bool isLauncher)
        {
            return new U2CAppStartedEventArgs { IsLauncher = isLauncher, IsStarted = true };
        }

        public static U2CAppStartedEventArgs GenerateError(bool isLauncher, string message)
        {
            // ErrorMessage is set only on failure; GenerateOk leaves it null.
            return new U2CAppStartedEventArgs { IsLauncher = isLauncher, IsStarted = false, ErrorMessage = message };
        }
    }
}
