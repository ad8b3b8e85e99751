using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Cyredor.Search;
using MmSearch;
using Xunit;
using Index = ValvaRo.Search.Utilities.Index;
using QueryEventArgs = MmSearch.QueryEventArgs;
using QueryBuilder = MmSearch.QueryBuilder;

namespace ValvaRo.Tests
{
    /// <summary>Search (068) started from its command line, as 041's Search launches it.</summary>
    [Collection("Startup chain")]
    public class MmSearchStartTests
    {
        [Fact]
        public void Start_WithQuickSearchText_StopsAtTheProtectionCheck()
        {
            Exception failure = null;
            var program = new Thread(() =>
            {
                try { typeof(QueryBuilder).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "4BD8719810E", "crane" } }); }
                catch (Exception e) { failure = e; }
            });
            program.SetApartmentState(ApartmentState.STA);
            program.Start();

            Form shown = null;
            for (int wait = 0; shown == null && program.IsAlive && wait < 600; wait++, Thread.Sleep(50))
                shown = Application.OpenForms.Cast<Form>().FirstOrDefault();
            Assert.Null(failure);
            Assert.NotNull(shown);
            string caption = null, text = null;
            shown.Invoke(new Action(() =>
            {
                caption = shown.Text;
                text = string.Join(" ", shown.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Select(c => c.Text));
                shown.Close();
            }));

            Assert.True(program.Join(30000));
            Assert.Null(failure);
            Assert.IsNotType<MMSearchForm>(shown);
            Assert.Equal("ValvaRo", caption);
            Assert.Contains("ValvaRo and Outlook need to be running", text);
        }
    }

    /// <summary>The search that Search runs for its quick-search text, over mail indexed into a used location.</summary>
    [Collection("StoresDb")]
    public class MmSearchTests
    {
        [Fact]
        public void QuickSearchText_FindsTheIndexedMail_OnlyInTheSelectedLocation()
        {
            string searched = Guid.NewGuid().ToString(), other = Guid.NewGuid().ToString();
            string searchedFolder = "/quick-" + Guid.NewGuid().ToString("N") + "/", otherFolder = "/quick-" + Guid.NewGuid().ToString("N") + "/";
            StoresDatabase.SaveCollection("Quick", false, StoresDatabase.Store(searched, "Projects", searchedFolder), StoresDatabase.Store(other, "Other", otherFolder));
            foreach (var location in StoresDatabase.LoadManager().AllLocations.Where(l => l.Guid == searched || l.Guid == other))
                location.Touch();

            using (Cyredor.Search.Index index = Index.Create())
            {
                using (Writer writer = index.BuildIndexWriter())
                {
                    foreach (var (folder, subject) in new[] { (searchedFolder, "Crane report"), (searchedFolder, "Lunch"), (otherFolder, "Crane hire") })
                    {
                        var mail = new Metadata(index);
                        mail["Protocol"] = "File";
                        mail["Location"] = folder + Guid.NewGuid().ToString("N") + ".msg";
                        mail["Subject"] = subject;
                        mail["Normalised_Subject"] = subject;
                        writer.AddDocument(mail.Document);
                    }
                    writer.Commit();
                }

                var locations = new SearchLocationManager(index.FolderSeparators);
                locations.Refresh();
                List<Location> selected = locations.IndexedLocations.Where(l => l.Guid == searched).ToList();
                Assert.Single(selected);

                // The presenter's runner, as the form's quick search drives it: the text is the raw query, the dates are open.
                Type runnerType = typeof(QueryBuilder).Assembly.GetType("MmSearch.QueryRunner");
                var runner = (IDisposable)Activator.CreateInstance(runnerType, index);
                var subjects = new List<string>();
                var done = new ManualResetEventSlim();
                runnerType.GetEvent("ProcessHit").AddEventHandler(runner, new EventHandler<DocumentEventArgs>((s, e) => { lock (subjects) subjects.Add((string)e.Item["Subject"]); }));
                runnerType.GetEvent("EndProcessingResults").AddEventHandler(runner, new EventHandler<ProcessResultsEventArgs>((s, e) => done.Set()));
                using (runner)
                {
                    runnerType.GetMethod("Run").Invoke(runner, new object[] { selected, new QueryEventArgs { RawQuery = "crane" }, "minimum", "maximum" });
                    Assert.True(done.Wait(30000));
                }
                Assert.Equal(new[] { "Crane report" }, subjects);
            }
        }

        [Fact]
        public void StartupScripts_AMovedRegisteredScriptDoesNotStopTheOthers()
        {
            string company = "Scripts" + Guid.NewGuid().ToString("N");
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), company);
            string script = System.IO.Path.Combine(folder, "filters.py");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(script, "");
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\" + company + @"\ValvaRo\Search\Scripts\1.0"))
                {
                    key.SetValue("Moved", System.IO.Path.Combine(folder, "moved.py"));
                    key.SetValue("Filters", script);
                }

                // The runner as the form's start makes it, with this run's own company name.
                Type runnerType = typeof(QueryBuilder).Assembly.GetType("MmSearch.ScriptRunner");
                object runner = Activator.CreateInstance(runnerType, folder, "1.0", company, "ValvaRo", new List<Tuple<string, object>>(), false);
                var executed = new List<string>();
                runnerType.GetEvent("Announce").AddEventHandler(runner, new EventHandler<Pellenex.Diagnostics.ReportEventArgs>((s, e) => { if (e.Message.Message == "Executing script") executed.Add(e.Message.Data); }));
                runnerType.GetMethod("ExecuteScripts").Invoke(runner, null);

                Assert.Equal(new[] { script }, executed);
            }
            finally
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + company, false);
                System.IO.Directory.Delete(folder, true);
            }
        }
    }
}
