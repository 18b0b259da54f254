/*
 * Runs a production test of a WL800 module from the form. A USB HID tester board is polled for its
 * power state and ADC readings, and the module is driven first over a serial port and then over
 * WiFi. USB library events are moved onto the UI thread and update shared fields (info_tst_cr2_on,
 * adc, adcf, info_tst_cr2_in_volt), which the timers read. tmr_usb_scan sends the tester a start
 * or poll report on each tick. tmr_test_Tick runs a numbered step machine in gc_test_mode_step,
 * where -1 means idle. btn_tst_auto_start must open the COM port and set step 0 first; after that,
 * each step waits for its condition, logs to prog_txt, sends the next command and calls
 * start_test_cycle, while timeouts go to repeat_test_cycle or TestFailed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using ManagedWifi;
using System.Resources;

using System.Xml.Serialization;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


using UsbLibrary;

namespace WL800_Loader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs when the tester board is unplugged. The library may raise this on a non-UI thread,
        /// so the handler calls itself again through Invoke and only changes form state on the UI
        /// thread.
        /// </summary>
        private void usb_OnSpecifiedDeviceRemoved(object sender, EventArgs e)
        {

            if (this.InvokeRequired)
                this.Invoke(new EventHandler(usb_OnSpecifiedDeviceRemoved), new Object[] { sender, e });
            else
            {
                // Clearing the power flag and name makes tmr_test_Tick show the tester as off.
                // btn_tst_auto_start will then refuse to start unless the force flag is set.
                info_tst_cr2_on = false;
                info_tst_cr2_name = "";
                // Stops the scan timer, so its ticks do not call WR_USB against a missing device
                // and pop up the "not connected" box again and again.
                tmr_usb_scan.Enabled = false;
            }

        }

        /// <summary>
        /// The USB library needs the form's window handle to receive device arrival and removal
        /// messages. It is registered only after base.OnHandleCreated, because that is when Handle
        /// exists.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            usb.RegisterHandle(Handle); // Registers the windows handle for usb
        }

        /// <summary>
        /// Every window message is handed to the USB library before normal processing. Without
        /// this, the device-added and device-removed events above would never fire.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Let the usb object parse messages
            usb.ParseMessages(ref m);
            base.WndProc(ref m);
        }

        /// <summary>
        /// Handles an input report from the tester. Like the removal handler, it calls itself again
        /// through Invoke so the shared fields and arrays are only written on the UI thread.
        /// </summary>
        private void usb_OnDataRecieved(object sender, DataRecievedEventArgs args)
        {
            if (this.InvokeRequired)
            {

                try
                {
                    // Invoke also throws any exception raised by the handler body on the UI
                    // thread. Such an exception, or a failed invoke, is written to the console and
                    // that report is dropped.
                    this.Invoke(new DataRecievedEventHandler(usb_OnDataRecieved), new Object[] { sender, args });
                }
                catch (Exception ex)
                {

                    Console.WriteLine(ex.ToString());
                }



            }
            else
            {
                // Byte 0 of the report is the report ID, so the reply layout starts at index 1.
                // '@' equals 0x40, the same first byte that every WR_USB call in this file sends.
                // Byte 2 selects the reply type, matching the 0x10 and 0x12 codes sent after 0x40.
                byte[] d = args.data;
                if (d[1] == '@')
                {

                    // This sets a default for every '@' reply. Cases 0x10 and 0x34 below override
                    // it from byte 3, and 0x12 keeps it.
                    if (d[2] == '=' || d[3] == 'd') info_tst_cr2_on = true;
                    else info_tst_cr2_on = false;
                    switch (d[2])
                    {
                        // Reply to the start command {0x40,0x10,x}: the tester counts as on only
                        // when byte 3 is 'd'.
                        case 0x10:
                            info_tst_cr2_on = false;
                            if (d[3] == 'd')
                            {
                                info_tst_cr2_on = true;

                            }

                            break;

                        // Reply to the poll {0x40,0x12,0}. When byte 3 is 'd', seven 16-bit
                        // big-endian ADC values follow from byte 4. For example, bytes 0x0B,0xB8
                        // at indices 4 and 5 give adc[0] = 3000.
                        case 0x12:

                            if (d[3] == 'd')
                            {
                                byte x;
                                float vFactor = 3.0f;
                                // Each loop step combines a high byte and a low byte, so the loop
                                // reads bytes 4 through 17. The report must be at least 18 bytes
                                // long for this to work.
                                for (x = 0; x < 7; x++) adc[x] = (ushort)((d[4 + x * 2] << 8) | (d[5 + x * 2]));

                                // jei VCC buvo > 3,3V - mazinam koeficienta

                                try
                                {
                                    // Picks the scale reference from channel 3. For example,
                                    // adc[3]=1500 gives 4915.2/1500 = 3.2768, which rounds to
                                    // 3.28; that is above 3.14, so vFactor = 3.3. If adc[3] is 0,
                                    // the float division gives infinity and the decimal cast
                                    // throws. The empty catch then leaves vFactor at 3.0.
                                    if ((float)Math.Round((decimal)(4915.2f / adc[3]), 2, MidpointRounding.AwayFromZero) > 3.14) vFactor = 3.3f;
                                    else vFactor = 3.0f;
                                }
                                catch { }



                                // Stored so that AdcToString, called from tmr_test_Tick, uses the
                                // same scale as this reply.
                                info_tst_cr2_in_mcuvolt = vFactor;

                                try
                                {
                                    // Converts channel 0 to a supply voltage, rounded to 0.1. For
                                    // example, with vFactor 3.0 and adc[0]=3000: 3.0*3000/4096 =
                                    // 2.197, then *77/15 = 11.28, which rounds to 11.3. This value
                                    // is checked against 12.5–13.5 V at start and used by the
                                    // calibration steps 22–27.
                                    float val = vFactor * adc[0] / 4096.0f;
                                    val = (val * 77) / 15;

                                    val = (float)Math.Round((decimal)val, 1, MidpointRounding.AwayFromZero);

                                    info_tst_cr2_in_volt = val;
                                }
                                catch { }


                                try
                                {
                                    // Fills adcf with every channel scaled to volts at two
                                    // decimals. Steps 6–9 of the test compare adcf[5] and adcf[6]
                                    // against 1 V.
                                    for (int i = 0; i < adc.Length; i++)
                                    {
                                        float val = vFactor * adc[i] / 4096.0f;
                                        val = (float)Math.Round((decimal)val, 2, MidpointRounding.AwayFromZero);

                                        adcf[i] = val;
                                    }
                                }
                                catch { }
                            }
                            break;

                        // For reply type 0x34, any non-zero byte 3 marks the tester as on.
                        case 0x34:

                            info_tst_cr2_on = false;
                            if (d[3] != 0x00)
                            {
                                info_tst_cr2_on = true;

                            }
                            break;


                        default:

                            break;


                    }

                }
            }
        }


        /// <summary>
        /// Formats one ADC channel as volts with two decimals. For example, mcuV 3.3 and a raw
        /// value of 2048 give 1.65, shown as "1.65V". If the index is out of range or the
        /// conversion throws, it returns "-" so the status labels never break the timer tick.
        /// </summary>
        string AdcToString(int adc_nr, float mcuV)
        {

            string str;
            try
            {
                float val = mcuV * adc[adc_nr] / 4096.0f;
                val = (float)Math.Round((decimal)val, 2, MidpointRounding.AwayFromZero);

                str = val.ToString() + "V";
            }
            catch
            {

                str = "-";

            }
            return str;
        }


        private void usb_OnDataSend(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sends a single command byte as the whole payload.
        /// </summary>
        public void WR_USB(byte komanda)
        {
            byte[] buff = { 0 };
            buff[0] = komanda;

            WR_USB(buff);

        }

        /// <summary>
        /// Note the argument order: komanda is the second parameter but is placed first in the
        /// payload, followed by the data byte.
        /// </summary>
        public void WR_USB(byte bytes, byte komanda)
        {
            byte[] buff = new byte[2];
            buff[0] = komanda;
            buff[1] = bytes;
            WR_USB(buff);
        }

        /// <summary>
        /// Puts the command byte in front of the given payload. For example, {0x12,0} with komanda
        /// 0x40 becomes {0x40,0x12,0}.
        /// </summary>
        public void WR_USB(byte[] bytes, byte komanda)
        {
            byte[] buff = new byte[bytes.Length + 1];
            Array.Copy(bytes, 0, buff, 1, bytes.Length);
            buff[0] = komanda;
            WR_USB(buff);
        }

        /// <summary>
        /// Sends a payload to the tester as one HID output report. The payload is copied after a
        /// zero report-ID byte, and the rest of the report stays zero.
        /// </summary>
        public void WR_USB(byte[] bytes)
        {
            // gauname reporto pilna dydi. Mes naudojame 64 bitu paketus, 
            // hid reporto dydis visada 64+1.
            // todel inicializuojam pagal konkretaus prietaiso parametrus.
            // reporto pirmas baitas visada 0.

            // dazniausiai nera reikalo issiusti 64 baitu informacijos vieno prietaiso 
            // komandai perduoti, todel is musu pranesimo /bytes/ paketam kopijuojam tik tiek, kiek telpa i
            // pranesimo dydi.
            try
            {

                if (usb.SpecifiedDevice != null) //prietaisas prijungtas
                {
                    // The buffer is sized from the device's own output report length, so the
                    // payload must fit in that length minus one byte. A longer payload makes
                    // Array.Copy throw; the catch below logs it and nothing is sent.
                    byte[] buff = new byte[(usb.SpecifiedDevice as HIDDevice).OutputReportLength];
                    for (byte i = 0; i < (usb.SpecifiedDevice as HIDDevice).OutputReportLength; i++)
                    {

                        buff[i] = 0;
                    }
                    Array.Copy(bytes, 0, buff, 1, bytes.Length);

                    usb.SpecifiedDevice.SendData(buff);

                }
                else //prietaisas neprijungtas
                {

                    // Without a device the scan timer is stopped first. Otherwise each of its
                    // ticks would call this method again and open another message box.
                    tmr_usb_scan.Enabled = false;
                    MessageBox.Show("CANREADER2 neprijungtas!! ");

                }

            }
            catch (Exception ex)
            {

                Console.WriteLine(ex.ToString());
               

            }
        }







        /// <summary>
        /// The manual test buttons below send fixed three- or four-byte reports. {0x40,0x10,n} is
        /// the start command whose reply is handled under 0x10. {0x40,0x13,k,s} drives tester
        /// output k (1 to 5) to state s (1 = on, 0 = off). The auto test uses the same reports in
        /// steps 9–25.
        /// </summary>
        private void btn_tst_cr2_start_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x10, 1 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_stop_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x10, 0 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_dur_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x2, 1 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_gam_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x4, 1 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_komf_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x5, 1 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_bag_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x3, 1 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_deg_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x1, 1 };
            WR_USB(buff);
        }
        private void btn_tst_cr2_out_dur_off_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x2, 0 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_gam_off_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x4, 0 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_komf_off_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x5, 0 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_bag_off_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x3, 0 };
            WR_USB(buff);
        }

        private void btn_tst_cr2_out_deg_off_Click(object sender, EventArgs e)
        {
            byte[] buff = { 0x40, 0x13, 0x1, 0 };
            WR_USB(buff);
        }

        /// <summary>
        /// Keeps the tester talking. While it is not marked on, the start report is resent each
        /// tick. Once it is on, each tick sends the 0x12 poll, whose reply refreshes adc, adcf and
        /// the supply voltage.
        /// </summary>
        private void tmr_usb_scan_Tick(object sender, EventArgs e)
        {

            if (!info_tst_cr2_on)
            {

                byte[] buff = { 0x40, 0x10, 1 };
                WR_USB(buff);
            }
            else
            {
                byte[] buff = { 0x40, 0x12, 0 };
                WR_USB(buff);

            }
        }

        /// <summary>
        /// Reopens the serial port on the configured name and switches the UI to COM mode. Closing
        /// first lets the port name change even if the port is already open. Any failure only shows
        /// a message, so callers cannot tell whether the port opened.
        /// </summary>
        void OpenCom()
        {
            try
            {
                rb_mode_com.Checked = true;
                if (uart.IsOpen) uart.Close();
                uart.PortName = c.gc_default_com_port;
                uart.Open();



            }
            catch
            {

              
                MessageBox.Show("Prijunkite USB-SERIAL adapteri arba patikslinkite COM porto numeri settings.ini faile");


            }
        }
        private void btn_tst_com_open_Click(object sender, EventArgs e)
        {
          OpenCom();
        }

        private void btn_tst_com_close_Click(object sender, EventArgs e)
        {
            if (uart.IsOpen) uart.Close();
        }

        /// <summary>
        /// Ends the auto test as failed. The last line of prog_txt is kept as the failure message
        /// because each step appends " - OK\n" followed by the description of the next step, so the
        /// last line names the step that was running. Setting the step to -1 stops the machine on
        /// the next tick.
        /// </summary>
        private void TestFailed()
        {
            test_step_failed = gc_test_mode_step;
            string[] subs = prog_txt.Split('\n');
            if (subs.Length > 0)
                test_failed_msg = subs[subs.Length - 1];

            btn_tst_auto_print_err.Enabled = true;
            prog_txt += " - NEPAVYKO\n";
            gc_test_mode_step = -1;
            rtb_test_auto.BackColor = Color.Salmon;
        }

        /// <summary>
        /// Retries the current step up to three times, counted per step in retry; the fourth call
        /// fails the test. Stepping back one makes the next tick rerun the previous step's action,
        /// whose start_test_cycle returns to this step. A non-zero go_back jumps straight to that
        /// step instead. For example, 21 reruns the whole voltage calibration while the count stays
        /// on the step that failed.
        /// </summary>
        private void repeat_test_cycle(int go_back)
        {
            // retry gets one entry per step reached through start_test_cycle. A step index outside
            // the list therefore fails immediately instead of indexing past the end.
            if (gc_test_mode_step < retry.Count)
            {

                if (++retry[gc_test_mode_step] <= 3)
                {

                    prog_txt += " - NEPAVYKO\nKartojam " + retry[gc_test_mode_step].ToString();

                    gc_test_mode_step--;

                    if(go_back != 0) gc_test_mode_step = go_back;
                    
                    // Clears the error count so the steps that wait for gc_err_cnt == 0 can go
                    // ahead on the retry.
                    gc_err_cnt = 0;


                }
                else
                {
                    TestFailed();
                }


            }
            else
            {
                TestFailed();


            }

        }

        /// <summary>
        /// Moves to the next step. It adds a retry counter only when that step has none yet, so
        /// going back to an earlier step keeps its old count. Resetting delay makes each step's
        /// timeout count from when the step was entered.
        /// </summary>
        private void start_test_cycle()
        {
            gc_test_mode_step++;
            if (retry.Count < (gc_test_mode_step + 1)) retry.Add(0);
            delay = 0;


        }

        /// <summary>
        /// Dialog callbacks only set flags. tmr_test_Tick reads them in steps 29 and 30, so the
        /// step machine stays on the timer thread.
        /// </summary>
        private void wfd_led_no()
        {
            ledoff = true;
        }

        private void wfd_led_yes()
        {
            ledon = true;
            wfd.Close();
        }

        private void wfd_mygt_cancel()
        {
            mygtfail = true;

        }

        /// <summary>
        /// Main test clock. delay counts ticks since the current step started, and delay2 is a
        /// second counter that some steps reset for their own waits. Every tick also refreshes the
        /// tester status panel, whether or not a test is running.
        /// </summary>
        private void tmr_test_Tick(object sender, EventArgs e)
        {
            delay++;
            delay2++;

            lb_tst_cr2_name.Text = info_tst_cr2_name;

            if (info_tst_cr2_on)
            {
                pnl_tst_cr2_on.BackColor = Color.LawnGreen;

                pnl_tst_cr2_off.BackColor = Color.WhiteSmoke;


            }
            else
            {
                pnl_tst_cr2_on.BackColor = Color.WhiteSmoke;

                pnl_tst_cr2_off.BackColor = Color.LawnGreen;

            }


            // Channels 5 and 6 are shown with the scale chosen by the last 0x12 reply.
            lb_tst_cr2_in_lock.Text = AdcToString(5, info_tst_cr2_in_mcuvolt);
            lb_tst_cr2_in_unl.Text = AdcToString(6, info_tst_cr2_in_mcuvolt);
            lb_tst_cr2_volt.Text = info_tst_cr2_in_volt.ToString() + "V";


            btn_tst_auto_start.Enabled = true;

            // The step machine runs only while gc_test_mode_step is not -1, and the start button
            // stays disabled for that whole time.
            if (gc_test_mode_step != -1)
            {
                btn_tst_auto_start.Enabled = false;
                switch (gc_test_mode_step)
                {
                    // 0 - gauname irangos informacija bei atstatom gamyklinius nustatymus
                    case 0:
                        // gc_dev_info_received is set outside this file. Step 0 waits for it,
                        // shows the device info, and starts a factory reset. If it is not set
                        // within 20 ticks, the test fails straight away with no retry.
                        if (gc_dev_info_received)
                        {
                            rtb_test_auto_devinfo.Text = info_name + " v" + info_v[0].ToString() + "." + info_v[1].ToString("D2") + "\n" + info_sn.ToString() + "\n(20" + info_prod_date[0].ToString("D2") + "." + info_prod_date[1].ToString("D2") + "." + info_prod_date[2].ToString("D2") + ")";

                            prog_txt += " - OK\nAtstatomi gamykliniai nustatymai";

                            start_test_cycle();
                            factory_reset();
                        }
                        else if (delay > 20)
                        {

                            TestFailed();
                        }
                        break;

                    // 1 - ikeliame testavimo nustatymus
                    case 1:

                        // Waits for the factory reset write to finish without errors, then loads
                        // test_settings.tpl. A failed load ends the test. A timeout goes back to
                        // step 0 and repeats the factory reset.
                        if (!gc_writing && gc_err_cnt == 0)
                        {


                            prog_txt += " - OK\nNustatomi testavimo nustatymai";
                            start_test_cycle();

                            if (!LoadSettingsFromFile("test_settings.tpl")) TestFailed();

                        }
                        else if (delay > 10) repeat_test_cycle(0);
                        break;

                    // 2 - aktyvuojam WebAP rezima
                    case 2:

                        if (!gc_writing && gc_err_cnt == 0)
                        {
                            prog_txt += " - OK\nAktyvuojamas AP rezimas";
                            // The flag is cleared before the command is sent, so step 3 only moves
                            // on after a fresh confirmation that the AP is active.
                            info_ap_active = false;
                            SendCmd(new[] { "0600 0006 01" });

                            start_test_cycle();
                            delay2 = 0;
                        }
                        else if (delay > 10) repeat_test_cycle(0);
                        break;
                    // 3 - jungiames prie WebAP
                    case 3:

                        if (!gc_writing && gc_err_cnt == 0)
                        {
                            // delay2 is reset on every tick while the AP is not yet reported
                            // active. The "> 5" check therefore waits more than five ticks after
                            // the AP becomes active before switching from the serial port to WiFi.
                            if (info_ap_active == true)
                            {
                                if (delay2 > 5)
                                {

                                    prog_txt += " - OK\nJungiamasi prie modulio per WiFi";

                                    uart.Close();
                                    rb_mode_wifi.Checked = true;
                                    var go_arg = new List<object>();
                                    go_arg.Add(null);
                                    go_arg.Add(c.gc_ip_addr_dc);
                                    go_arg.Add(c.gc_port);
                                    // The background worker gets a list of null, the module's IP
                                    // address and the port. Step 4 waits for it to finish
                                    // connecting.
                                    bw_waitForConnectionToWL800AP.RunWorkerAsync(go_arg);
                                    start_test_cycle();
                                }

                            }
                            else
                            {
                                if (delay > 40)
                                {
                                    repeat_test_cycle(0);
                                }
                                else
                                {
                                    delay2 = 0;
                                }
                            }
                        }
                        else if (delay > 10) repeat_test_cycle(0);
                        break;

                    // 4 - ijungiam test mode   
                    case 4:
                        // Waits for the IP interface and device info, then sends the command that
                        // switches the module into test mode.
                        if (c.MyIpIf.ready && gc_dev_info_received)
                        {
                            prog_txt += " - OK\nIjungiam test mode";
                            start_test_cycle();
                            SendCmd(new[] { "0600 0000 01" });

                        }
                        else
                        {
                            if (
                                (delay > c.gc_test_mode_so_to + 4)
                                && !bw_waitForConnectionToWL800AP.IsBusy

                            )

                                repeat_test_cycle(0);

                            // When delay reaches the connect timeout, the worker is cancelled and
                            // the link is dropped. Four ticks later, once the worker is no longer
                            // busy, the step is retried. That retry reruns step 3, which only
                            // reconnects if info_ap_active is still set.
                            if (delay == c.gc_test_mode_so_to)
                            {
                                if (bw_waitForConnectionToWL800AP.IsBusy) bw_waitForConnectionToWL800AP.CancelAsync();
                                c.MyIpIf.Disconnect();
                            }
                        }
                        break;

                    // 5 - OUT1 isjungimas
                    case 5:
                        if (!gc_writing)
                        {
                            // info_tst_mode is set outside this file. The output commands start
                            // only after the module reports test mode 1.
                            if (info_tst_mode == 1)
                            {
                                prog_txt += " - OK\nOUT1 isjungiam";
                                start_test_cycle();
                                SendCmd(new[] { "0600 0001 0000 0000 00" });
                            }
                            else if (delay > 10) repeat_test_cycle(0);
                        }
                        break;
                    // 6 - OUT1 ijungimas
                    case 6:
                        if (!gc_writing)
                        {
                            // Steps 6–9 check the tester's analog channels against 1 V. Step 6
                            // expects adcf[6] above 1 after the off command from step 5, and step
                            // 7 expects it below 1 after the on command. Steps 8 and 9 check
                            // adcf[5] the same way for the second output.
                            if (adcf[6] > 1)
                            {
                                prog_txt += " - OK\nOUT1 ijungiam";
                                start_test_cycle();
                                SendCmd(new[] { "0600 0001 0000 0000 01" });

                            }
                            else if (delay > 10) repeat_test_cycle(0);
                        }
                        break;
                    // 7 - DATO isjungimas
                    case 7:
                        if (!gc_writing)
                        {
                            if (adcf[6] < 1)
                            {
                                prog_txt += " - OK\nDATO isjungiam";
                                start_test_cycle();
                                SendCmd(new[] { "0600 0001 0000 0000 00", "0600 0001 0001 0000 00" });

                            }
                            else if (delay > 10) repeat_test_cycle(0);
                        }
                        break;
                    // 8 - DATO ijungimas
                    case 8:
                        if (!gc_writing)
                        {
                            if (adcf[5] > 1)
                            {
                                prog_txt += " - OK\nDATO ijungiam";
                                start_test_cycle();
                                SendCmd(new[] { "0600 0001 0001 0000 01" });

                            }
                            else if (delay > 10) repeat_test_cycle(0);
                        }
                        break;
                    // 9 - DURU UZDARYTAS
                    case 9:
                        if (!gc_writing)
                        {
                            if (adcf[5] < 1)
                            {
                                prog_txt += " - OK\n IN1 nesuveikes";
                                start_test_cycle();
                                SendCmd(new[] { "0600 0001 0001 0000 00" });
                                // From step 9 to step 21, each input is checked low, then high,
                                // then low again, by switching one tester output and reading
                                // info_tst_ins. The pairs are: tester output 2 with input 0,
                                // output 4 with input 1, output 5 with input 3, and output 3 with
                                // input 4.
                                byte[] buff = { 0x40, 0x13, 0x2, 0x0 };
                                WR_USB(buff);


                            }
                            else if (delay > 10) repeat_test_cycle(0);
                        }
                        break;

                    // 10 - DURU ATIDARYTAS
                    case 10:
                        if (!info_tst_ins[0])
                        {
                            prog_txt += " - OK\n IN1 suveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x2, 0x1 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;

                    // 11 - DURU UZDARYTAS
                    case 11:
                        if (info_tst_ins[0])
                        {
                            prog_txt += " - OK\n IN1 nesuveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x2, 0x0 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;

                    // 12 - GAMYKLA UZDARYTA
                    case 12:
                        if (!info_tst_ins[0])
                        {
                            prog_txt += " - OK\n IN2 nesuveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x4, 0x0 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;

                    // 13 - GAMYKLA ATIDARYTA
                    case 13:
                        if (!info_tst_ins[1])
                        {
                            prog_txt += " - OK\n IN2 suveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x4, 0x1 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;
                    // 14 - GAMYKLA UZDARYTA
                    case 14:
                        if (info_tst_ins[1])
                        {
                            prog_txt += " - OK\n IN2 nesuveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x4, 0x0 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;

                    // 15 - KOMFORTAS NESUVEIKES
                    case 15:
                        if (!info_tst_ins[1])
                        {
                            prog_txt += " - OK\n DATI nesuveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x5, 0x0 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;

                    // 16 - KOMFORTAS SUVEIKES
                    case 16:
                        if (!info_tst_ins[3])
                        {
                            prog_txt += " - OK\n DATI suveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x5, 0x1 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;
                    // 17 - KOMFORTAS NESUVEIKES
                    case 17:
                        if (info_tst_ins[3])
                        {
                            prog_txt += " - OK\n DATI nesuveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x5, 0x0 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;

                    // 18 - BAGAZINE KOFERTA UZDARYTA
                    case 18:
                        if (!info_tst_ins[3])
                        {
                            prog_txt += " - OK\n CLK nesuveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x3, 0x0 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;
                    // 19 - BAGAZINE KOFERTA ATIDARYTA
                    case 19:
                        if (!info_tst_ins[4])
                        {
                            prog_txt += " - OK\n CLK suveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x3, 0x1 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;
                    // 20 - BAGAZINE KOFERTA UZDARYTA
                    case 20:
                        if (info_tst_ins[4])
                        {
                            prog_txt += " - OK\n CLK nesuveikes";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x3, 0x0 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10) repeat_test_cycle(0);

                        break;

                    // 21 - VIRSUTINES ITAMPOS KALIBRAVIMAS
                    // tikrinam ar neijungtas zemos itampos mygtukas
                    case 21:
                        // The last input check also sets tester output 1 off before the voltage
                        // calibration begins.
                        if (!info_tst_ins[4])
                        {
                            prog_txt += " - OK\n Itampos kalibavimas, nustatom auksta itampa";
                            start_test_cycle();
                            byte[] buff2 = { 0x40, 0x13, 0x1, 0x0 };
                            WR_USB(buff2);
                        }
                        else if (delay > 10)
                            repeat_test_cycle(0);


                        break;
                    // 22 - ZEMOS ITAMPOS KALIBRAVIMAS
                    // tikrinam zemos itampos mygtuka
                    case 22:
                        // Waits just over two ticks after entering the step, then stores the
                        // present supply reading and switches tester output 1 on.
                        if (delay > 2) // reaguojam i staigu mygtuku parodyma
                        {
                            prog_txt += " - OK\n Itampos kalibavimas, nustatoma zema itampa";
                            start_test_cycle();
                            voltlast = info_tst_cr2_in_volt; // irasom buvusia itampa
                            byte[] buff2 = { 0x40, 0x13, 0x1, 0x1 };
                            WR_USB(buff2);
                        }
                        break;

                    case 23:
                        // Waits until the measured supply has dropped by more than 1 V from
                        // voltlast. It then sends that value in tenths of a volt as two hex
                        // digits. For example, 11.6 V → 116 → "74", giving "0600 0003 0001 74". A
                        // timeout restarts the calibration at step 21.
                        if ((info_tst_cr2_in_volt < (voltlast - 1)) && delay > 2) // palaukiam skirtumo tarp matavimu
                        {
                            prog_txt += " - OK\n Itampos kalibavimas, kalibruojama zema itampa";
                            start_test_cycle();
                            voltlast = info_tst_cr2_in_volt;

                            string x = "0600 0003 0001 ";
                            x += ((byte)Math.Round(info_tst_cr2_in_volt * 10.0f)).ToString("X2");
                            SendCmd(new[] { x });
                        }
                        else if (delay > 10)
                            repeat_test_cycle(21);

                        break;

                    case 24:
                        if (!gc_writing)
                        {
                            // After the low-point write, tester output 1 is switched back off so
                            // the supply returns to its higher level.
                            if (delay > 2) // reaguojam komandos parodyma
                            {
                                prog_txt += " - OK\n Itampos kalibavimas, nustatom auksta itampa";
                                start_test_cycle();
                                byte[] buff2 = { 0x40, 0x13, 0x1, 0x0 };
                                WR_USB(buff2);
                            }
                            else if (delay > 10)
                                repeat_test_cycle(21);
                        }
                        break;
                    // 25 - AUKSTOS ITAMPOS KALIBRAVIMAS
                    // tikrinam auksto itampos mygtuka
                    case 25:
                        // The mirror of step 23. It waits for a rise of more than 1 V and sends
                        // the reading in tenths of a volt as hex under "0002".
                        if ((info_tst_cr2_in_volt > (voltlast + 1)) && delay > 2) // palaukiam skirtumo tarp matavimu
                        {
                            prog_txt += " - OK\n Itampos kalibavimas, kalibruojama auksta itampa";
                            start_test_cycle();
                            voltlast = info_tst_cr2_in_volt;

                            string x = "0600 0003 0002 ";
                            x += ((byte)Math.Round(info_tst_cr2_in_volt * 10.0f)).ToString("X2");
                            SendCmd(new[] { x });
                        }
                        else if (delay > 10)
                            repeat_test_cycle(21);

                        break;
                    // 26 - ITAMPOS KORELIACIJOS TIKRINIMAS
                    case 26:

                        if (!gc_writing)
                        {
                            prog_txt += " - OK\n Itampos kalibavimas, tikrinam";
                            start_test_cycle();
                        }
                        break;
                    // 27 - ITAMPOS KORELIACIJOS TIKRINIMAS
                    case 27:

                        // Compares info_tst_voltage_f, set outside this file, with the tester's
                        // own reading. For example, 12.95 against 13.0 differs by 0.05 and passes.
                        // If they still differ by more than 0.1 after 10 ticks, both values are
                        // logged and calibration restarts at step 21.
                        if (delay > 3)
                        {
                            if (Math.Abs(info_tst_voltage_f - info_tst_cr2_in_volt) <= 0.1f)
                            {
                                prog_txt += " skirtumas:" + Math.Round(Math.Abs(info_tst_voltage_f - info_tst_cr2_in_volt),2).ToString()+"V";
                                prog_txt += " - OK\n Tikrinam mygtuka nepaspaustas";
                                start_test_cycle();
                            }
                            else
                            if (delay > 10)
                            {
                                prog_txt += " kalibruota:" + info_tst_voltage_f.ToString() + "V reali:" + info_tst_cr2_in_volt.ToString() + "V";
                                repeat_test_cycle(21);
                            }


                        }

                        break;

                    // 28 - UNLOCK MYGTUKAS NEPASPAUSTAS
                    case 28:

                        // Input 2 must read released before the operator is asked to hold the
                        // button. The dialog's cancel button sets mygtfail, which step 29 turns
                        // into a failure.
                        if (!info_tst_ins[2])
                        {
                            prog_txt += " - OK\n Tikrinam mygtuka paspaustas";
                            start_test_cycle();
                            mygtfail = false;
                            wfd = new WifiDialogue();
                            wfd.CancelCallback += new WifiDialogue.CancelkEventHandler(this.wfd_mygt_cancel);
                            wfd.ShowRetry(false);
                            wfd.SetBtnNames("NEUZSIDARO", "OK", "TAIP");
                            wfd.ShowCustomLabel("Spauskite WL800 mygtuka kol langas uzsidaris");
                            wfd.Show(this);

                        }
                        else if (delay > 10)
                        {
                            TestFailed();
                        }
                        break;

                    case 29:



                        // When input 2 reads pressed, the button dialog is closed and LED output 2
                        // is switched on. A yes/no dialog then asks the operator whether the LED
                        // lights. Yes sets ledon and closes the dialog, and no sets ledoff.
                        if (info_tst_ins[2])
                        {
                            prog_txt += " - OK\n Tikrinam LED";
                            start_test_cycle();
                            wfd.Close();
                            ledoff = false;
                            ledon = false;
                            SendCmd(new[] { "0600 0001 0002 0000 01" });
                            wfd = new WifiDialogue();
                            wfd.CancelCallback += new WifiDialogue.CancelkEventHandler(this.wfd_led_no);
                            wfd.RetryCallback += new WifiDialogue.RetryEventHandler(this.wfd_led_yes);
                            wfd.ShowRetry(true);
                            wfd.SetBtnNames("NE", "OK", "TAIP");
                            wfd.ShowCustomLabel("Ar sviecia WL800 LED?");
                            wfd.Show(this);
                            wfd.SetFocusRetry();


                        }
                        else if (mygtfail)
                        {
                            TestFailed();
                        }
                        break;

                    // 30 - LED REZULTATAI
                    case 30:

                        // Waits for either answer. Yes starts a second factory reset and moves on,
                        // and no fails the test.
                        if (ledon || ledoff)
                        {
                            if (ledon)
                            {
                                prog_txt += " - OK\nAtstatomi gamykliniai nustatymai";
                                factory_reset();
                                start_test_cycle();
                            }

                            if (ledoff)
                            { TestFailed(); }
                        }
                        break;

                    // 31 - TESTAS PAVYKO
                    case 31:
                        // Once the final reset write is finished, the test is marked passed. It
                        // then prints a label, runs InsertWork and InsertHistory, drops the WiFi
                        // link and closes the serial port. Local mode is unticked so the next unit
                        // starts with an order selected again.
                        if (!gc_writing)
                        {
                            prog_txt += " - OK\nTESTAS PAVYKO";
                            gc_test_mode_step = -1;
                            rtb_test_auto.BackColor = Color.LawnGreen;

                            SpauzdintiLipduka();
                            InsertWork();
                            InsertHistory();
                            c.MyIpIf.Disconnect();

                            if (uart.IsOpen) uart.Close();
                            chb_test_auto_lokaliai.Checked = false;
                            btn_test_auto_print.Enabled = true;
                        }
                        else if (delay > 10) repeat_test_cycle(0);
                        break;


                }


                // ismestis kuris pabaiga kai mestas erroras ir iskvieciama TestFailed()
                if ((gc_test_mode_step > 4) && !c.MyIpIf.connected) TestFailed();


                // prog is indexed with progi masked to its low two bits, so the spinner cycles
                // through prog[0] to prog[3]. The index stays in that range even after progi
                // overflows to a negative number. The spinner is appended only while a step is
                // running.
                rtb_test_auto.Text = prog_txt;
                if (gc_test_mode_step != -1)
                    rtb_test_auto.Text += prog[progi++ & 0x3];

                // Moves the caret to the end and scrolls there, so the latest progress line stays
                // in view.
                rtb_test_auto.SelectionStart = rtb_test_auto.Text.Length;
                rtb_test_auto.ScrollToCaret();
            }
        }

        private void chb_show_inz_CheckedChanged(object sender, EventArgs e)
        {
            // Adds the engineering tab only if no page named tp_test is present, so repeated
            // checks never add a second copy.
            if (chb_show_inz.Checked)
            {
                foreach (TabPage t in tc_main.TabPages)
                    if (t.Name == "tp_test") return;

                tc_main.TabPages.Add(tp_test);

            }
            else
            {
                foreach (TabPage t in tc_main.TabPages)
                    if (t.Name == "tp_test") tc_main.TabPages.RemoveByKey("tp_test");


            }


        }



        private void btn_test_auto_devinfo_Click(object sender, EventArgs e)
        {
            rtb_test_auto_devinfo.Text = "Vykdoma..";
            string devSer;

            // With an empty console box, the label routine runs and its returned text is shown.
            // Otherwise the box's text is passed as arguments to the external executable, and its
            // output is shown.
            if (this.tb_console_tst.Text.Length == 0)
            {

                devSer = SpauzdintiLipduka();
            }
            else
            {
                devSer = Run(c.gc_gvs_exe_path, this.tb_console_tst.Text);
            }

            rtb_test_auto_devinfo.Text = devSer;
        }



        private void btn_test_auto_un_select_Click(object sender, EventArgs e)
        {
            this.rtb_test_auto_db_err.Text = "";
            AtnaujintiLydrascius();
            // AtnaujintiOperatorius appends to the combo box without clearing it. Loading only
            // when the list is empty keeps the operators from appearing twice.
            if (cbx_test_auto_operator.Items.Count == 0) AtnaujintiOperatorius();
        }

        private void chb_test_auto_all_uzsak_CheckedChanged(object sender, EventArgs e)
        {
            CheckState chState = CheckState.Unchecked;
            if (this.chb_test_auto_all_uzsak.Checked) chState = CheckState.Checked;

            for (int i = 0; i < chbl_test_auto_uzsakymai.Items.Count; i++)
            {
                chbl_test_auto_uzsakymai.SetItemCheckState(i, chState);
            }
        }

        private void chb_test_auto_lokaliai_CheckedChanged(object sender, EventArgs e)
        {
            // Local mode runs without an order, so every order is unticked and the list is
            // disabled while it is on.
            if (this.chb_test_auto_lokaliai.Checked)
            {

                for (int i = 0; i < chbl_test_auto_uzsakymai.Items.Count; i++)
                {
                    chbl_test_auto_uzsakymai.SetItemChecked(i, false);
                }

            }
            chbl_test_auto_uzsakymai.Enabled = !this.chb_test_auto_lokaliai.Checked;
           
        }

        private void btn_tst_auto_start_Click(object sender, EventArgs e)
        {
            // prijungtas testavimo prietaisas
            if (!c.gc_test_mode_force_start)
            {
                if (info_tst_cr2_on == false)
                {
                    MessageBox.Show("Prijunkite CANREADER2");
                    return;
                }
                //Pasirinktas operatorius
                if (cbx_test_auto_operator.SelectedIndex == -1)
                {
                    MessageBox.Show("Pasirinkite operatoriu");
                    return;
                }
                // Pasirinktas bent vienas užsakymas
                if (chbl_test_auto_uzsakymai.CheckedItems.Count == 0 && !chb_test_auto_lokaliai.Checked)
                {
                    MessageBox.Show("Pasirinkite uzsakyma");
                    return;
                }

                if (info_tst_cr2_in_volt < 12.5f || info_tst_cr2_in_volt > 13.5f)
                {
                    MessageBox.Show("Nustatykite saltinio itampa nuo 12,5V iki 13,5V");
                    return;
                }
            }
            //igalinama direktivine WL800 komandu rege
            try
            {
                // Same serial open as OpenCom, but this path returns on failure so the step
                // machine is never started without the port.
                rb_mode_com.Checked = true;
                if (uart.IsOpen) uart.Close();
                uart.PortName = c.gc_default_com_port;
                uart.Open();


            }
            catch
            {                
                MessageBox.Show("Prijunkite USB-SERIAL adapteri arba patikslinkite COM porto numeri settings.ini faile");
                return;
            }

            btn_tst_auto_print_err.Enabled = false;
            btn_test_auto_print.Enabled = false;
            this.rtb_test_auto_db_err.Text = "";
            gc_test_mode_step = -1;

            // Any earlier WiFi attempt is cancelled and dropped, so step 4 of the new run does not
            // see a stale connection.
            if (bw_waitForConnectionToWL800AP.IsBusy) bw_waitForConnectionToWL800AP.CancelAsync();
            c.MyIpIf.Disconnect();


            delay = 0;
            // Only step 0's retry counter is created here; start_test_cycle adds the rest. Setting
            // the step to 0 last is what lets the next tmr_test_Tick begin the run.
            this.retry.Clear();
            this.retry.Add(0);
            gc_test_mode_step = 0;
            prog_txt = "Jungiamasi prie modulio per USB-SERIAL adapteri";
            rtb_test_auto.BackColor = Color.WhiteSmoke;
            this.rtb_test_auto_devinfo.Text = "";
            


        }

        private void btn_tst_auto_stop_Click(object sender, EventArgs e)
        {
            if (bw_waitForConnectionToWL800AP.IsBusy) bw_waitForConnectionToWL800AP.CancelAsync();
            c.MyIpIf.Disconnect();
            if (uart.IsOpen) uart.Close();
            // TestFailed records the step that was running and marks the log red; the step is then
            // held at -1 so the machine stays idle.
            TestFailed();
            gc_test_mode_step = -1;


        }

        private void btn_test_auto_print_Click(object sender, EventArgs e)
        {
            SpauzdintiLipduka();

        }

        private void btn_tst_auto_print_err_Click(object sender, EventArgs e)
        {
            SpauzdintiErrLipduka();

        }

        /// <summary>
        /// GVS vykdymui
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string Run(string fileName, string args)
        {
            // Runs the executable with no window and captures its standard output. ReadToEnd
            // blocks until the process closes its output, so the calling UI handler waits for it.
            string output = string.Empty;
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName);
            startInfo.UseShellExecute = false;
            startInfo.Arguments = args;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.CreateNoWindow = true;

            using (Process process = Process.Start(startInfo))
            {
                output = process.StandardOutput.ReadToEnd();
            }

            // desktopas grazina "Command failed." per konsole kai problemos - kartojam
            if (output.Contains("Command failed."))
            {
                System.Threading.Thread.Sleep(1000);
                using (Process process = Process.Start(startInfo))
                {
                    output = process.StandardOutput.ReadToEnd();
                }
            }
            // perziurim dar karta ar neliko "Command failed
            if (output.Contains("Command failed."))
            {

                rtb_test_auto_db_err.ForeColor = Color.Red;
                rtb_test_auto_db_err.Text += "SERVERIO KLAIDA, PRANESTI JONUI PETRAICIUI!!!\n\n";
                rtb_test_auto_db_err.Text += output+"\n";


            }

            Console.WriteLine(args + ":\n" + output);
            return output;
        }

        /// <summary>
        /// Atnaujina 'operatorius' lentele
        /// </summary>
        public void AtnaujintiOperatorius()
        {

            // Asks the executable for the list of staff. A failed command leaves the combo box
            // unchanged.
            string ans = Run(c.gc_gvs_exe_path, "-get_darbuotojai testavimas");
            if (!ans.Contains("Command failed."))
            {
                // Any text before the first '{' is skipped, so only the JSON object is passed to
                // the deserializer.
                int index = ans.IndexOf('{');
                if (index != -1)
                {
                    try
                    {
                        // If deserializing throws, the message goes to the console and
                        // KR_operatoriai keeps whatever it held before this call.
                        KR_operatoriai = JsonConvert.DeserializeObject<Operatoriai>(ans.Substring(index));
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }

                    if (KR_operatoriai != null)
                    {

                        // Each operator's darb value is appended in order, and existing items are
                        // not cleared first.
                        foreach (Operatorius op in KR_operatoriai.DarbList)
                        {

                            cbx_test_auto_operator.Items.Add(op.darb);

                        }
                    }


                }
            }
        }
    }








}
