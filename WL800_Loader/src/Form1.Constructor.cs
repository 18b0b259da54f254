/*
 * Builds the main window. It declares the form's shared state, and the constructor loads CID
 * descriptions from a tab-separated file beside the executable, puts the assembly version in the
 * title, starts a 10 ms serial polling timer and attaches the IP interface callbacks. It then
 * creates the default name rows for zones, PGMs, modules, users, partitions and timers, fills the
 * protocol combo boxes, and registers the control bindings in the link list as nested SettToIFLink
 * chains. Flags read through c decide which tabs and controls stay visible and whether info type
 * 0x601 stays requested. Finally it creates hidden input and output panels, which need CIDS and
 * sys_names, so those are prepared first.
 */
using ManagedWifi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UsbLibrary;

namespace WL800_Loader
{
    public partial class Form1 : Form
    {
        private int test_step_failed = -1;
        private String test_failed_msg = "";

        private ushort[] adc = new ushort[11];
        private float[] adcf = new float[11];

        private string[] prog = { " - -", " - /", " - |", " - \\" };
        private string prog_txt = "";

        private List<int> retry = new List<int>();

        private String gc_err_msg = "";
        private bool gc_read_when_dev_connected = true;
        private int gc_test_mode_step = -1;

        private String info_modem = "";
        private byte[] info_min_v = new byte[2];
        private byte[] info_v = new byte[2];
        private byte[] info_prod_date = new byte[6];
        private String info_boot_v = "";
        private String info_name = "";
        private String info_pdx_pc_pass_status = "";
        private bool[] info_tst_outs = new bool[3];
        private bool[] info_tst_ins = new bool[5];
        private String info_tst_voltage = "";
        private String info_tst_cr2_name = "";

        private List<Object> module_log = new List<Object>();
        private List<String> module_log_str = new List<String>();
        private DateTime module_log_ts = new DateTime(2000, 1, 1, 0, 0, 0);

        private List<usep_field> usep_types = new List<usep_field>();
        private List<usep_field> usep_supported_types = new List<usep_field>();
        private List<usep_field> usep_sett = new List<usep_field>();
        private List<usep_field> usep_sett_wr = new List<usep_field>();
        private List<usep_field> usep_sett_fil = new List<usep_field>();
        private List<byte[]> usep_sett_wr_bytes = new List<byte[]>();
        private List<byte[]> usep_types_prt = new List<byte[]>();

        private List<SettToIFLink> link = new List<SettToIFLink>();

        /// <summary>
        /// Both receiver-channel protocol combo boxes get their items in this array's order, so
        /// item index n in either box is protocols[n]. The channel protocol link entries also pass
        /// protocols.Length, so that value follows the array size when a protocol is added.
        /// </summary>
        private CMSProtocol[] protocols = { new CMSProtocol("E2", true, true, false, 407, 458),
                                            new CMSProtocol("CSV IP", true, false, false, 407, 458),
                                            new CMSProtocol("Fibro", false, true, true, 407, 407),
                                            new CMSProtocol("SIA", true, false, true, 407, 458) };

        /// <summary>
        /// These three lists start empty and are passed by reference to link entries in the
        /// constructor. InputsPanels and OutputsPanels get their panels only at the end of the
        /// constructor, after those links were built, so the links reach the panels through the
        /// shared list objects rather than a copy.
        /// </summary>
        private List<Object> TcpUserPanels = new List<Object>();
        private List<Object> InputsPanels = new List<Object>();
        private List<Object> OutputsPanels = new List<Object>();

        /// <summary>
        /// One list per kind of named item. The constructor fills each one with ParamPair rows and
        /// gathers all six into sys_names in the order z, o, m, u, p, t. The parallel lists below
        /// follow that same order.
        /// </summary>
        private List<Object> z_names = new List<Object>();
        private List<Object> u_names = new List<Object>();
        private List<Object> o_names = new List<Object>();
        private List<Object> m_names = new List<Object>();
        private List<Object> p_names = new List<Object>();
        private List<Object> t_names = new List<Object>();
        /// <summary>
        /// Replaced in the constructor by a list holding the six name lists above, before anything
        /// in the constructor reads it.
        /// </summary>
        private List<List<Object>> sys_names = new List<List<Object>>();
        /// <summary>
        /// Parallel to sys_names by index: the offset added to the row index for the shown number,
        /// the row count, the default caption and the type tag. Example: index 0 (zones) has offset
        /// 1 and count 64, giving numbers 01 to 64; index 2 (modules) has offset 0 and count 16,
        /// giving 00 to 15. All four lists must keep six entries in this order, or the fill loop
        /// picks the wrong values or throws on a short list.
        /// </summary>
        private List<int> sys_names_idx_ofset = new List<int>() { 1, 1, 0, 0, 1, 1 };
        private List<int> sys_names_cnt = new List<int>() { 64, 16, 16, 64, 8, 16 };
        private List<String> sys_names_default = new List<String>() { "Zone", "PGM", "Module", "User", "Partition", "Timer" };
        private List<String> sys_names_type = new List<String>() { "z", "o", "m", "u", "p", "t" };
        /// <summary>
        /// Four rows of six flags, six being the number of lists in sys_names. The second and third
        /// rows are identical and clear the second and sixth positions; the first and fourth rows
        /// set all six.
        /// </summary>
        private bool[,] sys_names_pnl_for_cp = { { true, true, true, true, true, true },
                                                 { true, false, true, true, true, false },
                                                 { true, false, true, true, true, false },
                                                 { true, true, true, true, true, true } };

