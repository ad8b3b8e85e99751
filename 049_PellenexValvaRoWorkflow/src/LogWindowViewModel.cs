/*
 * Holds one string of log text for the log window; setting Contents replaces it and raises a
 * change notification named Contents through BindableObject's RaisePropertyChanged.
 */
namespace Pellenex.ValvaRo.Workflow
{
    using Pellenex.Wpf;
    using System.Diagnostics.CodeAnalysis;

    internal class LogWindowViewModel : BindableObject
    {
        #region Fields

        private string contents;

        #endregion
        #region Constructors

        public LogWindowViewModel(string contents) : base()
        {
            this.contents = contents;
        }

        #endregion
        #region Properties

        public string Contents {get {return this.contents;} set {this.contents = value; RaisePropertyChanged("Contents");}}

        #endregion
    }
}
