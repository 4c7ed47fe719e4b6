/*
 * One shared instance starts, at most once, a background STA thread. That thread creates the USB
 * device manager, logs its add and remove events, and runs a message loop until the loop ends or
 * an exception stops it. Callers can only start the listener; they get no events or results back.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using RenleNo.Utils;
using RenleNo.Utils.Logging;

namespace CryptUSB.Distribution
{
    /// <summary>
    /// Listens for USB drives arriving and leaving, on a thread of its own that pumps the
    /// notification window's messages.
    /// </summary>
    public class USBListenerManager
    {
        private static readonly USBListenerManager _default = new USBListenerManager();
        private readonly object _lock = new object();
        private Thread _listenerThread;

        public static USBListenerManager Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Starts listening once; later calls do nothing. Returns at once.
        /// </summary>
        public void StartUSBListener()
        {
            // The lock makes the null check and the thread creation one step, so two concurrent
            // callers cannot start two listeners.
            lock (_lock)
            {
                if (_listenerThread != null)
                {
                    return;
                }
                // As a background thread, the listener does not keep the process alive once the
                // foreground threads end.
                _listenerThread = new Thread(Listen) { IsBackground = true, Name = "USBListenerManager" };
                // This is set before Start, since the apartment cannot be changed once the thread
                // runs; a window message loop needs STA.
                _listenerThread.SetApartmentState(ApartmentState.STA);
                _listenerThread.Start();
            }
        }

        private static void Listen()
        {
            ILog log = LogManager.Logger;
            try
            {
                using (var usbManager = new BeldaRel.Removable.WinUSBManager(log))
                {
                    usbManager.DeviceAdded += (s, e) => log.Log("USBListenerManager: USB device added");
                    usbManager.DeviceRemoving += (s, e) => log.Log("USBListenerManager: USB device removing");
                    usbManager.DeviceRemoved += (s, e) => log.Log("USBListenerManager: USB device removed");
                    log.Log("USBListenerManager: listening for USB devices");
                    // Runs a message loop with no form on this thread, so the manager's window
                    // receives device messages. It returns only when the loop is ended, and then
                    // the manager is disposed.
                    Application.Run();
                }
            }
            catch (Exception ex)
            {
                // An exception ends the listener for good. _listenerThread stays set, so later
                // StartUSBListener calls will not start another.
                log.Log("USBListenerManager: listener stopped");
                log.Log(ex);
            }
        }
    }
}
