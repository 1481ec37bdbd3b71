/*
 * Models one parsed field of a record layout: its name, 0-based position, length, separator,
 * required flag, the group type it belongs to, and a Var holding type, format, multiplier and
 * value. Each item keeps a back-reference to its parent SmdrData. Every setter whose name ends in
 * Xaml pushes the change to that parent (moving the item between groups, refreshing name lists, or
 * syncing the Direction position or length) and then calls TestParse so the parent parses again.
 * The serialized counterparts store values without touching the parent or running a parse, so
 * loading from XML triggers no parent work. ConvertItem and Clone rebuild an item from these
 * values, and EqualsTo compares a subset of them.
 */
namespace SmdrParserPlugin.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    using SmdrParserPlugin.Helpers;

    /// <summary>
    /// XmlType names the element var, and the XmlInclude entries let XmlSerializer write and read
    /// DelimitedItem and FixedPositionItem instances wherever a BaseItem is declared, such as
    /// FieldsGroup.Vars.
    /// </summary>
    [XmlType("var")]
    [Serializable]
    [XmlInclude(typeof(DelimitedItem))]
    [XmlInclude(typeof(FixedPositionItem))]
    public class BaseItem : BaseNotifier
    {
        #region Public Fields

        /// <summary>
        /// Default separator for new items and for ConvertItem to the delimited form. It is public
        /// and mutable, and each instance copies it when it is constructed, so changing it affects
        /// only items created afterwards.
        /// </summary>
        public static string SEPARATOR = ",";

        #endregion

        /// <summary>
        /// Per-item separator behind Separator and SeparatorXaml; subclass constructors assign it
        /// directly.
        /// </summary>
        protected string separator = SEPARATOR;

        #region Fields

        /// <summary>
        /// List returned by ItemEnableNameList; it starts empty and is replaced only through that
        /// property's setter.
        /// </summary>
        private List<VarNameEnum> m_enableNameList = new List<VarNameEnum>();

        /// <summary>
        /// Starts at 1 and is protected, so DelimitedItem constructors set it directly rather than
        /// through the Length setters.
        /// </summary>
        protected int m_length = 1;
        /// <summary>
        /// 0-based start; PositionXaml shows it 1-based.
        /// </summary>
        private int m_pos;
        private bool m_isNeed;
        private VarNameEnum m_name;

        private Var m_var;
        private FieldsTypeEnum m_fieldCallType;
        private SmdrData m_parentSmdr;
        private string m_result;
        private ParserError m_wrongCondition;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Gives the item an empty Var linked back to it, so Var is non-null until it is replaced
        /// through the Var setter.
        /// </summary>
        public BaseItem()
        {
            this.m_var = new Var { ParentBaseItem = this };
        }

        /// <summary>
        /// Chains to the parameterless constructor for a fresh Var; the item has no parent,
        /// position 0 and length 1.
        /// </summary>
        public BaseItem(VarNameEnum _name, bool _isNeed = false) : this()
        {
            this.m_name = _name;
            this.m_isNeed = _isNeed;

            this.m_var.ParentBaseItem = this;
        }

        /// <summary>
        /// Like the previous constructor, but it also attaches the parent without notifying it or
        /// calling TestParse.
        /// </summary>
        public BaseItem(VarNameEnum _name, SmdrData _smdr, bool _isNeed = false) : this()
        {
            this.m_name = _name;
            this.m_isNeed = _isNeed;
            this.m_parentSmdr = _smdr;

            this.m_var.ParentBaseItem = this;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor; it builds its own Var from the type
        /// arguments, and the Clone methods and the longer subclass constructors reach it.
        /// </summary>
        public BaseItem(
            VarNameEnum _name,
            int _pos,
            ValTypeEnum _valType,
            FieldsTypeEnum _fieldCallType = FieldsTypeEnum.Common,
            SmdrData _parentSmdr = null,
            bool _isNeed = false,
            string _format = "",
            int? _multiplier = null,
            string _value = null)
        {
            this.m_name = _name;
            this.m_pos = _pos;
            this.m_isNeed = _isNeed;

            // For coll the format and multiplier arguments are dropped and the Var gets an empty
            // format, so cloning a coll item keeps its Value but loses its multiplier.
            if (_valType != ValTypeEnum.coll)
            {
                this.m_var = new Var(_valType, _format, _multiplier);
            }
            else
            {
                this.m_var = new Var(ValTypeEnum.coll, "");
            }

            this.m_fieldCallType = _fieldCallType;
            this.m_parentSmdr = _parentSmdr;

            // The Var is linked to this item before its Value is assigned.
            this.m_var.ParentBaseItem = this;
            this.m_var.Value = _value;
        }

        #endregion

        #region Properties

        // ReSharper disable once ConvertPropertyToExpressionBody
        [XmlIgnore]
        public SmdrData ParentSmdr
        {
            get
            {
                return this.m_parentSmdr;
            }

            set
            {
                this.m_parentSmdr = value;
            }
        }

        /// <summary>
        /// True for every listed error kind except Empty; any ParserError value not named in the
        /// switch also falls through to false.
        /// </summary>
        [XmlIgnore]
        public bool IsError
        {
            get
            {
                switch (this.m_wrongCondition)
                {
                    case ParserError.Empty:
                        return false;
                    case ParserError.WrongLength:
                        return true;
                    case ParserError.WrongPosition:
                        return true;
                    case ParserError.EmptyDirection:
                        return true;
                    case ParserError.WrongFormat:
                        return true;
                    case ParserError.UnknownError:
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Editable only for names that TimeConverter.IsTime accepts and for Direction; every other
        /// name gives false.
        /// </summary>
        [XmlIgnore]
        public bool IsEditable
        {
            get
            {
                if (!TimeConverter.IsTime(this.EnumName) && this.EnumName != VarNameEnum.Direction)
                {
                    return false;
                }

                return true;
            }
        }

        [XmlIgnore]
        public bool IsDirection
        {
            get
            {
                if (this.EnumName != VarNameEnum.Direction)
                {
                    return false;
                }

                return true;
            }
        }

        [XmlIgnore]
        public FieldsTypeEnum FieldCallTypeXaml
        {
            get
            {
                return this.m_fieldCallType;
            }

            set
            {
                // Runs only with a parent and an actual change: MoveItem is called while
                // m_fieldCallType still holds the old type, then the new type is stored and the
                // parent's SetEnableNameList runs. Without a parent the value is not stored at
                // all, yet TestParse and the notifications still run.
                if ((this.m_parentSmdr != null) && (value != this.m_fieldCallType))
                {
                    ParentSmdr.MoveItem(this, value);

                    this.m_fieldCallType = value;

                    m_parentSmdr.SetEnableNameList();
                }

                this.TestParse();

                // FieldTypeSort is re-announced because it begins with the type's display string.
                this.NotifyPropertyChanged("FieldCallTypeXaml");
                this.NotifyPropertyChanged("FieldTypeSort");
            }
        }

        /// <summary>
        /// Exactly the inverse of IsDirection.
        /// </summary>
        [XmlIgnore]
        public bool IsComboboxEnable
        {
            get
            {
                if (this.EnumName == VarNameEnum.Direction)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Collects each group type from ParserHelper.ModelType whose group in the parent has no
        /// var with this item's name, then adds the current type and sorts by enum value. For
        /// example, if Outgoing already holds a var with this name, Outgoing is left out. It needs
        /// a parent and a group for every ModelType entry, or First throws.
        /// </summary>
        [XmlIgnore]
        public List<FieldsTypeEnum> EnableDirectionList
        {
            get
            {
                var retList = new List<FieldsTypeEnum>();
                foreach (var _type in ParserHelper.ModelType)
                {
                    if (!this.m_parentSmdr.FieldsArr.First(a => a.FieldsType == _type).Vars.Exists(
                        // ReSharper disable once ConvertToLambdaExpression
                        i =>
                        {
                            return i.m_name == this.m_name;
                        }))
                    {
                        retList.Add(_type);
                    }
                }

                retList.Add(this.m_fieldCallType);
                retList.Sort();

                return retList;
            }
        }

        /// <summary>
        /// Without a parent, every FieldsTypeEnum value is returned.
        /// </summary>
        [XmlIgnore]
        public List<FieldsTypeEnum> PermittedDirectionList
        {
            get
            {
                if (m_parentSmdr != null)
                {
                    return this.m_parentSmdr.PermittedDirectionList;
                }

                return new List<FieldsTypeEnum>((FieldsTypeEnum[])Enum.GetValues(typeof(FieldsTypeEnum)));
            }
        }

        [XmlIgnore]
        public string FieldNameSort
        {
            get
            {
                return ParserHelper.NameEnumConverter(this.m_name);
            }
        }

        /// <summary>
        /// Joins the type's display string and the display name, so sorting on it groups by type
        /// first. For a type that TypeEnumConverter does not map, it returns null, and the joined
        /// string is just the name.
        /// </summary>
        [XmlIgnore]
        public string FieldTypeSort
        {
            get
            {
                return this.TypeEnumConverter() + ParserHelper.NameEnumConverter(this.m_name);
            }
        }

        /// <summary>
        /// Raw access to the group type: unlike FieldCallTypeXaml, it moves nothing, sends no
        /// notification and runs no parse. ConvertItem and Clone read it.
        /// </summary>
        [XmlIgnore]
        public FieldsTypeEnum FieldsCallTypeModel
        {
            get
            {
                return this.m_fieldCallType;
            }

            set
            {
                this.m_fieldCallType = value;
            }
        }

        [XmlIgnore]
        public string Result
        {
            get
            {
                return this.m_result;
            }

            set
            {
                this.m_result = value;
                this.NotifyPropertyChanged("Result");
            }
        }

        /// <summary>
        /// Setting it announces IsError, which is computed from this value.
        /// </summary>
        [XmlIgnore]
        public ParserError WrongCondition
        {
            get
            {
                return this.m_wrongCondition;
            }

            set
            {
                this.m_wrongCondition = value;
                this.NotifyPropertyChanged("IsError");
            }
        }

        /// <summary>
        /// Each read sorts the stored list in place by display name and returns that same instance,
        /// so callers share it and can change it.
        /// </summary>
        [XmlIgnore]
        public List<VarNameEnum> ItemEnableNameList
        {
            get
            {
                this.m_enableNameList.Sort(
                    (a, b) => string.Compare(
                        ParserHelper.NameEnumConverter(a),
                        ParserHelper.NameEnumConverter(b)));

                return this.m_enableNameList;
            }

            set
            {
                this.m_enableNameList = value;
            }
        }

        /// <summary>
        /// Returns a copy of the parent's permitted names, with Empty added when this item is named
        /// Empty so that its current name is among them. Without a parent, it returns every
        /// VarNameEnum value.
        /// </summary>
        [XmlIgnore]
        public List<VarNameEnum> VarNameEnable
        {
            get
            {
                if (this.m_parentSmdr != null)
                {
                    var retList = new List<VarNameEnum>(this.m_parentSmdr.PermittedNameEnum);
                    if (this.m_name == VarNameEnum.Empty)
                    {
                        retList.Add(VarNameEnum.Empty);
                    }

                    return retList;
                }

                return new List<VarNameEnum>((VarNameEnum[])Enum.GetValues(typeof(VarNameEnum)));
            }
        }

        /// <summary>
        /// 1-based view of m_pos: setting 5 stores 4.
        /// </summary>
        [XmlIgnore]
        public int PositionXaml
        {
            get
            {
                return this.m_pos + 1;
            }

            set
            {
                this.m_pos = value - 1;

                // A Direction position is shared: every other Direction item in the parent's
                // DisplayFields and the Direction var of the Common group get the same 0-based
                // value. This path needs a parent and a Common group holding a Direction var, or
                // it throws.
                if (this.EnumName == VarNameEnum.Direction)
                {
                    foreach (var i in this.ParentSmdr.DisplayFields)
                    {
                        if (i.EnumName == VarNameEnum.Direction)
                        {
                            if (i != this)
                            {
                                i.Position = this.m_pos;
                                i.NotifyPropertyChanged("PositionXaml");
                            }
                        }
                    }

                    this.ParentSmdr.FieldsArr.First(a => a.FieldsType == FieldsTypeEnum.Common)
                        .Vars.First(a => a.EnumName == VarNameEnum.Direction).Position = this.m_pos;
                }

                this.NotifyPropertyChanged("PositionXaml");
                this.TestParse();
            }
        }

        /// <summary>
        /// Serialized length; the setter raises LengthXaml but neither syncs Direction nor runs a
        /// parse.
        /// </summary>
        [XmlAttribute("varLength")]
        public int Length
        {
            get
            {
                return this.m_length;
            }

            set
            {
                this.m_length = value;

                this.NotifyPropertyChanged("LengthXaml");
            }
        }

        [XmlIgnore]
        public int LengthXaml
        {
            get
            {
                return this.m_length;
            }
            set
            {
                this.m_length = value;

                // The Common group's Direction length becomes the largest Direction length among
                // the groups other than Common and Info; for example, Income 3 and Outgoing 5 give
                // Common 5. Because m_length is set first, this item's new length counts if it is
                // one of those vars. Each such group needs a Direction var and at least one such
                // group must exist, or First or Max throws.
                if (this.m_name == VarNameEnum.Direction)
                {
                   var itemList =
                       this.m_parentSmdr.FieldsArr.Where(
                           fields => fields.FieldsType != FieldsTypeEnum.Common && !(fields.FieldsType == FieldsTypeEnum.Info)).
                           Select(
                           fields =>
                           fields.Vars.First(
                               var =>
                               {
                                   return var.EnumName == VarNameEnum.Direction;
                               }).Length);
                    this.m_parentSmdr.FieldsArr.First(a => a.FieldsType == FieldsTypeEnum.Common).Vars.First(
                        var =>
                        {
                            return var.EnumName == VarNameEnum.Direction;
                        }).Length = itemList.Max();
                }

                this.TestParse();
                this.NotifyPropertyChanged("LengthXaml");
            }
        }

        /// <summary>
        /// Serialized separator; SeparatorXaml writes the same field and also triggers TestParse.
        /// </summary>
        [XmlAttribute("separator")]
        public string Separator
        {
            get
            {
                return this.separator;
            }
            set
            {
                this.separator = value;
            }
        }

        [XmlIgnore]
        public string SeparatorXaml
        {
            get
            {
                return this.separator;
            }
            set
            {
                this.separator = value;
                this.TestParse();
            }
        }

        [XmlAttribute("isNeed")]
        public bool IsNeed
        {
            get
            {
                return this.m_isNeed;
            }

            set
            {
                // For time names this forces the Var type to date on every set, whatever the new
                // flag value is.
                if (TimeConverter.IsTime(this.EnumName) && Var != null)
                {
                    this.Var.Type = ValTypeEnum.date;
                }

                this.m_isNeed = value;
            }
        }

        /// <summary>
        /// Serialized name; the setter only notifies and leaves the Var's type, its format and the
        /// parent untouched.
        /// </summary>
        [XmlAttribute("name")]
        public VarNameEnum EnumName
        {
            get
            {
                return this.m_name;
            }

            set
            {
                this.m_name = value;

                this.NotifyPropertyChanged("EnumNameXaml");
            }
        }

        [XmlIgnore]
        public VarNameEnum EnumNameXaml
        {
            get
            {
                return this.m_name;
            }

            set
            {
                this.m_name = value;

                // The parent refreshes its name lists after the new name is stored, so the lists
                // reflect it.
                if (this.ParentSmdr != null)
                {
                    this.ParentSmdr.SetEnableNameList();
                }

                // Renaming resets the Var: time names get the format that
                // ParserHelper.GetSuitFormat returns and the date type, while any other name gets
                // an empty format and the str type, which discards any earlier format.
                if (TimeConverter.IsTime(this.EnumName))
                {
                    this.Var.Format = ParserHelper.GetSuitFormat(this.m_name);
                    this.Var.Type = ValTypeEnum.date;
                }
                else
                {
                    this.Var.Format = string.Empty;
                    this.Var.Type = ValTypeEnum.str;
                }

                this.NotifyPropertyChanged("EnumNameXaml");
                this.TestParse();
            }
        }

        /// <summary>
        /// Raw 0-based position used for serialization; unlike PositionXaml it syncs nothing.
        /// </summary>
        [XmlAttribute("position")]
        public int Position
        {
            get
            {
                return this.m_pos;
            }
            set
            {
                this.m_pos = value;
            }
        }

        /// <summary>
        /// Serialized as the value element; replacing it does not set the new Var's ParentBaseItem.
        /// </summary>
        [XmlElement("value")]
        public Var Var
        {
            get
            {
                return this.m_var;
            }
            set
            {
                this.m_var = value;
                this.NotifyPropertyChanged("Var");
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The delimited form takes the static SEPARATOR, not this item's separator, while the
        /// fixed-position form keeps Separator. Without a Var, neither fallback passes the group
        /// type, parent or IsNeed, and the delimited one uses the str type.
        /// </summary>
        public virtual BaseItem ConvertItem(ParserTypeEnum _type)
        {
            if (_type == ParserTypeEnum.Delimited)
            {
                return this.Var != null
                           ? new DelimitedItem(
                                 this.EnumName,
                                 this.Position,
                                 SEPARATOR,
                                 this.Length,
                                 this.Var.Type,
                                 this.FieldsCallTypeModel,
                                 this.ParentSmdr,
                                 this.m_isNeed,
                                 this.Var.Format,
                                 this.Var.Multiplier,
                                 this.Var.Value)
                           : new DelimitedItem(
                                 this.EnumName,
                                 this.Position,
                                 SEPARATOR,
                                 this.Length,
                                 ValTypeEnum.str,
                                 null);
            }

            // Any type other than Delimited yields a FixedPositionItem.
            return this.Var != null
                       ? new FixedPositionItem(
                             this.EnumName,
                             this.Position,
                             this.Length,
                             this.Separator,
                             this.Var.Type,
                             this.FieldsCallTypeModel,
                             this.ParentSmdr,
                             this.m_isNeed,
                             this.Var.Format,
                             this.Var.Multiplier,
                             this.Var.Value)
                       : new FixedPositionItem(this.EnumName, this.Position, this.Length, this.Separator);
        }

        /// <summary>
        /// Returns a plain BaseItem that shares the parent reference and requires a non-null Var.
        /// The constructor takes no length or separator, so the clone has length 1 and the current
        /// SEPARATOR.
        /// </summary>
        public virtual BaseItem Clone()
        {
            var newItem = new BaseItem(
                this.m_name,
                this.m_pos,
                this.m_var.Type,
                this.m_fieldCallType,
                this.m_parentSmdr,
                this.m_isNeed,
                this.m_var.Format,
                this.m_var.Multiplier,
                this.m_var.Value);
            newItem.m_var.ParentBaseItem = newItem;

            return newItem;
        }

        /// <summary>
        /// Compares IsNeed, name, position and the Var's type, multiplier, format and value, and
        /// ignores length, separator, group type and parent. A null or non-BaseItem argument gives
        /// false; otherwise both items need a Var.
        /// </summary>
        public virtual bool EqualsTo(object obj)
        {
            var newItem = obj as BaseItem;
            if (newItem == null)
            {
                return false;
            }

            if ((this.IsNeed == newItem.m_isNeed) && (this.EnumName == newItem.EnumName)
                && (this.Position == newItem.Position) && (this.Var.Type == newItem.Var.Type)
                && (this.Var.Multiplier == newItem.Var.Multiplier) && (this.Var.Format == newItem.Var.Format)
                && (string.Equals(this.Var.Value, newItem.Var.Value)))
            {
                return true;
            }

            return false;
        }

        // ReSharper disable once InconsistentNaming
        public string TypeEnumConverter()
        {
            switch (this.m_fieldCallType)
            {
                case FieldsTypeEnum.Common:
                    return ResourcesEnum.Common;
                case FieldsTypeEnum.Income:
                    return ResourcesEnum.Income;
                case FieldsTypeEnum.Outgoing:
                    return ResourcesEnum.Outgoing;
                case FieldsTypeEnum.Info:
                    return ResourcesEnum.Info;
            }

            return null;
        }

        /// <summary>
        /// Does nothing without a parent; otherwise the whole parent parses again, which every Xaml
        /// setter relies on.
        /// </summary>
        public void TestParse()
        {
            if (this.ParentSmdr != null)
            {
                this.ParentSmdr.TestParse();
            }
        }

        #endregion
    }
}
