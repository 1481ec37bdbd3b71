/*
 * A BaseItem variant for delimiter-separated layouts that adds a separator set at construction and
 * a list of FixedPositionItem sub-fields kept unique by name. Converting it always yields a
 * FixedPositionItem, whatever type is requested. Clone carries over length and separator, and
 * EqualsTo adds only the separator to the base comparison; neither looks at the sub-field list.
 */
namespace SmdrParserPlugin.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    [Serializable]
    public class DelimitedItem : BaseItem
    {
        #region Fields

        /// <summary>
        /// Sub-fields serialized under varsArray; the list starts empty, and VarsArray can replace
        /// it, even with null.
        /// </summary>
        private List<FixedPositionItem> m_varsArray = new List<FixedPositionItem>();

        #endregion

        #region Constructors and Destructors

        public DelimitedItem()
        {
        }

        public DelimitedItem(VarNameEnum _name, bool _isNeed = false) : base(_name, _isNeed)
        {
        }

        public DelimitedItem(VarNameEnum _name, SmdrData _smdr, bool _isNeed = false) : base(_name, _smdr, _isNeed)
        {
        }

        /// <summary>
        /// The base call fixes the group type to Common, with no parent, IsNeed false and an empty
        /// format; a null list keeps the empty default.
        /// </summary>
        public DelimitedItem(
            VarNameEnum _name,
            int _pos,
            string _separator,
            int _length,
            ValTypeEnum _valType = ValTypeEnum.str,
            List<FixedPositionItem> _varsArray = null) : base(_name, _pos, _valType)
        {
            this.separator = _separator;
            if (_varsArray != null)
            {
                this.m_varsArray = _varsArray;
            }

            this.m_length = _length;
        }

        /// <summary>
        /// Unlike the base constructor, whose format defaults to an empty string, this one defaults
        /// format to null and passes it through.
        /// </summary>
        public DelimitedItem(VarNameEnum _name, int _pos, string _separator, int _length, ValTypeEnum _valType, FieldsTypeEnum _fieldType, 
            SmdrData _parentSmdr = null, bool _isNeed = false, string _format = null, int? _multiplier = null, string _value = null) 
            : base(_name, _pos, _valType, _fieldType, _parentSmdr, _isNeed, _format, _multiplier, _value)
        {
            this.separator = _separator;
            this.m_length = _length;
        }
        #endregion

        #region Properties

        [XmlArray("varsArray")]
        public List<FixedPositionItem> VarsArray
        {
            get
            {
                return this.m_varsArray;
            }

            set
            {
                this.m_varsArray = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// _type is ignored, so the result is always a FixedPositionItem with this item's
        /// separator. Any exception while building it is caught and null is returned, so callers
        /// must check for null.
        /// </summary>
        public override BaseItem ConvertItem(ParserTypeEnum _type)
        {
            try
            {
                return this.Var != null
                           ? new FixedPositionItem(
                                 this.EnumName,
                                 this.Position,
                                 this.Length,
                                 this.Separator,
                                 this.Var.Type,
                                 this.FieldsCallTypeModel,
                                 this.ParentSmdr,
                                 this.IsNeed,
                                 this.Var.Format,
                                 this.Var.Multiplier,
                                 this.Var.Value)
                           : new FixedPositionItem(this.EnumName, this.Position, this.Length, this.Separator);
            }
            catch (Exception)
            {
                
            }
            return null;
        }

        /// <summary>
        /// Adds the item only when no entry has the same EnumName, creating the list first if it is
        /// null. The item must be a FixedPositionItem or the cast throws.
        /// </summary>
        public void AddVarToArray(BaseItem _item)
        {
            if (VarsArray != null)
            {
                if (this.VarsArray.Select(x => x.EnumName).Contains(_item.EnumName))
                {
                    return;
                }
            }
            else
            {
                VarsArray = new List<FixedPositionItem>();
            }

            this.VarsArray.Add((FixedPositionItem)_item);
        }

        /// <summary>
        /// Proceeds only when an entry shares the name; List.Remove then matches by Equals, not by
        /// name, so the name check only gates the call. A null list is first replaced by an empty
        /// one.
        /// </summary>
        public void RemoveVarFromArray(BaseItem _item)
        {
            if (VarsArray != null)
            {
                if (!this.VarsArray.Select(x => x.EnumName).Contains(_item.EnumName))
                {
                    return;
                }
            }
            else
            {
                VarsArray = new List<FixedPositionItem>();
            }

            this.VarsArray.Remove((FixedPositionItem)_item);
        }

        /// <summary>
        /// VarsArray is not copied; the clone starts with an empty list. Without a Var, the clone
        /// gets a new str Var, as in ConvertItem.
        /// </summary>
        public override BaseItem Clone()
        {
            var newItem = this.Var != null
                              ? new DelimitedItem(
                                    this.EnumName,
                                    this.Position,
                                    this.Separator,
                                    this.Length,
                                    this.Var.Type,
                                    this.FieldsCallTypeModel,
                                    this.ParentSmdr,
                                    this.IsNeed,
                                    this.Var.Format,
                                    this.Var.Multiplier,
                                    this.Var.Value)
                              : new DelimitedItem(
                                    this.EnumName,
                                    this.Position,
                                    this.Separator,
                                    this.Length,
                                    ValTypeEnum.str,
                                    this.FieldsCallTypeModel,
                                    this.ParentSmdr,
                                    this.IsNeed);
            newItem.Var.ParentBaseItem = newItem;

            return newItem;
        }

        /// <summary>
        /// obj must be a DelimitedItem, so a FixedPositionItem with equal base values compares
        /// false; Length and VarsArray are not compared.
        /// </summary>
        public override bool EqualsTo(object obj)
        {
            if (base.EqualsTo(obj))
            {
                var newItem = obj as DelimitedItem;
                if (newItem != null)
                {
                    if (this.Separator == newItem.Separator)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
    }
}
