/*
 * Runs delegates synchronously on the UI thread through a shared SynchronizationContext.
 * UISyncContext must be set before any call.
 */
using System;
using System.Threading;

namespace BeldaRel.Core.UI
{
    public class UISync
    {
        public static SynchronizationContext UISyncContext { get; set; }

        public static void Do(Action action)
        {
            UISyncContext.Send(o =>
            {
                action();
            }, null);
        }

        public static T Do<T>(Func<T> action)
        {
            T ret = default(T);
            // Send blocks until the delegate finishes, so ret holds its result when returned.
            UISyncContext.Send(o => { ret = action(); }, null);
            return ret;
        }
    }
}
