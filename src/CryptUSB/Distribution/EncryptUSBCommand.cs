/*
 * Splits one line written by the drive app into a command name and its argument text. Command
 * names are compared without regard to case.
 */
using System;

namespace CryptUSB.Distribution
{
    /// <summary>
    /// A line the drive app writes: CmdType=&lt;name&gt;;Args=&lt;rest of the line&gt;.
    /// </summary>
    public class EncryptUSBCommand
    {
        private const string CmdTypeTag = "CmdType=";
        private const string ArgsTag = ";Args=";

        public string CmdType { get; private set; }

        public string Args { get; private set; }

        /// <summary>
        /// Null for a line with no CmdType.
        /// </summary>
        public static EncryptUSBCommand Parse(string line)
        {
            if (line == null)
            {
                return null;
            }
            int typeStart = line.IndexOf(CmdTypeTag, StringComparison.Ordinal);
            if (typeStart < 0)
            {
                return null;
            }
            typeStart += CmdTypeTag.Length;
            // The search for ;Args= starts after the CmdType value, so an ;Args= placed before
            // CmdType= is ignored.
            int argsStart = line.IndexOf(ArgsTag, typeStart, StringComparison.Ordinal);
            if (argsStart < 0)
            {
                int typeEnd = line.IndexOf(';', typeStart);
                // Without ;Args=, the name runs to the next semicolon or to the end of the line.
                // For example, CmdType=Eject;x=1 gives Eject with empty Args.
                return new EncryptUSBCommand { CmdType = typeEnd < 0 ? line.Substring(typeStart) : line.Substring(typeStart, typeEnd - typeStart), Args = "" };
            }
            // Everything after ;Args=, semicolons included, becomes Args. For example,
            // CmdType=Copy;Args=a;b gives Copy and a;b.
            return new EncryptUSBCommand
            {
                CmdType = line.Substring(typeStart, argsStart - typeStart),
                Args = line.Substring(argsStart + ArgsTag.Length)
            };
        }

        public bool IsThisCommand(string name)
        {
            // The match is ordinal and ignores case, so eject matches Eject. Parse never leaves
            // CmdType null.
            return string.Equals(CmdType, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
