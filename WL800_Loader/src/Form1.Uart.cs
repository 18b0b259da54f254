/*
 * Runs the serial link to the device: it sends requests with an answer timeout, collects the
 * replies and turns them into device state and UI updates. Each burst of incoming bytes restarts
 * tmr_uart_received, so a reply is read in one piece once the line goes quiet. The tick then
 * validates the bytes, splits them into typed packets and dispatches on each type.
 * Acknowledgements drive a chunked settings write, while multi-part replies accumulate in
 * usep_types_prt and re-arm the answer timeout until the last part arrives. A write exception, an
 * answer timeout and a device error packet all end in FailedHandler, which clears the gc_reading,
 * gc_writing and gc_factory_reseting flags and restores the buttons.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using System.Text;

namespace WL800_Loader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs on the serial port's thread, so the timer work is marshalled to the UI thread with
        /// Invoke. Any arriving data counts as an answer, so the answer timeout is cancelled here.
        /// </summary>
        private void uart_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            this.Invoke((MethodInvoker)delegate
            {
                tmr_uart_answ_to.Enabled = false;
                tmr_uart_received.Enabled = true;
                // Stop followed by Start restarts the countdown, so the tick fires only after a
                // pause in incoming data, not after the first chunk.
                tmr_uart_received.Stop();
                tmr_uart_received.Start();
            });
        }

        private void uart_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
        }

        private void MyUartSend(byte[] data, int offset, int len)
        {
            // Uses a default answer timeout of 2000 ms.
            MyUartSend(data, offset, len, 2000);
        }

        /// <summary>
        /// Sends bytes and arms the answer timeout for `to` milliseconds. If the write throws, the
        /// port is marked closed, the port list is rebuilt and the error goes to FailedHandler.
        /// </summary>
        private void MyUartSend(byte[] data, int offset, int len, int to)
        {
            // The timeout armed here is cancelled by uart_DataReceived as soon as any byte
            // arrives; otherwise tmr_uart_answ_to_Tick reports a time out.
            try
            {
                uart.Write(data, offset, len);

                tmr_uart_answ_to.Interval = to;
                tmr_uart_answ_to.Enabled = true;
            }
            catch (Exception exc)
            {
                gc_uart_open = false;
                ScanForSerialPorts();
                FailedHandler(exc.Message);
            }
        }

        /// <summary>
        /// Rebuilds cbx_com from the ports the system reports and preselects the one equal to
        /// c.gc_default_com_port.
        /// </summary>
        private void ScanForSerialPorts()
        {
            cbx_com.Items.Clear();
            int i = 0, def_port_index = -1;
            foreach (string s in SerialPort.GetPortNames())
            {
                // The comparison is case-sensitive. With ports COM1 and COM3 and a default of
                // COM3, def_port_index becomes 1. If more than one port matches, the last match
                // wins.
                if(string.Compare(c.gc_default_com_port, s)==0) def_port_index = i;
                cbx_com.Items.Add(s);
                i++;
            }
            // When no port matches, the index stays at -1, which leaves the combo box with no
            // selection.
            cbx_com.SelectedIndex = def_port_index;
        }

        /// <summary>
        /// The timer is one-shot: it disables itself and passes an empty string, which
        /// FailedHandler shows as an answer time out.
        /// </summary>
        private void tmr_uart_answ_to_Tick(object sender, EventArgs e)
        {
            tmr_uart_answ_to.Enabled = false;
            FailedHandler("");
        }

        /// <summary>
        /// Can be called from any thread and is the common end point for every failed exchange. It
        /// resets the operation flags so that a new read or write can start.
        /// </summary>
        public void FailedHandler(string err)
        {
            // If called off the UI thread, it re-enters itself through Invoke and returns, so the
            // code below only ever touches controls on the UI thread.
            if (btn_rd.InvokeRequired || btn_save.InvokeRequired || pb_rw.InvokeRequired)
            {
                this.Invoke(new FailedHandlerDelegate(FailedHandler), new object[] { err });
                return;
            }

            // A message is shown only while a read or write is in progress and test mode is off.
            // Failures with no operation running are only counted.
            if (gc_reading || gc_writing)
            {
                if (!c.gc_test_mode)
                {
                    if(err.Length==0)
                        MessageBox.Show("Failed. Answer time out.");
                    else
                        MessageBox.Show("Failed. " + err);
                }
            }

            // A failed read discards any partly filled settings, so the save, default and template
            // buttons below become disabled.
            if (gc_reading)
                usep_sett.Clear();

            // gc_err_cnt counts failures in a row; it goes back to 0 on every acknowledgement
            // packet.
            gc_err_cnt++;
            btn_rd.Enabled = true;
            btn_save.Enabled = usep_sett.Count > 0;
            btn_set_default.Enabled = usep_sett.Count > 0;

            btn_tpl_load.Enabled = usep_sett.Count > 0;
            btn_tpl_save.Enabled = usep_sett.Count > 0;

            gc_reading = false;
            gc_writing = false;
            gc_factory_reseting = false;
            pb_rw.Style = ProgressBarStyle.Blocks;
        }

        private void tmr_uart_received_Tick(object sender, EventArgs e)
        {
            // One-shot: it disables itself so that only a new uart_DataReceived call can schedule
            // the next read.
            tmr_uart_received.Enabled = false;
            int len = 0;
            ushort pack_len = 0;
            bool formupd = false;
            // The receive buffer holds 16 KiB; a reply larger than that cannot be parsed.
            byte[] data = new byte[1024 * 16];

            try
            {
                // The number of bytes waiting is recorded in the uart_read_sizes ring, which wraps
                // to index 0 when it reaches the array's length.
                len = uart.BytesToRead;

                if (uart_read_sizes_idx >= uart_read_sizes.Length) uart_read_sizes_idx = 0;
                uart_read_sizes[uart_read_sizes_idx] = len;
                uart_read_sizes_idx++;

                // When more than 16 KiB is waiting, the input buffer is discarded. The Read that
                // follows then throws because len exceeds the buffer, so the catch sets len to 0
                // and nothing is parsed.
                if (len > data.Length)
                    uart.DiscardInBuffer();

                uart.Read(data, 0, len);
                // The first two bytes are read as the packet length in machine byte order. The
                // parser receives that count plus the two length bytes: for 0x10 0x00 it gets 18
                // bytes.
                pack_len = BitConverter.ToUInt16(data, 0);
            }
            catch
            {
                len = 0;
            }

            if (len != 0)
            {
                // Packets are processed only when UP.validate accepts the first len bytes. A
                // rejected reply is dropped silently, and the answer timeout already cancelled by
                // uart_DataReceived is not re-armed.
                if (UP.validate(data, len))
                {
                    List<u_pack> packs = UP.getRspFields(data, 0, (pack_len) + 2);
                    for (int i = 0; i < packs.Count; i++)
                    {
                        switch (packs[i].type)
                        {

                            // Type 2 is a device error: the first data byte selects the text, and
                            // FailedHandler ends the current operation.
                            case 2:
                                switch (packs[i].data[0])
                                {
                                    case 1: gc_err_msg = "CHECK SUM"; break;
                                    case 2: gc_err_msg = "DATA PACKET CORRUPTED"; break;
                                    case 3: gc_err_msg = "UNKNOWN COMMAND"; break;
                                    case 4: gc_err_msg = "WRITE FAILED"; break;
                                    case 5: gc_err_msg = "VERIFY FAILED"; break;
                                    case 6: gc_err_msg = "TABLE TO DEEP"; break;
                                    case 7: gc_err_msg = "OUT OF MEM"; break;
                                    case 8: gc_err_msg = "SETTING NOT FOUND"; break;
                                    case 9: gc_err_msg = "NOT ALL SETTINGS SET"; break;
                                    case 10: gc_err_msg = "SERVICE MODE NOT ALLOWED"; break;
                                    case 11: gc_err_msg = "USER HAVE NO RIGHT TO SET THE SETTING"; break;
                                    case 12: gc_err_msg = "UNKNOWN ERROR"; break;

                                    // Codes outside 1 to 12 are shown in hex, for example 0x0D
                                    // becomes "CODE 0x0D".
                                    default: gc_err_msg = "CODE 0x" + packs[i].data[0].ToString("X2"); break;
                                }
                                FailedHandler("Error: " + gc_err_msg);
                                break;

                            // Type 1 is an acknowledgement. While writing, each acknowledgement
                            // sends the next queued settings part, so the write proceeds one part
                            // per answer.
                            case 1:
                                gc_err_cnt = 0;
                                if (gc_writing)
                                {
                                    if (usep_sett_wr_bytes.Count > 0)
                                    {
                                        // Progress is computed from the parts already sent out of
                                        // gc_writing_prts and truncated to an int. With 10 parts
                                        // and 7 still queued it shows 30.
                                        pb_rw.Value =(int) ((float)(gc_writing_prts - usep_sett_wr_bytes.Count) / gc_writing_prts * 100.0f);
                                        // Each part is wrapped as a single type 12 field in a
                                        // request packet and sent with the default 2000 ms
                                        // timeout.
                                        byte[] data1 = UP.getRqPacket(new List<u_pack>() { new u_pack(12, usep_sett_wr_bytes[0], 0, usep_sett_wr_bytes[0].Length) });
                                        MyUartSend(data1, 0, data1.Length);
                                        // The part is removed only after sending; if the send
                                        // fails, FailedHandler has already run.
                                        usep_sett_wr_bytes.RemoveAt(0);
                                    }
                                    else
                                    {
                                        // An acknowledgement that arrives with the queue empty
                                        // confirms the last part and completes the write.
                                        pb_rw.Value = 100;
                                        gc_writing = false;
                                    }
                                }
                                // An acknowledgement during a factory reset ends the reset and
                                // raises gc_read_when_dev_connected.
                                if (gc_factory_reseting)
                                {
                                    gc_factory_reseting = false;
                                    gc_read_when_dev_connected = true;
                                }
                                break;

                            // Type 3 carries device information as typed subfields. Each value is
                            // taken only when its subfield is present with the expected length;
                            // otherwise the previous value is kept.
                            case 3:
                                UP.getFields(packs[i].data, 0, packs[i].data.Length);
                                List<u_pack> res;

                                res = UP.getFieldsOfType(1, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0)
                                {
                                    if (res[0].data.Length == 4)
                                    {
                                        info_sn = BitConverter.ToUInt32(res[0].data, 0);
                                    }
                                }

                                res = UP.getFieldsOfType(2, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length==2) Array.Copy(res[0].data, info_min_v, 2);

                                res = UP.getFieldsOfType(3, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length!=0) info_boot_v = System.Text.Encoding.Default.GetString(res[0].data);

                                res = UP.getFieldsOfType(4, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length != 0) info_name = System.Text.Encoding.Default.GetString(res[0].data).Replace("\0",string.Empty);

                                res = UP.getFieldsOfType(5, packs[i].data, 0, packs[i].data.Length);
                                // Up to 6 date bytes are copied, but the label below uses only the
                                // first three.
                                if (res.Count != 0 && res[0].data.Length <= 6) Array.Copy(res[0].data, info_prod_date, res[0].data.Length);

                                res = UP.getFieldsOfType(6, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length == 4) info_f_start = BitConverter.ToUInt32(res[0].data, 0);

                                res = UP.getFieldsOfType(7, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length == 4) info_f_end = BitConverter.ToUInt32(res[0].data, 0);

                                res = UP.getFieldsOfType(8, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length == 2) info_page_size = BitConverter.ToUInt16(res[0].data, 0);

                                res = UP.getFieldsOfType(9, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length == 2) info_prt_size = BitConverter.ToUInt16(res[0].data, 0);

                                res = UP.getFieldsOfType(10, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length == 2) Array.Copy(res[0].data, info_v, 2);

                                res = UP.getFieldsOfType(11, packs[i].data, 0, packs[i].data.Length);
                                if (res.Count != 0 && res[0].data.Length == 2) info_prt_max_size = BitConverter.ToUInt16(res[0].data, 0);

                                // The minor version is padded to two digits, so version bytes 1
                                // and 5 show as "v1.05".
                                lb_d_dev.Text = info_name + " v" + info_v[0].ToString() + "." + info_v[1].ToString("D2") +
                                            " (" + info_prod_date[0].ToString() + "." + info_prod_date[1].ToString() + "." + info_prod_date[2].ToString() + ")";

                                lb_d_sn.Text = "SN: " + info_sn.ToString();
                                gc_dev_connected = true;
                                gc_conn_try = 0;
                                gc_dev_info_received = true;
                                break;

                            // Type 8 is a supported-types list sent in a single packet. It
                            // completes the read at once.
                            case 8:

                                List<byte[]> sp = new List<byte[]>();
                                sp.Add(packs[i].data);
                                usep_types = USEP.GetSupportedFromData(sp);

                                pb_rw.Value = 100;
                                gc_reading = false;
                                pb_rw.Style = ProgressBarStyle.Blocks;
                                break;
                            // Type 9 is a supported-types list split into parts, collected in
                            // usep_types_prt. If ExtractDataParts returns null, usep_types keeps
                            // its previous value.
                            case 9:

                                usep_types_prt.Add(packs[i].data);
                                if (USEP.LastDataPartReceived(usep_types_prt))
                                {

                                    string r = "";
                                    List<byte[]> bt = USEP.ExtractDataParts(usep_types_prt, ref r);
                                    if (bt != null)
                                    {
                                        usep_types = USEP.GetSupportedFromData(bt);
                                    }

                                    pb_rw.Value = 100;
                                    gc_reading = false;
                                    pb_rw.Style = ProgressBarStyle.Blocks;
                                }
                                else
                                {
                                    // uart_DataReceived cancelled the answer timeout, so it is
                                    // re-armed here to wait for the next part.
                                    tmr_uart_answ_to.Enabled = true;
                                }
                                break;
                            // Type 10 carries device information in the USEP field format. It
                            // completes the read and is decoded by InfoReceivedFromIP.
                            case 10:
                                List<byte[]> y = new List<byte[]>();
                                y.Add(packs[i].data);

                                pb_rw.Value = 100;
                                pb_rw.Style = ProgressBarStyle.Blocks;
                                gc_reading = false;

                                InfoReceivedFromIP(USEP.GetFieldsFromData(y));
                                break;
                            // Type 11 is the settings read, collected in parts in the same way as
                            // type 9 and sharing usep_types_prt with it.
                            case 11:

                                usep_types_prt.Add(packs[i].data);
                                if (USEP.LastDataPartReceived(usep_types_prt))
                                {

                                    string r = "";
                                    List<byte[]> bt = USEP.ExtractDataParts(usep_types_prt, ref r);
                                    if (bt != null)
                                    {
                                        // The form is refreshed only after the packet loop,
                                        // through formupd, so ReloadIF runs at most once per
                                        // received reply.
                                        usep_sett = USEP.GetFieldsFromData(bt);
                                        formupd = true;
                                    }
                                    else
                                        MessageBox.Show("Reading failed, not all parts received.");

                                    pb_rw.Value = 100;
                                    pb_rw.Style = ProgressBarStyle.Blocks;
                                    gc_reading = false;
                                }
                                else
                                {
                                    tmr_uart_answ_to.Enabled = true;
                                }
                                break;
                        }
                        
                    }
                }
            }

            if (formupd)
            {
                ReloadIF();
            }
        }

        /// <summary>
        /// Applies USEP information fields to the info_ state and then refreshes the device labels
        /// through UpdInfoUI. Fields with no data items are skipped.
        /// </summary>
        public void InfoReceivedFromIP(List<usep_field> sett)
        {
            foreach (usep_field sf in sett)
            {
                if (sf.data.Count != 0)
                {
                    // Scalar fields take their value from the first data item read as raw bytes.
                    // Types 0x600 and 0x601 use their data list directly instead.
                    byte[] ua = sf.data[0] as byte[];
                    if (sf.type == 2) info_prt_max_size = BitConverter.ToUInt16(ua, 0);
                    if (sf.type == 3) Array.Copy(ua, info_v, 2);
                    if (sf.type == 4) Array.Copy(ua, info_prod_date, 3);
                    if (sf.type == 7) info_name = Encoding.ASCII.GetString(ua);
                    if (sf.type == 8) info_bi = BitConverter.ToUInt32(ua, 0);
                    if (sf.type == 9) info_sn = BitConverter.ToUInt32(ua, 0);
                    if (sf.type == 10) info_modem = Encoding.ASCII.GetString(ua).Replace("\"","");

                    // Type 0x0203 sets the online flag from its first byte, where 1 means online,
                    // and records that an online status has been received.
                    if (sf.type == 0x0203)
                    {
                        info_online = false;
                        info_online_received = true;
                        if (ua[0] == 1) info_online = true;
                    }

                    // Status bytes other than 0, 1 and 2 leave info_pdx_pc_pass_status unchanged.
                    if (sf.type == 0x0413)
                    {
                        if (ua[0] == 0) info_pdx_pc_pass_status = "Checking PC password, it may take about 1 min..";
                        if (ua[0] == 1) info_pdx_pc_pass_status = "PC password is OK";
                        if (ua[0] == 2) info_pdx_pc_pass_status = "PC password is wrong";
                    }

                    // Type 0x600 holds the test-mode state as nested subfields: 0 is the mode
                    // byte, 1 the outputs, 2 the inputs, 3 the voltage and 6 the access-point
                    // flag.
                    if (sf.type == 0x600)
                    {
                        foreach (usep_field ssf in sf.data)
                        {
                            if (ssf.type == 0)
                            {
                                byte[] o = ssf.getBytes();
                                if (o.Length != 0) info_tst_mode = o[0];
                            }
                            if (ssf.type == 1)
                            {
                                // All outputs are cleared first, so outputs that are missing from
                                // the field read as off. Entries whose type is not a valid index
                                // into info_tst_outs are ignored.
                                for (int i = 0; i < info_tst_outs.Length; i++) info_tst_outs[i] = false;
                                foreach (usep_field outs in ssf.data)
                                {
                                    if (outs.type < info_tst_outs.Length)
                                    {
                                        byte b = 0;
                                        // The value comes from the subfield of type 0. If there
                                        // are several, the last one wins, and any non-zero byte
                                        // means on.
                                        foreach (usep_field outsv in outs.data)
                                        {
                                            if (outsv.type == 0)
                                                if (outsv.getBytes().Length != 0)
                                                    b = outsv.getBytes()[0];
                                        }
                                        if (b != 0) info_tst_outs[outs.type] = true;
                                    }
                                }
                            }
                            if (ssf.type == 2)
                            {
                                for (int i = 0; i < info_tst_ins.Length; i++) info_tst_ins[i] = false;
                                foreach (usep_field ins in ssf.data)
                                {
                                    if (ins.type < info_tst_ins.Length)
                                    {
                                        byte b = 0;
                                        foreach (usep_field insv in ins.data)
                                        {
                                            if (insv.type == 0)
                                                if (insv.getBytes().Length != 0)
                                                    b = insv.getBytes()[0];
                                        }
                                        if (b != 0) info_tst_ins[ins.type] = true;
                                    }
                                }
                            }
                            if (ssf.type == 3)
                            {
                                foreach (usep_field tsps in ssf.data)
                                {
                                    if (tsps.type == 0)
                                    {
                                        byte b1 = 0;
                                        if (tsps.getBytes().Length != 0) b1 = tsps.getBytes()[0];
                                        // The voltage byte is in tenths of a volt. A value of 123
                                        // gives "12,3V" and 12.3, written with a comma as the
                                        // decimal separator.
                                        info_tst_voltage = (b1 / 10).ToString() + "," + (b1 % 10).ToString() + "V";
                                        info_tst_voltage_f = b1 / 10.0f;
                                    }
                                }
                            }
                            if (ssf.type == 6)
                            {
                                byte[] q = ssf.getBytes();
                                info_ap_active = false;
                                if (q.Length != 0)
                                {
                                    if (q[0] != 0) info_ap_active = true;
                                }
                            }
                        }
                    }

                    // Type 0x601 appends its data items to module_log. Any exception raised while
                    // appending is swallowed.
                    if (sf.type == 0x601)
                    {
                        try
                        {
                            module_log.AddRange(sf.data);
                        }
                        catch
                        {

                        }
                    }
                }
            }
            // The connected flags are set on every call, even when sett is empty. An exception
            // while building the texts or updating the UI is swallowed.
            try
            {
                string name_v_date = info_name + " v" + info_v[0].ToString() + "." + info_v[1].ToString("D2") +
                    " (" + info_prod_date[0].ToString() + "." + info_prod_date[1].ToString() + "." + info_prod_date[2].ToString() + ")";
                string sn_text = "SN: " + info_sn.ToString();

                gc_dev_connected = true;
                gc_conn_try = 0;
                gc_dev_info_received = true;

                // info_bi is padded to ten digits, so 42 is shown as "0000000042".
                UpdInfoUI(name_v_date, sn_text, info_pdx_pc_pass_status, info_bi.ToString("D10"));
            }
            catch
            {

            }
        }
    }
}
