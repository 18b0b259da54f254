/*
 * Tests the links that copy module setting fields into form controls and back. Each link names a
 * field type, a control or a list of row objects, and a conversion, and nested links follow
 * container fields down. Load fills controls from a field list and reports whether the field was
 * there. GetData appends fields built from the controls, and Check validates control text against
 * a range, marking a bad control pink. All controls are made and used inside Ui.Do, so they belong
 * to the tests' window thread.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using WL800_Loader;
using Xunit;
using static Fields;
using T = WL800_Loader.SettToIFLink.ConversionType;

public class SettToIFLinkTests
{

    [Fact]
    public void LoadThenGetDataGivesTheFieldsBack()
    {
        // controls live on the tests' window thread
        Ui.Do(() =>
        {
            TextBox ip = new TextBox(), port = new TextBox();
            ComboBox prot = new ComboBox();
            prot.Items.AddRange(new object[] { "E2", "CSV IP" });
            Panel pnl = new Panel();
            // Two row objects on one panel, 21 pixels apart. The links given this list fill child
            // container 0 of 0x380 into row 0 and child 1 into row 1, as the asserts on rows[0]
            // show.
            List<object> rows = Enumerable.Range(0, 2).Select(i => (object)new ParamPair("Zone", "z", i.ToString(), pnl, i * 21)).ToList();
            // Links nest the same way the fields do: 128 holds 0, which holds the IP leaf 2.
            var links = new List<SettToIFLink>() {
                new SettToIFLink(128, false, false, null, T.tbool, false, null,
                    new SettToIFLink(0, false, false, null, T.tbool, false, null,
                    new SettToIFLink(2, false, false, ip, T.ip, false, new V(0, 0, V.Type.ip), null))),
                new SettToIFLink(585, false, false, port, T.u16, false, new V(0, 65535, V.Type.number), null),
                new SettToIFLink(5, false, false, prot, T.idx_nuo_1, false, null, null),
                new SettToIFLink(0x380, false, false, null, T.tbool, false, null,
                    new SettToIFLink(0, false, false, rows, T.tbool, true, null,
                    new SettToIFLink(30, false, false, null, T.unicodeBE, false, null, null))),
                new SettToIFLink(0x380, false, false, null, T.tbool, false, null,
                    new SettToIFLink(0, false, false, rows, T.tbool, true, null,
                    new SettToIFLink(6, false, false, null, T.tbool, false, null, null))),
            };
            // Worked values: IP bytes 1,0,168,192 read in reverse give 192.168.0.1. Port bytes
            // 0x90,0x1F are the little-endian 0x1F90, which is 8080. Protocol byte 2 selects item
            // index 1, "CSV IP", because that conversion counts from one.
            var sett = new List<usep_field>() {
                Box(128, Box(0, Leaf(2, 1, 0, 168, 192))),
                Leaf(585, 0x90, 0x1F),
                Leaf(5, 2),
                Box(0x380, Box(0, Leaf(30, 0, (byte)'A'), Leaf(6, 1)), Box(1, Leaf(30, 0, (byte)'B'), Leaf(6, 0))),
            };
            foreach (SettToIFLink l in links)
                Assert.True(l.Load(new List<object>(sett)));
            Assert.Equal("192.168.0.1", ip.Text);
            Assert.Equal("8080", port.Text);
            Assert.Equal("CSV IP", prot.Text);
            Assert.Equal("A", ((ParamPair)rows[0]).tb_Name.Text);
            Assert.True(((ParamPair)rows[0]).chb_InUse.Checked);

            var back = new List<object>();
            foreach (SettToIFLink l in links)
                l.GetData(ref back, false);
            // Writing every link back through GetData rebuilds the same tree, compared as Dump
            // strings.
            Assert.Equal(USEPTests.Dump(sett), USEPTests.Dump(back.Cast<usep_field>()));

            // a setting the module does not hold is reported
            Assert.False(new SettToIFLink(999, false, false, port, T.u16, false, null, null).Load(new List<object>(sett)));
        });
    }

    [Fact]
    public void ReadOnlyAndWriteOnlyLinks()
    {
        // controls live on the tests' window thread
        Ui.Do(() =>
        {
            Label mac = new Label();
            CheckBox chb = new CheckBox() { Checked = true };
            // GetData(false) skips the link with the first flag set, and GetData(true) writes it.
            // The link with the second flag set loads true even though field 13 is absent, and
            // writes its ticked checkbox as 01.
            var ro = new SettToIFLink(12, true, false, mac, T.mac, false, null, null);
            var wo = new SettToIFLink(13, false, true, chb, T.tbool, false, null, null);
            // Six MAC bytes are shown as colon-separated upper-case hex.
            var sett = new List<object>() { Leaf(12, 1, 2, 3, 4, 5, 0xAB) };
            Assert.True(ro.Load(sett));
            Assert.True(wo.Load(sett));
            Assert.Equal("01:02:03:04:05:AB", mac.Text);
            var save = new List<object>();
            ro.GetData(ref save, false);
            wo.GetData(ref save, false);
            Assert.Equal("13=01", USEPTests.Dump(save.Cast<usep_field>()));
            var all = new List<object>();
            ro.GetData(ref all, true);
            Assert.Equal("12=01-02-03-04-05-AB", USEPTests.Dump(all.Cast<usep_field>()));
        });
    }

    [Fact]
    public void ValueOutsideItsRangeFailsCheck()
    {
        // controls live on the tests' window thread
        Ui.Do(() =>
        {
            // 70000 is above the u16 limit of 65535, "12G4" holds a non-hex character, and
            // "192.168.0" has only three of the four address parts.
            TextBox port = new TextBox() { Text = "70000" };
            TextBox pass = new TextBox() { Text = "12G4" };
            TextBox ip = new TextBox() { Text = "192.168.0" };
            Assert.False(new SettToIFLink(585, false, false, port, T.u16, false, new V(0, 65535, V.Type.number), null).Check());
            Assert.Equal(Color.LightPink, port.BackColor);
            Assert.False(new SettToIFLink(4, false, false, pass, T.hexstr, false, new V(4, 4, V.Type.hexstr), null).Check());
            Assert.False(new SettToIFLink(2, false, false, ip, T.ip, false, new V(0, 0, V.Type.ip), null).Check());
            // Once the port text is in range, Check passes and the pink background is cleared.
            port.Text = "8080";
            Assert.True(new SettToIFLink(585, false, false, port, T.u16, false, new V(0, 65535, V.Type.number), null).Check());
            Assert.NotEqual(Color.LightPink, port.BackColor);
        });
    }
}
