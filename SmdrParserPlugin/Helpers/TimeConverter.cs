/*
 * Swaps the letters of date and time format strings between Latin and Cyrillic for time-related
 * fields, so "dd/MM/yyyy" shows as "дд/ММ/гггг" and ConvertBack restores it; values of other
 * fields pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmdrParserPlugin.Data;

namespace SmdrParserPlugin.Helpers
{
    public static class TimeConverter
    {
        /// <summary>
        /// The Cyrillic-to-Latin table is built by inverting the Latin-to-Cyrillic one, so they
        /// stay in step; the seven Cyrillic letters are all distinct, which makes the inversion
        /// lossless.
        /// </summary>
        private static class Translate
        {
            private static Dictionary<char, char> m_russian;
            private static Dictionary<char, char> m_english;

            static Translate()
            {
                m_russian = new Dictionary<char, char>();
                m_english = new Dictionary<char, char>();

                m_russian['d'] = 'д';
                m_russian['h'] = 'ч';
                m_russian['H'] = 'Ч';
                m_russian['m'] = 'м';
                m_russian['M'] = 'М';
                m_russian['s'] = 'с';
                m_russian['y'] = 'г';

                foreach (var _item in m_russian)
                {
                    m_english[_item.Value] = _item.Key;
                }
            }

            /// <summary>
            /// Characters outside the table, such as digits and separators, are returned unchanged,
            /// in both directions.
            /// </summary>
            public static char ToRussian(char _engChar)
            {
                if (!m_russian.ContainsKey(_engChar))
                {
                    return _engChar;
                }
                return m_russian[_engChar];
            }

            public static char ToEnglish(char _rusChar)
            {
                if (!m_english.ContainsKey(_rusChar))
                {
                    return _rusChar;
                }
                return m_english[_rusChar];
            }
        }
        /// <summary>
        /// True for the six date, time and duration names, the same set GetSuitFormat gives formats
        /// for.
        /// </summary>
        public static Boolean IsTime(this VarNameEnum _name) {
            switch (_name)
            {
                case VarNameEnum.EndTime:
                case VarNameEnum.EndDate:
                case VarNameEnum.Duration:
                case VarNameEnum.StartDate:
                case VarNameEnum.StartTime:
                case VarNameEnum.TotalDuration:
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Converts character by character, so anything that is not a mapped format letter passes
        /// through as is.
        /// </summary>
        public static String Convert(String value, BaseItem context)
        {
            if (!IsTime(context.EnumName))
            {
                return value;
            }

            var _arr = value.ToCharArray().Select(c => TimeConverter.Translate.ToRussian(c));
            return new String(_arr.ToArray());
        }

        public static String ConvertBack(String value, BaseItem context)
        {
            if (!IsTime(context.EnumName))
            {
                return value;
            }

            var _arr = value.ToCharArray().Select(c => TimeConverter.Translate.ToEnglish(c));
            return new String(_arr.ToArray());
        }
    }
}
