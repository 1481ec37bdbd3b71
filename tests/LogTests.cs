/*
 * Checks that the shared logger, configured from the configurator's built config file, writes
 * debug, warning and error lines to a single log file. ALLUSERSPROFILE is pointed at a fresh
 * temporary folder so that the log path from the config expands under it; the old value is
 * restored and the folder deleted afterwards. The repository is shut down before the file is read,
 * so every line has been flushed.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Appender;
using RALMEFEN.Utils;
using Xunit;

namespace SmdrParserPlugin.Tests
{
    /// <summary>
    /// The shared logger as the configurator sets it up from its config file.
    /// </summary>
    public class LogTests
    {
        [Fact]
        public void BuiltConfigFileLogsEveryLevelToTheConfiguratorLog()
        {
            // A GUID in the name keeps parallel or repeated runs from sharing a folder.
            string folder = Path.Combine(Path.GetTempPath(), "smdr-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string allUsersProfile = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            // Set before the logger is configured, because the expected log path is built from
            // this variable.
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", folder);
            try
            {
                Log.Instance.ConfigureFromFile(ConfiguratorResourcesTests.ConfiguratorExe() + ".config");
                Log.ResetInstance("parserConfigurator");

                Log.Instance.Debug("selected xml {0}", "StandardPbx.xml");
                Log.Instance.Warning("couldn't populate default folder !");
                Log.Instance.Error("SetSmdrXml(): {0}", new InvalidOperationException("denied"));
                // Single throws unless exactly one file appender is configured.
                string logFile = log4net.LogManager.GetRepository(typeof(Log).Assembly).GetAppenders().OfType<FileAppender>().Single().File;
                // Shutting down flushes and closes the appenders, so the file is complete and no
                // longer held open.
                log4net.LogManager.ShutdownRepository(typeof(Log).Assembly);

                // The file that the configurator's code writes when it finds no config file.
                Assert.Equal(Path.GetFullPath(Path.Combine(folder, "Application Data/Example Vendor/SmartLogger2/SmdrParserConfigurator/logs/ParserConfigurator.log")), logFile);
                string[] lines = File.ReadAllLines(logFile);
                // The level is padded to five characters ("WARN " below), and the message
                // arguments are already formatted in.
                Assert.EndsWith(" DEBUG - selected xml StandardPbx.xml", lines[0]);
                Assert.EndsWith(" WARN  - couldn't populate default folder !", lines[1]);
                // The exception was never thrown, so its text is just type and message with no
                // stack trace, and the line ends there.
                Assert.EndsWith(" ERROR - SetSmdrXml(): System.InvalidOperationException: denied", lines[2]);
            }
            finally
            {
                // Runs even when an assertion fails, so the environment of later tests is
                // unchanged.
                Environment.SetEnvironmentVariable("ALLUSERSPROFILE", allUsersProfile);
                Directory.Delete(folder, true);
            }
        }
    }
}
