/*
 * Holds one variable's format, an untyped value that is null until set, and an inclusion flag. The
 * flag is the only thing the constructor fixes; every property simply reads or writes its field.
 */
using SmdrParserPlugin.Helpers;


namespace SmdrParserPlugin.Data
{
    public class VarItem
    {
        private string m_format = string.Empty;
        public string Format
        {
            get { return m_format; }
            set { m_format = value; }
        }

        private object m_value = null;
        public object Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        private bool m_isIncluded = false;
        public bool IsIncluded
        {
            get { return m_isIncluded; }
            set { m_isIncluded = value; }
        }

        public VarItem(bool _isIncluded)
        {
            m_isIncluded = _isIncluded;
        }
    }
}
