// Stands in for PwDotNet, the .NET wrapper of the ProjectWise client API (dmscli.dll), with the native client
// behind it: the calls work on the datasource folders described in Datasource.cs. As in the client, a select call
// fills a buffer that the index-based getters then read, and failures leave an error for aaApi_GetLastError*.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Pellenex.ProjectWise
{
    public partial class PwDotNet
    {
        public enum DocumentProperty { DmsID = 1, DmsFileName = 10, DmsFileNameExt = 11, DfsFileSize = 20, DmsLastSaveTime = 30 }

        public enum ProjectProperty { ProjectId = 1, ProjectGuid = 2, AccessMask = 3 }

        public enum ARRAY_ID { A_QUERY_ID = 1, A_QUERY_NAME = 2 }

        [Flags]
        public enum AccessMasks { AddDeleteMask = 0x4, AuthorizationMask = 0x10 }

        public enum DocumentType { DOCTYPE_WithContent = 1 }

        [Flags]
        public enum DocumentCreationFlag { DOCCRE_DontSetRO = 0x2 }

        [Flags]
        public enum DocumentDeleteMasks { DOCDEL_Local = 0x1 }

        [Flags]
        public enum FetchDocumentFlags { FetchDocumentDefault = 0 }

        const int NotFound = 50000;
        const int Denied = 50001;
        const int Exists = 50002;

        static readonly object sync = new object();
        static int initialized;
        static readonly Dictionary<IntPtr, Datasource> sessions = new Dictionary<IntPtr, Datasource>();
        static int nextHandle;
        static IntPtr active;
        static List<Entry> documents = new List<Entry>();
        static List<Entry> projects = new List<Entry>();
        static List<string> datasources = new List<string>();
        static readonly Dictionary<IntPtr, List<KeyValuePair<int, string>>> buffers = new Dictionary<IntPtr, List<KeyValuePair<int, string>>>();
        static int lastErrorId;
        static string lastErrorMessage = string.Empty;
        static string lastErrorDetail = string.Empty;

        public void Initialize()
        {
            lock (sync)
                initialized++;
        }

        /// <summary>The last uninitialize closes every session of the process.</summary>
        public void Uninitialize()
        {
            lock (sync)
                if (initialized > 0 && --initialized == 0)
                {
                    sessions.Clear();
                    active = IntPtr.Zero;
                }
        }

        static bool Fail(int id, string message, string detail)
        {
            lastErrorId = id;
            lastErrorMessage = message;
            lastErrorDetail = detail ?? string.Empty;
            return false;
        }

        public static int aaApi_GetLastErrorId() => lastErrorId;

        public static string aaApi_GetLastErrorMessage() => lastErrorMessage;

        public static string aaApi_GetLastErrorDetail() => lastErrorDetail;

        /// <summary>"pw:\\server:ds\Documents\A\b.msg" gives "server:ds", "A", "b.msg".</summary>
        static string[] Segments(string path)
        {
            if (path.StartsWith("pw:", StringComparison.OrdinalIgnoreCase))
                path = path.Substring(3);
            var segments = path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (segments.Count > 1 && string.Equals(segments[1], "Documents", StringComparison.OrdinalIgnoreCase))
                segments.RemoveAt(1);
            return segments.ToArray();
        }

        static string Relative(string[] segments) => string.Join("\\", segments.Skip(1));

        static KeyValuePair<IntPtr, Datasource> Session(string name) =>
            sessions.FirstOrDefault(s => string.Equals(s.Value.Name, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>The session of the path's datasource, made the active one; null (with the error) when not logged in.</summary>
        static Datasource Open(string path)
        {
            var segments = Segments(path);
            var session = segments.Length == 0 ? default(KeyValuePair<IntPtr, Datasource>) : Session(segments[0]);
            if (session.Value == null)
            {
                Fail(Denied, "Not logged in", path);
                return null;
            }
            active = session.Key;
            return session.Value;
        }

        static Datasource Active()
        {
            Datasource datasource;
            if (!sessions.TryGetValue(active, out datasource))
                Fail(Denied, "Not logged in", "No active datasource");
            return datasource;
        }

        static bool Login(string path, string user, string password)
        {
            lock (sync)
            {
                var segments = Segments(path);
                var datasource = new Datasource(segments.Length == 0 ? string.Empty : segments[0]);
                if (segments.Length == 0 || !datasource.Exists)
                    return Fail(NotFound, "Not found", "Datasource " + datasource.Name);
                datasource.UserId = datasource.FindUser(user, password);
                if (datasource.UserId == 0)
                    return Fail(Denied, "Invalid user name or password", user);
                var previous = Session(datasource.Name);
                if (previous.Value != null)
                    sessions.Remove(previous.Key);
                active = new IntPtr(++nextHandle);
                sessions[active] = datasource;
                return true;
            }
        }

        /// <summary>Whether the path's datasource has a session; that session becomes the active one, as after a login.</summary>
        public static bool IsLoggedIn(string path)
        {
            lock (sync)
            {
                var segments = Segments(path);
                var session = segments.Length == 0 ? default(KeyValuePair<IntPtr, Datasource>) : Session(segments[0]);
                if (session.Value != null)
                    active = session.Key;
                return session.Value != null;
            }
        }

        /// <summary>Single sign-on: the user signed in on this machine.</summary>
        public static bool LoginToProjectWiseWithDefaultCreds(string path) => Login(path, Environment.UserName, null);

        public static bool LoginToProjectWise(string path, string user, string password) => Login(path, user, password ?? string.Empty);

        /// <summary>A delegate token of the identity service names its user.</summary>
        public static bool LoginToProjectWiseUsingToken(string path, string token)
        {
            var user = Regex.Match(token ?? string.Empty, "<NameID>([^<]+)</NameID>");
            return user.Success ? Login(path, user.Groups[1].Value, null) : Fail(Denied, "Invalid token", path);
        }

        public static IntPtr aaApi_GetActiveDatasource()
        {
            lock (sync)
                return sessions.ContainsKey(active) ? active : IntPtr.Zero;
        }

        public static bool aaApi_LogoutByHandle(IntPtr handle)
        {
            lock (sync)
            {
                if (!sessions.Remove(handle))
                    return Fail(NotFound, "Not found", "Datasource handle " + handle);
                if (active == handle)
                    active = IntPtr.Zero;
                return true;
            }
        }

        public static int aaApi_SelectDatasources()
        {
            lock (sync)
            {
                datasources = Datasource.Names().ToList();
                return datasources.Count;
            }
        }

        public static string aaApi_GetDatasourceFullName(int index)
        {
            lock (sync)
                return index >= 0 && index < datasources.Count ? datasources[index] : null;
        }

        public static int aaApi_GetCurrentUserId()
        {
            lock (sync)
                return Active()?.UserId ?? 0;
        }

        static Entry Project(Datasource datasource, int projectId)
        {
            var project = datasource?.Entries().FirstOrDefault(e => e.IsProject && e.Id == projectId);
            if (project == null && datasource != null)
                Fail(NotFound, "Not found", "Project " + projectId);
            return project;
        }

        static Entry Document(Datasource datasource, int projectId, int documentId)
        {
            var project = Project(datasource, projectId);
            var document = project == null ? null : datasource.Entries().FirstOrDefault(e => !e.IsProject && e.Id == documentId && e.Parent == project.Path);
            if (project != null && document == null)
                Fail(NotFound, "Not found", "Document " + documentId);
            return document;
        }

        static int ProjectByPath(Datasource datasource, string relative)
        {
            var project = datasource?.Entries().FirstOrDefault(e => e.IsProject && string.Equals(e.Path, relative, StringComparison.OrdinalIgnoreCase));
            if (project == null && datasource != null)
                Fail(NotFound, "Not found", relative);
            return project?.Id ?? 0;
        }

        public static int GetProjectIdByExactPath(string path)
        {
            lock (sync)
                return ProjectByPath(Open(path), Relative(Segments(path)));
        }

        public static int aaApi_GetProjectIdByNamePath(string namePath)
        {
            lock (sync)
                return ProjectByPath(Active(), string.Join("\\", namePath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries)));
        }

        public static string GetProjectExactPathById(int projectId)
        {
            lock (sync)
            {
                var datasource = Active();
                var project = Project(datasource, projectId);
                return project == null ? string.Empty : "pw:\\\\" + datasource.Name + "\\Documents\\" + project.Path;
            }
        }

        public static string GetProjectNamePath(int projectId)
        {
            lock (sync)
                return Project(Active(), projectId)?.Path ?? string.Empty;
        }

        public static string GetDocumentNamePath(int projectId, int documentId)
        {
            lock (sync)
                return Document(Active(), projectId, documentId)?.Path ?? string.Empty;
        }

        public static bool IsDocumentExists(string path)
        {
            lock (sync)
            {
                var segments = Segments(path);
                var datasource = Open(path);
                return datasource != null && segments.Length > 2
                    && datasource.Entries().Any(e => !e.IsProject && string.Equals(e.Path, Relative(segments), StringComparison.OrdinalIgnoreCase));
            }
        }

        public static int GetClassIdFromClassName(string className)
        {
            // The datasource folders hold no classes.
            Fail(NotFound, "Not found", "Class " + className);
            return 0;
        }

        static int SelectDocuments(int projectId, Func<Entry, bool> match)
        {
            var datasource = Active();
            var project = Project(datasource, projectId);
            if (project == null)
                return -1;
            documents = datasource.Entries().Where(e => !e.IsProject && e.Parent == project.Path && match(e)).OrderBy(e => e.FileName, StringComparer.OrdinalIgnoreCase).ToList();
            return documents.Count;
        }

        public static int aaApi_SelectDocumentsByProjectId(int projectId)
        {
            lock (sync)
                return SelectDocuments(projectId, e => true);
        }

        /// <summary>Filters on the application and names; the folders hold no storages, types, departments, users or workflows to filter on.</summary>
        public static int aaApi_SelectDocumentsByProp(int projectId, int storageId, int fileType, int itemType, int applicationId, int departmentId,
            string fileName, string name, string description, string version, int creatorId, int updaterId, int lastUserId, int workflowId,
            string attributes, int stateId, int flags)
        {
            lock (sync)
                return SelectDocuments(projectId, e => (applicationId == 0 || e.Application == applicationId)
                    && (fileName == null || string.Equals(e.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                    && (name == null || string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        public static int aaApi_SelectDocumentsByNameProp(int projectId, string fileName, string name, string description, string version)
        {
            lock (sync)
                return SelectDocuments(projectId, e => (fileName == null || string.Equals(e.FileName, fileName, StringComparison.OrdinalIgnoreCase))
                    && (name == null || string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        static Entry Selected(List<Entry> buffer, int index)
        {
            if (index >= 0 && index < buffer.Count)
                return buffer[index];
            Fail(NotFound, "Not found", "Index " + index);
            return null;
        }

        public static int aaApi_GetDocumentId(int index)
        {
            lock (sync)
                return Selected(documents, index)?.Id ?? 0;
        }

        public static int aaApi_GetDocumentNumericProperty(DocumentProperty property, int index)
        {
            lock (sync)
            {
                var document = Selected(documents, index);
                if (document == null)
                    return 0;
                var datasource = Active();
                return property == DocumentProperty.DfsFileSize ? (int)new FileInfo(datasource.FullPath(document)).Length : document.Id;
            }
        }

        public static string aaApi_GetDocumentStringProperty(DocumentProperty property, int index)
        {
            lock (sync)
            {
                var document = Selected(documents, index);
                if (document == null)
                    return null;
                switch (property)
                {
                    case DocumentProperty.DmsFileName: return document.Name;
                    case DocumentProperty.DmsFileNameExt: return document.FileName;
                    case DocumentProperty.DmsLastSaveTime:
                        return File.GetLastWriteTimeUtc(Active().FullPath(document)).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    default: return document.Id.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        static bool CopyOut(int projectId, int documentId, string directory, StringBuilder copied, int size)
        {
            var datasource = Active();
            var document = Document(datasource, projectId, documentId);
            if (document == null)
                return false;
            string target = Path.Combine(directory, document.FileName);
            if (target.Length >= size)
                return Fail(Denied, "Buffer too small", target);
            Directory.CreateDirectory(directory);
            File.Copy(datasource.FullPath(document), target, true);
            copied.Clear().Append(target);
            return true;
        }

        public static bool aaApi_FetchDocumentFromServer(FetchDocumentFlags flags, int projectId, int documentId, string workingDirectory, StringBuilder fetchedFile, int bufferSize)
        {
            lock (sync)
                return CopyOut(projectId, documentId, workingDirectory, fetchedFile, bufferSize);
        }

        public static bool aaApi_CopyOutDocument(int projectId, int documentId, string directory, StringBuilder copiedFile, int bufferSize)
        {
            lock (sync)
                return CopyOut(projectId, documentId, directory, copiedFile, bufferSize);
        }

        /// <summary>Returns 1 with the new document's id, or 0.</summary>
        public static int aaApi_CreateDocument(out int documentId, int projectId, int storageId, int fileType, DocumentType itemType, int applicationId,
            int departmentId, int workspaceProfileId, string sourceFile, string fileName, string name, string description, string version,
            bool checkOut, DocumentCreationFlag flags, StringBuilder workingFile, int bufferSize, out int attributeId)
        {
            lock (sync)
            {
                documentId = 0;
                attributeId = 0;
                var datasource = Active();
                var project = Project(datasource, projectId);
                if (project == null)
                    return 0;
                string relative = project.Path + "\\" + fileName;
                if (datasource.Entries().Any(e => string.Equals(e.Path, relative, StringComparison.OrdinalIgnoreCase)))
                {
                    Fail(Exists, "Document already exists", relative);
                    return 0;
                }
                if (!File.Exists(sourceFile))
                {
                    Fail(NotFound, "Not found", sourceFile);
                    return 0;
                }
                var document = datasource.Add(relative, name ?? fileName, applicationId);
                File.Copy(sourceFile, datasource.FullPath(document));
                documentId = document.Id;
                return 1;
            }
        }

        public static bool aaApi_DeleteDocument(DocumentDeleteMasks flags, int projectId, int documentId)
        {
            lock (sync)
            {
                var datasource = Active();
                var document = Document(datasource, projectId, documentId);
                if (document == null)
                    return false;
                File.Delete(datasource.FullPath(document));
                datasource.Remove(document);
                return true;
            }
        }

        /// <summary>The datasource folders hold no workspace profiles: 0 for every project.</summary>
        public static int aaApi_GetWorkspaceProfileId(int projectId, int documentId)
        {
            lock (sync)
                return Project(Active(), projectId) == null ? -1 : 0;
        }

        public static int aaApi_GetFExtensionApplication(string extension)
        {
            lock (sync)
                return Active()?.Application(extension) ?? 0;
        }

        public static int aaApi_GetFExtensionDefaultApplication()
        {
            lock (sync)
                return Active()?.Application("*") ?? 0;
        }

        public static int aaApi_SelectChildProjects(int projectId)
        {
            lock (sync)
            {
                var datasource = Active();
                var project = Project(datasource, projectId);
                if (project == null)
                    return -1;
                projects = datasource.Entries().Where(e => e.IsProject && e.Parent == project.Path).ToList();
                return projects.Count;
            }
        }

        /// <summary>Selects the projects anywhere in the datasource with the given name; the folders hold no codes, descriptions or versions.</summary>
        public static int aaApi_SelectProjectsByProp(string code, string name, string description, string version)
        {
            lock (sync)
            {
                var datasource = Active();
                if (datasource == null)
                    return -1;
                projects = datasource.Entries().Where(e => e.IsProject && (name == null || string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase))).ToList();
                return projects.Count;
            }
        }

        public static int aaApi_GetProjectId(int index)
        {
            lock (sync)
                return Selected(projects, index)?.Id ?? 0;
        }

        public static Guid aaApi_GetProjectGuidProperty(int property, int index)
        {
            lock (sync)
                return Selected(projects, index)?.Guid ?? Guid.Empty;
        }

        /// <summary>The access mask grants adding and deleting where the folder can be written.</summary>
        public static int aaApi_GetProjectNumericProperty(ProjectProperty property, int index)
        {
            lock (sync)
            {
                var project = Selected(projects, index);
                if (project == null)
                    return 0;
                if (property != ProjectProperty.AccessMask)
                    return project.Id;
                var attributes = File.GetAttributes(Active().FullPath(project));
                return (attributes & FileAttributes.ReadOnly) == 0 ? (int)AccessMasks.AddDeleteMask : 0;
            }
        }

        /// <summary>Selects the datasource's saved searches into a new data buffer.</summary>
        public static IntPtr aaApi_SQueryDataBufferSelectAll()
        {
            lock (sync)
            {
                var datasource = Active();
                if (datasource == null)
                    return IntPtr.Zero;
                var buffer = new IntPtr(++nextHandle);
                buffers[buffer] = datasource.Queries().ToList();
                return buffer;
            }
        }

        public static int aaApi_DmsDataBufferGetCount(IntPtr buffer)
        {
            lock (sync)
                return buffers.TryGetValue(buffer, out var items) ? items.Count : -1;
        }

        public static string aaApi_DmsDataBufferGetStringProperty(IntPtr buffer, int property, int index)
        {
            lock (sync)
                return buffers.TryGetValue(buffer, out var items) && index >= 0 && index < items.Count
                    ? (property == (int)ARRAY_ID.A_QUERY_NAME ? items[index].Value : items[index].Key.ToString(CultureInfo.InvariantCulture)) : null;
        }

        public static int aaApi_DmsDataBufferGetNumericProperty(IntPtr buffer, int property, int index)
        {
            lock (sync)
                return buffers.TryGetValue(buffer, out var items) && index >= 0 && index < items.Count ? items[index].Key : 0;
        }

        public static void aaApi_DmsDataBufferFree(IntPtr buffer)
        {
            lock (sync)
                buffers.Remove(buffer);
        }
    }
}
