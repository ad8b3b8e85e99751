using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Pellenex.ValvaRo.ShellExtension;

public sealed partial class StartupController : IDisposable
{
    static unsafe HINSTANCE__* m_assemblyModule;
    
    static int m_References;
    
    bool m_disposed;

    public StartupController(string application, Assembly assembly)
    {
        Initialise(application, assembly);
    }

    void ReleaseManaged()
    {
        ReleaseNative();
    }

    unsafe void ReleaseNative()
    {
        // Repeat calls stop here, so each instance lowers the shared count at most once.
        if (m_disposed)
            return;

        m_References--;

        // Only the instance that brings the process-wide count to zero unloads the module; gm runs
        // first, while the module is still loaded.
        if (m_References == 0)
        {
            Module1.gm();
            Module1.FreeLibrary(m_assemblyModule);
        }

        m_disposed = true;
    }

    [HandleProcessCorruptedStateExceptions]
    protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseNative();
            return;
        }

        ReleaseNative();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
