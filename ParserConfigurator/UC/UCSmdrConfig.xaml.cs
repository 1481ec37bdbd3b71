namespace ParserConfigurator.UC
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UCSmdrConfig.xaml
    /// </summary>
    public partial class UCSmdrConfig : UserControl
    {
        public UCSmdrConfig()
        {
            // Must run first; btnFile stays null until the XAML loads here.
            this.InitializeComponent();
        }
    }
}
