using System.Runtime.InteropServices;

namespace RenleNo.Utils.IO
{
    /// <summary>
    /// Both imports return Win32 error codes. Only ErrorSuccess (0) means the call worked, so any
    /// other value is a failure code.
    /// </summary>
    public static class WNet
    {
        #region mpr.dll

        /// <summary>
        /// The WNetAddConnection2 function makes a connection to a network resource and can redirect a local device to the network resource.
        /// </summary>
        /// <param name="netResource">Pointer to a NETRESOURCE structure that specifies details of the proposed connection, such as information about the network resource,
        /// local device, and network resource provider. Prior to the call, the provider may require these members to have values based on information from the WNetOpenEnum
        /// and WNetEnumResource functions.</param>
        /// <param name="password">Password to be used in making the connection.</param>
        /// <param name="username">Pointer to a string that specifies the name associated with the user.</param>
        /// <param name="flags">Connection options</param>
        /// <returns>
        ///     If the function succeeds, the return value is NO_ERROR.
        ///     If the function fails and lpNetResource is null, the return value can be one of the following error codes: ERROR_ALREADY_ASSIGNED
        /// </returns>
        /// <remarks>
        ///     See https://msdn.microsoft.com/en-us/library/windows/desktop/aa385413(v=vs.85).aspx
        /// </remarks>
        [DllImport("mpr.dll")]
        public static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        /// <summary>
        /// The WNetCancelConnection2 function cancels an existing network connection. You can also call the function to remove remembered network
        /// connections that are not currently connected.
        /// </summary>
        /// <param name="name">Pointer to a constant that specifies the name of either the redirected local device or the remote network resource to disconnect from.</param>
        /// <param name="flags">Connection type.</param>
        /// <param name="force">
        ///     Specifies whether the disconnection should occur if there are open files or jobs on the connection.
        ///     If this parameter is FALSE, the function fails if there are open files or jobs.
        /// </param>
        /// <returns>If the function succeeds, the return value is NO_ERROR.</returns>
        /// <remarks>
        ///     See https://msdn.microsoft.com/en-us/library/windows/desktop/aa385413(v=vs.85).aspx
        /// </remarks>
        [DllImport("mpr.dll")]
        public static extern int WNetCancelConnection2(string name, int flags, bool force);

        #endregion

        #region constant (code types)

        /// <summary>
        /// Success
        /// </summary>
        public const int ErrorSuccess = 0x0000;

        #endregion
    }

    /// <summary>
    ///     Represents the resource scope
    /// </summary>
    public enum ResourceScope
    {
        /// <summary>
        /// Values match the Win32 RESOURCE_CONNECTED through RESOURCE_CONTEXT scope constants, so
        /// renumbering breaks their meaning for mpr.dll.
        /// </summary>
        Connected = 1,
        GlobalNetwork = 2,
        Remembered = 3,
        Recent = 4,
        Context = 5
    }

    /// <summary>
    ///     Represents the resource type.
    /// </summary>
    public enum ResourceType
    {
        /// <summary>
        /// Reserved is 8, not 3, to match the Win32 resource type value. Keep the gap.
        /// </summary>
        Any = 0,
        Disk = 1,
        Print = 2,
        Reserved = 8,
    }

    /// <summary>
    ///     Represents the resource display type
    /// </summary>
    public enum ResourceDisplaytype
    {
        /// <summary>
        /// Values match the Win32 display type constants in order, ending at Ndscontainer = 0x0b
        /// (11). Do not insert members in between.
        /// </summary>
        Generic = 0x0,
        Domain = 0x01,
        Server = 0x02,
        Share = 0x03,
        File = 0x04,
        Group = 0x05,
        Network = 0x06,
        Root = 0x07,
        Shareadmin = 0x08,
        Directory = 0x09,
        Tree = 0x0a,
        Ndscontainer = 0x0b
    }
}