        /// <summary>
        /// Six panel groups, filled near the end of the constructor with 12, 9, 9, 9, 9 and 2
        /// panels for CF, SF, So1F, So2F, SoServF and PwrF.
        /// </summary>
        private List<Panel> Log_pnl_CF = new List<Panel>();
        private List<Panel> Log_pnl_SF = new List<Panel>();
        private List<Panel> Log_pnl_So1F = new List<Panel>();
        private List<Panel> Log_pnl_So2F = new List<Panel>();
        private List<Panel> Log_pnl_SoServF = new List<Panel>();
        private List<Panel> Log_pnl_PwrF = new List<Panel>();

        /// <summary>
        /// Filled from CID_Descriptions.txt by the constructor. It stays empty when that file is
        /// absent or unreadable. It is handed to every input panel, so it must be loaded before
        /// those panels are created.
        /// </summary>
        private List<CID_Entry> CIDS = new List<CID_Entry>();

        int[] uart_read_sizes = new int[100];

        /// <summary>
        /// Eleven info type codes. The constructor drops 0x601, leaving ten, when neither the log
        /// tab nor module log saving is enabled.
        /// </summary>
        private List<ushort> Getinfotypes = new List<ushort>() { 2, 3, 4, 7, 8, 9, 10, 0x203, 0x413, 0x600, 0x601 };

        /// <summary>
        /// Several prefixes start with others: "&lt; " begins "&lt; Connected, ", "&lt;
        /// Disconnected, ", "&lt; Data, " and "&lt; Modem startup", and "&gt; " begins "&gt; Data,
        /// " and "&gt; Get connected". A prefix test against the short forms therefore also matches
        /// the longer ones. "&lt;&lt; " does not start with "&lt; ", because its second character
        /// is '&lt;'.
        /// </summary>
        private String log_id_atout = "> ";
        private String log_id_atin = "< ";
        private String log_id_urc = "<< ";
        private String log_id_connected = "< Connected, ";
        private String log_id_disconnected = "< Disconnected, ";
        private String log_id_dataout = "> Data, ";
        private String log_id_datain = "< Data, ";
        private String log_id_getconnected = "> Get connected";
        private String log_id_startup = "< Modem startup";
        private String log_id_timestamp = "  Timestamp: ";
        private String log_id_mf = "  Modem flags. ";
        private String log_id_timeupdate = "  1s time update";
        private String log_id_dscpdx = "  ###### ";

        /// <summary>
        /// Each SolidBrush holds a GDI+ resource. These are created once, together with the form,
        /// and kept in fields for the form's lifetime.
        /// </summary>
        private SolidBrush reportsForegroundBrushSelected = new SolidBrush(Color.White);
        private SolidBrush reportsForegroundBrush = new SolidBrush(Color.Black);
        private SolidBrush reportsBackgroundBrushSelected = new SolidBrush(Color.FromKnownColor(KnownColor.Highlight));
        private SolidBrush reportsBackgroundBrushDefault = new SolidBrush(Color.White);
        private SolidBrush reportsBackgroundBrushAtOut = new SolidBrush(Color.White);
        private SolidBrush reportsBackgroundBrushAtIn = new SolidBrush(Color.White);
        private SolidBrush reportsBackgroundBrushUrc = new SolidBrush(Color.LightSeaGreen);
        private SolidBrush reportsBackgroundBrushConnected = new SolidBrush(Color.LightGreen);
        private SolidBrush reportsBackgroundBrushDisconnected = new SolidBrush(Color.LightPink);
        private SolidBrush reportsBackgroundBrushDataOut = new SolidBrush(Color.LightBlue);
        private SolidBrush reportsBackgroundBrushDataIn = new SolidBrush(Color.LightSkyBlue);
        private SolidBrush reportsBackgroundBrushGetConn = new SolidBrush(Color.White);
        private SolidBrush reportsBackgroundBrushStart = new SolidBrush(Color.Green);
        private SolidBrush reportsBackgroundBrushTS = new SolidBrush(Color.LightYellow);
        private SolidBrush reportsBackgroundBrushMF = new SolidBrush(Color.LightGray);
        private SolidBrush reportsBackgroundBrushTU = new SolidBrush(Color.LightYellow);
        private SolidBrush reportsBackgroundBrushZH = new SolidBrush(Color.LightCyan);
        private SolidBrush reportsBackgroundBrushIPZ = new SolidBrush(Color.LightGoldenrodYellow);
        private SolidBrush reportsBackgroundBrushError = new SolidBrush(Color.Red);
        private SolidBrush reportsBackgroundBrushSearch = new SolidBrush(Color.Yellow);

