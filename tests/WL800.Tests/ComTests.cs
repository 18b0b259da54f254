using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WL800_Loader;
using Xunit;

public class ComTests
{
    /// <summary>Opens the form on the stand-in's serial port and waits for the read on connect.</summary>
    public static Form1 OpenCom(Sim s, params string[] settings)
    {
        Form1 f = Ui.Open(s.Settings(settings.Concat(new[] { "NO_WIFI:1" }).ToArray()));
        Ui.Do(() => Ui.F<RadioButton>(f, "rb_mode_com").Checked = true);
        bool ok = Ui.WaitFor(() => Ui.F<List<usep_field>>(f, "usep_sett").Count != 0 && !Ui.F<bool>(f, "gc_reading"));
        Assert.True(ok);
        return f;
    }

    static string Text(Form1 f, string control) { return Ui.Get(() => Ui.F<Control>(f, control).Text); }

    [Fact]
    public void ComLinkShowsTheModuleAndItsLoss()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenCom(s);
            try
            {
                Assert.Equal("WL800 v1.05 (25.11.3)", Text(f, "lb_d_dev"));
                Assert.Equal("SN: 123456", Text(f, "lb_d_sn"));
                Assert.Contains(s.Tty, Ui.Get(() => Ui.F<ComboBox>(f, "cbx_com").Items.Cast<string>().ToList()));
                s.Serial.Stop();
                Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_d_dev").Text == "Device is not connected"));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void ReadOverComFillsTheForm()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenCom(s);
            try
            {
                Assert.Equal("home", Text(f, "tb_wifi_ssid"));
                Assert.Equal("WPA/WPA2 PSK", Text(f, "cbx_wifi_auth"));
                Assert.Equal("192.168.1.50", Text(f, "tb_ip"));
                Assert.Equal("10000", Text(f, "tb_r_ch1_port"));
                Assert.Equal(3600, Ui.Get(() => Ui.F<DateTimePicker>(f, "dt_r_hb").Value.TimeOfDay.TotalSeconds));
                Assert.Equal("E2", Text(f, "cbx_r_ch1_prot"));
                Assert.Equal("LANLENIX", Text(f, "cbx_cp_type"));
                Assert.Equal("24:6F:28:01:E2:40", Text(f, "lb_def_mac"));
                Assert.Equal("Not in use", Text(f, "lb_cid_f"));
                string net = Ui.Get(() => (string)Ui.F<ListBox>(f, "lbx_wifi_scan").Items[0]);
                Assert.StartsWith("home" + new string(' ', 28), net);
                Assert.Contains("Secured(WPA2/PSK)", net);
                Assert.EndsWith("Connected", net);
                Assert.Empty(Ui.Messages);
            }
            finally { Ui.Close(f); }
        }
    }
}
