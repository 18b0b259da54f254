/*
 * Turns module data into the form's display and drives settings writes and the serial port choice.
 * UpdInfoUI takes a device status snapshot held in form fields, decodes the queued module log
 * records into text lines, and adds them to a list box; my_lbx_log_DrawItem then colours each line
 * by the tag string it contains. SettingsReceivedFromIP stores a received settings tree, takes a
 * direct IP address from it and calls ReloadIF, which rebuilds the user panels, the Wi-Fi scan
 * list and the linked fields before validate checks them. IPIFSettingsSet sends queued settings
 * parts one per call. Methods that touch controls re-invoke themselves on the UI thread when
 * called from another thread.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using ManagedWifi;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WL800_Loader
{
    public partial class Form1 : Form
    {
        //---------------------------
        //         UPDATE UI
        //---------------------------
        public void UpdInfoUI(string dev, string sn, string pdx_pc_pass_status, string bi)
        {
            // Checking two labels is enough because every control lives on the form's thread.
            // Invoke is synchronous, so the caller waits until the UI thread has run the whole
            // update.
            if (this.lb_d_dev.InvokeRequired || this.lb_d_sn.InvokeRequired)
            {
                UpdInfoUIDelegate d = new UpdInfoUIDelegate(UpdInfoUI);
                this.Invoke(d, new object[] { dev, sn, pdx_pc_pass_status, bi });
            }
            else
            {
                // The text arrives as arguments, but the modem, test-mode, I/O, voltage and online
                // values are read from form fields. Those fields must be set before this call.
                lb_d_dev.Text = dev;
                lb_d_sn.Text = sn;
                lb_pdx_pc_pass_check.Text = pdx_pc_pass_status;
                tb_as_bi.Text = bi;
                lb_d_modem.Text = "MODEM: " + info_modem;
                // The counter goes up once per update that reaches the UI thread. A call from
                // another thread counts once, in the re-invoked run.
                gc_info_received_cnt++;
                lb_info_rx_cnt.Text = gc_info_received_cnt.ToString();

                // Every mode panel is reset first, so only the one matching info_tst_mode stays
                // lit. A mode value other than 0, 1 or 2 leaves none of them lit.
                pnl_tst_info_received.BackColor = Color.LawnGreen;
                pnl_tst_off.BackColor = Color.WhiteSmoke;
                pnl_tst_on_auto.BackColor = Color.WhiteSmoke;
                pnl_tst_on_manual.BackColor = Color.WhiteSmoke;
                if (info_tst_mode == 0) { pnl_tst_off.BackColor = Color.LawnGreen; }
                if (info_tst_mode == 1) { pnl_tst_on_auto.BackColor = Color.LawnGreen; }
                if (info_tst_mode == 2) { pnl_tst_on_manual.BackColor = Color.LawnGreen; }

                // Output flags map to panels by position: index 0 to OUT1, 1 to DAT, 2 to LED.
                // Flags past the third are ignored by the bounds check below.
                Panel[] po = new Panel[] { pnl_tst_o_out1, pnl_tst_o_dat, pnl_tst_o_led };
                foreach (Panel p in po)
                {
                    p.BackColor = Color.WhiteSmoke;
                }
                for (int i = 0; i < info_tst_outs.Length; i++)
                {
                    if (i < po.Length)
                    {
                        if (info_tst_outs[i])
                        {
                            po[i].BackColor = Color.LawnGreen;
                        }
                    }
                }

                // Input flags map the same way to five panels, and any extra flags are dropped.
                Panel[] pi = new Panel[] { pnl_tst_i_in1, pnl_tst_i_in2, pnl_tst_i_mygt, pnl_tst_i_dati, pnl_tst_i_clk };
                foreach (Panel p in pi)
                {
                    p.BackColor = Color.WhiteSmoke;
                }
                for (int i = 0; i < info_tst_ins.Length; i++)
                {
                    if (i < pi.Length)
                    {
                        if (info_tst_ins[i])
                        {
                            pi[i].BackColor = Color.LawnGreen;
                        }
                    }
                }

                lb_tst_voltage.Text = info_tst_voltage;

                if (info_online)
                {
                    lb_d_online.Text = "Online";
                    lb_d_online.ForeColor = Color.Green;
                }
                else
                {
                    lb_d_online.Text = "Offline";
                    lb_d_online.ForeColor = Color.Red;
                }

                // Each queued entry must wrap exactly one inner field, which holds the record type
                // and payload. Entries with any other count are skipped without output. A failed
                // cast or bad index only replaces that entry with an error line, and the loop goes
                // on to the next one.
                for (int li = 0; li < module_log.Count; li++)
                {
                    try
                    {
                        usep_field lf = (usep_field)module_log[li];
                        string s = "";
                        // Every line is prefixed with the current log clock, read before the
                        // switch. A timestamp record therefore shows the old clock in its prefix
                        // and the new one in its body.
                        s += module_log_ts.ToString("HH:mm:ss") + " ";
                        if (lf.data.Count == 1)
                        {
                            usep_field lef = (usep_field)lf.data[0];
                            byte[] dat = lef.getBytes();
                            // Each case narrows show with its log checkbox. Startup, plain text,
                            // timestamp and unknown types have no checkbox and are always shown.
                            Boolean show = true;
                            switch (lef.type)
                            {
                                case 68:
                                case 69:
                                case 65:
                                    // Types 68, 69 and 65 differ only in their tag prefix. The
                                    // tags matter beyond the text, because the list's draw handler
                                    // picks line colours by searching for them.
                                    s += (lef.type == 68) ? log_id_atout : (lef.type == 69) ? log_id_atin : log_id_urc;
                                    try
                                    {
                                        if (dat.Length != 0)
                                        {
                                            s += System.Text.Encoding.Default.GetString(dat);
                                        }
                                        else
                                        {
                                            s += "Nera AT komandos duomenu!";
                                        }
                                    }
                                    catch
                                    {
                                        // If decoding throws, the payload is written as hex pairs
                                        // instead, so that a line is still produced.
                                        foreach (byte b in dat)
                                        {
                                            s += b.ToString("X2");
                                        }
                                    }
                                    show &= chb_log_at.Checked;
                                    break;
                                case 17:
                                    s += log_id_connected;
                                    // Payload layout: byte 0 is the channel and byte 1 the link
                                    // kind (1, 2 or 3). For kind 2 the record must be exactly 15
                                    // bytes long, otherwise only a length message is written.
                                    if (dat.Length > 1)
                                    {
                                        if (dat[1] == 1)
                                        {
                                            s += "bluetooth";
                                        }
                                        else if (dat[1] == 3)
                                        {
                                            s += "IPv6";
                                        }
                                        else if (dat[1] == 2)
                                        {
                                            if (dat.Length == 15)
                                            {
                                                s += "chid:" + dat[0].ToString();
                                                s += " IPv4 ";
                                                // Byte 2 selects the transport: 0 is TCP and 1 is
                                                // UDP. Any other value prints question marks and
                                                // decoding goes on.
                                                if (dat[2] == 0)
                                                {
                                                    s += "TCP ";
                                                }
                                                else if (dat[2] == 1)
                                                {
                                                    s += "UDP ";
                                                }
                                                else
                                                {
                                                    s += "?? ";
                                                }
                                                // Ports are big-endian byte pairs. For example,
                                                // dat[7]=0x1F and dat[8]=0x90 give (0x1F<<8)|0x90 =
                                                // 8080. Bytes 3..6 are the remote address in order,
                                                // and bytes 9..14 repeat the layout for the local
                                                // end.
                                                s += "rem:" + dat[3].ToString() + "." + dat[4].ToString() + "." + dat[5].ToString() + "." + dat[6].ToString() + ":" + ((dat[7] << 8) | dat[8]).ToString();
                                                s += " loc:" + dat[9].ToString() + "." + dat[10].ToString() + "." + dat[11].ToString() + "." + dat[12].ToString() + ":" + ((dat[13] << 8) | dat[14]).ToString();
                                            }
                                            else
                                            {
                                                s += "blogas ilgis: " + dat.Length.ToString();
                                            }
                                        }
                                        else
                                        {
                                            s += "nepalaikomas tipas";
                                        }
                                    }
                                    else
                                    {
                                        s += "blogas ilgis: " + dat.Length.ToString();
                                    }
                                    show &= chb_log_at.Checked;
                                    break;
                                case 33:
                                    s += log_id_disconnected;
                                    if (dat.Length != 0)
                                    {
                                        s += "chid:" + dat[0].ToString();
                                    }
                                    show &= chb_log_at.Checked;
                                    break;
                                case 54:
                                    s += log_id_dataout;
                                    if (dat.Length == 3)
                                    {
                                        s += "chid:" + dat[0].ToString();
                                        // The length here is little-endian, unlike the connection
                                        // ports. For example, dat[1]=0x10 and dat[2]=0x02 give
                                        // 0x0210 = 528. Payloads that are not exactly 3 bytes log
                                        // only the tag.
                                        s += " ilgis:" + ((dat[2] << 8) | dat[1]).ToString();
                                    }
                                    show &= chb_log_dat.Checked;
                                    break;
                                case 49:
                                    s += log_id_datain;
                                    if (dat.Length == 3)
                                    {
                                        s += "chid:" + dat[0].ToString();
                                        s += " ilgis:" + ((dat[2] << 8) | dat[1]).ToString();
                                    }
                                    show &= chb_log_dat.Checked;
                                    break;
                                case 86:
                                    s += log_id_getconnected;
                                    show &= chb_log_at.Checked;
                                    break;
                                case 113:
                                    s += log_id_startup;
                                    break;
                                case 1:
                                    s += log_id_timestamp;
                                    // The clock restarts from today's UTC date plus the hour,
                                    // minute and second in bytes 0..2. Later lines, and the
                                    // per-second updates of type 4, count on from there.
                                    if ((dat != null) && (dat.Length == 4))
                                    {
                                        try
                                        {
                                            DateTime now = DateTime.UtcNow;
                                            // Out-of-range bytes, such as an hour of 25, make the
                                            // DateTime constructor throw. The catch then logs the
                                            // raw bytes as corrupted and leaves the previous clock
                                            // unchanged.
                                            module_log_ts = new DateTime(now.Year, now.Month, now.Day, dat[0], dat[1], dat[2]);
                                            // The new DateTime has unspecified kind, and
                                            // ToLocalTime treats that as UTC. So when bit 0x40 of
                                            // byte 3 is set, the time is shifted by the PC's
                                            // offset from UTC.
                                            if ((dat[3] & 0x40) != 0)
                                            {
                                                module_log_ts = module_log_ts.ToLocalTime();
                                            }
                                            s += module_log_ts.ToString("HH:mm:ss");
                                        }
                                        catch
                                        {
                                            s += "corrupted (" + BitConverter.ToString(dat) + ")";
                                        }
                                    }
                                    break;
                                case 2:
                                    s += "  ";
                                    try
                                    {
                                        if (dat.Length != 0)
                                        {
                                            s += System.Text.Encoding.UTF8.GetString(dat);
                                        }
                                        else
                                        {
                                            s += "Nera string duomenu!";
                                        }
                                    }
                                    catch
                                    {
                                        foreach (byte b in dat)
                                        {
                                            s += b.ToString("X2");
                                        }
                                    }
                                    break;
                                case 3:
                                    s += log_id_mf;
                                    // A record shorter than 16 bytes writes only the tag and
                                    // leaves every indicator unchanged. Byte 16 is optional:
                                    // without it, the fourth message count keeps its value from an
                                    // earlier record.
                                    if (dat.Length >= 16)
                                    {
                                        info_log_PwrF = dat[0];
                                        info_log_SoIdx = dat[1];
                                        // The 16-bit flag words are read with BitConverter in the
                                        // machine's byte order, which is little-endian on usual
                                        // Windows hardware. For example, bytes 0x05,0x00 at offset
                                        // 2 give CF=0x0005, so the first loop below lights panels
                                        // 0 and 2.
                                        info_log_CF = BitConverter.ToUInt16(dat, 2);
                                        info_log_SF = BitConverter.ToUInt16(dat, 4);
                                        info_log_So1F = BitConverter.ToUInt16(dat, 6);
                                        info_log_So2F = BitConverter.ToUInt16(dat, 8);
                                        info_log_SoSF = BitConverter.ToUInt16(dat, 10);
                                        info_log_Ch1MsgCnt = dat[12];
                                        info_log_Ch2MsgCnt = dat[13];
                                        info_log_Ch3MsgCnt = dat[14];
                                        info_log_WifiSig = dat[15];
                                        if (dat.Length >= 17)
                                        {
                                            info_log_Ch4MsgCnt = dat[16];
                                        }
                                        s += "P=0x" + info_log_PwrF.ToString("X2") + " ";
                                        s += "C=0x" + info_log_CF.ToString("X4") + " ";
                                        s += "S=0x" + info_log_SF.ToString("X4") + " ";
                                        s += "So_0=0x" + info_log_So1F.ToString("X4") + " ";
                                        s += "So_1=0x" + info_log_So2F.ToString("X4") + " ";
                                        s += "So_S=0x" + info_log_SoSF.ToString("X4") + " ";
                                        s += "signal=" + info_log_WifiSig.ToString() + "% ";
                                        s += "So_idx=" + info_log_SoIdx.ToString() + " ";
                                        s += "Msg_1=" + info_log_Ch1MsgCnt.ToString() + " ";
                                        s += "Msg_2=" + info_log_Ch2MsgCnt.ToString() + " ";
                                        s += "Msg_3=" + info_log_Ch3MsgCnt.ToString() + " ";
                                        s += "Msg_4=" + info_log_Ch4MsgCnt.ToString() + " ";
                                        // Panel b shows bit b of its flag word. The lists can hold
                                        // at most as many panels as the word has bits, or the
                                        // higher panels never light.
                                        for (int b = 0; b < Log_pnl_CF.Count; b++)
                                        {
                                            Log_pnl_CF[b].BackColor = ((info_log_CF & (1 << b)) != 0) ? Color.LawnGreen : Color.WhiteSmoke;
                                        }
                                        for (int b = 0; b < Log_pnl_SF.Count; b++)
                                        {
                                            Log_pnl_SF[b].BackColor = ((info_log_SF & (1 << b)) != 0) ? Color.LawnGreen : Color.WhiteSmoke;
                                        }
                                        for (int b = 0; b < Log_pnl_PwrF.Count; b++)
                                        {
                                            Log_pnl_PwrF[b].BackColor = ((info_log_PwrF & (1 << b)) != 0) ? Color.LawnGreen : Color.WhiteSmoke;
                                        }
                                        for (int b = 0; b < Log_pnl_So1F.Count; b++)
                                        {
                                            Log_pnl_So1F[b].BackColor = ((info_log_So1F & (1 << b)) != 0) ? Color.LawnGreen : Color.WhiteSmoke;
                                        }
                                        for (int b = 0; b < Log_pnl_So2F.Count; b++)
                                        {
                                            Log_pnl_So2F[b].BackColor = ((info_log_So2F & (1 << b)) != 0) ? Color.LawnGreen : Color.WhiteSmoke;
                                        }
                                        for (int b = 0; b < Log_pnl_SoServF.Count; b++)
                                        {
                                            Log_pnl_SoServF[b].BackColor = ((info_log_SoSF & (1 << b)) != 0) ? Color.LawnGreen : Color.WhiteSmoke;
                                        }
                                        lb_log_curr_so_idx.Text = "-";
                                        // The value 255 in the index byte is shown as a dash
                                        // instead of a number.
                                        if (info_log_SoIdx != 255)
                                        {
                                            lb_log_curr_so_idx.Text = info_log_SoIdx.ToString();
                                        }
                                        lb_log_wifisig.Text = info_log_WifiSig.ToString() + "%";
                                        lb_log_ch1_msg_cnt.Text = info_log_Ch1MsgCnt.ToString();
                                        lb_log_ch2_msg_cnt.Text = info_log_Ch2MsgCnt.ToString();
                                        lb_log_ch3_msg_cnt.Text = info_log_Ch3MsgCnt.ToString();
                                        lb_log_ch4_msg_cnt.Text = info_log_Ch4MsgCnt.ToString();
                                    }
                                    show &= chb_log_mf.Checked;
                                    break;
                                case 4:
                                    s += log_id_timeupdate;
                                    // Each time-update record moves the log clock forward by one
                                    // second, so following lines get fresh prefixes without a full
                                    // timestamp record.
                                    module_log_ts = module_log_ts.AddSeconds(1);
                                    show &= chb_log_timupd.Checked;
                                    break;
                                case 5:
                                    s += log_id_dscpdx;
                                    try
                                    {
                                        // Byte 0 selects the event family, and for families 34 and
                                        // 40 byte 1 selects the detail. A payload that is too
                                        // short or null throws here, and the catch writes a
                                        // parse-failure note instead. Unknown byte-0 values add no
                                        // text, so only the hex dump follows.
                                        switch (dat[0])
                                        {
                                            case 34:
                                                switch (dat[1])
                                                {
                                                    case 55: s += "DSC SERVICE ON"; break;
                                                    case 56: s += "PARADOX SERVICE ON"; break;
                                                    case 58: s += "DSC SERVICE OFF"; break;
                                                    case 59: s += "PARADOX SERVICE OFF"; break;
                                                    default: s += "TECH INFO"; break;
                                                }
                                                break;
                                            case 40:
                                                s += "PARADOX INFO: ";
                                                switch (dat[1])
                                                {
                                                    case 1: s += "SEND START COMM"; break;
                                                    case 2: s += "SEND START COMM EVO"; break;
                                                    case 3: s += "SEND INIT"; break;
                                                    case 4: s += "SEND INIT EVO"; break;
                                                    case 5: s += "SEND DISCONNECT"; break;
                                                    case 6: s += "GET STATUS"; break;
                                                    case 7: s += "GET STATUS EVO"; break;
                                                    case 8: s += "WRONG PASS EVO"; break;
                                                    case 9: s += "CONNECTED"; break;
                                                    case 10: s += "WRONG PASS"; break;
                                                    case 11: s += "CANNOT CONNECT"; break;
                                                    default: s += "UNKN"; break;
                                                }
                                                break;
                                            case 41: s += "PARADOX ACTION"; break;
                                            case 42: s += "PARADOX EVENT"; break;
                                            case 43: s += "PARADOX EVENT CID"; break;
                                            case 44: s += "PARADOX EVENT EVO"; break;
                                            case 45: s += "PARADOX EVENT CID EVO"; break;
                                            case 46: s += "PARADOX REC PACKET EVO"; break;
                                            case 47: s += "PARADOX REC PACKET"; break;
                                            case 62: s += "PARADOX ARM/DISARM"; break;
                                            case 63: s += "PARADOX ARM/DISARM EVO"; break;
                                            case 64: s += "PARADOX BYPASS"; break;
                                            case 65: s += "PARADOX BYPASS EVO"; break;
                                            case 66: s += "PARADOX UNBYPASS"; break;
                                            case 67: s += "PARADOX UNBYPASS EVO"; break;
                                            case 71: s += "PARADOX CONFIGURATION"; break;
                                            case 72: s += "PARADOX FF"; break;
                                        }
                                    }
                                    catch
                                    {
                                        s += "ZH parsing failed";
                                    }
                                    // The full payload is always added in hex after the decoded
                                    // text, so unknown codes can still be read.
                                    if ((dat != null) && (dat.Length != 0))
                                    {
                                        s += " (" + IPControl.KRBP.ByteArrayToString(dat) + ")";
                                    }
                                    show &= chb_log_zh.Checked;
                                    break;
                            }
                            // CR and LF are removed so that each record stays on a single list-box
                            // row and a single line in the saved log file.
                            s = s.Replace("\r", "").Replace("\n", "");
                            if (show)
                            {
                                module_log_str.Add(s);
                            }
                            // Writing to the file does not depend on show, so lines hidden by the
                            // checkboxes are still saved while saving is on.
                            if (c.gc_save_module_log)
                            {
                                c.module_log_writer.WriteLine(s);
                            }
                        }
                    }
                    catch
                    {
                        module_log_str.Add("log lin parsing failed");
                    }
                }
                // The raw queue is emptied after every update. Decoded lines wait in
                // module_log_str instead, so nothing is lost while the log is paused.
                module_log.Clear();
                // While paused, lines keep collecting in module_log_str and are all added at once
                // on the first update after the pause checkbox is cleared.
                if (!chb_log_pause.Checked && (module_log_str.Count != 0))
                {
                    foreach (string line in module_log_str)
                    {
                        lbx_log.Items.Add(line);
                        // The widest line ever added is kept, and the horizontal scroll extent is
                        // set from it. The extent grows with wide lines and is never reduced here.
                        int width = TextRenderer.MeasureText(line, lbx_log.Font).Width;
                        if (width > lbx_log_item_max_width)
                        {
                            lbx_log_item_max_width = width;
                        }
                    }
                    module_log_str.Clear();
                    // The list scrolls so that the newest line is at the top of the visible area's
                    // end, following the log as it grows.
                    lbx_log.TopIndex = lbx_log.Items.Count - 1;
                }
                lbx_log.HorizontalExtent = lbx_log_item_max_width;
            }
        }

        /// <summary>
        /// Owner-draw handler for the log list: it fills the row with a colour chosen from the
        /// text, then draws the text over it.
        /// </summary>
        void my_lbx_log_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            Boolean selected = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);
            int index = e.Index;
            // The list can raise a draw request with index -1, for example when it is empty. Only
            // the background and focus rectangle are drawn then.
            if (index >= 0 && index < ((ListBox)sender).Items.Count)
            {
                string text = ((ListBox)sender).Items[index].ToString();
                Graphics g = e.Graphics;

                // The first match in this chain wins. Selection overrides everything, then the log
                // tags in order. Search highlighting applies only when the search text is longer
                // than 2 characters, and only to lines that carry none of the earlier tags. The AT
                // in/out tags are tested last.
                SolidBrush backgroundBrush = selected ? reportsBackgroundBrushSelected : (text.Contains(log_id_urc)) ? reportsBackgroundBrushUrc
                   : (text.Contains(log_id_connected)) ? reportsBackgroundBrushConnected : (text.Contains(log_id_disconnected)) ? reportsBackgroundBrushDisconnected
                   : (text.Contains(log_id_dataout)) ? reportsBackgroundBrushDataOut : (text.Contains(log_id_datain)) ? reportsBackgroundBrushDataIn
                   : (text.Contains(log_id_getconnected)) ? reportsBackgroundBrushGetConn : (text.Contains(log_id_startup)) ? reportsBackgroundBrushStart
                   : (text.Contains(log_id_timestamp)) ? reportsBackgroundBrushTS : (text.Contains(log_id_mf)) ? reportsBackgroundBrushMF
                   : (text.Contains(log_id_timeupdate)) ? reportsBackgroundBrushTU : (text.Contains(log_id_dscpdx)) ? reportsBackgroundBrushZH
                   : (text.Contains(tb_log_search.Text) && tb_log_search.Text.Length > 2) ? reportsBackgroundBrushSearch
                   : text.Contains("IP Z:") ? reportsBackgroundBrushIPZ : text.Contains("ERROR") ? reportsBackgroundBrushError
                   : (text.Contains(log_id_atout)) ? reportsBackgroundBrushAtOut : (text.Contains(log_id_atin)) ? reportsBackgroundBrushAtIn : reportsBackgroundBrushDefault;

                g.FillRectangle(backgroundBrush, e.Bounds);

                SolidBrush foregroundBrush = selected ? reportsForegroundBrushSelected : reportsForegroundBrush;
                g.DrawString(text, e.Font, foregroundBrush, ((ListBox)sender).GetItemRectangle(index).Location);
            }
            e.DrawFocusRectangle();
        }

        //---------------------------
        //         IPIF
        //---------------------------

        public void IPIFTimeout(String err)
        {
            // A timeout is handled like any other failure: its message is passed to FailedHandler.
            FailedHandler(err);
        }

        /// <summary>
        /// Settings are written as a queue of parts. Each call sends the first queued part and
        /// removes it, so the next call sends the following one. The call that finds the queue
        /// empty sets the progress to 100 and ends the write.
        /// </summary>
        public void IPIFSettingsSet()
        {
            if (gc_writing)
            {
                if (usep_sett_wr_bytes.Count != 0)
                {
                    // Progress is worked out before the send, from the parts already sent. For
                    // example, with 10 parts and 4 still queued, (10-4)/10*100 = 60. The first
                    // call therefore reports 0.
                    SetProgress((int)((float)(gc_writing_prts - usep_sett_wr_bytes.Count) / gc_writing_prts * 100));
                    c.MyIpIf.SetSettings(usep_sett_wr_bytes[0]);
                    usep_sett_wr_bytes.RemoveAt(0);
                }
                else
                {
                    SetProgress(100);
                    gc_writing = false;
                }
            }
            // The end of a factory reset only changes the two flags. No message is sent here.
            if (gc_factory_reseting)
            {
                gc_factory_reseting = false;
                gc_read_when_dev_connected = true;
            }
        }

        /// <summary>
        /// Thread-safe setter for the read/write progress bar. Calls from other threads are
        /// re-invoked synchronously on the UI thread.
        /// </summary>
        public void SetProgress(int prog)
        {
            if (pb_rw.InvokeRequired)
            {
                SetProgressDelegate d = new SetProgressDelegate(SetProgress);
                this.Invoke(d, new object[] { prog });
            }
            else
            {
                pb_rw.Value = prog;
            }
        }

        public void SettingsReceivedFromIP(List<usep_field> sett)
        {
            // The received tree replaces the form's settings, and ReloadIF then builds all
            // controls from this list.
            usep_sett = sett;

            // A list of type codes passed to GetData to find the direct static address in each
            // top-level field.
            List<ushort> el = new List<ushort>();
            el.Add((ushort)(UsepTypes.RJ_STATIC_IP));
            el.Add((ushort)0);
            el.Add((ushort)(UsepTypes.AS_USEP_DATA));

            foreach (usep_field f in usep_sett)
            {
                byte[] dat = f.GetData(el);
                if ((dat != null) && (dat.Length == 4))
                {
                    c.gc_ip_addr_dc = dat[3].ToString() + "." + dat[2].ToString() + "." + dat[1].ToString() + "." + dat[0].ToString();
                    c.SaveSetting("IP_ADDR_DIRECT:", c.gc_ip_addr_dc);
                    break;
                }
            }
            // ReloadIF marshals itself to the UI thread, so this method can be called from any
            // thread.
            ReloadIF();
        }

        /// <summary>
        /// Rebuilds the whole settings view from usep_sett, which must already be set. It ends the
        /// read state, recreates the user panels, loads every linked field, fills the Wi-Fi list
        /// and the ID label, reports fields that failed to load, and then validates.
        /// </summary>
        public void ReloadIF()
        {
            if (this.pnl_tcp_serv.InvokeRequired || this.lbx_wifi_scan.InvokeRequired || this.lb_cid_f.InvokeRequired)
            {
                ReloadIFDelegate d = new ReloadIFDelegate(ReloadIF);
                this.Invoke(d);
            }
            else
            {
                List<SettToIFLink> failledLinks = new List<SettToIFLink>();

                pb_rw.Value = 100;
                gc_reading = false;
                pb_rw.Style = ProgressBarStyle.Blocks;

                // The old user panels are removed and disposed before new ones are made, so
                // controls do not pile up on repeated reloads.
                foreach (UserPnl p in TcpUserPanels)
                {
                    pnl_tcp_serv.Controls.Remove(p);
                    p.Dispose();
                }
                TcpUserPanels.Clear();
                int max_users = 0;
                // The loop does not break, so if several user fields are present the last one sets
                // the number of panels. Without any, no panel is created.
                foreach (usep_field f in usep_sett)
                {
                    if (f.type == (ushort)(UsepTypes.RF_TCP_SRV_USER))
                    {
                        max_users = f.data.Count;
                    }
                }
                UserPnl untb;
                for (int i = 0; i < max_users; i++)
                {
                    untb = new UserPnl(false, i, "", "", new Point(10, 5), "User", "Name:", "Not used", "ID:", "Remove");
                    this.pnl_tcp_serv.Controls.Add(untb);
                    TcpUserPanels.Add(untb);
                }

                lbx_wifi_scan.Items.Clear();
                lb_no_netw.Visible = false;
                foreach (SettToIFLink l in link)
                {
                    // Each link gets its own copy of the list, so a link that changes its list
                    // does not affect the others. Links that fail to load are gathered and
                    // reported once, below.
                    if (!l.Load(new List<object>(usep_sett)))
                    {
                        failledLinks.Add(l);
                    }
                }

                string curr_fil_cid = "";
                int curr_fil_cnt_non_zero = 0;
                info_fil_cnt_max = 0;
                usep_sett_fil.Clear();
                foreach (usep_field f in usep_sett)
                {
                    // The ID text is decoded as UTF-16 big-endian and cut at the first NUL
                    // character. A later TCID field overwrites an earlier one.
                    if (f.type == (ushort)UsepTypes.TCID)
                    {
                        usep_sett_fil.Add(f);
                        curr_fil_cid = (System.Text.Encoding.BigEndianUnicode.GetString((byte[])(f.data[0])).Split('\0'))[0];
                    }
                    // info_fil_cnt_max takes the entry count of the last SCTS field. The break
                    // means each SCTS field adds at most one to the count, and only when one of
                    // its entries holds a counter other than uint.MaxValue. Entries set to all
                    // ones count as unused.
                    if (f.type == (ushort)UsepTypes.SCTS)
                    {
                        usep_sett_fil.Add(f);
                        info_fil_cnt_max = f.data.Count;
                        foreach (usep_field ff in f.data)
                        {
                            if (ff.data.Count != 0)
                            {
                                usep_field fff = (usep_field)ff.data[0];
                                if (fff.type == (ushort)UsepTypes.CONT)
                                {
                                    if (fff.data.Count != 0)
                                    {
                                        if (BitConverter.ToUInt32((byte[])(fff.data[0]), 0) != uint.MaxValue)
                                        {
                                            curr_fil_cnt_non_zero++;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (f.type == (ushort)UsepTypes.IAW)
                    {
                        // Each child field is one scanned network, and its subfields are matched
                        // by type. The last subfield of a given type wins.
                        foreach (usep_field ff in f.data)
                        {
                            String SSID = "";
                            String Sig = "";
                            String CH = "";
                            String conn = "";
                            String sec = "";
                            Boolean dssc = false;
                            Boolean wpapsk = false;
                            Boolean eap = false;
                            Boolean wpa = false;
                            Boolean wpa2 = false;
                            Boolean avail = false;
                            foreach (usep_field fff in ff.data)
                            {
                                if (fff.type == (ushort)(UsepTypes.SSID))
                                {
                                    // PadRight fills the SSID to 32 characters but does not cut
                                    // longer ones, so a long SSID shifts the columns after it.
                                    SSID = System.Text.Encoding.Default.GetString(fff.getBytes()).PadRight(32);
                                }
                                if (fff.type == (ushort)(UsepTypes.DBME))
                                {
                                    if (fff.getBytes().Length != 0)
                                    {
                                        // The signal byte is shown as a negative value. For
                                        // example, 67 becomes "-67dBm", padded left to 7 and right
                                        // to 8 characters, which gives " -67dBm ".
                                        Sig = "-" + fff.getBytes()[0].ToString() + "dBm";
                                        Sig = Sig.PadLeft(7).PadRight(8);
                                    }
                                }
                                if (fff.type == (ushort)(UsepTypes.CHAN))
                                {
                                    if (fff.getBytes().Length != 0)
                                    {
                                        CH = "CH" + fff.getBytes()[0].ToString();
                                        CH = CH.PadRight(5);
                                    }
                                }
                                if (fff.type == (ushort)(UsepTypes.CONN))
                                {
                                    if (fff.getBytes().Length != 0)
                                    {
                                        // A network is listed only if it has a CONN subfield with
                                        // at least one byte. Only the value 1 adds the "Connected"
                                        // text.
                                        avail = true;
                                        if (fff.getBytes()[0] == 1)
                                        {
                                            conn = "Connected";
                                        }
                                    }
                                }
                                if (fff.type == (ushort)(UsepTypes.WAUT))
                                {
                                    if ((fff.getBytes().Length != 0) && (fff.getBytes()[0] == 1))
                                    {
                                        dssc = true;
                                    }
                                }
                                if (fff.type == (ushort)(UsepTypes.WPSK))
                                {
                                    if ((fff.getBytes().Length != 0) && (fff.getBytes()[0] == 1))
                                    {
                                        wpapsk = true;
                                    }
                                }
                                if (fff.type == (ushort)(UsepTypes.WEAP))
                                {
                                    if ((fff.getBytes().Length != 0) && (fff.getBytes()[0] == 1))
                                    {
                                        eap = true;
                                    }
                                }
                                if (fff.type == (ushort)(UsepTypes.WWPA))
                                {
                                    if ((fff.getBytes().Length != 0) && (fff.getBytes()[0] == 1))
                                    {
                                        wpa = true;
                                    }
                                }
                                if (fff.type == (ushort)(UsepTypes.WWP2))
                                {
                                    if ((fff.getBytes().Length != 0) && (fff.getBytes()[0] == 1))
                                    {
                                        wpa2 = true;
                                    }
                                }

                            }
                            if (dssc || wpapsk || eap || wpa || wpa2)
                            {
                                sec = "Secured(";
                                if (wpa)
                                {
                                    sec += "WPA/";
                                }
                                if (wpa2)
                                {
                                    sec += "WPA2/";
                                }
                                if (wpapsk)
                                {
                                    sec += "PSK/";
                                }
                                if (dssc)
                                {
                                    sec += "SS/";
                                }
                                if (eap)
                                {
                                    sec += "EAP/";
                                }
                                // Each security flag adds a name followed by a slash, and the last
                                // slash is removed. For example, WPA2 and PSK build
                                // "Secured(WPA2/PSK/", which becomes "Secured(WPA2/PSK)". This
                                // branch always adds at least one name, so there is a slash to
                                // remove.
                                sec = sec.Substring(0, sec.Length - 1);
                                sec += ")";
                            }
                            else
                            {
                                sec = "Open";
                            }
                            // The fixed widths (SSID 32, signal 8, channel 5, security 29) line
                            // the columns up when the list uses a fixed-width font.
                            sec = sec.PadRight(29);
                            if (avail)
                            {
                                lbx_wifi_scan.Items.Add(SSID + Sig + CH + sec + conn);
                            }
                        }
                    }
                }
                if (lbx_wifi_scan.Items.Count == 0)
                {
                    lb_no_netw.Visible = true;
                }

                lb_cid_f.Text = "Not in use";
                // The ID label shows text only when at least one SCTS field has a used counter, in
                // the form "ID (used/total)". Otherwise it says "Not in use".
                if (curr_fil_cnt_non_zero != 0)
                {
                    lb_cid_f.Text = curr_fil_cid + " (" + curr_fil_cnt_non_zero.ToString() + "/" + info_fil_cnt_max.ToString() + ")";
                }

                if (failledLinks.Count != 0)
                {
                    MessageBox.Show("Some parameters not supported by module. Count:" + failledLinks.Count.ToString());
                    foreach(SettToIFLink ff in failledLinks)
                    {
                        System.Console.WriteLine("Failed: " + ff.Print());
                    }
                }
                // The panels are shown or hidden for the selected panel type after the links have
                // loaded, so the combo box already holds the loaded value. Input panels then get
                // the current system names.
                SysNames_ShowHidePanels(cbx_cp_type.SelectedIndex);
                foreach (Object obj in InputsPanels)
                {
                    ((InputsPnl)obj).SetSysNames(sys_names);
                }

                validate();
            }
        }
        /// <summary>
        /// Runs every link's Check without stopping at the first failure, so each field is checked.
        /// A single message box is shown if any check fails, and the result is true only when all
        /// checks pass.
        /// </summary>
        private Boolean validate()
        {
            Boolean res = true;
            foreach (SettToIFLink l in link)
            {
                if (!l.Check())
                {
                    res = false;
                }
            }
            if (!res)
            {
                MessageBox.Show("Some parameters validation failed. Check highlighted fields.");
            }
            return res;
        }

        //  IPIF connections

        private void cbx_com_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the selection always closes the current port first, so only one port is
            // open at a time.
            if (uart.IsOpen)
            {
                uart.Close();
            }
            if (cbx_com.SelectedIndex != -1)
            {
                uart.PortName = (string)cbx_com.SelectedItem;
                try
                {
                    uart.Open();
                }
                catch
                {
                    // Every call that gets past the catch resets the counter to 0 at the end. So
                    // the limit can only be reached when this handler runs again, through a nested
                    // call, before an earlier call has finished. The fifth failure in a row
                    // returns without another port scan.
                    com_open_tries++;
                    if (com_open_tries > 4)
                    {
                        return;
                    }
                    ScanForSerialPorts();
                }
            }
            com_open_tries = 0;
        }
    }
}
