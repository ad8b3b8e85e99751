/*
 * Runs project and document searches through paired 32-bit and 64-bit entry points, picking one
 * per call with Is64Bit, and turns their results into managed collections. Each search returns
 * parallel columns: integer columns arrive as unmanaged pointers that are copied into int arrays
 * and then released with Marshal.FreeCoTaskMem, while text columns arrive as managed string
 * arrays. The name and property searches return a SortedList from project ID to a name path or an
 * empty string. The tree, class and environment searches fill a DataTable keyed on ProjectID and
 * can rebuild each row's path by walking ParentID links inside that same table. The document
 * search fills a DataTable keyed on DocumentGUID and caches each folder path so it is looked up
 * once. In every form a repeated key is silently dropped and the first occurrence is kept.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Data.Common;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.Win32;
using System.Data;
using System.IdentityModel;
using System.Security.Cryptography;

namespace Pellenex.ProjectWise
{
  public partial class PWSearch
  {
    /// <summary>
    /// Reports whether the process runs with 8-byte pointers, that is, as a 64-bit process. Every
    /// search below uses it to choose between the X64 and the plain entry point, so a 32-bit host
    /// always takes the plain one.
    /// </summary>
    public static bool Is64Bit() {
      return System.IntPtr.Size == 8;
    }

    /// <summary>
    /// Copies iCount integers from an unmanaged block into a new managed array, then frees the
    /// block with Marshal.FreeCoTaskMem, so the pointer is dead once this returns and must not be
    /// read or freed again. When the pointer is IntPtr.Zero nothing is copied or freed, and the
    /// caller gets iCount zeros, which keeps index i valid in the row-building loops below.
    /// </summary>
    private static void MarshalUnmananagedIntArrayToManagedIntArray(IntPtr pUnmanagedIntArray, int iCount, out int[] ManagedIntArray)
    {
      // Allocated before the pointer check so the out parameter always has the requested length,
      // even when the pointer is zero.
      ManagedIntArray = new int[iCount];
      if (pUnmanagedIntArray != IntPtr.Zero)
      {
        Marshal.Copy(pUnmanagedIntArray, ManagedIntArray, 0, iCount);
        // The block is freed right after the copy, which requires that it came from the COM task
        // allocator, as FreeCoTaskMem expects.
        Marshal.FreeCoTaskMem(pUnmanagedIntArray);
      }
    }

    /// <summary>
    /// Finds projects under iParentProjectId that match sClassType and the name/value pairs in
    /// slProps. It returns project IDs mapped to their name path when bGetPath is set, or to an
    /// empty string otherwise. Any exception from the search or a path lookup is logged and the
    /// entries collected so far are returned, so an error can look the same as finding fewer or no
    /// matches.
    /// </summary>
    public static SortedList<int, string> GetListOfRichProjectsFromProperties(int iParentProjectId, string sClassType, SortedList<string, string> slProps, bool bGetPath)
    {
      SortedList<int, string> slist = new SortedList<int, string>();
      // Keys and values go into two parallel arrays taken from the same SortedList, so they share
      // key order and AttributeNames[i] always pairs with AttributeValues[i]. An empty slProps
      // gives zero-length arrays and a count of 0.
      string[] AttributeNames = new string[slProps.Count];
      string[] AttributeValues = new string[slProps.Count];
      slProps.Keys.CopyTo(AttributeNames, 0);
      slProps.Values.CopyTo(AttributeValues, 0);
      IntPtr pProjectIDs = IntPtr.Zero;
      int iMatchingProjectCount = 0;
      try
      {

        //
        // Search for Projects matching search conditions
        //
        if (Is64Bit())
        {
          // Returns a pointer to iMatchingProjectCount project IDs; this method owns that block
          // until it frees it after reading.
          SearchForProjectsByPropertiesX64(iParentProjectId, sClassType, AttributeNames, AttributeValues, slProps.Count, out pProjectIDs, out iMatchingProjectCount);
        }
        else
        {
          SearchForProjectsByProperties(iParentProjectId, sClassType, AttributeNames, AttributeValues, slProps.Count, out pProjectIDs, out iMatchingProjectCount);
        }


        //
        // Fill the PWProject list with the results
        //
        if (iMatchingProjectCount > 0 && pProjectIDs != IntPtr.Zero)
        {
          int[] ManagedProjectIDs = new int[iMatchingProjectCount];
          // Reads the IDs in search order before any of them is added to the sorted list.
          Marshal.Copy(pProjectIDs, ManagedProjectIDs, 0, iMatchingProjectCount);

          foreach (int iProjectId in ManagedProjectIDs)
          {
            // SortedList.Add throws on a repeated key, so repeats are skipped here. For example,
            // IDs 12, 4, 12 give keys 4 and 12, in ascending order rather than search order.
            if (!slist.ContainsKey(iProjectId))
            {
              if (bGetPath)
              {
                // One path lookup per distinct project; when bGetPath is false no lookup is made
                // at all.
                slist.Add(iProjectId, PwDotNet.GetProjectNamePath(iProjectId));
              }
              else
              {
                slist.Add(iProjectId, string.Empty);
              }
            }
          }

          // Finally, after reading all results, free the unmanaged memory that holds the Project IDs
          Marshal.FreeCoTaskMem(pProjectIDs);

        }
      }
      catch (Exception e)
      {
        // The exception is logged instead of rethrown, so callers of this method never see it.
        BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
      }

      return slist;
    }

    /// <summary>
    /// Same flow as the property search, but it matches on sNamePattern alone. It has no try/catch,
    /// so an exception from the search or from a path lookup reaches the caller.
    /// </summary>
    public static SortedList<int, string> GetListOfProjectsFromName(string sNamePattern, bool bGetPath)
    {
      SortedList<int, string> slist = new SortedList<int, string>();
      IntPtr pProjectIDs = IntPtr.Zero;
      int iMatchingProjectCount = 0;

      //
      // Search for Projects matching search conditions
      //
      if (Is64Bit())
      {
        // Hands back matching project IDs as an unmanaged integer block together with its length.
        SearchForProjectsByNameX64(sNamePattern, out pProjectIDs, out iMatchingProjectCount);
      }
      else
      {
        SearchForProjectsByName(sNamePattern, out pProjectIDs, out iMatchingProjectCount);
      }

      //
      // Fill the PWProject list with the results
      //
      if (iMatchingProjectCount > 0 && pProjectIDs != IntPtr.Zero)
      {
        int[] ManagedProjectIDs = new int[iMatchingProjectCount];
        // Copied with Marshal.Copy directly rather than through the helper, so the block is freed
        // on its own after the loop.
        Marshal.Copy(pProjectIDs, ManagedProjectIDs, 0, iMatchingProjectCount);

        foreach (int iProjectId in ManagedProjectIDs)
        {
          // A repeated ID keeps its first entry, and the resulting list is ordered by project ID.
          if (!slist.ContainsKey(iProjectId))
          {
            if (bGetPath)
            {
              slist.Add(iProjectId, PwDotNet.GetProjectNamePath(iProjectId));
            }
            else
            {
              slist.Add(iProjectId, string.Empty);
            }
          }
        }

        // Finally, after reading all results, free the unmanaged memory that holds the Project IDs
        Marshal.FreeCoTaskMem(pProjectIDs);

      }

      return slist;
    }

    /// <summary>
    /// Loads every project below iParentProjectId whose class matches sClassName into a DataTable
    /// with one row per project ID. PWPath is filled from names found inside the same table when
    /// bGetPath is set.
    /// </summary>
    public static DataTable GetAllProjectsByClass(int iParentProjectId, string sClassName, bool bGetPath)
    {
      // All the unmanaged memory pointers
      IntPtr pInProjectIDs = IntPtr.Zero;
      // Nine unmanaged integer columns; entry i of each one describes the same project, and each
      // is released by the helper once it has been copied.
      IntPtr pInClassIDs = IntPtr.Zero;
      IntPtr pInInstanceIDs = IntPtr.Zero;
      IntPtr pInEnvironmentIDs = IntPtr.Zero;
      IntPtr pInWorkflowIDs = IntPtr.Zero;
      IntPtr pInParentIDs = IntPtr.Zero;
      IntPtr pInStorageIDs = IntPtr.Zero;
      IntPtr pInIsParents = IntPtr.Zero;
      IntPtr pInProjectTypes = IntPtr.Zero;

      int iMatchingProjectCount = 0;

      // All the .Net construct arrays
      string[] ManagedProjectNames = null;
      // Like ManagedProjectNames, these text columns come back as managed string arrays that need
      // no freeing, and they are indexed by the same i as the integer columns.
      string[] ManagedProjectDescriptions = null;
      string[] ManagedProjectCodes = null;

      int iProjectClassId = 0;
      // A null or empty class name leaves iProjectClassId at 0 and skips the name-to-ID lookup.
      if (!string.IsNullOrEmpty(sClassName))
      {
        iProjectClassId = PwDotNet.GetClassIdFromClassName(sClassName);
      }

      //
      // Collect information about all nested Projects
      //
      if (Is64Bit())
      {
        // One call fills all nine pointers, the three string arrays and the count; the 32-bit call
        // below takes the same arguments in the same order.
        SearchForProjectsByClassIdX64(iParentProjectId, iProjectClassId,
          out pInProjectIDs, out pInClassIDs, out pInInstanceIDs, out pInEnvironmentIDs,
          out pInWorkflowIDs, out pInParentIDs, out pInStorageIDs, out pInIsParents,
          out pInProjectTypes, out ManagedProjectNames, out ManagedProjectDescriptions,
          out ManagedProjectCodes, out iMatchingProjectCount);
      }
      else
      {
        SearchForProjectsByClassId(iParentProjectId, iProjectClassId,
          out pInProjectIDs, out pInClassIDs, out pInInstanceIDs, out pInEnvironmentIDs,
          out pInWorkflowIDs, out pInParentIDs, out pInStorageIDs, out pInIsParents,
          out pInProjectTypes, out ManagedProjectNames, out ManagedProjectDescriptions,
          out ManagedProjectCodes, out iMatchingProjectCount);
      }

      // These columns define the table that callers receive; PWPath stays DBNull unless bGetPath
      // fills it.
      DataTable dtProjects = new DataTable("Projects");
      dtProjects.Columns.Add("ProjectName", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectDescription", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectCode", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("ClassID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("InstanceID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("EnvironmentID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("WorkflowID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("ParentID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("StorageID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("IsParent", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("PWPath", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectType", Type.GetType("System.Int32"));
      DataColumn[] keys = new DataColumn[1];
      // DataColumnCollection falls back to a case-insensitive name match, so "ProjectId" resolves
      // to the "ProjectID" column. The primary key lets Rows.Find work in the path step and makes
      // Rows.Add reject a repeated ID.
      keys[0] = dtProjects.Columns["ProjectId"];
      dtProjects.PrimaryKey = keys;

      //
      // Fill the DataTable with the results
      //
      if (iMatchingProjectCount > 0)
      {
        // Progress is written to the console, not to the log.
        Console.WriteLine(string.Format("Found {0} projects", iMatchingProjectCount));

        int[] ManagedProjectIDs = new int[iMatchingProjectCount];
        // Each helper call copies and frees one unmanaged column, so each must run exactly once
        // and only after the search call has filled its pointer.
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectIDs, iMatchingProjectCount, out ManagedProjectIDs);

        int[] ManagedClassIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInClassIDs, iMatchingProjectCount, out ManagedClassIDs);

        int[] ManagedInstanceIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInInstanceIDs, iMatchingProjectCount, out ManagedInstanceIDs);

        int[] ManagedEnvironmentIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInEnvironmentIDs, iMatchingProjectCount, out ManagedEnvironmentIDs);

        int[] ManagedWorkflowIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInWorkflowIDs, iMatchingProjectCount, out ManagedWorkflowIDs);

        int[] ManagedParentIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInParentIDs, iMatchingProjectCount, out ManagedParentIDs);

        int[] ManagedStorageIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInStorageIDs, iMatchingProjectCount, out ManagedStorageIDs);

        int[] ManagedIsParents = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInIsParents, iMatchingProjectCount, out ManagedIsParents);

        int[] ManagedProjectTypes = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectTypes, iMatchingProjectCount, out ManagedProjectTypes);

        // Row i takes entry i from every column, so all twelve arrays must hold at least
        // iMatchingProjectCount entries, or this loop throws outside any catch.
        for (int i = 0; i < iMatchingProjectCount; i++)
        {
          DataRow dataRow = dtProjects.NewRow();
          dataRow["ProjectID"] = ManagedProjectIDs[i];
          dataRow["ClassID"] = ManagedClassIDs[i];
          dataRow["InstanceID"] = ManagedInstanceIDs[i];
          dataRow["EnvironmentID"] = ManagedEnvironmentIDs[i];
          dataRow["WorkflowID"] = ManagedWorkflowIDs[i];
          dataRow["ParentID"] = ManagedParentIDs[i];
          dataRow["StorageID"] = ManagedStorageIDs[i];
          dataRow["IsParent"] = ManagedIsParents[i];
          dataRow["ProjectName"] = ManagedProjectNames[i];
          dataRow["ProjectDescription"] = ManagedProjectDescriptions[i];
          dataRow["ProjectCode"] = ManagedProjectCodes[i];
          dataRow["ProjectType"] = ManagedProjectTypes[i];
          // Rows.Add throws a ConstraintException when the ProjectID is already in the table, and
          // the catch drops that row, so the first row with an ID wins. The catch takes every
          // exception type, so a row rejected for any other reason is dropped the same way.
          try
          {
            dtProjects.Rows.Add(dataRow);
          }
          catch (Exception)
          {
            // Skip any duplicate project IDs
          }
        }

        // Compute Project path for each row
        if (bGetPath)
        {
          Console.WriteLine("Filling paths...");
          foreach (DataRow dataRow in dtProjects.Rows)
          {
            // Starts from the row's own name and prepends each ancestor's name followed by a
            // backslash. For example, rows 5 "Site" (parent 0), 7 "Area" (parent 5) and 9 "Unit"
            // (parent 7) give row 9 the path Site\Area\Unit.
            StringBuilder sbPath = new StringBuilder();
            sbPath.Append(dataRow["ProjectName"].ToString());

            // Get project path
            if ((int)dataRow["ParentID"] > 0)
            {
              DataRow drParent = dtProjects.Rows.Find(dataRow["ParentID"]);
              // A parent that is not in the result set ends the path early. With row 5 absent from
              // the example, row 9 would get Area\Unit.
              if (drParent != null)
              {
                sbPath.Insert(0, drParent["ProjectName"].ToString() + "\\");
                // The walk stops only at a ParentID of 0 or less or at an ancestor missing from
                // the table, so it relies on the ParentID links forming no cycle.
                while ((int)drParent["ParentID"] > 0)
                {
                  drParent = dtProjects.Rows.Find(drParent["ParentID"]);
                  if (drParent == null)
                  {
                    break;
                  }
                  sbPath.Insert(0, drParent["ProjectName"].ToString() + "\\");
                }
              }
            }
            // Setting a column value on an existing row does not change the Rows collection, so
            // this assignment is allowed inside the foreach.
            dataRow["PWPath"] = sbPath.ToString();
          }
        }
      }
      return dtProjects;
    }


    /// <summary>
    /// Builds the same kind of table as GetAllProjectsByClass for every project below
    /// iParentProjectId, with no class filter, no console output and an extra ProjectGUID text
    /// column.
    /// </summary>
    public static DataTable GetAllProjectsInBranch(int iParentProjectId, bool bGetPath)
    {
      // All the unmanaged memory pointers
      IntPtr pInProjectIDs = IntPtr.Zero;
      IntPtr pInClassIDs = IntPtr.Zero;
      IntPtr pInInstanceIDs = IntPtr.Zero;
      IntPtr pInEnvironmentIDs = IntPtr.Zero;
      IntPtr pInWorkflowIDs = IntPtr.Zero;
      IntPtr pInParentIDs = IntPtr.Zero;
      IntPtr pInStorageIDs = IntPtr.Zero;
      IntPtr pInIsParents = IntPtr.Zero;
      IntPtr pInProjectTypes = IntPtr.Zero;

      int iMatchingProjectCount = 0;

      // All the .Net construct arrays
      string[] ManagedProjectNames = null;
      string[] ManagedProjectDescriptions = null;
      string[] ManagedProjectCodes = null;
      // This string column is returned only by this search, and it lines up by index with the
      // other columns.
      string[] ManagedProjectGUIDs = null;

      //
      // Collect information about all nested Projects
      //
      if (Is64Bit())
      {
        // Argument order is nine pointers, then four string arrays ending with the GUIDs, then the
        // count; the 32-bit call matches it.
        SearchForProjectsByTreeX64(iParentProjectId,
          out pInProjectIDs, out pInClassIDs, out pInInstanceIDs, out pInEnvironmentIDs,
          out pInWorkflowIDs, out pInParentIDs, out pInStorageIDs, out pInIsParents, out pInProjectTypes,
          out ManagedProjectNames, out ManagedProjectDescriptions, out ManagedProjectCodes,
          out ManagedProjectGUIDs, out iMatchingProjectCount);
      }
      else
      {
        SearchForProjectsByTree(iParentProjectId,
          out pInProjectIDs, out pInClassIDs, out pInInstanceIDs, out pInEnvironmentIDs,
          out pInWorkflowIDs, out pInParentIDs, out pInStorageIDs, out pInIsParents, out pInProjectTypes,
          out ManagedProjectNames, out ManagedProjectDescriptions, out ManagedProjectCodes,
          out ManagedProjectGUIDs, out iMatchingProjectCount);
      }

      DataTable dtProjects = new DataTable("Projects");
      dtProjects.Columns.Add("ProjectName", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectDescription", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectCode", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectID", Type.GetType("System.Int32"));
      // ProjectGUID sits right after ProjectID, so column positions here differ from the other
      // project tables; code that reads columns by index rather than by name must allow for this.
      dtProjects.Columns.Add("ProjectGUID", Type.GetType("System.String"));
      dtProjects.Columns.Add("ClassID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("InstanceID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("EnvironmentID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("WorkflowID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("ParentID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("StorageID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("IsParent", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("PWPath", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectType", Type.GetType("System.Int32"));
      DataColumn[] keys = new DataColumn[1];
      keys[0] = dtProjects.Columns["ProjectId"];
      // The key is set on ProjectID through the case-insensitive column lookup, as in
      // GetAllProjectsByClass.
      dtProjects.PrimaryKey = keys;

      //
      // Fill the DataTable with the results
      //
      if (iMatchingProjectCount > 0)
      {
        int[] ManagedProjectIDs = new int[iMatchingProjectCount];
        // After each helper call the pointer variable still holds the address of the freed block,
        // so it must not be passed on or read.
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectIDs, iMatchingProjectCount, out ManagedProjectIDs);

        int[] ManagedClassIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInClassIDs, iMatchingProjectCount, out ManagedClassIDs);

        int[] ManagedInstanceIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInInstanceIDs, iMatchingProjectCount, out ManagedInstanceIDs);

        int[] ManagedEnvironmentIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInEnvironmentIDs, iMatchingProjectCount, out ManagedEnvironmentIDs);

        int[] ManagedWorkflowIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInWorkflowIDs, iMatchingProjectCount, out ManagedWorkflowIDs);

        int[] ManagedParentIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInParentIDs, iMatchingProjectCount, out ManagedParentIDs);

        int[] ManagedStorageIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInStorageIDs, iMatchingProjectCount, out ManagedStorageIDs);

        int[] ManagedIsParents = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInIsParents, iMatchingProjectCount, out ManagedIsParents);

        int[] ManagedProjectTypes = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectTypes, iMatchingProjectCount, out ManagedProjectTypes);

        // Row i reads index i of all thirteen arrays, including ManagedProjectGUIDs.
        for (int i = 0; i < iMatchingProjectCount; i++)
        {
          DataRow dataRow = dtProjects.NewRow();
          dataRow["ProjectID"] = ManagedProjectIDs[i];
          dataRow["ClassID"] = ManagedClassIDs[i];
          dataRow["InstanceID"] = ManagedInstanceIDs[i];
          dataRow["EnvironmentID"] = ManagedEnvironmentIDs[i];
          dataRow["WorkflowID"] = ManagedWorkflowIDs[i];
          dataRow["ParentID"] = ManagedParentIDs[i];
          dataRow["StorageID"] = ManagedStorageIDs[i];
          dataRow["IsParent"] = ManagedIsParents[i];
          dataRow["ProjectName"] = ManagedProjectNames[i];
          dataRow["ProjectDescription"] = ManagedProjectDescriptions[i];
          dataRow["ProjectCode"] = ManagedProjectCodes[i];
          dataRow["ProjectType"] = ManagedProjectTypes[i];
          dataRow["ProjectGUID"] = ManagedProjectGUIDs[i];
          // A repeated ProjectID, or any other Rows.Add failure, is dropped silently and the first
          // row with that ID is kept.
          try
          {
            dtProjects.Rows.Add(dataRow);
          }
          catch (Exception)
          {
            // Skip any duplicate project IDs
          }
        }

        // Compute Project path for each row
        if (bGetPath)
        {
          foreach (DataRow dataRow in dtProjects.Rows)
          {
            StringBuilder sbPath = new StringBuilder();
            sbPath.Append(dataRow["ProjectName"].ToString());

            // Get project path
            if ((int)dataRow["ParentID"] > 0)
            {
              DataRow drParent = dtProjects.Rows.Find(dataRow["ParentID"]);
              if (drParent != null)
              {
                sbPath.Insert(0, drParent["ProjectName"].ToString() + "\\");
                while ((int)drParent["ParentID"] > 0)
                {
                  drParent = dtProjects.Rows.Find(drParent["ParentID"]);
                  if (drParent == null)
                  {
                    break;
                  }
                  sbPath.Insert(0, drParent["ProjectName"].ToString() + "\\");
                }
              }
            }
            dataRow["PWPath"] = sbPath.ToString();
          }
        }
      }
      return dtProjects;
    }


    /// <summary>
    /// Branch search narrowed by iEnvironmentId; the resulting table has the same columns and key
    /// as GetAllProjectsByClass.
    /// </summary>
    public static DataTable GetAllProjectsInBranchWithEnvironment(int iParentProjectId, int iEnvironmentId, bool bGetPath)
    {
      // All the unmanaged memory pointers
      IntPtr pInProjectIDs = IntPtr.Zero;
      IntPtr pInClassIDs = IntPtr.Zero;
      IntPtr pInInstanceIDs = IntPtr.Zero;
      IntPtr pInEnvironmentIDs = IntPtr.Zero;
      IntPtr pInWorkflowIDs = IntPtr.Zero;
      IntPtr pInParentIDs = IntPtr.Zero;
      IntPtr pInStorageIDs = IntPtr.Zero;
      IntPtr pInIsParents = IntPtr.Zero;
      IntPtr pInProjectTypes = IntPtr.Zero;

      int iMatchingProjectCount = 0;

      // All the .Net construct arrays
      string[] ManagedProjectNames = null;
      string[] ManagedProjectDescriptions = null;
      string[] ManagedProjectCodes = null;

      //
      // Collect information about all nested Projects
      //
      if (Is64Bit())
      {
        // iEnvironmentId is passed through unchanged, and the EnvironmentID column records what
        // the search returned for each row.
        SearchForProjectsByTreeAndEnvironmentX64(iParentProjectId, iEnvironmentId,
          out pInProjectIDs, out pInClassIDs, out pInInstanceIDs, out pInEnvironmentIDs,
          out pInWorkflowIDs, out pInParentIDs, out pInStorageIDs, out pInIsParents, out pInProjectTypes,
          out ManagedProjectNames, out ManagedProjectDescriptions, out ManagedProjectCodes,
          out iMatchingProjectCount);
      }
      else
      {
        SearchForProjectsByTreeAndEnvironment(iParentProjectId, iEnvironmentId,
          out pInProjectIDs, out pInClassIDs, out pInInstanceIDs, out pInEnvironmentIDs,
          out pInWorkflowIDs, out pInParentIDs, out pInStorageIDs, out pInIsParents, out pInProjectTypes,
          out ManagedProjectNames, out ManagedProjectDescriptions, out ManagedProjectCodes,
          out iMatchingProjectCount);
      }

      DataTable dtProjects = new DataTable("Projects");
      dtProjects.Columns.Add("ProjectName", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectDescription", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectCode", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("ClassID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("InstanceID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("EnvironmentID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("WorkflowID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("ParentID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("StorageID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("IsParent", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("PWPath", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectType", Type.GetType("System.Int32"));
      DataColumn[] keys = new DataColumn[1];
      keys[0] = dtProjects.Columns["ProjectId"];
      // Keyed on ProjectID through the case-insensitive column lookup, so Rows.Find and duplicate
      // rejection work as in the other project tables.
      dtProjects.PrimaryKey = keys;

      //
      // Fill the DataTable with the results
      //
      if (iMatchingProjectCount > 0)
      {
        Console.WriteLine(string.Format("Found {0} projects", iMatchingProjectCount));

        int[] ManagedProjectIDs = new int[iMatchingProjectCount];
        // The nine copy-and-free calls run only when the count is positive; each runs once, after
        // the search call.
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectIDs, iMatchingProjectCount, out ManagedProjectIDs);

        int[] ManagedClassIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInClassIDs, iMatchingProjectCount, out ManagedClassIDs);

        int[] ManagedInstanceIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInInstanceIDs, iMatchingProjectCount, out ManagedInstanceIDs);

        int[] ManagedEnvironmentIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInEnvironmentIDs, iMatchingProjectCount, out ManagedEnvironmentIDs);

        int[] ManagedWorkflowIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInWorkflowIDs, iMatchingProjectCount, out ManagedWorkflowIDs);

        int[] ManagedParentIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInParentIDs, iMatchingProjectCount, out ManagedParentIDs);

        int[] ManagedStorageIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInStorageIDs, iMatchingProjectCount, out ManagedStorageIDs);

        int[] ManagedIsParents = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInIsParents, iMatchingProjectCount, out ManagedIsParents);

        int[] ManagedProjectTypes = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectTypes, iMatchingProjectCount, out ManagedProjectTypes);

        // Rows are built index by index from the twelve arrays, as in GetAllProjectsByClass.
        for (int i = 0; i < iMatchingProjectCount; i++)
        {
          DataRow dataRow = dtProjects.NewRow();
          dataRow["ProjectID"] = ManagedProjectIDs[i];
          dataRow["ClassID"] = ManagedClassIDs[i];
          dataRow["InstanceID"] = ManagedInstanceIDs[i];
          dataRow["EnvironmentID"] = ManagedEnvironmentIDs[i];
          dataRow["WorkflowID"] = ManagedWorkflowIDs[i];
          dataRow["ParentID"] = ManagedParentIDs[i];
          dataRow["StorageID"] = ManagedStorageIDs[i];
          dataRow["IsParent"] = ManagedIsParents[i];
          dataRow["ProjectName"] = ManagedProjectNames[i];
          dataRow["ProjectDescription"] = ManagedProjectDescriptions[i];
          dataRow["ProjectCode"] = ManagedProjectCodes[i];
          dataRow["ProjectType"] = ManagedProjectTypes[i];
          // The first row per ProjectID is kept, and any exception from Rows.Add is swallowed.
          try
          {
            dtProjects.Rows.Add(dataRow);
          }
          catch (Exception)
          {
            // Skip any duplicate project IDs
          }
        }

        // Compute Project path for each row
        if (bGetPath)
        {
          Console.WriteLine("Filling paths...");
          foreach (DataRow dataRow in dtProjects.Rows)
          {
            StringBuilder sbPath = new StringBuilder();
            sbPath.Append(dataRow["ProjectName"].ToString());

            // Get project path
            if ((int)dataRow["ParentID"] > 0)
            {
              DataRow drParent = dtProjects.Rows.Find(dataRow["ParentID"]);
              if (drParent != null)
              {
                sbPath.Insert(0, drParent["ProjectName"].ToString() + "\\");
                while ((int)drParent["ParentID"] > 0)
                {
                  drParent = dtProjects.Rows.Find(drParent["ParentID"]);
                  if (drParent == null)
                  {
                    break;
                  }
                  sbPath.Insert(0, drParent["ProjectName"].ToString() + "\\");
                }
              }
            }
            dataRow["PWPath"] = sbPath.ToString();
          }
        }
      }
      return dtProjects;
    }



    /// <summary>
    /// Builds the same table from the empty-folder variant of the tree search below
    /// iParentProjectId. Which projects count as empty is decided by that search; this method only
    /// reshapes its output.
    /// </summary>
    public static DataTable GetAllEmptyProjectsInBranch(int iParentProjectId, bool bGetPath)
    {
      // All the unmanaged memory pointers
      IntPtr pInProjectIDs = IntPtr.Zero;
      IntPtr pInClassIDs = IntPtr.Zero;
      IntPtr pInInstanceIDs = IntPtr.Zero;
      IntPtr pInEnvironmentIDs = IntPtr.Zero;
      IntPtr pInWorkflowIDs = IntPtr.Zero;
      IntPtr pInParentIDs = IntPtr.Zero;
      IntPtr pInStorageIDs = IntPtr.Zero;
      IntPtr pInIsParents = IntPtr.Zero;
      IntPtr pInProjectTypes = IntPtr.Zero;

      int iMatchingProjectCount = 0;

      // All the .Net construct arrays
      string[] ManagedProjectNames = null;
      string[] ManagedProjectDescriptions = null;
      string[] ManagedProjectCodes = null;

      //
      // Collect information about all nested Projects
      //
      if (Is64Bit())
      {
        // Fills the same nine pointers, three string arrays and count as the environment search,
        // with no GUID column.
        SearchForProjectsByTreeForEmptyFoldersX64(iParentProjectId,
          out pInProjectIDs, out pInClassIDs, out pInInstanceIDs, out pInEnvironmentIDs,
          out pInWorkflowIDs, out pInParentIDs, out pInStorageIDs, out pInIsParents, out pInProjectTypes,
          out ManagedProjectNames, out ManagedProjectDescriptions, out ManagedProjectCodes,
          out iMatchingProjectCount);
      }
      else
      {
        SearchForProjectsByTreeForEmptyFolders(iParentProjectId,
          out pInProjectIDs, out pInClassIDs, out pInInstanceIDs, out pInEnvironmentIDs,
          out pInWorkflowIDs, out pInParentIDs, out pInStorageIDs, out pInIsParents, out pInProjectTypes,
          out ManagedProjectNames, out ManagedProjectDescriptions, out ManagedProjectCodes,
          out iMatchingProjectCount);
      }

      DataTable dtProjects = new DataTable("Projects");
      dtProjects.Columns.Add("ProjectName", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectDescription", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectCode", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("ClassID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("InstanceID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("EnvironmentID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("WorkflowID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("ParentID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("StorageID", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("IsParent", Type.GetType("System.Int32"));
      dtProjects.Columns.Add("PWPath", Type.GetType("System.String"));
      dtProjects.Columns.Add("ProjectType", Type.GetType("System.Int32"));
      DataColumn[] keys = new DataColumn[1];
      keys[0] = dtProjects.Columns["ProjectId"];
      // The ProjectID key supports Rows.Find in the path step and rejects repeated IDs.
      dtProjects.PrimaryKey = keys;

      //
      // Fill the DataTable with the results
      //
      if (iMatchingProjectCount > 0)
      {
        Console.WriteLine(string.Format("Found {0} projects", iMatchingProjectCount));

        int[] ManagedProjectIDs = new int[iMatchingProjectCount];
        // Copies and frees the project ID column; the other eight columns follow the same pattern.
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectIDs, iMatchingProjectCount, out ManagedProjectIDs);

        int[] ManagedClassIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInClassIDs, iMatchingProjectCount, out ManagedClassIDs);

        int[] ManagedInstanceIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInInstanceIDs, iMatchingProjectCount, out ManagedInstanceIDs);

        int[] ManagedEnvironmentIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInEnvironmentIDs, iMatchingProjectCount, out ManagedEnvironmentIDs);

        int[] ManagedWorkflowIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInWorkflowIDs, iMatchingProjectCount, out ManagedWorkflowIDs);

        int[] ManagedParentIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInParentIDs, iMatchingProjectCount, out ManagedParentIDs);

        int[] ManagedStorageIDs = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInStorageIDs, iMatchingProjectCount, out ManagedStorageIDs);

        int[] ManagedIsParents = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInIsParents, iMatchingProjectCount, out ManagedIsParents);

        int[] ManagedProjectTypes = new int[iMatchingProjectCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectTypes, iMatchingProjectCount, out ManagedProjectTypes);

        // Entry i of every array fills row i, so all arrays must share the reported count.
        for (int i = 0; i < iMatchingProjectCount; i++)
        {
          DataRow dataRow = dtProjects.NewRow();
          dataRow["ProjectID"] = ManagedProjectIDs[i];
          dataRow["ClassID"] = ManagedClassIDs[i];
          dataRow["InstanceID"] = ManagedInstanceIDs[i];
          dataRow["EnvironmentID"] = ManagedEnvironmentIDs[i];
          dataRow["WorkflowID"] = ManagedWorkflowIDs[i];
          dataRow["ParentID"] = ManagedParentIDs[i];
          dataRow["StorageID"] = ManagedStorageIDs[i];
          dataRow["IsParent"] = ManagedIsParents[i];
          dataRow["ProjectName"] = ManagedProjectNames[i];
          dataRow["ProjectDescription"] = ManagedProjectDescriptions[i];
          dataRow["ProjectCode"] = ManagedProjectCodes[i];
          dataRow["ProjectType"] = ManagedProjectTypes[i];
          // Repeated ProjectIDs are dropped here with the first row kept, as in the other project
          // tables.
          try
          {
            dtProjects.Rows.Add(dataRow);
          }
          catch (Exception)
          {
            // Skip any duplicate project IDs
          }
        }

        // Compute Project path for each row
        if (bGetPath)
        {
          Console.WriteLine("Filling paths...");
          foreach (DataRow dataRow in dtProjects.Rows)
          {
            StringBuilder sbPath = new StringBuilder();
            sbPath.Append(dataRow["ProjectName"].ToString());

            // Get project path
            if ((int)dataRow["ParentID"] > 0)
            {
              // Rows.Find searches by primary key and returns null when the parent ID is not among
              // this result's rows, which ends the path at the last ancestor found.
              DataRow drParent = dtProjects.Rows.Find(dataRow["ParentID"]);
              if (drParent != null)
              {
                sbPath.Insert(0, drParent["ProjectName"].ToString() + "\\");
                while ((int)drParent["ParentID"] > 0)
                {
                  drParent = dtProjects.Rows.Find(drParent["ParentID"]);
                  if (drParent == null)
                  {
                    break;
                  }
                  sbPath.Insert(0, drParent["ProjectName"].ToString() + "\\");
                }
              }
            }
            dataRow["PWPath"] = sbPath.ToString();
          }
        }
      }
      return dtProjects;
    }


    /// <summary>
    /// Searches for documents in iProjectId, and in its subfolders when bSearchSubFolders is set,
    /// by full text, name, file name, description, attribute values, state list and update-date
    /// range. It returns a DataTable keyed on DocumentGUID with an optional ProjectPath column. An
    /// exception from the search is logged and yields an empty table rather than propagating.
    /// </summary>
    public static DataTable SearchForDocumentsWithStatesAndDates(int iProjectId, bool bSearchSubFolders,
      string sFullText, bool bWholePhrase, bool bAnyWords,
      bool bSearchAttributes, string sDocumentName, string sFileName,
      string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId,
      SortedList<string, string> slAttributes, List<int> listStates,
      string sUpdatedAfter, string sUpdatedBefore,
      bool bGetPath
      )
    {
      // All the unmanaged memory pointers
      IntPtr pInProjectIDs = IntPtr.Zero;
      IntPtr pInDocumentIDs = IntPtr.Zero;
      IntPtr pInDocumentVersionSequences = IntPtr.Zero;
      int iMatchingDocumentCount = 0;

      // All the .Net construct arrays
      string[] ManagedDocumentGUIDs = null;
      string[] ManagedDocumentNames = null;
      string[] ManagedDocumentFileNames = null;
      string[] ManagedDocumentDescriptions = null;
      string[] ManagedDocumentUpdateDates = null;
      string[] ManagedDocumentVersions = null;

      // Sized to at least one so a non-empty array is always passed, even with no attributes. The
      // real count, slAttributes.Count, is passed separately, so an empty list sends one null name
      // and value with a count of 0.
      string[] AttributeNames = new string[Math.Max(slAttributes.Count, 1)];
      string[] AttributeValues = new string[Math.Max(slAttributes.Count, 1)];

     // Fill the attribute array
      int iCount = 0;
      // SortedList enumerates in key order, so names and values stay paired by index in the two
      // arrays.
      foreach (KeyValuePair<string, string> pair in slAttributes)
      {
        AttributeNames[iCount] = pair.Key;
        AttributeValues[iCount] = pair.Value;
        iCount++;
      }

      // Fill the state list
      string sStateList = string.Empty;
      // Joins state IDs with commas and no spaces, keeping their order and any repeats. For
      // example, listStates 3, 7, 12 gives "3,7,12", and an empty list gives an empty string.
      StringBuilder sbStateList = new StringBuilder();
      foreach (int iState in listStates)
      {
        if (sbStateList.Length > 0)
        {
          sbStateList.Append(",");
        }
        sbStateList.Append(iState);
      }
      sStateList = sbStateList.ToString();

      //
      // Search for Documents matching search conditions
      //
      try
      {
        if (Is64Bit())
        {
          // This call returns the match count directly rather than through an out parameter. Each
          // of the three pointers then holds that many integers, and the six string arrays line up
          // with them by index.
          iMatchingDocumentCount = SearchForDocumentsWithStatesAndDatesX64(
            iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords,
            bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId,
            AttributeNames, AttributeValues, slAttributes.Count, sStateList, sUpdatedAfter, sUpdatedBefore,
            out pInProjectIDs, out pInDocumentIDs, out pInDocumentVersionSequences,
            out ManagedDocumentGUIDs, out ManagedDocumentNames, out ManagedDocumentFileNames,
            out ManagedDocumentDescriptions, out ManagedDocumentUpdateDates, out ManagedDocumentVersions);
        }
        else
        {
          iMatchingDocumentCount = SearchForDocumentsWithStatesAndDates(
            iProjectId, bSearchSubFolders, sFullText, bWholePhrase, bAnyWords,
            bSearchAttributes, sDocumentName, sFileName, sDocumentDescription, bOriginalsOnly, iEnvironmentId,
            AttributeNames, AttributeValues, slAttributes.Count, sStateList, sUpdatedAfter, sUpdatedBefore,
            out pInProjectIDs, out pInDocumentIDs, out pInDocumentVersionSequences,
            out ManagedDocumentGUIDs, out ManagedDocumentNames, out ManagedDocumentFileNames,
            out ManagedDocumentDescriptions, out ManagedDocumentUpdateDates, out ManagedDocumentVersions);
        }
      }
      catch (Exception e)
      {
        // When the search throws, iMatchingDocumentCount stays 0, so an empty table with the full
        // column set is returned.
        BPSUtilities.WriteLog("Error: {0}\n{1}", e.Message, e.StackTrace);
      }

      // DocumentUpdateDate and DocumentVersion are stored as the strings the search returned; no
      // date or version parsing happens here.
      DataTable dtDocuments = new DataTable("Documents");
      dtDocuments.Columns.Add("DocumentGUID", Type.GetType("System.String"));
      dtDocuments.Columns.Add("DocumentName", Type.GetType("System.String"));
      dtDocuments.Columns.Add("DocumentFileName", Type.GetType("System.String"));
      dtDocuments.Columns.Add("DocumentDescription", Type.GetType("System.String"));
      dtDocuments.Columns.Add("DocumentUpdateDate", Type.GetType("System.String"));
      dtDocuments.Columns.Add("DocumentVersion", Type.GetType("System.String"));
      dtDocuments.Columns.Add("DocumentVersionSequence", Type.GetType("System.Int32"));
      dtDocuments.Columns.Add("ProjectId", Type.GetType("System.Int32"));
      dtDocuments.Columns.Add("DocumentId", Type.GetType("System.Int32"));
      dtDocuments.Columns.Add("ProjectPath", Type.GetType("System.String"));
      DataColumn[] keys = new DataColumn[1];
      // With the key on DocumentGUID, only one row per GUID can be stored, and a later row with
      // the same GUID is dropped at Rows.Add.
      keys[0] = dtDocuments.Columns["DocumentGUID"];
      dtDocuments.PrimaryKey = keys;
      // A per-call cache from project ID to path, so each folder's path is looked up once no
      // matter how many documents it holds. For example, 40 documents spread over 3 folders cause
      // 3 path lookups.
      SortedList<int, string> slProjectPaths = new SortedList<int, string>();

      //
      // Fill the DataTable with the results
      //
      if (iMatchingDocumentCount > 0)
      {
        int[] ManagedProjectIDs = new int[iMatchingDocumentCount];
        // Copies and frees the three integer columns in turn; their pointers must not be read
        // afterwards.
        MarshalUnmananagedIntArrayToManagedIntArray(pInProjectIDs, iMatchingDocumentCount, out ManagedProjectIDs);

        int[] ManagedDocumentIDs = new int[iMatchingDocumentCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInDocumentIDs, iMatchingDocumentCount, out ManagedDocumentIDs);

        int[] ManagedDocumentVersionSequences = new int[iMatchingDocumentCount];
        MarshalUnmananagedIntArrayToManagedIntArray(pInDocumentVersionSequences, iMatchingDocumentCount, out ManagedDocumentVersionSequences);

        for (int i = 0; i < iMatchingDocumentCount; i++)
        {
          DataRow dataRow = dtDocuments.NewRow();
          dataRow["DocumentId"] = ManagedDocumentIDs[i];
          // "ProjectID" resolves to the "ProjectId" column through the case-insensitive column
          // lookup.
          dataRow["ProjectID"] = ManagedProjectIDs[i];
          dataRow["DocumentGUID"] = ManagedDocumentGUIDs[i];
          dataRow["DocumentName"] = ManagedDocumentNames[i];
          dataRow["DocumentFileName"] = ManagedDocumentFileNames[i];
          dataRow["DocumentDescription"] = ManagedDocumentDescriptions[i];
          dataRow["DocumentUpdateDate"] = ManagedDocumentUpdateDates[i];
          dataRow["DocumentVersion"] = ManagedDocumentVersions[i];
          dataRow["DocumentVersionSequence"] = ManagedDocumentVersionSequences[i];

          // Compute Project path for each row
          if (bGetPath)
          {
            string sProjectPath = string.Empty;
            // On a miss, TryGetValue sets sProjectPath to null, and the path lookup then
            // overwrites it before it is cached and used.
            if (!slProjectPaths.TryGetValue(ManagedProjectIDs[i], out sProjectPath))
            {
              sProjectPath = PwDotNet.GetProjectNamePath(ManagedProjectIDs[i]);
              slProjectPaths[ManagedProjectIDs[i]] = sProjectPath;
            }
            // When bGetPath is false, ProjectPath is left as DBNull.
            dataRow["ProjectPath"] = sProjectPath;
          }

          try
          {
            // Throws on a repeated DocumentGUID; the catch keeps the first row and, because it
            // catches every exception type, also drops a row that fails for any other reason.
            dtDocuments.Rows.Add(dataRow);
          }
          catch (Exception)
          {
            // Skip any duplicate GUIDs
          }
        }
      }

      // Forces a blocking collection of all generations before returning, once the arrays
      // marshaled for this call are no longer referenced.
      GC.Collect();

      return dtDocuments;
    }

  }
}
