#pragma warning disable 1591

namespace ParserConfigurator.Windows {
    
    
    /// <summary>
    /// WndSmdrPattern
    /// </summary>
    public partial class WndSmdrPattern : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.TextBox FileNameTextBox;
        
        internal System.Windows.Controls.RadioButton DelimitedRadio;
        
        internal System.Windows.Controls.DataGrid DataGrid;
        
        internal System.Windows.Controls.DataGridTemplateColumn LengthColumn;
        
        internal System.Windows.Controls.RichTextBox txtPackage;
        
        internal System.Windows.Controls.TextBlock Watermark;
        
        internal System.Windows.Controls.TextBlock CursorPosition;
        
        internal System.Windows.Controls.TextBlock SelectionLength;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/ParserConfigurator;component/windows/wndsmdrpattern.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Windows\WndSmdrPattern.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.FileNameTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 2:
            
            #line 71 "..\..\Windows\WndSmdrPattern.xaml"
            ((System.Windows.Controls.RadioButton)(target)).Checked += new System.Windows.RoutedEventHandler(this.RadioButtonFixedChecked);
            
            #line default
            #line hidden
            return;
            case 3:
            this.DelimitedRadio = ((System.Windows.Controls.RadioButton)(target));
            
            #line 73 "..\..\Windows\WndSmdrPattern.xaml"
            this.DelimitedRadio.Checked += new System.Windows.RoutedEventHandler(this.RadioButtonDelimitedChecked);
            
            #line default
            #line hidden
            return;
            case 4:
            this.DataGrid = ((System.Windows.Controls.DataGrid)(target));
            this.DataGrid.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.DataGrid_SelectionChanged);
            return;
            case 5:
            this.LengthColumn = ((System.Windows.Controls.DataGridTemplateColumn)(target));
            return;
            case 6:
            this.txtPackage = ((System.Windows.Controls.RichTextBox)(target));
            this.txtPackage.LostFocus += new System.Windows.RoutedEventHandler(this.txtPackage_LostFocus_1);
            this.txtPackage.SelectionChanged += new System.Windows.RoutedEventHandler(this.txtPackage_SelectionChanged_1);
            this.txtPackage.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.txtPackage_TextChanged);
            return;
            case 7:
            this.Watermark = ((System.Windows.Controls.TextBlock)(target));
            this.Watermark.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TextBlock_MouseDown_1);
            return;
            case 8:
            this.CursorPosition = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 9:
            this.SelectionLength = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
