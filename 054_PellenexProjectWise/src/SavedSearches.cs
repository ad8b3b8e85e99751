/*
 * Finds a saved search's numeric id from its name, which may be prefixed by a folder path, among
 * personal or shared searches. A native call returns a data buffer, the rows are scanned for a
 * name match, and the buffer is freed before the id is returned. The result is 0 when nothing
 * matches.
 */
using System;
using System.Dynamic;
using System.Runtime.InteropServices;

using System.IO;

namespace Pellenex.ProjectWise
{
    public class SavedSearches
    {
        /// <summary>
        /// Unicode native import that returns a buffer handle; it is read with PwDotNet's buffer
        /// getters and must be freed with aaApi_DmsDataBufferFree.
        /// </summary>
        [DllImport("dmscli.dll",
               EntryPoint = "aaApi_SQueryDataBufferSelectSubItems2",
               CharSet = CharSet.Unicode)]
        public static extern IntPtr aaApi_SQueryDataBufferSelectSubItems2(int lParQueryId, int lUserId, int lProjectId);

        /// <summary>
        /// "Folder\Sub\Find X" splits into the folder "Folder\Sub" and the name "Find X". A bare
        /// "Find X" gives an empty folder and takes the else branch.
        /// </summary>
        public static int GetSearchId(string sSearchName, bool bIsPersonal)
        {
            IntPtr ptr = IntPtr.Zero;
            int iSearchId = 0;
            string sFolder = Path.GetDirectoryName(sSearchName);
            string sName = Path.GetFileName(sSearchName);

            if (!string.IsNullOrEmpty(sFolder))
            {
                int iFolderId = -1;
                iFolderId = PwDotNet.aaApi_GetProjectIdByNamePath(sFolder);
                // When the folder id is not positive, no query is made and 0 is returned.
                if (iFolderId > 0)
                {
                    // The personal search passes the current user id; otherwise 0 is passed for
                    // the user.
                    if (bIsPersonal)
                    {
                        ptr = SavedSearches.aaApi_SQueryDataBufferSelectSubItems2(0, PwDotNet.aaApi_GetCurrentUserId(), iFolderId);
                    }
                    else
                    {
                        ptr = SavedSearches.aaApi_SQueryDataBufferSelectSubItems2(0, 0, iFolderId);
                    }
                    int i, iResultNum;
                    for (iResultNum = PwDotNet.aaApi_DmsDataBufferGetCount(ptr), i = 0; i < iResultNum; i++)
                    {
                        string fileName = PwDotNet.aaApi_DmsDataBufferGetStringProperty(ptr, (int)PwDotNet.ARRAY_ID.A_QUERY_NAME, i);
                        int queryId = PwDotNet.aaApi_DmsDataBufferGetNumericProperty(ptr, (int)PwDotNet.ARRAY_ID.A_QUERY_ID, i);
                        // The names are compared case-insensitively through ToLower, and the first
                        // matching row wins.
                        if (fileName.ToLower() == sName.ToLower())
                        {
                            iSearchId = queryId;
                            break;
                        }
                    }

                    // break only leaves the loop, so the buffer is still freed after a match.
                    PwDotNet.aaApi_DmsDataBufferFree(ptr);
                }
            }
            else
            {
                if (bIsPersonal)
                {
                    ptr = SavedSearches.aaApi_SQueryDataBufferSelectSubItems2(0, PwDotNet.aaApi_GetCurrentUserId(), 0);
                }
                else
                {
                    // With no folder, a shared search reads every query through SelectAll instead
                    // of selecting sub-items.
                    ptr = PwDotNet.aaApi_SQueryDataBufferSelectAll();
                }
                int i, iResultNum;
                for (iResultNum = PwDotNet.aaApi_DmsDataBufferGetCount(ptr), i = 0; i < iResultNum; i++)
                {
                    string fileName = PwDotNet.aaApi_DmsDataBufferGetStringProperty(ptr, (int)PwDotNet.ARRAY_ID.A_QUERY_NAME, i);
                    int queryId = PwDotNet.aaApi_DmsDataBufferGetNumericProperty(ptr, (int)PwDotNet.ARRAY_ID.A_QUERY_ID, i);
                    if (fileName.ToLower() == sName.ToLower())
                    {
                        iSearchId = queryId;
                        break;
                    }
                }

                PwDotNet.aaApi_DmsDataBufferFree(ptr);
            }

            return iSearchId;
        }
    }
}
