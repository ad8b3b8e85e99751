/*
 * Wraps a Microsoft Graph client for a console program: each constructor calls Connect, which
 * stores an authenticated GraphServiceClient from AuthenticationHelper in a static field shared by
 * every instance. SendEmail, CopyDriveFile and CopySharePointFile check that field for null and
 * return early, then block on asynchronous Graph requests with .Result or .Wait(). Their catch
 * blocks write failures to the console and do not rethrow, so callers cannot tell a failed call
 * from a successful one. Progress is reported both to the console and to a logger named after the
 * class.
 */
using ValvaRo.Mmo365;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;

namespace ValvaRo.Mmo365
{
    class GraphApiHandler
    {
        /// <summary>
        /// Static, so every instance reads the same client. Each new instance's Connect overwrites
        /// it, including with null when authentication fails, which then makes the other instances'
        /// methods return early too.
        /// </summary>
        public static GraphServiceClient graphClient= null;
        private string apiToken;
        private Pellenex.Diagnostics.Logger logger = new Pellenex.Diagnostics.Logger("Mmo365.GraphApiHandler");

        public GraphApiHandler()
        {
           

            // Authentication runs inside the constructor, so building an instance already contacts
            // Graph.
            Connect();
        }
        public GraphApiHandler(string apiToken)
        {

            this.apiToken = apiToken;
            // The token is stored before Connect runs, so it is already set by the time the
            // connection is made.
            Connect();
        }
        private void Connect()
        {
            // A null result is the failure signal here; the else branch below handles it.
            graphClient=AuthenticationHelper.GetAuthenticatedClient();
            if (graphClient!=null)
            {
                Console.WriteLine("GraphApiHandler connected");
                logger.Log("GraphApiHandler","connected", ReportLevelType.info);
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Unable to create a GraphServiceClient. Please check the output for errors.");
                Console.ResetColor();
                // Blocks until a key is pressed, so the constructor does not return until then. It
                // still completes afterwards, leaving the client null.
                Console.ReadKey();
            }


        }
        public Dictionary<string, string> GetEmailItemProperties(string itemId)
        {
            Console.WriteLine("getting email properties from graphAPI");
            logger.Log("GetItemProperties", "start", ReportLevelType.info);
            Dictionary<string, string> result = new Dictionary<string, string>();
            result.Add("subject", "item.Subject");
            result.Add("to", "item.DisplayTo");
            result.Add("from", "item.Sender.Name");

            logger.Log("GetEmailItemProperties", "done", ReportLevelType.info);
            Console.WriteLine("got email properties from graphAPI");
            return result;
        }

