/*
 * Backs the window that creates or edits one SmdrData layout: its field rows grouped by call type,
 * a fixed-position or delimited parser type, a test package that is parsed as the user edits, and
 * saving to XML. A constructor supplies Smdr and the list of existing entries, then InitActions
 * converts every item to the current parser type and builds DisplayFields, the flat list the grid
 * shows. Setters and commands change Smdr.FieldsArr and rebuild DisplayFields through
 * UpdateDisplayFields. That rebuild recreates the Direction rows of non-Common groups from each
 * group's CondValue, and these rows are stripped again before a save. Every save runs the filename
 * check, then CheckConflict, then the stripping, then text-box validation and
 * XmlProcessor.CreateXml, and a successful write asks the window to close. The view must attach
 * handlers to SaveFilenameCheck, GetSortProperty, GetSortDirection, DeleteXml and
 * DataGridScrollSelected before it uses the matching features.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using ParserConfigurator.Commands;
using ParserConfigurator.Helpers;
using ParserConfigurator.Properties;
using SmdrCommon;
using SmdrCommon.Helpers;
using SmdrParserPlugin;
using SmdrParserPlugin.Data;
using SmdrParserPlugin.Helpers;
using Resources = ParserConfigurator.Properties.Resources;
using System.Windows.Controls;

namespace ParserConfigurator.ViewModel
{
    using RALMEFEN.Utils;
    using log4net;
    /// <summary>
    /// Setters report changes through the inherited NotifyPropertyChanged by property name. When a
    /// setter changes a value that another property reads, it also raises that property's name, as
    /// SelectedVar does for IsDeletable and EditSmdr does for IsRecoverable.
    /// </summary>
    public class SmdrPatternViewModel:BaseNotifier
    {
        // ReSharper disable once NotNullMemberIsNotInitialized
        #region ILogTool Log

        private static readonly ILogTool m_logger = RALMEFEN.Utils.Log.Instance;
        private static ILogTool Log
        {
            get { return m_logger; }
        }
        #endregion
        /// <summary>
        /// Base ID for a new layout. GetCurrentOrder adds a [n] suffix when this name is already
        /// taken, giving an ID such as "New[1]".
        /// </summary>
        private const string DEFAULT_NAME = "New";
        private bool m_isEditMode;
        private bool m_newFieldMode;
        private bool m_lengthEnabled;
        private bool m_multiplierEnabled;
        private bool m_isNeedCallType;
        private bool m_isEditing;
        private bool m_isSelected;
        private bool m_isNeedToSave;
        /// <summary>
        /// Current delimiter for delimited layouts. InitActions reloads it from the first Common
        /// item. AddVar, AddDirCondValue and a switch to Delimited apply it to items they create or
        /// convert.
        /// </summary>
        private string m_separator = ",";
        private string m_folder = FilesAndFoldersWork.GetFolderPath();
        private bool m_isNotCollection = true;
        private bool m_isNotDirection = true;

        private SmdrData m_smdr;
        /// <summary>
        /// False only when the new-layout constructor built this instance. It is stored and exposed
        /// through IsNotNew.
        /// </summary>
        private bool m_isNotNew = true;
        /// <summary>
        /// True when the layout lives in the default config folder. False sends saves to
        /// Smdr.ExternalFileName, skips the name-conflict check in CheckConflict and forces edit
        /// mode.
        /// </summary>
        private bool m_isDefaultFolderItem = true;

        private SmdrData m_smdrCopy;
        private Window m_wndSmdrPattern;
        private BaseItem m_changedVar;
        private BaseItem m_selectedVar;
        private BaseItem m_highlightedItem;

        private BaseItem m_initialSelectedVar;
        private List<FieldsTypeEnum> m_callTypes;
        private List<VarNameEnum> m_namesChoice;
        private List<SmdrCheckListItem> m_smdrCheckList;
        private List<BaseItem> m_selectedVars;
        /// <summary>
        /// Next free [n] suffix, written by GetCurrentOrder. A value of 0 means the bare name is
        /// free.
        /// </summary>
        private int m_order;
        private SmdrCheckListItem m_editSmdr;
        private BaseItem m_newVar;
        private bool m_sendMail;
        private bool m_isStandaloneMode;


        /// <summary>
        /// Starts a new layout. The list must be assigned before GetCurrentOrder, because that
        /// method scans the list for taken names. Example: if the list holds "New" and "New[2]",
        /// Order is 3 and the ID is "New[3]". Edit mode stays off, so SaveAndSend routes through
        /// Create.
        /// </summary>
        public SmdrPatternViewModel(List<SmdrCheckListItem> _smdrList, Window _wndSmdrPattern, bool isStandaloneMode = false)
        {
            SmdrCheckList = _smdrList;
            m_isNotNew = false;
            GetCurrentOrder(DEFAULT_NAME);

            Smdr = Order == 0 ? new SmdrData(DEFAULT_NAME) : new SmdrData(DEFAULT_NAME + "[" + Order + "]");
            m_wndSmdrPattern = _wndSmdrPattern;
            m_isStandaloneMode = isStandaloneMode;
            InitActions();
        }

        /// <summary>
        /// Opens an existing layout. EditSmdr is looked up by the ID as loaded, before any rename,
        /// so it points at the entry being edited, or is null if none matches. A standard layout is
        /// renamed to a free ordered name and loses its standard flag, so a save writes a new file.
        /// Any other layout opens in edit mode, and so does every layout outside the default
        /// folder.
        /// </summary>
        public SmdrPatternViewModel(List<SmdrCheckListItem> _smdrList, SmdrData _smdrData, Window _wndSmdrPattern, bool isDefaultFolderItem = true, bool isStandaloneMode = false)
        {
            Smdr = _smdrData;
            SmdrCheckList = _smdrList;
            EditSmdr = SmdrCheckList.Where(s => s.AtsName == Smdr.ID).FirstOrDefault();
            if (Smdr.IsStandart)
            {
                NameHandlerInChangeAction();
                Smdr.IsStandart = false;
            }
            else
            {
                m_isEditMode = true;
            }
            m_isDefaultFolderItem = isDefaultFolderItem;
            if(!m_isDefaultFolderItem)
            {
                m_isEditMode = true;
            }
            m_isStandaloneMode = isStandaloneMode;
            m_wndSmdrPattern = _wndSmdrPattern;
            InitActions();
        }
        #region Get, Set

        public string TestPackageXaml
        {
            get { return Smdr.TestPackageXaml; }
            // Raises Smdr rather than this property's name, so every binding that reads through
            // Smdr refreshes.
            set { Smdr.TestPackageXaml = value; NotifyPropertyChanged("Smdr"); }
        }

        public bool IsExternalFolderItem
        {
            get { return !m_isDefaultFolderItem; }
        }

        /// <summary>
        /// SmdrRecovery reloads the layout named by EditSmdr, so it needs one.
        /// </summary>
        public bool IsRecoverable
        {
            get { return EditSmdr != null; }
        }

        public bool IsStandaloneMode
        {
            get { return m_isStandaloneMode; }
        }

        public BaseItem HighLightedItem
        {
            get { return m_highlightedItem; }
            set { m_highlightedItem = value; }
        }

        public bool SendMail
        {
            get { return m_sendMail; }
        }

        public bool IsNotNew
        {
            get { return m_isNotNew; }
            set { m_isNotNew = value; }
        }

        public SmdrData SmdrCopy
        {
            get { return m_smdrCopy; }
            set { m_smdrCopy = value; }
        }

        public BaseItem SelectedVar
        {
            get { return m_selectedVar; }
            // IsSelected follows whether a row is chosen. IsDeletable is raised again because it
            // reads both SelectedVar and IsSelected.
            set
            {
                m_selectedVar = value;
                if (m_selectedVar == null)
                {
                    IsSelected = false;
                }
                else
                {
                    IsSelected = true;
                }
                NotifyPropertyChanged("SelectedVar");
                NotifyPropertyChanged("IsDeletable");
            }
        }

        /// <summary>
        /// Direction rows cannot be deleted.
        /// </summary>
        public bool IsDeletable
        {
            get
            {
                if (IsSelected)
                {
                    if (SelectedVar.EnumName != VarNameEnum.Direction)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }
        public List<BaseItem> SelectedVars
        {
            get
            {
                return m_selectedVars;
            }
            set
            {
                m_selectedVars = value;
                NotifyPropertyChanged("SelectedVars");
            }
        }

        public bool ParserTypeIsFixed
        {
            get
            {
                if (Smdr.ParseType == ParserTypeEnum.FixedPosition)
                {
                    return true;
                }
                return false;
            }

            // Goes through ParserType so the items are converted. It then reapplies the grid's
            // current sort to the resulting row objects and parses the test package again with the
            // new layout.
            set
            {
                if (value && ParserType != ParserTypeEnum.FixedPosition)
                {
                    ParserType = ParserTypeEnum.FixedPosition;
                }
                else if (!value && ParserType != ParserTypeEnum.Delimited)
                {
                    ParserType = ParserTypeEnum.Delimited;
                }
                Smdr.DisplayFields = SortDisplayAsInGUI();
                Smdr.TestParse();

                NotifyPropertyChanged("ParserTypeIsFixed");
            }
        }
        public bool ParserTypeIsDelimeted
        {
            get
            {
                if (Smdr.ParseType == ParserTypeEnum.Delimited)
                {
                    return true;
                }
                return false;
            }

            // Mirror of ParserTypeIsFixed from the delimited side. It converts through ParserType,
            // re-sorts the display the way the grid shows it, and parses again.
            set
            {
                if (value && ParserType != ParserTypeEnum.Delimited)
                {
                    ParserType = ParserTypeEnum.Delimited;
                    NotifyPropertyChanged("Smdr");
                }
                else if (!value && ParserType != ParserTypeEnum.FixedPosition)
                {
                    ParserType = ParserTypeEnum.FixedPosition;
                }
                Smdr.DisplayFields = SortDisplayAsInGUI();
                Smdr.TestParse();
            }
        }

        /// <summary>
        /// IsRecoverable is raised as well, because it only checks whether an entry is set here.
        /// </summary>
        public SmdrCheckListItem EditSmdr
        {
            get { return m_editSmdr; }
            set
            {
                m_editSmdr = value;
                NotifyPropertyChanged("EditSmdr");
                NotifyPropertyChanged("IsRecoverable");
            }
        }

        public List<SmdrCheckListItem> SmdrCheckList
        {
            get { return m_smdrCheckList; }
            set { m_smdrCheckList = value; }
        }

        public int Order
        {
            get { return m_order; }
            set
            {
                m_order = value;
            }
        }

        /// <summary>
        /// Stores the separator, then pushes it into every item of every group through
        /// SetSeparator, which also parses the test package again. DisplayFields is raised so the
        /// grid redraws the rows with their new separator.
        /// </summary>
        public string CommonSeparator
        {
            get { return m_separator; }
            set
            {
                m_separator = value;
                SetSeparator(m_separator);
                NotifyPropertyChanged("CommonSeparator");
                NotifyPropertyChanged("DisplayFields");
            }
        }

        /// <summary>
        /// Column caption for the selected row. A Direction row holds the condition that selects
        /// its group, so its caption reads Condition instead of Value.
        /// </summary>
        public string ValueName
        {
            get
            {
                if (m_isNotDirection)
                {
                    return Resources.Value;
                }
                return Resources.Condition;
            }
        }

        public string Folder
        {
            get
            {
                return m_folder;
            }
            set
            {
                m_folder = value;
                NotifyPropertyChanged("Folder");
            }
        }

        /// <summary>
        /// Reads and writes the selected row's value type, so a row must be selected. Every
        /// assignment recalculates IsNotCollection, which in turn enables or disables the
        /// multiplier.
        /// </summary>
        public ValTypeEnum ValType
        {
            get { return SelectedVar.Var.Type; }
            set
            {
                SelectedVar.Var.Type = value;
                IsNotCollection = (SelectedVar.Var.Type != ValTypeEnum.coll);
                NotifyPropertyChanged("ValType");
            }
        }

        public List<VarNameEnum> NamesChoice
        {
            get { return m_namesChoice; }
            set
            {
                m_namesChoice = value;
                NotifyPropertyChanged("NamesChoice");
            }
        }

        /// <summary>
        /// IsNeedCallType changes only when this value really changes, and it is always set to the
        /// opposite of the new value. A Direction row needs a call type; any other row does not.
        /// </summary>
        public bool IsNotDirection
        {
            get { return m_isNotDirection; }
            set
            {
                if (value != m_isNotDirection)
                {
                    IsNeedCallType = !value;
                }
                m_isNotDirection = value;
                NotifyPropertyChanged("IsNotDirection");
                NotifyPropertyChanged("ValueName");
                NotifyPropertyChanged("IsNotCollOrDir");
            }
        }

        /// <summary>
        /// A num value keeps the multiplier enabled whatever value is passed. For any other type
        /// the multiplier is enabled only when the value is not a collection. SelectedVar is read,
        /// so a row must be selected.
        /// </summary>
        public bool IsNotCollection
        {
            get { return m_isNotCollection; }
            set
            {
                MultiplierEnabled = (SelectedVar.Var.Type == ValTypeEnum.num) ? true : value;
                m_isNotCollection = value;
                NotifyPropertyChanged("IsNotCollection");
                NotifyPropertyChanged("IsNotCollOrDir");
            }
        }

        /// <summary>
        /// True only when the selected row is neither a collection nor a Direction row. Both
        /// setters above raise this name so dependent controls refresh.
        /// </summary>
        public bool IsNotCollOrDir
        {
            get
            {
                return m_isNotCollection && IsNotDirection;
            }
        }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                m_isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Any assignment, true or false, clears the correction state and rebuilds the display
        /// through UpdateCorrectionField.
        /// </summary>
        public bool IsNeedToSave
        {
            get { return m_isNeedToSave; }
            set
            {
                m_isNeedToSave = value;
                NotifyPropertyChanged("IsNeedToSave");
                UpdateCorrectionField();
            }
        }

        /// <summary>
        /// IsSelected is forced to match. Starting to edit marks a row selected, and stopping
        /// clears the selection flag too.
        /// </summary>
        public bool IsEditing
        {
            get { return m_isEditing; }
            set
            {
                m_isEditing = value;
                if (m_isSelected != m_isEditing)
                {
                    IsSelected = value;
                }
                NotifyPropertyChanged("IsEditing");
            }
        }

        public bool IsNeedCallType
        {
            get { return m_isNeedCallType; }
            set
            {
                m_isNeedCallType = value;
                NotifyPropertyChanged("IsNeedCallType");
            }
        }

        public bool LengthEnabled
        {
            get { return m_lengthEnabled; }
            set
            {
                m_lengthEnabled = value;
                NotifyPropertyChanged("LengthEnabled");
            }
        }

        public bool MultiplierEnabled
        {
            get { return m_multiplierEnabled; }
            set
            {
                m_multiplierEnabled = value;
                NotifyPropertyChanged("MultiplierEnabled");
            }
        }

        public List<FieldsTypeEnum> CallTypes
        {
            get { return m_callTypes; }
            set
            {
                m_callTypes = value;
                NotifyPropertyChanged("CallTypes");
            }
        }

        public bool IsEditMode
        {
            get { return m_isEditMode; }
            set
            {
                m_isEditMode = value;
                NotifyPropertyChanged("IsEditMode");
            }
        }

        public bool IsNewField
        {
            get { return m_newFieldMode; }
            set
            {
                m_newFieldMode = value;
                NotifyPropertyChanged("IsNewField");
            }
        }

        private string Selector(FieldsGroup _a)
        {
            return _a.Example;
        }

        /// <summary>
        /// ChangeParserType runs while Smdr.ParseType still holds the old type. The new type is
        /// stored only afterwards, so moving this assignment changes what the conversion sees.
        /// Rows converted to delimited then take the separator shown in the window.
        /// </summary>
        public ParserTypeEnum ParserType
        {
            get { return Smdr.ParseType; }
            set
            {
                ParserTypeEnum _oldType = Smdr.ParseType;
                if (_oldType != value)
                {
                    ChangeParserType(value);
                }
                Smdr.ParseType = value;
                if (_oldType != value && value == ParserTypeEnum.Delimited)
                {
                    SetSeparator(m_separator);
                }
                NotifyPropertyChanged("ParserType");
            }
        }

        /// <summary>
        /// Replacing the object does not move the event handlers that InitActions hooked.
        /// InitActions must run again for the new instance, as SmdrRecovery does.
        /// </summary>
        public SmdrData Smdr
        {
            get { return m_smdr; }
            set
            {
                m_smdr = value;
                NotifyPropertyChanged("Smdr");
            }
        }
        #endregion


        #region Command

        private DelegateCommand m_addVarCommand;
        /// <summary>
        /// This command, SmdrRecoveryCommand and VarRemoveCommand build a new DelegateCommand on
        /// every read, and the field keeps only the latest one. The save commands below are created
        /// once and reused.
        /// </summary>
        public ICommand AddVarCommand
        {
            get { return m_addVarCommand = new DelegateCommand(AddVar); }
        }
        private DelegateCommand m_removeCommand, m_createCommand, m_savePatternCommand;
        private DelegateCommand<string> m_testCommand;
        private DelegateCommand m_varRemoveCommand, m_smdrRecoveryCommand;

        public ICommand SmdrRecoveryCommand
        {
            get { return m_smdrRecoveryCommand = new DelegateCommand(SmdrRecovery); }
        }

        public ICommand VarRemoveCommand
        {
            get { return m_varRemoveCommand = new DelegateCommand(VarRemove); }
        }

        private DelegateCommand m_saveAsCommand;
        public ICommand SaveAsCommand
        {
            get
            {
                if (m_saveAsCommand == null)
                {
                    m_saveAsCommand = new DelegateCommand(SaveAs);
                }
                return m_saveAsCommand;
            }
        }

        public ICommand CreateCommand
        {
            get
            {
                if (m_createCommand == null)
                {
                    m_createCommand = new DelegateCommand(Create);
                }
                return m_createCommand;
            }
        }

        public ICommand SavePatternCommand
        {
            get
            {
                if (m_savePatternCommand == null)
                {
                    m_savePatternCommand = new DelegateCommand(SavePattern);
                }
                return m_savePatternCommand;
            }
        }
        private DelegateCommand m_saveAndSendCommand;
        public ICommand SaveAndSendCommand
        {
            get
            {
                if (m_saveAndSendCommand == null)
                {
                    m_saveAndSendCommand = new DelegateCommand(SaveAndSend);
                }
                return m_saveAndSendCommand;
            }
        }
        #endregion
        #region Actions

        /// <summary>
        /// Invoked without a null check by every save path, so the view must attach a handler
        /// first. A false result stops the save and shows a wrong-file-name warning.
        /// </summary>
        public new event Func<bool> SaveFilenameCheck;

        private void FieldCancel()
        {
            CleanCorrectionField();
        }

        /// <summary>
        /// Order matters. The filename check comes first, then CheckConflict (which may ask the
        /// user and rewrites the test package), then placeholder and derived Direction rows are
        /// stripped, and only then is the file written.
        /// </summary>
        void Create()
        {
            if (SaveFilenameCheck())
            {
                if (CheckConflict())
                {
                    EmptyItemClear();
                    DirCondValueSave();
                    DirCondValueSave();
                    SaveCreate();
                }
            }
            else
            {
                Msg.Warn(Resources.WrongFileName, "");
            }
        }
        /// <summary>
        /// Same sequence as Create. SaveAndSend takes this path in edit mode.
        /// </summary>
        void SavePattern()
        {
            if (SaveFilenameCheck())
            {
                if (CheckConflict())
                {
                    EmptyItemClear();
                    DirCondValueSave();
                    SaveCreate();
                }
            }
            else
            {
                Msg.Warn(Resources.WrongFileName, "");
            }
        }

        /// <summary>
        /// Writes to a file the user picks, starting from the folder and name of the external file.
        /// Unlike SaveCreate, it never deletes an old file or sends mail. Cancelling the dialog,
        /// failing validation or a failed write all fall through to restore the stripped rows.
        /// </summary>
        void SaveAs()
        {
            if (SaveFilenameCheck())
            {
                if (CheckConflict())
                {
                    EmptyItemClear();
                    DirCondValueSave();
                    var _saveXmlDialog = new System.Windows.Forms.SaveFileDialog();
                    _saveXmlDialog.Filter = string.Format("SMDR {0}|*.xml", Resources.ConfigurationFile);
                    _saveXmlDialog.Title = string.Format("{0} {1}", Resources.Save, Resources.ConfigurationFile);
                    _saveXmlDialog.InitialDirectory = Path.GetDirectoryName(Smdr.ExternalFileName);
                    _saveXmlDialog.FileName = Path.GetFileName(Smdr.ExternalFileName);
                    if (_saveXmlDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Text-box validation runs after the dialog closes, so the chosen file is
                        // not written while any box is invalid.
                        if (CtrlValidation.Validate<TextBox>(m_wndSmdrPattern))
                        {
                            if (XmlProcessor.CreateXml(Smdr, _saveXmlDialog.FileName))
                            {
                                Log.Debug("SaveCreate(): config xml changed = {0}.", _saveXmlDialog.FileName);
                                OnRequestClose();
                                return;
                            }
                            else
                            {
                                Msg.Error(Resources.CreationError, Resources.SmdrPattern);
                            }
                        }
                    }
                    // Not saved, the window stays open: the stripped rows come back.
                    UpdateDisplayFields();
                    Smdr.SetEnableNameList();
                }
            }
            else
            {
                Msg.Warn(Resources.WrongFileName, "");
            }
        }
        /// <summary>
        /// The mail flag must be set before saving, because only SaveCreate reads it, after a
        /// successful write to the default folder. It holds only for this save.
        /// </summary>
        void SaveAndSend()
        {
            m_sendMail = true;
            if(IsEditMode)
            {
                SavePattern();
            }
            else
            {
                Create();
            }
            m_sendMail = false;
        }

        /// <summary>
        /// Writes Smdr to the path the current ID maps to in the default folder, or back to
        /// ExternalFileName otherwise. After a rename in the default folder, the old file is
        /// removed through DeleteXml, which is passed the old file name and the new ID; a standard
        /// entry's file is never removed this way. Mail goes out only on this default-folder
        /// branch. A successful write asks the window to close.
        /// </summary>
        void SaveCreate()
        {
            if (CtrlValidation.Validate<TextBox>(m_wndSmdrPattern))
            {
                if(m_isDefaultFolderItem)
                {
                    if(XmlProcessor.CreateXml(Smdr, FilesAndFoldersWork.GetPath(Smdr.ID, FilesAndFoldersWork.XML_EXT)))
                    {
                        Log.Debug("SaveCreate(): config xml created or changed = {0}.", Smdr.ID);
                        if (EditSmdr != null && EditSmdr.Data != null &&
                              Smdr.ID != EditSmdr.AtsName && !EditSmdr.Data.IsStandart)
                            DeleteXml(EditSmdr.FileName, Smdr.ID);
                        if (SendMail)
                        {
                            MakeMail();
                        }
                        OnRequestClose();
                        return;
                    }
                    else
                    {
                        Msg.Error(Resources.CreationError, Resources.SmdrPattern);
                    }
                }
                else
                {
                    if(XmlProcessor.CreateXml(Smdr,Smdr.ExternalFileName))
                    {
                        Log.Debug("SaveCreate(): config xml changed = {0}.", Smdr.ExternalFileName);
                        OnRequestClose();
                        return;
                    }
                    else
                    {
                        Msg.Error(Resources.CreationError, Resources.SmdrPattern);
                    }
                }
            }
            // Not saved, the window stays open: the rows stripped for writing come back.
            UpdateDisplayFields();
            Smdr.SetEnableNameList();
        }

        /// <summary>
        /// Order matters. The separator is read before conversion, items are forced to the current
        /// parser type, parent references are set, and the Info group is ensured before the
        /// first display rebuild. Events are hooked on the current Smdr object. IsLoaded is set
        /// before the final TestParse.
        /// </summary>
        private void InitActions()
        {
            // Every call type except Common is offered in the call type list.
            CallTypes = new List<FieldsTypeEnum>();
            foreach (FieldsTypeEnum _ft in Enum.GetValues(typeof(FieldsTypeEnum)))
            {
                if (_ft != FieldsTypeEnum.Common)
                {
                    CallTypes.Add(_ft);
                }
            }
            // The stored value is assigned back unchanged, so no conversion runs and no separator
            // is applied. The setter only raises the change notification.
            ParserType = Smdr.ParseType;
            var _commonFields = Smdr.FieldsArr.Where(x => x.FieldsType == FieldsTypeEnum.Common).FirstOrDefault();
            if ((ParserType == ParserTypeEnum.Delimited) && (_commonFields != null) && (_commonFields.Vars.Count > 0))
            {
                // This runs before ConvertItems, so the cast relies on the first Common item
                // already being a DelimitedItem as loaded.
                m_separator = ((DelimitedItem) _commonFields.Vars[0]).Separator;
            }
            // Forced, so every group gets a fresh list. Items already of the right class are kept,
            // and all others are converted.
            ConvertItems(Smdr.ParseType, true);
            GiveSmdrReferenceToChild();
            IsEditing = false;
            SelectedVar = null;
            AddInfo();
            UpdateDisplayFields();
            Smdr.DirectionItemIsAdded += AddDirCondValue;
            Smdr.UpdateFields += UpdateDisplayFields;
            Smdr.GetSortedDisplay += SortDisplayAsInGUI;
            Smdr.SetParentBaseItems();
            UpdateDisplayFields();
            // After the last rebuild, so the re-created Direction rows get their Name lists too.
            Smdr.SetEnableNameList();
            foreach (var item in Smdr.DisplayFields)
            {
                // Seeds the editable format text from each shown row's stored format.
                item.Var.FormatXaml = item.Var.Format;
            }
            Smdr.IsLoaded = true;
            Smdr.TestParse();
        }

        #region Private Methods

        private string FormateText(TalkPart _tp)
        {
            var _sb = new StringBuilder();
            _sb.Append("CallType:    {1}{0}");
            _sb.Append("NearNumber:  {2}{0}");
            _sb.Append("FarNumber:   {3}{0}");
            _sb.Append("IternalLine: {4}{0}");
            _sb.Append("Duration:    {5}{0}");
            _sb.Append("StartTime:   {6}{0}");
            _sb.Append("EndTime:     {7}{0}");
            return string.Format(_sb.ToString(), Environment.NewLine, _tp.CallPartType, _tp.NearNum,
                                          _tp.FarNum, _tp.InternalLine, _tp.SpeechLength, _tp.StartTime, _tp.EndTime); // For windows, for Unix, it's "\n"
        }

        /// <summary>
        /// Runs the checks that can stop a save, each as a question where No returns false: a
        /// length mismatch, a failed parse, rows with a parse error, and a name clash. Characters
        /// not allowed in XML are replaced with spaces only after every check passes, so a
        /// cancelled save leaves the test package unchanged.
        /// </summary>
        private bool CheckConflict()
        {
            if (Smdr.TestPackage != String.Empty)
            {
                // Skipped when no expected length is set. Example: with PackageLength 120 and a
                // 118-character test package, the user is asked whether to go on.
                if ((Smdr.PackageLength != null) && (Smdr.TestPackage.Length != Smdr.PackageLength))
                {
                    if (!Msg.Ask(Resources.WrongLengthWarn, ""))
                    {
                        return false;
                    }
                }
            }

            if (!Smdr.TestParse())
            {
                if (!Msg.Ask(Resources.NoDirectionParsed, ""))
                {
                    return false;
                }
            }

            // One question covers all parse errors. Once the first flagged row is accepted, both
            // loops stop, so later rows and groups are not examined.
            if (Smdr.TestPackage.Length != 0)
            {
                foreach (FieldsGroup _fg in Smdr.FieldsArr)
                {
                    bool _isWrongCondShown = false;
                    foreach (BaseItem _bi in _fg.Vars)
                    {
                        switch (_bi.WrongCondition)
                        {
                            case ParserError.WrongPosition:
                            case ParserError.WrongLength:
                            case ParserError.WrongFormat:
                            case ParserError.EmptyDirection:
                            case ParserError.UnknownError:
                                if (Msg.Ask(Resources.WrongConditionWarn, ""))
                                {
                                    _isWrongCondShown = true;
                                }
                                else
                                {
                                    return false;
                                }
                                break;
                        }

                        if (_isWrongCondShown)
                        {
                            break;
                        }
                    }
                    if (_isWrongCondShown)
                    {
                        break;
                    }
                }
            }
            // Name conflicts are checked only in the default folder. The check runs for a new
            // layout, when the ID was changed from the edited entry's name, or when the ID is
            // "Asterisk". A standard name can never be overwritten, and any other existing name
            // needs confirmation.
            if (m_isDefaultFolderItem)
            {
                if (EditSmdr == null || Smdr.ID != EditSmdr.AtsName || (Smdr.ID == "Asterisk"))
                {
                    foreach(SmdrCheckListItem _sc in SmdrCheckList)
                    {
                        if (Smdr.ID == _sc.AtsName)
                        {
                            if (_sc.Data.IsStandart == true)
                            {
                                Msg.Warn(string.Format("{0} {1} {2}", Resources.CantSaveCaseStandartPart1, _sc.AtsName, Resources.CantSaveCaseStandartPart2), "");
                                return false;
                            }
                            else
                            {
                                if (!Msg.Ask(string.Format("{0} {1} {2}", Resources.CantSaveCaseNameConflictPart1, Smdr.ID, Resources.CantSaveCaseNameConflictPart2), ""))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            char[] _testPackageChars = Smdr.TestPackage.ToCharArray();
            for (int _i = 0; _i < _testPackageChars.Length; ++_i)
            {
                if (IsInvalidXmlChar(_testPackageChars[_i]))
                {
                    _testPackageChars[_i] = ' ';
                }
            }
            Smdr.TestPackage = new string(_testPackageChars);
            return true;
        }
        /// <summary>
        /// Returns false for tab, line feed, carriage return and the ranges XML allows, and true
        /// for everything else, such as U+0001 or U+FFFE. Example: 'A' is 0x41, which lies inside
        /// 0x20–0xD7FF, so it is valid.
        /// </summary>
        public static bool IsInvalidXmlChar(char _sign)
        {
            if (_sign == 0x9 ||
                _sign == 0xA ||
                _sign == 0xD ||
                (_sign >= 0x20 && _sign <= 0xD7FF) ||
                (_sign >= 0xE000 && _sign <= 0xFFFD) ||
                (_sign >= 0x10000 && _sign <= 0x10FFFF))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Strips any [n] suffix from the ID and appends the next free one. The cut happens only
        /// when a match starts after the first character. Example: "X[1]" is cut to "X"; if the
        /// list holds "X" and "X[1]", Order becomes 2 and the ID becomes "X[2]". When the name is
        /// free, the bare name stays.
        /// </summary>
        private void NameHandlerInChangeAction()
        {
            Match _matches = Regex.Match(Smdr.ID, @"\[[0-9]+\]");
            if (_matches.Index != 0)
            {
                Smdr.ID = Smdr.ID.Substring(0, _matches.Index); // Remove Order for newest configuraions,
            }
            GetCurrentOrder(Smdr.ID);
            if (Order != 0)
            {
                Smdr.ID = string.Format("{0}[{1}]", Smdr.ID, Order);
            }
        }

        private bool FindPredicate(int _item)
        {
            return _item == 1;
        }
        /// <summary>
        /// Sets Order to one more than the largest suffix among entries named Name or Name[n]. An
        /// exact Name counts as 0. Example: entries "X" and "X[1]" give 0 and 1, so Order is 2.
        /// With no match, Order is 0.
        /// </summary>
        private void GetCurrentOrder(string _name)
        {
            List<int> _ordersList = new List<int>();
            _ordersList.Find(FindPredicate);
            foreach (SmdrCheckListItem _s in SmdrCheckList)
            {
                if (_s.AtsName == _name)
                {
                    _ordersList.Add(0);
                }
                else if (Regex.IsMatch(_s.AtsName, "^" + Regex.Escape(_name) + @"\[[0-9]+\]$"))
                {
                    Match _matches = Regex.Match(_s.AtsName, @"\[[0-9]+\]");
                    // Takes the digits inside the brackets. For "X[12]" the match starts at index
                    // 1 with length 4, giving Substring(2, 2) = "12". A digit run too large for
                    // int makes Convert.ToInt32 throw.
                    _ordersList.Add(Convert.ToInt32(_s.AtsName.Substring(_matches.Index + 1, _matches.Length - 2)));
                }
            }
            if (_ordersList.Count != 0)
            {
                Order = _ordersList.Max() + 1;
            }
            else
            {
                Order = 0;
            }
        }

        /// <summary>
        /// Converts every group's items to the given type. Without _forced, nothing happens when
        /// Smdr already has that type.
        /// </summary>
        private void ConvertItems(ParserTypeEnum _type, bool _forced = false)
        {
            if ((Smdr.ParseType == _type) && (!_forced))
            {
                return;
            }
            foreach (FieldsGroup _fg in Smdr.FieldsArr)
            {
                _fg.Vars = ConvertItems(_fg.Vars, _type);
            }
        }

        /// <summary>
        /// Builds a new list. Items already of the target class are kept as the same objects, and
        /// the rest are replaced by their ConvertItem results. A null list yields an empty one.
        /// </summary>
        private List<BaseItem> ConvertItems(List<BaseItem> _vars, ParserTypeEnum _type)
        {
            var _converted = new List<BaseItem>();
            if (_vars != null)
            {
                foreach (var _bi in _vars)
                {
                    if (_type == ParserTypeEnum.FixedPosition)
                    {
                        _converted.Add((_bi is FixedPositionItem ? _bi : _bi.ConvertItem((ParserTypeEnum.FixedPosition))));
                    }
                    else if (_type == ParserTypeEnum.Delimited)
                    {
                        _converted.Add((_bi is DelimitedItem ? _bi : _bi.ConvertItem((ParserTypeEnum.Delimited))));
                    }
                    else
                    {
                        _converted.Add(_bi.ConvertItem(_type));
                    }
                }
            }
            return _converted;
        }

        /// <summary>
        /// Rebuilds, then selects the given item, because the rebuild itself overwrites the
        /// selection.
        /// </summary>
        public void UpdateDisplayFields(BaseItem _item)
        {
            UpdateDisplayFields();
            SelectedVar = _item;
        }

        /// <summary>
        /// Direction rows of non-Common groups are removed and then recreated here, so they always
        /// reflect the current CondValue and the Common Direction position. The previous display
        /// order is reused only while its items are of the same class as the first item of the
        /// first group. That group must therefore hold at least one item, or First throws.
        /// </summary>
        public void UpdateDisplayFields()
        {
            Smdr.SetSubFieldsType();
            var _resList = new List<BaseItem>();
            DeleteDirCondValue();
            if (Smdr.DisplayFields != null && Smdr.DisplayFields.Count() != 0 && 
                (Smdr.DisplayFields.First().GetType() == Smdr.FieldsArr.First().Vars.First().GetType()))
            {
                // DeleteDirCondValue has already removed Direction rows from DisplayFields, so
                // this copy holds no stale Direction objects.
                _resList.AddRange(Smdr.DisplayFields);
            }
            else
            {
                // When the old order cannot be reused, each group is sorted by the text shown for
                // its names. The display then lists the groups in FieldsArr order, each one
                // alphabetical.
                foreach (var _f in Smdr.FieldsArr)
                {
                    _f.Vars.Sort((a, b) =>
                        String.Compare(VarToStringConverter.Convert(a.EnumName), VarToStringConverter.Convert(b.EnumName)));
                }
            }
            AddDirCondValue();
            foreach (FieldsGroup _fg in Smdr.FieldsArr)
            {
                foreach (var _var in _fg.Vars)
                {
                    if (_fg.FieldsType != FieldsTypeEnum.Common)
                    {
                        // Items already in the reused order keep their place. Only items missing
                        // from it, such as the Direction rows just recreated, are added at the
                        // end.
                        if (!_resList.Contains(_var))
                        {
                            _resList.Add(_var);
                        }
                    }
                    else
                    {
                        // The Common group's own Direction item is kept in the data but never shown
                        // as a row.
                        if (_var.EnumName != VarNameEnum.Direction)
                        {
                            if (!_resList.Contains(_var))
                            {
                                _resList.Add(_var);
                            }
                        }
                    }
                }
            }
            Smdr.DisplayFields = _resList;
            SelectedVar = m_changedVar;
        }

        private void ChangeVar(BaseItem _value)
        {
            if (ParserType == ParserTypeEnum.FixedPosition)
            {
                if (_value is FixedPositionItem)
                {
                    m_changedVar = _value;
                }
                else
                {
                    m_changedVar = _value.ConvertItem(ParserTypeEnum.FixedPosition);
                }
            }
            else
            {
                if (_value is DelimitedItem)
                {
                    m_changedVar = _value;
                }
                else
                {
                    m_changedVar = _value.ConvertItem(ParserTypeEnum.Delimited);
                }
            }

            IsNotCollection = (ValType != ValTypeEnum.coll);
            if(!IsSelected)
            {
                if ((m_initialSelectedVar == null) || (_value.EnumName != m_initialSelectedVar.EnumName))
                {
                    IsNewField = false;
                    IsSelected = true;
                    m_initialSelectedVar = _value;
                }
				if (_value != null)
				{
                    IsNotCollection = (_value.Var.Type != ValTypeEnum.coll); // For NamesEnum like Direction
                }
            }
            // Sometimes things gone wrong with initial selection
            if (IsSelected && (m_initialSelectedVar != null) && (_value.EnumName != m_initialSelectedVar.EnumName))
            {
                m_initialSelectedVar = _value;
            }
        }

        private void CheckEditing()
        {
            if (
                (m_changedVar != null)
                && (!IsEditing)
                && (IsSelected)
                && (m_changedVar.EnumName == m_initialSelectedVar.EnumName)
                && (m_changedVar.EnumName != VarNameEnum.Empty)
                && (!m_changedVar.EqualsTo((m_initialSelectedVar))))
            {
                IsEditing = true;
            }
        }

        /// <summary>
        /// Drops the reference selection, leaves editing and new-field modes, and rebuilds the
        /// display.
        /// </summary>
        private void UpdateCorrectionField()
        {
            m_initialSelectedVar = null;
            IsEditing = IsNewField = false;
            UpdateDisplayFields();
        }

        private void CleanCorrectionField()
        {
            IsNotCollection = true;
            SelectedVar.Var.Type = ValType = ValTypeEnum.str;
            IsNeedCallType = false;
            UpdateCorrectionField();
        }

        /// <summary>
        /// Direction items are included, so every group must hold only DelimitedItem objects.
        /// </summary>
        private void SetSeparator(string _separator)
        {
            foreach (FieldsGroup _fg in Smdr.FieldsArr)
            {
                if (_fg.Vars != null)
                {
                    foreach (var _var in _fg.Vars)
                    {
                        ((DelimitedItem)_var).Separator = _separator;
                    }
                }
            }
            // Parses again at once, so parse errors reflect the new separator.
            Smdr.TestParse();
            Log.Debug("SetSeparator(): change separator = {0}", _separator);
        }

        /// <summary>
        /// Appends a placeholder row named Empty to the Common group. FirstOrDefault is
        /// dereferenced directly, so a Common group must exist. The row goes at the end of the
        /// display in its current grid order, and EmptyItemClear drops it if it is still a
        /// Empty at save time.
        /// </summary>
        private void AddVar()
        {
            if (Smdr.ParseType == ParserTypeEnum.FixedPosition)
            {
                m_newVar = new FixedPositionItem(VarNameEnum.Empty, 0, 1, CommonSeparator, ValTypeEnum.str, FieldsTypeEnum.Common, null, false, null, null, null);
            }
            else
            {
                m_newVar = new DelimitedItem { Separator = CommonSeparator };
            }
            Smdr.FieldsArr.Where(a => a.FieldsType == FieldsTypeEnum.Common).FirstOrDefault().Vars.Add(m_newVar);
            m_newVar.ParentSmdr = Smdr;
            Smdr.SetEnableNameList();
            var tmp = SortDisplayAsInGUI();
            tmp.Add(m_newVar);
            Smdr.DisplayFields = tmp;
            SelectedVar = m_newVar;
            // Raised without a null check, so the view must subscribe before AddVar runs.
            DataGridScrollSelected();
        }

        /// <summary>
        /// Reloads the saved config of the entry being edited and reruns InitActions on the new
        /// object, which hooks its events and rebuilds the display. EditSmdr must be set, which
        /// IsRecoverable reports.
        /// </summary>
        private void SmdrRecovery()
        {
            var _editSmdrID = Smdr.ID; // Keep editing Smdr.ID because new initial copy has "Standart = name"
            Smdr = ParserHelper.GetSmdrObject(FilesAndFoldersWork.GetConfigPath(EditSmdr.AtsName + FilesAndFoldersWork.XML_EXT));
            Smdr.ID = _editSmdrID;
            Smdr.IsStandart = false;
            InitActions();
        }
        /// <summary>
        /// Remove ignores a row that is not in the display list. Parsing runs again so the removed
        /// field no longer takes part.
        /// </summary>
        private void VarRemove()
        {
            Remove(m_selectedVar);
            Smdr.SetEnableNameList();
            Smdr.TestParse();  // Forsed 
        }
        private void Remove(BaseItem _varToRemove)
        {
            int _index = Smdr.DisplayFields.IndexOf(_varToRemove);
            if (_index >= 0)
            {
                RemoveFromLists(_index, _varToRemove);
            }
        }
        /// <summary>
        /// Ensures an Info group exists. AddDirCondValue skips that group.
        /// </summary>
        private void AddInfo()
        {
            if (Smdr.FieldsArr.Find(a => a.FieldsType == FieldsTypeEnum.Info) == null)
            {
                Smdr.FieldsArr.Add(new FieldsGroup("", FieldsTypeEnum.Info));   // Forced, although maybe here should be better way
            }
        }

        /// <summary>
        /// Points every item of every group at the current Smdr. InitActions runs it after
        /// ConvertItems, so items created by the conversion are linked too.
        /// </summary>
        public void GiveSmdrReferenceToChild()
        {
            foreach (var _fg in Smdr.FieldsArr)
            {
                foreach (var _bitem in _fg.Vars)
                {
                    _bitem.ParentSmdr = Smdr;
                }
            }
        }

        /// <summary>
        /// Removes the item from the group that matches its call type, then from a sorted copy of
        /// the display. The selection moves to the row before the removed index, or to the new
        /// first row when the first row was removed. Example: removing index 3 selects the row now
        /// at index 2.
        /// </summary>
        public void RemoveFromLists(int _index, BaseItem _varToDelete)
        {
            // FirstOrDefault is dereferenced, so the item's FieldsCallTypeModel must name an
            // existing group.
            Smdr.FieldsArr.Where(a => a.FieldsType == _varToDelete.FieldsCallTypeModel).FirstOrDefault().Vars.Remove(_varToDelete);
            var tmp = SortDisplayAsInGUI();
            tmp.Remove(_varToDelete);
            Smdr.DisplayFields = tmp;
            if (_index != 0)
            {
                SelectedVar = Smdr.DisplayFields[_index - 1];
            }
            else
            {
                if (Smdr.DisplayFields.Count != 0)
                {
                    SelectedVar = Smdr.DisplayFields[_index];
                }
            }
        }

        /// <summary>
        /// Converts all items, rebuilds the display from scratch, then replaces the Direction rows
        /// of non-Common groups in place.
        /// </summary>
        private void ChangeParserType(ParserTypeEnum _value)
        {
            ConvertItems(_value, true); // forced
            BaseItem _currentSelected = SelectedVar; // prevent selecting bug
            Smdr.DisplayFields = null;          // I know it's stupid, but field replacements doesn't work another way.
            // With DisplayFields null, the rebuild cannot reuse the old order, so every group is
            // sorted by name first.
            UpdateDisplayFields();
            // Collects the display indexes of the Direction rows of non-Common groups. Each one is
            // replaced by ConvertItem(Smdr.ParseType), both in the display and at the same index
            // in its group, so the two lists keep holding the same object.
            var _dcItemIndexes = Smdr.DisplayFields.Where((item) => (item.EnumName == VarNameEnum.Direction) && (item.FieldsCallTypeModel != FieldsTypeEnum.Common)).Select(item => Smdr.DisplayFields.IndexOf(item)).ToArray();
            foreach (var index in _dcItemIndexes)
            {
                var _index = Smdr.FieldsArr.Where(a => a.FieldsType == Smdr.DisplayFields[index].FieldsCallTypeModel).First().Vars.IndexOf(Smdr.DisplayFields[index]);
                Smdr.DisplayFields[index] = Smdr.DisplayFields[index].ConvertItem(Smdr.ParseType);
                Smdr.FieldsArr.Where(a => a.FieldsType == Smdr.DisplayFields[index].FieldsCallTypeModel).First().Vars[_index] = Smdr.DisplayFields[index];
            }     
            // The new row objects get their Name lists.
            Smdr.SetEnableNameList();
            // The rows are new objects now, so the old selection is matched by name and group.
            // First throws if no row matches.
            SelectedVar = _currentSelected == null ? null : Smdr.DisplayFields.First((i) => i.EnumName == _currentSelected.EnumName &&
                                                                i.FieldsCallTypeModel == _currentSelected.FieldsCallTypeModel);
        }

        /// <summary>
        /// Only non-Common groups lose their Direction items here. The Common group keeps its own,
        /// because it is the source of the position copied in AddDirCondValue.
        /// </summary>
        private void DeleteDirCondValue()
        {
            foreach (FieldsGroup _fg in Smdr.FieldsArr)
            {
                if (_fg.FieldsType != FieldsTypeEnum.Common)
                {
                    _fg.Vars.RemoveAll((i) => i.EnumName == VarNameEnum.Direction);
                }
            }
            if (Smdr.DisplayFields != null)
            {
                Smdr.DisplayFields.RemoveAll(i => i.EnumName == VarNameEnum.Direction);
            }
        }

        /// <summary>
        /// Gives every group except Info one Direction item carrying the group's CondValue.
        /// Non-Common groups copy their position from the Common group's Direction item, so that item
        /// must already exist or First throws.
        /// </summary>
        private void AddDirCondValue()
        {
            if (Smdr.ParseType == ParserTypeEnum.FixedPosition)
            {
                foreach (FieldsGroup _fg in Smdr.FieldsArr)
                {
                    if (!_fg.Vars.Exists((i) => i.EnumName == VarNameEnum.Direction) && (_fg.FieldsType != FieldsTypeEnum.Info))
                    {
                        var _item = new FixedPositionItem();
                        _item.EnumName = VarNameEnum.Direction;
                        _item.ParentSmdr = Smdr;
                        _item.Var.Value = _fg.CondValue;
                        // Fixed rows get length 1, and outside Common they take the position of
                        // the Common Direction item. Example: a Common Direction at position 5
                        // gives each other group a Direction row at 5 with length 1.
                        _item.Length = 1;
                        if (_fg.FieldsType != FieldsTypeEnum.Common)
                        {
                            _item.Position = Smdr.FieldsArr.First((a) => a.FieldsType == FieldsTypeEnum.Common).Vars.First((i) => i.EnumName == VarNameEnum.Direction).Position;
                        }
                        _item.FieldsCallTypeModel = _fg.FieldsType;
                        _fg.Vars.Add(_item);
                    }
                }
            }
            else if (Smdr.ParseType == ParserTypeEnum.Delimited)
            {
                foreach (FieldsGroup _fg in Smdr.FieldsArr)
                {
                    if (!_fg.Vars.Exists((i) => i.EnumName == VarNameEnum.Direction))
                    {
                        if (!_fg.Vars.Exists((i) => i.EnumName == VarNameEnum.Direction) && (_fg.FieldsType != FieldsTypeEnum.Info))
                        {
                            var _item = new DelimitedItem();
                            _item.EnumName = VarNameEnum.Direction;
                            _item.ParentSmdr = Smdr;
                            _item.Var.Value = _fg.CondValue;
                            // Delimited rows take the current separator. No length is set, and
                            // outside Common the position is copied the same way as in the fixed
                            // branch.
                            _item.Separator = m_separator;
                            if (_fg.FieldsType != FieldsTypeEnum.Common)
                            {
                                _item.Position = Smdr.FieldsArr.First((a) => a.FieldsType == FieldsTypeEnum.Common).Vars.First((i) => i.EnumName == VarNameEnum.Direction).Position;
                            }
                            _item.FieldsCallTypeModel = _fg.FieldsType;
                            _fg.Vars.Add(_item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Strips the derived Direction rows from non-Common groups before writing. Each group's
        /// condition value stays in CondValue.
        /// </summary>
        private void DirCondValueSave()
        {
            foreach (FieldsGroup _fg in Smdr.FieldsArr)
            {
                if (_fg.FieldsType != FieldsTypeEnum.Common)
                {
                    _fg.Vars.RemoveAll(v => v.EnumName == VarNameEnum.Direction);
                }
            }
        }

        /// <summary>
        /// Removes the placeholder rows that AddVar creates under the name Empty, so a row the
        /// user never filled in is not saved.
        /// </summary>
        private void EmptyItemClear()
        {
            foreach (FieldsGroup _fg in Smdr.FieldsArr)
            {
                _fg.Vars.RemoveAll(i => i.EnumName == VarNameEnum.Empty);
            }
        }

        /// <summary>
        /// SortDisplayAsInGUI queries both sort events each time it re-sorts the display.
        /// </summary>
        public new event Func<string> GetSortProperty;

        public new event Func<ListSortDirection> GetSortDirection;

        /// <summary>
        /// Returns a copy of DisplayFields ordered the way the grid shows it. The view supplies the
        /// sort column as a property path through GetSortProperty, and the direction through
        /// GetSortDirection. Without a column, or with no handler attached, the copy keeps the
        /// current order. DisplayFields must not be null, and when a column is given it must hold
        /// at least one item.
        /// </summary>
        private List<BaseItem> SortDisplayAsInGUI()
        {
            var _res = new List<BaseItem>(Smdr.DisplayFields);
            string _sortablePropertyString = null;
            if (GetSortProperty != null)
            {
                _sortablePropertyString = GetSortProperty();
            }
            if (_sortablePropertyString != null)
            {
                // Called without a null check whenever a column name comes back, so both events
                // need handlers together.
                var _dir = GetSortDirection();
                int _dirInt = 1;
                if (_dir == ListSortDirection.Descending)
                {
                    _dirInt = -1;
                }

                // A dotted path such as "Var.Value" is followed by reflection, one property per
                // segment. The final property type, read from the first row, decides which
                // comparison is used.
                var _propertyWay = _sortablePropertyString.Split('.');
                var _sortPropertyType = _res.First().GetType().GetProperty(_propertyWay[0]).PropertyType;
                for (int _i = 1; _i < _propertyWay.Length; _i++)
                {
                    _sortPropertyType = _sortPropertyType.GetProperty(_propertyWay[_i]).PropertyType;
                }

                _res.Sort((a, b) =>
                {
                    object _objectACompared = a.GetType().GetProperty(_propertyWay[0]).GetValue(a, null);
                    object _objectBCompared = b.GetType().GetProperty(_propertyWay[0]).GetValue(b, null);
                    for (int _i = 1; _i < _propertyWay.Length; _i++)
                    {
                        _objectACompared = _objectACompared.GetType().GetProperty(_propertyWay[_i]).GetValue(_objectACompared, null);
                        _objectBCompared = _objectBCompared.GetType().GetProperty(_propertyWay[_i]).GetValue(_objectBCompared, null);
                    }
                    // Strings are compared with String.Compare, and ints through Convert.ToInt16.
                    // Any other type compares as equal, so such a column imposes no order. The
                    // result is multiplied by -1 for a descending sort.
                    if (_sortPropertyType == typeof(string))
                    {
                        return String.Compare(_objectACompared as string, _objectBCompared as string) * _dirInt;
                    }
                    else if (_sortPropertyType == typeof(int))
                    {
                        return (Convert.ToInt16(_objectACompared).CompareTo(Convert.ToInt16(_objectBCompared))) * _dirInt;
                    }
                    return 0;
                });
            }
            return _res;
        }

        private void InfoFieldsSave()
        {
            List<BaseItem> _infoList = new List<BaseItem>();
            foreach (FieldsGroup _fg in Smdr.FieldsArr)
            {
                for (int _j = 0; _j < _fg.Vars.Count; _j++)
                {
                    BaseItem _bi = _fg.Vars[_j];
                    if (_bi.Position < 0)
                    {
                        _infoList.Add(_bi);
                        _fg.Vars.Remove(_bi);
                        _j--;
                    }
                }
            }
            Smdr.InfoFields = _infoList;
        }

        /// <summary>
        /// Hands the path of the file just written in the default folder to MailSender. Only
        /// SaveCreate calls it, and only when SendMail is set.
        /// </summary>
        private void MakeMail()
        {
           new SmdrParserPlugin.MailSender(FilesAndFoldersWork.GetPath(Smdr.ID,FilesAndFoldersWork.XML_EXT));
           System.Threading.Thread.Sleep(1000); // it wants to send some time... 
        }

        #endregion Methods

        #endregion Actions

        /// <summary>
        /// Raised by SaveCreate after a rename, with the old entry's file name and the new ID. It
        /// needs a handler whenever that case can occur.
        /// </summary>
        public new event Action<string, string> DeleteXml;
        /// <summary>
        /// Asks the view to bring the selected row into view. AddVar raises it.
        /// </summary>
        public event Action DataGridScrollSelected;
    }
}
