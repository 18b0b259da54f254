// Stand-in for the WL800 module (a device these machines lack): one module's settings, identity,
// info, test mode and log, and a model of the production test rig wired to it. The links in
// Links.cs carry it over serial (UP frames), TCP (KRBP packets) and the rig's reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WL800_Loader;

namespace ModuleSim
{
    public class Module
    {
        public const ushort PART_MAX = 256;
        public const int ERR_NOT_FOUND = 8;

        public uint SN = 123456;
        public string Name = "WL800";
        public byte[] Version = { 1, 5 };
        public byte[] ProdDate = { 25, 11, 3 };
        /// <summary>The PC password of the Paradox panel wired to the module (the panel is outside).</summary>
        public ushort PanelPcPassword = 0x1234;
        public string WifiDir = ManagedWifi.WlanClient.Folder;
        public Action<string> Log = Console.WriteLine;

        private List<usep_field> tree = Defaults();
        private byte testMode, pcPassStatus = 0xFF;
        private DateTime pcPassCheckedAt;
        private readonly bool[] outs = new bool[3];
        private bool apOn, button;
        private DateTime buttonUntil;
        private uint bi;
        // the module measures its supply as raw = 0.96 V + 0.25, then calibrated = gain * raw + offset
        private double gain = 1, offset = 0, calLowRaw = -1, calLowV;
        private readonly List<usep_field> logQueue = new List<usep_field>();
        private DateTime lastLog = DateTime.Now;
        private int logTick;

        /// <summary>The rig's outputs 1 to 5 (index 0 unused) and whether a rig is attached.</summary>
        public readonly bool[] RigOut = new bool[6];
        public bool RigAttached, RigStarted;

        static usep_field Leaf(int t, params byte[] v) { return new usep_field((ushort)t, false, false, false, new List<object>() { v }); }
        static usep_field Leaf(int t, string ascii) { return Leaf(t, Encoding.ASCII.GetBytes(ascii)); }
        static usep_field Box(int t, IEnumerable<usep_field> c) { return new usep_field((ushort)t, false, true, false, new List<object>(c)); }
        static usep_field Box(int t, params usep_field[] c) { return Box(t, (IEnumerable<usep_field>)c); }
        static byte[] U16(int v) { return BitConverter.GetBytes((ushort)v); }
        static byte[] Ip(string s) { return s.Split('.').Select(byte.Parse).Reverse().ToArray(); }
        static byte[] Hex(string s) { return USEP.StringToByteArray(s); }

        static usep_field Channel(int i, bool en, string addr, int port)
        {
            List<usep_field> c = new List<usep_field>() { Leaf(0, (byte)(en ? 1 : 0)), Leaf(1, addr), Leaf(2, U16(port)), Leaf(3, "1234"),
                Leaf(4, Hex("00112233445566778899AABBCCDDEEFF")), Leaf(5, 1), Leaf(6, 0), Leaf(7, 0), Leaf(9, 0), Leaf(10, 0) };
            if (i == 1) c.Add(Leaf(8, 0));
            return Box(i, c);
        }

        static usep_field Names(int t, int count, int nameType, int usedType)
        {
            return Box(t, Enumerable.Range(0, count).Select(i => Box(i, Leaf(nameType), Leaf(usedType, 0))));
        }

