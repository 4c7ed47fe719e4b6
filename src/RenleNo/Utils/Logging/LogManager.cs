namespace RenleNo.Utils.Logging
{
    /// <summary>
    /// The process-wide log. It discards everything until the program sets a logger.
    /// </summary>
    public static class LogManager
    {
        private static ILog _logger = new NoLoggingLogger();

        public static ILog Logger
        {
            get { return _logger; }
            set { _logger = value ?? new NoLoggingLogger(); }
        }
    }
}
