/*
 * Static helpers that turn a loaded SMDR layout and raw record text into parsed values.
 * GetSmdrObject loads the layout from XML and drops field groups led by a plain BaseItem, and
 * GetCommonFields, GetCallTypeFields and GetShift then pick groups and the position shift out of
 * it. FormatDate runs a format and source string through MultiplyDateTimeValue and HourFix, which
 * both rewrite the pair in step so positions in the format keep lining up with the text, and then
 * hands the result to TryParseFormated. WorkoutString cuts a replacement value out of the record
 * by regex conditions, and the remaining members map enums to display strings and formats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SmdrCommon.Helpers;
using SmdrParserPlugin.Data;
using SmdrParserPlugin.Exceptions;
using System.Text.RegularExpressions;

namespace SmdrParserPlugin.Helpers
{
    public static class ParserHelper
    {
        /// <summary>
        /// A format made only of this letter, in any count, marks the value as whole seconds since
        /// UnixTimeStart; TryParseFormated checks for this before any other parse.
        /// </summary>
        public static  readonly char UnixTimeFormatChar =  'U';
        /// <summary>
        /// A format made only of this letter marks the value as whole seconds counted from
        /// DateTime.MinValue, which suits durations: format "SSS" with "125" gives 00:02:05 on day
        /// one.
        /// </summary>
        public static readonly char IntegerSecondsTag = 'S';
        public static readonly string RegexPattern = @"r\{.*\}";
        /// <summary>
        /// The epoch is built with unspecified kind, which ToLocalTime treats as UTC, so the stored
        /// value is midnight 1 January 1970 UTC in the machine's local time; Unix-second values
        /// therefore come out as local times.
        /// </summary>
        public static readonly DateTime UnixTimeStart = new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime();

        /// <summary>
        /// Returns the first group of type Common, or null when there is none or the layout has no
        /// group array.
        /// </summary>
        public static FieldsGroup GetCommonFields(SmdrData _smdr)
        {
            if (_smdr.FieldsArr == null)
            {
                return null;
            }
            else
            {
                return _smdr.FieldsArr.Where(x => x.FieldsType == FieldsTypeEnum.Common).FirstOrDefault();
            }
        }
        /// <summary>
        /// Returns every group that is not Common as a new list; the list is empty when only Common
        /// groups exist, and null only when the layout has no group array.
        /// </summary>
        public static List<FieldsGroup> GetCallTypeFields(SmdrData _smdr)
        {
            if (_smdr.FieldsArr == null)
            {
                return null;
            }
            else
            {
                return _smdr.FieldsArr.Where(x => x.FieldsType != FieldsTypeEnum.Common).ToList();
            }
        }
        /// <summary>
        /// Finds the first var named PositionShift and returns it only when it is a
        /// FixedPositionItem; a shift var of another item type counts as no shift, as does a group
        /// without vars.
        /// </summary>
        public static FixedPositionItem GetShift(FieldsGroup _fields)
        {
            if (_fields.Vars == null) return null;
            var _var = _fields.Vars.Where(x => x.EnumName == VarNameEnum.PositionShift).FirstOrDefault();
            if (_var is FixedPositionItem)
            {
                return (FixedPositionItem)_var;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Loads the layout and rebuilds its group list, keeping groups with no vars and groups
        /// whose first var is a subclass of BaseItem. The test compares the exact runtime type, so
        /// only a group led by a plain BaseItem is dropped. A null from the XML loader is returned
        /// as is.
        /// </summary>
        public static SmdrData GetSmdrObject(String _path)
        {
            var _smdrData = XmlProcessor.GetObject<SmdrData>(_path);
            if (_smdrData != null)
            {
                var _fieldsArr = new List<FieldsGroup>();
                foreach (FieldsGroup _fields in _smdrData.FieldsArr)
                {
                    if (_fields.Vars.Count > 0 && _fields.Vars[0].GetType() == typeof(BaseItem))
                        continue;
                    else
                    {
                        _fieldsArr.Add(_fields);
                    }
                }
                _smdrData.FieldsArr = _fieldsArr;
            }
            return _smdrData;
        }
        /// <summary>
        /// Parses a date or time out of a raw field. A DateTime input is returned as it is, and a
        /// null input becomes an empty source string. When nothing parses, including when the
        /// source is shorter than the format, the result is the default DateTime (1 January of year
        /// 1).
        /// </summary>
        public static DateTime FormatDate(String _format, Object _date)
        {
            String _source = Convert.ToString(_date);
            // Multiplier tokens must be expanded before the length tests below, since a token such
            // as "(m)10" is longer in the format than the text it covers.
            MultiplyDateTimeValue(ref _format, ref _source);
            if (_date != null && _date is DateTime)
            {
                return (DateTime)_date;
            }
            DateTime _dt = new DateTime();
            // Pads a one-digit hour so format and source have equal length: "H:mm" with "9:05"
            // becomes "HH:mm" with "09:05".
            HourFix(ref _format, ref _source);
            try
            {
                if (String.IsNullOrWhiteSpace(_format))
                {
                    // With no format the whole value goes through Convert.ToDateTime and only its
                    // date part is kept, so any time of day is dropped.
                    _dt = Convert.ToDateTime(_date).Date;
                }
                else if (_source.Length == _format.Length || _format.Count(c => c == IntegerSecondsTag) == _format.Length
                    || _format.Count(c => c == UnixTimeFormatChar) == _format.Length)
                {
                    TryParseFormated(_source,_format, out _dt);
                }
                // Если входная строка больше формата - найти правильное вхождение
                else if (_source.Length > _format.Length)
                {
                    // Slides a window of the format's length across the source and keeps the first
                    // window that parses; source "x12:30:00" with "HH:mm:ss" fails at offset 0 and
                    // succeeds at offset 1. If no window parses, _dt holds the default value set
                    // by the last failed attempt.
                    for (int i = 0; i <= _source.Length - _format.Length; i++)
                    {
                        String _sourceTmp = _source.Substring(i, _format.Length);
                        if (TryParseFormated(_sourceTmp, _format, out _dt))
                        { 
                            break;
                        }
                    }
                }
            }
            catch (Exception _exc)
            {
                // Any failure, such as a value Convert.ToDateTime cannot read, is rethrown wrapped
                // with the format that was in use.
                throw new SmdrParserException("Error formatDate.", _format, _exc);
            }

            return _dt;
        }
        /// <summary>
        /// Conditions are separated by `; "`, and each one is `"regex"-from,to`: the record from
        /// index from up to index to, both moved by the shift. The first condition whose regex
        /// matches the value decides the result. Any exception, including an out-of-range cut,
        /// returns the value unchanged.
        /// </summary>
        public static String WorkoutString(String _conditionString, String _smdrString, String _value, int shift)
        {
            try
            {
                // Splits only at "; " followed by a quote, so a "; " inside a regex that is not
                // followed by a quote stays part of that condition.
                String[] _conditions = Regex.Split(_conditionString, @"; (?="")");
                foreach (String _condition in _conditions)
                {
                    // The part before the quote-dash is the quoted regex, its closing quote
                    // consumed by the split; the part after it is "from,to".
                    String[] _maskAndPosition = Regex.Split(_condition, @"""-");
                    if (_maskAndPosition[0].Length > 0)
                    {
                        // Substring(1) drops the opening quote. A condition without a quote-dash
                        // stays one element and acts only as a regex test.
                        Regex regex = new Regex(_maskAndPosition[0].Substring(1), RegexOptions.Compiled);
                        // Testing the trimmed value too lets a space-padded field match an
                        // anchored pattern.
                        if (regex.IsMatch(_value) || regex.IsMatch(_value.Trim()))
                        {
                            // A match without a valid from,to pair does not end the search; the
                            // loop moves on to the next condition.
                            if (_maskAndPosition.Length == 2)
                            {
                                String[] _positions = _maskAndPosition[1].Split(',');
                                int _fromPosition, _toPosition;
                                if (_positions.Length == 2 && int.TryParse(_positions[0], out _fromPosition) && int.TryParse(_positions[1], out _toPosition))
                                {
                                    // When from + to + shift + 1 exceeds the record length, the
                                    // cut is shortened by shift + 1. With from 10, to 15, shift 2:
                                    // a 20-character record gives Substring(12, 2), a 30-character
                                    // record gives Substring(12, 5).
                                    if (_fromPosition + _toPosition + shift + 1 > _smdrString.Length)
                                    {
                                        return _smdrString.Substring(_fromPosition + shift, _toPosition - _fromPosition - 
                                            shift - 1);
                                    }
                                    else
                                    {
                                        return _smdrString.Substring(_fromPosition + shift, _toPosition - _fromPosition);
                                    }
                                }
                            }
                        }
                    }
                }
                // No condition applied, so the field keeps its own value.
                return _value;
            }
            catch (Exception)
            {
                return _value;
            }
        }

        /// <summary>
        /// Gives the standard display format for the six date, time and duration names and an empty
        /// string for every other name.
        /// </summary>
        public static String GetSuitFormat(VarNameEnum _name)
        {
            switch (_name)
            {
                case VarNameEnum.Duration: return "HH:mm:ss";
                case VarNameEnum.EndDate: return "dd/MM/yyyy";
                case VarNameEnum.EndTime: return "HH:mm:ss";
                case VarNameEnum.StartDate: return "dd/MM/yyyy";
                case VarNameEnum.StartTime: return "HH:mm:ss";
                case VarNameEnum.TotalDuration: return "HH:mm:ss";
            }
            return String.Empty;
        }
        /// <summary>
        /// Takes the calendar day from the first value and hours, minutes and seconds from the
        /// second; milliseconds are dropped and the result has unspecified kind.
        /// </summary>
        public static DateTime ChangeTime(DateTime _date, DateTime _time)
        {
            return new DateTime(_date.Year, _date.Month, _date.Day,
                _time.Hour, _time.Minute, _time.Second);
        }
        /// <summary>
        /// Maps a parser error to its resource text; Empty and any value without a case give an
        /// empty string.
        /// </summary>
        public static String ConvertError(this ParserError _error)
        {
            switch (_error)
            {
                case ParserError.Empty: return String.Empty;
                case ParserError.UnknownError: return ResourcesEnum.UnknownError;
                case ParserError.WrongLength: return ResourcesEnum.WrongLength;
                case ParserError.WrongPosition: return ResourcesEnum.WrongPosition;
                case ParserError.EmptyDirection: return ResourcesEnum.EmptyDirection;
                case ParserError.WrongFormat: return ResourcesEnum.WrongFormat;
                case ParserError.InfoField: return ResourcesEnum.InfoMessage;
            }
            return String.Empty;
        }
        /// <summary>
        /// Only the first single hour letter is padded, and lowercase h is tested first. The '0'
        /// goes into the source at the hour letter's index, which assumes the source lines up
        /// character for character with the format. A format such as "hh:mm", or a null or empty
        /// one, leaves both strings untouched.
        /// </summary>
        public static void HourFix(ref String _format, ref String _date)
        {
            if (String.IsNullOrEmpty(_format))
            {
                return;
            }
            if (_format.Contains("h") && !_format.Contains("hh"))
            {
                int _index = _format.IndexOf("h");
                _format = _format.Insert(_index, "h");
                _date = _date.Insert(_index, "0");
            }
            else if (_format.Contains("H") && !_format.Contains("HH"))
            {
                int _index = _format.IndexOf("H");
                _format = _format.Insert(_index, "H");
                _date = _date.Insert(_index, "0");
            }
        }
        /// <summary>
        /// Builds a new list of all field types except Info on each read, so changes to it do not
        /// carry over to the next read.
        /// </summary>
        public static List<FieldsTypeEnum> ModelType
        {
            get
            {
                List<FieldsTypeEnum> _typeList = Enum.GetValues(typeof(FieldsTypeEnum)).Cast<FieldsTypeEnum>().ToList();
                // Убираем тип вывода сообщения
                _typeList.RemoveAll((i) => i == FieldsTypeEnum.Info);
                return _typeList;
            }
        }
        /// <summary>
        /// Expands tokens written "(token)factor" or "(token,width)factor": the digits under the
        /// token are read from the source at the token's index, multiplied by factor, zero-padded
        /// to width (default 2) and written back, and the token becomes width copies of its first
        /// letter. "HH:(m)10" with "12:3" becomes "HH:mm" with "12:30". The loop re-matches because
        /// both strings change length.
        /// </summary>
        public static void MultiplyDateTimeValue(ref String _timeFormat, ref String _parsingString)
        {
            Regex _regEx = new Regex("\\(\\w+(,[0-9]+)?\\)[0-9]+");
            MatchCollection _matches = _regEx.Matches(_timeFormat);
            while (_matches.Count > 0)
            {
                string _partFormat = _matches[0].Value.Split(')').First().Remove(0, 1);
                int _multiple = Convert.ToInt32(_matches[0].Value.Split(')').Last());
                int _finalLength = (_partFormat.Split(',').Length > 1) ? Convert.ToInt32(_partFormat.Split(',').Last()) : 2;

                // Stops when the source ends before the token's digits, leaving later tokens
                // unexpanded.
                if (_parsingString.Length < _matches[0].Index + _partFormat.Split(',').First().Length)
                {
                    break;
                }
                int _initValue;
                if (!int.TryParse(_parsingString.Substring(_matches[0].Index, _partFormat.Split(',').First().Length), out _initValue))
                {
                    // Non-numeric text under the token ends all expansion at once, keeping earlier
                    // rewrites.
                    return;
                }
                // A product longer than width is written in full, since a negative delta gives no
                // padding.
                int _delta = _finalLength - (_multiple * _initValue).ToString().Length;

                _parsingString = _parsingString.Remove(_matches[0].Index, _partFormat.Split(',').First().Length);
                _parsingString = _parsingString.Insert(_matches[0].Index, new String('0', (_delta > 0) ? _delta : 0) +
                    (_multiple * _initValue).ToString());
                
                _timeFormat = _timeFormat.Remove(_matches[0].Index, _matches[0].Length);
                _timeFormat = _timeFormat.Insert(_matches[0].Index, new String(_partFormat.Split(',').First()[0], _finalLength));
                _matches = _regEx.Matches(_timeFormat);
            }

        }
        /// <summary>
        /// Removes skip markers from the format and characters from the source: "[n]" drops n
        /// characters from the start, "[p,n]" drops n starting at 1-based position p. "[2]HH:mm"
        /// with "# 12:30" becomes "HH:mm" with "12:30". The marker leaves the format wherever it
        /// stands, while the source cut uses only its numbers.
        /// </summary>
        public static void SkipCharsBeforeParse(ref String _format, ref String _parsingString)
        {
            Regex _regEx = new Regex(@"\[[(0-9,)]+\]");
            Match _match =_regEx.Match(_format);
            // A marker holding parentheses, which the character class allows, makes
            // Convert.ToInt32 throw; the catch ends processing and keeps the rewrites already
            // made.
            try
            {
                while (_match.Success)
                {
                    string _bracketsValue = _match.Value.Trim(new char[] { '[', ']' });
                    String[] _valueAndRepeats = _bracketsValue.Split(',');
                    int _position;
                    int _repeats;
                    // With one number the cut starts at 0; with more, the first number is the
                    // 1-based position and the last is the count.
                    _position = (_valueAndRepeats.Length > 1) ? Convert.ToInt32(_valueAndRepeats.First()) - 1 : 0;
                    _repeats = (_valueAndRepeats.Length > 1) ? Convert.ToInt32(_valueAndRepeats.Last()) : Convert.ToInt32(_valueAndRepeats.First());

                    // A source too short for the cut stops processing and leaves this marker and
                    // any later ones in the format.
                    if (_parsingString.Length < _position + _repeats)
                    {
                        break;
                    }
                    _parsingString = _parsingString.Remove(_position, _repeats);

                    _format = _format.Remove(_match.Index, _match.Value.Length);
                    _match = _regEx.Match(_format);
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Returns the resource label for a field name with every colon removed, the choose prompt
        /// for Empty, and null for names without a case.
        /// </summary>
        public static String NameEnumConverter (this VarNameEnum _name)
        {
            switch (_name)
            {
                case VarNameEnum.Direction: return ResourcesEnum.Direction.Replace(":", "");
                case VarNameEnum.Duration: return ResourcesEnum.Duration.Replace(":", "");
                case VarNameEnum.EndDate: return ResourcesEnum.EndDate.Replace(":", "");
                case VarNameEnum.StartDate: return ResourcesEnum.StartDate.Replace(":", "");
                case VarNameEnum.EndTime: return ResourcesEnum.EndTime.Replace(":", "");
                case VarNameEnum.StartTime: return ResourcesEnum.StartTime.Replace(":", "");
                case VarNameEnum.IternalLine: return ResourcesEnum.IternalLine.Replace(":", "");
                case VarNameEnum.FarNumber: return ResourcesEnum.FarNumber.Replace(":", "");
                case VarNameEnum.NearNumber: return ResourcesEnum.NearNumber.Replace(":", "");
                case VarNameEnum.Collection: return ResourcesEnum.Collection.Replace(":", "");
                case VarNameEnum.Transfer: return ResourcesEnum.Transfer.Replace(":", "");
                case VarNameEnum.PositionShift: return ResourcesEnum.PositionShift.Replace(":", "");
                case VarNameEnum.TotalDuration: return ResourcesEnum.TotalDuration.Replace(":", "");
                case VarNameEnum.Empty: return ResourcesEnum.Choose;
            }
            return null;
        }
        /// <summary>
        /// An all-U format reads the value as Unix seconds and an all-S format as seconds from
        /// DateTime.MinValue; a value that does not fit an int, such as 2147483648, fails both. An
        /// empty format passes the all-U test, since zero letters equal zero length. Other formats
        /// are parsed exactly with the invariant culture.
        /// </summary>
        public static bool TryParseFormated(this String _value, String _format, out DateTime _time)
        {
            _time = new DateTime();
            if (_format.Count(c => c == UnixTimeFormatChar) == _format.Length)
            {
                int _sec;
                if (!int.TryParse(_value, out _sec))
                {
                    return false;
                }
                _time = UnixTimeStart.AddSeconds(_sec);
                return true;
            }
            if (_format.Count(c => c == IntegerSecondsTag) == _format.Length)
            {
                int _sec;
                if (!int.TryParse(_value, out _sec))
                {
                    return false;
                }
                _time = new DateTime().AddSeconds(_sec);
                return true;
            }

            // Single quotes are removed from both strings, so quoted literals in the format must
            // appear directly in the source text.
            var _valueTmp = _value.Replace("'", "");
            var _formatTmp = _format.Replace("'", "");
            // Blanks become zeros, so space-padded fields such as " 9:05" parse as "09:05". A blank
            // that stands against a blank of the format stays.
            _valueTmp = new String(_valueTmp.Select((c, i) => c == ' ' && (i >= _formatTmp.Length || _formatTmp[i] != ' ') ? '0' : c).ToArray());
            return DateTime.TryParseExact(_valueTmp, _formatTmp, CultureInfo.InvariantCulture, DateTimeStyles.None, out _time);
        }

    }
}
