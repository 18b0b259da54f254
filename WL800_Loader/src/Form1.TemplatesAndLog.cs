/*
 * Handles the form's events for settings templates, for the CID filter and for the module log. To
 * save a template, the settings gathered from every link are encoded through USEP into one block
 * and written behind a 6-byte header. Loading checks that header, decodes the block and passes the
 * fields to each usep_sett entry before ReloadIF runs. The filter lives in usep_sett_fil as a TCID
 * name field followed by an SCTS field of info_fil_cnt_max entries, each holding an 8-byte
 * nibble-coded cid. Clear and import build that shape and export reads it back as text. The
 * remaining handlers clear and copy the log, open the log folder and enable controls from
 * checkboxes.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using ManagedWifi;
using UsbLibrary;

namespace WL800_Loader
{
    public partial class Form1 : Form
    {
        #region Variables / Constructor

        #endregion

        #region Code

        private void btn_tpl_save_Click(object sender, EventArgs e)
        {
            // Nothing is written unless validate() passes, and then only when the encoding comes
            // back as exactly one part.
            List<usep_field> all_tpl_fields = new List<usep_field>();
            List<byte[]> tpl_parts = new List<byte[]>();
            if (validate())
            {
                List<object> sett_for_tpl = new List<object>();
                foreach (SettToIFLink slt in link)
                {
                    // Each link appends its settings to the shared list. The foreach below casts
                    // every entry to usep_field, so anything else added here would throw.
                    slt.GetData(ref sett_for_tpl, c.gc_save_all_to_tpl);
                }
                foreach (usep_field uf in sett_for_tpl)
                    all_tpl_fields.Add(uf);
                // The result is a list of parts. Any count other than one falls through to the
                // failure message in the else branch.
                tpl_parts = USEP.GetDataFromFields(all_tpl_fields, 0x100000);
                if (tpl_parts.Count == 1)
                {
                    SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                    saveFileDialog1.Title = "Save template";
                    saveFileDialog1.DefaultExt = "tpl";
                    saveFileDialog1.Filter = "Template files (*.tpl)|*.tpl|All files (*.*)|*.*";
                    if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string fileName = saveFileDialog1.FileName;
                        try
                        {
                            using (FileStream sf = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                            {
                                // The file holds a 4-byte length, then a 2-byte type of 0, then
                                // the payload, written in machine byte order by BitConverter. The
                                // length counts the type and the payload, so a 10-byte payload is
                                // stored with length 12 in a 16-byte file.
                                byte[] tpl_data = new byte[tpl_parts[0].Length + 6];
                                uint data_length = (uint)(2 + tpl_parts[0].Length);
                                ushort tpl_type = 0;
                                Array.Copy(BitConverter.GetBytes(data_length), 0, tpl_data, 0, 4);
                                Array.Copy(BitConverter.GetBytes(tpl_type), 0, tpl_data, 4, 2);
                                Array.Copy(tpl_parts[0], 0, tpl_data, 6, tpl_parts[0].Length);
                                sf.Write(tpl_data, 0, tpl_data.Length);
                            }
                        }
                        catch (Exception exc)
                        {
                            // A file that fails part way may be left behind, already truncated by
                            // FileMode.Create.
                            Console.WriteLine("Exception caught in template saving: {0}", exc);
                            System.Windows.Forms.MessageBox.Show("Failed to save template");
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Failed to save template");
                }
            }
        }

        /// <summary>
        /// Reverses the save format. It returns null for a file shorter than the 6-byte header, for
        /// a stored length below 2, for a file shorter than length+4 bytes or for a type other than
        /// 0. With a 16-byte file and length 12, 16 &gt;= 16 passes and the 10 payload bytes from
        /// offset 6 are decoded. Bytes after the stored length are ignored.
        /// </summary>
        private List<usep_field> GetUsepFieldsFromTpl(byte[] file)
        {
            if (file.Length < 6)
                return null;
            uint tpl_data_length = BitConverter.ToUInt32(file, 0);
            ushort tpl_type = BitConverter.ToUInt16(file, 4);
            List<byte[]> temp_data = new List<byte[]>();
            if (tpl_data_length >= 2 && file.Length >= ((long)tpl_data_length + 4) && tpl_type == 0)
            {
                byte[] tpl_data = new byte[tpl_data_length - 2];
                Array.Copy(file, 6, tpl_data, 0, tpl_data_length - 2);
                temp_data.Add(tpl_data);
                // The decoder takes a list of parts, so the single payload is wrapped as a
                // one-element list.
                return USEP.GetFieldsFromData(temp_data);
            }
            return null;
        }

        private void btn_tpl_load_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Title = "Open template file";
            openFileDialog1.DefaultExt = "tpl";
            openFileDialog1.Filter = "Template files (*.tpl)|*.tpl";
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = openFileDialog1.FileName;
                //open tpl file and get data. Do setting fields exist in the file?
                List<usep_field> tpl = GetUsepFieldsFromTpl(System.IO.File.ReadAllBytes(fileName));
                // Any file that fails the header checks is reported as corrupted, and the current
                // settings are left as they were.
                if (tpl == null)
                {
                    System.Windows.Forms.MessageBox.Show("Template file corrupted!");
                    return;
                }
                for (int i = 0; i < usep_sett.Count; i++)
                {
                    // Each settings object gets its own new list built from the same decoded
                    // fields, so no two of them share one list object.
                    usep_sett[i].Update(new List<object>(tpl));
                }
                // The UI is reloaded only after every settings object has been updated.
                ReloadIF();
            }
        }

        /// <summary>
        /// Resets the filter to its unused state: a one-space name and info_fil_cnt_max entries
        /// that export will skip.
        /// </summary>
        private void btn_cid_f_clr_Click(object sender, EventArgs e)
        {
            usep_sett_fil.Clear();
            lb_cid_f.Text = "Not in use";
            List<object> fentries = new List<object>();
            // Filter names are stored as big-endian UTF-16 bytes. Import and export use the same
            // encoding.
            usep_sett_fil.Add(new usep_field((ushort)UsepTypes.TCID, false, false, false, new List<object>() { Encoding.BigEndianUnicode.GetBytes(" ") }));
            for (ushort i = 0; i < info_fil_cnt_max; i++)
            {
                // A leading FFFFFFFF marks an entry as unused. Export skips these entries and
                // import fills free slots with the same pattern.
                byte[] cid = new byte[8] { 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0 };
                fentries.Add(new usep_field(i, false, true, false, new List<object>()
                {
                    new usep_field(0, false, false, false, new List<object>() { cid })
                }));
            }
            usep_sett_fil.Add(new usep_field((ushort)UsepTypes.SCTS, false, true, false, fentries));
        }

        /// <summary>
        /// Writes a help header, then one "Filter:" line, then one line per used entry, in the
        /// format import reads.
        /// </summary>
        private void btn_cid_f_exp_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Title = "Save";
            saveFileDialog1.Filter = "Text Files (*.txt)|*.txt"; //prefer this format
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                using (StreamWriter sw = new StreamWriter(saveFileDialog1.FileName))
                {
                    string comment = "//\n// DESCRIPTION\n//\n// |from CP   | to CMS\n// CCC GG ZZZ > ccc gg zzz\n//\n// C,c - code; G,g - group; Z,z - zone; digits 0-9\n//\n// from CP: if any digit - X or x\n//\n// to CMS: if digit same as from cp - X or x\n// leave blank after \"> \" to skip event\n//\n//Add row: \"Filter:My filter\" - to name it\n//\n//Example:\n//Filter:My filter\n//400 XX XXX > 401 XX XXX\n//";
                    sw.WriteLine(comment);
                    string f_name = "Filter:NoName";
                    string data = "";
                    foreach (usep_field uf in usep_sett_fil)
                    {
                        if (uf.type == (ushort)UsepTypes.TCID) //filter name
                        {
                            // If several TCID fields exist, the last one sets the name. Without
                            // one, "Filter:NoName" is written.
                            f_name = "Filter:" + Encoding.BigEndianUnicode.GetString(uf.data[0] as byte[]);
                        }
                        if (uf.type == (ushort)UsepTypes.SCTS) //filter
                        {
                            foreach (usep_field f in uf.data)
                            {
                                if (f.data.Count != 0)
                                {
                                    usep_field fu = (usep_field)f.data[0]; //field 0x000 (8-byte cid)
                                    // Entries that have no field 0, or whose field 0 holds no
                                    // data, produce no line.
                                    if (fu.type == 0 && fu.data.Count != 0) //field 0x000 exists (Skip filter entry otherwise)
                                    {
                                        comment = "";
                                        byte[] cid_f = fu.data[0] as byte[];
                                        if (BitConverter.ToUInt32(cid_f, 0) != 0xFFFFFFFF) //skip FFFFFFFF (unused entry)
                                        {
                                            for (int i = 0; i < 16; i++)
                                            {
                                                // Even i reads the high nibble and odd i the low
                                                // nibble of byte i/2, so the 8 bytes give 16 digits
                                                // in order. For example, 40 0F FF FF 40 1F FF FF
                                                // gives "400 XX XXX > 401 XX XXX". Spaces follow
                                                // digits 3, 5, 11 and 13, and " > " follows digit 8.
                                                byte b = (byte)((cid_f[(int)(i / 2)] >> (i + 1) % 2 * 4) & 0x0F);
                                                char c = (char)(b + (byte)'0');
                                                if (b == 0x0F) c = 'X';
                                                // An E nibble ends the line. An entry whose second
                                                // half is all E is therefore written as "... > "
                                                // with an empty target, which is how import encodes
                                                // a skipped event.
                                                if (b == 0x0E) break; //EEEE...tail, skip
                                                comment += c.ToString();
                                                if (i == 2 || i == 4 || i == 10 || i == 12)
                                                    comment += " ";
                                                if (i == 7) comment += " > ";
                                            }
                                            data += comment + "\n";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    sw.WriteLine(f_name);
                    sw.WriteLine(data);
                }
            }
        }

        /// <summary>
        /// Rebuilds the filter from a text file. It keeps at most info_fil_cnt_max valid entries
        /// and pads the rest with the unused pattern.
        /// </summary>
        private void btn_cid_f_imp_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Filter = "txt files (*.txt)|*.txt";
                string f_name = "";
                string st = "";
                string file_name = "";
                List<byte[]> temp_fentries = new List<byte[]>();
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    file_name = ofd.FileName;
                    using (StreamReader sr = new StreamReader(ofd.OpenFile()))
                    {
                        // The current filter is dropped before reading. A file with no "Filter:"
                        // line leaves no TCID name field.
                        usep_sett_fil.Clear();
                        while ((st = sr.ReadLine()) != null)
                        {
                            int scomment = st.IndexOf("//");
                            // Lines that start with "//" are skipped whole. In other lines, the
                            // text from "//" onward is cut off first.
                            if (scomment != 0)
                            {
                                if (scomment > 0) st = st.Substring(0, scomment);
                                if (st.Contains("Filter:"))
                                {
                                    string[] temp = st.Split(':');
                                    // Only the text between the first and second colon becomes the
                                    // name. Each "Filter:" line adds another TCID field.
                                    f_name = temp[1];
                                    usep_sett_fil.Add(new usep_field((ushort)UsepTypes.TCID, false, false, false, new List<object>()
                                {
                                    Encoding.BigEndianUnicode.GetBytes(f_name)
                                }));
                                }
                                if (st.Contains(">")) //filter entry
                                {
                                    st = st.Replace(" ", "");
                                    // Once spaces are removed, an empty right side is filled with
                                    // eight E digits. For example, "400XXXXX>" becomes
                                    // "400FFFFFEEEEEEEE" after the next replacements.
                                    if (st.Split('>')[1].Length == 0) st += "EEEEEEEE"; //empty target skips event
                                    st = st.Replace(">", "");
                                    st = st.Replace("X", "F");
                                    st = st.Replace("x", "F");
                                    // Only lines that come to exactly 16 characters are kept. "400
                                    // XX XXX > 401 XX XXX" becomes "400FFFFF401FFFFF". Lines of
                                    // any other length, and any entries past the maximum, are
                                    // dropped silently.
                                    if (st.Length == 16 && temp_fentries.Count < info_fil_cnt_max)
                                    {
                                        temp_fentries.Add(USEP.StringToByteArray(st));
                                    }
                                }
                            }
                        }
                        //build filter entries, unused ones as FFFFFFFF
                        List<object> fentries = new List<object>();
                        for (ushort i = 0; i < info_fil_cnt_max; i++)
                        {
                            byte[] cid = new byte[8] { 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0 };
                            if (i < temp_fentries.Count)
                                cid = temp_fentries[i];
                            fentries.Add(new usep_field(i, false, true, false, new List<object>()
                        {
                            new usep_field(0, false, false, false, new List<object>() { cid })
                        }));
                        }
                        // The same SCTS shape is built as in the clear handler, with the parsed
                        // entries in the lowest slots.
                        usep_sett_fil.Add(new usep_field((ushort)UsepTypes.SCTS, false, true, false, fentries));
                    }
                    if (temp_fentries.Count == 0)
                    {
                        lb_cid_f.Text = "Not in use";
                    }
                    else
                    {
                        // The label shows the last name read and the used/maximum count, for
                        // example "My filter (1/N)" where N is info_fil_cnt_max.
                        lb_cid_f.Text = f_name + " (" + temp_fentries.Count.ToString() + "/" + info_fil_cnt_max.ToString() + ")";
                    }
                }
            }
        }

        private void btn_log_clear_Click(object sender, EventArgs e)
        {
            module_log.Clear();
            lbx_log.Items.Clear();
            // The tracked widest-item width is reset together with HorizontalExtent, so the
            // horizontal scroll range shrinks back for new log lines.
            lbx_log_item_max_width = 0;
            lbx_log.HorizontalExtent = 0;
        }

        private void link_logs_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the folder where the module logs are saved.
            Directory.CreateDirectory(c.gc_log_dir);
            try
            {
                System.Diagnostics.Process.Start(c.gc_log_dir);
            }
            catch
            {
                // If the folder cannot be opened, its path is shown instead.
                MessageBox.Show("Module logs are in " + c.gc_log_dir);
            }
        }

        private void btn_dbg_Click(object sender, EventArgs e)
        {
            // Prints the sizes of the last serial reads, which the receive path keeps for debugging.
            Console.WriteLine("Serial reads: " + string.Join(" ", uart_read_sizes.Take(uart_read_sizes_idx)));
        }

        /// <summary>
        /// A single tooltip instance is reused for every copy notice.
        /// </summary>
        private ToolTip tt_log = new ToolTip();

        private void lbx_log_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Selected lines are joined with CRLF. With nothing selected the text is empty,
                // and Clipboard.SetText throws on an empty string, so the catch below puts "Copy
                // failed" on the clipboard.
                Clipboard.Clear();
                string s = "";
                foreach (var item in lbx_log.SelectedItems)
                {
                    s = s + item.ToString() + "\r\n";
                }
                Clipboard.SetText(s);
                // The notice appears near the list's centre for 1500 ms.
                tt_log.Show("Selection copied to clipboard", lbx_log, lbx_log.Size.Width / 2 - 50, lbx_log.Size.Height / 2 - 10, 1500);
            }
            catch
            {
                Clipboard.Clear();
                Clipboard.SetText("Copy failed");
            }
        }

        private void rb_dsc_sett_quickarm_CheckedChanged(object sender, EventArgs e)
        {
            if (!rb_dsc_sett_quickarm.Checked) //one should be checked, not both
                rb_dsc_sett_pinarm.Checked = true;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            
        }

        private void chb_rs_en_CheckedChanged(object sender, EventArgs e)
        {
            // The whole group is enabled only while the checkbox is checked.
            gb_rs.Enabled = chb_rs_en.Checked;
        }

        private void chb_rs_enc_CheckedChanged(object sender, EventArgs e)
        {
            // The password box is editable only while chb_rs_enc is checked.
            tb_rs_pass.Enabled = chb_rs_enc.Checked;
        }
        #endregion

    }
}
