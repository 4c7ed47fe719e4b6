/*
 * Managed layout of the Win32 NETRESOURCE record used by network connection calls.
 */
using System.Runtime.InteropServices;

namespace RenleNo.Utils.IO
{
    /// <summary>
    /// The Win32 NETRESOURCE structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class NetResource
    {
        /// <summary>
        /// The field order must match the native struct. CharSet.Auto marshals the strings as
        /// Unicode or ANSI to suit the platform.
        /// </summary>
        public ResourceScope Scope;
        public ResourceType ResourceType;
        public ResourceDisplaytype DisplayType;
        public int Usage;
        public string LocalName;
        public string RemoteName;
        public string Comment;
        public string Provider;
    }
}
