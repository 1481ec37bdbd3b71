/*
 * Holds one serializable variable entry: a string value, a value type, an optional multiplier and
 * a format that may wrap a regex as r{...}. Each setting comes as a pair of properties. The
 * attribute-mapped one sets the field and raises a change notice. The Xaml-named one also derives
 * related state, such as the type from commas, the parent's length or the regex split, and then
 * asks the parent item to re-run test parsing. The Format and RegexFormat getters keep the r{...}
 * form and the bare regex in step lazily. Parent-dependent updates and test parsing happen only
 * once ParentBaseItem is set.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using SmdrParserPlugin.Helpers;
using System.Text.RegularExpressions;

namespace SmdrParserPlugin.Data
{
    [Serializable]
    [XmlType("value")]
    public class Var : BaseNotifier
    {
        /// <summary>
        /// Owning item; while null, the ValueXaml and FormatXaml side effects are skipped and
        /// TestParse does nothing.
        /// </summary>
        private BaseItem m_parentBaseItem;

        /// <summary>
        /// The value of variable
        /// </summary>
        [XmlAttribute("val")]
        public string Value
        {
            get {return m_value;}
            set
            {
                m_value = value;
                NotifyPropertyChanged("ValueXaml");
            }
        }

        [XmlIgnore]
        public string ValueXaml
        {
            get { return m_value; }
            set
            {
                m_value = value;
                // Any comma makes the value a collection: "IN,OUT" gives coll and "IN" gives str.
                // Setting Type here also raises the TypeXaml notice.
                Type = m_value.Contains(',') ? ValTypeEnum.coll : ValTypeEnum.str;

                // For a Direction item attached to an Smdr, the value becomes the CondValue of the
                // first field whose FieldsType equals the parent's FieldsCallTypeModel. First
                // throws if there is none. The parent length becomes the longest comma-separated
                // entry, so "IN,OUT" gives 3.
                if(ParentBaseItem != null 
                    && ParentBaseItem.ParentSmdr != null 
                    && ParentBaseItem.EnumName == VarNameEnum.Direction)
                {
                    var fields = ParentBaseItem.ParentSmdr.FieldsArr;
                    fields.First(a => a.FieldsType == ParentBaseItem.FieldsCallTypeModel).CondValue = value;
                    ParentBaseItem.LengthXaml = value.Split(',').Max(a => a.Length);
                }

                NotifyPropertyChanged("ValueXaml");
                // Test parsing runs after the notice, so it sees the new value and type.
                TestParse();
            }
        }

        /// <summary>
        /// The type of variable
        /// </summary>
        [XmlAttribute("type")]
        public ValTypeEnum Type
        {
            get { return m_type; }
            set 
            { 
                m_type = value;
                NotifyPropertyChanged("TypeXaml");
            }
        }

        [XmlIgnore]
        public ValTypeEnum TypeXaml
        {
            get { return m_type; }
            set
            {
                m_type = value;
                NotifyPropertyChanged("TypeXaml");
                TestParse();
            }
        }

        [XmlIgnore]
        public int? Multiplier
        {
            get { return m_multiplier; }
            set 
            {
                if (!value.HasValue)
                    m_multiplier = null;

                // Unlike MultiplierStr, this setter does not trigger test parsing.
                m_multiplier = value;
                NotifyPropertyChanged("MultiplierStr");
            }
        }

        [XmlAttribute("multiplier")]
        public string MultiplierStr
        {
            get
            {
                if (!m_multiplier.HasValue)
                    return null;
                else return m_multiplier.ToString();
            }
            set 
            {
                if (value == string.Empty)
                    m_multiplier = null;

                // Null or empty clears the multiplier; other text goes through int.Parse, so "12"
                // gives 12 and non-numeric text throws before any notice is raised.
                m_multiplier = string.IsNullOrEmpty(value) ? null : new int?(int.Parse(value));
                NotifyPropertyChanged("MultiplierStr");
                TestParse();
            }
        }

        private string m_format = string.Empty;
        /// <summary>
        /// This property contains a format of time, if <br />
        /// a variable HAS a time type
        /// </summary>
        [XmlAttribute("format")]
        public string Format
        {
            get 
            {
                // When no format is stored but a regex is, the r{...} form is built and kept in
                // m_format. For example, regex \d+ gives r{\d+}.
                if(string.IsNullOrEmpty(m_format) && !string.IsNullOrEmpty(m_regexFormat))
                    m_format = "r{" + m_regexFormat + "}";
                return m_format;
            }
            set
            {
                m_format = value;                
                NotifyPropertyChanged("FormatXaml");
            }
        }

        [XmlIgnore]
        public string FormatXaml
        {
            get 
            {
                // Regex formats are shown in their r{...} form; other formats are translated for
                // display by TimeConverter relative to the parent item.
                if (IsRegex)
                    return "r{" + RegexFormat + "}";
                else
                    return TimeConverter.Convert(m_format, ParentBaseItem);
            }
            set 
            {
                m_format = TimeConverter.ConvertBack(value, ParentBaseItem);
                NotifyPropertyChanged("FormatXaml");

                // For time fields of fixed-position items, the length comes from the format.
                // Digits, brackets, parentheses and commas are removed and the rest is counted.
                // Each [n] then adds n and each [a,b] adds b. For example, hh:mm[1,2] gives 5 + 2
                // = 7.
                if (ParentBaseItem is FixedPositionItem && TimeConverter.IsTime(m_parentBaseItem.EnumName))
                {
                    Regex digitsRegex = new Regex(@"[0-9\[\]\(\),]");
                    string digitless = digitsRegex.Replace( m_format, string.Empty);

                    Regex digitRegex = new Regex(@"\[[0-9,]+\]");
                    MatchCollection intervals = digitRegex.Matches(m_format);
                    int interval = 0;
                    ParentBaseItem.LengthXaml = digitless.Length;
                    foreach (Match m in intervals)
                    {
                        string intervalstr = m.Value.Trim('[', ']');
                        string[] arr = intervalstr.Split(',');
                        if (arr.Length > 1 ? int.TryParse(arr.Last(), out interval) : int.TryParse(arr.First(), out interval))
                            ParentBaseItem.LengthXaml += interval;
                    }
                    // Time formats of fixed-position items are never treated as regex.
                    IsRegex = false;
                    RegexFormat = string.Empty;
                }
                else if (!TimeConverter.IsTime(m_parentBaseItem.EnumName))
                {
                    // For non-time items, the first ParserHelper.RegexPattern match is cut out of
                    // the format. With its first two characters and last one dropped, as for an
                    // r{...} wrapper, it becomes RegexFormat. Without a match the whole text stays
                    // as the format.
                    var match = new Regex(ParserHelper.RegexPattern).Match(value);
                    IsRegex = match.Success;
                    m_format = match.Success ? value.Replace(match.Value, string.Empty) : value;
                    RegexFormat = match.Success ? match.Value.Substring(2, match.Length-3) : string.Empty;
                }

                // No test parse runs until the parent Smdr reports IsLoaded.
                if (m_parentBaseItem != null && m_parentBaseItem.ParentSmdr != null
                    && m_parentBaseItem.ParentSmdr.IsLoaded)
                {
                    TestParse();
                }
            }
        }

        [XmlAttribute("isRegex")]
        public bool IsRegex
        {
            get
            {
                // Any format containing both r{ and } counts as regex, whatever the stored flag
                // says.
                if (m_format != null && m_format.Contains("r{") && m_format.Contains("}"))
                    return true;
                else return m_isRegex;
            }
            set
            {
                m_isRegex = value;
            }
        }
        private bool m_isRegex = false;

        private string m_regexFormat = "";
        [XmlAttribute("regex")]
        public string RegexFormat
        {
            get
            {
                // A format that is exactly r{...} overrides the stored regex: r{\d+} yields \d+.
                if(m_format != null && m_format.StartsWith("r{") && m_format.EndsWith("}"))
                    m_regexFormat = m_format.Substring(2, m_format.Length-3);
                return m_regexFormat;
            }
            set
            {
                m_regexFormat = value;
            }
        }

        [XmlIgnore]
        public BaseItem ParentBaseItem
        {
            get { return m_parentBaseItem; }
            set { m_parentBaseItem = value; }
        }
        
        public Var() { }

        public Var(ValTypeEnum _type, 
            string _format = "", int? _multiplier = null, string _value = null) 
        {
            // Fields are written directly, so no notices or test parsing happen; a null format
            // becomes empty.
            m_type = _type;
            m_format = _format ?? string.Empty;
            m_multiplier = _multiplier;
            m_value = _value;
        }

        private ValTypeEnum m_type = ValTypeEnum.str;
        private int? m_multiplier = null;
        private string m_value = string.Empty;

        public object Clone()
        {
            // The copy is field by field and keeps the same parent reference, so the clone's test
            // parses go to the same parent item.
            Var newObj = new Var();
            newObj.m_type = m_type;
            newObj.m_format = m_format;
            newObj.m_multiplier = m_multiplier;
            newObj.m_value = m_value;
            newObj.m_isRegex = m_isRegex;
            newObj.m_regexFormat = m_regexFormat;
            newObj.m_parentBaseItem = m_parentBaseItem;
            return newObj;
        }

        /// <summary>
        /// 1) Asks parentBaseItem to perform test parsing;
        /// </summary>
        private void TestParse()
        {
            if (ParentBaseItem != null)
                ParentBaseItem.TestParse();
        }
    }
}
