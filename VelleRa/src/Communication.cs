/*
 * The link to the base: a TCP socket, or an FTDI USB receiver through libftdi1. The link's reader
 * thread cuts the received bytes into TClick frames; frames with a good checksum are queued for
 * ClickBase, others are dropped and reported in the link's ErrorList.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace VelleRa
{
    /// <summary>
    /// Keeps one TCP link and one USB link, and points Link at the one now started. Frames from its
    /// reader thread queue in Messages, which callers read by index and then delete. Received
    /// guards the partial-frame bytes, Messages guards the frame queue, and Sending makes writes
    /// take turns.
    /// </summary>
    unsafe class Communication
    {
        public readonly TUSBLink USB;
        public readonly TTCPLink TCP;
        public string SerialNumber;
        public string TCPAddress;
        public int TCPPort;
        public int CommunicationTimeout;
        public bool DebugEventsEnabled;
        public bool ErrorEventsEnabled;

        private readonly List<byte[]> Messages = new List<byte[]>();
        /// <summary>
        /// Bytes that do not yet make a whole frame stay here between reads, so a frame split
        /// across two reads is joined.
        /// </summary>
        private readonly List<byte> Received = new List<byte>();
        private readonly object Sending = new object();
        private TLink Link;

        public Communication()
        {
            this.USB = new TUSBLink(this);
            this.TCP = new TTCPLink(this);
        }

        public bool Connected
        {
            get
            {
                // Reading Link once into a local means a Disconnect on another thread cannot null
                // it between the check and the use.
                TLink link = this.Link;
                return link != null && link.Open;
            }
        }

        public string Model
        {
            get { return this.USB.Model; }
        }

        // Serial numbers of the attached receivers, comma separated
        public string GetAvailableBases()
        {
            StringBuilder serials = new StringBuilder();
            // A null serial and a builder make Scan list the receivers only and open none.
            this.USB.Scan(null, serials);
            return serials.ToString();
        }

        /// <summary>
        /// Stops any earlier link and empties both queues first, so no bytes or frames from the old
        /// link mix in. Returns the socket handle for TCP or the libftdi context for USB, or null
        /// on failure, with the reason in that link's ErrorList.
        /// </summary>
        public void* Connect(TCommType type)
        {
            this.Disconnect();
            this.ClearMessages();
            lock (this.Received)
            {
                this.Received.Clear();
            }
            TLink link = type == TCommType.TCPIP ? (TLink)this.TCP : this.USB;
            void* handle = link.Start();
            if (handle != null)
            {
                // Link stays null after a failed start, because Disconnect cleared it above.
                this.Link = link;
            }
            return handle;
        }

        public void Disconnect()
        {
            TLink link = this.Link;
            // Clearing Link before Stop makes Connected and SendToBase see the link gone while
            // Stop waits for the reader thread.
            this.Link = null;
            if (link != null)
            {
                link.Stop();
            }
        }

        public bool SendToBase(byte[] data)
        {
            TLink link = this.Link;
            // One write at a time keeps two callers' frames from mixing on the wire. The result is
            // false when there is no link, the link is closed or the write falls short.
            lock (this.Sending)
            {
                return link != null && link.Open && link.Write(data);
            }
        }

        public int GetCount()
        {
            lock (this.Messages)
            {
                return this.Messages.Count;
            }
        }

        public byte[] ReadMessage(int index)
        {
            lock (this.Messages)
            {
                // Returns null when index is at or past the end, and leaves the frame in the
                // queue.
                return index < this.Messages.Count ? this.Messages[index] : null;
            }
        }

        public byte[] ReadNextMessage()
        {
            // Only looks at the oldest frame; the caller moves on with DeleteMessage(0).
            return this.ReadMessage(0);
        }

        public void DeleteMessage(int index)
        {
            lock (this.Messages)
            {
                if (index < this.Messages.Count)
                {
                    this.Messages.RemoveAt(index);
                }
            }
        }

        public void ClearMessages()
        {
            lock (this.Messages)
            {
                this.Messages.Clear();
            }
        }

        // Bytes from the reader thread: skips to an STX, then takes whole frames
        internal void Receive(byte[] data, int count, TLink link)
        {
            lock (this.Received)
            {
                for (int i = 0; i < count; i++)
                {
                    this.Received.Add(data[i]);
                }
                while (this.Received.Count > 0)
                {
                    // Drops bytes until a start byte, so the parser falls back into step after
                    // noise or a dropped partial frame.
                    if (this.Received[0] != TClick.STX)
                    {
                        this.Received.RemoveAt(0);
                        continue;
                    }
                    // A frame is the start byte, a code byte, a length byte, that many payload
                    // bytes and a checksum, so a length byte of 5 gives a 9-byte frame. The Count
                    // < 4 test runs first, so index 2 always exists when it is read. Fewer
                    // buffered bytes wait for the next read.
                    if (this.Received.Count < 4 || this.Received.Count < this.Received[2] + 4)
                    {
                        break;
                    }
                    byte[] frame = this.Received.GetRange(0, this.Received[2] + 4).ToArray();
                    this.Received.RemoveRange(0, frame.Length);
                    // The checksum covers every byte but the last. The bad frame is already
                    // removed, so parsing goes on with the bytes after it.
                    if (TClick.Checksum(frame, frame.Length - 1) != frame[frame.Length - 1])
                    {
                        link.Report("Invalid checksum in a frame from the base (code " + frame[1].ToString("X2") + "); frame dropped.");
                        continue;
                    }
                    lock (this.Messages)
                    {
                        this.Messages.Add(frame);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Texts (ASCII bytes) of the link's errors, read by ClickBase's CommTimer.
    /// </summary>
    class TErrorList
    {
        private readonly List<byte[]> FList = new List<byte[]>();

        public void Add(string error)
        {
            lock (FList)
            {
                // Encoding.ASCII turns characters outside ASCII into '?'.
                FList.Add(Encoding.ASCII.GetBytes(error));
            }
        }

        public int Count()
        {
            lock (FList)
            {
                return FList.Count;
            }
        }

        public byte[] ReadNext()
        {
            lock (FList)
            {
                // Only looks at the oldest error; the caller moves on with Delete(0).
                return FList.Count > 0 ? FList[0] : null;
            }
        }

        public void Delete(int index)
        {
            lock (FList)
            {
                if (index < FList.Count)
                {
                    FList.RemoveAt(index);
                }
            }
        }
    }

    /// <summary>
    /// Base of both links: owns the reader thread and the Open flag, while subclasses open the
    /// device in Start and then call StartReader, and supply Read, Write and Close.
    /// </summary>
    abstract unsafe class TLink
    {
        public readonly TErrorList ErrorList = new TErrorList();
        /// <summary>
        /// Volatile because the reader thread reads it while Stop or TakeOpen on other threads
        /// clear it.
        /// </summary>
        public volatile bool Open;
        protected readonly Communication Comm;
        private Thread Reader;

        protected TLink(Communication comm)
        {
            this.Comm = comm;
        }

        public abstract void* Start();
        public abstract bool Write(byte[] data);
        // Bytes read into buffer, 0 when none yet, negative when the link is lost
        protected abstract int Read(byte[] buffer);
        protected abstract void Close();
        protected abstract string LostText { get; }

        public void Report(string error)
        {
            if (this.Comm.ErrorEventsEnabled)
            {
                this.ErrorList.Add(error);
            }
        }

        protected void StartReader()
        {
            // Set before the thread starts, so the first loop check in ReadLoop sees the link
            // open.
            this.Open = true;
            this.Reader = new Thread(this.ReadLoop);
            this.Reader.IsBackground = true;
            this.Reader.Start();
        }

        public void Stop()
        {
            // Only the caller that takes Open closes the link. Joining first keeps Read from
            // running on a closed handle, and the wait is short because each Read returns soon and
            // the loop then sees Open cleared.
            if (this.TakeOpen())
            {
                this.Reader.Join();
                this.Close();
            }
        }

        // Clears Open; true for the one caller that found it set and so closes the link
        private bool TakeOpen()
        {
            // ErrorList is used only as a lock object here; TErrorList locks its own inner list,
            // so Report is not held up by this.
            lock (this.ErrorList)
            {
                bool wasOpen = this.Open;
                this.Open = false;
                return wasOpen;
            }
        }

        private void ReadLoop()
        {
            byte[] buffer = new byte[4096];
            int count = 0;
            try
            {
                // A count of 0 adds nothing in Receive, and a negative count or an exception ends
                // the loop as a lost link.
                while (this.Open && (count = this.Read(buffer)) >= 0)
                {
                    this.Comm.Receive(buffer, count, this);
                }
            }
            catch (Exception)
            {
            }
            // If Stop already took Open, Stop closes after the join and no loss is reported;
            // otherwise the reader closes the link itself and reports it lost. Either way Close
            // runs once.
            if (this.TakeOpen())
            {
                this.Close();
                this.Report(this.LostText);
            }
        }
    }

    unsafe class TTCPLink : TLink
    {
        private TcpClient Client;

        public TTCPLink(Communication comm)
            : base(comm)
        {
        }

        protected override string LostText
        {
            get { return "TCP Connection lost."; }
        }

        public override void* Start()
        {
            TcpClient client = new TcpClient();
            try
            {
                // Waits at most CommunicationTimeout milliseconds for the connect, and then closes
                // the client and returns null.
                IAsyncResult result = client.BeginConnect(this.Comm.TCPAddress, this.Comm.TCPPort, null, null);
                if (!result.AsyncWaitHandle.WaitOne(this.Comm.CommunicationTimeout))
                {
                    client.Close();
                    this.Report("No base answered at " + this.Comm.TCPAddress + ":" + this.Comm.TCPPort + ".");
                    return null;
                }
                client.EndConnect(result);
                // Turns off Nagle buffering so short frames go out at once.
                client.NoDelay = true;
            }
            catch (Exception e)
            {
                client.Close();
                this.Report("TCP connect failed: " + e.Message);
                return null;
            }
            this.Client = client;
            this.StartReader();
            return (void*)client.Client.Handle;
        }

        public override bool Write(byte[] data)
        {
            try
            {
                // A send that takes fewer bytes than given counts as failure, as does any
                // exception.
                return this.Client.Client.Send(data) == data.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected override int Read(byte[] buffer)
        {
            // Waits up to 10 ms (10000 microseconds), so the loop checks Open again about every 10
            // ms while the base is silent.
            if (!this.Client.Client.Poll(10000, SelectMode.SelectRead))
            {
                return 0;
            }
            int count = this.Client.Client.Receive(buffer);
            // Zero bytes after a readable poll means the peer closed the connection, which becomes
            // -1 and ends the loop.
            return count > 0 ? count : -1;
        }

        protected override void Close()
        {
            this.Client.Close();
        }
    }

    unsafe class TUSBLink : TLink
    {
        private const string FTDI = "libftdi1.so.2";
        private const ushort CTS = 0x0010;

        public string Model;
        private IntPtr Context;

        public TUSBLink(Communication comm)
            : base(comm)
        {
        }

        protected override string LostText
        {
            get { return "USB Connection lost."; }
        }

        public override void* Start()
        {
            // The context from Scan is already opened on the receiver with this serial, and stays
            // held until Close.
            IntPtr context = this.Scan(this.Comm.SerialNumber, null);
            if (context == IntPtr.Zero)
            {
                this.Report("No receiver found (serial '" + this.Comm.SerialNumber + "').");
                return null;
            }
            this.Context = context;
            this.StartReader();
            return context.ToPointer();
        }

        // Lists the serials of the attached FTDI receivers into serials, or opens the one with
        // the given serial and returns its libftdi context. No receiver or no libftdi1: nothing.
        public IntPtr Scan(string serial, StringBuilder serials)
        {
            IntPtr context = IntPtr.Zero, list = IntPtr.Zero, opened = IntPtr.Zero;
            try
            {
                context = ftdi_new();
                if (context != IntPtr.Zero && ftdi_usb_find_all(context, out list, 0, 0) > 0)
                {
                    // Each list node holds the next node in its first pointer and the device in
                    // its second, read at offset IntPtr.Size. The walk stops after one device is
                    // opened.
                    for (IntPtr node = list; node != IntPtr.Zero && opened == IntPtr.Zero; node = Marshal.ReadIntPtr(node))
                    {
                        IntPtr device = Marshal.ReadIntPtr(node, IntPtr.Size);
                        StringBuilder description = new StringBuilder(128);
                        StringBuilder deviceSerial = new StringBuilder(64);
                        if (ftdi_usb_get_strings(context, device, null, 0, description, 128, deviceSerial, 64) < 0)
                        {
                            continue;
                        }
                        if (serials != null)
                        {
                            // Joins serials with commas, so two receivers give "A,B".
                            serials.Append(serials.Length > 0 ? "," : String.Empty).Append(deviceSerial);
                        }
                        else if (deviceSerial.ToString() == serial && ftdi_usb_open_dev(context, device) == 0)
                        {
                            this.Model = description.ToString();
                            opened = context;
                        }
                    }
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            finally
            {
                if (list != IntPtr.Zero)
                {
                    // Both the list and an unopened context are freed on every path. An opened
                    // context goes back to the caller, which owns it until Close.
                    ftdi_list_free(ref list);
                }
                if (context != IntPtr.Zero && opened == IntPtr.Zero)
                {
                    ftdi_free(context);
                }
            }
            return opened;
        }

        public bool ClearToSend()
        {
            ushort status;
            // False when the link is not open or the status poll fails; otherwise tests the CTS
            // bit.
            return this.Open && ftdi_poll_modem_status(this.Context, out status) == 0 && (status & CTS) != 0;
        }

        public override bool Write(byte[] data)
        {
            // True only when libftdi reports every byte written; a negative error code gives
            // false.
            return ftdi_write_data(this.Context, data, data.Length) == data.Length;
        }

        protected override int Read(byte[] buffer)
        {
            int count = ftdi_read_data(this.Context, buffer, buffer.Length);
            if (count == 0)
            {
                // Sleeping 1 ms on an empty read keeps the reader thread from spinning at full
                // speed; a negative result is passed on and ends the loop.
                Thread.Sleep(1);
            }
            return count;
        }

        protected override void Close()
        {
            IntPtr context = this.Context;
            // The field is zeroed before the free so that it no longer points at the freed
            // context.
            this.Context = IntPtr.Zero;
            ftdi_usb_close(context);
            ftdi_free(context);
        }

        /// <summary>
        /// These are bound at first call, so a missing libftdi1 raises DllNotFoundException inside
        /// Scan, which catches it and returns zero.
        /// </summary>
        [DllImport(FTDI)]
        private static extern IntPtr ftdi_new();
        [DllImport(FTDI)]
        private static extern void ftdi_free(IntPtr ftdi);
        [DllImport(FTDI)]
        private static extern int ftdi_usb_find_all(IntPtr ftdi, out IntPtr devlist, int vendor, int product);
        [DllImport(FTDI)]
        private static extern void ftdi_list_free(ref IntPtr devlist);
        [DllImport(FTDI)]
        private static extern int ftdi_usb_get_strings(IntPtr ftdi, IntPtr dev, StringBuilder manufacturer, int mnf_len,
            StringBuilder description, int desc_len, StringBuilder serial, int serial_len);
        [DllImport(FTDI)]
        private static extern int ftdi_usb_open_dev(IntPtr ftdi, IntPtr dev);
        [DllImport(FTDI)]
        private static extern int ftdi_usb_close(IntPtr ftdi);
        [DllImport(FTDI)]
        private static extern int ftdi_read_data(IntPtr ftdi, byte[] buf, int size);
        [DllImport(FTDI)]
        private static extern int ftdi_write_data(IntPtr ftdi, byte[] buf, int size);
        [DllImport(FTDI)]
        private static extern int ftdi_poll_modem_status(IntPtr ftdi, out ushort status);
    }
}
