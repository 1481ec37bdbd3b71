namespace RALMEFEN.Utils
{
    /// <summary>
    /// The program's shared logger.
    /// </summary>
    public static class Log
    {
        private const string DEFAULT_NAME = "RALMEFEN";

        private static ILogTool m_instance = new LogTool(DEFAULT_NAME);

        public static ILogTool Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Replaces the shared logger by one with the given name.
        /// </summary>
        public static void ResetInstance(string _name)
        {
            m_instance = new LogTool(_name);
        }
    }
}
