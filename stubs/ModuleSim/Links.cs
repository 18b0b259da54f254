// Part of the module's stand-in: the module's serial port (UP frames), its TCP service (KRBP
// packets) and the test rig's USB reports over loopback, all carried by the project's own codecs.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using IPControl;
using WL800_Loader;

namespace ModuleSim
{
    public static class Parts
    {
        /// <summary>The settings in parts of a reply, each with field 1 (is last) and field 2 (part number) in front.</summary>
        public static List<byte[]> Numbered(List<usep_field> fields, int max)
        {
            List<byte[]> parts = USEP.GetDataFromFields(fields, max);
            return parts.Select((p, i) => data_field.Apend(data_field.Apend(new byte[0], 1, new[] { (byte)(i == parts.Count - 1 ? 1 : 0) }),
                2, BitConverter.GetBytes((ushort)i)).Concat(p).ToArray()).ToList();
        }

        /// <summary>The fields of a request or reply that fits in one part.</summary>
        public static byte[] One(List<usep_field> fields)
        {
            List<byte[]> p = USEP.GetDataFromFields(fields, 0x100000);
            return p.Count == 0 ? new byte[0] : p[0];
        }

        /// <summary>The reply to a request naming types: info, or settings in parts.</summary>
        public static List<usep_field> Asked(Module m, byte[] request, out bool info)
        {
            List<ushort> types = USEP.GetFieldsFromData(new List<byte[]>() { request }).Select(f => f.type).ToList();
            info = types.Count != 0 && types.All(m.IsInfo);
            if (info)
                return types.Select(m.Info).ToList();
            return m.ReadAll().Where(f => types.Count == 0 || types.Contains(f.type)).ToList();
        }
    }

    /// <summary>The module's serial port: one frame in, its answer out.</summary>
    public class SerialLink
    {
        private readonly Module m;
        private readonly SerialPort port;
        private volatile bool stop;

        public SerialLink(Module m, string path)
        {
            this.m = m;
            port = new SerialPort(path, 115200);
            port.Open();
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            stop = true;
        }

        private void Run()
        {
            List<byte> buf = new List<byte>();
            DateTime last = DateTime.Now;
            while (!stop)
            {
                int n = port.BytesToRead;
                if (n > 0)
                {
                    byte[] b = new byte[n];
                    n = port.Read(b, 0, n);
                    buf.AddRange(b.Take(n));
                    last = DateTime.Now;
                }
                else
                    Thread.Sleep(5);
                if (buf.Count >= 2 && buf.Count >= BitConverter.ToUInt16(buf.ToArray(), 0) + 2)
                {
                    int len = BitConverter.ToUInt16(buf.ToArray(), 0) + 2;
                    byte[] frame = buf.Take(len).ToArray();
                    buf.RemoveRange(0, len);
                    try { Handle(frame); }
                    catch (Exception e) { m.Log("serial: " + e.Message); }
                }
                else if (buf.Count != 0 && DateTime.Now - last > TimeSpan.FromMilliseconds(300))
                    buf.Clear();
            }
            port.Close();
        }

        private DateTime lastSent;

        /// <summary>
        /// Sends one frame, leaving the line quiet for a while after the one before: the form
        /// takes a frame as a whole once the line is quiet.
        /// </summary>
        private void Send(int type, byte[] data)
        {
            byte[] f = UP.getRqPacket(new List<u_pack>() { new u_pack(type, data, 0, data == null ? 0 : data.Length) });
            double wait = 150 - (DateTime.Now - lastSent).TotalMilliseconds;
            if (wait > 0)
                Thread.Sleep((int)wait);
            port.Write(f, 0, f.Length);
            lastSent = DateTime.Now;
        }

        private void Handle(byte[] frame)
        {
            if (!UP.validate(frame, frame.Length))
            {
                Send(2, new byte[] { 1 });
                return;
            }
            foreach (u_pack p in UP.getRspFields(frame, 0, frame.Length))
                switch (p.type)
                {
                    case 3:
                        byte[] id = UP.getRqPacket(m.Identity());
                        Send(3, id.Skip(2).Take(id.Length - 4).ToArray());
                        break;
                    case 10:
                        bool info;
                        List<usep_field> r = Parts.Asked(m, p.data, out info);
                        if (info)
                            Send(10, Parts.One(r));
                        else
                            foreach (byte[] part in Parts.Numbered(r, Module.PART_MAX - 20))
                            {
                                Send(11, part);
                            }
                        break;
                    case 12:
                        int err = m.Write(p.data);
                        if (err == 0)
                            Send(1, null);
                        else
                            Send(2, new byte[] { (byte)err });
                        break;
                    default:
                        Send(2, new byte[] { 3 });
                        break;
                }
        }
    }

    /// <summary>A TCP service on loopback: takes its clients on a thread of its own.</summary>
    public abstract class LoopbackService
    {
        protected readonly Module m;
        private readonly TcpListener listener;

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        protected LoopbackService(Module m, int port)
        {
            this.m = m;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        Accepted(listener.AcceptTcpClient());
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public virtual void Stop()
        {
            listener.Stop();
        }

        protected abstract void Accepted(TcpClient c);
    }

    /// <summary>The module's TCP service: REGISTER gives a user id and an AES key, then packets are encrypted.</summary>
    public class IpLink : LoopbackService
    {
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private uint nextId = 0x100;

        public IpLink(Module m, int port) : base(m, port)
        {
        }

        public override void Stop()
        {
            base.Stop();
            lock (clients)
                foreach (TcpClient c in clients)
                    c.Close();
        }

