using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Cyredor.Search;
using Lucene.Net.Index;
using Lucene.Net.Store;
using ValvaRo.IndexExporter;
using ValvaRo.Search.Utilities;
using Xunit;
using Index = ValvaRo.Search.Utilities.Index;

namespace ValvaRo.Tests
{
    /// <summary>The index exporter (061): its window's model exports the chosen locations of the product index.</summary>
    [Collection("StoresDb")]
    public class IndexExporterTests
    {
        [Fact]
        public void Export_WritesTheMailOfTheChosenLocationsOnly_ToTheDestinationIndex()
        {
            string chosen = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            string chosenFolder = "/export-" + Guid.NewGuid().ToString("N") + "/", otherFolder = "/export-" + Guid.NewGuid().ToString("N") + "/";
            StoresDatabase.SaveCollection("Export", false, StoresDatabase.Store(chosen, "Chosen", chosenFolder), StoresDatabase.Store(other, "Other", otherFolder));
            using (Cyredor.Search.Index index = Index.Create())
            using (Writer writer = index.BuildIndexWriter())
            {
                foreach (var (folder, subject) in new[] { (chosenFolder, "Crane report"), (otherFolder, "Lunch") })
                {
                    var mail = new Metadata(index);
                    mail["Protocol"] = "File";
                    mail["Location"] = folder + Guid.NewGuid().ToString("N") + ".msg";
                    mail["Subject"] = subject;
                    writer.AddDocument(mail.Document);
                }
                writer.Commit();
            }

            var model = new IndexExporterViewModel();
            foreach (var location in model.LocationsPanelItems)
                location.Selected = location.Guid == chosen;
            string destination = Path.Combine(Path.GetTempPath(), "exported-" + Guid.NewGuid().ToString("N"));
            model.DestinationIndexLocation = destination;
            var states = new List<bool>();
            var done = new ManualResetEventSlim();
            model.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != "IsExporting") return;
                states.Add(model.IsExporting);
                if (!model.IsExporting) done.Set();
            };

            // The export asks for the destination folder first: cancelling it exports nothing, confirming the one set exports.
            foreach (DialogResult answer in new[] { DialogResult.Cancel, DialogResult.OK })
            {
                var close = new Thread(() =>
                {
                    for (int wait = 0; wait < 600; wait++, Thread.Sleep(50))
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault();
                        if (dialog != null) { dialog.Invoke(new Action(() => dialog.DialogResult = answer)); return; }
                    }
                });
                close.Start();
                model.ExportCommand.Execute(null);
                close.Join();
                if (answer == DialogResult.Cancel)
                    Assert.False(done.Wait(3000));
            }
            Assert.True(done.Wait(60000));

            Assert.Equal(new[] { true, false }, states);
            using (var directory = FSDirectory.Open(new CustomIndexLocation(destination).IndexDirectory))
            using (var reader = DirectoryReader.Open(directory))
                Assert.Equal(new[] { "Crane report" }, Enumerable.Range(0, reader.MaxDoc).Select(i => reader.Document(i).Get("Subject")));
            System.IO.Directory.Delete(destination, true);
        }
    }
}
