// A 4Projects document: a new one to save in a container, or an existing one loaded by id, with its file.
using System;
using System.IO;
using FourProjectsAPI.DocumentService;
using Newtonsoft.Json;

namespace FourProjectsAPI
{
    public class SdkDocument
    {
        private readonly string token;

        public SdkDocument(string token)
        {
            this.token = token;
            Revisions = new[] { new RevisionItem() };
        }

        public SdkDocument(Guid id, string token)
        {
            this.token = token;
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(ServiceClient.Call<SdkDocument>("Document/Get", new { ID = id }, token)), this);
        }

        [JsonConstructor]
        private SdkDocument()
        {
        }

        public Guid ID { get; set; }

        public Guid ParentID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public UserItem Owner { get; set; }

        public UserItem CreatedBy { get; set; }

        public RevisionItem[] Revisions { get; set; }

        public Guid CurrentRevisionID { get; set; }

        public SdkResult Save()
        {
            var saved = ServiceClient.Call<SdkDocument>("Document/Save", this, token);
            ID = saved.ID;
            CurrentRevisionID = saved.CurrentRevisionID;
            Revisions = saved.Revisions;
            return new SdkResult { Success = true, ObjectID = ID };
        }

        public SdkResult AddFile(Guid revisionId, string filePath, bool overwrite)
        {
            ServiceClient.Send("Document/File/" + ID + "/" + revisionId, "PUT", File.ReadAllBytes(filePath), token);
            return new SdkResult { Success = true, ObjectID = revisionId };
        }

        public SdkResult GetFile(Guid revisionId, string destinationPath)
        {
            File.WriteAllBytes(destinationPath, ServiceClient.Send("Document/File/" + ID + "/" + revisionId, "GET", null, token));
            return new SdkResult { Success = true, ObjectID = revisionId };
        }

        public SdkResult Delete(string reason)
        {
            ServiceClient.Call<object>("Document/Delete", new { ID, Reason = reason }, token);
            return new SdkResult { Success = true, ObjectID = ID };
        }
    }
}
