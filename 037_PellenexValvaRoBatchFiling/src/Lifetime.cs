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
  }
}
