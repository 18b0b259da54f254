/*
 * Builds a simulated module for one test. A socat pseudo-terminal pair gives the form one end as
 * its serial port and feeds the other end to SerialLink. The IP and rig links listen on ports
 * chosen at construction, and a temporary Wi-Fi folder is seeded with one network. Environment
 * variables and Settings() point the form at all of these. Dispose stops the links, kills socat if
 * it still runs, and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;
using ModuleSim;

/// <summary>The module's stand-in on a fresh pty pair and loopback ports, in the test process.</summary>
public sealed class Sim : IDisposable
{
    static int count;
    public readonly Module M;
    public readonly string Tty, Wifi;
    public SerialLink Serial;
    public readonly IpLink Ip;
    public readonly RigLink Rig;
    readonly Process socat;

    public Sim()
    {
        // The process id plus a counter keeps tty and folder paths unique between Sims in one run
        // and between test processes.
        int n = Interlocked.Increment(ref count);
        string id = Process.GetCurrentProcess().Id + "_" + n;
        Tty = "/dev/ttyUSB" + id;
        string end = Path.Combine(Path.GetTempPath(), "wl800-test-tty" + id);
        Wifi = Path.Combine(Path.GetTempPath(), "wl800-test-wifi" + id);
        Directory.CreateDirectory(Wifi);
        // Seeds the Wi-Fi folder with home.ap and a current file naming home.
        File.WriteAllText(Path.Combine(Wifi, "home.ap"), "WPA2-PSK");
        File.WriteAllText(Path.Combine(Wifi, "current"), "home");
        Environment.SetEnvironmentVariable("WL800_WIFI_DIR", Wifi);
        socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Tty + " pty,raw,echo=0,link=" + end) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        // Waits up to 100 × 20 ms = 2 s for socat to create both links.
        for (int i = 0; i < 100 && !(File.Exists(Tty) && File.Exists(end)); i++) Thread.Sleep(20);
        M = new Module() { WifiDir = Wifi, Log = s => Console.WriteLine("MODULE " + s) };
        Serial = new SerialLink(M, end);
        // Port 0 lets the system pick a free port, which is read back through Port.
        Ip = new IpLink(M, 0);
        Rig = new RigLink(M, 0);
        Environment.SetEnvironmentVariable("WL800_RIG_PORT", Rig.Port.ToString());
    }

    /// <summary>settings.ini lines pointing the form at this stand-in.</summary>
    public string[] Settings(params string[] more)
    {
        // The defaults come first and the caller's lines follow. Both IP addresses are loopback,
        // so either connection mode reaches this Sim's IP link.
        string[] s = { "COM_PORT:" + Tty, "IP_PORT:" + Ip.Port, "IP_ADDR_DIRECT:127.0.0.1", "IP_ADDR_AP:127.0.0.1", "SHOW_TEST_TAB:1", "SHOW_LOG_TAB:1", "SHOW_CMS_TAB:1" };
        string[] r = new string[s.Length + more.Length];
        s.CopyTo(r, 0);
        more.CopyTo(r, s.Length);
        return r;
    }

    public void Dispose()
    {
        // Links are stopped before socat is killed and the folder removed.
        Serial.Stop();
        Ip.Stop();
        Rig.Stop();
        if (!socat.HasExited) socat.Kill();
        Directory.Delete(Wifi, true);
    }
}
