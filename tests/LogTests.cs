using System;
using System.IO;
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
        public void ConfiguredFromFileLoggerWritesFormattedMessages()
        {
            string folder = Path.Combine(Path.GetTempPath(), "smdr-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string logFile = Path.Combine(folder, "configurator.log");
            string configFile = Path.Combine(folder, "ParserConfigurator.exe.config");
            File.WriteAllText(configFile,
                "<configuration><log4net><appender name=\"file\" type=\"log4net.Appender.FileAppender\">" +
                "<file value=\"" + logFile + "\" /><layout type=\"log4net.Layout.PatternLayout\">" +
                "<conversionPattern value=\"%-5level %logger %message%newline\" /></layout></appender>" +
                "<root><level value=\"ALL\" /><appender-ref ref=\"file\" /></root></log4net></configuration>");
            try
            {
                Log.Instance.ConfigureFromFile(configFile);
                Log.ResetInstance("parserConfigurator");

                Log.Instance.Debug("selected xml {0}", "StandardPbx.xml");
                Log.Instance.Warning("couldn't populate default folder !");
                Log.Instance.Error("SetSmdrXml(): {0}", new InvalidOperationException("denied"));
                log4net.LogManager.ShutdownRepository(typeof(Log).Assembly);

                string[] lines = File.ReadAllLines(logFile);
                Assert.Equal("DEBUG parserConfigurator selected xml StandardPbx.xml", lines[0]);
                Assert.Equal("WARN  parserConfigurator couldn't populate default folder !", lines[1]);
                Assert.Equal("ERROR parserConfigurator SetSmdrXml(): System.InvalidOperationException: denied", lines[2]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
