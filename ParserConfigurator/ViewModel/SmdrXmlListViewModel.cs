/*
 * Backs a window that lists SMDR parser XML configuration files, lets the user pick the active
 * one, and opens pattern windows to create, open, change or delete files. The constructor first
 * decides standalone mode from the entry assembly's resources. In standalone mode it copies the
 * default XML files embedded in the assembly into a folder under ALLUSERSPROFILE and points the
 * plugin setting there. LoadXmlList then rebuilds SmdrList from that folder, parses each file,
 * adds an Asterisk row, sorts the rows and re-marks the checked one. SelectedItem sets the edit,
 * copy and remove flags the view binds to, and CheckedItem is the choice that SetSmdrXml saves to
 * ConfigManager in analyzer mode.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Input;
using System.Resources;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using ParserConfigurator.Commands;
using ParserConfigurator.Helpers;
using ParserConfigurator.Windows;
using SmdrParserPlugin.Helpers;
using SmdrParserPlugin.Data;
using RALMEFEN.Utils;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Resources = ParserConfigurator.Properties.Resources;

namespace ParserConfigurator.ViewModel
{
	public class SmdrXmlListViewModel : BaseNotifier
	{
		private static readonly String ASTERISK = "AsteriskParser.Asterisk12DataParser";
		private static readonly String CUSTOM_XML = "SmdrParserPlugin.SmdrParser";
		/// <summary>
		/// Runs GetConfig during type initialization, so logging is set up before any instance
		/// member can write to Log.
		/// </summary>
		private static readonly ILogTool m_logger = GetConfig();
		/// <summary>
		/// Shared by all instances through StaticFileNames; this class itself only exposes the set.
		/// </summary>
		private static HashSet<String> m_staticFileNames = new HashSet<String>();

		private static ILogTool Log { get { return m_logger; } }

		/// <summary>
		/// Builds the logger in one of two ways and returns RALMEFEN.Utils.Log.Instance either way.
		/// When the config file is absent, it sets up a log4net root appender in code. When the
		/// file is present, it configures from that file and resets the instance under the name
		/// "parserConfigurator".
		/// </summary>
		private static ILogTool GetConfig()
		{
			var configFileName = "ParserConfigurator.exe.config";
			// A relative name, so File.Exists checks the current working directory, not the
			// executable's folder.
			if (!File.Exists(configFileName))
			{
				var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();

				var layout = new PatternLayout();
				layout.ConversionPattern = "%date [%4thread] %-5level - %message%newline%exception";
				layout.ActivateOptions();

				var appender = new RollingFileAppender();
				// Each start truncates the existing log instead of appending to it.
				appender.AppendToFile = false;
				appender.File = Path.Combine(
					Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%"),
					"Application Data/Example Vendor/SmartLogger2/SmdrParserConfigurator/logs/ParserConfigurator.log");
				appender.Layout = layout;
				// With size-based rolling, the file rolls at 2000KB and up to 10 older files are
				// kept.
				appender.MaxSizeRollBackups = 10;
				appender.MaximumFileSize = "2000KB";
				appender.RollingStyle = RollingFileAppender.RollingMode.Size;
				appender.StaticLogFileName = true;
				appender.ImmediateFlush = true;
				appender.ActivateOptions();
				appender.Name = "ParserConfigurator";

				hierarchy.Root.AddAppender(appender);
				hierarchy.Root.Level = log4net.Core.Level.All;
				// Setting Configured marks the repository as set up, so the appender and level
				// added here are used.
				hierarchy.Configured = true;

				// The application-info dump runs only when the instance is the concrete LogTool
				// type.
				var logTool = RALMEFEN.Utils.Log.Instance as LogTool;
				if (logTool != null)
				{
					logTool.DumpApplicationInfo();
				}
			}
			else
			{
				RALMEFEN.Utils.Log.Instance.ConfigureFromFile(configFileName);
				RALMEFEN.Utils.Log.ResetInstance("parserConfigurator");
			}
			return RALMEFEN.Utils.Log.Instance;
		}

		public Boolean IsStandaloneMode { get; set; } // standalone

		/// <summary>
		/// Always the inverse of IsStandaloneMode, so exactly one of the two modes is on.
		/// </summary>
		public Boolean IsSmdrAnalyzerMode { get { return !IsStandaloneMode; } }

		public Boolean IsEdit
		{
			get { return m_isEdit; }
			set
			{
				m_isEdit = value;
				NotifyPropertyChanged("IsEdit");
			}
		}
		public Boolean IsCopy
		{
			get { return m_isCopy; }
			set
			{
				m_isCopy = value;
				NotifyPropertyChanged("IsCopy");
			}
		}
		public Boolean IsRemovable
		{
			get { return m_isRemovable; }
			set
			{
				m_isRemovable = value;
				NotifyPropertyChanged("IsRemovable");
			}
		}
		public Boolean IsSelected
		{
			get { return m_isSelected; }
			set
			{
				m_isSelected = value;
				NotifyPropertyChanged("IsSelected");
			}
		}

		public List<SmdrCheckListItem> SmdrList
		{
			get { return m_smdrList; }
			set
			{
				m_smdrList = value;
				NotifyPropertyChanged("SmdrList");
			}
		}

		public static HashSet<String> StaticFileNames { get { return m_staticFileNames; } }

		/// <summary>
		/// Sets the five flags from the new item. Null gives only IsEdit. The Asterisk file gives
		/// only IsCopy. A standard parser gives IsCopy and IsSelected. A user parser, or one that
		/// fails to load, gives IsEdit, IsRemovable and IsSelected.
		/// </summary>
		public SmdrCheckListItem SelectedItem
		{
			get { return m_selectedItem; }
			set
			{
				m_selectedItem = value;

				if (m_selectedItem == null)
				{
					// The backing fields are written directly, so each change is raised once after
					// the whole state is set.
					m_isEdit = true;
					m_isCopy = m_isRemovable = m_isSelected = false;
				}
				else if (m_selectedItem.FileName == Resources.AsteriskFile)
				{
					m_isCopy = true;
					m_isEdit = m_isRemovable = m_isSelected = false;
				}
				else
				{
					try
					{
						if (m_selectedItem.Data == null)
						{
							// Data is parsed on first selection and cached on the item, so later
							// selections skip the file read.
							m_selectedItem.Data = ParserHelper.GetSmdrObject(FilesAndFoldersWork.GetConfigPath(SelectedItem.FileName));
						}
						if (m_selectedItem.Data.IsStandart)
						{
							m_isCopy = m_isSelected = true;
							m_isEdit = m_isRemovable = false;
						}
						else if (!m_selectedItem.Data.IsStandart)
						{
							m_isEdit = m_isRemovable = m_isSelected = true;
							m_isCopy = false;
						}
					}
					catch (Exception)
					{
						// A file that throws while loading is treated like a user file, so it can
						// still be edited or removed.
						m_isEdit = m_isRemovable = m_isSelected = true;
						m_isCopy = false;
					}
				}

				NotifyPropertyChanged("SelectedItem");
				NotifyPropertyChanged("IsSelected");
				NotifyPropertyChanged("IsEdit");
				NotifyPropertyChanged("IsCopy");
				NotifyPropertyChanged("IsRemovable");
				NotifyPropertyChanged("IsSelected");
				NotifyPropertyChanged("IsNotAsterisk");
			}
		}
		/// <summary>
		/// Matches on AtsName, while SelectedItem matches the Asterisk row by FileName. With no
		/// selection this reports true.
		/// </summary>
		public Boolean IsNotAsterisk
		{
			get
			{
				if (m_selectedItem == null)
				{
					return true;
				}

				return m_selectedItem.AtsName != "Asterisk";
			}
		}

		/// <summary>
		/// Every assignment re-marks all rows, even when the same item is set again.
		/// </summary>
		public SmdrCheckListItem CheckedItem
		{
			get { return m_checkedItem; }
			set
			{
				m_checkedItem = value;
				MarkCheckedItem();
				NotifyPropertyChanged("CheckedItem");
			}
		}

		/// <summary>
		/// The list shows the active file by each row's IsChecked. Rows are matched by file name,
		/// because a reload replaces every item.
		/// </summary>
		private void MarkCheckedItem()
		{
			if (m_smdrList == null)
			{
				return;
			}
			foreach (SmdrCheckListItem item in m_smdrList)
			{
				item.IsChecked = m_checkedItem != null && item.FileName == m_checkedItem.FileName;
			}
		}

		public DialogResult Result
		{
			get { return m_result; }
			set
			{
				m_result = value;
				NotifyPropertyChanged("Result");
			}
		}

		/// <summary>
		/// Reads the entry assembly's ".g.resources" set and finds the embedded project file. From
		/// it, it collects the Resource items whose path contains "ParserXmlConfigs", then copies
		/// the matching resource streams into m_defaultXmlConfigResources. Any exception is logged
		/// as a warning, and the dictionary keeps whatever was added before it.
		/// </summary>
		private void PrepareXmlConfigFileResources()
		{
			const string resourceFolderName = "ParserXmlConfigs";

			try
			{
				Assembly assembly = Assembly.GetEntryAssembly();
				string resourceName = assembly.GetName().Name + ".g.resources";
				Dictionary<string, string> filesToCopy = null;

				using (Stream stream = assembly.GetManifestResourceStream(resourceName))
				using (ResourceReader reader = new ResourceReader(stream))
				{
					string resourceType;
					byte[] resourceData;
					// The project file's key is looked up lower-cased; the other keys in this set
					// are also compared in lower case below.
					reader.GetResourceData("SmdrParserConfigurator.csproj".ToLower(), out resourceType, out resourceData);

					// get desired configuration folder name and as well get file names

					if (resourceData != null)
					{
						using (var resourceDataStream = new MemoryStream(resourceData))
						{
							// The first four bytes of the entry are skipped before the rest is
							// parsed as XML.
							resourceDataStream.Seek(4, SeekOrigin.Begin);
							using (var stringStream = new XmlTextReader(resourceDataStream))
							{
								XDocument projFile = XDocument.Load(stringStream);

								// Maps a lower-case file name to its project spelling. For
								// example, "ParserXmlConfigs\My File.xml" gives the key "my
								// file.xml" with the value "My File.xml".
								filesToCopy = projFile.Descendants()
									.Where(x => x.Name.LocalName.Equals("Resource"))
									.Select(el => el.FirstAttribute.Value)
									.Where(at => at.Contains(resourceFolderName))
									.Select(Path.GetFileName)
									.Distinct()
									.ToDictionary(item => item.ToLowerInvariant(), item => item);
							}
						}
					}

					// extract resource content from resource-stream

					if (filesToCopy != null && filesToCopy.Keys.Count > 0)
					{

						// Resource keys are turned back into plain file names. For example,
						// "parserxmlconfigs/my%20file.xml" becomes "my file.xml", which matches
						// the lower-case keys of filesToCopy.
						var filesToPopulate = reader.Cast<DictionaryEntry>()
							.Where(res => res.Key.ToString().Contains(resourceFolderName.ToLowerInvariant()))
							.ToDictionary(res => Path.GetFileName(res.Key.ToString().Replace("%20", " ")), res => res.Value);

						foreach (var item in filesToPopulate)
						{
							if (filesToCopy.ContainsKey(item.Key))
							{
								// Only entries whose value is an UnmanagedMemoryStream are copied;
								// other entries are skipped.
								var resourceStream = item.Value as UnmanagedMemoryStream;
								if (resourceStream != null)
								{
									using (MemoryStream content = new MemoryStream())
									{
										resourceStream.CopyTo(content);
										// Stored under the project's spelling, which becomes the
										// file name written to disk.
										m_defaultXmlConfigResources.Add(filesToCopy[item.Key], content.ToArray());
									}
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				Log.Warning("PrepareXmlConfigFileResources(): couldn't load default parser xml configuration file resources!");
			}

		}

		private bool m_isEdit = true;
		/// <summary>
		/// Filled by PrepareXmlConfigFileResources and written out by PopulateDefaultFolder; it is
		/// keyed by file name.
		/// </summary>
		private Dictionary<string, byte[]> m_defaultXmlConfigResources = new Dictionary<string, byte[]>();

		/// <summary>
		/// Points the plugin's configs-folder setting at a fixed folder under ALLUSERSPROFILE
		/// before trying any disk work. LoadXmlList therefore reads from that folder even if
		/// creating it or copying into it fails.
		/// </summary>
		private void PopulateDefaultFolder()
		{
			var defaultFolder = Path.Combine(
				Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%"),
				@"Example Vendor\SmartLogger2\SmdrParserConfigurator\XmlParserConfigs");

			SmdrParserPlugin.Properties.Settings.Default.XmlParserConfigsFolder = defaultFolder;

			try
			{
                if (string.IsNullOrWhiteSpace(defaultFolder))
                {
                    Log.Warning("PopulateDefaultFolder(): couldn't find default folder: '{0}'!", defaultFolder);
                    return;
                }

                if (!Directory.Exists(defaultFolder))
                {
                    Directory.CreateDirectory(defaultFolder);
                }

                Log.Debug("PopulateDefaultFolder(): default folder is '{0}'...", defaultFolder);

				foreach (var item in m_defaultXmlConfigResources)
				{
					var tmpPath = Path.Combine(defaultFolder, item.Key);
					// Files that already exist are left alone, so changes the user made to a
					// default file survive a restart.
					if (!File.Exists(tmpPath))
					{
						Log.Debug("PopulateDefaultFolder(): creating '{0}'...", item.Key);
						File.WriteAllBytes(tmpPath, item.Value);
					}
				}
			}
			catch (Exception)
			{
				Log.Warning("PopulateDefaultFolder(): couldn't populate default folder !");
			}
		}

		/// <summary>
		/// The order matters. Resources must be read before PopulateDefaultFolder writes them out,
		/// and the list must be loaded before a selection can be picked from it.
		/// </summary>
		public SmdrXmlListViewModel(wndSmdrList _parentWindow)
		{
			IsStandaloneMode = GetStandaloneMode();
			RALMEFEN.Utils.Log.Instance.Debug("Standalone Mode: {0}", IsStandaloneMode);

			if (IsStandaloneMode)
			{
				PrepareXmlConfigFileResources();
				PopulateDefaultFolder();
			}

			LoadXmlList(false);

			if (IsSmdrAnalyzerMode)
			{
				// In analyzer mode, the saved configuration chooses the row. The Asterisk parser
				// type picks the Asterisk row, an empty file name picks nothing, and otherwise the
				// row is matched by exact file name. A file name that matches no row gives null,
				// which SelectedItem treats as no selection.
				if (ConfigManager.Instance.ConfigParameters.SmdrType == ASTERISK)
				{
					SelectedItem = SmdrList.First(x => x.AtsName == "Asterisk");
					CheckedItem = SelectedItem;
				}
				else if (string.IsNullOrWhiteSpace(ConfigManager.Instance.ConfigParameters.FileName))
				{
					Log.Debug("SmdrXmlListViewModel(): selected xml == null or smdrtype == asterisk");
					SelectedItem = null;
				}
				else
				{
					SelectedItem = SmdrList.Where(x => string.Equals(x.FileName, ConfigManager.Instance.ConfigParameters.FileName)).FirstOrDefault();
					CheckedItem = SelectedItem;
					Log.Debug("SmdrXmlListViewModel(): selected xml  {0}", ConfigManager.Instance.ConfigParameters.FileName);
				}
			}
			else
			{
				// In standalone mode, the first row after sorting by AtsName becomes both selected
				// and checked.
				SelectedItem = SmdrList.FirstOrDefault();
				CheckedItem = SelectedItem;
			}
		}

		/// <summary>
		/// Loads the entry assembly reflection-only and reports standalone when any manifest
		/// resource name starts with "costura.".
		/// </summary>
		private static bool GetStandaloneMode()
		{
			var asm = Assembly.ReflectionOnlyLoadFrom(Assembly.GetEntryAssembly().Location);
			return asm.GetManifestResourceNames().Any(resource => resource.StartsWith("costura."));
		}

		public ICommand CancelCommand
		{
			// Each command is created on first access and then cached.
			get { return m_cancelCommand ?? (m_cancelCommand = new DelegateCommand(Cancel)); }
		}

		public ICommand RemoveCommand
		{
			get { return m_removeXml ?? (m_removeXml = new DelegateCommand(RemoveXml)); }
		}

		public ICommand SetSmdrXmlCommand
		{
			get { return m_setSmdrXml ?? (m_setSmdrXml = new DelegateCommand(SetSmdrXml)); }
		}

		public ICommand ChangeSmdrXmlCommand
		{
			get { return m_changeSmdrXml ?? (m_changeSmdrXml = new DelegateCommand(ChangeSmdrXml)); }
		}

		public ICommand CreateSmdrXmlCommand
		{
			get { return m_createSmdrXml ?? (m_createSmdrXml = new DelegateCommand(CreateSmdrXml)); }
		}

		public ICommand OpenSmdrXmlCommand
		{
			get { return m_openSmdrXml ?? (m_openSmdrXml = new DelegateCommand(OpenSmdrXml)); }
		}

		#region CommandsHandler

		/// <summary>
		/// Parses a file the user picks and gives it an ID taken from the file name without its
		/// extension, plus the full path as ExternalFileName. Any parse exception is swallowed and
		/// shows the format error box. After a confirmed pattern dialog, the list reloads and the
		/// first row is selected and checked.
		/// </summary>
		private void OpenSmdrXml()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog
											{
												CheckFileExists = true,
												Multiselect = false,
												CheckPathExists = true,
												Title = Resources.Load + " " + Resources.ConfigurationFile,
												Filter = "SMDR " + Resources.ConfigurationFile + "|*.xml"
											};

			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				Log.Debug("Loading file: '{0}'", openFileDialog.FileName);
				SmdrData newSmdrData = null;

				try
				{
					newSmdrData = ParserHelper.GetSmdrObject(openFileDialog.FileName);
					newSmdrData.ID = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
					newSmdrData.ExternalFileName = openFileDialog.FileName;
				}
				catch
				{
				}

				if (newSmdrData == null)
				{
					MessageBox.Show(Resources.FormatError, Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				// The pattern window gets a copy of the list without the Asterisk entry, so
				// SmdrList keeps it whatever the dialog's result.
				var patternWindow = new WndSmdrPattern(SmdrList.Where(s => s.FileName != Resources.AsteriskFile).ToList(), newSmdrData, false, IsStandaloneMode);
				var result = patternWindow.ShowDialog();

				// ShowDialog returns a nullable bool; only an explicit true counts as success.
				if (result != null && (bool)result)
				{
					Log.Debug("OpenSmdrXml(): SmdrXml successfully created.");
					LoadXmlList(true);
					// This replaces any selection that LoadXmlList made for a newly found file.
					SelectedItem = SmdrList.FirstOrDefault();
					CheckedItem = SelectedItem;
					ScrollInSelected();
				}
			}
		}

		/// <summary>
		/// Opens the pattern window with no data to start a new file. After a confirmed dialog,
		/// LoadXmlList may already have selected the new file; if nothing is selected, the first
		/// row is used instead. The checked mark then follows the selection.
		/// </summary>
		private void CreateSmdrXml()
		{
			// a copy of the list without the Asterisk item
			var patternWindow = new WndSmdrPattern(SmdrList.Where(s => s.FileName != Resources.AsteriskFile).ToList(), null, true, IsStandaloneMode);
			var result = patternWindow.ShowDialog();
			if (result != null && (bool)result)
			{
				Log.Debug("CreateSmdrXml(): SmdrXml successfully created.");
				LoadXmlList(true);

				if (m_selectedItem == null)
				{
					SelectedItem = SmdrList.FirstOrDefault();
					CheckedItem = SelectedItem;
				}
				else
				{
					CheckedItem = m_selectedItem;
				}

				ScrollInSelected();
			}
		}

		/// <summary>
		/// Remembers the selected AtsName in m_itemToSelect before the dialog, because the reload
		/// replaces every item. The dialog's DeleteXml event can overwrite that name through the
		/// two-argument RemoveXml.
		/// </summary>
		public void ChangeSmdrXml()
		{
			if (SelectedItem == null || SelectedItem.AtsName == "Asterisk")
			{
				// nothing to change without a selection; cannot change asterisk regular expressions
				return;
			}

			m_itemToSelect = SelectedItem.AtsName;
			var newSmdrData = ParserHelper.GetSmdrObject(FilesAndFoldersWork.GetConfigPath(SelectedItem.FileName));
			if (newSmdrData != null)
			{
				// Drops the ".xml" suffix, for example "Foo.xml" becomes "Foo".
				newSmdrData.ID = SelectedItem.FileName.Substring(0, SelectedItem.FileName.Length - FilesAndFoldersWork.XML_EXT.Length);
			}

			if (newSmdrData == null)
			{
				// if null - first item in the xml file does not contains a valid smdr description.
				newSmdrData = new SmdrData(SelectedItem.FileName.Replace(FilesAndFoldersWork.XML_EXT, ""));
			}

			var patternWindow = new WndSmdrPattern(SmdrList.Where(s => s.FileName != Resources.AsteriskFile).ToList(), newSmdrData, true, IsStandaloneMode);
			patternWindow.DeleteXml += RemoveXml;
			var result = patternWindow.ShowDialog();
			if (result != null && (bool)result)
			{
				Log.Debug("ChangeSmdrXml(): SmdrXml {0} successfully changed.", SelectedItem.FileName);
				LoadXmlList(true);

				// The selection is found again by name unless the reload selected a new file.
				if (m_selectedItem == null || !SmdrList.Contains(m_selectedItem))
				{
					SelectedItem = SmdrList.First(i => i.AtsName == m_itemToSelect);
				}
				CheckedItem = m_selectedItem;
				ScrollInSelected();
			}
		}

		/// <summary>
		/// In analyzer mode, saves the checked row to ConfigManager and closes with OK. If anything
		/// throws, including a null CheckedItem, the error is logged and the window stays open. In
		/// standalone mode it only closes with OK and saves nothing.
		/// </summary>
		private void SetSmdrXml()
		{
			if (IsSmdrAnalyzerMode)
			{
				try
				{
					if (CheckedItem.AtsName == "Asterisk")
					{
						// The Asterisk parser needs no XML file, so the stored file name is
						// cleared.
						ConfigManager.Instance.ConfigParameters.FileName = string.Empty;
						ConfigManager.Instance.ConfigParameters.SmdrType = ASTERISK;
					}
					else
					{
						ConfigManager.Instance.ConfigParameters.FileName = CheckedItem.FileName;
						ConfigManager.Instance.ConfigParameters.SmdrType = CUSTOM_XML;
					}

					Log.Debug("SetSmdrXml(): selected = {0}, smdrselectdparser = {1}", ConfigManager.Instance.ConfigParameters.SmdrType, ConfigManager.Instance.ConfigParameters.FileName);
					ConfigManager.Instance.SaveParameters();
					Result = DialogResult.OK;
					OnRequestClose();
				}
				catch (Exception e)
				{
					Log.Error("SetSmdrXml(): {0}", e);
				}
			}
			else
			{
				Log.Debug("SetSmdrXml(): exit");
				Result = DialogResult.OK;
				OnRequestClose();
			}
		}

		/// <summary>
		/// If the user confirms ExitNoSave, it saves the parameters and closes. Otherwise it calls
		/// SaveParametersAndRestart.
		/// </summary>
		private void Cancel()
		{
			if (Msg.Ask(Resources.ExitNoSave, ""))
			{
				ConfigManager.Instance.SaveParameters();
				OnRequestClose();
			}
			else
			{
				Log.Debug("StartConfigurator(): Start configurator canceled.");
				ConfigManager.Instance.SaveParametersAndRestart();
			}
		}

		/// <summary>
		/// Stores the launch result in m_isSuccess. On failure it asks the user and calls itself
		/// again, retrying as long as the user agrees.
		/// </summary>
		private void StartConfigurator()
		{
			m_isSuccess = ExeProcessor.StartConfigurator();

			if (m_isSuccess)
			{
				Log.Debug("StartConfigurator(): Configurator started.");
			}
			else
			{
				if (Msg.Ask(Resources.ConfiguratorError, ""))
				{
					StartConfigurator();
				}
				else
				{
					Log.Debug("StartConfigurator(): Start configurator canceled.");
				}
			}
		}

		/// <summary>
		/// After the user confirms, it picks the neighbouring row before deleting: the next row, or
		/// the previous one when the last row is selected. For example, in [A, B, C], deleting C
		/// picks B and deleting A picks B. The list reloads and reselects that neighbour by AtsName
		/// only if the file was actually removed.
		/// </summary>
		private void RemoveXml()
		{
			if (Msg.Ask(Resources.XmlDelete + " " + SelectedItem.AtsName + "?", ""))
			{
				SmdrCheckListItem _nextSelectedItem = new SmdrCheckListItem();

				if (SmdrList.Last() == SelectedItem)
				{
					_nextSelectedItem = SmdrList[SmdrList.Count - 2];
				}
				else
				{
					_nextSelectedItem = SmdrList[SmdrList.IndexOf(SelectedItem) + 1];
				}

				// When the deleted file was the active one, the active choice moves to the
				// neighbour. Matched by file name, as a reload replaces every item.
				if (m_checkedItem != null && m_selectedItem.FileName == m_checkedItem.FileName)
				{
					CheckedItem = _nextSelectedItem;
				}

				if (FilesAndFoldersWork.Remove(SelectedItem.FileName))
				{
					LoadXmlList(false);
					SelectedItem = SmdrList.First(i => i.AtsName == _nextSelectedItem.AtsName);
				}
			}
		}

		/// <summary>
		/// Handles the pattern window's DeleteXml event. It deletes the file, records the name to
		/// select after the dialog's reload, and re-marks the checked row to match the current
		/// selection.
		/// </summary>
		private void RemoveXml(string _removeFile, string _selected)
		{
			FilesAndFoldersWork.Remove(_removeFile);
			m_itemToSelect = _selected;
			CheckedItem = m_selectedItem;
		}

		#endregion

		/// <summary>
		/// Result of the most recent StartConfigurator attempt.
		/// </summary>
		private Boolean m_isSuccess = true;

		#region List work

		/// <summary>
		/// The steps must run in this order. FindNewFile swaps in a fresh folder listing and
		/// compares it with the old one. FillData parses each file, and AddAsterisk adds its row
		/// and sorts into a new list. Only then are the checked marks applied. On any exception,
		/// the error is logged and the list is left empty.
		/// </summary>
		public void LoadXmlList(bool _newFileExist)
		{
			try
			{
				var newFile = FindNewFile();
				FillData();
				AddAsterisk();
				MarkCheckedItem();

				// An empty string means nothing new was found, which is always the case on the
				// first load.
				if (newFile != "")
				{
					SelectedItem = SmdrList.Where(i => i.FileName == newFile).FirstOrDefault();
				}

				Log.Debug("LoadXmlList(): xmls successfully loaded.");
			}
			catch (Exception e)
			{
				Log.Error("LoadXmlList(): {0}", e);
				SmdrList = new List<SmdrCheckListItem>();
			}
		}

		/// <summary>
		/// Every non-Asterisk row is parsed again, replacing any Data cached by SelectedItem.
		/// </summary>
		private void FillData()
		{
			foreach (var smdrItem in SmdrList)
			{
				if (smdrItem.FileName != Resources.AsteriskFile)
				{
					smdrItem.Data = ParserHelper.GetSmdrObject(FilesAndFoldersWork.GetConfigPath(smdrItem.FileName));
				}
			}
		}

		/// <summary>
		/// The Asterisk row has placeholder data marked as standard. Sorting by AtsName places it
		/// among the files, and assigning through SmdrList raises a change notification.
		/// </summary>
		private void AddAsterisk()
		{
			SmdrCheckListItem _asterisk = new SmdrCheckListItem(Resources.AsteriskFile, true);

			// Аdding asterisk containts of xml list
			_asterisk.Data = new SmdrData();
			_asterisk.Data.IsStandart = true;

			SmdrList.Add(_asterisk);
			SmdrList = SmdrList.OrderBy(i => i.AtsName).ToList();
		}

		/// <summary>
		/// Always replaces SmdrList with the folder listing. It returns the first new file name
		/// that was not in the previous list. For example, a previous list of [a.xml, b.xml,
		/// Asterisk] and a new listing of [a.xml, b.xml, c.xml] give "c.xml". A null or empty
		/// previous list gives "".
		/// </summary>
		private string FindNewFile()
		{
			if (SmdrList == null || SmdrList.Count == 0)
			{
				SmdrList = FilesAndFoldersWork.GetConfigPathes(SmdrParserPlugin.Properties.Settings.Default.XmlParserConfigsFolder);
				return "";
			}

			var previousList = SmdrList;
			SmdrList = FilesAndFoldersWork.GetConfigPathes(SmdrParserPlugin.Properties.Settings.Default.XmlParserConfigsFolder);

			foreach (var newItem in SmdrList)
			{
				var found = false;
				foreach (var prevItem in previousList)
				{
					if (newItem.FileName == prevItem.FileName)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					return newItem.FileName;
				}
			}
			return "";
		}

		#endregion

		#region Get ParserData

		/// <summary>
		/// Raised after a reload driven by a pattern dialog, so the view can bring the selected row
		/// into view.
		/// </summary>
		public event Action ScrollInSelected;

		#region Fields

		private SmdrCheckListItem m_selectedItem;
		private SmdrCheckListItem m_checkedItem;

		private Boolean m_isCopy;
		private Boolean m_isRemovable;
		private Boolean m_isSelected;
		/// <summary>
		/// An AtsName carried across a reload; it is set by ChangeSmdrXml or by the DeleteXml
		/// handler.
		/// </summary>
		private String m_itemToSelect;

		private DelegateCommand m_changeSmdrXml;
		private DelegateCommand m_setSmdrXml;
		private DelegateCommand m_createSmdrXml;
		private DelegateCommand m_removeXml;
		private DelegateCommand m_cancelCommand;
		private DelegateCommand m_openSmdrXml;

		private DialogResult m_result;
		private List<SmdrCheckListItem> m_smdrList;

		#endregion

		#endregion
	}
}
