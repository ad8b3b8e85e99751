/*
 * Runs the loop that turns queued filing batches into the filing dialog. UiEngine first preloads
 * the dialog's assemblies and type initialiser. While the shared-memory protection check passes,
 * it then drains the shared Queue and sleeps 100 ms between passes. Each ItemBatch becomes a list
 * of NowItem objects built from its Graph messages and is passed to the filing dialog, while any
 * other queued object is logged and dropped. An exception escaping the loop is logged and ends
 * UiEngine.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Reflection;
using System.Threading;

using System.Collections;
using System.Collections.Generic;
using Pellenex.ValvaRo.FilingUI;
using Cyredor;
using System.Runtime.CompilerServices;
using Microsoft.IdentityModel.Tokens;
using ValvaRo.Now.Filer;

namespace ValvaRo.Now.OnSend
{
    class FilerUI
    {
        // Forces assembly loading and the dialog's type initialisation before the dialog is first
        // shown, so that opening it later only has to build its per-item content. The dialog
        // instance itself is never constructed here, so no window is created.
        private static void PreloadDialogDependencies()
        {
            Stopwatch timer = Stopwatch.StartNew();

            // Shared assemblies used by the dialog.
            // Each load is defensive so one missing assembly cannot stop the preload.
            string[] dependencies = new string[]
            {
                "ValvaRo.CacheFiler",
                "ValvaRo.Collections.Utilities",
                "ValvaRo.Collections.Workflow",
                "ValvaRo.Locations",
                "ValvaRo.LocationsStatus.Utilities",
                "ValvaRo.Query.Components",
                "ValvaRo.Search",
"ValvaRo.Search.Utilities",
                "ValvaRo.StoresDb",
                "ValvaRo.Suggestions",
                "ValvaRo.Text",
                "Lucene.Net",
                "Newtonsoft.Json",
                "RibbonControlsLibrary",
                "Common.Utilities",
"SearchUtilities",
                "UserInterface",
                "Wpf.Behaviours",
                "ValvaRo.Attachment",
"Common.Statistics",
"Microsoft.Bcl.AsyncInterfaces",
"Microsoft.Windows.Shell",
            };

            foreach (string assemblyName in dependencies)
            {
                try
                {
                    Assembly.Load(assemblyName);
                }
                catch (Exception ex)
                {
                    Util.LogException($"PreloadAssemblies - {assemblyName}", ex);
                }
            }

            // RuntimeHelpers.RunClassConstructor triggers the type initialiser WITHOUT
            // constructing an instance, so no window is created.
            RuntimeHelpers.RunClassConstructor(typeof(Pellenex.ValvaRo.FilingUI.Views.FilingDialog).TypeHandle);
            timer.Stop();
            // The preload time goes to the console only, not through Util.Log.
            Console.WriteLine($"Preload took: {timer.ElapsedMilliseconds}ms");
        }

        public static void UiEngine(Queue filingqueue)
        {
            try
            {
		 ValvaRo.Now.Filer.Util.Log("preloading dialog", null);
                PreloadDialogDependencies();
                // The check runs once per pass, so a failed check is only noticed after the queue
                // is drained and the 100 ms sleep ends; it then ends the loop and UiEngine
                // returns.
                while (Cyredor.ProtectionHelper.isSharedMemoryProtectionValid("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4"))
                {
                    // The queue is drained fully before the next check, and each batch is handled
                    // synchronously, so a later batch waits until ProcessItems returns.
                    while (filingqueue.Count > 0)
                    {
                        object queued = filingqueue.Dequeue();
                        if (queued is ItemBatch batch)
                        {
                            ProcessItems(batch);
                        }
                        else
                        {
                            // With a null queue entry the type name interpolates as empty text
                            // rather than throwing.
                            Util.Log($"FilerUI: Unknown queue item type: {queued?.GetType().Name}");
                        }
                    }
                    Thread.Sleep(100);
                }

                Util.Log("Shared memory protection check failed");
                Util.Log("Exiting UiEngine");
            }
            catch (Exception ex)
            {
                Util.LogException("FilerUI.UiEngine", ex);
            }
        }

        // Builds the dialog's NowItem collection straight from the batch items and opens the
        // filing dialog for them.
        private static void ProcessItems(ItemBatch batch)
        {
            Util.Log($"FilerUI: Processing {batch.Items.Count} item(s)");

            List<NowItem> items = new List<NowItem>();
            foreach (Item queuedItem in batch.Items)
            {
                // A missing sender, address or conversation id becomes an empty string, so NowItem
                // gets no nulls for these fields.
                string fromName = queuedItem.message.From?.EmailAddress?.Name ?? string.Empty;
                string fromAddress = queuedItem.message.From?.EmailAddress?.Address ?? string.Empty;
                string toString = BuildRecipientString(queuedItem.message.ToRecipients);
                string ccString = BuildRecipientString(queuedItem.message.CcRecipients);
                string bccString = BuildRecipientString(queuedItem.message.BccRecipients);
                string conversationId = queuedItem.message.ConversationId ?? string.Empty;
                string bodyPlain = GetMessageBodyPlainForSuggestions(queuedItem.message);

                // The arguments are positional and several are strings, so reordering them here
                // would swap fields without any compile error.
                items.Add(new NowItem(
                    queuedItem.onSend,
                    queuedItem.mapiEntryId,
                    queuedItem.mapiStoreId,
                    queuedItem.message.Subject,
                    toString,
                    fromName,
                    ccString,
                    bccString,
                    string.Empty,
                    string.Empty,
                    queuedItem.sendingItemGuid,
                    conversationId,
                    bodyPlain,
                    fromAddress,
                    queuedItem.message?.Id,
					filedByName: queuedItem.filedByName));
            }

            Pellenex.ValvaRo.FilingUI.Utilities.NOWfilingdialog(items);
        }

        private static string BuildRecipientString(IList<Microsoft.Graph.Models.Recipient> recipients)
        {
            if (recipients == null || recipients.Count == 0)
            {
                return string.Empty;
            }

            return string.Join(";", recipients
                .Select(r => r.EmailAddress?.Address ?? r.EmailAddress?.Name)
                .Where(s => !string.IsNullOrWhiteSpace(s)));
        }

        private static string GetMessageBodyPlainForSuggestions(Microsoft.Graph.Models.Message message)
        {
            if (message == null)
            {
                return string.Empty;
            }

            // BodyPreview is used whenever it has non-whitespace text; otherwise Body.Content is
            // returned unchanged, or an empty string when there is no body.
            if (!string.IsNullOrWhiteSpace(message.BodyPreview))
            {
                return message.BodyPreview;
            }

            return message.Body?.Content ?? string.Empty;
        }
        
    }
}