        /// <summary>The factory settings.</summary>
        public static List<usep_field> Defaults()
        {
            return new List<usep_field>() {
                Box(128, Box(0, Leaf(12, 0x24, 0x6F, 0x28, 0x01, 0xE2, 0x40), Leaf(2, Ip("127.0.0.1")), Leaf(3, Ip("255.255.255.0")),
                    Leaf(4, Ip("192.168.1.1")), Leaf(5, Ip("8.8.8.8")), Leaf(6, Ip("8.8.4.4")), Leaf(7, 1), Leaf(8, 1))),
                Box(129, Box(0, Leaf(0, "home"), Leaf(1, "homepass"), Leaf(2, 1))),
                Box(192, Channel(0, true, "cms.example", 10000), Channel(1, false, "", 10001)),
                Box(193, Box(0, Leaf(0, U16(3600)), Leaf(1, "602"), Leaf(2, 1), Leaf(3, 0))),
                Leaf(8, 0, 0, 0, 0),
                Leaf(258, 1), Leaf(259, 1), Leaf(260, 0), Leaf(261, 0), Leaf(262, 0), Leaf(263, 0), Leaf(264, 0), Leaf(265, 0),
                Leaf(267, 1), Leaf(268, 0),
                Box(512, Box(0, Leaf(0, Hex("0000A1B2")), Leaf(1, Encoding.BigEndianUnicode.GetBytes("Phone")), Leaf(2, 1)),
                         Box(1, Leaf(0, Hex("00000000")), Leaf(1), Leaf(2, 0))),
                Leaf(577, Hex("FFEEDDCCBBAA99887766554433221100")), Leaf(578, 0), Leaf(579, 0), Leaf(580, 0), Leaf(581, 0),
                Leaf(582, U16(60)), Leaf(583, "1234"), Leaf(584, "rs.example"), Leaf(585, U16(10002)),
                Leaf(0x401, 0),
                Box(0x404, Enumerable.Range(0, 2).Select(i => Box(i, Leaf(0, 0), Leaf(1, 0), Leaf(2, 0), Leaf(3, U16(1))))),
                Box(0x405, Enumerable.Range(0, 4).Select(i => Box(i, Leaf(0, 0), Leaf(1, 0), Leaf(2, 1), Leaf(3, U16(300)),
                    Leaf(4, U16(0)), Leaf(5, 3), Leaf(6, U16(0x1130))))),
                Names(0x380, 64, 30, 6), Names(0x381, 16, 16, 9), Names(0x382, 16, 5, 6),
                Names(0x383, 64, 18, 1), Names(0x384, 8, 6, 7), Names(0x385, 16, 14, 15),
                Leaf(1040, U16(0)), Leaf(1041, 0), Leaf(1042, BitConverter.GetBytes(57600u)), Leaf(0x420, 1),
                Leaf((int)UsepTypes.TCID, Encoding.BigEndianUnicode.GetBytes(" ")),
                Box((int)UsepTypes.SCTS, Enumerable.Range(0, 16).Select(i => Box(i, Leaf((int)UsepTypes.CONT, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0)))),
            };
        }

        // ---- identity and info

        /// <summary>The identity reply's fields, in the pack encoding.</summary>
        public List<u_pack> Identity()
        {
            return new List<u_pack>() {
                P(1, BitConverter.GetBytes(SN)), P(2, new byte[] { 1, 0 }), P(3, Encoding.ASCII.GetBytes("B1.0")), P(4, Encoding.ASCII.GetBytes(Name)),
                P(5, ProdDate), P(6, BitConverter.GetBytes(0x08010000u)), P(7, BitConverter.GetBytes(0x0807FFFFu)), P(8, U16(2048)),
                P(9, U16(128)), P(10, Version), P(11, U16(PART_MAX)) };
        }

        static u_pack P(int t, byte[] d) { return new u_pack(t, d, 0, d.Length); }

        public bool IsInfo(ushort t)
        {
            return new ushort[] { 2, 3, 4, 7, 8, 9, 10, 0x203, 0x413, 0x600, 0x601 }.Contains(t);
        }

        public usep_field Info(ushort t)
        {
            lock (this)
                switch (t)
                {
                    case 2: return Leaf(2, U16(PART_MAX));
                    case 3: return Leaf(3, Version);
                    case 4: return Leaf(4, ProdDate);
                    case 7: return Leaf(7, Name);
                    case 8: return Leaf(8, BitConverter.GetBytes(bi));
                    case 9: return Leaf(9, BitConverter.GetBytes(SN));
                    case 10: return Leaf(10, "\"ESP AT 2.4\"");
                    case 0x203: return Leaf(0x203, (byte)(Networks().ContainsKey(Setting(129, 0, 0)) ? 1 : 0));
                    case 0x413:
                        if (pcPassStatus == 0 && DateTime.Now - pcPassCheckedAt > TimeSpan.FromSeconds(3))
                            pcPassStatus = (byte)(BitConverter.ToUInt16(Value(1040), 0) == PanelPcPassword ? 1 : 2);
                        return Leaf(0x413, pcPassStatus);
                    case 0x600: return TestData();
                    case 0x601:
                        RunLog();
                        usep_field l = Box(0x601, logQueue);
                        logQueue.Clear();
                        return l;
                }
            return null;
        }

        private byte[] Value(params ushort[] path)
        {
            foreach (usep_field f in tree)
            {
                byte[] v = f.GetData(path.ToList());
                if (v != null) return v;
            }
            return new byte[0];
        }

        private string Setting(params ushort[] path)
        {
            return Encoding.ASCII.GetString(Value(path));
        }

        /// <summary>
        /// The supply is one of three fixed values here: 11.6 V while rig output 1 is on, 13.0 V
        /// with the rig attached otherwise, and 12.0 V with no rig. A physical supply is measured
        /// and varies, so the test data and rig ADC readings built from it only ever take three
        /// levels.
        /// </summary>
        public double Supply { get { return RigAttached ? (RigOut[1] ? 11.6 : 13.0) : 12.0; } }

