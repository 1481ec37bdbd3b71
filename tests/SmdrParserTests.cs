/*
 * Drives the plug-in through IPbxDataParser, the way the host uses it: a layout file in the
 * configs folder is named to the SmdrParser constructor, and then lines are parsed. Fixed-position
 * and delimited layouts both yield a TalkPart with call type, times, numbers and line. The end
 * time is start plus duration, or the arrival time when the layout has no dates. A bad line is
 * skipped in a queue unless nothing parses, a line of the wrong length is refused with an inner
 * length exception, and a layout file that is missing at construction is picked up by a later
 * parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SmdrCommon;
using SmdrParserPlugin.Data;
using Xunit;

namespace SmdrParserPlugin.Tests
{
    /// <summary>
    /// The plug-in as the host joins it: a layout file in the configs folder, the parser created
    /// with its name and used through IPbxDataParser.
    /// </summary>
    public class SmdrParserTests
    {
        /// <summary>
        /// The standard layout expects lines of exactly this length; one extra trailing space gets
        /// the line refused.
        /// </summary>
        private const string STANDARD_LINE = "14/12/2026 10:15:30 00:05:12 201   84951234567      03 I";

        [Fact]
        public void FixedPositionLineGivesTheCallPart()
        {
            using (var layouts = new Layouts())
            {
                IPbxDataParser parser = new SmdrParser(layouts.AddStandard());

                TalkPart part = parser.Parse(new ArrivedString(STANDARD_LINE));

                Assert.Equal(CallPartTypeEnum.Incoming, part.CallPartType);
                Assert.Equal(new DateTime(2026, 12, 14, 10, 15, 30), part.StartTime);
                // The end is the start plus the duration: 10:15:30 plus 5:12 gives 10:20:42.
                Assert.Equal(new DateTime(2026, 12, 14, 10, 20, 42), part.EndTime);
                Assert.Equal(new TimeSpan(0, 5, 12), part.SpeechLength);
                Assert.Equal("3", part.InternalLine);
                Assert.Equal("201", part.NearNum);
                Assert.Equal("84951234567", part.FarNum);

                // A line number that does not parse leaves out that line only.
                Assert.Equal("0", parser.Parse(new ArrivedString(STANDARD_LINE.Replace(" 03 ", " xx "))).InternalLine);
                Assert.Equal("3", parser.Parse(new ArrivedString(STANDARD_LINE)).InternalLine);
            }
        }

        [Fact]
        public void DelimitedLineReadsTheCollectionSubFields()
        {
            // The first "|"-separated field holds the date and time, and its sub-fields are read
            // at fixed positions inside it.
            var collection = new DelimitedItem(VarNameEnum.Collection, 0, "|", 0, ValTypeEnum.coll, new List<FixedPositionItem>
            {
                new FixedPositionItem(VarNameEnum.StartDate, 0, 10, ",", ValTypeEnum.date, _format: "dd.MM.yyyy"),
                new FixedPositionItem(VarNameEnum.StartTime, 11, 8, ",", ValTypeEnum.date, _format: "HH:mm:ss"),
            });
            var common = new FieldsGroup(new List<BaseItem>
            {
                collection,
                new DelimitedItem(VarNameEnum.Duration, 1, "|", 0, ValTypeEnum.date, FieldsTypeEnum.Common, _format: "S"),
                new DelimitedItem(VarNameEnum.NearNumber, 2, "|", 0),
                new DelimitedItem(VarNameEnum.FarNumber, 3, "|", 0),
                new DelimitedItem(VarNameEnum.Direction, 4, "|", 0),
            }, FieldsTypeEnum.Common);
            // Dates are taken from the line text, not from the arrival time.
            var layout = new SmdrData("delimited", common) { ParseType = ParserTypeEnum.Delimited, GetDateFromText = true };
            // The groups' condition values are matched against the Direction field, so "out" gives
            // an outgoing call.
            layout.FieldsArr.Add(new FieldsGroup("in", FieldsTypeEnum.Income));
            layout.FieldsArr.Add(new FieldsGroup("out", FieldsTypeEnum.Outgoing));

            using (var layouts = new Layouts())
            {
                IPbxDataParser parser = new SmdrParser(layouts.Add("delimited.xml", layout));

                TalkPart part = parser.Parse(new ArrivedString("14.12.2026 10:15:30|312|201|'+7 (495) 123-45-67'|out"));

                Assert.Equal(CallPartTypeEnum.Outcoming, part.CallPartType);
                Assert.Equal(new DateTime(2026, 12, 14, 10, 15, 30), part.StartTime);
                Assert.Equal(new DateTime(2026, 12, 14, 10, 20, 42), part.EndTime);
                Assert.Equal("201", part.NearNum);
                // Only the digits of the quoted number are kept: '+7 (495) 123-45-67' becomes
                // "74951234567".
                Assert.Equal("74951234567", part.FarNum);

                // Fields missing at the end are left empty, not taken from the line before.
                part = parser.Parse(new ArrivedString("14.12.2026 10:15:30|312|201"));
                Assert.Equal("201", part.NearNum);
                Assert.Equal("", part.FarNum);
            }
        }

        [Fact]
        public void QueueSkipsABadLineUnlessNothingWasParsed()
        {
            using (var layouts = new Layouts())
            {
                IPbxDataParser parser = new SmdrParser(layouts.AddStandard());
                var lines = new QueueEx<ArrivedString>();
                lines.Enqueue(new ArrivedString("garbage"));
                lines.Enqueue(new ArrivedString(STANDARD_LINE));
                lines.Enqueue(new ArrivedString("garbage"));

                // The garbage lines before and after are dropped, one part comes out, and the
                // queue is drained.
                Assert.Single(parser.Parse(lines));
                Assert.Empty(lines);

                lines.Enqueue(new ArrivedString("garbage"));
                // When no line in the queue parses, the call throws instead of returning nothing.
                Assert.Throws<InvalidSmdrFormatException>(() => parser.Parse(lines));
            }
        }

        [Fact]
        public void LineOfTheWrongLengthIsRefused()
        {
            using (var layouts = new Layouts())
            {
                IPbxDataParser parser = new SmdrParser(layouts.AddStandard());

                var error = Assert.Throws<InvalidSmdrFormatException>(() => parser.Parse(new ArrivedString(STANDARD_LINE + " ")));

                // The length failure is wrapped as the inner exception of the general format
                // exception.
                Assert.IsType<InvalidSmdrStringLengthException>(error.InnerException);
            }
        }

        [Fact]
        public void WithoutDatesTheEndIsTheArrivalAndTheStartMayBeTheDayBefore()
        {
            var common = new FieldsGroup(new List<BaseItem>
            {
                new FixedPositionItem(VarNameEnum.Duration, 0, 8, ",", ValTypeEnum.date, _format: "HH:mm:ss"),
                new FixedPositionItem(VarNameEnum.NearNumber, 9, 3, ","),
                new FixedPositionItem(VarNameEnum.Direction, 13, 1, ","),
            }, FieldsTypeEnum.Common);
            var layout = new SmdrData("nodates", common);
            layout.FieldsArr.Add(new FieldsGroup("I", FieldsTypeEnum.Income));
            layout.FieldsArr.Add(new FieldsGroup("O", FieldsTypeEnum.Outgoing));

            using (var layouts = new Layouts())
            {
                IPbxDataParser parser = new SmdrParser(layouts.Add("nodates.xml", layout));
                // With no date fields, the arrival time is the only clock the parser has.
                var line = new ArrivedString("00:05:12 201 O") { ArrivedTime = new DateTime(2026, 12, 15, 0, 3, 0) };

                TalkPart part = parser.Parse(line);

                Assert.Equal(CallPartTypeEnum.Outcoming, part.CallPartType);
                // The end is the arrival time, 00:03:00, and the start is 5:12 earlier, 23:57:48
                // on the day before.
                Assert.Equal(new DateTime(2026, 12, 14, 23, 57, 48), part.StartTime);
                Assert.Equal(new DateTime(2026, 12, 15, 0, 3, 0), part.EndTime);
            }
        }

        [Fact]
        public void LayoutMissingAtStartIsLoadedByALaterParse()
        {
            using (var layouts = new Layouts())
            {
                // The parser is created before the layout file exists.
                IPbxDataParser parser = new SmdrParser(Layouts.STANDARD);

                Assert.Throws<InvalidSmdrFormatException>(() => parser.Parse(new ArrivedString(STANDARD_LINE)));

                layouts.AddStandard();
                // Once the file is there, the next parse loads it and succeeds.
                Assert.Equal("84951234567", parser.Parse(new ArrivedString(STANDARD_LINE)).FarNum);
            }
        }
    }
}
