/*
 * Runs the settings loader's device workflow over either a serial port or the Wi-Fi IP interface.
 * A periodic timer tick recomputes which buttons are enabled from the shared gc_reading,
 * gc_writing and gc_dev_connected flags. The same tick polls the device for info and clears cached
 * device info when the link drops. Reading, saving, template loading and command sending all pack
 * usep_field lists into chunks sized from info_prt_max_size. Each of these sends only the first
 * chunk and leaves the rest queued in usep_sett_wr_bytes. Wi-Fi scanning and connecting run on
 * BackgroundWorkers driven by a WifiDialogue whose OK, cancel and retry callbacks start, stop or
 * repeat those workers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Media;

using System.Windows.Forms;
using System.Management;

using Newtonsoft.Json;

using UsbLibrary;
using System.Windows.Input;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Ports;
using System.Runtime.Serialization.Json;
using ManagedWifi;
using System.Net.NetworkInformation;
using System.Data.SqlTypes;
using System.Security.Policy;

namespace WL800_Loader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Called on every timer tick, so any Enabled or Text value set elsewhere is overwritten on
        /// the next tick by the rules below. Handlers that disable buttons themselves only take
        /// effect until this tick recomputes them from the flags.
        /// </summary>
        private void tmr_scan_Tick(object sender, EventArgs e)
        {
            btn_rd.Enabled = (gc_reading == false) && (gc_writing == false) && (gc_dev_connected == true);
            // Save and the related buttons need settings already read and a known part size. With
            // info_prt_max_size at 0, the chunk limit passed to GetDataFromFields would be 0 - 9 =
            // -9.
            btn_save.Enabled = (gc_reading == false) && (gc_writing == false) && gc_dev_connected && (usep_sett.Count != 0) && (info_prt_max_size != 0);
            btn_set_default.Enabled = (gc_reading == false) && (gc_writing == false) && gc_dev_connected && (usep_sett.Count != 0) && (info_prt_max_size != 0);

            btn_tpl_load.Enabled = (gc_reading == false) && (gc_writing == false) && gc_dev_connected && (usep_sett.Count != 0) && (info_prt_max_size != 0);
            btn_tpl_save.Enabled = (gc_reading == false) && (gc_writing == false) && gc_dev_connected && (usep_sett.Count != 0) && (info_prt_max_size != 0);
            

            // Shown only when online info has arrived and the device is connected, and always
            // hidden in test mode.
            lb_d_online.Visible = info_online_received & gc_dev_connected && !c.gc_test_mode;

            // Clearing and exporting filter entries need a loaded filter list. Importing only
            // needs a connection.
            btn_cid_f_clr.Enabled = gc_dev_connected && (usep_sett_fil.Count != 0);
            btn_cid_f_exp.Enabled = gc_dev_connected && (usep_sett_fil.Count != 0);
            btn_cid_f_imp.Enabled = gc_dev_connected;

            // Only ever disables the scan button; when gc_no_wifi is false this tick leaves the
            // button's state as it was.
            if (c.gc_no_wifi)
                btn_wifiScan.Enabled = false;

            // Depends on btn_save.Enabled having been computed earlier in this tick, so these
            // lines must stay in this order.
            btn_pdx_check_pc_pass.Enabled = btn_save.Enabled && (rb_mode_wifi.Checked);

            // Cleared on each tick; the reading branches below set it again, so the "Receiving.."
            // text remains only while a read is in progress.
            lb_status.Text = "";

            lb_pdx_pc_pass_check.Visible = (rb_mode_wifi.Checked && gc_dev_connected);

            // Resets cached device info while disconnected. The zero part size keeps the save
            // buttons disabled, and gc_read_when_dev_connected re-arms the automatic read for the
            // next connection.
            if (!gc_dev_connected)
            {
                lb_d_dev.Text = "Device is not connected";
                lb_d_sn.Text = "";
                lb_d_modem.Text = "";
                info_prt_max_size = 0;
                gc_read_when_dev_connected = true;
                gc_dev_info_received = false;
                info_online_received = false;
                info_fil_cnt_max = 0;
                gc_info_requested_cnt = 0;
                gc_info_received_cnt = 0;
            }

            // Auto-read fires once per connection. The flag is cleared before the read starts, so
            // later ticks skip this block until a disconnect sets the flag again.
            if ((gc_dev_connected == true) && (gc_read_when_dev_connected == true) && (gc_dev_info_received == true))
            {
                gc_read_when_dev_connected = false;
                if (!c.gc_test_mode)
                {
                    if (chb_autoread.Checked)
                        btn_rd_Click(sender, e);
                }
            }

            if (rb_mode_com.Checked == true)
            {
                #region mode COM
                if (uart.IsOpen == true) //PORT IS OPEN!!
                {
                    gc_uart_open = true;
                    // Polling is skipped during a read or write so poll packets do not interleave
                    // with a transfer.
                    if (!gc_reading && !gc_writing)
                    {
                        // When connected, sends a code 10 packet whose payload holds every id from
                        // Getinfotypes appended as an empty field. Otherwise it sends a code 3
                        // packet with no payload.
                        if ((gc_dev_connected == true) )
                        {
                            byte[] req = new byte[0];
                            foreach (UInt16 i in Getinfotypes)
                            {
                                req = data_field.Apend(req, i, null);
                            }
                            byte[] data = UP.getRqPacket(new List<u_pack>() { new u_pack(10, req, 0, req.Length) });
                            MyUartSend(data, 0, data.Length);
                        }
                        else
                        {
                            byte[] data = UP.getRqPacket(new List<u_pack>() { new u_pack(3, null, 0, 0) });
                            MyUartSend(data, 0, data.Length);
                        }
                        // Counts polls sent. This method never resets it; if it is not reset
                        // between ticks, the third poll (value 3 > 2) marks the device
                        // disconnected.
                        gc_conn_try++;
                        if (gc_conn_try > 2)
                            gc_dev_connected = false;
                    }
                    if (gc_reading)
                    {
                        lb_status.Text = "Receiving..";
                    }
                }
                else
                {
                    // gc_uart_open holds the port state from the previous tick, so the serial port
                    // rescan runs only on the open-to-closed transition and not on every tick
                    // while the port stays closed.
                    if (gc_uart_open == true)
                        ScanForSerialPorts();

                    gc_uart_open = false;
                }
                #endregion
            }
            if (rb_mode_wifi.Checked == true)
            {
                #region mode WIFI
                // Switching to Wi-Fi closes the serial port so only one transport is active,
                // except in test mode.
                if (uart.IsOpen && !c.gc_test_mode)
                    uart.Close();

                if ((c.MyIpIf.ready == true) && (gc_reading == false) && (gc_writing == false))
                {
                    // Info is requested on every fifth idle tick (counter 5, 10, 15...), or on
                    // every tick in test mode or with the log tab shown. A successful connection
                    // sets the counter to 4, so the next tick reaches 5 and asks for info at once.
                    scantickcounter++;
                    if ((scantickcounter % 5 == 0) || c.gc_test_mode || c.gc_show_log_tab)
                    {
                        // The request counter advances only when GetInfo reports the request as
                        // sent. The test panel colour is reset to WhiteSmoke on each attempt.
                        if (c.MyIpIf.GetInfo(Getinfotypes))
                        {
                            gc_info_requested_cnt++;
                        }
                        pnl_tst_info_received.BackColor = Color.WhiteSmoke;
                        lb_info_rq_cnt.Text = gc_info_requested_cnt.ToString();
                    }
                }
                // In Wi-Fi mode the connection state is copied from the IP interface on every
                // tick. In COM mode it is set false by the poll counter instead.
                gc_dev_connected = c.MyIpIf.connected;                

                if (gc_reading)
                {
                    lb_status.Text = "Receiving..     (part: " + c.MyIpIf.PartsReceived.ToString() + ")";
                }
                #endregion
            }
        }

        /// <summary>
        /// Starts a full settings read. The per-part type list and the read-size table are cleared
        /// first so data from a previous read does not mix into this one.
        /// </summary>
        private void btn_rd_Click(object sender, EventArgs e)
        {
            usep_types_prt.Clear();
            uart_read_sizes_idx = 0;
            for (int i = 0; i < uart_read_sizes.Length; i++)
                uart_read_sizes[i] = 0;

            if (rb_mode_com.Checked == true)
            {
            #region mode COM
                // With the port closed nothing happens and gc_reading stays false. Buttons are
                // disabled here at once instead of waiting for the next tick, and the progress bar
                // uses marquee style while reading.
                if (uart.IsOpen) //PORT IS OPEN!!
                {
                    btn_rd.Enabled = false;
                    btn_save.Enabled = false;
                    btn_set_default.Enabled = false;
                    btn_tpl_load.Enabled = false;
                    btn_tpl_save.Enabled = false;
                    gc_reading = true;
                    pb_rw.Value = 0;
                    pb_rw.Style = ProgressBarStyle.Marquee;
                    // Uses the same packet code 10 as the info poll in the tick handler, but with
                    // no payload.
                    byte[] data = UP.getRqPacket(new List<u_pack>() { new u_pack(10, null, 0, 0) });
                    MyUartSend(data, 0, data.Length);
                }
            #endregion
            }

            if (rb_mode_wifi.Checked == true)
            {
            #region mode WIFI
                if (c.MyIpIf.ready)
                {
                    btn_rd.Enabled = false;
                    btn_save.Enabled = false;
                    btn_set_default.Enabled = false;
                    btn_tpl_load.Enabled = false;
                    btn_tpl_save.Enabled = false;
                    gc_reading = true;
                    pb_rw.Value = 0;
                    pb_rw.Style = ProgressBarStyle.Marquee;
                    // The Wi-Fi read only starts when the IP interface is ready; otherwise the
                    // click does nothing.
                    c.MyIpIf.GetAllSettings();
                }
            #endregion
            }
        }

        bool SendSettings(byte[] set)
        {
            // Uses a 2000 ms timeout.
            return SendSettings(set, 2000);
        }

        /// <summary>
        /// Returns true in COM mode as soon as the packet is passed to MyUartSend. In Wi-Fi mode it
        /// returns false when the interface is not ready, and false when neither mode is selected.
        /// Callers remove a chunk from the queue only on true.
        /// </summary>
        bool SendSettings(byte[] set, int to)
        {
            if (rb_mode_com.Checked == true)
            {
            #region mode COM
                // Settings data travels inside a code 12 packet.
                byte[] data = UP.getRqPacket(new List<u_pack>() { new u_pack(12, set, 0, set.Length) });
                MyUartSend(data, 0, data.Length, to);
                return true;
            #endregion
            }

            if (rb_mode_wifi.Checked == true)
            {
            #region mode WIFI
                if (c.MyIpIf.ready)
                {
                    c.MyIpIf.SetSettings(set);
                    return true;
                }
                else
                    return false;
            #endregion
            }
            return false;
        }

        #region Data Tab

        private void btn_save_Click(object sender, EventArgs e)
        {
            // Device info must have been received because it supplies info_prt_max_size, which
            // sets the chunk size below.
            if (validate() && gc_dev_info_received == true)
	        {
                pb_rw.Value = 0;
                usep_sett_wr.Clear();

                List<object> write_data = new List<object>();
                // Each SettToIFLink appends its fields to write_data. The next loop casts every
                // item to usep_field, so links must only add that type.
                foreach (SettToIFLink l in link)
                {
                    l.GetData(ref write_data, false);
                }
                foreach (usep_field f in write_data)
                {
                    usep_sett_wr.Add(f);
                } 

                // Filter fields are cloned so the list being written shares no field objects with
                // usep_sett_fil.
                List<usep_field> usep_sett_fil_cp = new List<usep_field>();
                foreach (usep_field f in usep_sett_fil)
                {
                    usep_sett_fil_cp.Add(f.Clone());
                }
                usep_sett_wr.AddRange(usep_sett_fil_cp);

                usep_sett_wr_bytes.Clear();
                // Splits the fields into byte chunks with a limit of the part size minus 9; for
                // example, info_prt_max_size 256 passes 247.
                usep_sett_wr_bytes = USEP.GetDataFromFields(usep_sett_wr, info_prt_max_size - 9);


                if (usep_sett_wr_bytes.Count != 0)
                {
                    pb_rw.Style = ProgressBarStyle.Blocks;
                    gc_writing = true;
                    btn_rd.Enabled = false;
                    btn_save.Enabled = false;
                    btn_set_default.Enabled = false;
                    btn_tpl_load.Enabled = false;
                    btn_tpl_save.Enabled = false;
                    // gc_writing_prts keeps the total part count. Only the first chunk is sent
                    // here; if SendSettings fails, that chunk stays at index 0 of the queue.
                    gc_writing_prts = usep_sett_wr_bytes.Count;

                    if(SendSettings(usep_sett_wr_bytes[0]))
                    usep_sett_wr_bytes.RemoveAt(0);
                }
	        }                
        }

        /// <summary>
        /// The two DHCP boxes mirror each other. Setting the other box fires its handler, which
        /// writes back the same value, and since CheckedChanged only fires on a real change the
        /// pair does not loop.
        /// </summary>
        private void chb_dhcp_CheckedChanged(object sender, EventArgs e)
        {
            gbx_ip.Enabled = !chb_dhcp.Checked;
            chb_dhcp_dns.Checked = chb_dhcp.Checked;
        }

        private void chb_dhcp_dns_CheckedChanged(object sender, EventArgs e)
        {
            gbx_dns.Enabled = !chb_dhcp_dns.Checked;
            chb_dhcp.Checked = chb_dhcp_dns.Checked;
        }

        /// <summary>
        /// The heartbeat is unchecked whenever both channels are disabled, because it has no
        /// channel to use.
        /// </summary>
        private void chb_r_ch1_en_CheckedChanged(object sender, EventArgs e)
        {
            gbx_r_ch1.Enabled = chb_r_ch1_en.Checked;
            if (!chb_r_ch1_en.Checked && !chb_r_ch2_en.Checked)
                chb_r_hb_en.Checked = false;
        }

        private void chb_r_ch2_en_CheckedChanged(object sender, EventArgs e)
        {
            gbx_r_ch2.Enabled = chb_r_ch2_en.Checked;
            if (!chb_r_ch1_en.Checked && !chb_r_ch2_en.Checked)
                chb_r_hb_en.Checked = false;
        }

        private void chb_r_ch1_use_sys_acc_CheckedChanged(object sender, EventArgs e)
        {
            tb_r_ch1_acc.Enabled = !chb_r_ch1_use_sys_acc.Checked;      
        }

        private void chb_r_ch2_use_sys_acc_CheckedChanged(object sender, EventArgs e)
        {
            tb_r_ch2_acc.Enabled = !chb_r_ch2_use_sys_acc.Checked; 
        }

        private void chb_r_ch1_pass_CheckedChanged(object sender, EventArgs e)
        {
            tb_r_ch1_pass.Enabled = chb_r_ch1_pass.Checked;
        }

        private void chb_r_ch2_pass_CheckedChanged(object sender, EventArgs e)
        {
            tb_r_ch2_pass.Enabled = chb_r_ch2_pass.Checked;
        }   

        /// <summary>
        /// Also unchecks itself if both channels are off, so the heartbeat cannot be turned on
        /// without a channel.
        /// </summary>
        private void chb_hb_en_CheckedChanged(object sender, EventArgs e)
        {
            gbx_r_hb.Enabled = chb_r_hb_en.Checked;
            if (!chb_r_ch1_en.Checked && !chb_r_ch2_en.Checked)
                chb_r_hb_en.Checked = false;
        }

        private void chb_r_hb_ccid_CheckedChanged(object sender, EventArgs e)
        {
            tb_r_hb_ccid.Enabled = chb_r_hb_ccid.Checked;
        }
        #endregion

        #region Communication Tab

        /// <summary>
        /// Shows or hides the TCP/UDP choice and the password controls to match the selected
        /// protocol entry. A selection outside the protocols array, including -1, leaves the
        /// controls unchanged.
        /// </summary>
        private void protocols_IF_setup(ComboBox cbx, RadioButton rb_tcp, RadioButton rb_udp, CheckBox chb_p, TextBox tb_p)
        {
            if ((cbx.SelectedIndex >= 0) && (cbx.SelectedIndex < protocols.Length))
            {
                CMSProtocol cp = protocols[cbx.SelectedIndex];
                rb_tcp.Visible = cp.tcp;
                rb_udp.Visible = cp.udp;
                // Each protocol entry carries its own horizontal position for the UDP button.
                rb_udp.Location = new Point(cp.udpx, rb_udp.Location.Y);
                chb_p.Visible = cp.pass;
                tb_p.Visible = cp.pass;
                chb_p.Enabled = cp.pass;
                tb_p.Enabled = cp.pass && chb_p.Checked;
                // Forces the only transport the protocol supports. If neither is supported, both
                // assignments run in turn and the last one checks rb_udp.
                if (!cp.udp)
                    rb_tcp.Checked = true;
                if (!cp.tcp)
                    rb_udp.Checked = true;
                // When both transports are allowed and neither is checked, TCP becomes the
                // default.
                if (!(rb_tcp.Checked || rb_udp.Checked))
                    rb_tcp.Checked = true;
            }
        }

        private void cbx_r_ch1_prot_SelectedIndexChanged(object sender, EventArgs e)
        {
            protocols_IF_setup(sender as ComboBox, rb_r_ch1_tcp, rb_r_ch1_udp, chb_r_ch1_pass, tb_r_ch1_pass);            
        }

        private void cbx_r_ch2_prot_SelectedIndexChanged(object sender, EventArgs e)
        {
            protocols_IF_setup(sender as ComboBox, rb_r_ch2_tcp, rb_r_ch2_udp, chb_r_ch2_pass, tb_r_ch2_pass);
        }

        private void chb_wifi_pass_show_CheckedChanged(object sender, EventArgs e)
        {
            // A PasswordChar of 0 shows the text in plain form; '*' masks it.
            if ((sender as CheckBox).Checked)
                tb_wifi_pass.PasswordChar = (char)0;
            else
                tb_wifi_pass.PasswordChar = '*';
        }

        /// <summary>
        /// The password controls appear only for authentication entries after index 0; index 0 and
        /// no selection (-1) hide them.
        /// </summary>
        private void cbx_wifi_auth_SelectedIndexChanged(object sender, EventArgs e)
        {
            tb_wifi_pass.Visible = cbx_wifi_auth.SelectedIndex > 0;
            tb_wifi_pass.Enabled = cbx_wifi_auth.SelectedIndex > 0;
            chb_wifi_pass_show.Visible = cbx_wifi_auth.SelectedIndex > 0;
            lb_wifi_pass_t.Visible = cbx_wifi_auth.SelectedIndex > 0;
        }
        #endregion

        #region Advanced Tab

        /// <summary>
        /// Checking this locks the log selector and moves it back to its first entry. The try block
        /// covers an empty list, where setting SelectedIndex to 0 throws.
        /// </summary>
        private void chb_as_ee_CheckedChanged(object sender, EventArgs e)
        {
            if ((sender as CheckBox).Checked)
            {
                cbx_as_log.Enabled = false;
                try { cbx_as_log.SelectedIndex = 0; }
                catch { }
            }
            else
                cbx_as_log.Enabled = true;
        }

        private void chb_tcp_control_en_CheckedChanged(object sender, EventArgs e)
        {
            pnl_tcp_serv.Visible = (sender as CheckBox).Checked;
        }

        private void btn_serial_scan_Click(object sender, EventArgs e)
        {
            ScanForSerialPorts();
        }

        #endregion

        /// <summary>
        /// Unchecking UDP checks TCP, so one transport in the pair is always selected.
        /// </summary>
        private void rb_r_ch1_udp_CheckedChanged(object sender, EventArgs e)
        {
            if (!rb_r_ch1_udp.Checked)
                rb_r_ch1_tcp.Checked = true;
        }

        private void rb_r_ch2_udp_CheckedChanged(object sender, EventArgs e)
        {
            if (!rb_r_ch2_udp.Checked)
                rb_r_ch2_tcp.Checked = true;
        }

        /// <summary>
        /// Each list item is fixed-width text whose first 32 characters hold the padded SSID;
        /// Substring throws on an item shorter than 32 characters. Authentication is reset to -1
        /// and then chosen by keyword. "Open" is tested first and maps to 0, WPA or PSK to 1, EAP
        /// to 3, and no match leaves nothing selected.
        /// </summary>
        private void lbx_wifi_scan_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (lbx_wifi_scan.SelectedItem != null)
            {
                string s = lbx_wifi_scan.SelectedItem.ToString();

                string ssid = s.Substring(0, 32).Trim();
                tb_wifi_ssid.Text = ssid;
                tb_wifi_pass.Text = "";
                cbx_wifi_auth.SelectedIndex = -1;

                if (s.Contains("Open"))
                {
                    cbx_wifi_auth.SelectedIndex = 0;
                }
                else if (s.Contains("WPA") || s.Contains("PSK"))
                {
                    cbx_wifi_auth.SelectedIndex = 1;
                }
                else if (s.Contains("EAP"))
                {
                    cbx_wifi_auth.SelectedIndex = 3;
                }
            }
        }

        private void rb_mode_wifi_CheckedChanged(object sender, EventArgs e)
        {
            // In test mode the Wi-Fi panel stays hidden even when Wi-Fi mode is chosen.
            if (rb_mode_wifi.Checked)
            {
                if(!c.gc_test_mode)
                pnl_wifi.Visible = true;
            }
            else
                pnl_wifi.Visible = false;
        }

        private void rb_mode_com_CheckedChanged(object sender, EventArgs e)
        {
            if (rb_mode_com.Checked)
            {
                if (!c.gc_test_mode)
                    pnl_rs.Visible = true;
                // Re-runs the port selection handler so the chosen COM port is applied when
                // switching to serial mode.
                cbx_com_SelectedIndexChanged(sender, e);
            }
            else
                pnl_rs.Visible = false;
        }

        #region WifiD
        /// <summary>
        /// rez is the chosen row index, which matches c.wifis because the dialogue list is built in
        /// that same order. Convert.ToInt32 throws on non-numeric text, and an index past the end
        /// is ignored. The argument order (network, IP, port) is the order the worker unpacks.
        /// </summary>
        void wfd_ok(string rez)
        {
            int selidx = Convert.ToInt32(rez);
            if (selidx >= c.wifis.Count) return;
            WifiNetwork selected = c.wifis[selidx];
            c.selectedWl800 = selected;
            List<object> args = new List<object>();
            args.Add(c.selectedWl800);
            args.Add(null);            
            args.Add(c.gc_port);
            bw_waitForConnectionToWL800AP.RunWorkerAsync(args);
        }

        /// <summary>
        /// Undoes a scan or connect in progress and reconnects the PC to the network it was on
        /// before, if one is recorded.
        /// </summary>
        void wfd_cancel()
        {
            btn_wifiScan.Enabled = true;
            btn_direct_conn.Enabled = true;
            if (bw_wifiScan.IsBusy)
                bw_wifiScan.CancelAsync();
            if (bw_waitForConnectionToWL800AP.IsBusy)
                bw_waitForConnectionToWL800AP.CancelAsync();
            c.MyIpIf.Disconnect();

            if (c.lastConnected != null)
                c.WifiConnect(c.lastConnected);
        }

        /// <summary>
        /// Scans again if no network has been picked yet; otherwise it retries the connection to
        /// the network already selected.
        /// </summary>
        void wfd_retry()
        {
            wfd.ShowRetry(false);
            c.MyIpIf.Disconnect();
            if (c.selectedWl800 == null)
            {
                wfd.ShowCustomLabel("Searching..");
                bw_wifiScan.RunWorkerAsync();
            }
            else
            {
                List<object> args = new List<object>();
                args.Add(c.selectedWl800);
                args.Add(null);
                args.Add(c.gc_port);
                bw_waitForConnectionToWL800AP.RunWorkerAsync(args);
            }
        }

        /// <summary>
        /// A new dialogue with fresh callbacks is created on each click. The scan and
        /// direct-connect buttons stay disabled until a callback or a finished connection enables
        /// them again.
        /// </summary>
        private void btn_wifiScan_Click(object sender, EventArgs e)
        {
            wfd = new WifiDialogue();
            wfd.OKCallback += new WifiDialogue.OkEventHandler(wfd_ok);
            wfd.CancelCallback += new WifiDialogue.CancelkEventHandler(wfd_cancel);        
            wfd.RetryCallback += new WifiDialogue.RetryEventHandler(wfd_retry);

            wfd.ShowRetry(false);
            wfd.ShowCustomLabel("Searching..");
            wfd.Show(this);
            btn_wifiScan.Enabled = false;
            btn_direct_conn.Enabled = false;
            bw_wifiScan.RunWorkerAsync();
        }

        /// <summary>
        /// The typed IP is stored in the settings for next time. The network slot is null, so the
        /// worker connects by IP only.
        /// </summary>
        void wfd_ok_dc(string rez)
        {
            c.gc_ip_addr_dc = rez;
            c.SaveSetting("IP_ADDR_DIRECT:", c.gc_ip_addr_dc);
            List<object> args = new List<object>();
            args.Add(null);
            args.Add(c.gc_ip_addr_dc);
            args.Add(c.gc_port);
            bw_waitForConnectionToWL800AP.RunWorkerAsync(args);
        }

        void wfd_cancel_dc()
        {
            btn_wifiScan.Enabled = true;
            btn_direct_conn.Enabled = true;
            if (bw_waitForConnectionToWL800AP.IsBusy)
                bw_waitForConnectionToWL800AP.CancelAsync();
            c.MyIpIf.Disconnect();    
        }

        void wfd_retry_dc()
        {
            List<object> args = new List<object>();
            args.Add(null);
            args.Add(c.gc_ip_addr_dc);
            args.Add(c.gc_port);
            bw_waitForConnectionToWL800AP.RunWorkerAsync(args);
        }

        private void btn_direct_conn_Click(object sender, EventArgs e)
        {
            wfd = new WifiDialogue();
            wfd.OKCallback += new WifiDialogue.OkEventHandler(wfd_ok_dc);
            wfd.CancelCallback += new WifiDialogue.CancelkEventHandler(wfd_cancel_dc);
            wfd.RetryCallback += new WifiDialogue.RetryEventHandler(wfd_retry_dc);

            wfd.ShowRetry(false);
            wfd.ShowDirectConn(c.gc_ip_addr_dc);
            wfd.Show(this);
            btn_wifiScan.Enabled = false;
            btn_direct_conn.Enabled = false;
        }

        /// <summary>
        /// Runs on a worker thread. The worker is passed in so WifiScan can use it while scanning.
        /// </summary>
        private void bw_wifiScan_DoWork(object sender, DoWorkEventArgs e)
        {            
            c.WifiScan(bw_wifiScan);
        }

        /// <summary>
        /// Names are added in c.wifis order so the index the dialogue returns to wfd_ok points to
        /// the same network. Retry is offered when nothing was found.
        /// </summary>
        private void bw_wifiScan_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > wifi scan comlete");
            c.WifiCollectScaned();

            List<string> names = new List<string>();
            foreach(WifiNetwork s in c.wifis)
            {
                names.Add(s.ToString());
            }
            wfd.SetupWL800List(names);
            if (names.Count == 0)
                wfd.ShowRetry(true);          
        }

        /// <summary>
        /// Sets Result to 0x01 on success and leaves it null on failure; the completion handler
        /// only checks for null.
        /// </summary>
        private void bw_waitForConnectionToWL800AP_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            List<object> args = e.Argument as List<object>;
            WifiNetwork wn = (WifiNetwork)args[0];
            string ip = (string)args[1];
            string port = (string)args[2];
            if (c.WifiConnectToDevice(bw_waitForConnectionToWL800AP, wn, ip, port))
            {
                e.Result = 0x01;
                return;
            }            
        }

        /// <summary>
        /// The worker's UserState string becomes the dialogue's status text.
        /// </summary>
        private void bw_waitForConnectionToWL800AP_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if(wfd != null)
            wfd.ShowCustomLabel(e.UserState as string);
        }

        /// <summary>
        /// On success the counter is set to 4, so the next Wi-Fi tick with a ready interface
        /// reaches 5 and asks for device info at once.
        /// </summary>
        private void bw_waitForConnectionToWL800AP_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                lb_d_dev.Text = "Reading device info..";
                btn_wifiScan.Enabled = true;
                btn_direct_conn.Enabled = true;
                scantickcounter = 4;
                if (wfd != null)
                    wfd.Close();
            }
            else
            {
                if (wfd != null)
                    wfd.ShowRetry(true);
            }
        }

        #endregion

        private void btn_wifi_return_to_home_Click(object sender, EventArgs e)
        {
            if (c.MyIpIf.connected)
            {                
                // Command text format for SendCmd: space-separated hex ids, with the last token as
                // the payload bytes.
                SendCmd(new string[]{ "0600 0006 00" });

                // Waits 2 s on a thread-pool task before dropping the link. It then clears
                // gc_writing, which SendCmd had set, and reconnects the PC to its previous
                // network.
                Task ret_to_home = Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(2000);
                    gc_writing = false;
                    if (c.MyIpIf.connected)
                        c.MyIpIf.Disconnect();
                    if (c.lastConnected != null)
                        c.WifiConnect(c.lastConnected);
                    return;
                });
                
            }
            else
            {
                c.MyIpIf.Disconnect();
                if (c.lastConnected != null)
                    c.WifiConnect(c.lastConnected);
            }
        }

        
        
        /// <summary>
        /// Each row of sys_names_pnl_for_cp gives the enabled state of every panel for one panel
        /// type, so pnlidx must be a valid row. Type 0 unchecks the in-use boxes from index 4 on,
        /// and type 1 checks all of them.
        /// </summary>
        public void SysNames_ShowHidePanels(int pnlidx)
        {
            for (int i = 0; i < sys_names_panels.Count; i++)
            {
                sys_names_panels[i].Enabled = sys_names_pnl_for_cp[pnlidx, i];
                sys_names_labels[i].Enabled = sys_names_pnl_for_cp[pnlidx, i];
            }
            if (pnlidx == 0)
            {
                for (int i = 4; i < p_names.Count; i++)
                    (p_names[i] as ParamPair).chb_InUse.Checked = false;
            }
            if (pnlidx == 1)
            {
                for (int i = 0; i < p_names.Count; i++)
                    (p_names[i] as ParamPair).chb_InUse.Checked = true;
            }
        }

        /// <summary>
        /// Any exception while walking the nested lists is caught, so a partly built list leaves
        /// the remaining boxes unchanged.
        /// </summary>
        public void SysNames_EnabledFlag_Changing(bool allow)
        {
            try
            {
                for (int j = 0; j < sys_names.Count; j++)
                    for (int i = 0; i < sys_names[j].Count; i++)                    
                        (sys_names[j][i] as ParamPair).chb_InUse.Enabled = allow;        
                
            }
            catch { }

        }
        
        /// <summary>
        /// Reconfigures the form for the selected panel type. A selection of -1 does nothing.
        /// </summary>
        private void cbx_cp_type_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbx_cp_type.SelectedIndex >= 0)
            {
                if (cbx_cp_type.SelectedIndex == 0)
                    SysNames_EnabledFlag_Changing(false);
                else
                    SysNames_EnabledFlag_Changing(true);

                SysNames_ShowHidePanels(cbx_cp_type.SelectedIndex);                

                pnl_dsc_settings.Enabled = cbx_cp_type.SelectedIndex == 1;
                pnl_dsc_settings.Visible = cbx_cp_type.SelectedIndex == 1;

                pnl_pdx_settings.Enabled = cbx_cp_type.SelectedIndex == 2;
                pnl_pdx_settings.Visible = cbx_cp_type.SelectedIndex == 2;

                // The system-account option is only offered for type 0; it is unchecked first for
                // other types so a hidden option is not left on.
                if (cbx_cp_type.SelectedIndex != 0)
                    chb_r_ch1_use_sys_acc.Checked = false;
                chb_r_ch1_use_sys_acc.Visible = cbx_cp_type.SelectedIndex == 0;

                if (cbx_cp_type.SelectedIndex != 0)
                    chb_r_ch2_use_sys_acc.Checked = false;
                chb_r_ch2_use_sys_acc.Visible = cbx_cp_type.SelectedIndex == 0;

                chb_r_ch1_pstn_bckp.Enabled =cbx_cp_type.SelectedIndex == 0;
                chb_r_ch1_pstn_bckp.Visible = cbx_cp_type.SelectedIndex == 0;
                chb_r_ch2_pstn_bckp.Enabled = cbx_cp_type.SelectedIndex == 0;
                chb_r_ch2_pstn_bckp.Visible = cbx_cp_type.SelectedIndex == 0;

                lb_secolink_io.Visible = cbx_cp_type.SelectedIndex == 0;

                // All I/O panels are hidden first. Type 0 leaves them all hidden. Type 3 with the
                // clock/data-as-I/O option shows every panel and moves the first output panel down
                // to y 345. Any other type shows two inputs and one output at y 183.
                foreach (InputsPnl p in InputsPanels)
                {
                    p.Visible = false;
                    p.Enabled = false;
                }
                foreach (OutputsPnl p in OutputsPanels)
                {
                    p.Visible = false;
                    p.Enabled = false;
                }

                if (cbx_cp_type.SelectedIndex > 0)
                {
                    if (c.gc_use_clk_dat_as_io && (cbx_cp_type.SelectedIndex == 3))
                    {
                        foreach (InputsPnl p in InputsPanels)
                        {
                            p.Visible = true;
                            p.Enabled = true;
                        }
                        foreach (OutputsPnl p in OutputsPanels)
                        {
                            p.Visible = true;
                            p.Enabled = true;
                        }
                        (OutputsPanels[0] as OutputsPnl).Location = new Point(6, 345);
                    }                        
                    else
                    {
                        (InputsPanels[0] as InputsPnl).Visible = true;
                        (InputsPanels[0] as InputsPnl).Enabled = true;
                        (InputsPanels[1] as InputsPnl).Visible = true;
                        (InputsPanels[1] as InputsPnl).Enabled = true;

                        (OutputsPanels[0] as OutputsPnl).Visible = true;
                        (OutputsPanels[0] as OutputsPnl).Enabled = true;
                        (OutputsPanels[0] as OutputsPnl).Location = new Point(6, 183);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the normal save flow; this button is only enabled when Save is enabled.
        /// </summary>
        private void btn_pdx_check_pc_pass_Click(object sender, EventArgs e)
        {
            lb_pdx_pc_pass_check.Text = "Checking PC password, it may take about 1 min..";
            btn_save_Click(sender, e);
        }

        /// <summary>
        /// On closing, disconnects from the device and returns the PC to its previous Wi-Fi
        /// network, if one is recorded.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            c.MyIpIf.Disconnect();
            if (c.lastConnected != null)
                c.WifiConnect(c.lastConnected);
        }

        private void cbx_pdx_cp_type_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only entry 2 enables the baud rate choice.
            if (cbx_pdx_cp_type.SelectedIndex == 2)
            {
                cbx_pdx_baud.Enabled = true;
                lb_pdx_bud_t.Enabled = true;
            }
            else
            {
                cbx_pdx_baud.Enabled = false;
                lb_pdx_bud_t.Enabled = false;
            }
        }

        private void btn_allow_usr_reg_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Sends field 513 with a one-byte zero payload through the settings path; the send result
        /// is not checked.
        /// </summary>
        private void btn_as_register_Click(object sender, EventArgs e)
        {
            byte[] register = new byte[0];
            byte[] len = new byte[1];
            register = data_field.Apend(register, 513, len);
            SendSettings(register);
        }

        /// <summary>
        /// Default names are the type prefix, a space, and a two-digit number from the type's index
        /// offset plus position; for example, offset 1 and position 4 give "prefix 05". Only names
        /// whose textbox is enabled are replaced. Exceptions are caught.
        /// </summary>
        public void SysNames_SetDefault(bool name, bool chb)
        {
            try
            {
                for (int j = 0; j < sys_names.Count; j++)
                    for (int i = 0; i < sys_names[j].Count; i++)
                    {
                        if (name && (sys_names[j][i] as ParamPair).tb_Name.Enabled)
                            (sys_names[j][i] as ParamPair).tb_Name.Text = sys_names_default[j] + " " + (sys_names_idx_ofset[j] + i).ToString("D2");
                        if (chb)
                        {
                            (sys_names[j][i] as ParamPair).chb_InUse.Checked = false;
                            (sys_names[j][i] as ParamPair).chb_InUse.Enabled = false;
                        }
                    }
                
            }
            catch { }
        }
 
        private void btn_dafault_names_Click(object sender, EventArgs e)
        {
            SysNames_SetDefault(true, false);
        }

        /// <summary>
        /// Uses a 2000 ms timeout.
        /// </summary>
        private void SendCmd(string[] cmds)
        {
            SendCmd(cmds, 2000);
        }

        /// <summary>
        /// Each string is split on spaces. The last token is hex payload bytes, the one before it
        /// is a 16-bit hex field id, and any earlier ids wrap that field in containers from the
        /// inside out. So "0600 0006 00" gives field 0x0006 holding 0x00 inside field 0x0600.
        /// Strings with one token are skipped, and bad hex throws.
        /// </summary>
        private void SendCmd(string[] cmds, int to)
        {
            if (!gc_dev_connected)
            {
                if (!c.gc_test_mode)
                    MessageBox.Show("Device is not connected");
                return;
            }
            List<usep_field> ufl = new List<usep_field>();
            foreach (string s in cmds)
            {
                string[] cmd = s.Split(' ');
                if (cmd.Length > 1)
                {
                    byte[] param = USEP.StringToByteArray(cmd[cmd.Length - 1]);
                    usep_field data = new usep_field(Convert.ToUInt16(cmd[cmd.Length - 2], 16), false, false, false, new List<object>() { param });
                    for (int i = cmd.Length - 3; i >= 0; i--)
                    {
                        data = new usep_field(Convert.ToUInt16(cmd[i], 16), false, true, false, new List<object>() { data });
                    }
                    ufl.Add(data);
                }
            }
            // Chunked like the save flow. Buttons are not disabled here; the next tick disables
            // them because gc_writing is now true.
            usep_sett_wr_bytes.Clear();
            usep_sett_wr_bytes = USEP.GetDataFromFields(ufl, info_prt_max_size - 9);

            if (usep_sett_wr_bytes.Count != 0)
            {
                gc_writing = true;
                gc_writing_prts = usep_sett_wr_bytes.Count;

                if (SendSettings(usep_sett_wr_bytes[0], to))
                    usep_sett_wr_bytes.RemoveAt(0);
            }
        }

        /// <summary>
        /// The file is read from the application's startup folder. A null result from the template
        /// parser is reported as a corrupt file. Without device info the method returns false
        /// silently. It returns true even when no chunk was produced or the first send failed.
        /// </summary>
        private bool LoadSettingsFromFile(string Filename)
        {
            List<usep_field> loaded = new List<usep_field>();

            string fn = Application.StartupPath + "\\" + Filename;
            if (!File.Exists(fn))
            {
                MessageBox.Show(Filename + " file not found!");
                return false;
            }

            loaded = GetUsepFieldsFromTpl(File.ReadAllBytes(fn));
            if (loaded == null)
            {
                MessageBox.Show(Filename + " file corrupted!");
                return false;
            }
            if (!gc_dev_info_received)
                return false;

            usep_sett_wr_bytes.Clear();
            usep_sett_wr_bytes = USEP.GetDataFromFields(loaded, info_prt_max_size - 9);
            pb_rw.Value = 0;
            if (usep_sett_wr_bytes.Count != 0)
            {
                pb_rw.Style = ProgressBarStyle.Blocks;
                gc_writing = true;
                btn_rd.Enabled = false;
                btn_save.Enabled = false;
                btn_set_default.Enabled = false;
                btn_tpl_load.Enabled = false;
                btn_tpl_save.Enabled = false;
                gc_writing_prts = usep_sett_wr_bytes.Count;

                if (SendSettings(usep_sett_wr_bytes[0]))
                    usep_sett_wr_bytes.RemoveAt(0);
            }
            

            return true;
        }

        void wfd_factory_no()
        {
        }

        /// <summary>
        /// The reset command is sent before the confirmation dialogue closes.
        /// </summary>
        void wfd_factory_yes()
        {
            factory_reset();
            wfd.Close();
        }

        private void factory_reset()
        {
            // Uses a 4000 ms timeout, double the default.
            SendCmd(new string[] { "0600 0007 01" }, 4000);
            gc_factory_reseting = true;
        }

        /// <summary>
        /// Reuses WifiDialogue as a yes/no prompt. The retry button, shown and focused, triggers
        /// the factory reset, and cancel runs the empty handler.
        /// </summary>
        private void btn_set_default_Click(object sender, EventArgs e)
        {
            wfd = new WifiDialogue();
            wfd.CancelCallback += new WifiDialogue.CancelkEventHandler(wfd_factory_no);
            wfd.RetryCallback += new WifiDialogue.RetryEventHandler(wfd_factory_yes);

            wfd.ShowRetry(true);
            wfd.SetBtnNames("NO", "OK", "YES");
            wfd.ShowCustomLabel("Are you sure want to reset all settings to factory defaults?");
            wfd.Show(this);
            wfd.SetFocusRetry();
        }

    }
}
