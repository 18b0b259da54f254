/*
 * Carries the module's IP protocol over TCP. Socket opens a connection on a background thread and
 * reads the stream in a loop. It passes the connect event and each received chunk through Deliver,
 * so a socket built on the window's thread raises them there, while Send writes on the caller's
 * thread. KRBP turns one packet into bytes with getData and back with its parsing constructor,
 * which also tells the caller how many buffered bytes to drop. Both sides of KRBP use MyAes128 for
 * the optional encryption of the data part.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using IPControlDLL;

namespace IPControl
{
    /// <summary>
    /// TCP client to the module. Connect works in the background; received bytes are handed to
    /// onData as they arrive, on the thread that created the socket when that thread has a
    /// synchronization context (a window's thread), else on the reading thread.
    /// </summary>
    public class Socket
    {
        public delegate void DataReceivedHandler(byte[] data);
        public delegate void ConnectedHandler();

        private enum State { Idle, Connecting, Connected, Failed }

        private readonly DataReceivedHandler onData;
        private readonly ConnectedHandler onConnected;
        /// <summary>
        /// Written under sync but read without it by the state queries; volatile makes each read
        /// see the latest value.
        /// </summary>
        private volatile State state = State.Idle;
        private TcpClient client;
        private NetworkStream stream;
        private readonly object sync = new object();
        /// <summary>
        /// Captured when the object is built, so callbacks go to the constructing thread's context,
        /// not to whichever thread later calls Connect.
        /// </summary>
        private readonly SynchronizationContext context = SynchronizationContext.Current;

        /// <summary>
        /// Milliseconds to wait for the TCP connect before the attempt is marked Failed.
        /// </summary>
        public int ConnectTimeout = 5000;

        public Socket(DataReceivedHandler onData, ConnectedHandler onConnected)
        {
            this.onData = onData;
            this.onConnected = onConnected;
        }

        public bool Connected() { return state == State.Connected; }
        public bool Connecting() { return state == State.Connecting; }
        public bool Failed() { return state == State.Failed; }

        public void Connect(string ip, string port, bool keepAlive)
        {
            // Drops any earlier connection first; its reader thread then finds that client no
            // longer holds its TcpClient and leaves the state alone.
            Close();
            TcpClient c = new TcpClient();
            // client is set before the thread starts, so Run can tell from client != c that Close
            // or a newer Connect has replaced this attempt.
            lock (sync)
            {
                client = c;
                state = State.Connecting;
            }
            new Thread(() => Run(c, ip, port, keepAlive)) { IsBackground = true }.Start();
        }

        private void Run(TcpClient c, string ip, string port, bool keepAlive)
        {
            NetworkStream s;
            try
            {
                // A port that is not an integer throws here and, like a refused connect or the
                // timeout below, ends in the catch as Failed.
                IAsyncResult ar = c.BeginConnect(ip, Convert.ToInt32(port), null, null);
                if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeout))
                    throw new TimeoutException();
                c.EndConnect(ar);
                c.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive);
                s = c.GetStream();
                lock (sync)
                {
                    // Close or another Connect ran during the connect: this client is closed
                    // without touching the newer state.
                    if (client != c) { c.Close(); return; }
                    stream = s;
                    state = State.Connected;
                }
            }
            catch
            {
                lock (sync)
                {
                    // Only the current attempt may report Failed; a replaced one just closes.
                    if (client == c) state = State.Failed;
                }
                c.Close();
                return;
            }
            Deliver(() => onConnected?.Invoke());
            byte[] buf = new byte[4096];
            while (true)
            {
                int n;
                // Blocks until data arrives; a Close on another thread makes it throw or return 0,
                // and either way the loop ends.
                try { n = s.Read(buf, 0, buf.Length); }
                catch { n = 0; }
                if (n <= 0)
                    break;
                // A fresh copy per chunk, because buf is reused by the next Read while a posted
                // callback may still be waiting to run.
                byte[] d = new byte[n];
                Array.Copy(buf, d, n);
                Deliver(() => onData?.Invoke(d));
            }
            lock (sync)
            {
                // Reset only if this is still the current connection; after Close or a new Connect
                // these fields belong to the newer one.
                if (client == c)
                {
                    state = State.Idle;
                    client = null;
                    stream = null;
                }
            }
            c.Close();
        }

        private void Deliver(Action a)
        {
            // Without a context the action runs at once on the reader thread; with one, Post
            // queues it and the reader goes on without waiting.
            if (context == null)
                a();
            else
                context.Post(x => a(), null);
        }

        /// <summary>
        /// Writes synchronously on the caller's thread; false when there is no stream or the write
        /// throws.
        /// </summary>
        public bool Send(byte[] data)
        {
            // Read once into a local so a Close on another thread can't null it between the check
            // and the Write.
            NetworkStream s = stream;
            if (s == null)
                return false;
            try
            {
                s.Write(data, 0, data.Length);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the fields under the lock but closes outside it; closing ends a blocked Read in
        /// Run, and a connect still in progress finds client changed.
        /// </summary>
        public void Close()
        {
            TcpClient c;
            lock (sync)
            {
                c = client;
                client = null;
                stream = null;
                state = State.Idle;
            }
            if (c != null)
                c.Close();
        }
    }

    /// <summary>
    /// One packet of the module's IP protocol:
    /// 'K', u32 user id, u8 flags, u8 encryption, u16 sequence id, u16 command, u16 data length,
    /// the data (AES-128 encrypted and padded to 16 bytes when encryption is on and a key is
    /// given), then a u16 sum of every byte before it. Numbers are little-endian.
    /// </summary>
    public class KRBP
    {
        public const byte START = (byte)'K';
        /// <summary>
        /// Bytes before the data: 'K' at 0, USRID at 1–4, flags 5, ENC 6, SQID 7–8, CMD 9–10,
        /// length 11–12.
        /// </summary>
        public const int HEADER = 13;
        /// <summary>
        /// Largest data length the parser accepts; a bigger length field is treated as a false
        /// start.
        /// </summary>
        public const int MAX_DATA = 0x8000;

        public uint USRID;
        public int flags;
        public byte ENC;
        public ushort SQID;
        public ushort CMD;
        public byte[] data;
        /// <summary>
        /// True only for a packet built by the first constructor or parsed without error.
        /// </summary>
        public bool set = false;
        /// <summary>
        /// How many bytes from the start of the buffer the parser consumed; 0 means wait for more.
        /// </summary>
        public int bytesProccessed = 0;
        public string error = "";
        private byte[] key;

        public KRBP(uint usrId, int flags, byte enc, ushort sqid, ushort cmd, byte[] data, byte[] key)
        {
            USRID = usrId;
            this.flags = flags;
            ENC = enc;
            SQID = sqid;
            CMD = cmd;
            // Null data is sent as an empty packet.
            this.data = data ?? new byte[0];
            this.key = key;
            set = true;
        }

        /// <summary>
        /// Parses the packet at the start of buffer. A packet that has not fully arrived takes no
        /// bytes; bytes that cannot start a packet, and a whole packet that fails its checksum,
        /// are taken and refused.
        /// </summary>
        public KRBP(byte[] buffer, byte[] key)
        {
            this.key = key;
            if (buffer == null || buffer.Length == 0)
            {
                error = "no data";
                return;
            }
            if (buffer[0] != START)
            {
                // Drops everything up to the next 'K', or the whole buffer when there is none: for
                // 'x', 'y', 'K', … it takes 2.
                int next = Array.IndexOf(buffer, START, 1);
                bytesProccessed = next < 0 ? buffer.Length : next;
                error = "no packet start";
                return;
            }
            if (buffer.Length < HEADER)
            {
                error = "incomplete";
                return;
            }
            USRID = BitConverter.ToUInt32(buffer, 1);
            flags = buffer[5];
            ENC = buffer[6];
            SQID = BitConverter.ToUInt16(buffer, 7);
            CMD = BitConverter.ToUInt16(buffer, 9);
            // The field holds the plain length; the wire may carry more because of padding.
            int len = BitConverter.ToUInt16(buffer, 11);
            if (len > MAX_DATA)
            {
                // Drops only the 'K', so the search for a real start resumes at the next byte.
                bytesProccessed = 1;
                error = "invalid length";
                return;
            }
            bool crypt = Crypted(ENC, key);
            // Encrypted data is rounded up to whole 16-byte blocks: length 20 takes 32 bytes, so
            // the packet is 13 + 32 + 2 = 47 bytes.
            int wire = crypt ? (len + 15) / 16 * 16 : len;
            int total = HEADER + wire + 2;
            if (buffer.Length < total)
            {
                error = "incomplete";
                return;
            }
            // Set before the checksum test so a corrupt packet is still removed whole.
            bytesProccessed = total;
            // The little-endian value after the data must equal the sum of every byte before it.
            if (BitConverter.ToUInt16(buffer, total - 2) != Sum(buffer, total - 2))
            {
                error = "checksum";
                return;
            }
            byte[] w = new byte[wire];
            Array.Copy(buffer, HEADER, w, 0, wire);
            if (crypt && wire != 0)
                new MyAes128().aes_decrypt(ref w, key);
            data = new byte[len];
            // Padding bytes past len are dropped.
            Array.Copy(w, data, len);
            set = true;
        }

        private static bool Crypted(byte enc, byte[] key)
        {
            // Encryption needs a nonzero ENC and a 16-byte key; otherwise the data is written and
            // read as plain bytes even with ENC set.
            return enc != 0 && key != null && key.Length == 16;
        }

        private static ushort Sum(byte[] b, int len)
        {
            // Kept in 16 bits, so the sum wraps past 65535 in the default unchecked context.
            ushort s = 0;
            for (int i = 0; i < len; i++)
                s += b[i];
            return s;
        }

        public void UpdateSQID(ushort sqid)
        {
            SQID = sqid;
        }

        public byte[] getData()
        {
            // A new array is zero-filled, so the padding up to the next 16-byte boundary is zeros.
            byte[] w = new byte[Crypted(ENC, key) ? (data.Length + 15) / 16 * 16 : data.Length];
            Array.Copy(data, w, data.Length);
            if (Crypted(ENC, key) && w.Length != 0)
                new MyAes128().aes_encrypt(ref w, key);
            byte[] p = new byte[HEADER + w.Length + 2];
            p[0] = START;
            Array.Copy(BitConverter.GetBytes(USRID), 0, p, 1, 4);
            // Only the low byte of flags is sent.
            p[5] = (byte)flags;
            p[6] = ENC;
            Array.Copy(BitConverter.GetBytes(SQID), 0, p, 7, 2);
            Array.Copy(BitConverter.GetBytes(CMD), 0, p, 9, 2);
            // The length field is the unpadded length, which the parser expects.
            Array.Copy(BitConverter.GetBytes((ushort)data.Length), 0, p, 11, 2);
            Array.Copy(w, 0, p, HEADER, w.Length);
            // The checksum covers header and wire data and is written last.
            Array.Copy(BitConverter.GetBytes(Sum(p, p.Length - 2)), 0, p, p.Length - 2, 2);
            return p;
        }

        public static string ByteArrayToString(byte[] ba)
        {
            return BitConverter.ToString(ba).Replace("-", "");
        }

        public override string ToString()
        {
            return "USRID:" + USRID.ToString("X8") + " ENC:" + ENC + " SQID:" + SQID + " CMD:" + CMD.ToString("X4") +
                   " LEN:" + (data == null ? 0 : data.Length) + " DATA:" + (data == null ? "" : ByteArrayToString(data));
        }
    }
}
