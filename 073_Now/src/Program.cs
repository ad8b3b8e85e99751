/*
 * Console entry point that takes exactly one argument, the tenant, allows one running instance
 * through a named module mutex, starts telemetry and runs a PubSub client for the tenant until
 * StartPubSub completes. Any unhandled exception is logged, a generic desktop error is attempted
 * and the process exits with code 1.
 */
using System;
using System.Threading.Tasks;
using Common;
using Common.Registry;
using Cyredor.DmLib.Clr;
using ValvaRo.Authentication;
using ValvaRo.Authentication.Credential;
using ValvaRo.Now.Filer;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;

class Program
{
    static async Task Main(string[] args)
    {
        try
        {
            Console.Clear();
            Util.Log("ValvaRo Now Filer\n");

            if (args.Length != 1)
            {
                Util.Log("syntax:  ValvaRo.Now.Filer <tenant>");
                // A wrong argument count is reported as a failure.
                Environment.Exit(1);
            }

            bool unique = ModuleManagement.CreateModuleMutex("ValvaRo.Now.Filer");

            // Initialized before the uniqueness check so that the duplicate-instance error can be
            // shown on the desktop.
            DesktopNotifier.Initialize();

            if (!unique)
            {
                Util.Log("ValvaRo.Now.Filer already running or unable to create mutex");
                DesktopNotifier.ShowError("Multiple instances error", "Another instance of ValvaRo.Now.Filer is already running");
                // A second instance exits with code 0, not as a failure.
                Environment.Exit(0);
            }

            NowFilerTelemetry.Initialise();

            string tenant = args[0];

            PubSub pubSub = new PubSub(tenant);
            try
            {
                await pubSub.StartPubSub();
                // Telemetry is shut down only when StartPubSub returns normally; after an
                // exception this is skipped, though the finally block still disposes the client.
                NowFilerTelemetry.Shutdown();
            }
            finally
            {
                if (pubSub is not null)
                {
                    await pubSub.DisposeAsync();
                }
            }
        }
        catch (Exception ex)
        {
            Util.LogException("Program.Main", ex);
            try
            {
                // Initialized again because the exception may have been thrown before the first
                // Initialize call.
                DesktopNotifier.Initialize();
                DesktopNotifier.ShowGenericError();
            }
            catch { /* best-effort; we are already shutting down */ }
            Environment.Exit(1);
        }
    }
}
