/*
 * Exercises the engineering tab and the module log tab over the serial link to a simulated module.
 * Press clicks a button and then waits until ComJobTests.Idle holds for the form, so each step
 * starts on a quiet line. Panel colours are read as the form's state: LawnGreen means on,
 * WhiteSmoke means off. Voltage calibration takes two points, each entered with the rig at a known
 * supply level. The log tests cover pausing, hiding, clearing, search highlight, copying to the
 * clipboard, and the log file.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WL800_Loader;
using Xunit;

public class TestTabTests
{
    /// <summary>
    /// Reads a panel's background on the UI thread.
    /// </summary>
    static Color Back(Form1 f, string panel) { return Ui.Get(() => Ui.F<Panel>(f, panel).BackColor); }

    static void Press(Form1 f, string button)
    {
        Ui.Click(f, button);
        Assert.True(Ui.WaitFor(() => ComJobTests.Idle(f)));
    }

    [Fact]
    public void EngineeringTab()
    {
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s);
            try
            {
                // The receive counter must rise after a manual start, which shows the module
                // answered.
                int rx = int.Parse(Ui.Get(() => Ui.F<Label>(f, "lb_info_rx_cnt").Text));
                Press(f, "btn_tst_start_manual");
                Assert.True(Ui.WaitFor(() => Back(f, "pnl_tst_on_manual") == Color.LawnGreen));
                Assert.True(int.Parse(Ui.Get(() => Ui.F<Label>(f, "lb_info_rx_cnt").Text)) > rx);

                Press(f, "btn_tst_out1");
                Assert.True(Ui.WaitFor(() => Back(f, "pnl_tst_o_out1") == Color.LawnGreen));
                // A second press of the same button switches output 1 back off.
                Press(f, "btn_tst_out1");
                Assert.True(Ui.WaitFor(() => Back(f, "pnl_tst_o_out1") == Color.WhiteSmoke));
                Press(f, "btn_tst_led");
                Assert.True(Ui.WaitFor(() => Back(f, "pnl_tst_o_led") == Color.LawnGreen));

                s.M.PressButton();
                Assert.True(Ui.WaitFor(() => Back(f, "pnl_tst_i_mygt") == Color.LawnGreen));

                // A dot as decimal separator is refused with a message, and the comma form is
                // accepted next.
                Ui.Do(() => Ui.F<TextBox>(f, "tb_tst_vltcal1").Text = "11.0");
                Press(f, "btn_tst_vltcal1");
                Assert.Equal(new[] { "Enter current voltage in format: 12,0" }, Ui.Messages);
                // two points: 11,0 V said at the rig's low supply, 12,5 V at its high one
                lock (s.M) s.M.RigOut[1] = true;
                Ui.Do(() => Ui.F<TextBox>(f, "tb_tst_vltcal1").Text = "11,0");
                Press(f, "btn_tst_vltcal1");
                lock (s.M) s.M.RigOut[1] = false;
                Ui.Do(() => Ui.F<TextBox>(f, "tb_tst_vltcal2").Text = "12,5");
                Press(f, "btn_tst_vltcal2");
                // After calibration, 12,5 V is read with rig output 1 off and 11,0 V with it on,
                // matching the two points entered.
                Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_tst_voltage").Text == "12,5V"));
                lock (s.M) s.M.RigOut[1] = true;
                Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_tst_voltage").Text == "11,0V"));

                // The access-point file is named after the module's serial and is removed when the
                // access point is turned off.
                Press(f, "btn_tst_ap_on");
                Assert.True(File.Exists(Path.Combine(s.Wifi, "WL800_123456.ap")));
                Press(f, "btn_tst_ap_off");
                Assert.False(File.Exists(Path.Combine(s.Wifi, "WL800_123456.ap")));

                Press(f, "btn_tst_stop");
                Assert.True(Ui.WaitFor(() => Back(f, "pnl_tst_off") == Color.LawnGreen));

                // Closing and reopening the port, then seeing the counter rise again, shows
                // polling resumes after a reopen.
                Ui.Click(f, "btn_tst_com_close");
                Assert.False(Ui.Get(() => Ui.F<System.IO.Ports.SerialPort>(f, "uart").IsOpen));
                Ui.Click(f, "btn_tst_com_open");
                Assert.True(Ui.Get(() => Ui.F<System.IO.Ports.SerialPort>(f, "uart").IsOpen));
                rx = int.Parse(Ui.Get(() => Ui.F<Label>(f, "lb_info_rx_cnt").Text));
                Assert.True(Ui.WaitFor(() => int.Parse(Ui.F<Label>(f, "lb_info_rx_cnt").Text) > rx));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void ModuleLogTab()
    {
        // Old log files are deleted, so the lookup at the end finds only this run's file.
        foreach (string old in Directory.Exists(Path.Combine(Ui.Folder, "logs")) ? Directory.GetFiles(Path.Combine(Ui.Folder, "logs")) : new string[0])
            File.Delete(old);
        using (Sim s = new Sim())
        {
            Form1 f = ComTests.OpenCom(s, "SAVE_MODULE_LOG:1");
            try
            {
                ListBox log = Ui.F<ListBox>(f, "lbx_log");
                // Waits for both a timestamp line and a time-update line. Outgoing commands appear
                // with a "> " prefix.
                Assert.True(Ui.WaitFor(() => log.Items.Cast<string>().Any(l => l.Contains("  Timestamp: ")) && log.Items.Cast<string>().Any(l => l.Contains("  1s time update"))));
                Assert.Contains(Ui.Get(() => log.Items.Cast<string>().ToList()), l => l.Contains("> AT+CWJAP?"));

                Ui.Do(() => Ui.F<CheckBox>(f, "chb_log_pause").Checked = true);
                int n = Ui.Get(() => log.Items.Count);
                // While paused, the item count must stay the same for 2.5 s.
                System.Threading.Thread.Sleep(2500);
                Assert.Equal(n, Ui.Get(() => log.Items.Count));
                Ui.Do(() =>
                {
                    // Time-update lines are hidden before unpausing, so lines added after the
                    // clear must not include them.
                    Ui.F<CheckBox>(f, "chb_log_timupd").Checked = false;
                    Ui.F<CheckBox>(f, "chb_log_pause").Checked = false;
                });
                Assert.True(Ui.WaitFor(() => log.Items.Count > n));
                Ui.Click(f, "btn_log_clear");
                Assert.True(Ui.WaitFor(() => log.Items.Count > 2));
                Assert.DoesNotContain(Ui.Get(() => log.Items.Cast<string>().ToList()), l => l.Contains("1s time update"));

                // a line holding the searched text is painted yellow
                Ui.Do(() => Ui.F<TextBox>(f, "tb_log_search").Text = "CWJAP");
                Assert.True(Ui.WaitFor(() => log.Items.Cast<string>().Any(l => l.Contains("CWJAP"))));
                Color c = Ui.Get(() =>
                {
                    int i = log.Items.Cast<string>().ToList().FindIndex(l => l.Contains("CWJAP"));
                    using (Bitmap b = new Bitmap(100, 20))
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        // Calls the owner-draw handler into a 100×20 bitmap and samples a pixel at
                        // x 90, near the right edge, past the text, so it is the background
                        // colour.
                        Ui.Call(f, "my_lbx_log_DrawItem", log, new DrawItemEventArgs(g, log.Font, new Rectangle(0, 0, 100, 20), i, DrawItemState.None));
                        return b.GetPixel(90, 10);
                    }
                });
                Assert.Equal(Color.Yellow.ToArgb(), c.ToArgb());

                // the selected lines go to the clipboard
                string copied = Ui.Get(() =>
                {
                    log.SelectedIndex = 0;
                    // The MouseUp handler is called directly with a null event argument, and the
                    // copied text ends each line with "\r\n".
                    Ui.Call(f, "lbx_log_MouseUp", log, null);
                    return Clipboard.GetText();
                });
                Assert.Equal(Ui.Get(() => (string)log.Items[0]) + "\r\n", copied);

                // every line, shown or not, goes to the log file
                string file = Directory.GetFiles(Path.Combine(Ui.Folder, "logs")).Single();
                Assert.Contains(File.ReadAllLines(file), l => l.Contains("1s time update"));
            }
            finally { Ui.Close(f); }
        }
    }
}
