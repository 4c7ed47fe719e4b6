/*
 * Value types for a Win32-style file layer, and COM class wrappers for file, folder and drive
 * objects. Most of the enums carry the same numbers as their System.IO counterparts, so values
 * cast across unchanged; SearchOption is the exception. Inside Delimon.Win32.IO these types take
 * precedence over the same-named System.IO types imported above. The COM classes have no fields:
 * each extern method is dispatched to the COM object by its DispId.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Delimon.Win32.IO
{
    /// <summary>
    /// Read and Write are single bits, and ReadWrite is their union, 1|2 = 3. The value 0 has no
    /// named member.
    /// </summary>
    [Flags]
    public enum FileAccess : uint
    {
        Read = 1,
        Write = 2,
        ReadWrite = 3,
    }

    /// <summary>
    /// Each mode is a code from 1 to 6 and matches System.IO.FileMode one for one; for example,
    /// Open is 3 in both.
    /// </summary>
    [Flags]
    public enum FileMode : uint
    {
        CreateNew = 1,
        Create = 2,
        Open = 3,
        OpenOrCreate = 4,
        Truncate = 5,
        Append = 6,
    }

    /// <summary>
    /// Options are separate bits that combine by OR, for example SequentialScan|WriteThrough =
    /// 0x88000000. The uint base type lets 0x80000000 fit without an unchecked cast.
    /// </summary>
    [Flags]
    public enum FileOptions : uint
    {
        /// <summary>
        /// None is 0, the default value of the type.
        /// </summary>
        None = 0,
        Encrypted = 0x4000,
        DeleteOnClose = 0x4000000,
        SequentialScan = 0x8000000,
        RandomAccess = 0x10000000,
        Asynchronous = 0x40000000,
        WriteThrough = 0x80000000,
    }

    /// <summary>
    /// These combine like FileAccess: ReadWrite is 1|2 = 3, and Delete or Inheritable add 4 or 16,
    /// so ReadWrite|Delete = 7.
    /// </summary>
    [Flags]
    public enum FileShare : uint
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        Delete = 4,
        Inheritable = 16,
    }

    public enum IOBackGroundWorkerType
    {
        /// <summary>
        /// NoTypeSpecified is 0, so a new or unset field of this type holds it.
        /// </summary>
        NoTypeSpecified = 0,
        Copy = 1,
        Move = 2,
        Delete = 3,
    }

    /// <summary>
    /// Uses the same 0, 1 and 2 values as System.IO.SeekOrigin Begin, Current and End.
    /// </summary>
    public enum MoveMethod : uint
    {
        FileBegin = 0,
        FileCurrent = 1,
        FileEnd = 2,
    }

    /// <summary>
    /// Each filter is one bit, so FileName|LastWrite = 1|16 = 17. No member uses 128.
    /// </summary>
    [Flags]
    public enum NotifyFilter: uint
    {
        FileName = 1,
        DirName = 2,
        Attributes = 4,
        Size = 8,
        LastWrite = 16,
        LastAccess = 32,
        Creation = 64,
        Security = 256,
    }

    /// <summary>
    /// The values are swapped relative to System.IO.SearchOption, where TopDirectoryOnly is 0, so
    /// convert between the two by name rather than by cast.
    /// </summary>
    [Flags]
    public enum SearchOption : uint
    {
        /// <summary>
        /// Because this is 0, a default or unset value of this type is AllDirectories.
        /// </summary>
        AllDirectories = 0,
        TopDirectoryOnly = 1,
    }
}

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A COM file collection. GetEnumerator goes through EnumeratorToEnumVariantMarshaler, which
    /// turns the COM enumerator into a .NET IEnumerator so that foreach works.
    /// </summary>
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("C7C3F5B6-88A3-11D0-ABCB-00A0C90FFFC0"), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Runtime.InteropServices.ComVisible(true)]
    public class FilesClass : System.Collections.IEnumerable, Files, IFileCollection
    {
        // Methods
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")] [System.Runtime.InteropServices.DispId(-4), System.Runtime.InteropServices.TypeLibFunc(System.Runtime.InteropServices.TypeLibFuncFlags.FRestricted | System.Runtime.InteropServices.TypeLibFuncFlags.FHidden)]
        public virtual extern System.Collections.IEnumerator GetEnumerator();
    }
}

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A COM class for a single file. Delete takes Force, which defaults to false.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("C7C3F5B5-88A3-11D0-ABCB-00A0C90FFFC0"), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Reflection.DefaultMember("Path")]
    public class FileClass : File, IFile
    {
        // Methods
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0x4b0)]
        public virtual extern void Delete([System.Runtime.InteropServices.In] bool Force = false);
        /// <summary>
        /// OverWriteFiles defaults to true, so omitting it replaces an existing destination. The
        /// destination is marshaled as a BSTR.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0x4b2)]
        public virtual extern void Copy([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination, [System.Runtime.InteropServices.In] bool OverWriteFiles = true);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0x4b4)]
        public virtual extern void Move([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination);
        /// <summary>
        /// By default the stream opens with IOMode.ForReading and Tristate.TristateFalse. The
        /// TextStream comes back marshaled as a COM interface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0x44c)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern TextStream OpenAsTextStream([System.Runtime.InteropServices.In] IOMode IOMode = IWshRuntimeLibrary.IOMode.ForReading, [System.Runtime.InteropServices.In] Tristate Format = Tristate.TristateFalse);
    }
}

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// A COM class for a single folder, with the same Delete, Copy and Move shape as FileClass but
    /// its own DispIds.
    /// </summary>
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("C7C3F5B3-88A3-11D0-ABCB-00A0C90FFFC0"), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Reflection.DefaultMember("Path"), System.Runtime.InteropServices.ComVisible(true)]
    public class FolderClass : Folder, IFolder
    {
        // Methods
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0x4b1)]
        public virtual extern void Delete([System.Runtime.InteropServices.In] bool Force = false);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0x4b3)]
        public virtual extern void Copy([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination, [System.Runtime.InteropServices.In] bool OverWriteFiles = true);
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0x4b5)]
        public virtual extern void Move([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Destination);
        /// <summary>
        /// With the defaults, an existing file of that name is overwritten and Unicode is false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0x44d)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        public virtual extern TextStream CreateTextFile([System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName, [System.Runtime.InteropServices.In] bool Overwrite = true, [System.Runtime.InteropServices.In] bool Unicode = false);
    }
}

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// String comparison modes, where BinaryCompare is 0 and is therefore the default.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum CompareMethod
    {
        // Fields
        BinaryCompare = 0,
        TextCompare = 1,
        DatabaseCompare = 2
    }

    /// <summary>
    /// Drive kinds, where UnknownType is 0, so an unset value reads as unknown.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum DriveTypeConst
    {
        // Fields
        UnknownType = 0,
        Removable = 1,
        Fixed = 2,
        Remote = 3,
        CDRom = 4,
        RamDisk = 5
    }

    /// <summary>
    /// A COM drive collection that foreach can walk through the same custom marshaler as
    /// FilesClass.
    /// </summary>
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("C7C3F5B2-88A3-11D0-ABCB-00A0C90FFFC0"), System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None), System.Runtime.InteropServices.ComVisible(true)]
    public class DrivesClass : System.Collections.IEnumerable, Drives, IDriveCollection
    {
        // Methods
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(-4), System.Runtime.InteropServices.TypeLibFunc(System.Runtime.InteropServices.TypeLibFuncFlags.FRestricted | System.Runtime.InteropServices.TypeLibFuncFlags.FHidden)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public virtual extern System.Collections.IEnumerator GetEnumerator();
    }
}
