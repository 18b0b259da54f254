/*
 * Opens the form with chosen settings lines. It checks the tabs the form builds, the window title,
 * and that the direct-connect dialogue saves the edited address to settings.ini while leaving
 * every other line as written.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WL800_Loader;
using Xunit;

public class StartTests
{
    [Fact]
    public void FormOpensWithTheTabsSettingsAskFor()
    {
        Form1 f = Ui.Open("NO_WIFI:1", "SHOW_TEST_TAB:0", "SHOW_LOG_TAB:1", "SHOW_CMS_TAB:0", "TEST_MODE:0");
        try
        {
            string[] tabs = Ui.Get(() => Ui.F<TabControl>(f, "tc_main").TabPages.Cast<TabPage>().Select(t => t.Name).ToArray());
            // Only the actual tab names are sorted, because the expected list is already
            // alphabetical.
            Assert.Equal(new[] { "tp_as", "tp_io", "tp_ip", "tp_log", "tp_names", "tp_remote", "tp_wifi" }, tabs.OrderBy(t => t));
            Assert.Equal("  WL800_Loader v1.05", Ui.Get(() => f.Text));
            Assert.Empty(Ui.Messages);
        }
        finally { Ui.Close(f); }
    }

    [Fact]
    public void DirectConnectSavesTheAddressAndKeepsTheOtherSettings()
    {
        Form1 f = Ui.Open("NO_WIFI:1", "IP_PORT:1", "IP_ADDR_DIRECT:10.0.0.1", "SHOW_LOG_TAB:1");
        try
        {
            Ui.Do(() => Ui.F<Button>(f, "btn_direct_conn").PerformClick());
            WifiDialogue d = Ui.F<WifiDialogue>(f, "wfd");
            Ui.Do(() =>
            {
                Assert.Equal("10.0.0.1", Ui.F<TextBox>(d, "tb_ip").Text);
                Ui.F<TextBox>(d, "tb_ip").Text = "127.0.0.2";
                Ui.F<Button>(d, "btn_ok").PerformClick();
            });
            // The address line is replaced in place, and the other three lines keep their text and
            // order.
            Assert.Equal(new[] { "NO_WIFI:1", "IP_PORT:1", "IP_ADDR_DIRECT:127.0.0.2", "SHOW_LOG_TAB:1" }, File.ReadAllLines(Path.Combine(Ui.Folder, "settings.ini")));
            // A fresh CoreFunc picks up the saved address, so a later start would use it.
            Assert.Equal("127.0.0.2", new CoreFunc().gc_ip_addr_dc);
            Ui.Do(() => Ui.F<Button>(d, "btn_cancel").PerformClick());
        }
        finally { Ui.Close(f); }
    }
}
