// Stands in for the servers ValvaRo talks to. One HttpListener on 127.0.0.1; each service answers
// under its own path prefix and keeps its state in its own folder below the data folder.
// Usage: StandInServer <port> <data folder>. Prints "listening" once it takes requests and stops
// when its standard input closes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

namespace StandInServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: StandInServer <port> <data folder>");
                return 2;
            }

            int port = int.Parse(args[0]);
            string data = Path.GetFullPath(args[1]);
            var sharePoint = new SharePointService(Path.Combine(data, "sharepoint"), "/sharepoint");
            var graph = new GraphService(Path.Combine(data, "graph"), "/graph");
            var ews = new EwsService(Path.Combine(data, "ews"));
            var services = new Dictionary<string, Action<HttpListenerContext>>(StringComparer.OrdinalIgnoreCase)
            {
                { "/sharepoint/", sharePoint.Handle },
                { "/quatator/", new QuatatorService(Path.Combine(data, "quatator"), "/quatator").Handle },
                { "/qeep/", new QeepService(Path.Combine(data, "qeep"), "/qeep").Handle },
                { "/procore/", new ProcoreService(Path.Combine(data, "procore"), "/procore").Handle },
                { "/sharepoint-admin/", new SharePointService(Path.Combine(data, "sharepoint-admin"), "/sharepoint-admin", sharePoint).Handle },
                { "/huddle/", new HuddleService(Path.Combine(data, "huddle"), "/huddle").Handle },
                { "/viewpoint/", new ViewpointService(Path.Combine(data, "viewpoint"), "/viewpoint").Handle },
                { "/cms/", new CentralMetadataStoreService(Path.Combine(data, "cms"), "/cms", "/cloud").Handle },
                { "/synergy/", new SynergyService(Path.Combine(data, "synergy"), "/synergy").Handle },
                { "/graph/", graph.Handle },
                { "/ews/", ews.Handle },
                { "/now/", new NowService(Path.Combine(data, "now"), "/now").Handle },
                { "/cloud/", new CloudFilerService(Path.Combine(data, "cloud"), "/cloud", graph, ews).Handle },
            };

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => Serve(listener, services)) { IsBackground = true }.Start();
            Console.WriteLine("listening");
            Console.Out.Flush();

            while (Console.In.ReadLine() != null)
            {
            }

            listener.Close();
            return 0;
        }

        private static void Serve(HttpListener listener, Dictionary<string, Action<HttpListenerContext>> services)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Dispatch(context, services));
            }
        }

        private static void Dispatch(HttpListenerContext context, Dictionary<string, Action<HttpListenerContext>> services)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath + "/";
                foreach (var service in services)
                {
                    if (path.StartsWith(service.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        service.Value(context);
                        return;
                    }
                }

                context.Response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + ": " + ex);
                try
                {
                    context.Response.StatusCode = 500;
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
