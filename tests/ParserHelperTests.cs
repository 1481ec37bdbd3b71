/*
 * Pins down the ParserHelper rules for reading dates, times and strings out of a record.
 * FormatDate finds a value inside surrounding text and returns default(DateTime) when the format
 * does not fit. The format pre-processing steps rewrite the format and value together by
 * reference: MultiplyDateTimeValue scales a value, SkipCharsBeforeParse drops characters, and
 * HourFix pads a one-letter hour. TryParseFormated reads Unix seconds (U) and plain seconds (S) as
 * well as ordinary formats. WorkoutString cuts a value by the first matching condition, and
 * TimeConverter shows format letters in Russian and converts them back.
 */
using System;
using SmdrParserPlugin.Data;
using SmdrParserPlugin.Helpers;
using Xunit;

namespace SmdrParserPlugin.Tests
{
    /// <summary>
    /// The rules that reading dates, times and strings out of a record rests on.
    /// </summary>
    public class ParserHelperTests
    {
        [Fact]
        public void FormatDateFindsTheValueFixesTheHourAndKeepsDates()
        {
            // The time is found inside text with extra characters around it.
            Assert.Equal(new TimeSpan(9, 41, 0), ParserHelper.FormatDate("HH:mm", "at 09:41 ").TimeOfDay);
            Assert.Equal(new TimeSpan(9, 41, 0), ParserHelper.FormatDate("H:mm", "9:41").TimeOfDay);
            // A format that does not fit gives default(DateTime), not an exception.
            Assert.Equal(default(DateTime), ParserHelper.FormatDate("HH:mm:ss", "09:41"));
            // A U format treats the value as seconds added to UnixTimeStart.
            Assert.Equal(ParserHelper.UnixTimeStart.AddSeconds(1765707330), ParserHelper.FormatDate("U", "1765707330"));

            var parsed = new DateTime(2026, 12, 14, 10, 15, 30);
            // The DateTime overload returns an already parsed value unchanged.
            Assert.Equal(parsed, ParserHelper.FormatDate("HH:mm", parsed));
        }

        [Fact]
        public void MultiplyDateTimeValueScalesAndPadsTheToken()
        {
            string format = "(m)5ss";
            string value = "312";
            // Here the first digit 3 is multiplied by 5 to get 15, the token becomes two m
            // letters, and the remaining "12" stays as seconds, giving "1512".
            ParserHelper.MultiplyDateTimeValue(ref format, ref value);
            Assert.Equal("mmss", format);
            Assert.Equal("1512", value);

            // 2 times 60 gives 120, written with the width of 3 from the token.
            format = "(s,3)60";
            value = "2";
            ParserHelper.MultiplyDateTimeValue(ref format, ref value);
            Assert.Equal("sss", format);
            Assert.Equal("120", value);

            format = "(m)5ss";
            value = "x12";
            // A value that is not numeric leaves both format and value untouched.
            ParserHelper.MultiplyDateTimeValue(ref format, ref value);
            Assert.Equal("(m)5ss", format);
            Assert.Equal("x12", value);
        }

        [Fact]
        public void SkipCharsBeforeParseDropsLeadingOrPlacedChars()
        {
            string format = "[2]HH:mm";
            string value = "ab09:41";
            // The bracket at the start removes two leading characters, "ab".
            ParserHelper.SkipCharsBeforeParse(ref format, ref value);
            Assert.Equal("HH:mm", format);
            Assert.Equal("09:41", value);

            format = "HH[3,1]mm";
            value = "09h41";
            // A bracket inside the format removes the separator character "h" from the value, and
            // the bracket is removed from the format.
            ParserHelper.SkipCharsBeforeParse(ref format, ref value);
            Assert.Equal("HHmm", format);
            Assert.Equal("0941", value);
        }

        [Fact]
        public void HourFixPadsOnlyASingleHourLetter()
        {
            string format = "h:mm";
            string value = "9:05";
            // Both the letter and the value are widened so an exact two-digit hour parse succeeds:
            // "9:05" becomes "09:05".
            ParserHelper.HourFix(ref format, ref value);
            Assert.Equal("hh:mm", format);
            Assert.Equal("09:05", value);

            format = "HH:mm";
            value = "19:05";
            // An hour that is already two letters is left alone.
            ParserHelper.HourFix(ref format, ref value);
            Assert.Equal("HH:mm", format);
            Assert.Equal("19:05", value);
        }

        [Fact]
        public void TryParseFormatedReadsUnixTimeAndSeconds()
        {
            DateTime time;
            // 86400 seconds is 24 × 3600, one day after the Unix epoch; the comparison is made in
            // UTC.
            Assert.True("86400".TryParseFormated("UUUUU", out time));
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), time.ToUniversalTime());

            // 312 seconds is 5 minutes 12 seconds, placed on the minimum date.
            Assert.True("312".TryParseFormated("SSS", out time));
            Assert.Equal(new DateTime(1, 1, 1, 0, 5, 12), time);

            Assert.False("3x2".TryParseFormated("SSS", out time));
            // Leading spaces in the value are tolerated.
            Assert.True(" 9:05".TryParseFormated("HH:mm", out time));
            Assert.Equal(new TimeSpan(9, 5, 0), time.TimeOfDay);
            Assert.True("14/12/2026 10:15:30".TryParseFormated("dd/MM/yyyy HH:mm:ss", out time));
            Assert.Equal(new DateTime(2026, 12, 14, 10, 15, 30), time);
        }

        [Fact]
        public void WorkoutStringCutsByTheFirstMatchingCondition()
        {
            // Conditions are separated by ";", and each is a quoted regular expression followed by
            // two numbers after "-".
            const string conditions = "\"^9\"-2,4; \"^8\"-0,2";
            const string record = "ab1234567";

            // "95" matches ^9, and the numbers 2,4 cut "12" out of "ab1234567"; the last argument
            // 1 moves the cut along by one, giving "23".
            Assert.Equal("12", ParserHelper.WorkoutString(conditions, record, "95", 0));
            Assert.Equal("23", ParserHelper.WorkoutString(conditions, record, "95", 1));
            Assert.Equal("ab", ParserHelper.WorkoutString(conditions, record, "85", 0));
            // When no condition matches, the value itself comes back.
            Assert.Equal("58", ParserHelper.WorkoutString(conditions, record, "58", 0));
            // A cut that runs past the end of the record gives back the matched value.
            Assert.Equal("95", ParserHelper.WorkoutString("\"^9\"-2,40", record, "95", 0));
        }

        [Fact]
        public void TimeConverterShowsTimeFormatsInRussianAndBack()
        {
            var time = new BaseItem(VarNameEnum.StartDate);
            const string format = "dd.MM.yyyy HH:mm:ss";

            string shown = TimeConverter.Convert(format, time);

            Assert.Equal("дд.ММ.гггг ЧЧ:мм:сс", shown);
            Assert.Equal(format, TimeConverter.ConvertBack(shown, time));
            // A field that is not a date keeps its format text unchanged.
            Assert.Equal("hh", TimeConverter.Convert("hh", new BaseItem(VarNameEnum.FarNumber)));
        }
    }
}
