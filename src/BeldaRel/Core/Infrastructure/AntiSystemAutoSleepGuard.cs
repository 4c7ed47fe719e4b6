/*
 * Keeps Windows from sleeping while a guard is alive: HoldOn creates a guard and puts its
 * ThreadExecutionState into the continuous system-required state. Disposing the guard disposes
 * that wrapper, which restores the earlier state.
 */
using System;

namespace BeldaRel.Core.Infrastructure
{
    public class AntiSystemAutoSleepGuard : IDisposable
    {
        #region Public Static Methods 

        public static AntiSystemAutoSleepGuard HoldOn()
        {
            var guard = new AntiSystemAutoSleepGuard();
            guard.tes.SetSystemRequiredContinuous();
            return guard;
        }

        public void Dispose()
        {
            tes.Dispose();
            GC.SuppressFinalize(this);
        }

        ~AntiSystemAutoSleepGuard()
        {
            Dispose();
        }
        #endregion

        private ThreadExecutionState tes = new ThreadExecutionState();
    }
}
