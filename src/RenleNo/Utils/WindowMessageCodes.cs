namespace RenleNo.Utils
{
    /// <summary>
    ///     Defines numeric codes on application window messages sent via PInvoke
    ///     Maybe should be its own namespace, but it's easy enough to follow on with this codebase
    /// </summary>
    public static class WindowMessageCodes
    {
        public const int WM_USER = 0x400;

        /// <summary>
        /// Standard Windows message for passing a COPYDATASTRUCT between windows.
        /// </summary>
        public const int WM_COPYDATA = 0X4A;

        /// <summary>
        /// WM_USER + 1 = 0x401. Keep private codes at or above WM_USER so they cannot clash with
        /// system messages.
        /// </summary>
        public const int WM_CHANGE_LANGUAGE = WM_USER + 1;
    }
}