        private bool[] Inputs()
        {
            if (button && DateTime.Now > buttonUntil) button = false;
            return new[] { RigOut[2], RigOut[4], button, RigOut[5], RigOut[3] };
        }

        /// <summary>The operator presses the module's button; it stays pressed for three seconds.</summary>
        public void PressButton()
        {
            lock (this)
            {
                button = true;
                buttonUntil = DateTime.Now.AddSeconds(3);
            }
            Log("button pressed");
        }

        private usep_field TestData()
        {
            double raw = Supply * 0.96 + 0.25;
            byte v = (byte)Math.Round((gain * raw + offset) * 10);
            return Box(0x600, Leaf(0, testMode),
                Box(1, outs.Select((o, i) => Box(i, Leaf(0, (byte)(o ? 1 : 0))))),
                Box(2, Inputs().Select((o, i) => Box(i, Leaf(0, (byte)(o ? 1 : 0))))),
                Box(3, Leaf(0, v)),
                Leaf(6, (byte)(apOn ? 1 : 0)));
        }

        /// <summary>The rig's seven ADC readings: supply through 77/15, the 3.3 V reference, DAT OUT and OUT1.</summary>
        public ushort[] RigAdc()
        {
            Func<double, ushort> adc = volts => (ushort)Math.Round(volts / 3.3 * 4096);
            // The rig's readings are computed from fixed voltages, not sampled. Three channels are
            // always 0, the reference is a constant, and the two output lines read 0.15 V or 3.0 V
            // depending only on the commanded output state.
            lock (this)
                return new[] { adc(Supply * 15 / 77), (ushort)0, (ushort)0, (ushort)Math.Round(4915.2 / 3.3), (ushort)0,
                    adc(outs[1] ? 0.15 : 3.0), adc(outs[0] ? 0.15 : 3.0) };
        }

        // ---- the module's own log

        private void RunLog()
        {
            // Log entries are generated here from elapsed whole seconds, at most ten per read, on
            // a repeating ten-tick pattern. They are not recorded as events happen.
            int seconds = (int)(DateTime.Now - lastLog).TotalSeconds;
            lastLog = lastLog.AddSeconds(seconds);
            for (int s = 0; s < Math.Min(seconds, 10); s++, logTick++)
            {
                DateTime t = DateTime.UtcNow;
                if (logTick % 10 == 0)
                {
                    AddLog(1, (byte)t.Hour, (byte)t.Minute, (byte)t.Second, 0x40);
                    byte[] mf = new byte[17];
                    mf[0] = 3; mf[1] = 255; mf[2] = 0x0F; mf[4] = 0x7F; mf[12] = (byte)logTick; mf[15] = 70;
                    AddLog(3, mf);
                    AddLog(68, Encoding.ASCII.GetBytes("AT+CWJAP?"));
                    AddLog(69, Encoding.ASCII.GetBytes("+CWJAP:\"" + Setting(129, 0, 0) + "\""));
                }
                else if (logTick % 10 == 5 && Value(192, 0, 0).FirstOrDefault() == 1)
                {
                    AddLog(17, 0, 2, 0, 10, 0, 0, 1, 0x27, 0x10, 192, 168, 1, 50, 0xC3, 0x50);
                    AddLog(54, 0, 0x20, 0);
                    AddLog(49, 0, 0x10, 0);
                    AddLog(33, 0);
                }
                else
                    AddLog(4);
            }
        }

        private void AddLog(int type, params byte[] data)
        {
            logQueue.Add(Box(logQueue.Count, Leaf(type, data)));
        }

        // ---- settings

        /// <summary>The settings and the scan list, as read by the form.</summary>
        public List<usep_field> ReadAll()
        {
            lock (this)
            {
                List<usep_field> r = tree.Select(f => f.Clone()).ToList();
                string own = Setting(129, 0, 0);
                r.Add(Box((int)UsepTypes.IAW, Networks().Select((n, i) => Box(i, Leaf((int)UsepTypes.SSID, n.Key),
                    Leaf((int)UsepTypes.DBME, (byte)(40 + (n.Key.Length * 7) % 50)), Leaf((int)UsepTypes.CHAN, (byte)(1 + n.Key.Length % 11)),
                    Leaf((int)UsepTypes.CONN, (byte)(n.Key == own ? 1 : 0)), Leaf((int)UsepTypes.WWP2, (byte)(n.Value.Contains("WPA2") ? 1 : 0)),
                    Leaf((int)UsepTypes.WPSK, (byte)(n.Value.Contains("PSK") ? 1 : 0))))));
                return r;
            }
        }

