using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

#region Assembler Attribute Information

[assembly: AssemblyVersion("7.1.5.0")]

[assembly: AssemblyTitle("EncryptUSBInstaller")]
[assembly: AssemblyProduct("EncryptUSBInstaller")]
[assembly: AssemblyDescription("EncryptUSBInstaller")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Elsator, LLC")]
[assembly: AssemblyCopyright("Copyright © Elsator, LLC 2015-2019.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]
[assembly: CLSCompliant(false)]

#endregion
