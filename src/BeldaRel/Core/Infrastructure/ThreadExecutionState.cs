/*
 * Wraps the Win32 SetThreadExecutionState call. SetSystemRequiredContinuous asks Windows to keep
 * the system awake until the state is changed again, and stores the value the call returns, which
 * is the state in force before it. Dispose, or the finalizer if Dispose is never called, passes
 * that stored state back to the same function to undo the change.
 */
using System;
using System.Runtime.InteropServices;

namespace BeldaRel.Core.Infrastructure
{
    public class ThreadExecutionState : IDisposable
    {

        public const UInt32 ES_CONTINUOUS = 0x80000000;
        public const UInt32 ES_SYSTEM_REQUIRED = 0x00000001;


        [DllImport("kernel32.dll")]
        public static extern UInt32 SetThreadExecutionState(UInt32 esFlags);

        UInt32 fPreviousExecutionState;

        public bool SetSystemRequiredContinuous() 
        {
            fPreviousExecutionState = SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
            // A return of zero means the call failed. The field then stays zero, so Dispose skips
            // the restore.
            if (fPreviousExecutionState == 0)
            {
                Console.WriteLine("SetThreadExecutionState failed. Do something here...");
                return false;
            }
            return true;
        }

        protected void Dispose(bool disposing) 
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
            
            // Restore previous execution state.
            if (fPreviousExecutionState != 0)
            {
                SetThreadExecutionState(fPreviousExecutionState);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~ThreadExecutionState()
        {
            Dispose(false);
        }

    }
}
