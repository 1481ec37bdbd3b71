#pragma warning disable 1591

namespace ParserConfigurator.Windows {
    
    
    /// <summary>
    /// wndSmdrList
    /// </summary>
    public partial class wndSmdrList : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        internal System.Windows.Controls.ListView lvSmdrList;
        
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
            System.Uri resourceLocater = new System.Uri("/ParserConfigurator;component/windows/wndsmdrlist.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Windows\wndSmdrList.xaml"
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
            this.lvSmdrList = ((System.Windows.Controls.ListView)(target));
            
            #line 29 "..\..\Windows\wndSmdrList.xaml"
            this.lvSmdrList.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.lvSmdrList_MouseDoubleClick);
            
            #line default
            #line hidden
            
            #line 35 "..\..\Windows\wndSmdrList.xaml"
            this.lvSmdrList.Loaded += new System.Windows.RoutedEventHandler(this.lvSmdrList_Loaded);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 2:
            
            #line 72 "..\..\Windows\wndSmdrList.xaml"
            ((System.Windows.Controls.Image)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseDown);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
