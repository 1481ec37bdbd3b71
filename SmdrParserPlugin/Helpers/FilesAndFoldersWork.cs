/*
 * Locates, lists and deletes parser config XML files under a folder taken from the application
 * settings. GetFolderPath resolves that folder. GetConfigPath, GetPath, Remove and the listing
 * methods all build on it, and ChangeFolder rewrites and saves the setting, so later calls resolve
 * against the new folder. Most methods catch every exception and return null or false instead.
 * GetBrowseFolderPath opens a WinForms folder dialog that starts at the current folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows;
using System.IO;
using SmdrParserPlugin.Exceptions;
using System.Xml.Schema;
using System.Reflection;
using System.Xml.Serialization;
using SmdrParserPlugin.Data;

namespace SmdrParserPlugin.Helpers
{
    public class FilesAndFoldersWork
    {
        public static bool Remove(string _fileName)
        {
            // Returns true only when an existing file was deleted; a missing file, a null path or
            // any error gives false.
            string path = GetConfigPath(_fileName);
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Обзор папки для сохранения
        /// </summary>
        /// <returns>Path to a folder</returns>
        public static string GetBrowseFolderPath(string _title="")
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.SelectedPath = GetFolderPath();

                if (!string.IsNullOrEmpty(_title))
                    folderDialog.Description = _title;

                var dlgResult = folderDialog.ShowDialog();
                // Cancel or None gives null; any other result, such as OK, returns the chosen
                // folder.
                if ((dlgResult == System.Windows.Forms.DialogResult.Cancel) || (dlgResult == System.Windows.Forms.DialogResult.None))
                {
                    return null;
                }

                return folderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Путь к файлу-конфигурации
        /// </summary>
        /// <returns>Путь к файлу</returns>
        public static string GetConfigPath(string _selectedParser)
        {
            if (string.IsNullOrEmpty(_selectedParser))
                return null;

            // A name containing :\ is taken as a full drive path and returned unchanged, e.g.
            // D:\cfg\a.xml.
            if (_selectedParser.Contains(@":\"))
                return _selectedParser;
            
            string fileDir = GetFolderPath();
            try
            {
                // A relative name such as a.xml is joined to the folder only when that folder
                // exists; otherwise the result is null.
                if (Directory.Exists(fileDir))
                    return Path.Combine(fileDir, _selectedParser);
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Executable path or ParserConfigsFolder path
        /// </summary>
        /// <returns>executableOrConfigFolder</returns>
        public static string GetFolderPath(string _extPath = null)
        {
            // Whatever is passed in, the folder always comes from the XmlParserConfigsFolder
            // setting.
            _extPath = Properties.Settings.Default.XmlParserConfigsFolder;

            // A setting starting with ".." or "\" is resolved against the assembly's folder. With the
            // assembly in C:\App\bin, "..\Configs" gives C:\App\Configs and "\Configs" gives
            // C:\App\bin\Configs. Other values only have environment variables expanded.
            if (!string.IsNullOrEmpty(_extPath) 
                && (_extPath.StartsWith(@"\") || _extPath.StartsWith("..")))
            {
                return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
                    , _extPath.TrimStart('\\')));
            }
            return Environment.ExpandEnvironmentVariables(_extPath);
        }

        public static string XML_EXT = ".xml";

        public static string GetPath(string _fileName, string _ext)
        {
            // The folder's existence is not checked: ("a", ".xml") gives <folder>\a.xml.
            return Path.Combine(GetFolderPath(), _fileName + _ext);
        }

        public static void ChangeFolder(string _folderName)
        {
            // Saving persists the setting, so later GetFolderPath calls and later runs use the new
            // folder.
            Properties.Settings.Default.XmlParserConfigsFolder = _folderName;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Lists file names relative to the configs folder, so a file in a subfolder keeps its
        /// subfolder and GetConfigPath finds it again. Checks the one equal to _chosenPath,
        /// compared case-sensitively. Returns null on any error.
        /// </summary>
        public static List<SmdrCheckListItem> GetConfigPathes(string _chosenPath)
        {
            try
            {
                List<SmdrCheckListItem> fileNames = new List<SmdrCheckListItem>();

                var configPathes = GetSmdrConfigPathes();
                if (configPathes != null)
                    foreach (var path in configPathes)
                    {
                        string confName = path.Substring(Environment.ExpandEnvironmentVariables(GetFolderPath()).Length).TrimStart('\\', '/').Trim();
                        if (confName.Equals(_chosenPath))
                            fileNames.Add(new SmdrCheckListItem(confName, true));
                        else fileNames.Add(new SmdrCheckListItem(confName, false));
                    }

                return fileNames;
            }
            catch (Exception)
            {
            }
                
            return null;
        }

        internal static List<string> GetSmdrConfigPathes()
        {
            string configsFolder = Environment.ExpandEnvironmentVariables(
                GetFolderPath());

            try
            {
                if (Directory.Exists(configsFolder))
                {
                    // The search covers all subfolders and returns full paths. A missing folder or
                    // an error gives null, which GetConfigPathes turns into an empty list.
                    return Directory.GetFiles(configsFolder, "*.xml", SearchOption.AllDirectories).ToList();
                }
            }
            catch(Exception)
            {
            }

            return null;
        }
    }
}
