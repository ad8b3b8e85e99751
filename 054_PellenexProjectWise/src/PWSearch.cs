using System;
using System.Runtime.InteropServices;

namespace Pellenex.ProjectWise
{
  /// <summary>
  /// The native search routines behind PWSearch: one library per process bitness. Each returns its
  /// ids as parallel int blocks allocated with the COM task allocator, and its texts as string arrays.
  /// </summary>
  public partial class PWSearch
  {
    private const string Search32 = "PWSearch.dll";
    private const string Search64 = "PWSearchX64.dll";

    [DllImport(Search32, CharSet = CharSet.Unicode)]
    private static extern void SearchForProjectsByProperties(int iParentProjectId, string sClassType, string[] AttributeNames, string[] AttributeValues, int iAttributeCount, out IntPtr pProjectIDs, out int iMatchingProjectCount);

    [DllImport(Search64, CharSet = CharSet.Unicode, EntryPoint = "SearchForProjectsByProperties")]
    private static extern void SearchForProjectsByPropertiesX64(int iParentProjectId, string sClassType, string[] AttributeNames, string[] AttributeValues, int iAttributeCount, out IntPtr pProjectIDs, out int iMatchingProjectCount);

    [DllImport(Search32, CharSet = CharSet.Unicode)]
    private static extern void SearchForProjectsByName(string sNamePattern, out IntPtr pProjectIDs, out int iMatchingProjectCount);

    [DllImport(Search64, CharSet = CharSet.Unicode, EntryPoint = "SearchForProjectsByName")]
    private static extern void SearchForProjectsByNameX64(string sNamePattern, out IntPtr pProjectIDs, out int iMatchingProjectCount);

    [DllImport(Search32, CharSet = CharSet.Unicode)]
    private static extern void SearchForProjectsByClassId(int iParentProjectId, int iClassId,
      out IntPtr pProjectIDs, out IntPtr pClassIDs, out IntPtr pInstanceIDs, out IntPtr pEnvironmentIDs,
      out IntPtr pWorkflowIDs, out IntPtr pParentIDs, out IntPtr pStorageIDs, out IntPtr pIsParents, out IntPtr pProjectTypes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectCodes,
      out int iMatchingProjectCount);

    [DllImport(Search64, CharSet = CharSet.Unicode, EntryPoint = "SearchForProjectsByClassId")]
    private static extern void SearchForProjectsByClassIdX64(int iParentProjectId, int iClassId,
      out IntPtr pProjectIDs, out IntPtr pClassIDs, out IntPtr pInstanceIDs, out IntPtr pEnvironmentIDs,
      out IntPtr pWorkflowIDs, out IntPtr pParentIDs, out IntPtr pStorageIDs, out IntPtr pIsParents, out IntPtr pProjectTypes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectCodes,
      out int iMatchingProjectCount);

    [DllImport(Search32, CharSet = CharSet.Unicode)]
    private static extern void SearchForProjectsByTree(int iParentProjectId,
      out IntPtr pProjectIDs, out IntPtr pClassIDs, out IntPtr pInstanceIDs, out IntPtr pEnvironmentIDs,
      out IntPtr pWorkflowIDs, out IntPtr pParentIDs, out IntPtr pStorageIDs, out IntPtr pIsParents, out IntPtr pProjectTypes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectCodes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectGUIDs,
      out int iMatchingProjectCount);

    [DllImport(Search64, CharSet = CharSet.Unicode, EntryPoint = "SearchForProjectsByTree")]
    private static extern void SearchForProjectsByTreeX64(int iParentProjectId,
      out IntPtr pProjectIDs, out IntPtr pClassIDs, out IntPtr pInstanceIDs, out IntPtr pEnvironmentIDs,
      out IntPtr pWorkflowIDs, out IntPtr pParentIDs, out IntPtr pStorageIDs, out IntPtr pIsParents, out IntPtr pProjectTypes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectCodes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectGUIDs,
      out int iMatchingProjectCount);