        /// <summary>The Wi-Fi networks in range (the Wi-Fi stand-in's folder), but the module's own, with their security.</summary>
        private Dictionary<string, string> Networks()
        {
            Dictionary<string, string> r = new Dictionary<string, string>();
            if (Directory.Exists(WifiDir))
                foreach (string f in Directory.GetFiles(WifiDir, "*.ap").OrderBy(f => f))
                    if (Path.GetFileNameWithoutExtension(f) != ApName)
                        r[Path.GetFileNameWithoutExtension(f)] = File.ReadAllText(f).ToUpperInvariant();
            return r;
        }

        public string ApName { get { return WifiNetwork.MODULE_PREFIX + "_" + SN; } }

        /// <summary>
        /// Applies one written part: commands under 0x600, registration (513), settings. Returns 0,
        /// or the serial error code (ERR_NOT_FOUND for a setting the module does not hold).
        /// </summary>
        public int Write(byte[] part)
        {
            List<usep_field> fields = USEP.GetFieldsFromData(new List<byte[]>() { part });
            if (fields == null)
                return 2;
            lock (this)
            {
                foreach (usep_field f in fields)
                    if (f.type != 0x600 && f.type != 513 && tree.All(t => t.type != f.type || t.container != f.container))
                    {
                        Log("setting not found: " + f.type);
                        return ERR_NOT_FOUND;
                    }
                foreach (usep_field f in fields)
                {
                    if (f.type == 0x600)
                        Command(f);
                    else if (f.type == 513)
                    {
                        bi = 1000000000u + SN;
                        Log("registered, BI " + bi);
                    }
                    else
                    {
                        usep_field t = tree.First(x => x.type == f.type && x.container == f.container);
                        if (t.container)
                            Merge(t, f);
                        else
                            t.data = f.data;
                        if (f.type == 1040)
                        {
                            pcPassStatus = 0;
                            pcPassCheckedAt = DateTime.Now;
                        }
                        if (f.type == (int)UsepTypes.RF_TCP_SRV_USER)
                            foreach (usep_field u in t.data)
                                if (u.GetData(new List<ushort>() { u.type, 2 })?.FirstOrDefault() == 0)
                                    u.data = new List<object>() { Leaf(0, 0, 0, 0, 0), Leaf(1), Leaf(2, 0) };
                    }
                }
            }
            return 0;
        }

        private static void Merge(usep_field into, usep_field from)
        {
            foreach (usep_field f in from.data)
            {
                usep_field t = into.data.Cast<usep_field>().FirstOrDefault(x => x.type == f.type && x.container == f.container);
                if (t == null)
                    into.data.Add(f);
                else if (t.container)
                    Merge(t, f);
                else
                    t.data = f.data;
            }
        }

        private void Command(usep_field c)
        {
            foreach (usep_field f in c.data)
            {
                byte[] v = f.getBytes();
                switch (f.type)
                {
                    case 0:
                        testMode = v.FirstOrDefault();
                        Log("test mode " + testMode);
                        break;
                    case 1:
                        foreach (usep_field o in f.data)
                            if (o.type < outs.Length)
                                outs[o.type] = o.GetData(new List<ushort>() { o.type, 0 })?.FirstOrDefault() == 1;
                        Log("outputs " + string.Join(" ", outs));
                        break;
                    case 3:
                        foreach (usep_field p in f.data)
                            Calibrate(p.type, p.getBytes().FirstOrDefault() / 10.0);
                        break;
                    case 6:
                        apOn = v.FirstOrDefault() != 0;
                        string ap = Path.Combine(WifiDir, ApName + ".ap");
                        if (apOn && Directory.Exists(WifiDir)) File.WriteAllText(ap, "OPEN");
                        if (!apOn && File.Exists(ap)) File.Delete(ap);
                        Log("access point " + (apOn ? "on" : "off"));
                        break;
                    case 7:
                        tree = Defaults();
                        Log("factory reset");
                        break;
                }
            }
        }

        /// <summary>0: the supply now is volts; 1: low point; 2: high point of a two-point calibration.</summary>
        private void Calibrate(int point, double volts)
        {
            double raw = Supply * 0.96 + 0.25;
            if (point == 0)
                offset = volts - gain * raw;
            else if (point == 1)
            {
                calLowRaw = raw;
                calLowV = volts;
            }
            else if (point == 2 && calLowRaw >= 0 && raw != calLowRaw)
            {
                gain = (volts - calLowV) / (raw - calLowRaw);
                offset = volts - gain * raw;
            }
            Log("calibration " + point + " at " + volts + " V");
        }
    }
}
