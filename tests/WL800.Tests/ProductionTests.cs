/*
 * Drives the main form through its production test mode against a simulated module and test rig.
 * Each test writes a data file with two operators and two orders, opens the form with test-mode
 * settings, and waits until the rig reports on at 13.0 V. It then clicks the production controls
 * and reads the form's private fields through Ui.F. The tests cover list filtering and console
 * commands, each reason the start button refuses, the rig outputs, a passing run that updates the
 * data file and writes a label, and a stopped run that writes an error label. Every test closes
 * its form in a finally block, so the shared UI thread is free for the next test.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WL800_Loader;
using Xunit;

public class ProductionTests
{
    /// <summary>
    /// The data file the form reads from its program folder. OpenTestMode rewrites it before each
    /// test, so the counts asserted later always start from the same values.
    /// </summary>
    static readonly string Gvs = Path.Combine(Ui.Folder, "gvs.json");
    /// <summary>
    /// Folder the form writes label text files into. It is deleted before each test, so the error
    /// test's Single() lookup sees only that test's label.
    /// </summary>
    static readonly string Labels = Path.Combine(Ui.Folder, "labels");

    /// <summary>Opens the form in test mode, with a fresh gvs data file, and waits for the rig.</summary>
    static Form1 OpenTestMode(Sim s)
    {
        // Only the first operator and the first order are expected in the form's lists. The second
        // of each differs in department or product name and is left out by the form. The
        // customer's escaped quotes come back inside the order row text, but the history record
        // stores the customer without them.
        File.WriteAllText(Gvs, @"{ ""DarbList"": [ { ""tstNr"": 7, ""darb"": ""Jonas Jonaitis"", ""skyrius"": ""testavimas"" },
            { ""tstNr"": 3, ""darb"": ""Petras"", ""skyrius"": ""surinkimas"" } ],
          ""gamPlamList"": [ { ""lydNr"": ""24001_1"", ""gamName"": ""WL800"", ""likesKiekis"": 3, ""serNum"": 0, ""uzsakovas"": ""UAB \""Sauga\"""", ""lydkiekis"": 3 },
            { ""lydNr"": ""24003_1"", ""gamName"": ""GW300"", ""likesKiekis"": 10, ""serNum"": 0, ""uzsakovas"": ""X"", ""lydkiekis"": 10 } ],
          ""work"": [], ""history"": [] }");
        // A recursive delete clears labels left by earlier tests.
        if (Directory.Exists(Labels)) Directory.Delete(Labels, true);
        // Sim.Settings puts the lines pointing at this Sim's serial, IP and rig endpoints first,
        // and these test-mode lines are appended after them.
        Form1 f = Ui.Open(s.Settings("NO_WIFI:1", "TEST_MODE:1", "SHOW_LOG_TAB:0", "GVS_EXE_PATH:gvs.exe", "TEST_MODE_SO_TO:30"));
        // 13.0 V is the rig reading with no output switched on. Switching rig output 1 on drops it
        // to 11.6 V, which the start-refusal test uses.
        Assert.True(Ui.WaitFor(() => Ui.F<bool>(f, "info_tst_cr2_on") && Ui.F<float>(f, "info_tst_cr2_in_volt") == 13.0f));
        return f;
    }

    /// <summary>
    /// Read on the UI thread. Failing asserts pass this text as their message, so a broken run
    /// shows the form's test log.
    /// </summary>
    static string Result(Form1 f) { return Ui.Get(() => Ui.F<RichTextBox>(f, "rtb_test_auto").Text); }
    /// <summary>
    /// The production sequence's current step. -1 is what the tests see when no run is active, both
    /// after a refused start and after a finished run.
    /// </summary>
    static int Step(Form1 f) { return Ui.F<int>(f, "gc_test_mode_step"); }

    [Fact]
    public void ProductionDatabaseListsAndCommands()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenTestMode(s);
            try
            {
                var ops = Ui.F<ComboBox>(f, "cbx_test_auto_operator");
                var orders = Ui.F<CheckedListBox>(f, "chbl_test_auto_uzsakymai");
                Assert.Equal(new[] { "Jonas Jonaitis" }, Ui.Get(() => ops.Items.Cast<string>().ToArray()));
                // An order row is its number, the remaining count after "liko:", and the customer,
                // joined by tabs.
                Assert.Equal(new[] { "24001_1\tliko:3\tUAB \"Sauga\"" }, Ui.Get(() => orders.Items.Cast<string>().ToArray()));
                // Ticking the all-orders box checks the one listed order. Ticking the local box
                // then unchecks it and disables the list.
                Ui.Do(() => Ui.F<CheckBox>(f, "chb_test_auto_all_uzsak").Checked = true);
                Assert.Equal(1, Ui.Get(() => orders.CheckedItems.Count));
                Ui.Do(() => Ui.F<CheckBox>(f, "chb_test_auto_lokaliai").Checked = true);
                Assert.Equal(0, Ui.Get(() => orders.CheckedItems.Count));
                Assert.False(Ui.Get(() => orders.Enabled));

                // The console text is sent when the devinfo button is clicked. A known command
                // fills the devinfo box, and an unknown one puts a server error into the error
                // box.
                Ui.Do(() => Ui.F<TextBox>(f, "tb_console_tst").Text = "-get_plan GW300 testavimas");
                Ui.Click(f, "btn_test_auto_devinfo");
                Assert.Contains("24003_1", Ui.Get(() => Ui.F<RichTextBox>(f, "rtb_test_auto_devinfo").Text));
                Ui.Do(() => Ui.F<TextBox>(f, "tb_console_tst").Text = "-no_such_command");
                Ui.Click(f, "btn_test_auto_devinfo");
                Assert.StartsWith("SERVERIO KLAIDA", Ui.Get(() => Ui.F<RichTextBox>(f, "rtb_test_auto_db_err").Text));

                // Unselect empties the error box but leaves the order list as it was.
                Ui.Click(f, "btn_test_auto_un_select");
                Assert.Equal("", Ui.Get(() => Ui.F<RichTextBox>(f, "rtb_test_auto_db_err").Text));
                Assert.Equal(1, Ui.Get(() => orders.Items.Count));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void StartRefusesUntilEverythingIsSet()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenTestMode(s);
            try
            {
                // Four start attempts, each made after fixing the previous reason: no operator,
                // then no order, then supply out of range (11.6 V with output 1 on), then the rig
                // disconnected. Ui collects each refusal's message box in the order they appeared.
                Ui.Click(f, "btn_tst_auto_start");
                Ui.Do(() => Ui.F<ComboBox>(f, "cbx_test_auto_operator").SelectedIndex = 0);
                Ui.Click(f, "btn_tst_auto_start");
                Ui.Do(() => Ui.F<CheckedListBox>(f, "chbl_test_auto_uzsakymai").SetItemChecked(0, true));
                // Every direct write to RigOut in these tests is made under the module's lock.
                lock (s.M) s.M.RigOut[1] = true;
                Assert.True(Ui.WaitFor(() => Ui.F<float>(f, "info_tst_cr2_in_volt") == 11.6f));
                Ui.Click(f, "btn_tst_auto_start");
                // Stopping the rig link makes the form show the rig as off.
                s.Rig.Stop();
                Assert.True(Ui.WaitFor(() => !Ui.F<bool>(f, "info_tst_cr2_on")));
                Ui.Click(f, "btn_tst_auto_start");
                Assert.True(Ui.WaitFor(() => Ui.Messages.Count == 4));
                Assert.Equal(new[] { "Pasirinkite operatoriu", "Pasirinkite uzsakyma", "Nustatykite saltinio itampa nuo 12,5V iki 13,5V", "Prijunkite CANREADER2" }, Ui.Messages);
                // None of the four refused starts began the sequence.
                Assert.Equal(-1, Ui.Get(() => Step(f)));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void RigOutputsAndVoltage()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenTestMode(s);
            try
            {
                // The name label joins device name and serial with two spaces, and 13 V is shown
                // with no decimals.
                Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_tst_cr2_name").Text == "CANREADER2  SN:0001" && Ui.F<Label>(f, "lb_tst_cr2_volt").Text == "13V"));
                Assert.Equal(Color.LawnGreen, Ui.Get(() => Ui.F<Panel>(f, "pnl_tst_cr2_on").BackColor));
                Ui.Do(() => Ui.F<CheckBox>(f, "chb_show_inz").Checked = true);
                Ui.Click(f, "btn_tst_cr2_out_deg");
                // Both decimal separators are accepted, so the assert does not depend on the
                // number format the form uses.
                Assert.True(Ui.WaitFor(() => Ui.F<Label>(f, "lb_tst_cr2_volt").Text == "11.6V" || Ui.F<Label>(f, "lb_tst_cr2_volt").Text == "11,6V"));
                Ui.Click(f, "btn_tst_cr2_out_dur");
                // The dur button drives rig output 2 and the deg button drives output 1. The off
                // check that follows waits for both to fall.
                Assert.True(Ui.WaitFor(() => s.M.RigOut[2]));
                Ui.Click(f, "btn_tst_cr2_out_dur_off");
                Ui.Click(f, "btn_tst_cr2_out_deg_off");
                Assert.True(Ui.WaitFor(() => !s.M.RigOut[2] && !s.M.RigOut[1]));
                s.Rig.Stop();
                // With the rig link stopped, the off panel turns green.
                Assert.True(Ui.WaitFor(() => Ui.F<Panel>(f, "pnl_tst_cr2_off").BackColor == Color.LawnGreen));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void ProductionTestPassesAndIsRecorded()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenTestMode(s);
            try
            {
                Ui.Do(() =>
                {
                    // Operator and order are set in one UI call, before start is clicked.
                    Ui.F<ComboBox>(f, "cbx_test_auto_operator").SelectedIndex = 0;
                    Ui.F<CheckedListBox>(f, "chbl_test_auto_uzsakymai").SetItemChecked(0, true);
                });
                Ui.Click(f, "btn_tst_auto_start");
                // A full run gets up to two minutes to reach step 29. After that, 0x401 must hold
                // the single byte 3, and the run only moves on after the simulated button press.
                Assert.True(Ui.WaitFor(() => Step(f) == 29, 120000), Result(f));
                Assert.Equal(new byte[] { 3 }, ComJobTests.Module(s, 0x401));
                s.M.PressButton();
                Assert.True(Ui.WaitFor(() => Step(f) == 30), Result(f));
                // At step 30 the form asks through its shared dialogue. Clicking retry is the
                // answer that lets the run finish as passed.
                WifiDialogue d = Ui.F<WifiDialogue>(f, "wfd");
                Assert.Equal("Ar sviecia WL800 LED?", Ui.Get(() => Ui.F<Label>(d, "lb_msg").Text));
                Ui.Do(() => Ui.F<Button>(d, "btn_retry").PerformClick());
                Assert.True(Ui.WaitFor(() => Step(f) == -1, 30000), Result(f));
                Assert.EndsWith("TESTAS PAVYKO", Result(f));
                Assert.Equal(Color.LawnGreen, Ui.Get(() => Ui.F<RichTextBox>(f, "rtb_test_auto").BackColor));

                // The label file is named after the reported serial. Its operator line carries the
                // operator's tstNr 7 from the data file, not the name.
                Assert.Equal("WL800 v1.05\nSN: 123456\nOp: 7\n", File.ReadAllText(Path.Combine(Labels, "label_123456.txt")));
                JObject db = JObject.Parse(File.ReadAllText(Gvs));
                // One passed unit drops the remaining count from 3 to 2 and adds one work entry
                // and one history entry.
                Assert.Equal(2, (int)db["gamPlamList"][0]["likesKiekis"]);
                Assert.Equal("Jonas Jonaitis", (string)db["work"][0]["operator"]);
                Assert.Equal("123456", (string)db["history"][0]["sn"]);
                Assert.Equal("UAB Sauga", (string)db["history"][0]["customer"]);
                // The order row is rebuilt with the new remaining count.
                Assert.Equal("24001_1\tliko:2\tUAB \"Sauga\"", Ui.Get(() => (string)Ui.F<CheckedListBox>(f, "chbl_test_auto_uzsakymai").Items[0]));
            }
            finally { Ui.Close(f); }
        }
    }

    [Fact]
    public void StoppedTestPrintsTheErrorLabel()
    {
        using (Sim s = new Sim())
        {
            Form1 f = OpenTestMode(s);
            try
            {
                // In local mode no order needs checking, so only an operator is chosen before
                // start.
                Ui.Do(() => Ui.F<CheckBox>(f, "chb_test_auto_lokaliai").Checked = true);
                Ui.Do(() => Ui.F<ComboBox>(f, "cbx_test_auto_operator").SelectedIndex = 0);
                Ui.Click(f, "btn_tst_auto_start");
                // Waiting until step 2 or later makes sure the stop lands mid-run.
                Assert.True(Ui.WaitFor(() => Step(f) >= 2, 60000), Result(f));
                Ui.Click(f, "btn_tst_auto_stop");
                // A stopped run ends its progress text with the failure suffix and turns the
                // result box salmon.
                Assert.EndsWith(" - NEPAVYKO\n", Ui.Get(() => Ui.F<string>(f, "prog_txt")));
                Assert.Equal(Color.Salmon, Ui.Get(() => Ui.F<RichTextBox>(f, "rtb_test_auto").BackColor));
                Ui.Click(f, "btn_tst_auto_print_err");
                // Single() also asserts that exactly one error label was written.
                string label = File.ReadAllText(Directory.GetFiles(Labels, "error_*").Single());
                // the label names the step that was stopped
                Assert.Matches(@"^\([1-9][0-9]*\) sn:123456 nepavyko:", label);
                // A stopped run adds nothing to the work list.
                Assert.Empty(JObject.Parse(File.ReadAllText(Gvs))["work"]);
            }
            finally { Ui.Close(f); }
        }
    }
}
