using System.Collections.Generic;
using System.Windows;
using Microsoft.Exchange.WebServices.Data;
using Pellenex.Wpf.Themes.CustomWindow;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Lists the public folders down to the chosen depth below the root; the one picked is the
    /// export location.
    /// </summary>
    public partial class ExportLocationsPublicFolderWindow : PellenexWindow
    {
        private readonly ExchangeService _service;
        private readonly int _depth;

        public ExportLocationsPublicFolderWindow(ExchangeService service, int depth)
        {
            _service = service;
            _depth = depth;
            InitializeComponent();
        }

        public ExportLocation SelectedExportLocation { get; private set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var locations = new List<PublicFolderExportLocation>();
            AddFolders(Folder.Bind(_service, new FolderId(WellKnownFolderName.PublicFoldersRoot)), string.Empty, 0, locations);
            folderList.ItemsSource = locations;
        }

        private void AddFolders(Folder parent, string path, int level, List<PublicFolderExportLocation> locations)
        {
            foreach (Folder folder in _service.FindFolders(parent.Id, new FolderView(int.MaxValue)))
            {
                string folderPath = path + "/" + folder.DisplayName;
                locations.Add(new PublicFolderExportLocation(folder, folderPath));
                if (level < _depth)
                {
                    AddFolders(folder, folderPath, level + 1, locations);
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedExportLocation = folderList.SelectedItem as ExportLocation;
            DialogResult = SelectedExportLocation != null;
        }
    }
}
