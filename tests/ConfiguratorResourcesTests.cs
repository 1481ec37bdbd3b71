using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using SmdrParserPlugin.Helpers;
using Xunit;

namespace SmdrParserPlugin.Tests
{
    /// <summary>
    /// What the configurator's exe must carry: its windows, and the default layouts that its
    /// standalone mode writes out from the project file's list of them and that its analyzer
    /// mode finds in the folder beside its own.
    /// </summary>
    public class ConfiguratorResourcesTests
    {
        /// <summary>
        /// The tests run from tests/bin/&lt;Configuration&gt;/net48; the exe is built beside them.
        /// </summary>
        public static string ConfiguratorExe()
        {
            DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "ParserConfigurator", "bin", output.Parent.Name, output.Name, "ParserConfigurator.exe");
        }

        [Fact]
        public void ExeCarriesTheWindowsAndEachDefaultLayoutItsProjectFileLists()
        {
            string exe = ConfiguratorExe();
            Assembly assembly = Assembly.LoadFrom(exe);
            var resources = new Dictionary<string, byte[]>();
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("ParserConfigurator.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    using (var content = new MemoryStream())
                    {
                        ((Stream)entry.Value).CopyTo(content);
                        resources.Add((string)entry.Key, content.ToArray());
                    }
                }
            }
            Assert.Contains("windows/wndsmdrlist.baml", resources.Keys);
            Assert.Contains("windows/wndsmdrpattern.baml", resources.Keys);

            XDocument project = XDocument.Load(new MemoryStream(resources["smdrparserconfigurator.csproj"]));
            List<string> listed = project.Descendants()
                .Where(x => x.Name.LocalName == "Resource")
                .Select(x => x.FirstAttribute.Value)
                .Where(x => x.Contains("ParserXmlConfigs"))
                .ToList();
            Assert.NotEmpty(listed);
            using (var layouts = new Layouts())
            {
                foreach (string layout in listed)
                {
                    string written = Path.Combine(layouts.Folder, Path.GetFileName(layout.Replace('\\', '/')));
                    File.WriteAllBytes(written, resources[layout.Replace('\\', '/').ToLowerInvariant()]);
                    Assert.True(ParserHelper.GetSmdrObject(written).IsStandart);
                    // The analyzer-mode exe lists the folder its plug-in's default setting names.
                    string copied = Path.Combine(Path.GetDirectoryName(exe), "..", "XmlParserConfigs", Path.GetFileName(written));
                    Assert.Equal(File.ReadAllBytes(written), File.ReadAllBytes(copied));
                }
            }
        }
    }
}
