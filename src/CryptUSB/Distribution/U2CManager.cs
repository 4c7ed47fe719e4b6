using BeldaRel.Core;
using CryptUSB.Distribution;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using RenleNo.Removable;
using RenleNo.Utils;
using RenleNo.Utils.Logging;

namespace CryptUSB.Distribution
{
    public static class U2CManager
    {
        public const string U2CPathOnUSB = ".ElsaTor\\";
        public const string U2CMainAppSubPathOnUSB = "BIN\\BIN";
        public const string U2CLauncherAppExeName = "USB-to-Cloud.exe";
        public const string U2CMainAppExeName = "USB-to-Cloud.exe";
        public const string U2CLauncherProcessName = "USB-to-Cloud.exe";
        public const string U2CProcessName = "USB-to-Cloud";
        private const string U2CMainAppIdentifier = "{BC9382DF-9896-46D5-B1C5-750F2B64556C}";

        private static string _driveRootPath = null;

        /// <summary>
        /// Critical section object
        /// </summary>
        private static readonly object _csDSProject = new object();
        /// <summary>
        /// Queue of strings received from CryptUSB.exe application.
        /// </summary>
        private static readonly Queue<string> _dsStdInLineQueue = new Queue<string>();

        private static readonly ManualResetEvent _eventIOThreadsStop = new ManualResetEvent(false);
        private static readonly ManualResetEvent _eventThreadsStop = new ManualResetEvent(false);
        //--------------------------


        public static string GetExePath(string driveRootPath, bool isLauncherApp)
        {
            if (isLauncherApp)
            {
                return Path.Combine(driveRootPath, U2CPathOnUSB, U2CLauncherAppExeName);
            }
            else
            {
                return Path.Combine(driveRootPath, U2CPathOnUSB, U2CMainAppSubPathOnUSB, U2CMainAppExeName);
            }
        }

        /// <summary>
        /// If NULL, U2C.exe is not running or its state is unknown.
        /// </summary>
        private static U2CRunAppCommandDescription _u2cCommandArgs = null;
        /// <summary>
        /// NULL, if app.exe state is uncertain.
        /// TRUE, if main app.exe is running.
        /// FALSE, if launcher app.exe is running.
        /// </summary>
        private static bool? _isMainAppRunning = null;
        /// <summary>
        /// Used to determine whether this is a first start or a subsequent start. 
        /// If this is a first start then AppStarted event will be fired with isFirstStart flag = true.
        /// </summary>
        private static bool _mainAppHasBeenStartedOnceAtLeast = false;

        private class U2CRunAppCommandDescription
        {
            public bool IsLauncher { get; private set; }
            public string CommandLine { get; private set; }

            public bool IsEmpty { get { return CommandLine == null; } }

            private U2CRunAppCommandDescription(bool isLauncher, string commandLine)
            {
                this.IsLauncher = isLauncher;
                this.CommandLine = commandLine;
            }

            public void Clear()
            {
                CommandLine = null;
            }

            public static U2CRunAppCommandDescription TryGetDescriptor(EncryptUSBCommand commandFromApp)
            {
                if (commandFromApp == null)
                {
                    return null;
                }

                bool isLauncherApp = false;
                if (commandFromApp.IsThisCommand("RunU2CLauncher"))
                {
                    isLauncherApp = true;
                }
                else if (!commandFromApp.IsThisCommand("RunU2CMainApp"))
                {
                    return null;
                }

                return new U2CRunAppCommandDescription(isLauncherApp, commandFromApp.Args);
            }
        }

        private const string EncryptUSBNamedPipeName = "EncryptUSBNamedPipe";
        private const string U2CReadyToCloseEventName = "U2CReadyToCloseEvent";

        public static event Action<EncryptUSBCommand> StdOutputLineRead;
        public static event Action<bool> AppStopped;
        public static event Action<U2CAppStartedEventArgs> AppStarted;

