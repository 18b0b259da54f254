/*
 * Drives the loader's Form1 over a serial link under xUnit and checks the module behind each Sim.
 * OpenCom appends NO_WIFI:1 to the caller's settings, selects COM mode and waits for the read on
 * connect. The tests then check what that read put into the form, and what saves, resets,
 * templates, filter files and panel choices write back into the module. ComJobTests adds helpers
 * shared with the IP tests: Module and Port read a value out of the module by its path of field
 * types, ModuleWrites writes one field straight into it, and Idle reports that neither a read nor
 * a write is running. Each test owns its Sim in a using block and closes the form in finally, so a
 * failed assert still tears both down.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WL800_Loader;
using Xunit;
using static Fields;

public class ComTests
{
    /// <summary>Opens the form on the stand-in's serial port and waits for the read on connect.</summary>
    public static Form1 OpenCom(Sim s, params string[] settings)
    {
        // NO_WIFI:1 goes after the caller's settings, so every COM test runs with it whatever else
        // is passed.
        Form1 f = Ui.Open(s.Settings(settings.Concat(new[] { "NO_WIFI:1" }).ToArray()));
        // The mode is switched only after the form is open; the waits that follow poll for what
        // that switch brings about.
        Ui.Do(() => Ui.F<RadioButton>(f, "rb_mode_com").Checked = true);
        // Ready means usep_sett holds at least one field and gc_reading is false. The result is
        // asserted, so a timeout fails here and not in a later, less telling check.
        bool ok = Ui.WaitFor(() => Ui.F<List<usep_field>>(f, "usep_sett").Count != 0 && !Ui.F<bool>(f, "gc_reading"));
        Assert.True(ok);
        // btn_save is waited for on its own, because the callers click it as their first step.
        Assert.True(Ui.WaitFor(() => Ui.F<Button>(f, "btn_save").Enabled));
        return f;
    }


    [Fact]
    public void ComLinkShowsTheModuleAndItsLoss()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenCom(s);
            try
            {
                Assert.Equal("WL800 v1.05 (25.11.3)", Ui.Text(f, "lb_d_dev"));
                Assert.Equal("SN: 123456", Ui.Text(f, "lb_d_sn"));
                // The port list must contain the Sim's own serial device name.
                Assert.Contains(s.Tty, Ui.Get(() => Ui.F<ComboBox>(f, "cbx_com").Items.Cast<string>().ToList()));
                // Once s.Serial stops, the device label must fall back to the not-connected text
                // within the wait.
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
                Assert.Equal("home", Ui.Text(f, "tb_wifi_ssid"));
                Assert.Equal("WPA/WPA2 PSK", Ui.Text(f, "cbx_wifi_auth"));
                Assert.Equal("127.0.0.1", Ui.Text(f, "tb_ip"));
                Assert.Equal("10000", Ui.Text(f, "tb_r_ch1_port"));
                // The heartbeat picker stores its value as a time of day, so 3600 seconds reads as
                // 01:00:00.
                Assert.Equal(3600, Ui.Get(() => Ui.F<DateTimePicker>(f, "dt_r_hb").Value.TimeOfDay.TotalSeconds));
                Assert.Equal("E2", Ui.Text(f, "cbx_r_ch1_prot"));
                Assert.Equal("LANLENIX", Ui.Text(f, "cbx_cp_type"));
                Assert.Equal("24:6F:28:01:E2:40", Ui.Text(f, "lb_def_mac"));
                Assert.Equal("Not in use", Ui.Text(f, "lb_cid_f"));
                string net = Ui.Get(() => (string)Ui.F<ListBox>(f, "lbx_wifi_scan").Items[0]);
                // The scan entry is laid out in columns: "home" is followed by 28 spaces, then the
                // security text, and "Connected" comes last.
                Assert.StartsWith("home" + new string(' ', 28), net);
                Assert.Contains("Secured(WPA2/PSK)", net);
                Assert.EndsWith("Connected", net);
                // No message box may have been raised during the whole connect and read.
                Assert.Empty(Ui.Messages);
            }
            finally { Ui.Close(f); }
        }
    }
}

public class ComJobTests
{
    /// <summary>Whether a control shows, once its tab is in front.</summary>
    public static bool Shown(Form1 f, string control) { return Ui.Get(() => { Control c = Ui.F<Control>(f, control); Ui.Show(c); return c.Visible; }); }
    static void Click(Form1 f, string button) { Ui.Click(f, button); }
    static void Set(Form1 f, string control, string text) { Ui.Do(() => Ui.F<Control>(f, control).Text = text); }


    /// <summary>A value of the stand-in's settings.</summary>
    public static byte[] Module(Sim s, params ushort[] path)
    {
        // Every top-level field from ReadAll is asked for data at the path, and the first non-null
        // answer wins. The result is null when no field has that path; for example, 192, 0, 2 is
        // the port that Port decodes.
        return s.M.ReadAll().Select(f => f.GetData(path.ToList())).FirstOrDefault(v => v != null);
    }

    /// <summary>
    /// BitConverter reads the two bytes low byte first on the usual little-endian host. For
    /// example, {0x39, 0x30} gives 0x3039 = 12345, and {0x29, 0x09} gives 2345.
    /// </summary>
    static int Port(Sim s) { return System.BitConverter.ToUInt16(Module(s, 192, 0, 2), 0); }

    public static void ModuleWrites(Sim s, usep_field f)
    {
        // The single field is packed with GetDataFromFields and only the first packet is written;
        // a return of anything but 0 fails the test.
        Assert.Equal(0, s.M.Write(USEP.GetDataFromFields(new List<usep_field>() { f }, 0x100000)[0]));
    }

    /// <summary>
    /// A check after a save or a reread needs both flags false, since either job alone leaves the
    /// form busy.
    /// </summary>
    public static bool Idle(Form1 f) { return !Ui.F<bool>(f, "gc_writing") && !Ui.F<bool>(f, "gc_reading"); }

    [Fact]
    public void SaveOverComChangesTheModule()
    {
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s);
            try
            {
                Set(f, "tb_r_ch1_port", "12345");
                Set(f, "tb_r_ch1_addr", "alarms.example");
                Click(f, "btn_save");
                // gc_writing is already true when the click returns, so the write runs in the
                // background; the next line allows it up to 30000 ms.
                Assert.True(Ui.Get(() => Ui.F<bool>(f, "gc_writing")));
                Assert.True(Ui.WaitFor(() => Idle(f), 30000));
                // The values are read back from the module itself, not from the form, to prove
                // they were sent.
                Assert.Equal(12345, Port(s));
                Assert.Equal("alarms.example", System.Text.Encoding.ASCII.GetString(Module(s, 192, 0, 1)));
                Assert.Equal(100, Ui.Get(() => Ui.F<ProgressBar>(f, "pb_rw").Value));
                Assert.Empty(Ui.Messages);
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void InvalidFieldStopsTheSave()
    {
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s);
            try
            {
                // 70000 is too large for the two bytes that Port decodes, so validation must
                // refuse it before any write starts.
                Set(f, "tb_r_ch1_port", "70000");
                Click(f, "btn_save");
                Assert.True(Ui.WaitFor(() => Ui.Messages.Count != 0));
                Assert.Equal("Some parameters validation failed. Check highlighted fields.", Ui.Messages[0]);
                Assert.False(Ui.Get(() => Ui.F<bool>(f, "gc_writing")));
                Assert.Equal(System.Drawing.Color.LightPink, Ui.Get(() => Ui.F<TextBox>(f, "tb_r_ch1_port").BackColor));
                // The module still holds its starting port, 10000, because nothing was written.
                Assert.Equal(10000, Port(s));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void SettingsTheModuleLacksAreReported()
    {
        using (Sim s = new Sim())
        {
            // The module's private field list is reached by reflection on ModuleSim.Module.
            var tree = (List<usep_field>)typeof(ModuleSim.Module).GetField("tree", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s.M);
            // Every node of type 585 is removed before the form connects, so the read finds one
            // setting the form expects but the module lacks; the message below counts it as 1.
            lock (s.M) tree.RemoveAll(x => x.type == 585);
            Form1 f = ComTests.OpenCom(s);
            try
            {
                Assert.True(Ui.WaitFor(() => Ui.Messages.Count != 0));
                Assert.Equal("Some parameters not supported by module. Count:1", Ui.Messages[0]);
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void FactoryResetAndReadAgain()
    {
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s);
            try
            {
                // Bytes 0x39, 0x30 at 192/0/2 make the port 12345 in the module only. The form
                // keeps showing 10000 until btn_rd reads the module again.
                ModuleWrites(s, Box(192, Box(0, Leaf(2, 0x39, 0x30))));
                Click(f, "btn_rd");
                Assert.True(Ui.WaitFor(() => Ui.F<TextBox>(f, "tb_r_ch1_port").Text == "12345"));
                // btn_set_default first opens the wfd dialogue as a confirmation, with its retry
                // button relabelled YES. Only after that button is pressed do the form and the
                // module go back to 10000.
                Click(f, "btn_set_default");
                WifiDialogue d = Ui.F<WifiDialogue>(f, "wfd");
                Assert.Equal("YES", Ui.Get(() => Ui.F<Button>(d, "btn_retry").Text));
                Ui.Do(() => Ui.F<Button>(d, "btn_retry").PerformClick());
                Assert.True(Ui.WaitFor(() => Ui.F<TextBox>(f, "tb_r_ch1_port").Text == "10000"));
                Assert.Equal(10000, Port(s));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void TemplateSavedAndLoaded()
    {
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s);
            // A fresh GUID name keeps parallel runs from sharing one file, and finally deletes it.
            string tpl = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wl800-test-" + System.Guid.NewGuid() + ".tpl");
            try
            {
                // The path is queued before the click and read back after it, so the template save
                // lands in this file.
                Ui.Files.Enqueue(tpl);
                Click(f, "btn_tpl_save");
                byte[] file = System.IO.File.ReadAllBytes(tpl);
                // The first four bytes hold the length of the rest as a UInt32; for example, a
                // 104-byte file starts with 100.
                Assert.Equal(file.Length - 4, (int)System.BitConverter.ToUInt32(file, 0));

                ModuleWrites(s, Box(192, Box(0, Leaf(2, 0x39, 0x30))));
                Click(f, "btn_rd");
                // The template must hold the old 10000, so the form is first moved to 12345 by a
                // module change and a full read.
                Assert.True(Ui.WaitFor(() => Idle(f) && Ui.F<TextBox>(f, "tb_r_ch1_port").Text == "12345"));
                Ui.Files.Enqueue(tpl);
                Click(f, "btn_tpl_load");
                // The values are checked right after the click without a wait, so loading a
                // template has finished when the click returns and touches only the form.
                Assert.Equal("10000", Ui.Text(f, "tb_r_ch1_port"));
                Assert.Equal("home", Ui.Text(f, "tb_wifi_ssid"));
                Assert.Empty(Ui.Messages);
            }
            finally { Ui.Close(f); System.IO.File.Delete(tpl); }
        }
    }

    [Fact]
    public void CidFilterImportedSavedExportedAndCleared()
    {
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s);
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wl800-test-" + System.Guid.NewGuid());
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                string imp = System.IO.Path.Combine(dir, "in.txt"), exp = System.IO.Path.Combine(dir, "out.txt");
                // The file holds a comment line, a name line, one full rule, and a rule with an
                // empty right side followed by a trailing comment.
                System.IO.File.WriteAllText(imp, "// my filter\nFilter:Mine\n400 XX XXX > 401 XX XXX\n130 01 XXX >   // skipped\n");
                Ui.Files.Enqueue(imp);
                Click(f, "btn_cid_f_imp");
                // The label shows the filter name and the rule count, 2, over 16.
                Assert.Equal("Mine (2/16)", Ui.Text(f, "lb_cid_f"));
                Click(f, "btn_save");
                Assert.True(Ui.WaitFor(() => Idle(f), 30000));
                // Each digit fills a nibble and each X becomes 0xF. So "400 XX XXX" packs to 40 0F
                // FF FF and "401 XX XXX" packs to 40 1F FF FF; the two sides sit together in one
                // 8-byte rule.
                Assert.Equal(new byte[] { 0x40, 0x0F, 0xFF, 0xFF, 0x40, 0x1F, 0xFF, 0xFF }, Module(s, 0x402, 0, 0));
                // "130 01 XXX" packs to 13 00 1F FF, and the empty right side is stored as EE EE
                // EE EE.
                Assert.Equal(new byte[] { 0x13, 0x00, 0x1F, 0xFF, 0xEE, 0xEE, 0xEE, 0xEE }, Module(s, 0x402, 1, 0));
                // The filter name is kept at 0x403 as UTF-16 big-endian.
                Assert.Equal("Mine", System.Text.Encoding.BigEndianUnicode.GetString(Module(s, 0x403)));

                Click(f, "btn_rd");
                // The rules are reread from the module before export, so the exported lines prove
                // a full round trip.
                Assert.True(Ui.WaitFor(() => Idle(f) && Ui.F<Label>(f, "lb_cid_f").Text.StartsWith("Mine")));
                Ui.Files.Enqueue(exp);
                Click(f, "btn_cid_f_exp");
                string[] lines = System.IO.File.ReadAllLines(exp);
                Assert.Contains("Filter:Mine", lines);
                Assert.Contains("400 XX XXX > 401 XX XXX", lines);
                // An empty right side is exported as "> " with its trailing space.
                Assert.Contains("130 01 XXX > ", lines);

                Click(f, "btn_cid_f_clr");
                // Clearing is checked only on the label; no save follows, so the module keeps the
                // filter.
                Assert.Equal("Not in use", Ui.Text(f, "lb_cid_f"));
            }
            finally { Ui.Close(f); System.IO.Directory.Delete(dir, true); }
        }
    }

    [Fact]
    public void NamesAndPanelType()
    {
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s);
            try
            {
                var zones = Ui.F<List<object>>(f, "z_names");
                Ui.Do(() =>
                {
                    // Panel type 3 is chosen and only the second zone is marked in use before
                    // default names are asked for.
                    Ui.F<ComboBox>(f, "cbx_cp_type").SelectedIndex = 3;
                    ((ParamPair)zones[1]).chb_InUse.Checked = true;
                });
                Click(f, "btn_dafault_names");
                Assert.Equal("Zone 02", Ui.Get(() => ((ParamPair)zones[1]).tb_Name.Text));
                // The first zone, not marked in use, keeps an empty name.
                Assert.Equal("", Ui.Get(() => ((ParamPair)zones[0]).tb_Name.Text));
                Assert.True(Ui.Get(() => Ui.F<Panel>(f, "pnl_o_n").Enabled));
                Assert.True(Ui.Get(() => { Control c = (Control)Ui.F<List<object>>(f, "InputsPanels")[1]; Ui.Show(c); return c.Visible; }));
                Assert.False(Shown(f, "pnl_pdx_settings"));

                // Index 2 swaps the layout: the pdx panel shows, output names are disabled, and
                // zone names stay enabled.
                Ui.Do(() => Ui.F<ComboBox>(f, "cbx_cp_type").SelectedIndex = 2);
                Assert.True(Shown(f, "pnl_pdx_settings"));
                Assert.False(Ui.Get(() => Ui.F<Panel>(f, "pnl_o_n").Enabled));
                Assert.True(Ui.Get(() => Ui.F<Panel>(f, "pnl_z_n").Enabled));

                // the names go to the module with the other settings
                Click(f, "btn_save");
                Assert.True(Ui.WaitFor(() => Idle(f), 30000));
                // Zone 2's name is stored at 0x380/1/30 as UTF-16 big-endian, and the panel type
                // is stored at 0x401 as the selected index, 2.
                Assert.Equal("Zone 02", System.Text.Encoding.BigEndianUnicode.GetString(Module(s, 0x380, 1, 30)));
                Assert.Equal(new byte[] { 2 }, Module(s, 0x401));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void FormRules()
    {
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s);
            try
            {
                // Protocol index 2 hides the TCP choice, forces UDP on and shows the channel
                // password option.
                Ui.Do(() => Ui.F<ComboBox>(f, "cbx_r_ch1_prot").SelectedIndex = 2);
                Assert.False(Shown(f, "rb_r_ch1_tcp"));
                Assert.True(Ui.Get(() => Ui.F<RadioButton>(f, "rb_r_ch1_udp").Checked));
                Assert.True(Shown(f, "chb_r_ch1_pass"));

                Ui.Do(() => Ui.F<CheckBox>(f, "chb_r_ch2_en").Checked = true);
                Assert.True(Ui.Get(() => Ui.F<GroupBox>(f, "gbx_r_ch2").Enabled));

                // Turning DHCP off enables the manual IP group and also clears the DHCP DNS box.
                Ui.Do(() => Ui.F<CheckBox>(f, "chb_dhcp").Checked = false);
                Assert.True(Ui.Get(() => Ui.F<GroupBox>(f, "gbx_ip").Enabled));
                Assert.False(Ui.Get(() => Ui.F<CheckBox>(f, "chb_dhcp_dns").Checked));

                Ui.Do(() => Ui.F<CheckBox>(f, "chb_wifi_pass_show").Checked = true);
                // A PasswordChar of '\0' means the text box no longer masks the password.
                Assert.Equal('\0', Ui.Get(() => Ui.F<TextBox>(f, "tb_wifi_pass").PasswordChar));

                Ui.Do(() =>
                {
                    Ui.F<TextBox>(f, "tb_wifi_ssid").Text = "";
                    Ui.F<ComboBox>(f, "cbx_wifi_auth").SelectedIndex = 0;
                    Ui.F<ListBox>(f, "lbx_wifi_scan").SelectedIndex = 0;
                    // The double-click handler is called directly with null arguments. The
                    // selected scan entry then fills the SSID and sets the auth choice to index 1.
                    Ui.Call(f, "lbx_wifi_scan_MouseDoubleClick", null, null);
                });
                Assert.Equal("home", Ui.Text(f, "tb_wifi_ssid"));
                Assert.Equal(1, Ui.Get(() => Ui.F<ComboBox>(f, "cbx_wifi_auth").SelectedIndex));
            }
            finally { Ui.Close(f); }
        }
    }
}
