/*
 * Drives Form1 over IP. One path opens a direct connection through the wfd dialogue; another joins
 * the module's own access point from a Wi-Fi scan and later returns to "home". The last test
 * checks the pdx PC password and the registration. WaitForRead runs after each connect and waits
 * in order for the IP link, the module's serial number, the read that fills the form, and
 * btn_save. ComJobTests supplies the module read and write helpers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WL800_Loader;
using Xunit;
using static Fields;

public class IpTests
{

    /// <summary>Waits for the IP link, the module's info and the read on connect.</summary>
    static void WaitForRead(Form1 f)
    {
        // Each stage is asserted on its own, so a timeout shows which step of the connect stalled.
        Assert.True(Ui.WaitFor(() => Ui.F<CoreFunc>(f, "c").MyIpIf.ready));
        Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_d_sn").Text == "SN: 123456"));
        Assert.True(Ui.WaitFor(() => Ui.F<TextBox>(f, "tb_ip").Text == "127.0.0.1" && ComJobTests.Idle(f)));
        Assert.True(Ui.WaitFor(() => Ui.F<Button>(f, "btn_save").Enabled));
    }

    static Form1 OpenDirect(Sim s)
    {
        // NO_WIFI:1 is set here, unlike the scan test, which opens with no extra settings.
        Form1 f = Ui.Open(s.Settings("NO_WIFI:1"));
        Ui.Click(f, "btn_direct_conn");
        WifiDialogue d = Ui.F<WifiDialogue>(f, "wfd");
        Ui.Do(() => Ui.F<Button>(d, "btn_ok").PerformClick());
        WaitForRead(f);
        // The dialogue must be disposed once OK has been pressed.
        Assert.True(d.IsDisposed);
        return f;
    }

    [Fact]
    public void DirectConnectionReadsAndSaves()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenDirect(s);
            try
            {
                Assert.Equal("home", Ui.Text(f, "tb_wifi_ssid"));
                Ui.Do(() => Ui.F<TextBox>(f, "tb_r_ch1_port").Text = "2345");
                Ui.Click(f, "btn_save");
                Assert.True(Ui.WaitFor(() => ComJobTests.Idle(f), 30000));
                // 2345 is 0x0929, so the module stores 0x29 and then 0x09, low byte first.
                Assert.Equal(new byte[] { 0x29, 0x09 }, ComJobTests.Module(s, 192, 0, 2));
                Assert.Empty(Ui.Messages);
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void WifiScanJoinsTheModulesAccessPointAndReturnsHome()
    {
        using (Sim s = new Sim())
        {
            // The module gets Leaf(6, 1) under 0x600 before the form opens; the scan below then
            // lists WL800_123456.
            ComJobTests.ModuleWrites(s, Box(0x600, Leaf(6, 1)));
            Form1 f = Ui.Open(s.Settings());
            try
            {
                Ui.Click(f, "btn_wifiScan");
                WifiDialogue d = Ui.F<WifiDialogue>(f, "wfd");
                Assert.True(Ui.WaitFor(() => Ui.F<ListBox>(d, "lbx_list").Items.Count == 1));
                Assert.Equal("WL800_123456", Ui.Get(() => Ui.F<ListBox>(d, "lbx_list").Items[0]));
                Ui.Do(() => Ui.F<Button>(d, "btn_ok").PerformClick());
                WaitForRead(f);
                // The "current" file in s.Wifi names the network in use, while lastConnected still
                // remembers "home" for the way back.
                Assert.Equal("WL800_123456", File.ReadAllText(Path.Combine(s.Wifi, "current")));
                Assert.Equal("home", Ui.F<CoreFunc>(f, "c").lastConnected.ssid);

                Ui.Click(f, "btn_wifi_return_to_home");
                Assert.True(Ui.WaitFor(() => File.ReadAllText(Path.Combine(s.Wifi, "current")) == "home"));
                // Returning home must also remove the module access point's .ap file.
                Assert.False(File.Exists(Path.Combine(s.Wifi, "WL800_123456.ap")));
                Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_d_dev").Text == "Device is not connected"));

                // closing the form while on the module's access point rejoins the home network
                ComJobTests.ModuleWrites(s, Box(0x600, Leaf(6, 1)));
                Ui.Click(f, "btn_wifiScan");
                d = Ui.F<WifiDialogue>(f, "wfd");
                Assert.True(Ui.WaitFor(() => Ui.F<ListBox>(d, "lbx_list").Items.Count == 1));
                Ui.Do(() => Ui.F<Button>(d, "btn_ok").PerformClick());
                Assert.True(Ui.WaitFor(() => Ui.F<CoreFunc>(f, "c").MyIpIf.ready));
                Assert.Equal("WL800_123456", File.ReadAllText(Path.Combine(s.Wifi, "current")));
            }
            finally { Ui.Close(f); }
            // This is checked after Close, outside the try: closing the form alone must have
            // rejoined "home".
            Assert.Equal("home", File.ReadAllText(Path.Combine(s.Wifi, "current")));
        }
    }

    [Fact]
    public void ParadoxPasswordCheckAndRegistration()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenDirect(s);
            try
            {
                Ui.Do(() =>
                {
                    Ui.F<ComboBox>(f, "cbx_cp_type").SelectedIndex = 2;
                    Ui.F<TextBox>(f, "tb_pdx_pc_pass").Text = "1234";
                });
                Ui.Click(f, "btn_pdx_check_pc_pass");
                // Both label texts must be seen in turn, first the checking text and then the OK
                // result.
                Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_pdx_pc_pass_check").Text == "Checking PC password, it may take about 1 min.."));
                Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_pdx_pc_pass_check").Text == "PC password is OK"));

                // tb_as_bi starts as ten zeros, and registration must replace it with 1000123456.
                Assert.Equal("0000000000", Ui.Text(f, "tb_as_bi"));
                Ui.Click(f, "btn_as_register");
                Assert.True(Ui.WaitFor(() => Ui.F<TextBox>(f, "tb_as_bi").Text == "1000123456"));
            }
            finally { Ui.Close(f); }
        }
    }
}
