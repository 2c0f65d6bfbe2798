// Stand-in for the keypad radio base station (a device): a TCP server on 127.0.0.1 speaking the VelleRa driver's frames.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BaseStation
{
    /// <summary>
    /// Answers the driver's commands ([STX][code][length][payload][XOR checksum]) from its own
    /// state and sends the votes of its keypads when asked.
    /// </summary>
    public class KeypadBaseStation : IDisposable
    {
        private const byte STX = 0x02;
        private const byte EthernetBase = 146;
        /// <summary>
        /// This stub reports this same battery level, and firmware 1.00, for every keypad, whereas
        /// a real base passes on each keypad's own readings.
        /// </summary>
        private const byte KeypadBattery = 3;

        private readonly TcpListener listener;
        private readonly object sync = new object();
        private Socket client;
        private DateTime questionStart = DateTime.Now;

        public readonly int Serial;
        public readonly byte FirmwareMajor;
        public readonly byte FirmwareMinor;
        public string Name;
        // MTC 3
        public byte Channel = 1;
        public byte BaseAddress = 1;
        public byte Login;
        public byte Backlight;
        public byte KeypadFlags;
        // MTC 6
        public byte PowerLevel;
        public byte Addressing = 1;
        public byte Menu;
        public byte BaseFlags;
        public byte[] WifiLimits = { 0x01, 0x4B, 0x01, 0x4B };
        // MTC 15
        public byte SessionGroup;
        public string Session = String.Empty;
        // MTC 11: the running question
        public byte QuestionNumber;
        // Keypad serial -> keypad ID
        public readonly Dictionary<int, int> Keypads = new Dictionary<int, int>();

        public KeypadBaseStation(int port, int serial, byte firmwareMajor, byte firmwareMinor, string name)
        {
            this.Serial = serial;
            this.FirmwareMajor = firmwareMajor;
            this.FirmwareMinor = firmwareMinor;
            this.Name = name;
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            Thread thread = new Thread(this.Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// A keypad's vote for the running question, as a one-packet long response (91H); a bad
        /// checksum spoils the frame as a radio fault would.
        /// </summary>
        public void SendVote(int keypadSerial, int keypadId, byte keypadType, string vote, bool badChecksum = false)
        {
            byte[] payload;
            lock (this.sync)
            {
                this.Keypads[keypadSerial] = keypadId;
                payload = this.KeypadPayload(keypadSerial, keypadId, 0, 16 + vote.Length);
                payload[12] = this.QuestionNumber;
                payload[13] = 0x80;         // packet 0, the last
                payload[14] = keypadType;
                Encoding.ASCII.GetBytes(vote, 0, vote.Length, payload, 16);
            }
            byte[] frame = Frame(0x91, payload);
            if (badChecksum)
            {
                frame[frame.Length - 1] ^= 0xFF;
            }
            this.Write(frame);
        }

        public void Dispose()
        {
            this.listener.Stop();
            lock (this.sync)
            {
                if (this.client != null)
                {
                    this.client.Close();
                }
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    Socket socket = this.listener.AcceptSocket();
                    socket.NoDelay = true;
                    lock (this.sync)
                    {
                        this.client = socket;
                    }
                    this.ReadFrames(socket);
                    socket.Close();
                }
            }
            catch (Exception)
            {
                // stopped by Dispose
            }
        }

        private void ReadFrames(Socket socket)
        {
            List<byte> received = new List<byte>();
            byte[] chunk = new byte[1024];
            int count;
            try
            {
                while ((count = socket.Receive(chunk)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        received.Add(chunk[i]);
                    }
                    while (received.Count > 0)
                    {
                        if (received[0] != STX)
                        {
                            received.RemoveAt(0);
                            continue;
                        }
                        if (received.Count < 4 || received.Count < received[2] + 4)
                        {
                            break;
                        }
                        byte[] frame = received.GetRange(0, received[2] + 4).ToArray();
                        received.RemoveRange(0, frame.Length);
                        // The driver starts waiting for the answer just after its send
                        Thread.Sleep(5);
                        if (Checksum(frame, frame.Length - 1) != frame[frame.Length - 1])
                        {
                            this.Write(Frame(0xFF, frame[1], 0x11));
                        }
                        else
                        {
                            byte[] payload = new byte[frame[2]];
                            Array.Copy(frame, 3, payload, 0, payload.Length);
                            this.Handle(frame[1], payload);
                        }
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Handle(byte code, byte[] d)
        {
            byte accepted = 0;
            List<byte[]> delivered = new List<byte[]>();
            lock (this.sync)
            {
                switch (code)
                {
                    case 0x02:
                        this.Write(this.SavedProperties());
                        return;
                    case 0x05:
                        this.Write(this.Properties());
                        return;
                    case 0x03:
                        this.Channel = d[0];
                        this.BaseAddress = d[1];
                        this.Login = d[2];
                        this.Backlight = d[3];
                        this.KeypadFlags = d[4];
                        break;
                    case 0x04:
                        this.Name = Encoding.ASCII.GetString(d);
                        break;
                    case 0x06:
                        this.PowerLevel = d[0];
                        this.Addressing = d[1];
                        this.Menu = d[2];
                        this.BaseFlags = d[3];
                        Array.Copy(d, 4, this.WifiLimits, 0, 4);
                        break;
                    case 0x11:
                        this.QuestionNumber = d[5];
                        this.questionStart = DateTime.Now;
                        break;
                    case 0x15:
                        this.SessionGroup = d[0];
                        this.Session = Encoding.ASCII.GetString(d, 1, 8).TrimEnd('\0');
                        break;
                    case 0x22:              // login result: no acknowledge
                        if (d[4] < 128)
                        {
                            this.Keypads[(d[0] << 16) | (d[1] << 8) | d[2]] = d[3] * 100 + d[4];
                        }
                        return;
                    case 0x24:
                        this.Keypads[(d[0] << 16) | (d[1] << 8) | d[2]] = d[3] * 100 + d[4];
                        break;
                    case 0x26:              // reset of the active application: no acknowledge
                        this.QuestionNumber = 0;
                        return;
                    case 0x27:
                        accepted = d[0];
                        break;
                    case 0x1D:
                    case 0x28:
                        delivered = this.DeliverMessages(d);
                        break;
                    case 0x07:
                    case 0x0F:
                    case 0x12:
                    case 0x13:
                    case 0x14:
                    case 0x16:
                    case 0x17:
                    case 0x18:
                    case 0x19:
                    case 0x20:
                    case 0x21:
                    case 0x23:
                        break;
                    default:
                        this.Write(Frame(0xFF, code, 0x13));     // feature not supported
                        return;
                }
            }
            this.Write(Frame(0x80, code, accepted));
            foreach (byte[] frame in delivered)
            {
                this.Write(frame);
            }
        }

        // Head of a keypad response (90H/91H): kind, serial, group, address, time stamp since the
        // question began (50 ms), battery, firmware 1.00, status
        private byte[] KeypadPayload(int keypadSerial, int keypadId, byte status, int length)
        {
            byte[] payload = new byte[length];
            int group = (keypadId - 1) / 100;
            int ticks = (int)((DateTime.Now - this.questionStart).TotalMilliseconds / 50);
            payload[1] = (byte)(keypadSerial >> 16);
            payload[2] = (byte)(keypadSerial >> 8);
            payload[3] = (byte)keypadSerial;
            payload[4] = (byte)group;
            payload[5] = (byte)(keypadId - group * 100);
            payload[6] = (byte)(ticks >> 8);
            payload[7] = (byte)ticks;
            payload[8] = KeypadBattery;
            payload[9] = 1;
            payload[11] = status;
            return payload;
        }

        // MTC 1D/28 records (group, address, 19 text bytes, counter, flags): each keypad of the
        // list acknowledges the last packet of its message (90H, status 3)
        private List<byte[]> DeliverMessages(byte[] d)
        {
            List<byte[]> acks = new List<byte[]>();
            for (int record = 2; record + 23 <= d.Length; record += 23)
            {
                int id = d[record] * 100 + d[record + 1];
                if ((d[record + 22] & 0x40) != 0)
                {
                    continue;
                }
                foreach (KeyValuePair<int, int> keypad in this.Keypads)
                {
                    if (keypad.Value == id)
                    {
                        acks.Add(Frame(0x90, this.KeypadPayload(keypad.Key, id, 3, 12)));
                    }
                }
            }
            return acks;
        }

        // 81H: product, serial, name
        private byte[] SavedProperties()
        {
            byte[] name = Encoding.ASCII.GetBytes(this.Name);
            byte[] payload = new byte[4 + name.Length];
            payload[0] = EthernetBase;
            payload[1] = (byte)(this.Serial >> 16);
            payload[2] = (byte)(this.Serial >> 8);
            payload[3] = (byte)this.Serial;
            name.CopyTo(payload, 4);
            return Frame(0x81, payload);
        }

        // 82H: the base's settings, with the session when one is set
        private byte[] Properties()
        {
            byte[] payload = new byte[this.Session.Length > 0 ? 26 : 17];
            payload[0] = this.Channel;
            payload[1] = this.BaseAddress;
            payload[2] = this.FirmwareMajor;
            payload[3] = this.FirmwareMinor;
            foreach (int id in this.Keypads.Values)
            {
                payload[4] |= (byte)(1 << ((id - 1) / 100));
            }
            this.WifiLimits.CopyTo(payload, 6);
            payload[10] = this.Addressing;
            payload[11] = this.Login;
            payload[12] = this.PowerLevel;
            payload[13] = this.Menu;
            payload[14] = this.Backlight;
            payload[15] = this.KeypadFlags;
            payload[16] = this.BaseFlags;
            if (this.Session.Length > 0)
            {
                payload[17] = this.SessionGroup;
                Encoding.ASCII.GetBytes(this.Session.PadRight(8), 0, 8, payload, 18);
            }
            return Frame(0x82, payload);
        }

        private void Write(byte[] frame)
        {
            lock (this.sync)
            {
                try
                {
                    if (this.client != null)
                    {
                        this.client.Send(frame);
                    }
                }
                catch (SocketException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private static byte[] Frame(byte code, params byte[] payload)
        {
            byte[] frame = new byte[payload.Length + 4];
            frame[0] = STX;
            frame[1] = code;
            frame[2] = (byte)payload.Length;
            payload.CopyTo(frame, 3);
            frame[frame.Length - 1] = Checksum(frame, frame.Length - 1);
            return frame;
        }

        private static byte Checksum(byte[] frame, int end)
        {
            byte sum = 0;
            for (int i = 1; i < end; i++)
            {
                sum ^= frame[i];
            }
            return sum;
        }
    }
}