    [DllImport(Search32, CharSet = CharSet.Unicode)]
    private static extern void SearchForProjectsByTreeAndEnvironment(int iParentProjectId, int iEnvironmentId,
      out IntPtr pProjectIDs, out IntPtr pClassIDs, out IntPtr pInstanceIDs, out IntPtr pEnvironmentIDs,
      out IntPtr pWorkflowIDs, out IntPtr pParentIDs, out IntPtr pStorageIDs, out IntPtr pIsParents, out IntPtr pProjectTypes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectCodes,
      out int iMatchingProjectCount);

    [DllImport(Search64, CharSet = CharSet.Unicode, EntryPoint = "SearchForProjectsByTreeAndEnvironment")]
    private static extern void SearchForProjectsByTreeAndEnvironmentX64(int iParentProjectId, int iEnvironmentId,
      out IntPtr pProjectIDs, out IntPtr pClassIDs, out IntPtr pInstanceIDs, out IntPtr pEnvironmentIDs,
      out IntPtr pWorkflowIDs, out IntPtr pParentIDs, out IntPtr pStorageIDs, out IntPtr pIsParents, out IntPtr pProjectTypes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectCodes,
      out int iMatchingProjectCount);

    [DllImport(Search32, CharSet = CharSet.Unicode)]
    private static extern void SearchForProjectsByTreeForEmptyFolders(int iParentProjectId,
      out IntPtr pProjectIDs, out IntPtr pClassIDs, out IntPtr pInstanceIDs, out IntPtr pEnvironmentIDs,
      out IntPtr pWorkflowIDs, out IntPtr pParentIDs, out IntPtr pStorageIDs, out IntPtr pIsParents, out IntPtr pProjectTypes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectCodes,
      out int iMatchingProjectCount);

    [DllImport(Search64, CharSet = CharSet.Unicode, EntryPoint = "SearchForProjectsByTreeForEmptyFolders")]
    private static extern void SearchForProjectsByTreeForEmptyFoldersX64(int iParentProjectId,
      out IntPtr pProjectIDs, out IntPtr pClassIDs, out IntPtr pInstanceIDs, out IntPtr pEnvironmentIDs,
      out IntPtr pWorkflowIDs, out IntPtr pParentIDs, out IntPtr pStorageIDs, out IntPtr pIsParents, out IntPtr pProjectTypes,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] ProjectCodes,
      out int iMatchingProjectCount);

    /// <summary>Returns the number of documents found.</summary>
    [DllImport(Search32, CharSet = CharSet.Unicode)]
    private static extern int SearchForDocumentsWithStatesAndDates(int iProjectId, bool bSearchSubFolders,
      string sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
      string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId,
      string[] AttributeNames, string[] AttributeValues, int iAttributeCount, string sStateList, string sUpdatedAfter, string sUpdatedBefore,
      out IntPtr pProjectIDs, out IntPtr pDocumentIDs, out IntPtr pDocumentVersionSequences,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentGUIDs,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentFileNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentUpdateDates,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentVersions);

    [DllImport(Search64, CharSet = CharSet.Unicode, EntryPoint = "SearchForDocumentsWithStatesAndDates")]
    private static extern int SearchForDocumentsWithStatesAndDatesX64(int iProjectId, bool bSearchSubFolders,
      string sFullText, bool bWholePhrase, bool bAnyWords, bool bSearchAttributes, string sDocumentName, string sFileName,
      string sDocumentDescription, bool bOriginalsOnly, int iEnvironmentId,
      string[] AttributeNames, string[] AttributeValues, int iAttributeCount, string sStateList, string sUpdatedAfter, string sUpdatedBefore,
      out IntPtr pProjectIDs, out IntPtr pDocumentIDs, out IntPtr pDocumentVersionSequences,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentGUIDs,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentFileNames,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentDescriptions,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentUpdateDates,
      [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] DocumentVersions);
  }
}
