/*
 * Runs one batch of pending "Notify" filing items and opens an Outlook HTML draft for each. Main
 * holds a named mutex for the whole run, sets the UI culture, then, inside a StartupController
 * scope, creates the two databases before ProcessNotifyItems reads them. Each item with stored
 * data becomes a draft with no recipients and is then marked "Completed". StartupController only
 * owns and disposes the cache filer's controller.
 */
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.Oom.Email;
using Pellenex.ValvaRo.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Pellenex.ValvaRo.Oom
{
    static class Program
    {
        /// <summary>
        /// Static and null until Main assigns it; ProcessNotifyItems must run after that
        /// assignment, or its first call throws outside the per-item try.
        /// </summary>
        private static FilerDb db;
        private static ItemDataDb itemdatadb;

        /// <summary> 
        /// The main entry point for the application. 
        /// </summary> 
        [STAThread]
        static void Main()
        {
            // Because the mutex name is fixed and system-wide, a second process blocks in WaitOne
            // until the first releases it, so runs queue up rather than overlap.
            Mutex oMutex = new Mutex(false, "b40950c0-fb7d-11e3-a3ac-0800200c9a66");
            oMutex.WaitOne();

            LanguageSupport.initialiseUICulture();

            Assembly program = Assembly.GetExecutingAssembly();

            // Ending the using block disposes the controller before the mutex is released.
            using (StartupController controller = new StartupController("ValvaRo", program))
            {
                
                db = new FilerDb();
                itemdatadb = new ItemDataDb();

                ProcessNotifyItems();

            }
            oMutex.ReleaseMutex();

        }

        private static void ProcessNotifyItems()
        {
            db.RetrieveItems("Notify", false, false);

            IList<FilingItem> notifyItems = db.RetrieveItems("Notify", false, false).ToList();

            // Each item has its own try, so a failure skips only that item, and the loop goes on.
            foreach (FilingItem item in notifyItems)
            {
                try
                {
                    List<string> ids = new List<string>();
                    List<string> statuses = new List<string>();
                    db.RetrieveItemIdsAndStatuses(item.ItemGuid, ids, statuses);

                    if (ids.Count > 1 && ids.Contains("Completed"))
                    {
                        continue;
                    }

                    string itemFileName = db.GetItemFilename(item.ItemGuid);

                    FilingItemData data = itemdatadb.getFilingItemData(item.ItemGuid);

                    // With no stored data, the status is not changed, so the item is read again on
                    // a later run.
                    if (data != null)
                    {
                        string details = item.Information;
                        string subject = general.FilingNotification + " " + data.Subject;
                        IList<string> attachments = new List<string>();

                        EmailHelper.CreateHTMLEmail(subject, details, attachments, Enumerable.Empty<string>(), Enumerable.Empty<string>(), Enumerable.Empty<string>(), false);

                        // Runs only after the draft call returns; if that call throws, the catch
                        // leaves the item's status unchanged.
                        db.UpdateStatus(item.ItemGuid, "Completed");
                    }
                }
                catch (Exception)
                {
                    //Continue with other notifications
                }

            }
        }
    }

    public class StartupController : IDisposable
    {
        private CacheFiler.StartupController controllerCacheFiler;
        private bool disposed;

        public StartupController(string application, Assembly assembly)
        {
            controllerCacheFiler = new CacheFiler.StartupController(application, assembly);
        }


        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Private implementation of Dispose pattern.
        private void Dispose(bool disposing)
        {
            // With no finalizer, only the disposing path does any work, and the disposed flag
            // makes repeat Dispose calls do nothing.
            if (disposing)
            {
                if (!disposed)
                {
                    if (controllerCacheFiler != null)
                    {
                        controllerCacheFiler.Dispose();
                    }
                    disposed = true;
                }
            }
        }
    }
}
