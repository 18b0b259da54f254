/*
 * Runs the test tab of a device form. Each test button turns a fixed hex command string into a
 * one-element array and passes it to SendCmd. The voltage calibration buttons first turn the
 * operator's decimal reading into a two-digit hex byte and append it to a per-channel command
 * prefix, and they send nothing if the reading cannot be parsed. The output toggle buttons choose
 * their on or off value from the cached states in info_tst_outs, so those states must be current
 * for a press to flip the output the right way. When a specified USB device reports a product
 * string, the handler sends it a two-byte report, records its name and serial, and enables the USB
 * scan timer.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using ManagedWifi;
using System.Net.NetworkInformation;


using System.Threading;

using Newtonsoft.Json;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.TrackBar;

namespace WL800_Loader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Both helper objects are built by field initializers, which run before the constructor
        /// body, so they already exist when any handler can run.
        /// </summary>
        Operatoriai KR_operatoriai = new Operatoriai();
        Lydrasciai WL_lydrasciai = new Lydrasciai();

        private byte progi = 101;
        private int delay = 0;
        private int delay2 = 0;
        private float voltlast = 0;
        private bool ledon = false;
        private bool ledoff = false;
        private bool mygtfail = false;

        private CoreFunc c;

        private int lbx_log_item_max_width = 0;

        /// <summary>
        /// These connection flags and counters all start at false or zero, so a newly built form
        /// begins with every flag cleared and every count empty.
        /// </summary>
        private bool gc_uart_open = false;
        private bool gc_dev_connected = false;
        private int gc_conn_try = 0;
        private bool gc_dev_info_received = false;
        private int gc_err_cnt = 0;
        private bool gc_reading = false;
        private bool gc_writing = false;
        private bool gc_factory_reseting = false;
        private int gc_writing_prts = 0;
        private int gc_info_received_cnt = 0;
        private int gc_info_requested_cnt = 0;

        /// <summary>
        /// The widths bound what each value can hold: the uint fields take 32-bit values up to
        /// 4294967295, the ushort sizes stop at 65535, and the byte fields stop at 255.
        /// </summary>
        private uint info_sn = 0;
        private uint info_bi = 0;
        private uint info_f_start = 0;
        private uint info_f_end = 0;
        private ushort info_page_size = 0;
        private ushort info_prt_size = 0;
        private ushort info_prt_max_size = 0;
        /// <summary>
        /// This is the only info field with a non-zero start, so anything that reads it before it
        /// is updated gets 9.7 rather than 0.
        /// </summary>
        private float info_tst_voltage_f = 9.7f;
        private byte info_tst_mode = 0;
        private bool info_ap_active = false;
        private bool info_online = false;
        private bool info_online_received = false;

        private int info_fil_cnt_max = 0;

        private float info_tst_cr2_in_volt;
        private float info_tst_cr2_in_mcuvolt;
        private bool info_tst_cr2_on = false;

        /// <summary>
        /// The first five log values are 16-bit and the rest are single bytes, so any per-channel
        /// counter above 255 cannot be stored here as it is.
        /// </summary>
        private ushort info_log_CF = 0;
        private ushort info_log_SF = 0;
        private ushort info_log_So1F = 0;
        private ushort info_log_So2F = 0;
        private ushort info_log_SoSF = 0;

        private byte info_log_PwrF = 0;
        private byte info_log_WifiSig = 0;

        private byte info_log_Ch1MsgCnt = 0;
        private byte info_log_Ch2MsgCnt = 0;
        private byte info_log_Ch3MsgCnt = 0;
        private byte info_log_Ch4MsgCnt = 0;
        private byte info_log_SoIdx = 0;

        /// <summary>
        /// Both lists start empty rather than null, so items can be added and the lists enumerated
        /// without a null check.
        /// </summary>
        private List<Panel> sys_names_panels = new List<Panel>();
        private List<Label> sys_names_labels = new List<Label>();
        private int uart_read_sizes_idx = 0;
        private int com_open_tries = 0;
        private int scantickcounter = 0;

        private WifiDialogue wfd;

        private System.ComponentModel.IContainer components;
        private SerialPort uart;
        private System.Windows.Forms.Timer tmr_uart_answ_to;
        private System.Windows.Forms.Timer tmr_uart_received;
        private ComboBox cbx_com;
        private Label lb_d_dev;
        private Label lb_d_sn;
        private Button btn_rd;
        private TabControl tc_main;
        private TabPage tp_wifi;
        private TabPage tp_ip;
        private Label lb_def_mac;
        private GroupBox gbx_dns;
        private TextBox tb_dns2;
        private TextBox tb_dns1;
        private Label lb_dns2_t;
        private Label lb_dns1_t;
        private CheckBox chb_dhcp_dns;
        private GroupBox gbx_ip;
        private TextBox tb_gw;
        private TextBox tb_snm;
        private TextBox tb_ip;
        private Label lb_gw_t;
        private Label lb_snm_t;
        private Label lab_ip_t;
        private CheckBox chb_dhcp;
        private Label lb_def_mac_t;
        private TabPage tp_cms;
        private TabPage tp_as;
        private GroupBox gbx_r_ch1;
        private CheckBox chb_r_ch1_pstn_bckp;
        private TextBox tb_r_ch1_pass;
        private CheckBox chb_r_ch1_pass;
        private RadioButton rb_r_ch1_udp;
        private RadioButton rb_r_ch1_tcp;
        private Label lb_r_ch1_pass_t;
        private Label lb_r_ch1_trans_t;
        private Label lb_r_ch1_prot_t;
        private ComboBox cbx_r_ch1_prot;
        private CheckBox chb_r_ch1_use_sys_acc;
        private TextBox tb_r_ch1_acc;
        private TextBox tb_r_ch1_port;
        private TextBox tb_r_ch1_addr;
        private Label lb_r_ch1_acc_t;
        private Label lb_r_ch1_port_t;
        private Label lb_r_ch1_addr_t;
        private CheckBox chb_r_ch1_en;
        private GroupBox gbx_r_ch2;
        private CheckBox chb_r_ch2_ch1_bckp;
        private TextBox tb_r_ch2_pass;
        private CheckBox chb_r_ch2_pass;
        private RadioButton rb_r_ch2_udp;
        private RadioButton rb_r_ch2_tcp;
        private Label lb_r_ch2_pass_t;
        private Label lb_r_ch2_trans_t;
        private Label lb_r_ch2_prot_t;
        private ComboBox cbx_r_ch2_prot;
        private CheckBox chb_r_ch2_use_sys_acc;
        private TextBox tb_r_ch2_acc;
        private TextBox tb_r_ch2_port;
        private TextBox tb_r_ch2_addr;
        private Label lb_r_ch2_acc_t;
        private Label lb_r_ch2_port_t;
        private Label lb_r_ch2_addr_t;
        private CheckBox chb_r_ch2_en;
        private CheckBox chb_r_ch2_pstn_bckp;
        private GroupBox gbx_r_hb;
        private DateTimePicker dt_r_hb;
        private Label lb_r_hb_t;
        private CheckBox chb_r_hb_en;
        private GroupBox gbx_cid_f;
        private Button btn_cid_f_imp;
        private Button btn_cid_f_exp;
        private Button btn_cid_f_clr;
        private Label lb_cid_f;
        private Label lb_cid_f_t;
        private TextBox tb_r_hb_ccid;
        private CheckBox chb_r_hb_ccid;
        private GroupBox gbx_wifi;
        private ComboBox cbx_wifi_auth;
        private TextBox tb_wifi_pass;
        private TextBox tb_wifi_ssid;
        private Label lb_wifi_auth_t;
        private Label lb_wifi_pass_t;
        private Label lb_wifi_ssid_t;
        private CheckBox chb_wifi_pass_show;
        private GroupBox gbx_as;
        private Label lb_as_ping_t;
        private Label lb_as_save_sn_t;
        private Label lb_as_save_un_t;
        private Label lb_as_save_log_t;
        private Label lb_as_log_t;
        private Label lb_as_ee_t;
        private Label lb_as_mo_t;
        private CheckBox chb_as_save_sn;
        private CheckBox chb_as_save_un;
        private CheckBox chb_as_save_log;
        private ComboBox cbx_as_log;
        private CheckBox chb_as_ee;
        private ComboBox cbx_as_mo;
        private ComboBox cbx_as_tech;
        private ComboBox cbx_as_ping;
        private ComboBox cbx_as_PT;
        private TextBox tb_as_bi;
        private Label lb_as_tech_t;
        private Label lb_as_PT;
        private Label lb_as_bi_t;
        private Button btn_as_register;
        private RadioButton rb_mode_wifi;
        private RadioButton rb_mode_com;
        private Label lb_port_t;
        private Button btn_save;
        private ProgressBar pb_rw;
        private Label lb_cp_type_t;
        private ComboBox cbx_cp_type;
        private Button btn_serial_scan;
        private GroupBox gbx_wifi_scan;
        private Label lb_wifi_available_t;
        private ListBox lbx_wifi_scan;
        private Panel pnl_rs;
        private Panel pnl_wifi;
        private Button btn_wifiScan;
        private System.ComponentModel.BackgroundWorker bw_wifiScan;
        private Button btn_wifi_return_to_home;
        private System.ComponentModel.BackgroundWorker bw_waitForConnectionToWL800AP;
        private TabPage tp_names;
        private Panel pnl_o_n;
        private Label lb_pgms;
        private Label lb_users;
        private Panel pnl_u_n;
        private Label lb_timers;
        private Label lb_modules;
        private Label lb_partitions;
        private Label lb_zones;
        private Panel pnl_t_n;
        private Panel pnl_m_n;
        private Panel pnl_p_n;
        private Panel pnl_z_n;
        private Label lb_status;
        private Label lb_conn_meth_t;
        private Panel pnl_pdx_settings;
        private ComboBox cbx_pdx_baud;
        private Label lb_pdx_bud_t;
        private Label lb_pdx_panel_t;
        private Label lb_pdx_pc_pass_t;
        private Button btn_pdx_check_pc_pass;
        private TextBox tb_pdx_pc_pass;
        private Panel pnl_tcp_serv;
        private Label lb_usr_reg_allowed;
        private Button btn_allow_usr_reg;
        private CheckBox chb_tcp_control_en;
        private Label lb_tcp_control_en_t;
        private ComboBox cbx_pdx_cp_type;
        private Label lb_pdx_pc_pass_descr;
        private Label lb_pdx_sections_t;
        private Label lb_pdx_pc_pass_check;
        private Button btn_dafault_names;
        private TabPage tp_test;
        private Label lb_tst_voltage;
        private Button btn_tst_led;
        private Button btn_tst_dato;
        private Button btn_tst_out1;
        private Panel pnl_tst_i_clk;
        private Panel pnl_tst_i_dati;
        private Panel pnl_tst_i_mygt;
        private Panel pnl_tst_i_in2;
        private Panel pnl_tst_i_in1;
        private Panel pnl_tst_o_led;
        private Panel pnl_tst_o_dat;
        private Panel pnl_tst_o_out1;
        private Label lb_tst_t_volt;
        private Label lb_tst_t_clk;
        private Label lb_tst_t_dati;
        private Label lb_tst_t_mygt;
        private Label lb_tst_t_in2;
        private Label lb_tst_t_in1;
        private Label lb_tst_t_led;
        private Label lb_tst_t_dato;
        private Label lb_tst_t_out1;
        private Button btn_tst_stop;
        private Button btn_tst_start_manual;
        private Button btn_tst_start_auto;
        private Panel pnl_tst_off;
        private Panel pnl_tst_on_manual;
        private Panel pnl_tst_on_auto;
        private Button btn_tst_vltcal2;
        private Button btn_tst_vltcal1;
        private Button btn_tst_vltcal;
        private TextBox tb_tst_vltcal2;
        private TextBox tb_tst_vltcal1;
        private TextBox tb_tst_vltcal;
        private Button btn_set_default;
        private GroupBox gbx_tpl;
        private Button btn_tpl_load;
        private Button btn_tpl_save;
        private Button btn_direct_conn;
        private Button btn_tst_ap_off;
        private Label lb_tst_t_ap;
        private Button btn_tst_ap_on;
        private UsbLibrary.UsbHidPort usb;
        private Button btn_tst_cr2_out_deg;
        private Button btn_tst_cr2_out_bag;
        private Button btn_tst_cr2_out_komf;
        private Button button5;
        private Button btn_tst_cr2_out_gam;
        private Button btn_tst_cr2_out_dur;
        private Label lb_tst_cr2_volt;
        private Label label4;
        private Label lb_tst_cr2_in_lock;
        private Label lb_tst_cr2_in_unl;
        private Label lb_tst_cr2_name;
        private Panel pnl_tst_cr2_off;
        private Panel pnl_tst_cr2_on;
        private Button btn_tst_cr2_stop;
        private Button btn_tst_cr2_start;
        private Button btn_tst_cr2_out_deg_off;
        private Button btn_tst_cr2_out_bag_off;
        private Button btn_tst_cr2_out_komf_off;
        private Button button4;
        private Button btn_tst_cr2_out_gam_off;
        private Button btn_tst_cr2_out_dur_off;
        private System.Windows.Forms.Timer tmr_usb_scan;
        private TabPage tp_test_auto;
        private Button btn_tst_auto_stop;
        private Button btn_tst_auto_start;
        private RichTextBox rtb_test_auto;
        private CheckBox chb_show_inz;
        private TabPage tp_log;
        private CheckBox chb_log_pause;
        private Button btn_log_clear;
        private ListBox lbx_log;
        private Label lb_d_modem;
        private GroupBox gbx_log_stat;
        private Panel pnl_log_sf_factory;
        private Label lb_log_sf_factory_t;
        private Panel pnl_log_sf_time;
        private Label lb_log_sf_time_t;
        private Panel pnl_log_sf_servup;
        private Label lb_log_sf_servup_t;
        private Panel pnl_log_sf_apup;
        private Label lb_log_sf_apup_t;
        private Panel pnl_log_sf_wifireg;
        private Label lb_log_sf_wifireg_t;
        private Panel pnl_log_sf_wifien;
        private Label lb_log_sf_wifien_t;
        private Panel pnl_log_sf_edm;
        private Label lb_log_sf_edm_t;
        private Panel pnl_log_sf_configured;
        private Label lb_log_sf_configured_t;
        private Panel pnl_log_sf_present;
        private Label lb_log_sf_present_t;
        private GroupBox gbx_log_ctrl;
        private Panel pnl_log_cf_servstop;
        private Label lb_log_cf_servstop_t;
        private Panel pnl_log_cf_servgo;
        private Label lb_log_cf_servgo_t;
        private Panel pnl_log_cf_apstop;
        private Label lb_log_cf_apstop_t;
        private Panel pnl_log_cf_apgo;
        private Label lb_log_cf_apgo_t;
        private Panel pnl_log_cf_leaventw;
        private Label lb_log_cf_leaventw_t;
        private Panel pnl_log_cf_setntw;
        private Label lb_log_cf_setntw_t;
        private Panel pnl_log_cf_getntw;
        private Label lb_log_cf_getntw_t;
        private Panel pnl_log_cf_dbg;
        private Label lb_log_cf_dbg_t;
        private Panel pnl_log_cf_factory;
        private Label lb_log_cf_factory_t;
        private Panel pnl_log_cf_get;
        private Label lb_log_cf_get_t;
        private Panel pnl_log_cf_rst;
        private Label lb_log_cf_rst_t;
        private Panel pnl_log_cf_setup;
        private Label lb_log_cf_setup_t;
        private Label lb_log_wifisig;
        private Label lb_log_wifisig_t;
        private Label lb_log_ch3_msg_cnt;
        private Label lb_log_ch2_msg_cnt;
        private Label lb_log_ch1_msg_cnt;
        private Label lb_log_curr_so_idx;
        private Label lb_log_ch3_msg_cnt_t;
        private Label lb_log_ch2_msg_cnt_t;
        private Label lb_log_ch1_msg_cnt_t;
        private Label lb_log_curr_so_idx_t;
        private GroupBox gbx_log_ss;
        private Panel pnl_log_sos_checking;
        private Label lb_log_sos_checking_t;
        private Panel pnl_log_sos_connerr;
        private Label lb_log_sos_connerr_t;
        private Panel pnl_log_sos_connected;
        private Label lb_log_sos_connected_t;
        private Panel pnl_log_sos_created;
        private Label lb_log_sos_created_t;
        private Panel pnl_log_sos_tcp;
        private Label lb_log_sos_tcp_t;
        private Panel pnl_log_sos_ackonsend;
        private Label lb_log_sos_ackonsend_t;
        private Panel pnl_log_sos_send;
        private Label lb_log_sos_send_t;
        private Panel pnl_log_sos_disconn;
        private Label lb_log_sos_disconn_t;
        private Panel pnl_log_sos_connect;
        private Label lb_log_sos_connect_t;
        private GroupBox gbx_log_s2;
        private Panel pnl_log_so2_checking;
        private Label lb_log_so2_checking_t;
        private Panel pnl_log_so2_connerr;
        private Label lb_log_so2_connerr_t;
        private Panel pnl_log_so2_connected;
        private Label lb_log_so2_connected_t;
        private Panel pnl_log_so2_created;
        private Label lb_log_so2_created_t;
        private Panel pnl_log_so2_tcp;
        private Label lb_log_so2_tcp_t;
        private Panel pnl_log_so2_ackonsend;
        private Label lb_log_so2_ackonsend_t;
        private Panel pnl_log_so2_send;
        private Label lb_log_so2_send_t;
        private Panel pnl_log_so2_disconn;
        private Label lb_log_so2_disconn_t;
        private Panel pnl_log_so2_connect;
        private Label lb_log_so2_connect_t;
        private GroupBox gbx_log_s1;
        private Panel pnl_log_so1_checking;
        private Label lb_log_so1_checking_t;
        private Panel pnl_log_so1_connerr;
        private Label lb_log_so1_connerr_t;
        private Panel pnl_log_so1_connected;
        private Label lb_log_so1_connected_t;
        private Panel pnl_log_so1_created;
        private Label lb_log_so1_created_t;
        private Panel pnl_log_so1_tcp;
        private Label lb_log_so1_tcp_t;
        private Panel pnl_log_so1_ackonsend;
        private Label lb_log_so1_ackonsend_t;
        private Panel pnl_log_so1_send;
        private Label lb_log_so1_send_t;
        private Panel pnl_log_so1_disconn;
        private Label lb_log_so1_disconn_t;
        private Panel pnl_log_so1_connect;
        private Label lb_log_so1_connect_t;
        private Panel pnl_log_pf_on;
        private Label lb_log_pf_on_t;
        private Panel pnl_log_pf_en;
        private Label lb_log_pf_en_t;
        private Button btn_tst_com_close;
        private Label lb_tst_t_com;
        private Button btn_tst_com_open;
        private Label lb_d_online;
        private GroupBox gbx_gamyba;
        private Button btn_test_auto_print;
        private TextBox tb_console_tst;
        private Button btn_test_auto_devinfo;
        private RichTextBox rtb_test_auto_devinfo;
        private Label lb_test_auto_operator_t;
        private ComboBox cbx_test_auto_operator;
        private Button btn_test_auto_un_select;
        private CheckedListBox chbl_test_auto_uzsakymai;
        private CheckBox chb_test_auto_lokaliai;
        private CheckBox chb_test_auto_all_uzsak;
        private RichTextBox rtb_test_auto_db_err;
        private Button btn_tst_auto_print_err;
        private Panel pnl_dsc_settings;
        private Label lb_dsc_sett_pinarm_t;
        private Label lb_dsc_sett_quickarm_t;
        private RadioButton rb_dsc_sett_pinarm;
        private RadioButton rb_dsc_sett_quickarm;
        private TabPage tp_io;
        private Label lb_secolink_io;
        private Panel pnl_tst_info_received;
        private Label lb_info_rx_cnt;
        private Label lb_info_rq_cnt;
        /// <summary>
        /// These two timers are public, unlike the other controls, so code outside the form can
        /// start, stop or retune them directly.
        /// </summary>
        public System.Windows.Forms.Timer tmr_scan;
        public System.Windows.Forms.Timer tmr_test;
        private CheckBox chb_log_timupd;
        private CheckBox chb_log_at;
        private CheckBox chb_log_zh;
        private CheckBox chb_log_dat;
        private CheckBox chb_log_mf;
        private TabPage tp_remote;
        private GroupBox gb_rs;
        private DateTimePicker dt_rs_ping;
        private Label label3;
        private TextBox tb_rs_port;
        private Label label2;
        private CheckBox chb_rs_stay;
        private CheckBox chb_rs_ev;
        private TextBox tb_rs_pass;
        private CheckBox chb_rs_enc;
        private Label label1;
        private TextBox tb_rs_acc;
        private TextBox tb_rs_addr;
        private Label label5;
        private Label label7;
        private CheckBox chb_rs_en;
        private Label lb_log_ch4_msg_cnt;
        private Label label8;
        private Button btn_dbg;
        private Label lb_no_netw;
        private CheckBox chb_autoread;
        private LinkLabel link_logs;
        private TextBox tb_log_search;
        private ImageList imageList1;

        /// <summary>
        /// The three mode commands share the prefix "0600 0000" and differ only in the last byte:
        /// 00 here, 01 for the automatic start and 02 for the manual start.
        /// </summary>
        private void btn_tst_stop_Click(object sender, EventArgs e)
        {
            SendCmd(new string[] { "0600 0000 00" });
        }

        private void btn_tst_start_auto_Click(object sender, EventArgs e)
        {
            // As in every handler here, the single command is wrapped in a one-element array
            // because SendCmd takes an array of command strings.
            SendCmd(new string[] { "0600 0000 01" });
        }

        private void btn_tst_start_manual_Click(object sender, EventArgs e)
        {
            SendCmd(new string[] { "0600 0000 02" });
        }

        /// <summary>
        /// Toggles the first output. info_tst_outs[0] holds its last known state, so true sends the
        /// value 00 and false sends 01. The third field carries the output index: 0000 here, 0001
        /// and 0002 in the next two handlers. This handler does not change info_tst_outs, so two
        /// presses before the state is refreshed send the same value twice.
        /// </summary>
        private void btn_tst_out1_Click(object sender, EventArgs e)
        {
            if (info_tst_outs[0])
            {
                SendCmd(new string[] { "0600 0001 0000 0000 00" });
            }
            else
            {
                SendCmd(new string[] { "0600 0001 0000 0000 01" });
            }
        }

        /// <summary>
        /// Same toggle pattern for output index 0001, chosen from info_tst_outs[1].
        /// </summary>
        private void btn_tst_dato_Click(object sender, EventArgs e)
        {
            if (info_tst_outs[1])
            {
                SendCmd(new string[] { "0600 0001 0001 0000 00" });
            }
            else
            {
                SendCmd(new string[] { "0600 0001 0001 0000 01" });
            }
        }

        /// <summary>
        /// Same toggle for index 0002, reading info_tst_outs[2]. The array therefore needs at least
        /// three elements, or this press throws IndexOutOfRangeException.
        /// </summary>
        private void btn_tst_led_Click(object sender, EventArgs e)
        {
            if (info_tst_outs[2])
            {
                SendCmd(new string[] { "0600 0001 0002 0000 00" });
            }
            else
            {
                SendCmd(new string[] { "0600 0001 0002 0000 01" });
            }
        }

        /// <summary>
        /// Turns a reading typed as whole and tenth parts, such as "12,0", into a count of tenths
        /// formatted as two hex digits. It returns null after showing the format message when the
        /// input is wrong. Callers treat null as "already reported" and send nothing.
        /// </summary>
        private string voltage_calibration_cmd_append(string input)
        {
            // A comma is the only separator accepted, so "12,0" splits into "12" and "0". "12.0"
            // gives one part and "12,0,1" gives three, and both are rejected below.
            string[] tmp = input.Split(',');
            if (tmp.Length != 2)
            {
                MessageBox.Show("Enter current voltage in format: 12,0");
                return null;
            }
            byte v = 0;
            try
            {
                // The sum is computed as an int and then cast to a byte. For "9,7" that is 9*10+7
                // = 97 and for "12,0" it is 120. Convert.ToByte throws FormatException for empty
                // or non-digit text and OverflowException for a part above 255. The catch turns
                // both into the same format message.
                v = (byte)(Convert.ToByte(tmp[0]) * 10 + Convert.ToByte(tmp[1]));
            }
            catch
            {
                MessageBox.Show("Enter current voltage in format: 12,0");
                return null;
            }
            // X2 gives exactly two uppercase hex digits for any byte: 120 becomes "78", 97 becomes
            // "61" and 5 becomes "05".
            return v.ToString("X2");
        }

        /// <summary>
        /// The calibration commands put the channel in the third field: 0000 here, with the byte
        /// from tb_tst_vltcal appended. Entering "12,0" sends "0600 0003 0000 78". A null result
        /// means the user has already been told the input was bad, so the handler returns without
        /// sending.
        /// </summary>
        private void btn_tst_vltcal_Click(object sender, EventArgs e)
        {
            string cmd = "0600 0003 0000 ";
            string v = voltage_calibration_cmd_append(tb_tst_vltcal.Text);
            if (v == null) return;
            cmd += v;
            SendCmd(new string[] { cmd });
        }

        /// <summary>
        /// Same calibration flow for channel 0001, read from tb_tst_vltcal1. "9,7" sends "0600 0003
        /// 0001 61".
        /// </summary>
        private void btn_tst_vltcal1_Click(object sender, EventArgs e)
        {
            string cmd = "0600 0003 0001 ";
            string v = voltage_calibration_cmd_append(tb_tst_vltcal1.Text);
            if (v == null) return;
            cmd += v;
            SendCmd(new string[] { cmd });
        }

        /// <summary>
        /// Same calibration flow for channel 0002, read from tb_tst_vltcal2.
        /// </summary>
        private void btn_tst_vltcal2_Click(object sender, EventArgs e)
        {
            string cmd = "0600 0003 0002 ";
            string v = voltage_calibration_cmd_append(tb_tst_vltcal2.Text);
            if (v == null) return;
            cmd += v;
            SendCmd(new string[] { cmd });
        }

        /// <summary>
        /// The on and off commands share the prefix "0600 0006" and end in 01 here and 00 in the
        /// next handler. Unlike the output toggles, no cached state is read, so each button always
        /// sends its own fixed value.
        /// </summary>
        private void btn_tst_ap_on_Click(object sender, EventArgs e)
        {
            SendCmd(new string[] { "0600 0006 01" });
        }

        private void btn_tst_ap_off_Click(object sender, EventArgs e)
        {
            SendCmd(new string[] { "0600 0006 00" });
        }

        /// <summary>
        /// The arrival of a device that is not the specified one triggers no action.
        /// </summary>
        void usb_OnDeviceArrived(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// When raised off the UI thread, this re-invokes itself through Invoke, which blocks until
        /// the UI thread has run it. On the UI thread InvokeRequired is false, so the method
        /// returns with no further work.
        /// </summary>
        void usb_OnDeviceRemoved(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler(usb_OnDeviceRemoved), new object[] { sender, e });
            }
        }
        /// <summary>
        /// Runs when the specified USB HID device appears. It does nothing unless the device
        /// reports a product string.
        /// </summary>
        void usb_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
            // With a null product string, no report is sent, no name is stored and tmr_usb_scan
            // keeps its previous state.
            if (usb.Product_String != null)
            {
                // This fixed two-byte report goes to the device through WR_USB before the name is
                // recorded and the timer is enabled.
                byte[] rep = new byte[] { 0x40, 0x34 };
                WR_USB(rep);

                // Joins the product and serial with two spaces and "SN:". A product "ABC" with
                // serial "123" gives "ABC  SN:123".
                this.info_tst_cr2_name = usb.Product_String + "  SN:" + usb.SerialNumber_String;

                // The scan timer is switched on only here, after a device with a product string
                // has arrived and the report has been written.
                tmr_usb_scan.Enabled = true;
            }
        }
    }
}