        protected override void Accepted(TcpClient c)
        {
            lock (clients) clients.Add(c);
            new Thread(() => Serve(c)) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient c)
        {
            NetworkStream s = c.GetStream();
            byte[] key = null;
            uint usr = 0;
            byte enc = 0;
            byte[] buf = new byte[0];
            byte[] rd = new byte[4096];
            Action<ushort, ushort, byte[]> send = (sqid, cmd, data) =>
            {
                byte[] w = new KRBP(usr, 0, enc, sqid, cmd, data, key).getData();
                s.Write(w, 0, w.Length);
            };
            Action<ushort, ushort, uint> error = (sqid, cmd, code) =>
                send(sqid, cmd, new byte[] { (byte)'E', (byte)'R', (byte)'R', (byte)(code >> 16), (byte)(code >> 8), (byte)code });
            try
            {
                while (true)
                {
                    int n = s.Read(rd, 0, rd.Length);
                    if (n <= 0) break;
                    buf = buf.Concat(rd.Take(n)).ToArray();
                    while (buf.Length != 0)
                    {
                        KRBP k = new KRBP(buf, key);
                        buf = buf.Skip(k.bytesProccessed).ToArray();
                        if (!k.set)
                        {
                            if (k.error == "checksum")
                                error(k.SQID, k.CMD, 3);
                            if (k.bytesProccessed == 0) break;
                            continue;
                        }
                        switch (k.CMD)
                        {
                            case 0x106:
                                uint id = nextId++;
                                byte[] newKey = new byte[16];
                                using (RandomNumberGenerator r = RandomNumberGenerator.Create()) r.GetBytes(newKey);
                                List<byte> d = new List<byte>();
                                Action<byte, byte[]> field = (t, v) => { d.AddRange(BitConverter.GetBytes((ushort)(v.Length + 1))); d.Add(t); d.AddRange(v); };
                                field(4, BitConverter.GetBytes(id));
                                field(6, newKey);
                                field(7, new byte[] { 1 });
                                send(k.SQID, 0x106, d.ToArray());
                                usr = id;
                                key = newKey;
                                enc = 1;
                                m.Log("IP user " + id.ToString("X") + " registered");
                                break;
                            case 0x11b:
                                bool info;
                                List<usep_field> rep = Parts.Asked(m, k.data, out info);
                                if (info)
                                    send(k.SQID, 0x11b, Parts.One(rep));
                                else
                                    foreach (byte[] part in Parts.Numbered(rep, Module.PART_MAX - 20))
                                        send(k.SQID, 0x11c, part);
                                break;
                            case 0x11d:
                                int err = m.Write(k.data);
                                if (err == 0)
                                    send(k.SQID, 0x11d, new byte[0]);
                                else
                                    error(k.SQID, k.CMD, err == Module.ERR_NOT_FOUND ? 0x011902u : 0x011905u);
                                break;
                            default:
                                error(k.SQID, k.CMD, 0x011905);
                                break;
                        }
                    }
                }
            }
            catch (Exception e) { m.Log("IP: " + e.Message); }
            lock (clients) clients.Remove(c);
            c.Close();
        }
    }

    /// <summary>
    /// The test rig's USB reports over loopback (see stubs/UsbLibrary): an identity report first,
    /// then 65-byte reports both ways, byte 0 the report id, 0x40 and the command after it.
    /// </summary>
    public class RigLink : LoopbackService
    {
        private TcpClient client;

        public RigLink(Module m, int port) : base(m, port)
        {
        }

        public override void Stop()
        {
            base.Stop();
            client?.Close();
        }

        private static byte[] Report(params byte[] d)
        {
            byte[] r = new byte[65];
            Array.Copy(d, r, Math.Min(d.Length, r.Length));
            return r;
        }

        /// <summary>One rig at a time: the next is taken once this one is gone.</summary>
        protected override void Accepted(TcpClient c)
        {
            client = c;
            NetworkStream s = client.GetStream();
            lock (m) m.RigAttached = true;
            m.Log("rig attached");
            try
            {
                byte[] id = Report(System.Text.Encoding.ASCII.GetBytes("CANREADER2\0" + "0001\0"));
                s.Write(id, 0, id.Length);
                byte[] rq = new byte[65];
                while (true)
                {
                    for (int n = 0; n < rq.Length; )
                    {
                        int k = s.Read(rq, n, rq.Length - n);
                        if (k <= 0) throw new SocketException();
                        n += k;
                    }
                    byte[] a = Answer(rq);
                    if (a != null) s.Write(a, 0, a.Length);
                }
            }
            catch (Exception) { }
            lock (m)
            {
                m.RigAttached = m.RigStarted = false;
                Array.Clear(m.RigOut, 0, m.RigOut.Length);
            }
            client.Close();
            m.Log("rig removed");
        }

        private byte[] Answer(byte[] rq)
        {
            if (rq[1] != 0x40)
                return null;
            byte cmd = rq[2];
            switch (cmd)
            {
                case 0x10:
                    lock (m) m.RigStarted = rq[3] == 1;
                    return Report(0, (byte)'@', cmd, (byte)(m.RigStarted ? 'd' : 0));
                case 0x12:
                    List<byte> d = new List<byte>() { 0, (byte)'@', cmd, (byte)'d' };
                    foreach (ushort v in m.RigAdc())
                        d.AddRange(new[] { (byte)(v >> 8), (byte)v });
                    return Report(d.ToArray());
                case 0x13:
                    if (rq[3] >= 1 && rq[3] <= 5)
                        lock (m) m.RigOut[rq[3]] = rq[4] == 1;
                    return Report(0, (byte)'@', cmd, (byte)'d');
                case 0x34:
                    return Report(0, (byte)'@', cmd, 1);
            }
            return null;
        }
    }
}