        public static bool IsRun
        {
            get
            {
                if (_eventThreadsStop.WaitOne(0))
                    return false;

                // Lock critical section
                lock (_csDSProject)
                {
                    try
                    {
                        return null != _dsProcess && false == _dsProcess.HasExited;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }

        public static bool IsHeartBeatAlive { get { return _heartBeatAlive; } }

        private static Process _dsProcess = null;
        private static Thread _dsStdInWriteThread = null;
        private static Thread _dsStdOutThread = null;

        private static void StartIOThreads()
        {
            _eventIOThreadsStop.Reset();

            _dsStdOutThread = new Thread(WorkStdOutThread);
            _dsStdOutThread.Name = "U2CManager.WorkStdOutThread";
            _dsStdOutThread.IsBackground = true;
            _dsStdOutThread.Priority = ThreadPriority.BelowNormal;
            _dsStdOutThread.Start();

            _dsStdInWriteThread = new Thread(WorkStdInWriteThread);
            _dsStdInWriteThread.Name = "U2CManager.WorkStdInWriteThread";
            _dsStdInWriteThread.IsBackground = true;
            _dsStdInWriteThread.Priority = ThreadPriority.BelowNormal;
            _dsStdInWriteThread.Start();
        }

        private static Thread _dsHeartBeatThread = null;
        private static bool _heartBeatAlive = false;

        public static bool Run(string driveRootPath, USBManager usbManager)
        {
            bool? bRunning = CheckIfRunning(driveRootPath, isLauncherProcess: true);
            if (true == bRunning)
                return true;

            return RunInternal(driveRootPath);
        }

        public static bool Stop(string driveRootPath = null)
        {
            try
            {
                _eventThreadsStop.Set();


                // Kill U2C.exe application
                {
                    string mutexWord = U2CMainAppIdentifier;
                    if (driveRootPath != null)
                    {
                        mutexWord = U2CMainAppIdentifier + driveRootPath;
                    }

                    AppRunningControl.StopApp(U2CLauncherAppExeName, "", driveRootPath);
                    bool retVal = AppRunningControl.StopApp(U2CProcessName, mutexWord, driveRootPath);

                    ReleaseProcess();

                    return retVal;
                }
            }
            catch (Exception ex)
            {
                Log.Log("U2CManager.Stop exception; driveRootPath={0}", driveRootPath);
                Log.Log(ex);
                return false;
            }

        }

        #region Private Member Functions

        private static ILog Log { get { return LogManager.Logger; } }

        public static void EnqueueWriteStdInLine(string line)
        {
            lock (_dsStdInLineQueue)
            {
                _dsStdInLineQueue.Enqueue(line);
            }
        }

        private static void WorkStdInWriteThread()
        {
            try
            {
                while (false == _eventIOThreadsStop.WaitOne(0))
                {
                    try
                    {
                        string line = null;
                        bool isQueueEmpty = true;
                        lock (_dsStdInLineQueue)
                        {
                            if (_dsStdInLineQueue.Count > 0)
                            {
                                isQueueEmpty = false;
                                line = _dsStdInLineQueue.Peek();
                            }
                        }
                        if (!isQueueEmpty)
                        {
                            if (WriteStdInLine(line))
                            {
                                lock (_dsStdInLineQueue)
                                {
                                    if (_dsStdInLineQueue.Count > 0)
                                    {
                                        _dsStdInLineQueue.Dequeue();
                                    }
                                }
                            }
                        }
                        else
                        {
                            Thread.Sleep(50);
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Log.Log("U2CManager.WorkStdInWriteThread exception inside WHILE statement");
                        Log.Log(ex);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Log("U2CManager.WorkStdInWriteThread exception");
                Log.Log(ex);
            }
        }

        private static void WorkHeartBeatThread()
        {
            try
            {
                int Delay_and_Wait_MilliSeconds = 2000;
                bool exitFromTheLoop;
                do
                {
                    try
                    {
                        bool? prevIsMainAppRunning = null;

                        if (_dsProcess != null && false == _dsProcess.HasExited)
                        {
                            prevIsMainAppRunning = _isMainAppRunning;

                            // Process is running now. Wait until it exit.
                            _dsProcess.WaitForExit();

                            // Process is exited.
                            Log.Log("U2CManager.WorkHeartBeatThread process is exited");
                            if (_eventThreadsStop.WaitOne(0))
                            {
                                break;
                            }

                            // Raise "application stopped" event handler
                            if ((_u2cCommandArgs == null || _u2cCommandArgs.IsEmpty) && AppStopped != null)
                            {
                                AppStopped(!(_isMainAppRunning ?? true));
                            }

                            if (_eventThreadsStop.WaitOne(0))
                            {
                                break;
                            }

                            lock (_csDSProject)
                            {
                                _isMainAppRunning = null;
                            }
                        }

                        if (_eventThreadsStop.WaitOne(0))
                        {
                            break;
                        }

                        // Process is not running now
                        if (_u2cCommandArgs != null)
                        {
                            // Start process
                            if (false == _u2cCommandArgs.IsEmpty)
                            {
                                DisposeProcess();

                                bool isStarted = false;
                                if (_u2cCommandArgs.IsLauncher)
                                {
                                    Log.Log("U2CManager.WorkHeartBeatThread. Start U2c launcher app {0}", U2CLauncherAppExeName);
                                    isStarted = RunU2CLauncherAppInternal(_driveRootPath, _u2cCommandArgs.CommandLine, shouldRaiseAppStartedEvent: prevIsMainAppRunning == null);
                                }
                                else
                                {
                                    Log.Log("U2CManager.WorkHeartBeatThread. Start U2c main app {0}", U2CMainAppExeName);
                                    isStarted = RunU2CMainAppInternal(_driveRootPath, _u2cCommandArgs.CommandLine, shouldRaiseAppStartedEvent: !_mainAppHasBeenStartedOnceAtLeast);
                                }
                                Log.Log("U2CManager.WorkHeartBeatThread. Started={0}", isStarted);

                                // Do not restart U2C in case of failure. Just continue with the old application if any. Otherwise, infinity loop my appear.
                            }

                            // Clear start info after restart attempt
                            if (_u2cCommandArgs != null)
                            {
                                _u2cCommandArgs.Clear();
                            }
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Log.Log("U2CManager.WorkHeartBeatThread exception inside WHILE statement");
                        Log.Log(ex);
                    }
                    
                    exitFromTheLoop = _eventThreadsStop.WaitOne(Delay_and_Wait_MilliSeconds);
                }
                while (!exitFromTheLoop);
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Log.Log("U2CManager.WorkHeartBeatThread exception");
                Log.Log(ex);
            }
        }

        private static bool RunInternal(string driveRootPath)
        {
            LogManager.Logger.Log("U2CManager RunInternal driveRootPath={0}", driveRootPath);

            if (string.IsNullOrWhiteSpace(driveRootPath))
                return false;

            bool retVal = false;
            string exeAuxillaryFile = GetExePath(driveRootPath, true);

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WorkingDirectory = Path.Combine(driveRootPath, U2CPathOnUSB);
                startInfo.FileName = exeAuxillaryFile;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardInput = true;

                LogManager.Logger.Log("U2CManager starting {0}", exeAuxillaryFile);

                Process proc = Process.Start(startInfo);

                LogManager.Logger.Log("U2CManager started {0}, stdin encoding: {1}, stdout encoding: {2}", exeAuxillaryFile, proc.StandardInput.Encoding, proc.StandardOutput.CurrentEncoding);

                _eventThreadsStop.Reset();

                _driveRootPath = driveRootPath;

                _heartBeatAlive = true;

                _isMainAppRunning = _mainAppHasBeenStartedOnceAtLeast = false;

                _dsProcess = proc;

                StartIOThreads();

                _dsHeartBeatThread = new Thread(WorkHeartBeatThread);
                _dsHeartBeatThread.Name = "U2CManager.WorkHeartBeatThread";
                _dsHeartBeatThread.IsBackground = true;
                _dsHeartBeatThread.Priority = ThreadPriority.Lowest;
                _dsHeartBeatThread.Start();

                retVal = true;
            }
            catch (Exception ex)
            {
                Log.Log("Couldn't run U2C.exe; driveRootPath={0}", driveRootPath);
                Log.Log(ex);

                retVal = false;
            }

            return retVal;
        }

        private static bool RunU2CLauncherAppInternal(string driveRootPath, string commandArgs, bool shouldRaiseAppStartedEvent)
        {
            LogManager.Logger.Log("U2CManager RunU2CLauncherAppInternal driveRootPath={0}", driveRootPath);

            if (string.IsNullOrWhiteSpace(driveRootPath))
                return false;

            DriveSecurityManager.StdOutputLineRead -= DriveSecurityManager_StdOutputLineRead;

            StopIOThreads();

            bool? bRunning = CheckIfRunning(driveRootPath, isLauncherProcess: true);
            if (true != bRunning)
            {
                string exeAuxillaryFile = GetExePath(driveRootPath, true);

                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.WorkingDirectory = Path.GetDirectoryName(exeAuxillaryFile);
                    startInfo.FileName = exeAuxillaryFile;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardInput = true;
                    startInfo.Arguments = commandArgs;

                    DisposeProcess();

                    if (!_eventThreadsStop.WaitOne(0))
                    {
                        lock (_csDSProject)
                        {
                            _dsProcess = Process.Start(startInfo);
                            _isMainAppRunning = false;
                        }
                    }

                    if (shouldRaiseAppStartedEvent && AppStarted != null)
                    {
                        AppStarted(U2CAppStartedEventArgs.GenerateOk(!_isMainAppRunning.Value));
                    }

                    LogManager.Logger.Log("U2CManager started {0}, stdin encoding: {1}, stdout encoding: {2}", startInfo.FileName, _dsProcess.StandardInput.Encoding, _dsProcess.StandardOutput.CurrentEncoding);
                }
                catch (Exception ex)
                {
                    string errorMessage = string.Format("Couldn't run {0}.exe; driveRootPath={1}", U2CManager.U2CLauncherAppExeName, driveRootPath);

                    Log.Log(errorMessage);
                    Log.Log(ex);

                    if (AppStarted != null)
                    {
                        AppStarted(U2CAppStartedEventArgs.GenerateError(false, errorMessage));
                    }

                    return false;
                }
            }
            else
            { // U2C Launcher is already running
                if (!_eventThreadsStop.WaitOne(0))
                {
                    lock (_csDSProject)
                    {
                        _isMainAppRunning = false;
                    }
                }

                if (AppStarted != null)
                {
                    AppStarted(U2CAppStartedEventArgs.GenerateOk(!_isMainAppRunning.Value));
                }
            }

            DriveSecurityManager.StdOutputLineRead += DriveSecurityManager_StdOutputLineRead;

            StartIOThreads();

            return true;
        }

        private static bool RunU2CMainAppInternal(string driveRootPath, string commandArgs, bool shouldRaiseAppStartedEvent)
        {
            LogManager.Logger.Log("U2CManager RunU2CMainApp driveRootPath={0}", driveRootPath);

            if (string.IsNullOrWhiteSpace(driveRootPath))
                return false;

            DriveSecurityManager.StdOutputLineRead -= DriveSecurityManager_StdOutputLineRead;

            StopIOThreads();

            bool? bRunning = CheckIfRunning(driveRootPath, isLauncherProcess: false);
            if (true != bRunning)
            {
                string exeAuxillaryFile = GetExePath(driveRootPath, false);

                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();

                    startInfo.WorkingDirectory = Path.GetDirectoryName(exeAuxillaryFile);
                    startInfo.FileName = exeAuxillaryFile;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardInput = true;
                    startInfo.Arguments = commandArgs;

                    DisposeProcess();

                    if (!_eventThreadsStop.WaitOne(0))
                    {
                        lock (_csDSProject)
                        {
                            using (EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, U2CReadyToCloseEventName))
                            {
                                LogManager.Logger.Log("U2CManager starting {0}", startInfo.FileName);

                                // Up to 10 attempts with a 5 seconds timeout each
                                int attemptsCount = 10;
                                Process proc = null;
                                Thread.Sleep(1000);

                                do
                                {
                                    proc = Process.Start(startInfo);

                                    int waitResult = WaitHandle.WaitAny(new WaitHandle[] { _eventThreadsStop, ewh }, 5000);
                                    if (waitResult == 0) // _eventThreadsStop is set
                                    {
                                        try
                                        {
                                            proc.Kill();
                                            proc.Dispose();
                                        }
                                        catch
                                        {
                                        }
                                        return false;
                                    }

                                    if (waitResult != WaitHandle.WaitTimeout) // U2C.exe was started completely. Continue
                                    {
                                        break;
                                    }

                                    // Process doesn't start yet. Restart procedure
                                    LogManager.Logger.Log("U2CManager {0} is not started, try again", startInfo.FileName);

                                    try
                                    {
                                        proc.Kill();
                                        proc.Dispose();
                                    }
                                    catch
                                    {
                                    }
                                }
                                while (--attemptsCount > 0);

                                if (attemptsCount > 0)
                                {
                                    _dsProcess = proc;
                                    _isMainAppRunning = _mainAppHasBeenStartedOnceAtLeast = true;

                                    if (shouldRaiseAppStartedEvent && AppStarted != null)
                                    {
                                        AppStarted(U2CAppStartedEventArgs.GenerateOk(!_isMainAppRunning.Value));
                                    }

                                    LogManager.Logger.Log("U2CManager started {0}, stdin encoding: {1}, stdout encoding: {2}", startInfo.FileName, _dsProcess.StandardInput.Encoding, _dsProcess.StandardOutput.CurrentEncoding);
                                }
                                else
                                {
                                    string errorMessage = "U2CManager not started " + startInfo.FileName;
                                    LogManager.Logger.Log(errorMessage);

                                    if (shouldRaiseAppStartedEvent && AppStarted != null)
                                    {
                                        AppStarted(U2CAppStartedEventArgs.GenerateError(false, errorMessage));
                                    }

                                    return false;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Log("Couldn't run {0}.exe; driveRootPath={1}", U2CManager.U2CMainAppExeName, driveRootPath);
                    Log.Log(ex);

                    return false;
                }
            }
            else
            { // U2C.exe is already started
                if (!_eventThreadsStop.WaitOne(0))
                {
                    lock (_csDSProject)
                    {
                        _isMainAppRunning = true;
                    }
                }

                if (AppStarted != null)
                {
                    AppStarted(U2CAppStartedEventArgs.GenerateOk(!_isMainAppRunning.Value));
                }
            }

            DriveSecurityManager.StdOutputLineRead += DriveSecurityManager_StdOutputLineRead;

            StartIOThreads();

            return true;
        }

        private static void StopIOThreads()
        {
            _eventIOThreadsStop.Set();

            if (null != _dsStdInWriteThread)
            {
                if (!_dsStdInWriteThread.Join(1000))
                {
                    _dsStdInWriteThread.Abort();
                }
                _dsStdInWriteThread = null;
            }

            if (null != _dsStdOutThread)
            {
                if (!_dsStdOutThread.Join(1000))
                {
                    _dsStdOutThread.Abort();
                }
                _dsStdOutThread = null;
            }
        }

        private static void DisposeProcess()
        {
            if (_eventThreadsStop.WaitOne(0))
            {
                if (_dsProcess != null)
                {
                    _dsProcess.Dispose();
                }
                _dsProcess = null;
                _isMainAppRunning = null;

                return;
            }

            // Lock critical section
            lock (_csDSProject)
            {
                try
                {
                    if (_dsProcess != null)
                    {
                        _dsProcess.Dispose();
                    }

                    return;
                }
                finally
                {
                    _dsProcess = null;
                    _isMainAppRunning = null;
                }
            }
        }

        public static void ReleaseProcess()
        {
            try
            {
                _eventThreadsStop.Set();

                DisposeProcess();
                StopIOThreads();

                if (_dsHeartBeatThread != null)
                {
                    if (!_dsHeartBeatThread.Join(1000))
                    {
                        _dsHeartBeatThread.Abort();
                    }
                    _dsHeartBeatThread = null;
                }
            }
            catch (Exception ex)
            {
                Log.Log("U2CManager.ReleaseProcess exception");
                Log.Log(ex);
            }

            _heartBeatAlive = false;
            _driveRootPath = null;
            _u2cCommandArgs = null;
            _mainAppHasBeenStartedOnceAtLeast = false;

            DriveSecurityManager.StdOutputLineRead -= DriveSecurityManager_StdOutputLineRead;
        }

        public static bool WriteStdInLine(string line)
        {
            try
            {
                if (null != _dsProcess && false == _dsProcess.HasExited)
                {
                    _dsProcess.StandardInput.WriteLine(line);

                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        private static void WorkStdOutThread()
        {
            try
            {
                string recivedDataLine = null;
                while (!_eventIOThreadsStop.WaitOne(0) && null != (recivedDataLine = _dsProcess.StandardOutput.ReadLine()))
                {
                    EncryptUSBCommand eomCmd = EncryptUSBCommand.Parse(recivedDataLine);

                    if (!recivedDataLine.Contains("CmdType=HeartBeat"))
                    {
                        var descr = U2CRunAppCommandDescription.TryGetDescriptor(eomCmd);
                        if (descr != null)
                        {
                            _u2cCommandArgs = descr;
                        }
                        else
                        {
                            // Forward all messages obtained from U2C.exe to CryptUSB.exe
                            DriveSecurityManager.EnqueueWriteStdInLine(recivedDataLine);
                        }
                    }

                    // Raise event
                    if (StdOutputLineRead != null)
                    {
                        try
                        {
                            StdOutputLineRead(eomCmd);
                        }
                        catch (ThreadInterruptedException)
                        {
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            LogManager.Logger.Log("U2CManager.WorkPipeOutput trigger StdOutputLineRead event handlers exception for line: {0}", recivedDataLine);
                            LogManager.Logger.Log(ex);
                        }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                LogManager.Logger.Log("U2CManager.WorkStdOutThread exception");
                LogManager.Logger.Log(ex);
            }

        }

        /// <summary>
        /// Stops App.exe and closes all the resources
        /// </summary>
        public static void Release(string driveRootPath)
        {
            Stop(driveRootPath);

            ReleaseProcess();
        }

        /// <summary>
        /// Checks if the launcher or the main application is already running.
        /// </summary>
        /// <param name="driveRootPath">USB root path, e.g. E:\. If given, only process that belongs to this drive will be found and matched.</param>
        /// <param name="isLauncherProcess">TRUE-Launcher, FALSE-MainApp</param>
        /// <returns>null in case of exception. TRUE if running, FALSE otherwise.</returns>
        public static bool? CheckIfRunning(string driveRootPath, bool isLauncherProcess)
        {
            try
            {
                try
                {
                    if (!_eventThreadsStop.WaitOne(0))
                    {
                        lock (_csDSProject)
                        {
                            // Is U2CManager already start the main application? 
                            if (null != _dsProcess && false == _dsProcess.HasExited)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch
                {
                }

                string runningAppFileName = isLauncherProcess ? U2CManager.U2CLauncherAppExeName : U2CManager.U2CProcessName;

                bool? runningApp = AppRunningControl.CheckIfAppRunning(runningAppFileName, mutexWord: null);

                if (!_eventThreadsStop.WaitOne(0))
                {
                    if (runningApp == true)
                    {
                        lock (_csDSProject)
                        {
                            _dsProcess = AppRunningControl.GetRunningAppProcess(runningAppFileName, driveRootPath);
                        }
                    }
                }

                return runningApp;
            }
            catch (Exception ex)
            {
                Log.Log("U2CManager.CheckIfRunning exception");
                Log.Log(ex);

                return null;
            }
        }

        private static void DriveSecurityManager_StdOutputLineRead(string data)
        {
            EnqueueWriteStdInLine(data);
        }
        #endregion
    }

}
