using System;
using System.Threading.Tasks;
using ValvaRo.Now.Filer;
using FilingUI = Pellenex.ValvaRo.FilingUI;

// Registers the Now Mode filer as a mmfiledby write-back sink via FilingUI's Graph registry.
// FilingUI cannot reference the engine, so the writers are injected as delegates.
internal static class NowFilerGraphRegistration
{
    public static void Register(GraphEngine graphEngine)
    {
        // The two registrations differ only in which identifier is passed; the other is always
        // null, so the engine receives exactly one of message id or sending-item GUID.
        FilingUI.Utilities.RegisterSetMmFiledByViaGraph((graphMessageId, filedByName) =>
            FireAndForget(() => graphEngine.SetMmFiledByAsync(graphMessageId, null, filedByName),
                          $"message '{graphMessageId}'"));

        FilingUI.Utilities.RegisterSetMmFiledByByGuidViaGraph((sendingItemGuid, filedByName) =>
            FireAndForget(() => graphEngine.SetMmFiledByAsync(null, sendingItemGuid, filedByName),
                          $"mmsendingitemguid '{sendingItemGuid}'"));
    }

    private static void FireAndForget(Func<Task> write, string target)
    {
        // Task.Run keeps the caller from blocking on the Graph write; the discarded task means
        // completion and failure are never observed outside the catch below.
        _ = Task.Run(async () =>
        {
            try
            {
                await write();
            }
            catch (Exception ex)
            {
                // Diagnostic only - a failed write is not reported back to the caller.
                Util.LogException($"mmfiledby: write threw for {target}", ex);
            }
        });
    }
}
