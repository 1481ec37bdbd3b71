/*
 * Wraps a log4net logger named at construction and taken from the repository tied to this
 * assembly: Debug, Warning and Error hand the format string and arguments to the logger's
 * formatted methods. ConfigureFromFile loads XML settings into that same repository, so it decides
 * what the logger writes.
 */
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace RALMEFEN.Utils
{
    /// <summary>
    /// ILogTool over a named log4net logger of the default repository.
    /// </summary>
    public class LogTool : ILogTool
    {
        private readonly ILog m_log;

        public LogTool(string _name)
        {
            // Loggers are looked up per assembly repository, so this logger follows whatever
            // configuration ConfigureFromFile loads there.
            m_log = LogManager.GetLogger(typeof(LogTool).Assembly, _name);
        }

        public void Debug(string _format, params object[] _args)
        {
            m_log.DebugFormat(_format, _args);
        }

        public void Warning(string _format, params object[] _args)
        {
            m_log.WarnFormat(_format, _args);
        }

        public void Error(string _format, params object[] _args)
        {
            m_log.ErrorFormat(_format, _args);
        }

        public void ConfigureFromFile(string _path)
        {
            XmlConfigurator.Configure(LogManager.GetRepository(typeof(LogTool).Assembly), new FileInfo(_path));
        }

        /// <summary>
        /// Logs the name, version and location of the program that is running.
        /// </summary>
        public void DumpApplicationInfo()
        {
            // GetEntryAssembly returns null when no managed entry point started the process; the
            // assembly holding this code is reported instead.
            Assembly _assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            AssemblyName _name = _assembly.GetName();
            // Writes at Info level, which ILogTool itself does not expose.
            m_log.InfoFormat("{0} {1}, {2}", _name.Name, _name.Version, _assembly.Location);
        }
    }
}
