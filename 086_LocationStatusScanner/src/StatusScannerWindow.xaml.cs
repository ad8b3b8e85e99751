namespace LocationStatusScanner
{
    using System.Windows;

    /// <summary>
    /// The scanner's window; closing it stops the scanning through the model's WindowClosingCommand.
    /// </summary>
    public partial class StatusScannerWindow : Window
    {
        public StatusScannerWindow()
        {
            this.InitializeComponent();
            this.Closing += (sender, e) => ((StatusScannerModel)this.DataContext).WindowClosingCommand.Execute(null);
        }
    }
}
