/*
 * IPIF runs a one-request-at-a-time exchange of IPControl.KRBP packets over an IPControl.Socket:
 * after connecting, Register obtains a user id, key and encryption byte, and GetInfo, GetSettings
 * and SetSettings packets are then built with them. The sending flag marks an outstanding request;
 * GetSettings and SetSettings queue packets in packet_buffer while it is set, and the queue drains
 * after each reply or timeout. A one-second timer turns a silent request into Timeout, and three
 * timeouts without a completed reply close the link. DataReceivedEv cuts packets from the byte
 * stream, copies the reply sequence number and raises events by command code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Threading;

namespace WL800_Loader
{
    public partial class Form1 : Form
    {
        public delegate void SetProgressDelegate(int prog);
        public delegate void FailedHandlerDelegate(string err);

        public delegate void UpdInfoUIDelegate(string dev, string sn, string pdx_pc_pass_status, string bi);
        public delegate void ReloadIFDelegate();
        /// <summary>
        /// Members take the values 0 to 6 in the order listed, UP being 0 and UNLOCK_I 6.
        /// </summary>
        enum adcnr { UP, S_MYG, TEMP, INREF, LAMP_I, LOCK_I, UNLOCK_I}
    }

    public class Operatoriai
    {
        public IList<Operatorius> DarbList { get; set; }
    }

    public class Operatorius
    {
        public int tstNr { get; set; }
        public string darb { get; set; }
    }

    public class Lydrasciai
    {
        public IList<Lydrastis> gamPlamList { get; set; }
    }

    public class Lydrastis
    {
        public string lydNr { get; set; }
        public string gamName { get; set; }
        public int likesKiekis { get; set; }
        public int serNum { get; set; }
        public string uzsakovas { get; set; }
        public int lydkiekis { get; set; }
    }

    public class IPIF
    {
        /// <summary>
        /// Received bytes reach DataReceivedEv and connection news reaches ConnectedEv, both handed
        /// to the socket in the constructor.
        /// </summary>
        private IPControl.Socket sock;

        public delegate void IPIFCallbackEventHandlerSettingsReceived(List<usep_field> sett);
        public event IPIFCallbackEventHandlerSettingsReceived SettingsReceivedCallback;

        public delegate void IPIFCallbackEventHandlerInfoReceived(List<usep_field> sett);
        public event IPIFCallbackEventHandlerInfoReceived InfoReivedCallback;

        public delegate void IPIFCallbackEventHandlerTimeout(string err);
        public event IPIFCallbackEventHandlerTimeout CommandSendTimeout;

        public delegate void IPIFCallbackEventHandlerSettingsSaved();
        public event IPIFCallbackEventHandlerSettingsSaved SettingsSaved;
        
        /// <summary>
        /// ready becomes true only after a Register reply carries a 16-byte key, ready_received
        /// only on a command 0x0100 packet, and sending stays true from a send until its reply, an
        /// error reply or a timeout.
        /// </summary>
        public bool ready = false, ready_received = false, sending = false;
        /// <summary>
        /// Counts timeouts since a receive pass last ended with no request outstanding; the third
        /// one disconnects.
        /// </summary>
        public int timeoutCnt = 0;

        public bool connected { get { return sock.Connected(); } }
        public bool connecting { get { return sock.Connecting(); } }
        public bool connfailed { get { return sock.Failed(); } }

        /// <summary>
        /// Compared with Time, which the timer raises once a second after it is zeroed at send, so
        /// with 5 the timeout fires on the fifth tick, 4 to 5 seconds after the send.
        /// </summary>
        public int SocketTimeout = 5; //Seconds

        private System.Windows.Forms.Timer t;

        /// <summary>
        /// Collects command 0x011c payloads until USEP reports the last part; cleared on every new
        /// request and on timeout so parts of an abandoned transfer are not mixed in.
        /// </summary>
        private List<byte[]> usep_settings_prts = new List<byte[]>();
        /// <summary>
        /// First in, first out: only the front packet is sent, and only when no request is
        /// outstanding.
        /// </summary>
        private List<IPControl.KRBP> packet_buffer = new List<IPControl.KRBP>();

        private string ip_to_conn = "";
        public string ap_ip = "192.168.2.1"; // the module's own address on its access point

        /// <summary>
        /// Next sequence number; overwritten with the received SQID plus one on every parsed packet
        /// and incremented before a queued packet is sent.
        /// </summary>
        private ushort sqid = 0;
        /// <summary>
        /// Null until a Register reply supplies a 16-byte value; every later request and every
        /// incoming packet is built or parsed with it.
        /// </summary>
        private byte[] key;
        /// <summary>
        /// Stays 0 until registration succeeds, while Register itself always sends 15.
        /// </summary>
        private UInt32 usrid = 0;
        private byte ENC = 0;
        /// <summary>
        /// Types asked for by the last GetInfo call, used to tell an info reply from a settings
        /// reply that share command 0x011b.
        /// </summary>
        private List<ushort> infotypes = new List<ushort>();
        /// <summary>
        /// Bytes received but not yet consumed as a packet; a packet split across reads waits here
        /// for the rest.
        /// </summary>
        private byte[] indata = new byte[0];

        /// <summary>
        /// Last part number reported in a 0x011c reply; reset only when GetSettings sends directly,
        /// not when a queued request goes out.
        /// </summary>
        public ushort PartsReceived = 0;

        /// <summary>
        /// Seconds since the last send or the last received settings part.
        /// </summary>
        private UInt32 Time = 0;
        /// <summary>
        /// Consecutive ERR replies; any other parsed packet resets it, and the eleventh in a row
        /// disconnects.
        /// </summary>
        private int errCnt = 0;
        public IPIF()
        {
            sock = new IPControl.Socket(DataReceivedEv, ConnectedEv);
            t = new System.Windows.Forms.Timer();
            t.Interval = 1000;
            t.Tick +=
            (st, et) =>
            {
                // A dropped connection clears ready on every tick, so a fresh Register is needed
                // after reconnecting.
                if (sock.Connected() == false)
                    { ready = false; }
                Time++;
                // Only an outstanding request can time out; Timeout clears sending, so each
                // request times out at most once.
                if (sending == true)
                {
                    if (Time >= SocketTimeout)
                    {
                        Timeout("");
                    }
                }
            };
            t.Enabled = true;
            t.Start();
        }

        public void ConnectAP(string port)
        {
            // Resets both flags; Register only sends once the socket reports a connection, so it
            // must be called after connected turns true.
            ip_to_conn = ap_ip;
            sock.Connect(ip_to_conn, port, false);
            ready = false;
            ready_received = false;
        }

        public void ConnectDirect(string ip, string port)
        {
            ip_to_conn = ip;
            sock.Connect(ip, port, false);
            ready = false;
            ready_received = false;
        }

        public void Disconnect()
        {
            Console.WriteLine("IPIF Disconnect");
            // Closes only a connected socket, but clears the flags in every case.
            if(connected)
                sock.Close();
            ready = false;
            ready_received = false;
        }

        /// <summary>
        /// Shared end of a failed request, reached with an empty message from the timer and with
        /// "Error: ..." text for error replies and failed reassembly. It drops collected parts,
        /// notifies listeners, and on the third count resets it and disconnects; it then tries the
        /// next queued packet, and if the socket no longer reports a connection
        /// SendPacketFromBuffer empties the queue instead.
        /// </summary>
        private void Timeout(string err)
        {
            sending = false;
            usep_settings_prts.Clear();
            CommandSendTimeout?.Invoke(err);
            timeoutCnt++;
            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Sending timeout, nr:" + timeoutCnt.ToString() + "\n\n");
            if (timeoutCnt > 2)
            {
                timeoutCnt = 0;
                Disconnect();
            }
            SendPacketFromBuffer();
        }

        private void SendPacketFromBuffer()
        {
            if (packet_buffer.Count != 0)
            {
                // Without a connection every queued packet is discarded rather than kept for
                // later.
                if (sock.Connected() == false)
                {
                    packet_buffer.Clear();
                    return;
                }

                IPControl.KRBP p = packet_buffer[0];
                usep_settings_prts.Clear();
                sending = true;
                // The packet still carries the sequence number current when it was queued; it is
                // restamped with the incremented value so it follows the latest reply.
                sqid++;
                p.UpdateSQID(sqid);
                Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Sending packet from buffer:\n{0}", p.ToString());
                Time = 0;
                sock.Send(p.getData());
                // Removed only after Send, one packet per call; the rest wait for the next reply
                // or timeout.
                packet_buffer.RemoveAt(0);
            }
        }

        public void Register()
        {
            byte[] data = new byte[0];
            byte[] mac = new byte[0];

            ready = false;

            // Takes the address of the first interface reported as up; if none is up the field
            // goes out with an empty payload.
            foreach (NetworkInterface nif in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nif.OperationalStatus == OperationalStatus.Up)
                {
                    mac = nif.GetPhysicalAddress().GetAddressBytes();
                    break;
                }
            }

            data = AddField(data, 0, mac);
            string str = "WL800 Loader";
            // Pads with spaces or cuts to exactly 14 characters, which BigEndianUnicode turns into
            // 28 bytes; "WL800 Loader" has 12, so two spaces are added.
            if (str.Length < 14) while (str.Length < 14) str += ' ';
            if (str.Length > 14) str = str.Substring(0, 14);
            data = AddField(data, 1, Encoding.BigEndianUnicode.GetBytes(str));
            byte[] ff = new byte[] { 1 };
            data = AddField(data, 5, ff);
            // AddField copies its input, so reusing ff for the next field leaves the one already
            // added unchanged.
            ff[0] = 1;
            data = AddField(data, 6, ff);

            // Registration uses user id 15, encryption byte 0 and a null key instead of the
            // assigned values; it ignores sending and is never queued.
            IPControl.KRBP k = new IPControl.KRBP(15, 0, 0, sqid, 0x106, data, null);
            if (sock.Connected() == false)
                return;

            sending = true;
            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Sending packet REGISTER:\n{0}", k.ToString());
            Time = 0;
            sock.Send(k.getData());
        }

        public bool GetInfo(List<UInt16> getinfotypes)
        {
            byte[] data = new byte[0];

            infotypes.Clear();
            // infotypes is replaced before the busy and connection checks, so a refused call still
            // changes how the next 0x011b reply is routed.
            infotypes.AddRange(getinfotypes);

            // Each requested type becomes a data_field entry with no payload.
            foreach (UInt16 inf in getinfotypes)
                data = data_field.Apend(data, inf, null);

            IPControl.KRBP k = new IPControl.KRBP(usrid, 0, ENC, sqid, 0x11b, data, key);
            // Unlike GetSettings, a busy or disconnected interface makes this return false instead
            // of queueing.
            if(sending == true)
                return false;
            if (sock.Connected() == false)
                return false;
            
            sending = true;
            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Sending packet get info:\n{0}", k.ToString());
            Time = 0;
            sock.Send(k.getData());
            return true;
        }

        private bool checkIfGetInfoArrived(List<usep_field> arrived)
        {
            // Counts arrived fields whose type was requested; with {1, 2} requested, fields {2}
            // give true, {2, 5} give 1 ≠ 2 and false, and any reply with more fields than
            // requested types is false.
            if (arrived.Count <= infotypes.Count)
            {
                int cnt = 0;
                foreach (usep_field f in arrived)
                {
                    bool found = false;
                    foreach (UInt16 inf in infotypes)
                        if (f.type == inf)
                            found = true;
                    if (found)
                        cnt++;
                }

                return (cnt == arrived.Count);
            }
            else
                return false;
        }

        public void GetAllSettings()
        {
            // An empty payload is what the log labels a request for all settings.
            byte[] data = new byte[0];

            GetSettings(data);
        }

        public void GetSettings(byte[] data)
        {
            IPControl.KRBP k = new IPControl.KRBP(usrid, 0, ENC, sqid, 0x11b, data, key);

            // A request made while disconnected is dropped silently, neither queued nor reported.
            if (sock.Connected() == false)
                return;

            if (sending == true)
            {
                Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > IPIF bussy adding packet to buffer");
                packet_buffer.Add(k);
                return;
            }

            // A fresh request discards parts left from an earlier transfer.
            usep_settings_prts.Clear();
            sending = true;
            PartsReceived = 0;
            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Sending packet get ALL settings:\n{0}", k.ToString());
            Time = 0;
            sock.Send(k.getData());
        }

        public void GetSettings(List<UInt16> types)
        {
            // Each type takes four bytes, a 2-byte 2 followed by the 2-byte type, both in host
            // order; types {0x10, 0x20} give 02 00 10 00 02 00 20 00 on a little-endian machine,
            // and an empty list gives the same empty payload as GetAllSettings.
            byte[] data = new byte[types.Count * 4];
            for (int i = 0; i < types.Count; i++)
            {
                Array.Copy(BitConverter.GetBytes((UInt16)2), 0, data, i * 4, 2);
                Array.Copy(BitConverter.GetBytes(types[i]), 0, data, i * 4 + 2, 2);
            }

            GetSettings(data);
        }

        public void SetSettings(byte[] s)
        {
            // The payload goes out unchanged as command 0x11d; the matching reply raises
            // SettingsSaved.
            IPControl.KRBP k = new IPControl.KRBP(usrid, 0, ENC, sqid, 0x11d, s, key);
            if (sock.Connected() == false)
                return;

            if (sending == true)
            {
                Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > ====================\n====================\nIPIF bussy adding packet to buffer");
                packet_buffer.Add(k);
                return;
            }

            sending = true;
            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Sending packet set settings:\n{0}", k.ToString());
            Time = 0;
            sock.Send(k.getData());
        }

        private void DataReceivedEv(byte[] d)
        {
            string tt = "";
            // New bytes are appended behind any leftover, so packets are parsed in arrival order.
            byte[] newData = new byte[d.Length + indata.Length];
            Array.Copy(indata, 0, newData, 0, indata.Length);
            Array.Copy(d, 0, newData, indata.Length, d.Length);
            indata = newData;

            // A placeholder marked set lets the loop start; afterwards set tells whether the last
            // parse produced a packet.
            IPControl.KRBP k = new IPControl.KRBP((byte[])null, null);
            k.set = true;
            while (k.set == true)
            {
                if (indata.Length == 0)
                    break;
                k = new IPControl.KRBP(indata, key);
                // Consumed bytes are removed before set is checked, so whatever a failed parse
                // consumed is dropped too, while unparsed bytes stay for the next call.
                byte[] newIndata = new byte[indata.Length - k.bytesProccessed];
                Array.Copy(indata, k.bytesProccessed, newIndata, 0, newIndata.Length);
                indata = newIndata;

                if (k.set == true)
                {
                    // Every parsed packet, error replies included, sets the next sequence number
                    // to its SQID plus one.
                    sqid = (ushort)(k.SQID + 1);
                    Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Packet received:\n{0}", k.ToString());

                    // An error reply starts with ERR and carries a 24-bit big-endian code in bytes
                    // 3 to 5; bytes 01 19 02 give 0x011902 and "SETTING NOT FOUND", and a shorter
                    // payload leaves code 0 and the text "CODE 00000000".
                    if (k.data != null && k.data.Length >= 3 && k.data[0] == (byte)'E' && k.data[1] == (byte)'R' && k.data[2] == (byte)'R')
                    {
                        uint err = 0;
                        if (k.data.Length >= 6)
                            err = (uint)k.data[3] << 16 | (uint)k.data[4] << 8 | (uint)k.data[5];
                        Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > ERROR: " + err.ToString("X6"));
                        string str;
                        switch (err)
                        {
                            case 0x011900:
                                str = "TABLE TO DEEP";
                                break;

                            case 0x011901:
                                str = "OUT OF MEMORY";
                                break;

                            case 0x011902:
                                str = "SETTING NOT FOUND";
                                break;

                            case 0x011903:
                                str = "NOT ALL SETTINGS SET";
                                break;

                            case 0x011904:
                                str = "SERVICE MODE REQUIRED";
                                break;

                            case 0x011905:
                                str = "UNKNOWN";
                                break;

                            case 0x011906:
                                str = "USER HAVE NO RIGHT";
                                break;


                            case 20:
                                str = "SERVICE MODE REQUIRED";
                                break;
                            case 3:
                                str = "CHECK SUM ERROR, TRY RECONNECT";
                                break;
                            default:
                                str = "CODE " + err.ToString("X8");
                                break;
                        }
                        // Errors end the request through Timeout, so they also count toward
                        // timeoutCnt's disconnect.
                        Timeout("Error: " + str);
                        errCnt++;
                        if (errCnt > 10)
                        {
                            Disconnect();
                        }
                        // Skips the command switch; the loop goes on with the next buffered
                        // packet.
                        continue;
                    }
                    else
                        errCnt = 0;

                    switch (k.CMD)
                    {
                        // A 0x0100 packet frees the line without raising any event.
                        case 0x0100:
                            ready_received = true;
                            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > ---\nPacket READY received\n");
                            sending = false;
                            continue;
                        case 0x106:
                            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Packet REGISTER received\n");
                            if (k.data != null && k.data.Length >= 6 && k.data[0] == (byte)'E')
                                tt += "ERROR: " + k.data[3].ToString("X2") + k.data[4].ToString("X2") + k.data[5].ToString("X2") + "\n";
                            else
                            {
                                try
                                {
                                    byte[] pub_x = new byte[0];
                                    byte[] pub_y = new byte[0];
                                    bool pass = false;
                                    UInt32 id = 0xF;
                                    byte enc = 0xFF;

                                    // Reply fields use AddField's layout: a 2-byte length counting
                                    // the type byte, the type byte, then length − 1 payload bytes,
                                    // with the next field length + 2 bytes on; a 6-byte payload
                                    // has length 7 and the next field starts 9 bytes later.
                                    for (int i = 0; i < k.data.Length; i += (ushort)(BitConverter.ToUInt16(k.data, i) + 2))
                                    {
                                        ushort len = (ushort)(BitConverter.ToUInt16(k.data, i) - 1);
                                        byte type = k.data[i + 2];

                                        switch (type)
                                        {
                                            case 2: //public key xcoordinates received
                                                // The coordinate is stored behind an added leading
                                                // zero byte, making it len + 1 bytes long.
                                                pub_x = new byte[len + 1];
                                                pub_x[0] = 0;
                                                Array.Copy(k.data, i + 3, pub_x, 1, len);
                                                tt += "public key x:\n";
                                                foreach (byte bb in pub_x)
                                                    tt += bb.ToString("X2");
                                                tt += "\n";
                                                break;
                                            case 3: //public key y coordinates received
                                                pub_y = new byte[len + 1];
                                                pub_y[0] = 0;
                                                Array.Copy(k.data, i + 3, pub_y, 1, len);
                                                tt += "public key y:\n";
                                                foreach (byte bb in pub_y)
                                                    tt += bb.ToString("X2");
                                                tt += "\n";
                                                break;
                                            case 4: //ID received
                                                id = BitConverter.ToUInt32(k.data, i + 3);
                                                tt += "assigned id: " + id.ToString("X8") + "\n";
                                                break;
                                            case 6: //AES password received
                                                // A password field of any length other than 16 is
                                                // ignored and leaves pass false.
                                                if (len != 16)
                                                    break;
                                                key = new byte[16];
                                                pass = true;
                                                Array.Copy(k.data, i + 3, key, 0, len);
                                                tt += "assigned pass:\n";
                                                foreach (byte bb in key)
                                                    tt += bb.ToString("X2");
                                                tt += "\n";
                                                break;
                                            case 7: //Encription
                                                enc = k.data[i + 3];
                                                break;
                                            default:
                                                break;
                                        }
                                    }

                                    // Registration counts as done only when no y coordinate came
                                    // and a 16-byte password did; only then are usrid and ENC
                                    // replaced, taking 0xF and 0xFF if those fields were absent.
                                    if (pub_y.Length == 0)
                                    {
                                        if (pass == true) //pasword received
                                        {
                                            ready = true;
                                            usrid = id;
                                            ENC = enc;
                                        }
                                        else
                                            tt += "Invalid other side public key or no pass assigned\n";
                                    }
                                }
                                catch
                                {
                                    // A field running past the end of the data throws and ends
                                    // here, leaving ready, usrid and ENC unchanged.
                                    tt += "Command parsing failed\n";
                                }
                            }
                            sending = false;
                            continue;
                        case 0x011b:
                            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Packet GET SETTINGS received\n");
                            List<usep_field> data2 = USEP.GetFieldsFromData(new List<byte[]>() { k.data });
                            if (data2 != null && data2.Count != 0)
                            {
                                // Fields whose types all match the last GetInfo request go to
                                // InfoReivedCallback; a single other type makes it a settings
                                // reply.
                                if (checkIfGetInfoArrived(data2))
                                    InfoReivedCallback?.Invoke(data2);
                                else
                                    SettingsReceivedCallback?.Invoke(data2);
                            }
                            sending = false;
                            continue;

                        case 0x011c:
                            {
                                // Field 1 holds the one-byte last flag and field 2 the 2-byte part
                                // number; missing or odd-sized fields only change the log text.
                                byte[] is_last = data_field.Extract(k.data, 1);
                                byte[] part_no = data_field.Extract(k.data, 2);
                                string last_str = " last - ";
                                if (is_last != null && is_last.Length == 1)
                                {
                                    if (is_last[0] == 0)
                                        last_str = " not last ";
                                    else
                                        last_str = " last ";
                                }
                                string part_str = " part - ";
                                if (part_no != null && part_no.Length == 2)
                                {
                                    PartsReceived = BitConverter.ToUInt16(part_no, 0);
                                    part_str = " part: " + PartsReceived.ToString();
                                }

                                tt += "CMD_GET_SETTINGS_PRT answer received," + last_str + part_str + "\n";
                                tt += BitConverter.ToString(k.data) + "\n\n";

                                Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > CMD_GET_SETTINGS_PRT answer received," + last_str + part_str + "\n");

                                usep_settings_prts.Add(k.data);
                                // Each arriving part restarts the timeout clock, so a long
                                // transfer times out only if a gap between parts reaches
                                // SocketTimeout.
                                Time = 0;
                                if (usep_settings_prts.Count != 0)
                                {
                                    if (USEP.LastDataPartReceived(usep_settings_prts) == true)
                                    {
                                        // If the timer already ended this request the assembled
                                        // parts are discarded; sending stays true until the last
                                        // part is assembled, so intermediate parts do not release
                                        // the queue.
                                        if (sending == true)
                                        {
                                            string errstr = "";
                                            var parts = USEP.ExtractDataParts(usep_settings_prts, ref errstr);
                                            if (parts != null)
                                            {
                                                var fields = USEP.GetFieldsFromData(parts);
                                                SettingsReceivedCallback?.Invoke(fields);
                                                sending = false;
                                            }
                                            else
                                            {
                                                // Failed reassembly ends the request like a timeout,
                                                // passing the error text on.
                                                Timeout("Error: " + errstr);
                                                Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > " + errstr + "\n");
                                            }
                                        }
                                        else
                                            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > All settings received but time out already triggered\n");
                                    }
                                }
                            }
                            continue;
                        case 0x011d:
                            sending = false;
                            SettingsSaved?.Invoke();
                            continue;
                        // Unknown commands are only logged; sending stays set, so the request
                        // still ends by timeout.
                        default:
                            Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > SOME CMD received: 0x{0}\n", k.CMD.ToString("X4"));
                            continue;
                    }
                }
                else
                {
                    Console.WriteLine(DateTime.Now.ToString("HH-mm-ss") + " > Packet parsing failed, Error: {0}\n", k.error);
                    break;
                }
            }
            // Once nothing is outstanding the timeout count is cleared and the next queued packet
            // goes out; this also runs after an error reply handled above.
            if (sending == false)
            {
                timeoutCnt = 0;
                SendPacketFromBuffer();
            }
        }

        private void ConnectedEv()
        {
        }

        /// <summary>
        /// Builds one field as a 2-byte length (payload length plus one for the id byte, taken from
        /// the low bytes of the int on a little-endian host), the id byte and the payload, appended
        /// to a new copy of d; a 6-byte address with id 0 becomes 07 00 00 and the six bytes.
        /// </summary>
        private byte[] AddField(byte[] d, byte fid, byte[] input)
        {
            UInt16 len = (UInt16)input.Length;
            byte[] type = new byte[len + 3];
            type[2] = fid;
            Array.Copy(BitConverter.GetBytes(len + 1), 0, type, 0, 2);
            Array.Copy(input, 0, type, 3, len);

            byte[] outbuff = new byte[d.Length + type.Length];
            Array.Copy(d, 0, outbuff, 0, d.Length);
            Array.Copy(type, 0, outbuff, d.Length, type.Length);
            return outbuff;
        }
    }
}
