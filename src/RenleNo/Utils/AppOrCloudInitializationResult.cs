namespace RenleNo.Utils
{
    /// <summary>
    /// Various application or cloud initialization results
    /// </summary>
    public enum AppOrCloudInitializationResult
    {
        /// <summary>
        /// Initialization is OK to proceed
        /// </summary>
        Ok = 0,

        /// <summary>
        /// This file (token) was found but not used (cloud only)
        /// </summary>
        FileSkipped = 1,

        /// <summary>
        /// Token read was corrupted
        /// </summary>
        TokenIsCorrupted = 2,

        /// <summary>
        /// Unable to connect to cloud
        /// </summary>
        CouldnotConnectWeb = 3,

        /// <summary>
        /// Unable to start browser
        /// </summary>
        CouldnotStartWebBrowser = 4,

        /// <summary>
        /// Authentication exception
        /// </summary>
        AuthenticationException = 5,

        /// <summary>
        /// Cloud API provider reported internal error
        /// </summary>
        InternalError = 6,

        /// <summary>
        /// Cancellation (propagated) was requested and honored
        /// </summary>
        CancelRequested = 7,

        /// <summary>
        /// Unable to instantiate Http listener that is used when browser-based authentication is required
        /// </summary>
        CouldNotStartHttpListening = 8,

        /// <summary>
        /// IO Error
        /// </summary>
        IOError = 9
    };
}
