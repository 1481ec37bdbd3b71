/*
 * Holds one parser configuration: an id, a parse type, groups of field items keyed by call
 * direction, and a sample test package. It is XML-serializable and can run a test parse of the
 * sample to fill each display item's Result text. Setting TestPackageXaml or GetDateFromTextXaml
 * runs TestParse. TestParse validates items in stages, temporarily swapping flagged items in
 * FieldsArr for placeholder BaseItems, then parses with a fresh SmdrParser, writes results into
 * DisplayFields and puts the flagged items back at their recorded indexes. Group lookups go
 * through each item's FieldsCallTypeModel, so SetSubFieldsType must have stamped the items first.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using SmdrCommon;
using SmdrParserPlugin.Exceptions;
using SmdrParserPlugin.Helpers;
using System.Xml.Serialization;

#endregion

namespace SmdrParserPlugin.Data
{
	#region XMLIncludes

	// XmlSerializer needs these includes to write and read the derived item types held in the
	// List<BaseItem> and List<FieldsGroup> members.
	[XmlRoot("smdrData")]
	[XmlInclude(typeof(FixedPositionItem))]
	[XmlInclude(typeof(DelimitedItem))]
	[XmlInclude(typeof(BaseItem))]
	[XmlInclude(typeof(Var))]
	[XmlInclude(typeof(FieldsGroup))]

	#endregion

	[Serializable]
	public class SmdrData : BaseNotifier
    {
	    #region Field of main information

		public event Action DirectionItemIsAdded;

		#region Var m_id

	    /// <summary>
	    /// Empty until set through ID, a constructor or deserialization.
	    /// </summary>
	    private string m_id = string.Empty;

		#endregion

	    private bool m_getDateFromText;
	    /// <summary>
	    /// The empty default lets the Length reads in TestParse and TestPackageLength work on a
	    /// fresh instance.
	    /// </summary>
	    private string m_TestPackage = "";

	    private ParserTypeEnum m_type;
	    private bool m_isStandard;

	    private bool m_isLoaded;
	    private SmdrParser m_parser;
	    private Visibility m_watermarkVisibility;

		#region Fields m_fields, m_additionalFields

		/// <summary>
		/// Methods find groups with First(g =&gt; g.FieldsType == ...), which throws
		/// InvalidOperationException when no group of that type exists.
		/// </summary>
		private List<FieldsGroup> m_fields = new List<FieldsGroup>();

		#endregion

		private List<BaseItem> m_infoFields;

	    /// <summary>
	    /// The flat list shown to the user; TestParse rewrites each entry's Result and may replace
	    /// entries with the flagged item instances.
	    /// </summary>
	    private List<BaseItem> m_displayFields = new List<BaseItem>();
		/// <summary>
		/// The outcome of the last test parse; it is null before any parse and after a parse that
		/// threw one of the caught parser exceptions.
		/// </summary>
		private TalkPart m_parseResult;

	    #endregion

		#region Events and delegates

		public event Action<BaseItem> ItemsChange;
	    public event Action UpdateFields;
	    /// <summary>
	    /// SetEnableNameList invokes this without a null check, so a handler must be attached
	    /// first; with several handlers, the list returned by the last one is used.
	    /// </summary>
	    public event Func<List<BaseItem>> GetSortedDisplay;
	    /// <summary>
	    /// Raised by TestParse after the old results are cleared and before new ones are written,
	    /// only when a handler is attached.
	    /// </summary>
	    public event Action HighLightItemInTestPackage;

	    #endregion

		#region Var's PermittedNameEnum, PermittedDirectionList

	    private List<VarNameEnum> m_permittedNameEnum;

	    private List<FieldsTypeEnum> m_permittedDirectionList;

		#endregion

		#region Parser info

		#region Var smdrString

		[XmlAttribute("testPackage")]
		public string TestPackage
		{
			get { return m_TestPackage; }
			// CRLF pairs are stripped, e.g. "ab\r\ncd" becomes "abcd", while a lone "\n" is kept;
			// null or whitespace is stored unchanged. Unlike TestPackageXaml, this setter does not
			// run TestParse, so assigning the sample here only updates the watermark and notifies
			// the bound views.
			set
			{
				m_TestPackage = string.IsNullOrWhiteSpace(value) ? value : value.Replace("\r\n", string.Empty);
				if (value != "")
				{
					WatermarkVisibility = Visibility.Hidden;
				}
				else
				{
					WatermarkVisibility = Visibility.Visible;
				}
				NotifyPropertyChanged("TestPackageXaml");
				NotifyPropertyChanged("TestPackageLength");
			}
		}

		#endregion

		#region ID Property
		[XmlAttribute("id")]
		public string ID
		{
			get { return m_id; }
			set
			{
				m_id = value;
				NotifyPropertyChanged("ID");
			}
		}

		#endregion

		#region IsStandart Property

		/// <summary>
		/// IsRemovable exposes the inverse of this flag.
		/// </summary>
		[XmlAttribute("isStandart")]
		public bool IsStandart
		{
			get { return m_isStandard; }
			set { m_isStandard = value; }
		}

		#endregion

		#region Var getDate

		[XmlAttribute("getDateFromText")]
		public bool GetDateFromText
		{
			get { return m_getDateFromText; }
			set { m_getDateFromText = value; }
		}

		#endregion

		#region Type

		/// <summary>
		/// Chooses whether the copy constructor and TestParse treat items as FixedPositionItem or
		/// DelimitedItem.
		/// </summary>
		[XmlAttribute("parseType")]
	    public ParserTypeEnum ParseType
	    {
		    get { return m_type; }
		    set
		    {
			    m_type = value;
				NotifyPropertyChanged("ParseType");
		    }
	    }

	    #endregion

		#region Property PackageLengthStr

	    /// <summary>
		///	For serializate
		/// </summary>
		[XmlAttribute("packageLength")]
		public string PackageLengthStr
		{
			// Returns the sample's character count as text, e.g. "12345" gives "5", or null when
			// the sample is null or whitespace.
			get
			{
				if (!string.IsNullOrWhiteSpace(m_TestPackage))
					return m_TestPackage.Length.ToString();
				else
					return null;
			} 
		}

		#endregion

		#region Var Fields

		[XmlElement("fields")]
	    public List<FieldsGroup> FieldsArr
	    {
		    get { return m_fields; }
		    set
		    {
			    m_fields = value;
			    NotifyPropertyChanged("FieldsArr");
		    }
	    }

		#endregion

		#endregion

		#region File info

		#region Var externalFileName

		[XmlIgnore]
		public string ExternalFileName { get; set; }

		#endregion

		#endregion

		#region Not serialize parameters

		#region Var ParseResult

		[XmlIgnore]
	    public TalkPart ParseResult
	    {
		    get { return m_parseResult; }
		    set { m_parseResult = value; }
	    }

		#region Var SmdrString

		[XmlIgnore]
		public string TestPackageXaml
		{
			get { return m_TestPackage; }
			// Normalizes the value the same way as TestPackage. When the value is empty it also
			// clears every display Result, and in every case it then runs TestParse.
			set
			{
				m_TestPackage = string.IsNullOrWhiteSpace(value) ? value : value.Replace("\r\n", string.Empty);
				if (value != "")
				{
					WatermarkVisibility = Visibility.Hidden;
				}
				else
				{
					WatermarkVisibility = Visibility.Visible;
					foreach (var baseItem in DisplayFields)
					{
						baseItem.Result = string.Empty;
					}
				}

				TestParse();
				NotifyPropertyChanged("TestPackageXaml");
				NotifyPropertyChanged("TestPackageLength");
			}
		}

		#endregion

		[XmlIgnore]
		public string TestPackageLength
		{
			// Builds a label such as the TestPackageLength resource followed by ": 5" for a
			// five-character sample, or an empty string when there is no sample.
			get
			{
				if (m_TestPackage.Length != 0)
				{
					return string.Format("{0}: {1}", ResourcesEnum.TestPackageLength, m_TestPackage.Length);
				}
				else
				{
					return string.Empty;
				}
			}
		}

		#endregion

		#region is standart Fields

		[XmlIgnore]
		public bool IsRemovable
		{
			get { return !m_isStandard; }
		}

		#endregion

		#region Var getDate

		[XmlIgnore]
		public bool GetDateFromTextXaml
		{
			get { return m_getDateFromText; }
			// Re-running TestParse here switches EndDate and EndTime between their plain parsed
			// values and values annotated with the DateFromNow text.
			set
			{
				m_getDateFromText = value;
				TestParse();
			}
		}

		#endregion

		#region Var isLoaded

		[XmlIgnore]
		public bool IsLoaded
		{
			get { return m_isLoaded; }
			set { m_isLoaded = value; }
		}

		#endregion

		#region Property Length

		/// <summary>
		/// Null for a null or whitespace sample, otherwise the sample's length.
		/// </summary>
		[XmlIgnore]
		public int? PackageLength
		{
			get { return string.IsNullOrWhiteSpace(m_TestPackage) ? (int?) null : m_TestPackage.Length; }
		}

		#endregion

		#region Parser Property

		/// <summary>
		/// TestParse replaces this with a new SmdrParser on each run.
		/// </summary>
		[XmlIgnore]
		public SmdrParser Parser
		{
			get { return m_parser; }
			set { m_parser = value; }
		}

		#endregion

		#region Watermark Visibility

		[XmlIgnore]
		public Visibility WatermarkVisibility
		{
			get { return m_watermarkVisibility; }
			set
			{
				m_watermarkVisibility = value;
				NotifyPropertyChanged("WatermarkVisibility");
			}
		}

		#endregion

		#region Display Fields

		[XmlIgnore]
		public List<BaseItem> DisplayFields
		{
			get { return m_displayFields; }
			// Change notification is raised only for a non-null list; a null assignment is stored
			// without notifying.
			set
			{
				m_displayFields = value;
				if (m_displayFields != null)
				{
					NotifyPropertyChanged("DisplayFields");
				}
			}
		}

		#endregion

		#endregion

		#region Additional information

		#region Property EnableNameList

		[XmlIgnore]
		public List<VarNameEnum> PermittedNameEnum
		{
			// Built once on first read and cached, so the order is fixed at that point and later
			// callers share the same list instance.
			get
			{
				if (m_permittedNameEnum == null)
				{
					List<VarNameEnum> values = new List<VarNameEnum>(Enum.GetValues(typeof (VarNameEnum)).Cast<VarNameEnum>());
					values.Remove(VarNameEnum.Empty);
					values.Remove(VarNameEnum.Direction);
					values.Remove(VarNameEnum.Collection);
					values.Remove(VarNameEnum.TotalDuration);
					values.Remove(VarNameEnum.Transfer);
					values.Remove(VarNameEnum.PositionShift);
					// Sorts by the display text from NameEnumConverter, not by the enum's numeric
					// order.
					values.Sort((a, b) => string.Compare(a.NameEnumConverter(), b.NameEnumConverter()));
					m_permittedNameEnum = values;
				}
				return m_permittedNameEnum;
			}
		}

		#endregion

		#region Property DirectionList

		[XmlIgnore]
		public List<FieldsTypeEnum> PermittedDirectionList
		{
			// All FieldsTypeEnum values except Info, built once and cached.
			get
			{
				if (m_permittedDirectionList == null)
				{
					List<FieldsTypeEnum> values = new List<FieldsTypeEnum>(Enum.GetValues(typeof(FieldsTypeEnum)).Cast<FieldsTypeEnum>());
					values.Remove(FieldsTypeEnum.Info);
					m_permittedDirectionList = values;
				}
				return m_permittedDirectionList;
			}
		}

		#region Var infoFields

		[XmlElement("infoFields")]
		public List<BaseItem> InfoFields
		{
			get { return m_infoFields; }
			set { m_infoFields = value; }
		}

		#endregion

		#endregion

		#endregion

		#region Constructors

		#region Default constructor

		/// <summary>
		/// XmlSerializer needs a parameterless constructor; this one leaves FieldsArr empty for the
		/// serializer to fill.
		/// </summary>
		public SmdrData()
        {
        }

        #endregion

        #region Constructor for new parse info

        /// <summary>
        /// Creates the starter layout: a Common group holding Duration, FarNumber, NearNumber,
        /// IternalLine and Direction items, followed by empty Income, Outgoing and Info groups.
        /// </summary>
        public SmdrData(string _id)
        {
	        // The field initializer leaves FieldsArr empty at this point, so the block runs on
	        // every construction.
	        if (FieldsArr.Count == 0)
	        {
		        ID = _id;
		        var commonFieldsList = new List<BaseItem>
					               {
						               new BaseItem(VarNameEnum.Duration, true),
						               new BaseItem(VarNameEnum.FarNumber, true),
						               new BaseItem(VarNameEnum.NearNumber, true),
						               new BaseItem(VarNameEnum.IternalLine, true),
						               new BaseItem(VarNameEnum.Direction, true),
					               };
				FieldsArr.Add(new FieldsGroup(commonFieldsList, FieldsTypeEnum.Common));
				FieldsArr.Add(new FieldsGroup("", FieldsTypeEnum.Income, null));
				FieldsArr.Add(new FieldsGroup("", FieldsTypeEnum.Outgoing, null));
		        FieldsArr.Add(new FieldsGroup("", FieldsTypeEnum.Info, null));
	        }
	        
        }

        /// <summary>
        /// Sets the id without change notification and adds only the given group, or a new default
        /// group when null. Lookups for any other FieldsType will then find no group.
        /// </summary>
        public SmdrData(string _id, FieldsGroup _commonFields)
        {
            m_id = _id;
            FieldsArr.Add(_commonFields ?? new FieldsGroup());
        }

		#region New arrived call part constructor

		/// <summary>
		/// Copies the date flag, parse type and sample, rebuilds each group from its CondValue,
		/// FieldsType and Example, and then fills it with clones of the source items. ID,
		/// IsStandart, DisplayFields and InfoFields are not copied.
		/// </summary>
		public SmdrData(SmdrData _data)
	    {
			m_getDateFromText = _data.GetDateFromText;
		    m_type = _data.ParseType;
		    m_TestPackage = _data.TestPackage;
		    // The new groups share no item instances with the source, so edits to the copy do not
		    // reach the original.
		    m_fields = _data.FieldsArr.Select(g => new FieldsGroup(g.CondValue, g.FieldsType) { Example = g.Example }).ToList();
		    foreach (FieldsGroup group in m_fields)
		    {
			    // Cleared so the copy holds only the clones added below.
			    group.Vars.Clear();
				if (m_type == ParserTypeEnum.FixedPosition)
			    {
				    // The foreach casts each source item to the type chosen by ParseType, so an
				    // item of another type throws InvalidCastException. When several source groups
				    // share a FieldsType, the first one is copied into each of them.
				    foreach (FixedPositionItem item in _data.FieldsArr.First(a => a.FieldsType == group.FieldsType).Vars)
				    {
						group.Vars.Add(item.Clone());
				    }
			    }
			    else
			    {
					foreach (DelimitedItem item in _data.FieldsArr.First(a => a.FieldsType == group.FieldsType).Vars)
				    {
						group.Vars.Add(item.Clone());
				    }
			    }
		    }
	    }

	    #endregion

		#endregion

		#endregion

		#region Temp Methods

		/// <summary>
		/// Stamps every item with its group's type. MoveItem, ChangeEnableNameList, RemoveNotValid
		/// and ReturnNotValid find an item's group through this value, so it must be set after
		/// loading and before those calls.
		/// </summary>
		public void SetSubFieldsType()
		{
			foreach (FieldsGroup group in FieldsArr)
			{
				foreach (BaseItem item in group.Vars)
				{
					item.FieldsCallTypeModel = group.FieldsType;
				}
			}	
		}

		/// <summary>
		/// Moves the item from the group named by its current FieldsCallTypeModel to the target
		/// group. FieldsCallTypeModel itself is left as it was, so later lookups still point at the
		/// old group until it is updated.
		/// </summary>
		public void MoveItem(BaseItem _item, FieldsTypeEnum _newType)
		{
			FieldsGroup oldGroup = FieldsArr.First(g => g.FieldsType == _item.FieldsCallTypeModel);
			FieldsGroup newGroup = FieldsArr.First(g => g.FieldsType == _newType);

			oldGroup.Vars.Remove(_item);
			newGroup.Vars.Add(_item);
		}

		/// <summary>
		/// For each group, computes the names still free in it: PermittedNameEnum minus the names
		/// of its items. Each item gets those free names plus its own, so its selector can keep
		/// showing the current value. Example: with permitted {A, B, C} and a group holding A, the
		/// group list is {B, C} and A's list is {B, C, A}.
		/// </summary>
		public void SetEnableNameList()
		{
			foreach (FieldsGroup outField in FieldsArr)
			{
				// A copy, so the removals do not change the cached PermittedNameEnum.
				List<VarNameEnum> enableNameEnums = new List<VarNameEnum>(PermittedNameEnum);
				foreach (BaseItem inItem in outField.Vars)
				{
					enableNameEnums.Remove(inItem.EnumName);
				}
				outField.EnableNameList = enableNameEnums;

				foreach (BaseItem inItem in outField.Vars)
				{
					inItem.ItemEnableNameList = new List<VarNameEnum>(enableNameEnums);
					inItem.ItemEnableNameList.Add(inItem.EnumName);
				}
			}

			// Needs a GetSortedDisplay handler; the returned list becomes DisplayFields.
			List<BaseItem> resultList = GetSortedDisplay();
			DisplayFields = resultList;
		}

		/// <summary>
		/// Removes the newly chosen name from the group's free list and returns the item's current
		/// name to it. It must therefore run while _item.EnumName still holds the old name. A
		/// missing group gives a NullReferenceException from FirstOrDefault.
		/// </summary>
		public void ChangeEnableNameList(BaseItem _item, VarNameEnum _newValue)
		{
			FieldsArr.Where(a => a.FieldsType == _item.FieldsCallTypeModel).FirstOrDefault().EnableNameList.RemoveAll(i => i == _newValue);
			FieldsArr.Where(a => a.FieldsType == _item.FieldsCallTypeModel).FirstOrDefault().EnableNameList.Add(_item.EnumName);
		}

		private List<VarNameEnum> SortNameEnumList(List<VarNameEnum> _enumList)
		{
			List<string> stringList = (List<string>) Convert(_enumList);

			return new List<VarNameEnum>((List<VarNameEnum>)ConvertBack(stringList));
		}

		/// <summary>
		/// Links each item's Var back to the item that owns it; an item whose Var is null makes
		/// this throw.
		/// </summary>
		public void SetParentBaseItems()
		{
			foreach (var group in FieldsArr)
			{
				foreach (var var in group.Vars)
				{
					var.Var.ParentBaseItem = var;
				}
			}
		}

		#endregion Temp Methods

		#region Methods

		#region Test methods

		#region TestParse

		/// <summary>
		/// Returns true when there is nothing to test (not loaded or the sample is empty). Returns
		/// false when the parse fails or the direction cannot be set, and otherwise returns
		/// SetDirection's result.
		/// </summary>
		public bool TestParse()
	    {
		    //Valitation must be in different private methods
		    //return values: true - all right, false - call part didn't find

			if (IsLoaded && TestPackage.Length != 0)
		    {
				//create new Parser
				m_parser = new SmdrParser(this);
				string parseTestPackage= TestPackage;

				#region Correct testpackage string

				if (PackageLength != null && m_type == ParserTypeEnum.FixedPosition)
				{
					//resize string if necessary
					parseTestPackage = TestPackage.Length >= PackageLength ? TestPackage.Substring(0, PackageLength.Value) : TestPackage + new string(' ', PackageLength.Value - TestPackage.Length);
				}

				#endregion Correct testpackage string

				#region Validation

				List<BaseItem> notValidList = new List<BaseItem>();
				// Flagged items stay swapped out of FieldsArr until ReturnNotValid.
				// notValidIndexes runs parallel to notValidList: entry i is the original slot of
				// item i.
				var notValidIndexes = PreParseValidation(parseTestPackage, out notValidList);

				#endregion Validation section

				#region Parse

				// Only these three exception types are turned into a null result; any other
				// exception propagates out of TestParse.
				try
				{
					m_parseResult = Parser.Parse(new ArrivedString(parseTestPackage));
				}
				catch (InvalidSmdrFormatException)
				{
					m_parseResult = null;
				}
				catch (InvalidSmdrLengthException)
				{
					m_parseResult = null;
				}
				catch (SmdrParserException)
				{
					m_parseResult = null;
				}

				#endregion Parse section

				#region filling result

				// Cleared first so values from a previous sample do not linger on items the new
				// parse leaves unset.
				foreach (var item in DisplayFields)
				{
					item.Result = "";
				}

				if (HighLightItemInTestPackage != null)
				{
					HighLightItemInTestPackage();
				}
				if (m_parseResult != null)
				{
					foreach (var item in DisplayFields)
					{
						// When the date is not taken from the text, EndDate and EndTime are shown
						// with the DateFromNow note and skip the validity check.
						if (!GetDateFromText)
						{
							if ((item.EnumName == VarNameEnum.EndDate || item.EnumName == VarNameEnum.EndTime))
							{
								item.Result = string.Format("{0} ({1})",
								                            FillResultValue(item, m_parseResult),
								                            ResourcesEnum.DateFromNow);
								continue;
							}
						}
						if (!notValidList.Exists(i => i.EnumName == item.EnumName && i.FieldCallTypeXaml == item.FieldCallTypeXaml))
						{
							// Only items in the Common group or the group matching the parsed
							// direction are filled. For example, an Outcoming result fills Common
							// and Outgoing items and leaves Income items empty.
							if ((item.FieldsCallTypeModel == FieldsTypeEnum.Common) || item.FieldsCallTypeModel == ParserDirectionConverter(m_parseResult.CallPartType))
							{
								item.Result = FillResultValue(item, m_parseResult);
							}
						}
					}
					foreach (var item in notValidList)
					{
						if (!GetDateFromText)
						{
							if ((item.EnumName == VarNameEnum.EndDate || item.EnumName == VarNameEnum.EndTime))
							{
								item.Result = string.Format("{0} ({1})",
														FillResultValue(item, m_parseResult),
														ResourcesEnum.DateFromNow);
								continue;
							}
						}
						// A negative-position item shows its value followed by the error text.
						if (item.WrongCondition == ParserError.InfoField)
						{
							item.Result = string.Format("{0} ({1})", FillResultValue(item, m_parseResult),
														item.WrongCondition.ConvertError());
						}
						else
						{
							// Puts the flagged item instance into DisplayFields in place of its
							// matching entry, so the view shows its error. First throws if no
							// entry matches. The Common Direction item is exempt.
							if (item.EnumName != VarNameEnum.Direction || item.FieldCallTypeXaml != FieldsTypeEnum.Common)
							{
								//обновление самого элемента в списке ошибок. заменой найденного элемента в DisplayFields на 
								//новый элемент с пометкой "не верен" для поля direction
								DisplayFields[DisplayFields.IndexOf(
									DisplayFields.First(i => i.EnumName == item.EnumName && i.FieldCallTypeXaml == item.FieldCallTypeXaml))] = item;
							}

							// Errors are shown only on items that apply to this call: Common, the
							// parsed direction, or Direction items. Other flagged items are
							// blanked and their error reset.
							if (item.FieldsCallTypeModel != FieldsTypeEnum.Info)
							{
								if ((item.FieldCallTypeXaml == FieldsTypeEnum.Common) || item.FieldCallTypeXaml == ParserDirectionConverter(m_parseResult.CallPartType) || item.EnumName == VarNameEnum.Direction)
								{
									item.Result = item.WrongCondition.ConvertError();
									continue;
								}
							}
							item.Result = "";
							item.WrongCondition = ParserError.Empty;
						}
					}
					// Restores the real items before SetDirection searches FieldsArr for the
					// Direction item.
					ReturnNotValid(notValidList, notValidIndexes);

					return SetDirection(m_parseResult.CallPartType);
				}
				else
				{
					// On a failed parse the items are restored, errors are cleared from the
					// display list, and false signals that no call part was found.
					ReturnNotValid(notValidList, notValidIndexes);
					ClearWrongConditions();
					return false;
				}

				#endregion
			}
		    else
		    {
			    // With nothing to test, leftover error marks are cleared and the result counts as
			    // success.
			    ClearWrongConditions();
			    return true;
		    }
	    }

		#endregion

		/// <summary>
		/// Runs the position, length, time and empty-direction checks, then a trial parse of each
		/// remaining item. After each stage, flagged items whose EnumName is not Empty are swapped
		/// out of FieldsArr, so later stages do not see them. Items and indexes are appended in the
		/// same order, so ReturnNotValid can pair them by position.
		/// </summary>
		private List<int> PreParseValidation(string _smdrString, out List<BaseItem> _notValid)
		{
			_notValid = new List<BaseItem>();

			#region Position

			_notValid = PositionValidation();
			_notValid.RemoveAll(i => i.EnumName == VarNameEnum.Empty);
			var indexNotValid = RemoveNotValid(_notValid);

			#endregion Position

			#region Length

			var length = LengthValidation();
			length.RemoveAll(i => i.EnumName == VarNameEnum.Empty);
			_notValid.AddRange(length);

			indexNotValid.AddRange(RemoveNotValid(length));

			#endregion Length

			#region Time

			List<BaseItem> timeValidation = TimeValidation();
			timeValidation.RemoveAll(i => i.EnumName == VarNameEnum.Empty);
			indexNotValid.AddRange(RemoveNotValid(timeValidation));
			_notValid.AddRange(timeValidation);

			#endregion Time

			#region EmptyDirection

			List<BaseItem> emptyDirectionValidation = EmptyDirectionValidation();
			emptyDirectionValidation.RemoveAll(i => i.EnumName == VarNameEnum.Empty);
			indexNotValid.AddRange(RemoveNotValid(emptyDirectionValidation));
			_notValid.AddRange(emptyDirectionValidation);

			#endregion EmptyDirection

			// The final stage runs the parser on each remaining item against the sample; any
			// exception marks the item UnknownError.
			SmdrParser parser = new SmdrParser(this);
			List<BaseItem> parseFailed = new List<BaseItem>();
			foreach (var item in FieldsArr.SelectMany(a => a.Vars).Where(v => v.EnumName != VarNameEnum.Empty))
			{
				// Only items still in FieldsArr are reset, so errors set by earlier stages stay on
				// the swapped-out items.
				item.WrongCondition = ParserError.Empty;
				try
				{
					if (item is FixedPositionItem)
					{
						parser.ParseFixedPositionItems(_smdrString, item as FixedPositionItem, 0);
					}
					else
					{
						parser.ParseDelimitedItems(_smdrString, item as DelimitedItem);
					}
				}
				catch
				{
					item.WrongCondition = ParserError.UnknownError;
					parseFailed.Add(item);
				}
			}
			indexNotValid.AddRange(RemoveNotValid(parseFailed));
			_notValid.AddRange(parseFailed);

			return indexNotValid;
		} 

		#region Position

		/// <summary>
		/// A negative Position marks the item with InfoField.
		/// </summary>
		private List<BaseItem> PositionValidation()
		{
			List<BaseItem> notValid = new List<BaseItem>();
			foreach (FieldsGroup group in FieldsArr)
			{
				foreach (BaseItem item in group.Vars)
				{
					if (item.Position < 0)
					{
						item.WrongCondition = ParserError.InfoField;
						notValid.Add(item);
					}
				}
			}
			return notValid;
		}

		#endregion

		#region Length

		/// <summary>
		/// Items that are neither FixedPositionItem nor DelimitedItem are never flagged here.
		/// </summary>
		private List<BaseItem> LengthValidation()
		{
			List<BaseItem> notValid = new List<BaseItem>();
			foreach (FieldsGroup group in FieldsArr)
			{
				foreach (BaseItem item in group.Vars)
				{
					if (item is FixedPositionItem)
					{
						if (!LengthValidation(item as FixedPositionItem))
						{
							notValid.Add(item);
						}
					}
					else if (item is DelimitedItem)
					{
						if (!LengthValidation(item as DelimitedItem))
						{
							notValid.Add(item);
						}
					}
				}
			}
			return notValid;
		}

		/// <summary>
		/// Overwrites each item's slot with a new BaseItem instead of removing it, so group sizes
		/// and the other recorded indexes stay valid. An item missing from its group gives IndexOf
		/// -1, and the indexer then throws.
		/// </summary>
		private List<int> RemoveNotValid(List<BaseItem> _notValid)
		{
			List<int> removedIndexes = new List<int>();
			foreach (BaseItem item in _notValid)
			{
				FieldsGroup group = FieldsArr.First(g => g.FieldsType == item.FieldsCallTypeModel);
				removedIndexes.Add(group.Vars.IndexOf(item));
				group.Vars[group.Vars.IndexOf(item)] = new BaseItem(); //временно заменяется пустышкой
			}
			return removedIndexes;
		}

		private void ReturnNotValid(List<BaseItem> _notValid, List<int> _indexNotValid)
		{
			foreach (BaseItem item in _notValid)
			{
				FieldsGroup group = FieldsArr.First(g => g.FieldsType == item.FieldsCallTypeModel);
				// IndexOf finds the first occurrence, which works because an item is swapped out
				// once and so appears once in _notValid.
				int index = _notValid.IndexOf(item);
				group.Vars[_indexNotValid[index]] = item;
			}
		}

		/// <summary>
		/// Maps the item's name to the matching TalkPart value as display text. Direction yields
		/// empty text because SetDirection fills that item.
		/// </summary>
		private string FillResultValue(BaseItem _fillingItem, TalkPart _parseResult)
		{
			switch (_fillingItem.EnumName)
			{
				case (VarNameEnum.Direction):
					{
						return string.Empty;
					}
				// A duration of one day or more gets the day count prefixed, because the
				// DurationTime format is applied after it.
				case (VarNameEnum.Duration):
					{
						if(_parseResult.SpeechLength.Days == 0)
							return _parseResult.SpeechLength.ToString(ResourcesEnum.DurationTime);
						else
							return string.Format("{0} д {1}", _parseResult.SpeechLength.Days, _parseResult.SpeechLength.ToString(ResourcesEnum.DurationTime));
					}
				case (VarNameEnum.EndDate):
					{
						return _parseResult.EndTime.ToLongDateString();
					}
				case (VarNameEnum.StartDate):
					{
						return _parseResult.StartTime.ToLongDateString();
					}
				case (VarNameEnum.EndTime):
					{
						return _parseResult.EndTime.ToLongTimeString();
					}
				case (VarNameEnum.StartTime):
					{
						return _parseResult.StartTime.ToLongTimeString();
					}
				case (VarNameEnum.IternalLine):
					{
						return _parseResult.InternalLine;
					}
				case (VarNameEnum.FarNumber):
					{
						return _parseResult.FarNum;
					}
				case (VarNameEnum.NearNumber):
					{
						return _parseResult.NearNum;
					}
				case (VarNameEnum.Collection):
					{
						return "ToDo";
					}
				case (VarNameEnum.Transfer):
					{
						return "ToDo";
					}
				case (VarNameEnum.PositionShift):
					{
						return "toDo";
					}
				case (VarNameEnum.TotalDuration):
					{
						return "Whats Difrence?";
					}
				case (VarNameEnum.Empty):
					{
						return string.Empty;
					}
				default:
					{
						return "";
					}
			}
		}

		/// <summary>
		/// Checks against the unpadded sample. With length 10: Position 10 gives WrongPosition (11
		/// &gt; 10); Position 7 with Length 4 gives WrongLength (11 &gt; 10); Position 6 with
		/// Length 4 passes.
		/// </summary>
		private bool LengthValidation(FixedPositionItem _item)
		{
			int packageLength = TestPackage.Length;
			if ((_item.Position + 1) > packageLength)
			{
				_item.WrongCondition = ParserError.WrongPosition;
				return false;
			}
			else if ((_item.Position + _item.Length) > packageLength)
			{
				_item.WrongCondition = ParserError.WrongLength;
				return false;
			}
			return true;
		}

		/// <summary>
		/// With no separator in the sample, only Position 0 (the whole sample as one field) is
		/// accepted.
		/// </summary>
		private bool LengthValidation(DelimitedItem _item)
		{
			int separatorCount = Regex.Matches(TestPackage, Regex.Escape(_item.Separator)).Count;
			if (separatorCount == 0 && _item.Position == 0)
			{
				return true;
			}

			// Reversing both strings turns "does the sample end with the separator" into a match
			// at index 0.
			char[] separatorChars = _item.Separator.ToCharArray();
			char[] packageChars = TestPackage.ToCharArray();
			Array.Reverse(separatorChars);
			Array.Reverse(packageChars);
			var testString = new string(packageChars);
			var separatorString = new string(separatorChars);
			var result = Regex.Match(testString, Regex.Escape(separatorString));
			if (result.Success && result.Index == 0)
			{
				// A trailing separator adds no field: "a;b;" has count 2 and allows positions 0
				// and 1.
				if (_item.Position < separatorCount)
				{
					return true;
				}
				else
				{
					_item.WrongCondition = ParserError.WrongPosition;
					return false;
				}
			}
			else if (result.Success)
			{
				// Without a trailing separator there is one more field than separators: "a;b;c"
				// has count 2 and allows positions 0 to 2.
				if (_item.Position <= separatorCount)
				{
					return true;
				}
				else
				{
					_item.WrongCondition = ParserError.WrongPosition;
					return false;
				}
			}
			_item.WrongCondition = ParserError.WrongPosition;
			return false;
		}

		#endregion

		#region Time

		/// <summary>
		/// Skipped entirely for a null or whitespace sample. Only items whose name IsTime are
		/// checked, and a failure marks WrongFormat.
		/// </summary>
		private List<BaseItem> TimeValidation()
		{
			List<BaseItem> notValid = new List<BaseItem>();
			if (string.IsNullOrWhiteSpace(TestPackage))
			{
				return notValid;
			}

			foreach (FieldsGroup group in FieldsArr)
			{
				foreach (BaseItem item in group.Vars)
				{
					if (item.EnumName.IsTime())
					{
						if (item is FixedPositionItem)
						{
							if (!TimeValidation(item as FixedPositionItem))
							{
								item.WrongCondition = ParserError.WrongFormat;
								notValid.Add(item);
							}
						}
						else
						{
							if (!TimeValidation(item as DelimitedItem))
							{
								item.WrongCondition = ParserError.WrongFormat;
								notValid.Add(item);
							}
						}
					}
				}
			}
			return notValid;
		}

		private bool TimeValidation(FixedPositionItem _item)
		{
			// The position and length stages already swapped out items whose span falls outside
			// the sample, so this Substring stays in range.
			var value = TestPackage.Substring(_item.Position, _item.Length);
			var format = _item.Var.Format;
			DateTime result = new DateTime();
			// The ParserHelper steps adjust both format and value in place, in this order, before
			// the parse attempt.
			ParserHelper.SkipCharsBeforeParse(ref format, ref value);
			ParserHelper.MultiplyDateTimeValue(ref format, ref value);
			ParserHelper.HourFix(ref format, ref value);
			try
			{
				return value.TryParseFormated(format, out result);
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool TimeValidation(DelimitedItem _item)
		{
			var format = _item.Var.Format;
			string value;
			// StringSplitOptions.None keeps empty fields, so positions line up with the separator
			// counting in LengthValidation.
			string[] testValues = TestPackage.Split(new[] { _item.Separator }, StringSplitOptions.None);
			if (testValues.Length > 0 && (testValues.Length - 1 >= _item.Position))
			{
				value = testValues[_item.Position];
			}
			else
			{
				return false;
			}
			DateTime result = new DateTime();
			ParserHelper.SkipCharsBeforeParse(ref format, ref value);
			ParserHelper.MultiplyDateTimeValue(ref format, ref value);
			ParserHelper.HourFix(ref format, ref value);
			try
			{
				// A value as long as the format, or a format made only of IntegerSecondsTag
				// characters, is parsed directly.
				if (value.Length == format.Length || (format.Contains(ParserHelper.IntegerSecondsTag) && format.Count(c => c == ParserHelper.IntegerSecondsTag) == format.Length))
				{
					return value.TryParseFormated(format, out result);
				}

				// A longer value is scanned with a format-length window, and the first window that
				// parses wins. A 7-character value with a 5-character format tries offsets 0, 1
				// and 2. A shorter value fails.
				if (value.Length > format.Length)
				{
					for (int i = 0; i <= value.Length - format.Length; i++)
					{
						var window = value.Substring(i, format.Length);
						if (window.TryParseFormated(format, out result))
						{
							return true;
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return false;
		}

		#endregion

		#region Empty direction

		/// <summary>
		/// Always returns an empty list, so this stage flags nothing.
		/// </summary>
		private List<BaseItem> EmptyDirectionValidation()
		{
			List<BaseItem> notValid = new List<BaseItem>();
			return notValid;
		}

		#endregion

		#endregion

		#region Result methods

		#region ParserDirectionConverter

		/// <summary>
		/// Incoming maps to Income and Outcoming to Outgoing; every other value maps to Info, which
		/// callers treat as "no direction".
		/// </summary>
		public static FieldsTypeEnum ParserDirectionConverter(CallPartTypeEnum _direction)
		{
			switch (_direction)
			{
				case (CallPartTypeEnum.Incoming):
					{
						return FieldsTypeEnum.Income;
					}
				case (CallPartTypeEnum.Outcoming):
					{
						return FieldsTypeEnum.Outgoing;
					}
				default:
					{
						return FieldsTypeEnum.Info;
					}
			}
		}

		#endregion

		/// <summary>
		/// Writes the direction label into the Direction item of the matching group. It returns
		/// false for an unknown direction or an item in error. First throws if that group has no
		/// Direction item.
		/// </summary>
		private bool SetDirection(CallPartTypeEnum _parserDirection)
		{
			FieldsTypeEnum direction = ParserDirectionConverter(_parserDirection);
			if (direction == FieldsTypeEnum.Info)
			{
				return false;
			}

			FieldsGroup directionFieldsGroup = FieldsArr.First(i => i.FieldsType == direction);
			BaseItem directionItem = directionFieldsGroup.Vars.First(i => i.EnumName == VarNameEnum.Direction);
			if (!directionItem.IsError)
			{
				directionItem.Result = DirectionConvert(direction);
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Resets only the DisplayFields entries, not every item in FieldsArr.
		/// </summary>
		private void ClearWrongConditions()
		{
			foreach (BaseItem item in DisplayFields)
			{
				item.WrongCondition = ParserError.Empty;
			}
		}

		#endregion

		#region Convert methods

		/// <summary>
		/// Maps a name to its resource label with colons removed, and Empty to the Choose prompt.
		/// An unlisted value yields null.
		/// </summary>
		public object Convert(object value)
		{
			if (value is VarNameEnum)
			{
				switch ((VarNameEnum)value)
				{
					case (VarNameEnum.Direction):
						{
							return ResourcesEnum.Direction.Replace(":", "");
						}
					case (VarNameEnum.Duration):
						{
							return ResourcesEnum.Duration.Replace(":", "");
						}
					case (VarNameEnum.EndDate):
						{
							return ResourcesEnum.EndDate.Replace(":", "");
						}
					case (VarNameEnum.StartDate):
						{
							return ResourcesEnum.StartDate.Replace(":", "");
						}
					case (VarNameEnum.EndTime):
						{
							return ResourcesEnum.EndTime.Replace(":", "");
						}
					case (VarNameEnum.StartTime):
						{
							return ResourcesEnum.StartTime.Replace(":", "");
						}
					case (VarNameEnum.IternalLine):
						{
							return ResourcesEnum.IternalLine.Replace(":", "");
						}
					case (VarNameEnum.FarNumber):
						{
							return ResourcesEnum.FarNumber.Replace(":", "");
						}
					case (VarNameEnum.NearNumber):
						{
							return ResourcesEnum.NearNumber.Replace(":", "");
						}
					case (VarNameEnum.Collection):
						{
							return ResourcesEnum.Collection.Replace(":", "");
						}
					case (VarNameEnum.Transfer):
						{
							return ResourcesEnum.Transfer.Replace(":", "");
						}
					case (VarNameEnum.PositionShift):
						{
							return ResourcesEnum.PositionShift.Replace(":", "");
						}
					case (VarNameEnum.TotalDuration):
						{
							return ResourcesEnum.TotalDuration.Replace(":", "");
						}
					case (VarNameEnum.Empty):
						{
							return ResourcesEnum.Choose;
						}
					default:
						{
							return null;
						}
				}
			}

			// A list is converted item by item, so an unlisted name puts a null into the result.
			if (value is List<VarNameEnum>)
			{
				List<string> result = new List<string>();
				foreach (VarNameEnum item in (List<VarNameEnum>) value)
				{
					result.Add((string)Convert(item));
				}
				return result;
			}

			return null;
		}

		/// <summary>
		/// Compares the label against each colon-stripped resource in turn, and the first match
		/// wins. A label matching nothing comes back as Empty, the same as the Choose prompt.
		/// </summary>
		public object ConvertBack(object value)
		{
			if (value is string)
			{
				string label = (string) value;
				if (label.Equals(ResourcesEnum.Direction.Replace(":", "")))
				{
					return VarNameEnum.Direction;
				}

				if (label.Equals(ResourcesEnum.Duration.Replace(":", "")))
				{
					return VarNameEnum.Duration;
				}

				if (label.Equals(ResourcesEnum.EndDate.Replace(":", "")))
				{
					return VarNameEnum.EndDate;
				}

				if (label.Equals(ResourcesEnum.StartDate.Replace(":", "")))
				{
					return VarNameEnum.StartDate;
				}

				if (label.Equals(ResourcesEnum.EndTime.Replace(":", "")))
				{
					return VarNameEnum.EndTime;
				}

				if (label.Equals(ResourcesEnum.StartTime.Replace(":", "")))
				{
					return VarNameEnum.StartTime;
				}

				if (label.Equals(ResourcesEnum.IternalLine.Replace(":", "")))
				{
					return VarNameEnum.IternalLine;
				}

				if (label.Equals(ResourcesEnum.FarNumber.Replace(":", "")))
				{
					return VarNameEnum.FarNumber;
				}

				if (label.Equals(ResourcesEnum.NearNumber.Replace(":", "")))
				{
					return VarNameEnum.NearNumber;
				}

				if (label.Equals(ResourcesEnum.Collection.Replace(":", "")))
				{
					return VarNameEnum.Collection;
				}

				if (label.Equals(ResourcesEnum.TotalDuration.Replace(":", "")))
				{
					return VarNameEnum.TotalDuration;
				}

				if (label.Equals(ResourcesEnum.Transfer.Replace(":", "")))
				{
					return VarNameEnum.Transfer;
				}

				if (label.Equals(ResourcesEnum.PositionShift.Replace(":", "")))
				{
					return VarNameEnum.PositionShift;
				}

				if (label.Equals(ResourcesEnum.Choose))
				{
					return VarNameEnum.Empty;
				}
				else
				{
					return VarNameEnum.Empty;
				}
			}

			// A list is converted item by item through the string branch.
			if (value is List<string>)
			{
				List<VarNameEnum> result = new List<VarNameEnum>();
				foreach (string item in ((List<string>) value))
				{
					result.Add((VarNameEnum)ConvertBack(item));
				}
				return result;
			}

			return null;
		}

		/// <summary>
		/// Supplies the localized label that SetDirection writes as the Direction item's Result;
		/// unlisted values give null.
		/// </summary>
		public string DirectionConvert(FieldsTypeEnum _callType)
		{
			switch (_callType)
			{
				case (FieldsTypeEnum.Common):
					{
						return ResourcesEnum.Common;
					}
				case (FieldsTypeEnum.Income):
					{
						return ResourcesEnum.Income;
					}
				case (FieldsTypeEnum.Outgoing):
					{
						return ResourcesEnum.Outgoing;
					}
				case (FieldsTypeEnum.Info):
					{
						return ResourcesEnum.Info;
					}
				default:
					{
						return null;
					}
			}
		}

        #endregion

		#endregion
	}
}
