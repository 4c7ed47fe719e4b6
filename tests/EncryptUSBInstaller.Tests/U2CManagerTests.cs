using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CryptUSB.Distribution;
using RenleNo.Utils;
using Xunit;

namespace EncryptUSBInstaller.Tests
{
    public class U2CManagerTests
    {
        /// <summary>
        /// The lines U2CManager handed on to the EncryptUSB app's input.
        /// </summary>
        private static Queue<string> DriveSecurityManagerInput
        {
            // Reads a private static field by reflection, hence the null target. The getter throws
            // if that field is renamed or stops being static.
            get { return (Queue<string>)typeof(DriveSecurityManager).GetField("_stdInLineQueue", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        [Fact]
        public void RunRelaysTheDriveAppsLinesAndStopEndsIt()
        {
            using (var drive = new TempFolder())
            {
                Directory.CreateDirectory(Path.Combine(drive.Path, ".ElsaTor"));
                File.Copy(Repo.DriveApp, Path.Combine(drive.Path, ".ElsaTor", "USB-to-Cloud.exe"));
                // U2CManager starts the app in ".ElsaTor\", a working directory that Mono passes on
                // to the system unmapped: the link lets it stand for .ElsaTor.
                TestServer.Run("ln", string.Format("-s .ElsaTor '{0}'", Path.Combine(drive.Path, ".ElsaTor\\")));
                // A blocking collection lets the test wait up to 20 seconds for each line that the
                // event delivers.
                var read = new BlockingCollection<EncryptUSBCommand>();
                U2CManager.StdOutputLineRead += read.Add;
                try
                {
                    Assert.True(U2CManager.Run(drive.Path, null));
                    Assert.True(U2CManager.IsRun);
                    var app = AppRunningControl.GetRunningAppProcess("USB-to-Cloud.exe", drive.Path);
                    Assert.NotNull(app);

                    // The stand-in app writes back each line it is given.
                    U2CManager.EnqueueWriteStdInLine("CmdType=Status;Args=ready");
                    EncryptUSBCommand command;
                    Assert.True(read.TryTake(out command, 20000));
                    Assert.Equal("Status", command.CmdType);
                    Assert.Equal("ready", command.Args);
                    // Besides being raised as an event, the Status line was also passed on to
                    // DriveSecurityManager.
                    Assert.Contains("CmdType=Status;Args=ready", DriveSecurityManagerInput);

                    // Heartbeats stay with U2CManager.
                    U2CManager.EnqueueWriteStdInLine("CmdType=HeartBeat;Args=");
                    Assert.True(read.TryTake(out command, 20000));
                    Assert.True(command.IsThisCommand("heartbeat"));
                    Assert.DoesNotContain("CmdType=HeartBeat;Args=", DriveSecurityManagerInput);

                    // Stop must end the app process itself, not only clear IsRun.
                    Assert.True(U2CManager.Stop(drive.Path));
                    Assert.True(app.WaitForExit(10000));
                    Assert.False(U2CManager.IsRun);
                }
                finally
                {
                    // StdOutputLineRead is static, so the handler is removed here. Otherwise it
                    // would keep feeding this collection in later tests. Release runs even when an
                    // assertion fails.
                    U2CManager.StdOutputLineRead -= read.Add;
                    U2CManager.Release(drive.Path);
                }
            }
        }

        [Fact]
        public void EncryptUSBCommandParsingRules()
        {
            // Args keeps everything after "Args=", including further ';' and '=' characters.
            // IsThisCommand compares the type ignoring case, so "runu2cmainapp" matches.
            var command = EncryptUSBCommand.Parse("CmdType=RunU2CMainApp;Args=/a b;c=d");
            Assert.True(command.IsThisCommand("runu2cmainapp"));
            Assert.False(command.IsThisCommand("RunU2CLauncher"));
            Assert.Equal("/a b;c=d", command.Args);

            // A line with no Args part still parses, and Args comes back as "" rather than null.
            command = EncryptUSBCommand.Parse("CmdType=HeartBeat");
            Assert.Equal("HeartBeat", command.CmdType);
            Assert.Equal("", command.Args);

            // A line without a CmdType part, and a null line, both give null instead of throwing.
            Assert.Null(EncryptUSBCommand.Parse("plain output line"));
            Assert.Null(EncryptUSBCommand.Parse(null));
        }
    }
}
