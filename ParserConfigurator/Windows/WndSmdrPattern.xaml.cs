/*
 * Runs a window for editing one record pattern against a sample record (the test package), through
 * a SmdrPatternViewModel. The constructor builds the view model, wires its requests to window
 * callbacks (file name check, grid sort, delete forwarding, close, highlighting, scrolling) and
 * fills the rich text box from the model. Text typed into the box goes back to the model through
 * LoadTestPackageToModel, and IsTypingProcessing stops the box rewrite there from re-entering.
 * Selecting a grid row, or a highlight request from the model, paints the whole sample white and
 * then the chosen field red or light green. While the box has focus, moving the caret shows a
 * character position for fixed-position parsing or a field number for delimited parsing, plus the
 * selection length.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ParserConfigurator.ViewModel;
using SmdrParserPlugin.Data;

namespace ParserConfigurator.Windows
{
    public partial class WndSmdrPattern : Window
    {
        /// <summary>
        /// True while LoadTestPackageToModel may rewrite the box, so the TextChanged that the
        /// rewrite raises does not push the text again.
        /// </summary>
        private bool IsTypingProcessing;

        /// <summary>
        /// Raised only by forwarding the view model's DeleteXml through DeleteXmlCall, which
        /// invokes it directly, so a subscriber is expected to be attached by then.
        /// </summary>
        public event Action<string, string> DeleteXml;

        /// <summary>
        /// With no _smdrData the view model is built from the list alone, and isDefaultFolderItem
        /// is not passed on.
        /// </summary>
        public WndSmdrPattern(List<SmdrCheckListItem> _smdrList = null, SmdrData _smdrData = null, bool isDefaultFolderItem = true, bool isStandaloneMode = false)
        {
            InitializeComponent();
            IsTypingProcessing = false;
            SmdrPatternViewModel vm = _smdrData == null
                ? new SmdrPatternViewModel(_smdrList, this, isStandaloneMode)
                : new SmdrPatternViewModel(_smdrList, _smdrData, this, isDefaultFolderItem, isStandaloneMode);
            vm.SaveFilenameCheck += SaveFileNameCheck;
            vm.GetSortProperty += DataGridSort;
            vm.GetSortDirection += DataGridSortDirection;
            vm.DeleteXml += DeleteXmlCall;
            vm.RequestClose += vm_RequestClose;
            // Smdr must already be set by the view model's constructor, since its event is
            // subscribed here.
            vm.Smdr.HighLightItemInTestPackage += HighLightItem;
            vm.DataGridScrollSelected += ScrollGridInSelected;
            DataContext = vm;
            // Must follow the DataContext assignment, because the load reads the view model
            // through DataContext and does nothing without it.
            LoadTestPackageFromModel();
        }

        private void vm_RequestClose(object sender, EventArgs e)
        {
            // Reports success to the caller before the window closes.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Clicking the watermark sends it behind the box (ZIndex 0) so typing goes to the box.
        /// </summary>
        private void TextBlock_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            Watermark.SetValue(Panel.ZIndexProperty, 0);
            txtPackage.Focus();
        }

        private void txtPackage_LostFocus_1(object sender, RoutedEventArgs e)
        {
            // The range's text ends with the paragraph break, which an empty box also has.
            if (new TextRange(txtPackage.Document.ContentStart, txtPackage.Document.ContentEnd).Text.TrimEnd('\n', '\r') == string.Empty)
            {
                Watermark.SetValue(Panel.ZIndexProperty, 1);
            }
            // The position and length indicators are only meaningful while the box has the caret.
            CursorPosition.Visibility = Visibility.Hidden;
            SelectionLength.Visibility = Visibility.Hidden;
        }

        private void RadioButtonFixedChecked(object sender, RoutedEventArgs e)
        {
            LengthColumn.Visibility = Visibility.Visible;
        }

        private void RadioButtonDelimitedChecked(object sender, RoutedEventArgs e)
        {
            LengthColumn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Indicators update only while the box has focus, so selection changes made while it is
        /// unfocused show nothing.
        /// </summary>
        private void txtPackage_SelectionChanged_1(object sender, RoutedEventArgs e)
        {
            if (txtPackage.IsFocused)
            {
                ShowIndex();
            }
        }

        /// <summary>
        /// Re-highlighting is skipped when there is no sample or when the selected row is already
        /// the one HighLightItem last painted.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, RoutedEventArgs e)
        {
            SmdrPatternViewModel vm = DataContext as SmdrPatternViewModel;
            if (vm != null && !string.IsNullOrWhiteSpace(vm.Smdr.TestPackage) && DataGrid.SelectedItem != vm.HighLightedItem)
            {
                HighLightItem();
            }
        }

        /// <summary>
        /// Fires both for user edits and for the rewrite in LoadTestPackageToModel; the flag
        /// suppresses the second.
        /// </summary>
        private void txtPackage_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsTypingProcessing)
            {
                LoadTestPackageToModel();
            }
        }

        private void ShowIndex()
        {
            SmdrPatternViewModel vm = (SmdrPatternViewModel)DataContext;
            if (vm.ParserType == ParserTypeEnum.FixedPosition)
            {
                ShowIndexFixedItem();
                return;
            }
            ShowIndexDelimitedItem(vm);
        }

        private void ShowIndexFixedItem()
        {
            // The range from the start to the caret counts the characters before it, and 1 is
            // added for a 1-based position: a caret after "abc" shows 4.
            CursorPosition.Text = string.Format("{0} {1}", Properties.Resources.Position, new TextRange(txtPackage.Document.ContentStart, txtPackage.CaretPosition).Text.Length + 1);
            CursorPosition.Visibility = Visibility.Visible;
            if (txtPackage.Selection.Text.Length > 0)
            {
                SelectionLength.Text = string.Format("{0} {1}", Properties.Resources.SelectionLength, txtPackage.Selection.Text.Length);
                SelectionLength.Visibility = Visibility.Visible;
            }
            else
            {
                SelectionLength.Text = string.Empty;
            }
        }

        private void ShowIndexDelimitedItem(SmdrPatternViewModel _vm)
        {
            // When the caret offset is beyond the model's package, for example because the box
            // text holds a trailing line break, the whole package is used.
            int caretOffset = new TextRange(txtPackage.Document.ContentStart, txtPackage.CaretPosition).Text.Length;
            string textBeforeCaret = caretOffset <= _vm.Smdr.TestPackage.Length
                ? _vm.Smdr.TestPackage.Substring(0, caretOffset)
                : _vm.Smdr.TestPackage;
            // CommonSeparator is matched literally, as the parser splits on it. The field number is
            // the count of separators before the caret plus 1: in "a;b;c" with the caret after the
            // second ';' it is 3. With no separator the whole record is field 1.
            if (!string.IsNullOrWhiteSpace(_vm.CommonSeparator))
            {
                MatchCollection separators = Regex.Matches(textBeforeCaret, Regex.Escape(_vm.CommonSeparator));
                CursorPosition.Text = string.Format("{0} {1}", Properties.Resources.Position, separators.Count + 1);
                CursorPosition.Visibility = Visibility.Visible;
            }
            else
            {
                CursorPosition.Text = string.Format("{0} {1}", Properties.Resources.Position, 1);
                CursorPosition.Visibility = Visibility.Visible;
            }
            if (txtPackage.Selection.Text.Length > 0)
            {
                SelectionLength.Text = string.Format("{0} {1}", Properties.Resources.SelectionLength, txtPackage.Selection.Text.Length);
                SelectionLength.Visibility = Visibility.Visible;
            }
            else
            {
                SelectionLength.Text = string.Empty;
            }
        }

        private bool SaveFileNameCheck()
        {
            // An empty name passes, since it has no invalid characters.
            return FileNameTextBox.Text.IndexOfAny(Path.GetInvalidFileNameChars()) == -1;
        }

        private string DataGridSort()
        {
            // Only the first sort description counts; with no sorting the property is null and the
            // direction is Ascending.
            if (DataGrid.Items.SortDescriptions.Count > 0)
            {
                return DataGrid.Items.SortDescriptions.First().PropertyName;
            }
            return null;
        }

        private ListSortDirection DataGridSortDirection()
        {
            if (DataGrid.Items.SortDescriptions.Count > 0)
            {
                return DataGrid.Items.SortDescriptions.First().Direction;
            }
            return ListSortDirection.Ascending;
        }

        private void DeleteXmlCall(string _removeFile, string _selected)
        {
            DeleteXml(_removeFile, _selected);
        }

        private void LoadTestPackageFromModel()
        {
            SmdrPatternViewModel vm = DataContext as SmdrPatternViewModel;
            if (vm != null)
            {
                // The box is reset to exactly one paragraph with one run, the layout the +2
                // offsets in HighLightItem rely on.
                txtPackage.Document.Blocks.Clear();
                txtPackage.Document.Blocks.Add(new Paragraph(new Run(vm.Smdr.TestPackage)));
            }
        }

        private void LoadTestPackageToModel()
        {
            SmdrPatternViewModel vm = DataContext as SmdrPatternViewModel;
            // Text is pushed only after the window has loaded and only when it differs from what
            // the model already holds.
            if (vm != null && IsLoaded && vm.Smdr.TestPackageXaml != new TextRange(txtPackage.Document.ContentStart, txtPackage.Document.ContentEnd).Text)
            {
                IsTypingProcessing = true;
                string typed = new TextRange(txtPackage.Document.ContentStart, txtPackage.Document.ContentEnd).Text;
                // The range text always ends with the paragraph break, so only an inner break
                // counts as multi-line. "ab\r\ncd\r\n" trims to "ab\r\ncd", becomes "abcd" and the
                // box is rewritten; "ab\r\n" is stored unchanged with its break.
                if (typed.TrimEnd('\n', '\r').Contains("\r\n"))
                {
                    FormatTypedString(ref typed);
                    txtPackage.Document.Blocks.Clear();
                    txtPackage.Document.Blocks.Add(new Paragraph(new Run(typed)));
                }
                vm.TestPackageXaml = typed;
                IsTypingProcessing = false;
            }
        }

        private static void FormatTypedString(ref string _typed)
        {
            // Every "\r\n" is removed, including the trailing one.
            _typed = _typed.Replace("\r\n", string.Empty);
        }

        private void HighLightItem()
        {
            try
            {
                // In a paragraph holding one run, the paragraph and run starts take two symbol
                // offsets, so character i sits at offset i + 2; the reset spans the text plus
                // those two.
                HighLightSubstring(0, new TextRange(txtPackage.Document.ContentStart, txtPackage.Document.ContentEnd).Text.Length + 2, Brushes.White);
                if (DataGrid.SelectedItem is FixedPositionItem)
                {
                    FixedPositionItem item = DataGrid.SelectedItem as FixedPositionItem;
                    SmdrPatternViewModel vm = DataContext as SmdrPatternViewModel;
                    // && binds tighter than ||. A WrongPosition field is never shown. A field tied
                    // to another call type than the parsed one is skipped, unless it is Common or
                    // Direction.
                    if (item.WrongCondition == ParserError.WrongPosition
                        || item.FieldsCallTypeModel != SmdrData.ParserDirectionConverter(vm.Smdr.ParseResult.CallPartType)
                        && item.FieldsCallTypeModel != FieldsTypeEnum.Common
                        && item.EnumName != VarNameEnum.Direction)
                    {
                        return;
                    }
                    // A WrongLength field runs past the sample, so it is highlighted from its
                    // position to the end.
                    int length = item.WrongCondition != ParserError.WrongLength
                        ? item.Length
                        : new TextRange(txtPackage.Document.ContentStart.GetPositionAtOffset(item.Position + 2), txtPackage.Document.ContentEnd).Text.Length;
                    // Fields in the Empty state are shown in light green, every other state in
                    // red.
                    HighLightSubstring(item.Position + 2, length, item.WrongCondition == ParserError.Empty ? Brushes.LightGreen : Brushes.Red);
                    // Recorded so DataGrid_SelectionChanged does not repaint the same row.
                    vm.HighLightedItem = item;
                }
                if (DataGrid.SelectedItem is DelimitedItem)
                {
                    DelimitedItem item = DataGrid.SelectedItem as DelimitedItem;
                    SmdrPatternViewModel vm = DataContext as SmdrPatternViewModel;
                    if (item.WrongCondition == ParserError.WrongPosition
                        || item.FieldsCallTypeModel != SmdrData.ParserDirectionConverter(vm.Smdr.ParseResult.CallPartType)
                        && item.FieldsCallTypeModel != FieldsTypeEnum.Common
                        && item.EnumName != VarNameEnum.Direction)
                    {
                        return;
                    }
                    // StringSplitOptions.None keeps empty fields, so part indexes match field
                    // positions even with adjacent separators.
                    string[] parts = new TextRange(txtPackage.Document.ContentStart, txtPackage.Document.ContentEnd).Text.Split(new[] { vm.CommonSeparator }, StringSplitOptions.None);
                    // The separator's length steps over the separator. In "ab;cd;ef", Position 2
                    // gives "ab;cd".Length + 1 = 6, the start of "ef".
                    int startIndex = item.Position != 0 ? string.Join(vm.CommonSeparator, parts.Take(item.Position).ToArray()).Length + vm.CommonSeparator.Length : 0;
                    // A position past the last part, such as Position 3 with three parts,
                    // highlights nothing beyond the white reset.
                    if (item.Position > parts.Length - 1)
                    {
                        return;
                    }
                    int length = parts[item.Position].Length;
                    HighLightSubstring(startIndex + 2, length, item.WrongCondition == ParserError.Empty ? Brushes.LightGreen : Brushes.Red);
                    vm.HighLightedItem = item;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Offsets are symbol offsets from ContentStart, not character indexes; callers add 2 for
        /// that. The user's selection is saved, the span is selected to apply the background, and
        /// the selection is then restored.
        /// </summary>
        private void HighLightSubstring(int _startPos, int _length, Brush _color)
        {
            TextPointer selectionStart = txtPackage.Selection.Start;
            TextPointer selectionEnd = txtPackage.Selection.End;
            TextPointer highlightStart = txtPackage.Document.ContentStart.GetPositionAtOffset(_startPos);
            TextPointer highlightEnd = txtPackage.Document.ContentStart.GetPositionAtOffset(_startPos + _length);
            txtPackage.Selection.Select(highlightStart, highlightEnd);
            txtPackage.Selection.ApplyPropertyValue(TextElement.BackgroundProperty, _color);
            txtPackage.Selection.Select(selectionStart, selectionEnd);
        }

        private void ScrollGridInSelected()
        {
            // With no selected row there is nothing to scroll to.
            if (DataGrid.SelectedItem != null)
            {
                DataGrid.ScrollIntoView(DataGrid.SelectedItem);
            }
        }
    }
}