        /// <summary>
        /// Order matters here. InitializeComponent comes first, c is set before anything reads
        /// through it, CIDS is loaded and sys_names filled before the input panels that take them,
        /// and the name lists exist before the link entries that reference them. cf is stored
        /// without a null check; a null value makes the first access through c throw.
        /// </summary>
        public Form1(CoreFunc cf)
        {
            // Creates the designer controls (pnl_z_n, tb_ip, cbx_r_ch1_prot and the rest) that the
            // later steps reference; until this runs those fields are null.
            InitializeComponent();
            c = cf;
            // Cleared so that the list holds only the entries parsed from the file below.
            CIDS.Clear();
            try
            {
                // The file is looked up in the executable's folder. When it is absent, nothing is
                // reported and CIDS stays empty.
                if (File.Exists(System.Windows.Forms.Application.StartupPath +
                                "\\CID_Descriptions.txt"))
                {
                    using (StreamReader sr =
                           new StreamReader(System.Windows.Forms.Application.StartupPath + "\\CID_Descriptions.txt"))
                    {
                        // Peek returns -1 at the end of the stream, which ends the loop; ReadLine
                        // then never returns null inside it.
                        while (sr.Peek() >= 0)
                        {
                            String line = sr.ReadLine();
                            // Blank lines and lines starting with '/' are skipped before any
                            // splitting.
                            if (line.Length == 0) continue;
                            if (line[0] == '/') continue;
                            // Each line is parsed inside its own try. A malformed line, such as a
                            // non-digit first qualifier character, a bad hex event code or an
                            // empty flag field, is dropped alone and later lines still load. The
                            // outer try only stops loading when opening or reading the file fails,
                            // and entries parsed before that failure stay in CIDS.
                            try
                            {
                                string[] parts = line.Split(new char[] { '\t' });
                                // Lines with fewer than seven tab-separated fields are ignored,
                                // although only the first six fields are read.
                                if (parts.Length >= 7)
                                {
                                    String name = parts[0];
                                    // The second field packs two values. Its first character,
                                    // parsed as decimal, becomes the qualifier, and the rest is
                                    // parsed as hexadecimal. Example: "1130" gives cidQual 1 and
                                    // cidEvent 0x130, which is 304.
                                    Byte cidQual = Convert.ToByte(parts[1].Substring(0, 1));
                                    UInt16 cidEvent = Convert.ToUInt16(parts[1].Substring(1), 16);
                                    CID_Entry.GZType GZone = CID_Entry.GetGZType(parts[2]);
                                    CID_Entry.GZType PZone = CID_Entry.GetGZType(parts[3]);
                                    // Only the first character of the fifth and sixth fields
                                    // counts: '1' means true and anything else false, so "10"
                                    // reads true and "01" reads false. An empty field makes the
                                    // index throw, and the line is dropped.
                                    Boolean Inst = parts[4][0] == '1';
                                    Boolean Detail = parts[5][0] == '1';
                                    CID_Entry m = new CID_Entry(name, cidQual, cidEvent, GZone, PZone, Inst, Detail);
                                    CIDS.Add(m);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
            catch { }
            try
            {
                // The title is built from the executing assembly's name and version, with Minor
                // padded to two digits. Example: version 2.5 shows as "  Name v2.05", with two
                // leading spaces.
                AssemblyName assname = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                if (assname != null)
                {
                    this.Text = "  " + assname.Name + " v" + assname.Version.Major + "." + assname.Version.Minor.ToString("D2");
                }
            }
            catch (Exception ex)
            {
                // A failure here is only written to the console with an HH-mm-ss stamp, and the
                // designer's title stays.
                Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > " + ex.ToString());
            }
            ScanForSerialPorts();
            // Mono never raises SerialPort.DataReceived: a short timer raises the handler when new
            // bytes wait, as the event would.
            int uart_waiting = 0;
            // The timer is added to components, so it is disposed with the form. A Windows Forms
            // timer ticks on the UI thread, so uart_DataReceived runs there with a null EventArgs
            // when called from this path. uart_waiting is captured by the lambda, so it keeps its
            // value from tick to tick.
            System.Windows.Forms.Timer tmr_uart_poll = new System.Windows.Forms.Timer(components) { Interval = 10, Enabled = true };
            tmr_uart_poll.Tick += (s, e) =>
            {
                // A closed port gives zero, and any exception while reading the port state also
                // leaves n at zero. The handler is called only when the count has grown since the
                // previous tick. Example: counts 0 then 5 call it once; a count that stays at 5
                // does not call it again; once the bytes are read and the count falls, the next
                // rise calls it again.
                int n = 0;
                try { n = uart.IsOpen ? uart.BytesToRead : 0; } catch { }
                if (n > uart_waiting) uart_DataReceived(uart, null);
                uart_waiting = n;
            };
            // All four handlers are attached to MyIpIf only once, here. A second form built with
            // the same CoreFunc would attach a second set, and each event would then reach both
            // forms. CommandSendTimeout goes to IPIFTimeout and SettingsSaved to IPIFSettingsSet.
            c.MyIpIf.SettingsReceivedCallback += SettingsReceivedFromIP; // settings and info received over IPIF arrive via callbacks
            c.MyIpIf.InfoReivedCallback += InfoReceivedFromIP;
            c.MyIpIf.CommandSendTimeout += IPIFTimeout;
            c.MyIpIf.SettingsSaved += IPIFSettingsSet;

            // Form draw
            sys_names = new List<List<Object>>() { z_names, o_names, m_names, u_names, p_names, t_names };
            // sys_names_panels and sys_names_labels follow the order of sys_names, so index j
            // selects a name list, its panel and its label together.
            sys_names_panels = new List<Panel>() { pnl_z_n, pnl_o_n, pnl_m_n, pnl_u_n, pnl_p_n, pnl_t_n };
            sys_names_labels = new List<Label>() { lb_zones, lb_pgms, lb_modules, lb_users, lb_partitions, lb_timers };
            // Creates sys_names_cnt[j] rows for each kind, 184 in total. Each row gets the default
            // caption, the type tag, a two-digit number and a vertical position of 21 pixels per
            // row. Example for users (j = 3): offset 0 gives numbers 00 to 63, and the last row is
            // placed at 63 * 21 = 1323.
            for (int j = 0; j < sys_names.Count; j++)
            {
                for (int i = 0; i < sys_names_cnt[j]; i++)
                {
                    sys_names[j].Add(new ParamPair(sys_names_default[j]
                                                  , sys_names_type[j]
                                                  , (i + sys_names_idx_ofset[j]).ToString("D2")
                                                  , sys_names_panels[j]
                                                  , i * 21));
                }
            }
            // Protokolu draw
            foreach (CMSProtocol p in protocols)
            {
                // Both channel boxes get the same names in the same order, so one stored index
                // means the same protocol for either channel.
                cbx_r_ch1_prot.Items.Add(p.name);
                cbx_r_ch2_prot.Items.Add(p.name);
            }
            // Link object prepare
            link.Clear();
            // Each link entry is a chain of SettToIFLink objects joined through the last
            // constructor argument. Grouped settings use three levels: an outer number such as
            // 128, a middle number, and an inner number bound to a control. The single-level
            // entries further down have no child. This first entry binds lb_def_mac with mac
            // conversion under 128/0/12 and is the only network entry with the second argument
            // true at every level.
            link.Add(new SettToIFLink(128, true, false, null, SettToIFLink.ConversionType.tbool, false, null, // Network settings
                                                new SettToIFLink(0, true, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(12, true, false, lb_def_mac, SettToIFLink.ConversionType.mac, false, null, null))));

            // The other network entries share outer 128 and middle 0 and differ only in the inner
            // number, 2 to 8. The five address boxes (tb_ip, tb_snm, tb_gw, tb_dns1, tb_dns2) use
            // ip conversion, and the two DHCP check boxes use tbool.
            link.Add(new SettToIFLink(128, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(2, false, false, tb_ip, SettToIFLink.ConversionType.ip, false, new V(0, 0, V.Type.ip), null))));
            link.Add(new SettToIFLink(128, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(3, false, false, tb_snm, SettToIFLink.ConversionType.ip, false, new V(0, 0, V.Type.ip), null))));
            link.Add(new SettToIFLink(128, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(4, false, false, tb_gw, SettToIFLink.ConversionType.ip, false, new V(0, 0, V.Type.ip), null))));
            link.Add(new SettToIFLink(128, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(5, false, false, tb_dns1, SettToIFLink.ConversionType.ip, false, new V(0, 0, V.Type.ip), null))));
            link.Add(new SettToIFLink(128, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(6, false, false, tb_dns2, SettToIFLink.ConversionType.ip, false, new V(0, 0, V.Type.ip), null))));
            link.Add(new SettToIFLink(128, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(7, false, false, chb_dhcp, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(128, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(8, false, false, chb_dhcp_dns, SettToIFLink.ConversionType.tbool, false, null, null))));
            // Wifi settings
            link.Add(new SettToIFLink(129, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, tb_wifi_ssid, SettToIFLink.ConversionType.ascii, false, new V(0, 32, V.Type.str), null))));
            // Wi-Fi entries sit under outer 129, middle 0. Inner 0 and 1 bind tb_wifi_ssid and
            // tb_wifi_pass with ascii conversion, and inner 2 binds cbx_wifi_auth with auth
            // conversion.
            link.Add(new SettToIFLink(129, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(1, false, false, tb_wifi_pass, SettToIFLink.ConversionType.ascii, false, new V(0, 64, V.Type.str), null))));
            link.Add(new SettToIFLink(129, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(2, false, false, cbx_wifi_auth, SettToIFLink.ConversionType.auth, false, null, null))));


