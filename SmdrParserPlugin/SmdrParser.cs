/*
 * Turns SMDR call-record text lines into TalkPart objects using a layout loaded from
 * configuration, and can also build a sample record from the values stored in that layout. Loading
 * a layout, through ReloadConfig or a constructor, fills the common field group, the call-type
 * groups, the optional shift field and a per-name result table. Each Parse call then resets that
 * table and reads the common fields. It picks the first call-type group whose condition matches
 * the direction field and reads that group's fields. Finally it combines the dates, times and
 * duration into start and finish moments. Field readers write into the shared result table and a
 * split cache, so the instance carries per-record state in its fields between these steps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using SmdrCommon;
using SmdrParserPlugin.Data;
using SmdrParserPlugin.Exceptions;
using SmdrParserPlugin.Helpers;

namespace SmdrParserPlugin
{
    /// <summary>
    /// Parses records one at a time through the IPbxDataParser methods; the static
    /// ParseSmdrToString works from a layout alone and needs no instance.
    /// </summary>
    public class SmdrParser : IPbxDataParser
    {
        /// <summary>
        /// Fixed text format of date values stored in the layout; ParseVar uses it only when
        /// building sample strings.
        /// </summary>
        private static readonly string DATE_FORMAT = "dd.MM.yyyy HH:mm:ss";
		/// <summary>
		/// Character repeated to the item's length when a fixed-position item has no stored value
		/// in a sample string.
		/// </summary>
		private static char UNDEFINED_CHAR = 'x';

        /// <summary>
        /// Remembered so that Parse can retry loading the layout when the first load produced
        /// nothing; it stays empty when the parser is built from an SmdrData object.
        /// </summary>
        private string m_currentConfigPath = String.Empty;

        /// <summary>
        /// Current layout; it is null until a load succeeds.
        /// </summary>
        public SmdrData ParseConfig
        {
            get
            {
                return m_parseConfig;
            }
        }
        private SmdrData m_parseConfig = null;
        /// <summary>
        /// Separator used for the cached split in m_sepStringsArr; a different separator forces a
        /// new split.
        /// </summary>
        private string m_lastSeparator = null;
        /// <summary>
        /// Fields of the current record split by m_lastSeparator; Parse clears it for every record
        /// so a split of the previous string is never reused.
        /// </summary>
        private List<string> m_sepStringsArr = null;

        /// <summary>
        /// Call-type groups in configuration order; Parse tries them in this order and the first
        /// match wins.
        /// </summary>
        private List<FieldsGroup>   m_calltypesFields = null;
        private FieldsGroup         m_commonFields = null;
        /// <summary>
        /// Optional fixed-position item whose number moves every fixed-position field of a record
        /// to the right.
        /// </summary>
        private FixedPositionItem   m_shiftItem = null;
        /// <summary>
        /// Shift found for the most recent record by CheckShiftValue.
        /// </summary>
        private int                 m_shift = 0;

        /// <summary>
        /// One entry per VarNameEnum value, rebuilt by GetDataFromSmdr; IsIncluded says whether the
        /// layout contains the field, and Value holds what the current record produced.
        /// </summary>
        private Dictionary<VarNameEnum, VarItem> m_varList = new Dictionary<VarNameEnum, VarItem>();

        #region IPbxDataParser

		/// <summary>
		/// Leaves the layout null and the path empty, so Parse throws XmlConfigException until
		/// ReloadConfig is called.
		/// </summary>
		public SmdrParser()
		{

		}

        public SmdrParser(string _path)
        {
            ReloadConfig(_path);
        }

        /// <summary>
        /// The given layout is used as is; no path is stored, so a null layout here cannot be
        /// reloaded later.
        /// </summary>
        public SmdrParser(SmdrData _smdr)
        {
			m_parseConfig = _smdr;
			GetDataFromSmdr();
        }

		/// <summary>
		/// Resolves the path and loads the layout from it. The path is kept even when loading gives
		/// null, so the next Parse can try again.
		/// </summary>
		public void ReloadConfig(string _path)
        {
            _path = FilesAndFoldersWork.GetConfigPath(_path);
            
            m_parseConfig = ParserHelper.GetSmdrObject(_path);
            m_currentConfigPath = _path;

            if (m_parseConfig == null)
            {
                return;
            }

            // Rebuilds the field groups, the shift item and the result table for the new layout.
            GetDataFromSmdr();
        }

        /// <summary>
        /// Empties the queue, collecting one TalkPart per string that parses. A string that fails
        /// with InvalidSmdrFormatException is dropped, unless it was the last string and nothing
        /// has parsed yet, in which case the exception is rethrown. Any other exception leaves the
        /// loop with the remaining strings still in the queue.
        /// </summary>
        public TalkPart[] Parse(QueueEx<ArrivedString> _smdrStrings)
        {
            List<TalkPart> talkParts = new List<TalkPart>();

            // Перебираем все элементы коллекции
            while (_smdrStrings.Count > 0)
            {
                try
                {
                    // Проверяем текущую строку СМДР
                    // Если всё нормально - помещаем её структуру в массив
                    talkParts.Add(Parse(_smdrStrings.Dequeue()));
                }
                catch (InvalidSmdrFormatException)
                {
                    // Если встретилась ошибка, если наша строка последняя, и массив пустой - выкидываем исключение наверх
                    // Иначе - просто пропускаем её, переходя к следующей в очереди строке
                    if (_smdrStrings.Count == 0 && talkParts.Count == 0)
                    {
                        throw;
                    }
                }
            }

            return talkParts.ToArray();
        }

        /// <summary>
        /// Parses one record into a TalkPart. The layout supplies field positions; when the layout
        /// does not take dates from the text, the arrival time supplies the finish date and the
        /// default finish time. Missing start or finish values are then worked out from each other
        /// and the duration.
        /// </summary>
        public TalkPart Parse(ArrivedString _smdrArrivedString)
        {
            int shift = 0;
            int internalLine = 0;

            string smdrString = _smdrArrivedString.SmdrString;
            string farNumber = String.Empty;
            string nearNumber = String.Empty;
            CallPartTypeEnum callPartType = CallPartTypeEnum.Undefined;

            TimeSpan duration = TimeSpan.Zero;
            TimeSpan talkTime = TimeSpan.Zero;
            DateTime start = default(DateTime);
            DateTime finish = default(DateTime);
            DateTime arrivedTime = _smdrArrivedString.ArrivedTime;
            DateTime timeFromSmdr = default(DateTime);
            TimeSpan startTime = default(TimeSpan);

            TimeSpan oneDaySpan = new TimeSpan(1, 0, 0, 0);

            try
            {
                // Объект хранящий результат распознания строки СМДР
                TalkPart result = new TalkPart();

                // Loads the layout from the remembered path on first use when it is still missing;
                // a missing path or a failed or empty load ends the parse with an exception.
                if (m_parseConfig == null)
                {
                    if (String.IsNullOrWhiteSpace(m_currentConfigPath))
                    {
						throw new XmlConfigException("Path is null or white space", smdrString);
                    }

					try
					{
						m_parseConfig = ParserHelper.GetSmdrObject(m_currentConfigPath);
					}
					catch (Exception)
					{
						throw new InvalidSmdrFormatException(string.Format("Failed to get config from path:{0}", m_currentConfigPath), _smdrArrivedString);
					}

                    if (m_parseConfig == null)
                    {
                        throw new XmlConfigException(String.Format("Parser config is null. Current config path: [{0}].", m_currentConfigPath), smdrString);
                    }
                }

                // Every record starts from the layout's own inclusion flags and no values, so
                // nothing read from an earlier record is carried into this one.
                GetDataFromSmdr();

                // Without dates in the text, the record is taken as finished when it arrived: an
                // arrival at 14:30:05 gives a finish time of 14:30:05 on the arrival's day. A
                // finish time read from the text replaces this time later on.
                DateTime realFinishDate = m_parseConfig.GetDateFromText ? default(DateTime) : arrivedTime.Subtract(arrivedTime.TimeOfDay);
                TimeSpan realFinishTime = m_parseConfig.GetDateFromText ? default(TimeSpan) : arrivedTime.TimeOfDay;

                // Проверка на то, что длина строки соответствует данным в конфиге
                if (m_parseConfig.PackageLength != null)
                {
                    // The inner test reduces to PackageLength not being zero, so a length of zero,
                    // like null, turns the check off.
                    if (m_parseConfig.PackageLength != 0 || m_parseConfig.PackageLength == null)
                    {
                        if (smdrString.Length != m_parseConfig.PackageLength)
                        {
                            throw new InvalidSmdrLengthException(smdrString.Length, smdrString);
                        }
                    }
                }

                // Проверка на пустую строку
                if (smdrString.Length == 0)
                {
                    // An empty string that passed the length check gives an empty TalkPart.
                    return result;
                }

                // Проверяем шифт
                if (m_shiftItem != null)
                {
                    // Must run before any other field is read, because every fixed-position read
                    // below adds this shift to its position.
                    shift = CheckShiftValue(smdrString);
                }

                // Forces ParseDelimitedItems to split this record instead of reusing the split of
                // the previous one.
                m_sepStringsArr = null;

                // Парсим общие данные, такие как время, и длительность
                ParseCollection(smdrString, m_commonFields.Vars, m_parseConfig.ParseType, shift);

                // Заходим только, если список не пуст, и если есть направление, без него вывод на экран не возможен
                if (m_varList != null)
                {
                    // The key always exists, because GetDataFromSmdr adds every VarNameEnum value,
                    // so the direction field decides the call type even when its value is empty.
                    if (m_varList[VarNameEnum.Direction] != null)
                    {
                        for (var i = 0; i < m_calltypesFields.Count; i++)
                        {
                            // Смотрим какие у нас направления
                            FieldsGroup fieldGroup = m_calltypesFields[i];
                            // CondValue is read both as a comma-separated list of prefixes and,
                            // whole, as a regular expression; for example "9,8" matches direction
                            // "912" by its prefix.
                            var conditionsArr = fieldGroup.CondValue.Split(',');

                            // В коллекции полей парсинга могут быть группы, пустые по направлению.
                            // Для таких проверок бессмысленны, а так же возникает ошибка по выходу за рамки строки, ибо нечего проверять
                            if (String.IsNullOrEmpty(fieldGroup.CondValue))
                            {
                                continue;
                            }

                            // В случае, если:
                            // 1) строка полностью определена, в этом случае по индексу можно определить направление
                            if (CheckDirectionValue(Convert.ToString(m_varList[VarNameEnum.Direction].Value), conditionsArr)
                                // 2) направление определятся регулярным выражением (в случае УАТС - если начинается с номера внутренней АТС)
                                || Regex.IsMatch(Convert.ToString(m_varList[VarNameEnum.Direction].Value), fieldGroup.CondValue)
                                // 3) В случае, когда мы дошли до конца массива, используем последнюю группу
                                || (i == m_calltypesFields.Count - 1))
                            {
                                // A group without fields still sets the call type.
                                if (fieldGroup.Vars.Count > 0)
                                {
                                    // Устанавливаем поля направлений
                                    ParseCollection(smdrString, fieldGroup.Vars, m_parseConfig.ParseType, shift);
                                }

                                // Устанавливаем тип звонка
                                switch (fieldGroup.FieldsType)
                                {
                                    case FieldsTypeEnum.Income:
                                        callPartType = CallPartTypeEnum.Incoming;
                                        break;

                                    case FieldsTypeEnum.Outgoing:
                                        callPartType = CallPartTypeEnum.Outcoming;
                                        break;

                                    case FieldsTypeEnum.Info:
                                        callPartType = CallPartTypeEnum.Information;
                                        break;

                                    default:
                                        callPartType = CallPartTypeEnum.Undefined;
                                        break;
                                }

                                // Stops at the first matching group, so the fields of later groups
                                // are not read for this record.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Names the failure for the layout when the direction field cannot be
                        // found.
                        throw new InvalidSmdrFormatException("SmdrParserPlugin.SmdrParser.TestParse() : список полей не содержит направления или пуст ", _smdrArrivedString);
                    }
                }
                // Параметры таймингов
                // Присваивает переменным результат, определённым внутри цикла выше
                bool isDurationMissing = true;
                // Only fields that the layout includes and that survived reading are used;
                // ParseValue excludes a number that fails to parse and a string value that is
                // null.
                foreach (KeyValuePair<VarNameEnum, VarItem> item in m_varList)
                {
                    if (!item.Value.IsIncluded)
                    {
                        continue;
                    }

                    switch (item.Key)
                    {
                        // если поле StartDate входит
                        case VarNameEnum.StartDate:
                            {
                                // A start date from the text is used only when the layout takes
                                // dates from the text; otherwise the start date is derived below
                                // from the finish date.
                                var datetime = ParserHelper.FormatDate(item.Value.Format, item.Value.Value);

                                if (m_parseConfig.GetDateFromText)
                                {
                                    timeFromSmdr = datetime;
                                }
                            }
                            break;

                        // если поле  включено
                        case VarNameEnum.StartTime:
                            {
                                var datetime = ParserHelper.FormatDate(item.Value.Format, item.Value.Value);

                                // Only the time of day is kept, and a zero TimeSpan counts as
                                // unknown in the steps below, so a start of exactly 00:00:00 is
                                // also treated as unknown.
                                startTime = datetime.TimeOfDay;
                            }
                            break;

                        // если поле  включено
                        case VarNameEnum.EndDate:
                            {
                                var datetime = ParserHelper.FormatDate(item.Value.Format, item.Value.Value);

                                if (m_parseConfig.GetDateFromText)
                                {
                                    // With dates taken from the text, the end date replaces the
                                    // arrival date set earlier.
                                    realFinishDate = datetime;
                                }
                            }
                            break;

                        // если поле  включено
                        case VarNameEnum.EndTime:
                            {
                                var datetime = ParserHelper.FormatDate(item.Value.Format, item.Value.Value);

                                // Replaces the arrival-time default with the finish time read from
                                // the record.
                                realFinishTime = datetime.TimeOfDay;
                            }
                            break;

                        // если поле  включено
                        case VarNameEnum.Duration:
                            {
                                DateTime currDuration = ParserHelper.FormatDate(item.Value.Format, item.Value.Value);
                                // A default DateTime from FormatDate leaves the duration unknown,
                                // so it is computed later from the start and finish times.
                                if (currDuration != default(DateTime))
                                {
                                    talkTime = duration = currDuration.TimeOfDay;

                                    // Длительность определена из строки, пересчитывать её не нужно
                                    isDurationMissing = false;
                                }
                            }
                            break;

                        // если внешний номер включён
                        case VarNameEnum.FarNumber:
                            {
                                // Убираем кавычки и оставляем только цифры
                                farNumber = Convert.ToString(item.Value.Value).Trim().Trim('\'', '"');
                                // Keeps only digits, so "'+7 (123)'" becomes "7123".
                                farNumber = new String(farNumber.Where(c => Char.IsDigit(c)).ToArray());
                            }
                            break;

                        // если внутренний номер включён
                        case VarNameEnum.NearNumber:
                            {
                                // Same cleanup as the far number: quotes and every non-digit
                                // character are removed.
                                nearNumber = Convert.ToString(item.Value.Value).Trim().Trim('\'', '"');
                                nearNumber = new String(nearNumber.Where(c => Char.IsDigit(c)).ToArray());
                            }
                            break;

                        // если поле с информацией о внутренней линии включёно
                        case VarNameEnum.IternalLine:
                            {
                                // A value that does not parse leaves the internal line at 0.
                                Int32.TryParse(Convert.ToString(item.Value.Value), out internalLine);
                            }
                            break;

                    } // switch: конец перебора всех типов включённых / выключенных полей
                }

                // Если одно из времён не определено - вычисляем его по другому и длительности
                if (startTime == default(TimeSpan) && realFinishTime != default(TimeSpan))
                {
                    // Counts back from the finish by the talk time and wraps across midnight: a
                    // finish at 00:05 with a talk time of 00:10 gives a start of 23:55.
                    startTime = (realFinishTime > talkTime)
                        ? (realFinishTime - talkTime)
                        : (oneDaySpan - (talkTime - realFinishTime));
                }

                if (realFinishTime == default(TimeSpan) && startTime != default(TimeSpan))
                {
                    // Counts forward from the start and wraps past midnight: a start at 23:55 with
                    // a talk time of 00:10 gives 24:05, which becomes 00:05.
                    realFinishTime = ((startTime + talkTime) > oneDaySpan)
                        ? (startTime + talkTime) - oneDaySpan
                        : (startTime + talkTime);
                }

                // Если одна из дат не определена, то вычисляем её по другой дате
                if (timeFromSmdr == default(DateTime))
                {
                    // The start date is derived from the finish date. With no talk time, a start
                    // time later than the finish time means the call crossed midnight, giving the
                    // previous day. Otherwise a finish time not greater than the talk time also
                    // gives the previous day: a finish at 00:05 after 00:10 of talk started on the
                    // day before.
                    if (realFinishDate != default(DateTime))
                    {
                        if (talkTime == TimeSpan.Zero)
                        {
                            timeFromSmdr = (startTime > realFinishTime)
                                ? realFinishDate.Subtract(oneDaySpan)
                                : realFinishDate;
                        }
                        else
                        {
                            timeFromSmdr = (realFinishTime > talkTime)
                                ? realFinishDate
                                : realFinishDate.Subtract(oneDaySpan);
                        }
                    }
                }

                // Mirrors the step above: the finish date is the next day when the start time is
                // later than the finish time with no talk time, or when start plus talk time
                // passes a whole day; otherwise it is the start date.
                if (realFinishDate == default(DateTime))
                {
                    if (timeFromSmdr != default(DateTime))
                    {
                        if (talkTime == TimeSpan.Zero)
                        {
                            realFinishDate = (startTime > realFinishTime)
                                ? timeFromSmdr.Add(oneDaySpan)
                                : timeFromSmdr;
                        }
                        else
                        {
                            realFinishDate = ((startTime + talkTime) > oneDaySpan)
                                ? timeFromSmdr.Add(oneDaySpan)
                                : timeFromSmdr;
                        }
                    }
                }

                // Присваеиваем даты и времена
                start = timeFromSmdr.Date.Add(startTime);
                // Only the date parts of the derived dates are kept, with the times of day added
                // from the time values; a date that is still unknown contributes the default date.
                finish = realFinishDate.Date.Add(realFinishTime);

                // Если длительность не была определена из строки, то вычисляем её как конец минус начало звонка
                if (isDurationMissing)
                {
                    // Used only when no duration was read, and wraps across midnight: a start at
                    // 23:55 and a finish at 00:05 give 00:05 + (24:00 - 23:55) = 00:10. Both
                    // duration and talk time get this value.
                    talkTime = duration = startTime > realFinishTime
                                        ? realFinishTime + (oneDaySpan - startTime)
                                        : realFinishTime - startTime;
                }

                // The near number already holds only digits at this point.
                result = new TalkPart(start, finish, duration, talkTime, callPartType, internalLine, nearNumber.Trim(), farNumber, smdrString);

                return result;
            }
            catch (SmdrParserException) // В случае выбрасывания исключения идёт его перехват, исключение типа парсера перебрасывается далее
            {
                // Parser exceptions, including the configuration and length errors thrown above if
                // they derive from SmdrParserException, pass through unchanged.
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure, such as an index out of range in a field read, is wrapped
                // with the record text and the original exception.
                throw new SmdrParserException(String.Format("Error parsing OpenCom SMDR string." +
                    "\r\nException is: {0}\r\nException message is: {1}", ex.ToString(), ex.Message), smdrString, ex);
            }
        }
        /// <summary>
        /// Returns the Example of the first group of the given call type, or null when there is no
        /// layout, no such group, or a blank example.
        /// </summary>
        public string GetExamplesPath(FieldsTypeEnum _callType)
        {
            FieldsGroup group = null;
			if (ParseConfig != null)
			{
				group = ParseConfig.FieldsArr.Where(x => x.FieldsType == _callType).FirstOrDefault();

				if (group != null && !String.IsNullOrWhiteSpace(group.Example))
				{
					return group.Example;
				}
			}

            return null;
        }

        #endregion

        /// <summary>
        /// Builds a sample record from the values stored in the layout, using the common fields
        /// plus, for a non-common type, the fields of the first group of that type. Items are
        /// written in position order; the text built so far is passed as the record to each value,
        /// so a formatted string value can draw on the text already written.
        /// </summary>
        public static string ParseSmdrToString(SmdrData _data, FieldsTypeEnum _callType = FieldsTypeEnum.Common)
        {
            StringBuilder result = new StringBuilder();
            // The common group's fields always come first; the call-type fields are appended and
            // then sorted together.
            List<BaseItem> parsingArray = new List<BaseItem>(_data.FieldsArr.Where(x => x.FieldsType == FieldsTypeEnum.Common).FirstOrDefault().Vars);

            if (_callType != FieldsTypeEnum.Common)
            {
                FieldsGroup callConfig = _data.FieldsArr.Where(x => x.FieldsType == _callType).FirstOrDefault();
                if (callConfig != null && callConfig.Vars != null)
                {
                    parsingArray.AddRange(callConfig.Vars);
                }
            }

            // Sorting by position lets the writers below rely on positions only growing, apart
            // from overlaps.
            parsingArray = parsingArray.OrderBy(x => x.Position).ToList();

            if (_data.ParseType == ParserTypeEnum.Delimited)
            {
                int lastPos = 0;

                foreach (var item in parsingArray)
                {
                    DelimitedItem v = (DelimitedItem)item;

                    // Delimited positions count fields, so the gap is filled with separators:
                    // moving from position 0 to position 2 with ";" writes ";;" before the value.
                    int distanceToPrev = v.Position - lastPos;
                    if (distanceToPrev > 0)
                    {
                        result.Append(String.Concat(Enumerable.Repeat(v.Separator, distanceToPrev)));
                    }

                    if (v.Var.Type == ValTypeEnum.coll)
                    {
                        // Sub-items of a collection field are written as fixed-position text.
                        result.Append(ParseFixedPositionItems(v.VarsArray.ToArray(), result.ToString()));
                    }
                    else
                    {
                        result.Append(ParseVar(v.Var, result.ToString()));
                    }

                    lastPos = v.Position;
                }
            }
            else
            {
                result.Append(ParseFixedPositionItems(parsingArray.ToArray(), result.ToString()));
            }

            return result.ToString();
        }

        /// <summary>
        /// Reads the field groups and shift item from the layout and rebuilds the result table with
        /// a fresh VarItem per name. Every value from the previous record is dropped, and only the
        /// inclusion flags depend on the layout.
        /// </summary>
        private void GetDataFromSmdr()
        {
            m_commonFields = ParserHelper.GetCommonFields(m_parseConfig);
            m_calltypesFields = ParserHelper.GetCallTypeFields(m_parseConfig);
            m_shiftItem = ParserHelper.GetShift(m_commonFields);

            var includedVars = new List<VarNameEnum>();

            foreach (var fieldGroup in m_parseConfig.FieldsArr)
            {
                if (fieldGroup.Vars != null)
                {
                    foreach (var item in fieldGroup.Vars)
                    {
                        // For a collection in a delimited layout, the names of its sub-items are
                        // marked included.
                        if (item.Var.Type == ValTypeEnum.coll)
                        {
                            if (m_parseConfig.ParseType == ParserTypeEnum.Delimited && ((DelimitedItem)item).VarsArray.Count > 0)
                            {
                                includedVars.AddRange(((DelimitedItem)item).VarsArray.Select(x => x.EnumName).Where(x => !includedVars.Contains(x)));
                            }
                        }
                        else
                        {
                            // Any non-collection item marks the names of all items in its group,
                            // so a collection item's own name is included when it shares a group
                            // with another item; names already present are not added again.
                            includedVars.AddRange(fieldGroup.Vars.Select(x => x.EnumName).Where(x => !includedVars.Contains(x)));
                        }
                    }
                }
            }

            // Every enum value gets a new entry, so the Direction lookup in Parse never misses a
            // key.
            foreach (VarNameEnum item in Enum.GetValues(typeof(VarNameEnum)))
            {
                if (includedVars.Contains(item))
                {
                    m_varList[item] = new VarItem(true);
                }
                else
                {
                    m_varList[item] = new VarItem(false);
                }
            }
        }

        /// <summary>
        /// Метод для тупого подставления в смдр строку значенийния параметров 
        /// в соответствии с конфигурационным файлом.
        /// Решение по пути наименьшего сопротивления, так не нужно ничего высчитывать.
        /// </summary>
        private static string ParseFixedPositionItems(BaseItem[] _items, string _smdr, int _shift = 0)
        {
            // lastPos always equals the length written so far, so an item that starts before it
            // overlaps earlier text. For example, after "abcd" at 0, an item at 2 removes "cd" and
            // writes its own text from position 2; an item that starts past the end is preceded by
            // spaces.
            StringBuilder result = new StringBuilder();
            int lastPos = 0;

            foreach (BaseItem si in _items)
            {
                var fpi = (FixedPositionItem)si;
                if (fpi.Position < lastPos)
                {
                    var lastItemText = ParseFixedItem(fpi.Var, fpi.Length, _smdr, _shift);
                    result.Remove(fpi.Position, lastPos - fpi.Position).Insert(fpi.Position, lastItemText);
                }
                else
                {
                    if (fpi.Position > lastPos)
                    {
                        result.Insert(lastPos, String.Concat(Enumerable.Repeat(' ', fpi.Position - lastPos)));
                    }
                    result.Insert(fpi.Position, ParseFixedItem(fpi.Var, fpi.Length, _smdr, _shift));
                }
                lastPos = result.Length;
            }
            return result.ToString();
        }

		/// <summary>
		/// An item with no stored value becomes UNDEFINED_CHAR repeated to its length. A longer
		/// value is cut to the length; a shorter value is not padded, and the next item's position
		/// supplies the spaces.
		/// </summary>
		private static string ParseFixedItem(Var _var, int _length, string _smdr, int _shift = 0)
		{
			if (String.IsNullOrEmpty(_var.Value))
			{
				return String.Concat(Enumerable.Repeat(UNDEFINED_CHAR, _length));
			}
			string parsedVar = ParseVar(_var, _smdr, _shift);
			if (parsedVar != null && parsedVar.Length > _length)
			{
				parsedVar = parsedVar.Substring(0, _length);
			}
			return parsedVar;
		}

        /// <summary>
        /// Builds the sample text for one stored value, or null when it cannot. Numbers are divided
        /// by a nonzero Multiplier, reversing the multiplication ParseValue applies, so "120" with
        /// multiplier 60 gives "2". Dates are produced only when a Multiplier is set: a nonzero one
        /// gives seconds since midnight divided by it, so 00:02:30 with multiplier 1 gives "150",
        /// while zero gives the date text in the item's Format.
        /// </summary>
        private static string ParseVar(Var _var, string _smdr, int _shift = 0)
        {
            switch (_var.Type)
            {
                case ValTypeEnum.num:
                    int tmpInt = 0;
                    if (!Int32.TryParse(_var.Value, out tmpInt))
                    {
                        return null;
                    }
                    if (_var.Multiplier != null && _var.Multiplier != 0)
                    {
                        tmpInt /= _var.Multiplier.Value;
                    }

                    return Convert.ToString(tmpInt);

                case ValTypeEnum.date:
                    if (_var.Multiplier != null)
                    {
                        DateTime tmpDate;
                        if (!DateTime.TryParseExact(_var.Value, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDate))
                        {
                            return null;
                        }

                        if (_var.Multiplier != null && _var.Multiplier != 0)
                        {
                            return Convert.ToString(((((tmpDate.Hour) * 60 + tmpDate.Minute) * 60) + tmpDate.Second) / _var.Multiplier.Value);
                        }
                        if (String.IsNullOrEmpty(_var.Format))
                        {
                            return Convert.ToString(tmpDate);
                        }

                        return tmpDate.ToString(_var.Format);
                    }
                    return null;

                case ValTypeEnum.str:
                    if (!String.IsNullOrEmpty(_var.Format))
                    {
                        // The worked-out string is returned; the configuration item keeps its value.
                        return ParserHelper.WorkoutString(_var.Format, _smdr, _var.Value, _shift);
                    }
                    return Convert.ToString(_var.Value);
            }
            return null;
        }

        /// <summary>
        /// Метод для определения параметров и обработки параметров СМДР.
        /// </summary>
        /// <returns>
        /// Всегда false
        /// </returns>
        private bool ParseCollection(string _smdrString, IEnumerable<BaseItem> _vars, ParserTypeEnum _parseType, int _shift = 0)
        {
            foreach (var item in _vars)
            {
                switch (_parseType)
                {
                    case ParserTypeEnum.Delimited:
                        ParseDelimitedItems(_smdrString, item as DelimitedItem);
                        break;

                    case ParserTypeEnum.FixedPosition:

                        ParseFixedPositionItems(_smdrString, item as FixedPositionItem, _shift);
                        break;
                }
            }
            return false;
        }

        /// <summary>
        /// Основной метод парсера, используется для парсинга параметров с фиксированной длиной
        /// </summary>
        public void ParseFixedPositionItems(string _smdrString, FixedPositionItem _item, int _shift = 0)
        {
            if (_item != null)
            {
                if (_item.Position > -1 && _item.Length > 0)
                {
                    int overPosition = (_item.Position + _shift + _item.Length) - _smdrString.Length;
                    string smdrText = (overPosition > 0)
                        ? _smdrString.Substring(_item.Position + _shift, _smdrString.Length - _item.Position - _shift - 1)
                        : _smdrString.Substring(_item.Position + _shift, _item.Length);
                    ParseValue(_item.EnumName, _item.Var, smdrText, _smdrString, _shift);
                }
            }
        }

        /// <summary>
        /// Для парсинга значений с делиметром
        /// </summary>
        public void ParseDelimitedItems(string _smdrString, DelimitedItem _item)
        {
            if (_item != null)
            {
                string smdrText = String.Empty;
                // The string is split once and reused while the separator stays the same. The
                // separator is taken literally, as the configurator checks it, so '|' or '.' split
                // as themselves.
                if (!_item.Separator.Equals(m_lastSeparator) || m_sepStringsArr == null)
                {
                    m_sepStringsArr = Regex.Split(_smdrString, Regex.Escape(_item.Separator)).ToList();
                    m_lastSeparator = _item.Separator;
                }

                // A position outside the split fields leaves the value unread, with the initial
                // value that GetDataFromSmdr gave it.
                if (_item.Position > -1 && _item.Position < m_sepStringsArr.Count)
                {
                    smdrText = m_sepStringsArr[_item.Position];
                    ParseValue(_item.EnumName, _item.Var, smdrText, _smdrString);
                }
                if (_item.VarsArray != null)
                {
                    ParseCollection(_smdrString, _item.VarsArray.ToArray(), ParserTypeEnum.FixedPosition);
                }
            }
        }

        /// <summary>
        /// Converts a field's text and stores it under its name in the result table.
        /// SkipCharsBeforeParse may adjust both the format and the text first. With a regular
        /// expression, the values of all capture groups are joined, so "(\d+):(\d+)" on "12:34"
        /// gives "1234", and no match gives an empty string. A copy of the field settings carries
        /// the adjusted format, so the layout item is left as it was. The empty string it returns
        /// is not used by its callers.
        /// </summary>
        private string ParseValue(VarNameEnum _name, Var _varParams, string _value, string _smdr, int _shift = 0)
        {
            var format = _varParams.Format;
            ParserHelper.SkipCharsBeforeParse(ref format, ref _value);
            if (_varParams.IsRegex)
            {
                Regex rx = new Regex(_varParams.RegexFormat);
                Match resMatch = rx.Match(_value);
                var str = "";
                for (int i = 1; i < resMatch.Groups.Count; i++)
                {
                    str += (resMatch.Groups[i].Value == null ? "" : resMatch.Groups[i].Value);
                }
                _value = str;
            }
            _varParams = new Var(_varParams.Type, format, _varParams.Multiplier, _varParams.Value);
            switch (_varParams.Type)
            {
                case ValTypeEnum.num:
                    int tmpInt = 0;
                    if (Int32.TryParse(_value, out tmpInt))
                    {
                        // With a Multiplier the stored value is the product, for example "5" with
                        // multiplier 60 stores 300; otherwise the parsed int is stored.
                        m_varList[_name].Value = _varParams.Multiplier.HasValue ? (object)(tmpInt * _varParams.Multiplier) : tmpInt;
                        if (!String.IsNullOrWhiteSpace(_varParams.Format))
                            m_varList[_name].Format = _varParams.Format;
                    }
                    else
                    {
                        // Text that is not a number removes the field from this record, so Parse
                        // skips it.
                        m_varList[_name].IsIncluded = false;
                    }
                    break;

                case ValTypeEnum.date:
                    // The stored DateTime is passed to FormatDate again when Parse combines the
                    // times.
                    m_varList[_name].Value = ParserHelper.FormatDate(_varParams.Format, _value);
                    break;

                case ValTypeEnum.str:
                    if (_value != null)
                    {
                        if (!String.IsNullOrWhiteSpace(_varParams.Format))
                        {
                            m_varList[_name].Format = _varParams.Format;
                            m_varList[_name].Value = ParserHelper.WorkoutString(_varParams.Format, _smdr, _value, _shift);
                        }
                        else
                        {
                            m_varList[_name].Value = _value;
                        }
                    }
                    else
                    {
                        m_varList[_name].IsIncluded = false;
                    }
                    break;

                default:
                    m_varList[_name].Value = _value;
                    break;
            }
            return String.Empty;
        }

        /// <summary>
        /// Reads the shift field at shift 0 and returns its number, also storing it in m_shift; a
        /// value of "3" moves every fixed-position field three characters right. Any failure, or
        /// text that is not a number, gives 0.
        /// </summary>
        private int CheckShiftValue(string _smdrString)
        {
            int res = 0;
            try
            {
                ParseFixedPositionItems(_smdrString, m_shiftItem, 0);
                Int32.TryParse(Convert.ToString(m_varList[VarNameEnum.PositionShift].Value), out res);
            }
            catch
            {
            }
            return m_shift = res;
        }

        /// <summary>
        /// True when the direction starts with any of the conditions: "0123" matches "01". An empty
        /// condition, as from a trailing comma, matches any direction.
        /// </summary>
        private bool CheckDirectionValue(string _directionValue, string[] _conditionsArr)
        {
            foreach (var condition in _conditionsArr)
            {
                if (_directionValue.Length >= condition.Length)
                {
                    if (_directionValue.Substring(0, condition.Length) == condition)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
