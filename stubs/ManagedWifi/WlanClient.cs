// Stand-in for the PC's Wi-Fi adapter (these machines have none). The adapter is a folder, named by
// the environment variable WL800_WIFI_DIR (default: wl800-wifi in the temp folder): each file
// "<name>.ap" in it is a network in range (the module's stand-in writes one while its access point
// is on), and the file "current" holds the name of the network joined. No folder, no adapter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ManagedWifi
{
    public class WlanClient
    {
        public static string Folder
        {
            get { return Environment.GetEnvironmentVariable("WL800_WIFI_DIR") ?? Path.Combine(Path.GetTempPath(), "wl800-wifi"); }
        }

        private readonly string dir;
        private List<string> scanned = new List<string>();

        private WlanClient(string dir)
        {
            this.dir = dir;
        }

        /// <summary>The adapter, or null when the PC has none.</summary>
        public static WlanClient Open()
        {
            return Directory.Exists(Folder) ? new WlanClient(Folder) : null;
        }

        /// <summary>Looks for the networks in range.</summary>
        public void Scan()
        {
            scanned = Directory.GetFiles(dir, "*.ap").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
        }

        /// <summary>The networks found by the last scan.</summary>
        public List<string> GetNetworks()
        {
            return new List<string>(scanned);
        }

        /// <summary>The network joined, or null.</summary>
        public string Current
        {
            get
            {
                string f = Path.Combine(dir, "current");
                return File.Exists(f) ? File.ReadAllText(f).Trim() : null;
            }
        }

        /// <summary>Joins a network in range; false when it is not.</summary>
        public bool Connect(string name)
        {
            if (!File.Exists(Path.Combine(dir, name + ".ap")))
                return false;
            File.WriteAllText(Path.Combine(dir, "current"), name);
            return true;
        }
    }
}
