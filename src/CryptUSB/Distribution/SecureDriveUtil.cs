using System;
using System.Linq;

namespace CryptUSB.Distribution
{
    public static class SecureDriveUtil
    {
        /// <summary>
        /// True when this process was started with /SecureDrive.
        /// </summary>
        public static bool IsSecureDrive
        {
            get
            {
                return Environment.GetCommandLineArgs().Skip(1)
                    .Any(a => string.Equals(a, AppUpdateManager.RunFromSecureDriveParameter, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
