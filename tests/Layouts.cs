using System;
using System.IO;
using SmdrCommon.Helpers;
using SmdrParserPlugin.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmdrParserPlugin.Tests
{
    /// <summary>
    /// A layouts folder of its own for each test, set as the plug-in's configs folder the way
    /// the host points it there.
    /// </summary>
    public sealed class Layouts : IDisposable
    {
        public const string STANDARD = "StandardPbx.xml";

        public Layouts()
        {
            Folder = Path.Combine(Path.GetTempPath(), "smdr-layouts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Properties.Settings.Default.XmlParserConfigsFolder = Folder;
        }

        public string Folder { get; private set; }

        /// <summary>
        /// Copies the default layout that ships with the configurator into the folder.
        /// </summary>
        public string AddStandard()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ParserXmlConfigs", STANDARD), Path.Combine(Folder, STANDARD));
            return STANDARD;
        }

        public string Add(string _name, SmdrData _layout)
        {
            Assert.True(XmlProcessor.CreateXml(_layout, Path.Combine(Folder, _name)));
            return _name;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
