using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Pellenex.ValvaRo.ShellExtension;

public sealed class StartupController : IDisposable
{
    static int m_References;
    
    bool m_disposed;

    public StartupController(string application, Assembly assembly)
    {
        Initialise(application, assembly);
    }

    // The managed library has no native module to load for the first user or to free after the
    // last, so only the shared count is kept.
    void Initialise(string application, Assembly assembly)
    {
        m_References++;
    }

    void ReleaseManaged()
    {
        ReleaseNative();
    }

    void ReleaseNative()
    {
        // Repeat calls stop here, so each instance lowers the shared count at most once.
        if (m_disposed)
            return;

        m_References--;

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
