/*
 * Three ILog implementations: one drops every call, one writes to a text file, and one passes each
 * call on to others. Every TextFileLogger overload ends in Log(string). That call opens the file,
 * appends one timestamped line and closes it again, all under a per-instance lock, so no handle
 * stays open between messages and threads in this process write whole lines one at a time.
 * Failures while opening or writing the file are swallowed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace RenleNo.Utils
{
    /// <summary>
    /// Discards every message.
    /// </summary>
    public class NoLoggingLogger : ILog
    {
        public void Log(string message) { }
        public void Log(string format, params object[] args) { }
        public void Log(Color color, string message) { }
        public void Log(Exception ex) { }
    }

    /// <summary>
    /// Appends timestamped lines to a text file; the folder is created with the logger, and the
    /// file stays readable by others while it is written.
    /// </summary>
    public class TextFileLogger : ILog
    {
        private readonly string _path;
        private readonly object _lock = new object();

        public TextFileLogger(string path)
        {
            _path = path;
            // The folder is made only here. Later writes only append, and FileMode.Append creates
            // the file itself when it is missing.
            IOUtils.EnsureDirectoryExists(Path.GetDirectoryName(path));
        }

        public void Log(string message)
        {
            lock (_lock)
            {
                try
                {
                    // FileShare lets other processes read, write or delete the file while it is
                    // open here. The encoding writes no byte-order mark, so a new file begins
                    // directly with text.
                    using (var stream = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                    {
                        writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void Log(string format, params object[] args)
        {
            // With no arguments the format is logged as it is, so a plain message holding braces,
            // such as "{x}", is written unchanged instead of going through string.Format.
            Log(args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        public void Log(Color color, string message)
        {
            Log(message);
        }

        public void Log(Exception ex)
        {
            Log(ex == null ? "(null exception)" : ex.ToString());
        }
    }

    /// <summary>
    /// Forwards every message to each of its loggers.
    /// </summary>
    public class MultiLogger : ILog
    {
        private readonly ILog[] _loggers;

        public MultiLogger(params ILog[] loggers)
        {
            // An explicit null array becomes empty, so every call then does nothing.
            _loggers = loggers ?? new ILog[0];
        }

        public void Log(string message)
        {
            foreach (var logger in _loggers) logger.Log(message);
        }

        public void Log(string format, params object[] args)
        {
            // The format and arguments go on unformatted, so each child formats them by its own
            // rules.
            foreach (var logger in _loggers) logger.Log(format, args);
        }

        public void Log(Color color, string message)
        {
            foreach (var logger in _loggers) logger.Log(color, message);
        }

        public void Log(Exception ex)
        {
            foreach (var logger in _loggers) logger.Log(ex);
        }
    }
}
