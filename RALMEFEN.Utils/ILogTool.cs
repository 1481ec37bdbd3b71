namespace RALMEFEN.Utils
{
    /// <summary>
    /// A logger: each message is a format string and its arguments.
    /// </summary>
    public interface ILogTool
    {
        void Debug(string _format, params object[] _args);

        void Warning(string _format, params object[] _args);

        void Error(string _format, params object[] _args);

        /// <summary>
        /// Reads the logging configuration (appenders, levels) from an XML file.
        /// </summary>
        void ConfigureFromFile(string _path);
    }
}
