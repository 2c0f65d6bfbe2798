/*
 * Implements the dispose pattern, where the public Dispose passes true to the protected overload
 * so the cleanup step runs.
 */
using System;
using System.Runtime.InteropServices;

internal class TClick : System.IDisposable
{
    public TClick()
        : base()
    {
    }

    private void ReleaseResources()
    {
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Passing false skips the cleanup step entirely.
        if (disposing)
        {
            ReleaseResources();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