            // Receiver settings
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, chb_r_ch1_en, SettToIFLink.ConversionType.tbool, false, null, null))));
            // Receiver channel 1 uses outer 192 with middle 0, and channel 2 below uses middle 1.
            // The inner numbers pick the individual controls of each channel.
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(1, false, false, tb_r_ch1_addr, SettToIFLink.ConversionType.ascii, false, new V(0, 50, V.Type.str), null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(2, false, false, tb_r_ch1_port, SettToIFLink.ConversionType.u16, false, new V(0, 65535, V.Type.number), null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(3, false, false, tb_r_ch1_acc, SettToIFLink.ConversionType.ascii, false, new V(4, 4, V.Type.hexstr), null))));
            // The channel password box uses hexstr conversion, while the address and account boxes
            // use ascii and the port box u16. Channel 2 repeats the same choices.
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(4, false, false, tb_r_ch1_pass, SettToIFLink.ConversionType.hexstr, false, new V(32, 32, V.Type.hexstr), null))));
            // Protocol combo boxes use idx_nuo_1 conversion, unlike the plain idx used by combo
            // boxes such as cbx_cp_type and cbx_as_tech.
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(5, false, false, cbx_r_ch1_prot, SettToIFLink.ConversionType.idx_nuo_1, false, new V(0, protocols.Length, V.Type.number), null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(6, false, false, chb_r_ch1_use_sys_acc, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(7, false, false, chb_r_ch1_pstn_bckp, SettToIFLink.ConversionType.tbool, false, null, null))));
            // Channel 1's inner numbers go from 7 to 9 with no 8. Channel 2 uses 8 for
            // chb_r_ch2_ch1_bckp and otherwise binds the same inner numbers to its own ch2
            // controls.
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(9, false, false, chb_r_ch1_pass, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch1
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(10, false, false, rb_r_ch1_udp, SettToIFLink.ConversionType.tbool, false, null, null))));

            // Channel 2 entries differ from channel 1 in the middle number 1 and in binding the
            // ch2 controls.
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, chb_r_ch2_en, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(1, false, false, tb_r_ch2_addr, SettToIFLink.ConversionType.ascii, false, new V(0, 50, V.Type.str), null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(2, false, false, tb_r_ch2_port, SettToIFLink.ConversionType.u16, false, new V(0, 65535, V.Type.number), null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(3, false, false, tb_r_ch2_acc, SettToIFLink.ConversionType.ascii, false, new V(4, 4, V.Type.hexstr), null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(4, false, false, tb_r_ch2_pass, SettToIFLink.ConversionType.hexstr, false, new V(32, 32, V.Type.hexstr), null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(5, false, false, cbx_r_ch2_prot, SettToIFLink.ConversionType.idx_nuo_1, false, new V(0, protocols.Length, V.Type.number), null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(6, false, false, chb_r_ch2_use_sys_acc, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(7, false, false, chb_r_ch2_pstn_bckp, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(8, false, false, chb_r_ch2_ch1_bckp, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(9, false, false, chb_r_ch2_pass, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(192, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Ch2
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(10, false, false, rb_r_ch2_udp, SettToIFLink.ConversionType.tbool, false, null, null))));

            // Outer 193, middle 0, holds four more controls under inner 0 to 3: dt_r_hb with idx16
            // conversion, tb_r_hb_ccid with ascii, and two check boxes with tbool.
            link.Add(new SettToIFLink(193, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Settings
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, dt_r_hb, SettToIFLink.ConversionType.idx16, false, null, null))));
            link.Add(new SettToIFLink(193, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Settings
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(1, false, false, tb_r_hb_ccid, SettToIFLink.ConversionType.ascii, false, new V(0, 999, V.Type.number), null))));
            link.Add(new SettToIFLink(193, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Settings
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(2, false, false, chb_r_hb_en, SettToIFLink.ConversionType.tbool, false, null, null))));
            link.Add(new SettToIFLink(193, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Settings
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(3, false, false, chb_r_hb_ccid, SettToIFLink.ConversionType.tbool, false, null, null))));

            // AU settings
            link.Add(new SettToIFLink(8, true, false, tb_as_bi, SettToIFLink.ConversionType.u32_10digits, false, null, null));
            // From here the entries are single-level: each control is bound directly under its own
            // number, with no middle or inner link. Among them, only the tb_as_bi entry just above
            // is built with the second argument true. The numbers run 258 to 265, then 268 is
            // added before 267.
            link.Add(new SettToIFLink(258, false, false, chb_as_save_un, SettToIFLink.ConversionType.tbool, false, null, null));
            link.Add(new SettToIFLink(259, false, false, chb_as_save_sn, SettToIFLink.ConversionType.tbool, false, null, null));
            link.Add(new SettToIFLink(260, false, false, chb_as_save_log, SettToIFLink.ConversionType.tbool, false, null, null));
            link.Add(new SettToIFLink(261, false, false, cbx_as_tech, SettToIFLink.ConversionType.idx, false, null, null));
            link.Add(new SettToIFLink(262, false, false, cbx_as_log, SettToIFLink.ConversionType.idx, false, null, null));
            link.Add(new SettToIFLink(263, false, false, cbx_as_mo, SettToIFLink.ConversionType.idx, false, null, null));
            link.Add(new SettToIFLink(264, false, false, chb_as_ee, SettToIFLink.ConversionType.tbool, false, null, null));
            link.Add(new SettToIFLink(265, false, false, cbx_as_PT, SettToIFLink.ConversionType.idx, false, null, null));
            link.Add(new SettToIFLink(268, false, false, cbx_as_ping, SettToIFLink.ConversionType.idx, false, null, null));
            link.Add(new SettToIFLink(267, false, false, chb_tcp_control_en, SettToIFLink.ConversionType.tbool, false, null, null));


            // TCP user settings
            link.Add(new SettToIFLink(512, true, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                                  new SettToIFLink(0, true, false, TcpUserPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                                       new SettToIFLink(0, true, false, null, SettToIFLink.ConversionType.hexstr, false, null, null))));
            // As with the output, input and naming entries below, the middle level here holds a
            // list (TcpUserPanels) and its sixth argument is true. The inner level has no control
            // and carries only a number and a conversion: 0 hexstr, 1 unicodeBE and 2 tbool.
            link.Add(new SettToIFLink(512, true, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                                  new SettToIFLink(0, true, false, TcpUserPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                                       new SettToIFLink(1, true, false, null, SettToIFLink.ConversionType.unicodeBE, false, null, null))));
            link.Add(new SettToIFLink(512, true, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                                  new SettToIFLink(0, true, false, TcpUserPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                                       new SettToIFLink(2, true, false, null, SettToIFLink.ConversionType.tbool, false, null, null))));
            // This fourth TCP entry repeats inner number 2 from the entry above, but swaps the
            // second and third arguments to false and true at all three levels. No other entry in
            // the list has the third argument true.
            link.Add(new SettToIFLink(512, false, true, null, SettToIFLink.ConversionType.tbool, false, null,
                                                                  new SettToIFLink(0, false, true, TcpUserPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                                       new SettToIFLink(2, false, true, null, SettToIFLink.ConversionType.tbool, false, null, null))));

            // RS-232 settings
            link.Add(new SettToIFLink(577, false, false, tb_rs_pass, SettToIFLink.ConversionType.hexstr, false, new V(32, 32, V.Type.hexstr), null));
            // RS-232 entries 577 to 585 are single-level. tb_rs_pass above uses hexstr conversion,
            // dt_rs_ping idx16, tb_rs_port u16, and tb_rs_acc and tb_rs_addr ascii.
            link.Add(new SettToIFLink(578, false, false, chb_rs_en, SettToIFLink.ConversionType.tbool, false, null, null));
            link.Add(new SettToIFLink(579, false, false, chb_rs_stay, SettToIFLink.ConversionType.tbool, false, null, null));
            link.Add(new SettToIFLink(580, false, false, chb_rs_ev, SettToIFLink.ConversionType.tbool, false, null, null));
            link.Add(new SettToIFLink(581, false, false, chb_rs_enc, SettToIFLink.ConversionType.tbool, false, null, null));
            link.Add(new SettToIFLink(582, false, false, dt_rs_ping, SettToIFLink.ConversionType.idx16, false, new V(0, 65535, V.Type.number), null));
            link.Add(new SettToIFLink(583, false, false, tb_rs_acc, SettToIFLink.ConversionType.ascii, false, new V(1, 6, V.Type.hexstr), null));
            link.Add(new SettToIFLink(584, false, false, tb_rs_addr, SettToIFLink.ConversionType.ascii, false, new V(0, 44, V.Type.str), null));
            link.Add(new SettToIFLink(585, false, false, tb_rs_port, SettToIFLink.ConversionType.u16, false, new V(0, 65535, V.Type.number), null));

            // Panel settings
            link.Add(new SettToIFLink(0x401, false, false, cbx_cp_type, SettToIFLink.ConversionType.idx, false, null, null));
            // Output entries share outer 0x404 and the OutputsPanels list. Inner 0 to 3 carry the
            // out_f, out_inv, out_pulse and out_pulseLen conversions, one per entry.
            link.Add(new SettToIFLink(0x404, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Outputs
                                                new SettToIFLink(0, false, false, OutputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.out_f, false, null, null))));
            link.Add(new SettToIFLink(0x404, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Outputs
                                                new SettToIFLink(0, false, false, OutputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.out_inv, false, null, null))));
            link.Add(new SettToIFLink(0x404, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Outputs
                                                new SettToIFLink(0, false, false, OutputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(2, false, false, null, SettToIFLink.ConversionType.out_pulse, false, null, null))));
            link.Add(new SettToIFLink(0x404, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Outputs
                                                new SettToIFLink(0, false, false, OutputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(3, false, false, null, SettToIFLink.ConversionType.out_pulseLen, false, null, null))));

            // Input settings
            link.Add(new SettToIFLink(0x405, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Inputs
                                                new SettToIFLink(0, false, false, InputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(0, false, false, null, SettToIFLink.ConversionType.in_f, false, null, null))));
            // Input entries follow the same pattern under 0x405 with InputsPanels and seven inner
            // numbers, 0 to 6, each with its own in_ conversion.
            link.Add(new SettToIFLink(0x405, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Inputs
                                                new SettToIFLink(0, false, false, InputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.in_lt, false, null, null))));
            link.Add(new SettToIFLink(0x405, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Inputs
                                                new SettToIFLink(0, false, false, InputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(2, false, false, null, SettToIFLink.ConversionType.in_rst, false, null, null))));
            link.Add(new SettToIFLink(0x405, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Inputs
                                                new SettToIFLink(0, false, false, InputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(3, false, false, null, SettToIFLink.ConversionType.in_sens, false, null, null))));
            link.Add(new SettToIFLink(0x405, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Inputs
                                                new SettToIFLink(0, false, false, InputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(4, false, false, null, SettToIFLink.ConversionType.in_no_react, false, null, null))));
            link.Add(new SettToIFLink(0x405, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Inputs
                                                new SettToIFLink(0, false, false, InputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(5, false, false, null, SettToIFLink.ConversionType.in_max_trg, false, null, null))));
            link.Add(new SettToIFLink(0x405, false, false, null, SettToIFLink.ConversionType.tbool, false, null, // Inputs
                                                new SettToIFLink(0, false, false, InputsPanels, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(6, false, false, null, SettToIFLink.ConversionType.in_cid, false, null, null))));

            // Naming - zones
            link.Add(new SettToIFLink(0x380, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, z_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(30, false, false, null, SettToIFLink.ConversionType.unicodeBE, false, null, null))));
            // Each name list, z_names here and the five below, gets two entries under its own
            // outer number, 0x380 to 0x385: one with unicodeBE conversion and one with tbool.
            // Their inner numbers differ by kind: zones 30 and 6, outputs 16 and 9, modules 5 and
            // 6, users 18 and 1, partitions 6 and 7, timers 14 and 15. The lists already hold the
            // ParamPair rows created above.
            link.Add(new SettToIFLink(0x380, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, z_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(6, false, false, null, SettToIFLink.ConversionType.tbool, false, null, null))));

            // Naming - outputs
            link.Add(new SettToIFLink(0x381, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, o_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(16, false, false, null, SettToIFLink.ConversionType.unicodeBE, false, null, null))));
            link.Add(new SettToIFLink(0x381, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, o_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(9, false, false, null, SettToIFLink.ConversionType.tbool, false, null, null))));

            // Naming - modules
            link.Add(new SettToIFLink(0x382, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, m_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(5, false, false, null, SettToIFLink.ConversionType.unicodeBE, false, null, null))));
            link.Add(new SettToIFLink(0x382, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, m_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(6, false, false, null, SettToIFLink.ConversionType.tbool, false, null, null))));

            // Naming - users
            link.Add(new SettToIFLink(0x383, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, u_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(18, false, false, null, SettToIFLink.ConversionType.unicodeBE, false, null, null))));
            link.Add(new SettToIFLink(0x383, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, u_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(1, false, false, null, SettToIFLink.ConversionType.tbool, false, null, null))));

            // Naming - partitions
            link.Add(new SettToIFLink(0x384, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, p_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(6, false, false, null, SettToIFLink.ConversionType.unicodeBE, false, null, null))));
            link.Add(new SettToIFLink(0x384, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, p_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(7, false, false, null, SettToIFLink.ConversionType.tbool, false, null, null))));


            // Naming - timers
            link.Add(new SettToIFLink(0x385, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, t_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(14, false, false, null, SettToIFLink.ConversionType.unicodeBE, false, null, null))));
            link.Add(new SettToIFLink(0x385, false, false, null, SettToIFLink.ConversionType.tbool, false, null,
                                                new SettToIFLink(0, false, false, t_names, SettToIFLink.ConversionType.tbool, true, null,
                                                new SettToIFLink(15, false, false, null, SettToIFLink.ConversionType.tbool, false, null, null))));

            // Three single-level entries, 1040 to 1042: tb_pdx_pc_pass with u16hex conversion,
            // cbx_pdx_cp_type with idx, and cbx_pdx_baud with idxByVal, the only idxByVal entry in
            // the list.
            link.Add(new SettToIFLink(1040, false, false, tb_pdx_pc_pass, SettToIFLink.ConversionType.u16hex, false, new V(0, 9999, V.Type.number), null));
            link.Add(new SettToIFLink(1041, false, false, cbx_pdx_cp_type, SettToIFLink.ConversionType.idx, false, null, null));
            link.Add(new SettToIFLink(1042, false, false, cbx_pdx_baud, SettToIFLink.ConversionType.idxByVal, false, null, null));

            // The last link binds a single radio button under 0x420 with tbool conversion.
            link.Add(new SettToIFLink(0x420, false, false, rb_dsc_sett_quickarm, SettToIFLink.ConversionType.tbool, false, null, null));

            // Tabs are removed by their Name key. RemoveByKey does nothing when no page has that
            // key, so tp_cms can be removed twice without error: once in test mode and again when
            // gc_show_cms_tab is false.
            if (!c.gc_show_tp_test)
            {
                tc_main.TabPages.RemoveByKey("tp_test");
            }
            // In test mode the configuration tabs are removed and the controls for connection
            // method, panel type, templates and default, read and save actions are hidden.
            // tp_test_auto stays only in this mode and is removed in the else branch.
            if (c.gc_test_mode)
            {
                tc_main.TabPages.RemoveByKey("tp_wifi");
                tc_main.TabPages.RemoveByKey("tp_ip");
                tc_main.TabPages.RemoveByKey("tp_cms");
                tc_main.TabPages.RemoveByKey("tp_as");
                tc_main.TabPages.RemoveByKey("tp_names");
                tc_main.TabPages.RemoveByKey("tp_io");
                lb_conn_meth_t.Visible = false;
                rb_mode_wifi.Visible = false;
                rb_mode_com.Visible = false;
                pnl_wifi.Visible = false;
                pnl_rs.Visible = false;
                lb_cp_type_t.Visible = false;
                cbx_cp_type.Visible = false;
                pnl_pdx_settings.Visible = false;
                pnl_dsc_settings.Visible = false;
                gbx_tpl.Visible = false;
                btn_set_default.Visible = false;
                btn_rd.Visible = false;
                btn_save.Visible = false;
                // chb_show_inz is made visible only in test mode and only when tp_test is hidden;
                // otherwise its designer visibility is kept.
                if (!c.gc_show_tp_test)
                {
                    chb_show_inz.Visible = true;
                }
                lb_d_online.Visible = false;
                // The error box is cleared before AtnaujintiOperatorius and AtnaujintiLydrascius
                // run. Both run only in test mode, after all links and name lists above exist.
                rtb_test_auto_db_err.Text = "";
                AtnaujintiOperatorius();
                AtnaujintiLydrascius();
            }
            else
            {
                tc_main.TabPages.RemoveByKey("tp_test_auto");
            }
            if (!c.gc_show_log_tab)
            {
                tc_main.TabPages.RemoveByKey("tp_log");
            }
            if (!c.gc_show_cms_tab)
            {
                tc_main.TabPages.RemoveByKey("tp_cms");
            }
            // There are three outcomes. A null client with gc_no_wifi false shows a modal message
            // during construction. A null client with gc_no_wifi true is silent. A non-null client
            // sets gc_no_wifi back to false even if it was set.
            if (c.client == null)
            {
                if (!c.gc_no_wifi)
                {
                    MessageBox.Show("Can't access WiFi adapter on this PC");
                }
            }
            else
            {
                c.gc_no_wifi = false;
            }
            // 0x601 stays requested only when the log tab is shown or module log saving is on. The
            // loop removes the first 0x601 and stops, and the break also avoids stepping over an
            // index shifted by RemoveAt. With the list as declared, ten codes remain in their
            // original order.
            if (!c.gc_show_log_tab && !c.gc_save_module_log)
            {
                for (int i = 0; i < Getinfotypes.Count; i++)
                {
                    if (Getinfotypes[i] == 0x601)
                    {
                        Getinfotypes.RemoveAt(i);
                        break;
                    }
                }
            }
            Log_pnl_CF.AddRange(new List<Panel> {pnl_log_cf_setup, pnl_log_cf_rst, pnl_log_cf_get, pnl_log_cf_factory, pnl_log_cf_dbg, pnl_log_cf_getntw, pnl_log_cf_setntw, pnl_log_cf_leaventw, pnl_log_cf_apgo, pnl_log_cf_apstop, pnl_log_cf_servgo, pnl_log_cf_servstop});
            Log_pnl_SF.AddRange(new List<Panel> { pnl_log_sf_present, pnl_log_sf_configured, pnl_log_sf_edm, pnl_log_sf_wifien, pnl_log_sf_wifireg, pnl_log_sf_apup, pnl_log_sf_servup, pnl_log_sf_time,pnl_log_sf_factory });
            Log_pnl_PwrF.AddRange(new List<Panel> { pnl_log_pf_on, pnl_log_pf_en });
            Log_pnl_So1F.AddRange(new List<Panel> { pnl_log_so1_connect, pnl_log_so1_disconn, pnl_log_so1_send, pnl_log_so1_ackonsend, pnl_log_so1_tcp, pnl_log_so1_created, pnl_log_so1_connected, pnl_log_so1_connerr, pnl_log_so1_checking });
            Log_pnl_So2F.AddRange(new List<Panel> { pnl_log_so2_connect, pnl_log_so2_disconn, pnl_log_so2_send, pnl_log_so2_ackonsend, pnl_log_so2_tcp, pnl_log_so2_created, pnl_log_so2_connected, pnl_log_so2_connerr, pnl_log_so2_checking });
            Log_pnl_SoServF.AddRange(new List<Panel> { pnl_log_sos_connect, pnl_log_sos_disconn, pnl_log_sos_send, pnl_log_sos_ackonsend, pnl_log_sos_tcp, pnl_log_sos_created, pnl_log_sos_connected, pnl_log_sos_connerr, pnl_log_sos_checking });
            // IO panels
            string[] InName = { "IN1", "IN2", "CLK IN", "DAT IN (external, 1-10K pull-up resitor required)" };
            // Four input panels are created at the same point (6, 21) on tp_io, all disabled and
            // hidden. Each gets its index, its caption, the CIDS list loaded above and, through
            // SetSysNames, the name lists filled above, so both of those steps must stay before
            // this loop. InputsPanels receives the panels in index order, with IN1 first.
            for (int i = 0; i < InName.Length; i++)
            {
                InputsPnl o = new InputsPnl(new Point(6, 21), i, InName[i], CIDS);
                o.SetSysNames(sys_names);
                o.Enabled = false;
                o.Visible = false;
                tp_io.Controls.Add(o);
                InputsPanels.Add(o);
            }
            // OUTPUTS:
            string[] OutName = { "OUT", "DAT OUT (external, 1-10K pull-up resitor required)" };
            // Two output panels share the point (6, 345) on tp_io and are also disabled and
            // hidden. Unlike input panels, they receive neither CIDS nor the name lists. They are
            // appended to OutputsPanels in index order, after the link entries holding that list
            // were built.
            for (int i = 0; i < OutName.Length; i++)
            {
                OutputsPnl o = new OutputsPnl(new Point(6, 345), i, OutName[i]);
                o.Enabled = false;
                o.Visible = false;
                tp_io.Controls.Add(o);
                OutputsPanels.Add(o);
            }
        }
    }
}
