/*
 * Implements the dispose pattern, where the public Dispose passes true to the protected overload
 * so the cleanup step runs.
 */
using System;
using System.Runtime.InteropServices;

internal class TClick : System.IDisposable
{
    // Frames to and from the base: [STX][command][payload length][payload][checksum], the
    // checksum being the XOR of the command, length and payload bytes.
    public const byte STX = 0x02;

    public TClick()
        : base()
    {
    }

    public byte[] FormatSend(byte mtc, byte[] data, int len)
    {
        byte[] frame = new byte[len + 4];
        frame[0] = STX;
        frame[1] = mtc;
        frame[2] = (byte)len;
        if (len > 0)
        {
            Array.Copy(data, 0, frame, 3, len);
        }
        frame[len + 3] = Checksum(frame, len + 3);
        return frame;
    }

    public static byte Checksum(byte[] frame, int end)
    {
        byte sum = 0;
        for (int i = 1; i < end; i++)
        {
            sum ^= frame[i];
        }
        return sum;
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
