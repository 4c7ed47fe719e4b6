using System;
using System.Drawing;

namespace RenleNo.Utils
{
    /// <summary>
    /// Client-side log interface
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Writes simple text message
        /// </summary>
        /// <param name="message">The message to write</param>
        void Log(string message);

        /// <summary>
        /// String-format-arg based message
        /// </summary>
        /// <param name="format">The message to write</param>
        /// <param name="args">Arguments</param>
        void Log(string format, params object[] args);

        /// <summary>
        /// Coloured message
        /// </summary>
        /// <param name="color">The color message</param>
        /// <param name="message">The simple message</param>
        void Log(Color color, string message);

        /// <summary>
        /// Simple exception
        /// </summary>
        /// <param name="ex">The exception logged</param>
        void Log(Exception ex);
    }
}
