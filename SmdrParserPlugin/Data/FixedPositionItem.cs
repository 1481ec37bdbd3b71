/*
 * Describes a record field located by position, length and separator, built on BaseItem. Beyond
 * the base fields it holds a length, which ConvertItem carries into a DelimitedItem, Clone copies
 * into a fresh FixedPositionItem, and EqualsTo compares once the base comparison has passed.
 * Conversion and cloning both copy the Var settings (type, format, multiplier, value) when a Var
 * exists, and otherwise fall back to a plain str type.
 */
using System;

namespace SmdrParserPlugin.Data
{
    [Serializable]
    public class FixedPositionItem : BaseItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FixedPositionItem() : base() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_name"></param>
        public FixedPositionItem(VarNameEnum _name, bool _isNeed = false)
            : base(_name, _isNeed)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_name"></param>
        public FixedPositionItem(VarNameEnum _name, SmdrData _smdr, bool _isNeed = false)
            : base(_name, _smdr, _isNeed)
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FixedPositionItem(VarNameEnum _name, int _pos, int _length, string _separator, ValTypeEnum _valType = ValTypeEnum.str, FieldsTypeEnum _fieldCallType = FieldsTypeEnum.Common, SmdrData _parentSmdr = null,
            bool _isNeed = false, string _format = null, int? _multiplier = null, string _value = null)
            : base(_name, _pos, _valType, _fieldCallType, _parentSmdr, _isNeed, _format, _multiplier, _value)
        {
            // Length and separator are set here because the base constructor does not receive
            // them.
            m_length = _length;
            separator = _separator;
        }

        /// <summary>
        /// Convert to base type to another
        /// </summary>
        /// <returns></returns>
        public override BaseItem ConvertItem(ParserTypeEnum _type)
        {
            // Any exception while building the DelimitedItem is swallowed and the caller gets null
            // instead, so callers must check the result.
            try
            {
                if (Var != null)
                {
                    // DelimitedItem takes the separator before the length, the reverse of the
                    // order in this class's constructor.
                    return new DelimitedItem(EnumName, Position, SEPARATOR, Length, Var.Type, FieldsCallTypeModel, ParentSmdr, IsNeed, Var.Format, Var.Multiplier, Var.Value);
                }

                // Without a Var, only the name, position, separator, length and a str type are
                // passed; the field call type, parent and IsNeed are not carried over.
                return new DelimitedItem(EnumName, Position, SEPARATOR, Length, ValTypeEnum.str);
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Used for cloning object of fixed position item type
        /// </summary>
        /// <returns></returns>
        public override BaseItem Clone()
        {
            // Without a Var, the clone gets a new str Var, as in ConvertItem.
            FixedPositionItem retVal = Var != null
                ? new FixedPositionItem(EnumName, Position, Length, Separator, Var.Type, FieldsCallTypeModel, ParentSmdr, IsNeed, Var.Format, Var.Multiplier, Var.Value)
                : new FixedPositionItem(EnumName, Position, Length, Separator, ValTypeEnum.str, FieldsCallTypeModel, ParentSmdr, IsNeed);
            // Linking the clone's Var back to the clone keeps the Var-to-item reference pointing
            // at the copy rather than at any other item.
            retVal.Var.ParentBaseItem = retVal;
            return retVal;
        }

        /// <summary>
        /// Equal objects to another
        /// </summary>
        public override bool EqualsTo(object obj)
        {
            if (base.EqualsTo(obj))
            {
                var baseItemToCompareWith = obj as FixedPositionItem;
                if (null != baseItemToCompareWith)
                {
                    // Equality needs the base match, an object that is a FixedPositionItem or
                    // subclass, and the same Length; for example, two otherwise equal items with
                    // lengths 5 and 6 are not equal.
                    return this.Length == baseItemToCompareWith.Length;
                }
            }
              
            return false;
        }
    }
}
