// Stands in for CSOM's Folder, FileCollection, File and FileCreationInformation
// (Microsoft.SharePoint.Client.dll): adding a file to a folder of a list and reading it back.
using System.IO;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    public sealed class Folder : ClientObject
    {
        private readonly string call;
        private FileCollection files;

        internal Folder(ClientRuntimeContext context, string call)
            : base(context)
        {
            this.call = call;
        }

        public FileCollection Files => files ?? (files = new FileCollection(Context, call + "/Files"));
    }

    public sealed class FileCreationInformation
    {
        public Stream ContentStream { get; set; }

        public string Url { get; set; }

        public bool Overwrite { get; set; }
    }

    public sealed class FileCollection : ClientObjectCollection<File>
    {
        private readonly string call;

        internal FileCollection(ClientRuntimeContext context, string call)
            : base(context)
        {
            this.call = call;
        }

        /// <summary>Queues the upload; the content is read when the context runs its query.</summary>
        public File Add(FileCreationInformation parameters)
        {
            var file = new File(Context, call + "/add(url='" + parameters.Url.Replace("'", "''") + "',overwrite=" + (parameters.Overwrite ? "true" : "false") + ")", parameters);
            Context.Load(file);
            return file;
        }
    }

    public sealed class File : ClientObject
    {
        private readonly string call;
        private FileCreationInformation upload;

        internal File(ClientRuntimeContext context, string call, FileCreationInformation upload)
            : base(context)
        {
            this.call = call;
            this.upload = upload;
        }

        internal string ServerRelativeUrl { get; private set; }

        /// <summary>The first run sends the queued upload; later loads read the file again.</summary>
        internal override void Retrieve()
        {
            JToken file;
            if (upload != null)
            {
                using (var buffer = new MemoryStream())
                {
                    upload.ContentStream.CopyTo(buffer);
                    upload = null;
                    file = Context.Request("POST", call, null, buffer.ToArray())["d"];
                }
            }
            else
            {
                file = Context.Request("GET", "web/GetFileByServerRelativeUrl('" + ServerRelativeUrl.Replace("'", "''") + "')", null)["d"];
            }

            ServerRelativeUrl = (string)file["ServerRelativeUrl"];
        }
    }
}