        public byte[] GetItemMimeContent(string ewsId)
        {
            logger.Log("GetItemMimeContent", "start", ReportLevelType.info);

            return System.Text.Encoding.ASCII.GetBytes("Test Mimecontent");
        }
        public void SendEmail(string messageAddress)
        {
            try
            {
                if(graphClient==null)
                {
                    Console.WriteLine("GraphClient is null");
                    return;
                }
                // Blocking on .Result wraps any request failure in an AggregateException. Its own
                // Message is generic, which is why the catch below also prints the InnerException.
                var userResult = graphClient.Me.GetAsync().Result;

                // The arguments are a subject line, an HTML body and the recipient address passed
                // in by the caller. .Wait() blocks until the send task finishes and, like .Result,
                // surfaces failures as an AggregateException.
                MailHelper.ComposeAndSendMailAsync(
                    "Welcome to Microsoft Graph development with C# and the Microsoft Graph Connect sample",
                    "<html><head> " +
                    "<meta http-equiv='Content-Type' content='text/html; charset=us-ascii'> " +
                    "<title></title> " +
                    "</head><body style='font-family:calibri'> " +
                    "<p>Congratulations!</p> " +
                    "<p>This is a message from the Microsoft Graph Connect Sample. You are well" +
                    " on your way to incorporating Microsoft Graph endpoints in your apps.</p>" +
                    "<a href='{0}'>Click here to view the profile photo you just uploaded to OneDrive!</a> " +
                    "<h3>What&#8217;s next?</h3> <ul>" +
                    "<li>Check out <a href='https://developer.microsoft.com/graph/' target='_blank'>developer.microsoft.com/graph</a> to " +
                    "start building Microsoft Graph apps today with all the latest tools, " +
                    "templates, and guidance to get started quickly.</li>" +

                    "<li>Use the <a href='https://developer.microsoft.com/graph/graph-explorer' target='_blank'>Graph Explorer</a> " +
                    "to explore the rest of the APIs and start your testing.</li>" +
                    "<li>Browse other <a href='https://github.com/search?q=org%3Amicrosoftgraph+-sample' target='_blank'>samples on GitHub</a> to " +
                    "see more of the APIs in action.</li>" +
                    "</ul> " +
                    "<h3>Give us feedback</h3> " +
                    "<p>If you have any trouble running this sample, please " +
                    "<a href='https://github.com/microsoftgraph/console-csharp-connect-sample/issues' target='_blank'>log an issue</a>.</p>" +
                    "<p>For general questions about the Microsoft Graph API, post to " +
                    "<a href='https://stackoverflow.com/questions/tagged/microsoftgraph' target='blank'>Stack Overflow</a>. " +
                    "Make sure that your questions or comments are tagged with [microsoftgraph].</p>" +

                    "<p>Thanks and happy coding!<br>Your Microsoft Graph samples development team </p> " +

                    "<div style='text-align:center; font-family:calibri'> " +
                    "<table style='width:100%; font-family:calibri'> " +
                    "<tbody> <tr> <td><a href='https://github.com/microsoftgraph/console-csharp-connect-sample'>See on GitHub</a> " +
                    "</td> <td><a href='https://officespdev.uservoice.com'>Suggest on UserVoice</a> " +
                    "</td> <td><a href='https://twitter.com/share?text=I%20just%20started%20developing%20apps%20for%20%23NodeJS%20using%20" +
                    "the%20%23MicrosoftGraph%20Connect%20app%20%40OfficeDev&amp;url=https://github.com/microsoftgraph/nodejs-connect-rest-sample'>Share on Twitter</a> </td> " +
                    "</tr> </tbody> </table> </div>" +
                    "</body> </html>",
                    messageAddress).Wait();

                Console.WriteLine("\nEmail sent! \n");
                Console.WriteLine();
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"Sending an email failed with the following message: {e.Message}");
                if (e.InnerException != null)
                {
                    Console.WriteLine($"Error detail: {e.InnerException.Message}");
                }
                Console.ResetColor();
                // Pauses on a key press after an error so that the red message can be read before
                // the program continues.
                Console.ReadKey();
            }
        }
        public void CopyDriveFile(string source, string destination)
        {
            try
            {
                if (graphClient == null)
                {
                    Console.WriteLine("GraphClient is null");
                    return;
                }

                // The file keeps its name in the local folder. For example, source
                // "Docs/report.pdf" with destination "C:\out" gives "C:\out\report.pdf".
                string fileName = System.IO.Path.GetFileName(source);
                string destinationPath = System.IO.Path.Combine(destination, fileName);

                // Looks up the signed-in user's drive id first, then resolves source as a path
                // relative to that drive's root. These are two blocking requests.
                var driveitem = graphClient.Drives[graphClient.Me.Drive.GetAsync().Result.Id].Root.ItemWithPath(source).GetAsync().Result;
                // A missing Id is treated as not found. Exceptions thrown by the request itself go
                // to the catch instead.
                if (driveitem.Id == null)
                {
                    Console.WriteLine(source + " not found");
                    return;
                }

                Console.WriteLine(source + " id: " + driveitem.Id);
                {
                    // The drive id and the item path are resolved again here, so downloading costs
                    // another pair of requests on top of the metadata lookup. The using blocks
                    // dispose the file stream before the source stream.
                    using (var stream = graphClient.Drives[graphClient.Me.Drive.GetAsync().Result.Id].Root.ItemWithPath(source).Content.GetAsync().Result)
                    {
                        // Handle the file content here
                        using (var fileStream = new FileStream(destinationPath, FileMode.Create))
                        {
                            // Copies the whole content in one pass. FileMode.Create above replaces
                            // any existing file with the same name.
                            stream.CopyTo(fileStream);
                            Console.WriteLine(source + " downloaded");
                        }
                    }
                }
            }
            catch (Exception e)
            {

                // Prints the message and any inner message, but the exception is not rethrown.
                Console.WriteLine($"\nError getting files {e.Message} {(e.InnerException != null ? e.InnerException.Message : "")}");

            }


        }
        /// <summary>
        /// Same flow as CopyDriveFile, but source is the file's full address on its site rather
        /// than a drive-relative path.
        /// </summary>
        public void CopySharePointFile(string source, string destination)
        {
            try
            {
                if (graphClient == null)
                {
                    Console.WriteLine("GraphClient is null");
                    return;
                }

                // Get the file name from the source path
                string fileName = System.IO.Path.GetFileName(source);

                // Combine the destination directory with the file name to get the full destination path
                string destinationPath = System.IO.Path.Combine(destination, fileName);

                // The source is the file's address on its SharePoint site, reached through Graph's
                // shares id: "u!" followed by unpadded base64url of the address.
                string sharingUrl = "u!" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(source)).TrimEnd('=').Replace('/', '_').Replace('+', '-');
                // This first request only fetches the item's metadata, which is used for the Id
                // check and the log line. The content itself is fetched by a separate request
                // below.
                var driveitem = graphClient.Shares[sharingUrl].DriveItem.GetAsync().Result;
                if (driveitem.Id == null)
                {
                    Console.WriteLine(source + " not found");
                    return;
                }

                Console.WriteLine(source + " id: " + driveitem.Id);


                    // Uses the same encoded share id, so the item is resolved a second time to
                    // download its content stream. That stream is written to destinationPath,
                    // replacing any existing file.
                    using (var stream = graphClient.Shares[sharingUrl].DriveItem.Content.GetAsync().Result)
                    {
                        // Handle the file content here
                        using (var fileStream = new FileStream(destinationPath, FileMode.Create))
                        {
                            stream.CopyTo(fileStream);
                            Console.WriteLine(source + " downloaded");
                        }
                    }
            }
            catch (Exception e)
            {

                // As in CopyDriveFile, errors end here and are reported only on the console.
                Console.WriteLine($"\nError getting files {e.Message} {(e.InnerException != null ? e.InnerException.Message : "")}");

            }
        }

    }
}
