using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EncryptUSBInstaller.Tests
{
    /// <summary>
    /// A folder of its own for one test, removed afterwards.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "eusb-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        public void Dispose()
        {
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }

    internal static class Repo
    {
        public static readonly string TestOutput = System.IO.Path.GetDirectoryName(typeof(Repo).Assembly.Location);

        public static readonly string Root = System.IO.Path.GetFullPath(System.IO.Path.Combine(TestOutput, "..", "..", "..", ".."));

        public static readonly string DriveApp = System.IO.Path.Combine(TestOutput, "DriveApp.exe");
    }

    internal static class Ui
    {
        /// <summary>
        /// Runs the message loop until the condition holds.
        /// </summary>
        public static void PumpUntil(Func<bool> condition, int timeoutMs = 60000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out waiting for the UI");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }
    }

    /// <summary>
    /// Clicks buttons of the forms that open while it runs, one step after another, as a person
    /// would: each step waits for a visible form of that name. It also records every form seen.
    /// </summary>
    internal sealed class Clicker : IDisposable
    {
        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };
        private readonly Queue<Tuple<string, string>> _steps = new Queue<Tuple<string, string>>();

        public readonly HashSet<string> FormsSeen = new HashSet<string>();

        public Clicker(params string[] formDotButton)
        {
            foreach (var step in formDotButton)
            {
                var parts = step.Split('.');
                _steps.Enqueue(Tuple.Create(parts[0], parts[1]));
            }
            _timer.Tick += Tick;
            _timer.Start();
        }

        private void Tick(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
            {
                FormsSeen.Add(form.Name);
                if (_steps.Count > 0 && form.Name == _steps.Peek().Item1)
                {
                    // Clicked after this tick returns, so a dialog the click opens runs its own loop.
                    var button = Ui.Control<Button>(form, _steps.Dequeue().Item2);
                    form.BeginInvoke((Action)button.PerformClick);
                    return;
                }
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }

    /// <summary>
    /// The stand-in update server: make_folder.py fills a folder from the stand-in drive app, and
    /// python's http.server serves it on the port that this project's App.config names.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        public const int Port = 8766;
        private readonly TempFolder _folder = new TempFolder();
        private readonly Process _server;

        public TestServer(string version = "7.1.6.0")
        {
            Run("python3", string.Format("\"{0}\" --app \"{1}\" --out \"{2}\" --version {3}",
                System.IO.Path.Combine(Repo.Root, "stubs", "update-server", "make_folder.py"), Repo.DriveApp, _folder.Path, version));
            _server = Process.Start(new ProcessStartInfo("python3", string.Format("-m http.server {0} --bind 127.0.0.1 --directory \"{1}\"", Port, _folder.Path))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            });
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginErrorReadLine();
            _server.BeginOutputReadLine();
            var watch = Stopwatch.StartNew();
            while (!IsListening())
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "the stand-in update server did not start");
                Thread.Sleep(100);
            }
        }

        public string Folder { get { return _folder.Path; } }

        private static bool IsListening()
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", Port)) { return true; }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public static void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        public void Dispose()
        {
            try { _server.Kill(); _server.WaitForExit(5000); } catch (InvalidOperationException) { }
            _server.Dispose();
            _folder.Dispose();
        }
    }

    /// <summary>
    /// A drive folder and Mono's local application data folder of a test's own; the .elsator
    /// association that an install makes is removed afterwards.
    /// </summary>
    public abstract class DriveAndLocalAppDataTest : IDisposable
    {
        protected const string ProgId = "{89D8D7D7-B052-41fd-88B3-05028BE39550}";
        protected readonly TempFolder LocalAppData = new TempFolder();
        protected readonly TempFolder Drive = new TempFolder();

        protected DriveAndLocalAppDataTest()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", LocalAppData.Path);
        }

        public virtual void Dispose()
        {
            new BeldaRel.Core.Installation.PostInstallerHelper().DeassociateElsatorExtensionWithApp(ProgId);
            Drive.Dispose();
            LocalAppData.Dispose();
        }
    }
}
