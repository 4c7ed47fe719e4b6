namespace CryptUSB.Distribution
{
    public static class ExternalLauncherCore
    {
        /// <summary>
        /// What the installer is started with to update a drive.
        /// </summary>
        public class Parameters
        {
            public char DriveLetter { get; set; }

            /// <summary>
            /// The installer's own command line for updating that drive, e.g. --drive E /AppUpdate.
            /// </summary>
            public string[] ToArgs()
            {
                return new[] { "--drive", DriveLetter.ToString(), "/AppUpdate" };
            }
        }
    }
}
