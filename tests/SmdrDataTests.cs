/*
 * Covers what the configurator does with a layout: test-parsing its test package, copying it,
 * building sample text from field positions, and listing and removing layout files. LoadForEditing
 * prepares a layout the way the pattern window does, in a fixed order: sub-field types, the
 * Direction rows for each group, parent links, the display list and finally the loaded flag.
 * TestParse fills each displayed row's Result, and a field it cannot read is marked as an error
 * without being moved. The file tests also change the shared layout-folder setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SmdrParserPlugin.Data;
using SmdrParserPlugin.Helpers;
using Xunit;

namespace SmdrParserPlugin.Tests
{
    /// <summary>
    /// What the configurator does with a layout: test-parse its test package, build sample text,
    /// list and remove layout files.
    /// </summary>
    public class SmdrDataTests
    {
        /// <summary>
        /// Loads a layout as the configurator's pattern window does before its first test parse:
        /// each call-type group gets a Direction row with the group's condition at the common
        /// Direction position, and every row but the common Direction is displayed.
        /// </summary>
        private static SmdrData LoadForEditing(string _path)
        {
            // Reads and builds the layout from the file.
            SmdrData smdr = ParserHelper.GetSmdrObject(_path);
            // Done before parent links are set, which happens only after the extra rows exist.
            smdr.SetSubFieldsType();
            // The first group holds the common fields; First throws when the layout has no
            // Direction row.
            BaseItem commonDirection = smdr.FieldsArr[0].Vars.First(i => i.EnumName == VarNameEnum.Direction);
            foreach (FieldsGroup group in smdr.FieldsArr.Where(g => g.FieldsType == FieldsTypeEnum.Income || g.FieldsType == FieldsTypeEnum.Outgoing))
            {
                // Each row reads one character at the common Direction position and carries the
                // group's condition value as its value.
                var direction = new FixedPositionItem(VarNameEnum.Direction, commonDirection.Position, 1, ",", _fieldCallType: group.FieldsType, _parentSmdr: smdr, _value: group.CondValue);
                group.Vars.Add(direction);
            }
            // Called after the new rows are added so that they get their parents too.
            smdr.SetParentBaseItems();
            // The common Direction row is excluded by reference, while the per-group Direction
            // rows stay.
            smdr.DisplayFields = smdr.FieldsArr.SelectMany(g => g.Vars).Where(i => i != commonDirection).ToList();
            smdr.IsLoaded = true;
            return smdr;
        }

        [Fact]
        public void TestParseFillsResultsAndMarksAFieldPastTheEnd()
        {
            using (var layouts = new Layouts())
            {
                var smdr = LoadForEditing(Path.Combine(layouts.Folder, layouts.AddStandard()));
                // Position 60 lies past the end of the layout's test package.
                var pastTheEnd = new FixedPositionItem(VarNameEnum.Transfer, 60, 2, ",", _parentSmdr: smdr);
                smdr.FieldsArr[0].Vars.Add(pastTheEnd);
                smdr.DisplayFields.Add(pastTheEnd);

                // The parse still reports success even though one field fails.
                Assert.True(smdr.TestParse());

                BaseItem Row(VarNameEnum _name, FieldsTypeEnum _type = FieldsTypeEnum.Common)
                {
                    return smdr.DisplayFields.First(i => i.EnumName == _name && i.FieldsCallTypeModel == _type);
                }
                // Duration is shown in the DurationTime format.
                Assert.Equal("00:05:12", Row(VarNameEnum.Duration).Result);
                Assert.Equal("84951234567", Row(VarNameEnum.FarNumber).Result);
                // The number "03" is shown as "3".
                Assert.Equal("3", Row(VarNameEnum.IternalLine).Result);
                // The incoming group's Direction row shows the group name when its condition
                // matches; the outgoing row stays empty.
                Assert.Equal(ResourcesEnum.Income, Row(VarNameEnum.Direction, FieldsTypeEnum.Income).Result);
                Assert.Equal("", Row(VarNameEnum.Direction, FieldsTypeEnum.Outgoing).Result);
                Assert.True(pastTheEnd.IsError);
                Assert.Equal(ResourcesEnum.WrongPosition, pastTheEnd.Result);
                // The failing row keeps its place at the end of the group.
                Assert.Same(pastTheEnd, smdr.FieldsArr[0].Vars.Last());

                // An unnamed row past the end is not checked, and every row keeps its slot.
                var unnamed = new FixedPositionItem(VarNameEnum.Empty, 70, 2, ",", _parentSmdr: smdr);
                // Placed just before the last row to check that positions are kept after a parse.
                smdr.FieldsArr[0].Vars.Insert(smdr.FieldsArr[0].Vars.Count - 1, unnamed);
                smdr.TestParse();
                Assert.Same(unnamed, smdr.FieldsArr[0].Vars[smdr.FieldsArr[0].Vars.Count - 2]);
                Assert.Same(pastTheEnd, smdr.FieldsArr[0].Vars.Last());
            }
        }

        [Fact]
        public void CopyOfALayoutLeavesTheSourceWhole()
        {
            using (var layouts = new Layouts())
            {
                SmdrData source = ParserHelper.GetSmdrObject(Path.Combine(layouts.Folder, layouts.AddStandard()));
                // The copy must cope with a row whose Var is null.
                source.FieldsArr[0].Vars[3].Var = null;

                var copy = new SmdrData(source);

                // Copying does not change the row count or the order in the source.
                Assert.Equal(7, source.FieldsArr[0].Vars.Count);
                Assert.Equal(source.FieldsArr[0].Vars.Select(i => i.EnumName), copy.FieldsArr[0].Vars.Select(i => i.EnumName));
                Assert.Equal("I", copy.FieldsArr[1].CondValue);
                // Cloning a row with a null Var still gives a Var.
                Assert.NotNull(new DelimitedItem(VarNameEnum.FarNumber) { Var = null }.Clone().Var);
            }
        }

        [Fact]
        public void ParseSmdrToStringPlacesSampleValues()
        {
            var common = new FieldsGroup(new List<BaseItem>
            {
                new FixedPositionItem(VarNameEnum.FarNumber, 4, 5, ",", _value: "12345"),
                new FixedPositionItem(VarNameEnum.NearNumber, 0, 3, ",", _value: "201"),
                new FixedPositionItem(VarNameEnum.IternalLine, 10, 2, ",", ValTypeEnum.num),
            }, FieldsTypeEnum.Common);
            var smdr = new SmdrData("sample", common);
            smdr.FieldsArr.Add(new FieldsGroup("I", FieldsTypeEnum.Income, new List<BaseItem>
            {
                new FixedPositionItem(VarNameEnum.Direction, 13, 1, ",", _value: "I"),
            }));

            // Values go to their positions with spaces in the gaps: "201" at 0, "12345" at 4 and
            // the value-less two-character number row at 10 as "xx".
            Assert.Equal("201 12345 xx", SmdrParser.ParseSmdrToString(smdr));
            // Passing a group type also places that group's Direction value, "I" at position 13.
            Assert.Equal("201 12345 xx I", SmdrParser.ParseSmdrToString(smdr, FieldsTypeEnum.Income));
        }

        [Fact]
        public void LayoutsAreListedAndRemovedByFileName()
        {
            using (var layouts = new Layouts())
            {
                layouts.AddStandard();
                Directory.CreateDirectory(Path.Combine(layouts.Folder, "more"));
                File.WriteAllText(Path.Combine(layouts.Folder, "more", "other.xml"), "<smdrData />");

                // The standard file name is passed so that its entry is the checked one.
                List<SmdrCheckListItem> listed = FilesAndFoldersWork.GetConfigPathes(Layouts.STANDARD);

                // Names are paths relative to the folder without the extension, including
                // subfolders; ordinal sorting makes the order stable.
                Assert.Equal(new[] { "StandardPbx", Path.Combine("more", "other") }, listed.Select(i => i.AtsName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
                Assert.True(listed.Single(i => i.IsChecked).FileName == Layouts.STANDARD);
                Assert.All(listed, i => Assert.True(File.Exists(FilesAndFoldersWork.GetConfigPath(i.FileName))));

                Assert.True(FilesAndFoldersWork.Remove(Layouts.STANDARD));
                Assert.False(File.Exists(Path.Combine(layouts.Folder, Layouts.STANDARD)));
                // Removing a file that no longer exists returns false.
                Assert.False(FilesAndFoldersWork.Remove(Layouts.STANDARD));

                // A folder setting that starts with "\" lies in the plug-in's folder.
                Properties.Settings.Default.XmlParserConfigsFolder = @"\layouts";
                // The changed setting stays in the shared Settings.Default after the test.
                Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(SmdrParser).Assembly.Location), "layouts"), FilesAndFoldersWork.GetFolderPath());
            }
        }
    }
}
