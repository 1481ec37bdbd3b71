/*
 * Groups the BaseItem vars for one FieldsTypeEnum and serializes them as a fields element, with
 * the type and an optional conditional value as attributes and an example string as a child
 * element. AddVar adds vars and skips any name already present. EnableNameList is not serialized
 * and starts with every VarNameEnum value. Changes to the type, vars, conditional value and
 * example raise notifications; EnableNameList changes do not.
 */
namespace SmdrParserPlugin.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    using SmdrParserPlugin.Helpers;

    [XmlType("fields")]
    [Serializable]
    public class FieldsGroup : BaseNotifier
    {
        #region Fields

        private List<BaseItem> m_vars = new List<BaseItem>();

        private List<VarNameEnum> m_enableNameList =
            new List<VarNameEnum>((VarNameEnum[])Enum.GetValues(typeof(VarNameEnum)));

        private string m_example;

        private string m_condValue;
        private FieldsTypeEnum m_fieldsType;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; the type defaults to Common.
        /// </summary>
        public FieldsGroup()
        {
            this.m_fieldsType = FieldsTypeEnum.Common;
        }

        /// <summary>
        /// A null list keeps the empty default, so Vars is non-null after construction.
        /// </summary>
        public FieldsGroup(List<BaseItem> _vars, FieldsTypeEnum _fieldsType)
        {
            if (_vars != null)
            {
                this.m_vars = _vars;
            }

            this.m_fieldsType = _fieldsType;
        }

        /// <summary>
        /// The conditional value is set after the chained constructor has stored the vars and type.
        /// </summary>
        public FieldsGroup(string _condValue, FieldsTypeEnum _fieldsType, List<BaseItem> _vars = null)
            : this(_vars, _fieldsType)
        {
            this.m_condValue = _condValue;
        }

        #endregion

        #region Properties

        [XmlAttribute("fieldsType")]
        public FieldsTypeEnum FieldsType
        {
            get
            {
                return this.m_fieldsType;
            }
            set
            {
                this.m_fieldsType = value;
                NotifyPropertyChanged("FieldsType");
            }
        }

        [XmlArray("vars")]
        public List<BaseItem> Vars
        {
            get
            {
                return this.m_vars;
            }

            set
            {
                this.m_vars = value;
                this.NotifyPropertyChanged("Vars");
            }
        }

        [XmlAttribute("conditionalValue")]
        public string CondValue
        {
            get
            {
                return this.m_condValue;
            }

            set
            {
                this.m_condValue = value;
                this.NotifyPropertyChanged("CondValue");
            }
        }

        [XmlElement("example")]
        public string Example
        {
            get
            {
                return this.m_example;
            }

            set
            {
                this.m_example = value;
                this.NotifyPropertyChanged("Example");
            }
        }

        [XmlIgnore]
        public List<VarNameEnum> EnableNameList
        {
            get
            {
                return this.m_enableNameList;
            }

            set
            {
                this.m_enableNameList = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Skips an item whose EnumName is already in the group, so names stay unique while only
        /// AddVar adds. A null list is first replaced through the setter, which raises a Vars
        /// notification.
        /// </summary>
        public void AddVar(BaseItem _item)
        {
            if (Vars != null)
            {
                if (this.Vars.Select(x => x.EnumName).Contains(_item.EnumName))
                {
                    return;
                }
            }
            else
            {
                Vars = new List<BaseItem>();
            }

            this.Vars.Add(_item);
        }

        #endregion
    }
}
