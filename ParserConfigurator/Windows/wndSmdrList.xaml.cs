/*
 * Runs the window listing pattern XML items, bound to a SmdrXmlListViewModel that receives this
 * window. The view model's requests to scroll to the selection and to close are wired to window
 * methods. Double-clicking the list, with an item selected, asks the view model to change that
 * XML, and clicking an item's image makes it the view model's CheckedItem.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ParserConfigurator.ViewModel;
using SmdrParserPlugin.Data;

namespace ParserConfigurator.Windows
{
    public partial class wndSmdrList : Window
    {
        public wndSmdrList()
        {
            InitializeComponent();
            SmdrXmlListViewModel vm = new SmdrXmlListViewModel(this);
            vm.ScrollInSelected += ScrollListInSelected;
            vm.RequestClose += vm_RequestClose;
            DataContext = vm;
        }

        private void vm_RequestClose(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Acts on the selected item, not the one under the pointer; with nothing selected the
        /// double-click is ignored.
        /// </summary>
        private void lvSmdrList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListView && DataContext is SmdrXmlListViewModel)
            {
                SmdrXmlListViewModel vm = DataContext as SmdrXmlListViewModel;
                ListView listView = sender as ListView;
                if (listView.SelectedItem is SmdrCheckListItem)
                {
                    vm.ChangeSmdrXml();
                }
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The image's DataContext is the row item it is drawn for, so the click marks that
            // row, whatever the list selection is.
            Image image = sender as Image;
            if (image != null && image.DataContext is SmdrCheckListItem && DataContext is SmdrXmlListViewModel)
            {
                SmdrXmlListViewModel vm = (SmdrXmlListViewModel)DataContext;
                SmdrCheckListItem item = (SmdrCheckListItem)image.DataContext;
                vm.CheckedItem = item;
            }
        }

        /// <summary>
        /// Brings a preselected item into view once the list is laid out.
        /// </summary>
        private void lvSmdrList_Loaded(object sender, RoutedEventArgs e)
        {
            ScrollListInSelected();
        }

        private void ScrollListInSelected()
        {
            if (lvSmdrList.SelectedItem != null)
            {
                lvSmdrList.ScrollIntoView(lvSmdrList.SelectedItem);
            }
        }
    }
}
