using System.Linq;
using System.Reflection;

namespace Pellenex.ValvaRo.BatchFiling {
  public sealed partial class StartupController {
    // The managed library has no native module to hold loaded (the handle stays null) and no MAPI
    // state of its own to clean up: each Session holds its own. Only the shared count is kept.
    private void initialise(string application, Assembly assembly, bool miniDump) {
      m_References++;
    }

    private static void CleanupMapi() {
    }

    private static unsafe void FreeLibrary(HINSTANCE__* module) {
    }
  }

  // MAPI is the host Outlook's and already initialised, so the post office holds nothing of its own.
  public sealed partial class PostOffice {
    public PostOffice() {
    }

    private void ReleaseNativeResources() {
    }

    private static void MAPIUninitialize() {
    }
  }

  public sealed partial class Session {
    private void ReleaseWrapper() {
      m_pWrapper = null;
    }

    /// <summary>
    /// The entry ID of the folder with the path ("\\Store\Folder\Sub", or "Folder\Sub" in the
    /// default store); null when there is no such folder.
    /// </summary>
    public string GetFolderEntryId(string folderName) {
      var session = new Microsoft.Office.Interop.Outlook.Application().GetNamespace("MAPI");
      string[] names = folderName.Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
      if (names.Length == 0) {
        return null;
      }
      Microsoft.Office.Interop.Outlook.MAPIFolder folder;
      int next;
      if (folderName.StartsWith("\\\\", System.StringComparison.Ordinal)) {
        folder = session.Folders.Cast<Microsoft.Office.Interop.Outlook.MAPIFolder>().FirstOrDefault(f => string.Equals(f.Name, names[0], System.StringComparison.OrdinalIgnoreCase));
        next = 1;
      }
      else {
        folder = m_pWrapper.DefaultStore.GetRootFolder();
        next = 0;
      }
      for (; folder != null && next < names.Length; next++) {
        folder = folder.Folders.Cast<Microsoft.Office.Interop.Outlook.MAPIFolder>().FirstOrDefault(f => string.Equals(f.Name, names[next], System.StringComparison.OrdinalIgnoreCase));
      }
      return folder?.EntryID;
    }
  }
}
