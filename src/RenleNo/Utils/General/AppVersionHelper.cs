using System;

namespace RenleNo.Utils.General
{
    public static class AppVersionHelper
    {
        /// <summary>
        /// This program's assembly version.
        /// </summary>
        public static Version Version
        {
            get { return typeof(AppVersionHelper).Assembly.GetName().Version; }
        }
    }
}
