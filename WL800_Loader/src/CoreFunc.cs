/*
 * Holds the loader's shared state. The constructor reads settings.ini into a key map, fills the
 * gc_ fields from it with defaults and, when module logging is on, opens a time-stamped log file;
 * SaveSetting writes single keys back. The Wi-Fi methods scan for and join the modules' access
 * points through client. WifiConnectToDevice drives MyIpIf through connect and register by polling
 * its flags from a BackgroundWorker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ManagedWifi;

namespace WL800_Loader
{
    /// <summary>
    /// Application core: the settings of settings.ini (one KEY:value a line, in the program's
    /// folder), the Wi-Fi adapter, the one IP link to the module and the module log file.
    /// </summary>
    public class CoreFunc
    {
        public IPIF MyIpIf = new IPIF();

        public string gc_default_com_port;
        public string gc_ip_addr_dc;
        public string gc_port;
        public string gc_gvs_exe_path;
        public int gc_test_mode_so_to;
        public bool gc_test_mode_force_start;
        public bool gc_show_tp_test;
        public bool gc_test_mode;
        public bool gc_show_log_tab;
        public bool gc_show_cms_tab;
        public bool gc_no_wifi;
        public bool gc_save_module_log;
        public bool gc_use_clk_dat_as_io;
        public bool gc_save_all_to_tpl;
        public string gc_log_dir = Path.Combine(Application.StartupPath, "logs");

        /// <summary>
        /// Every Wi-Fi call below uses ?. or a null check, so a null client turns them into no-ops
        /// or failures.
        /// </summary>
        public WlanClient client = WlanClient.Open();
        public List<WifiNetwork> wifis = new List<WifiNetwork>();
        public WifiNetwork selectedWl800;
        /// <summary>
        /// The network the PC was on before joining a module, recorded by WifiConnectToDevice.
        /// </summary>
        public WifiNetwork lastConnected;
        public TextWriter module_log_writer;

        private readonly string ini = Path.Combine(Application.StartupPath, "settings.ini");
        private readonly Dictionary<string, string> sett = new Dictionary<string, string>();

        public CoreFunc()
        {
            if (File.Exists(ini))
                foreach (string line in File.ReadAllLines(ini))
                {
                    // The key keeps its colon, so lookups use names like "IP_PORT:"; lines with no
                    // colon or starting with one are skipped, and a repeated key keeps its last
                    // value.
                    int i = line.IndexOf(':');
                    if (i > 0)
                        sett[line.Substring(0, i + 1).Trim()] = line.Substring(i + 1).Trim();
                }
            gc_default_com_port = Get("COM_PORT:", "COM1");
            gc_port = Get("IP_PORT:", "5050");
            gc_ip_addr_dc = Get("IP_ADDR_DIRECT:", "192.168.2.1");
            // Defaults to whatever address MyIpIf already holds.
            MyIpIf.ap_ip = Get("IP_ADDR_AP:", MyIpIf.ap_ip);
            // A relative path lands in the program folder; an absolute one replaces it in
            // Path.Combine.
            gc_gvs_exe_path = Path.Combine(Application.StartupPath, Get("GVS_EXE_PATH:", "gvs.exe"));
            // Must be an integer, or the constructor throws.
            gc_test_mode_so_to = Convert.ToInt32(Get("TEST_MODE_SO_TO:", "30"));
            gc_test_mode = Flag("TEST_MODE:");
            gc_test_mode_force_start = Flag("TEST_MODE_FORCE_START:");
            gc_show_tp_test = Flag("SHOW_TEST_TAB:");
            gc_show_log_tab = Flag("SHOW_LOG_TAB:");
            gc_show_cms_tab = Flag("SHOW_CMS_TAB:");
            gc_no_wifi = Flag("NO_WIFI:");
            gc_save_module_log = Flag("SAVE_MODULE_LOG:");
            gc_use_clk_dat_as_io = Flag("USE_CLK_DAT_AS_IO:");
            gc_save_all_to_tpl = Flag("SAVE_ALL_TO_TPL:");
            if (gc_save_module_log)
            {
                Directory.CreateDirectory(gc_log_dir);
                // AutoFlush writes each line straight to the file; the name holds the start time,
                // so each run gets its own file.
                module_log_writer = new StreamWriter(Path.Combine(gc_log_dir, "module_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log")) { AutoFlush = true };
            }
        }

        private string Get(string key, string def)
        {
            string v;
            return sett.TryGetValue(key, out v) ? v : def;
        }

        private bool Flag(string key)
        {
            // Only the exact text 1 turns a flag on; a missing key, 0, yes or true leave it off.
            return Get(key, "0") == "1";
        }

        /// <summary>Rewrites the line of key (key ends with ':') in settings.ini, or adds it.</summary>
        public void SaveSetting(string key, string value)
        {
            sett[key] = value;
            List<string> lines = File.Exists(ini) ? new List<string>(File.ReadAllLines(ini)) : new List<string>();
            // The colon in key keeps it from matching a longer key, such as TEST_MODE: against
            // TEST_MODE_FORCE_START:; only the first matching line is rewritten.
            int i = lines.FindIndex(l => l.StartsWith(key));
            if (i < 0)
                lines.Add(key + value);
            else
                lines[i] = key + value;
            File.WriteAllLines(ini, lines);
        }

        public void WifiScan(BackgroundWorker worker)
        {
            client?.Scan();
        }

        /// <summary>Keeps the networks of the modules' access points from the last scan.</summary>
        public void WifiCollectScaned()
        {
            // Replaced, not appended, on each call; only SSIDs beginning with MODULE_PREFIX are
            // kept.
            wifis.Clear();
            if (client != null)
                foreach (string n in client.GetNetworks())
                    if (n.StartsWith(WifiNetwork.MODULE_PREFIX))
                        wifis.Add(new WifiNetwork(n));
        }

        public void WifiConnect(WifiNetwork network)
        {
            client?.Connect(network.ssid);
        }

        /// <summary>
        /// Joins a module's access point and connects to the module there, or, with no network,
        /// connects to ip directly; then registers. Progress goes to the worker as text.
        /// </summary>
        public bool WifiConnectToDevice(BackgroundWorker worker, WifiNetwork network, string ip, string port)
        {
            if (network != null)
            {
                string current = client?.Current;
                // Remembers the previous network only when it differs from the module's.
                if (current != null && current != network.ssid)
                    lastConnected = new WifiNetwork(current);
                // The percentage is always 0; the text rides in UserState.
                worker.ReportProgress(0, "Joining " + network + "..");
                if (client == null || !client.Connect(network.ssid))
                {
                    worker.ReportProgress(0, "Can't join " + network);
                    return false;
                }
                // On the module's own network the address comes from MyIpIf, so only the port is
                // passed.
                MyIpIf.ConnectAP(port);
            }
            else
            {
                worker.ReportProgress(0, "Connecting to " + ip + "..");
                MyIpIf.ConnectDirect(ip, port);
            }
            // Fails as soon as connfailed is set; otherwise polls connected for up to about ten
            // seconds.
            if (!Wait(worker, () => MyIpIf.connected, () => MyIpIf.connfailed))
            {
                worker.ReportProgress(0, "Connection failed");
                return false;
            }
            worker.ReportProgress(0, "Registering..");
            MyIpIf.Register();
            // Registration fails early if the link drops while waiting for ready.
            if (!Wait(worker, () => MyIpIf.ready, () => !MyIpIf.connected))
            {
                worker.ReportProgress(0, "Registration failed");
                return false;
            }
            worker.ReportProgress(0, "Connected");
            return true;
        }

        private static bool Wait(BackgroundWorker worker, Func<bool> done, Func<bool> failed)
        {
            // 100 polls 100 ms apart, about 10 s at most; cancellation and failed are checked
            // before done, so a step that both fails and finishes counts as failed.
            for (int i = 0; i < 100; i++)
            {
                if (worker.CancellationPending || failed())
                    return false;
                if (done())
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }

    /// <summary>A network found by a Wi-Fi scan.</summary>
    public class WifiNetwork
    {
        public const string MODULE_PREFIX = "WL800";

        public string ssid;

        public WifiNetwork(string ssid)
        {
            this.ssid = ssid;
        }

        public override string ToString()
        {
            return ssid;
        }
    }
}
