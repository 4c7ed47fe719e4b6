using System;
using System.Globalization;
using System.Threading;

namespace RenleNo.Utils
{
    public class ThreadManager
    {
        private static readonly ThreadManager _instance = new ThreadManager();

        public static ThreadManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Starts a background thread that runs with the given culture and returns it, so the
        /// caller can Join it.
        /// </summary>
        public Thread CreateAndStartThread(Action action, CultureInfo culture)
        {
            var thread = new Thread(() => action())
            {
                IsBackground = true,
                CurrentCulture = culture,
                CurrentUICulture = culture
            };
            thread.Start();
            return thread;
        }
    }
}
