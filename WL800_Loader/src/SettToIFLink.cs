/*
 * Moves settings between nested module fields and form controls. Each SettToIFLink chain walks a
 * tree of usep_field nodes: Load finds the field at each level by type and writes the leaf's bytes
 * into its control with SetValue. GetData runs the same path backwards with GetValue and merges
 * the result into a shared list, so many links build one tree. Check runs a leaf's V validator on
 * the control's text. CMSProtocol and CID_Entry are plain data that the form's controls show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WL800_Loader
{
    /// <summary>
    /// Binds a path of setting types (top-level type → … → leaf) to a control. The leaf carries the
    /// control, its conversion and an optional validator. A level with isList set stands for
    /// every child index, child i bound to row i of the List&lt;object&gt; target (ParamPair,
    /// InputsPnl, OutputsPnl or UserPnl rows). A readOnly link is only loaded, and written only
    /// when all settings are asked for; a writeOnly link is only written.
    /// </summary>
    public class SettToIFLink
    {
        /// <summary>
        /// The conversion picks both the byte layout in SetValue and GetValue and, inside a row,
        /// which control Resolve returns.
        /// </summary>
        public enum ConversionType
        {
            tbool, mac, ip, ascii, auth, u16, hexstr, idx_nuo_1, idx16, u32_10digits, unicodeBE,
            out_f, out_inv, out_pulse, out_pulseLen, in_f, in_lt, in_rst, in_sens, in_no_react, in_max_trg, in_cid,
            u16hex, idx, idxByVal
        }

        /// <summary>
        /// Field type looked up at this level; a list level uses the row index instead, so there
        /// key shows only in Print.
        /// </summary>
        private readonly int key;
        private readonly bool readOnly, writeOnly, isList;
        private readonly object target;
        private readonly ConversionType conv;
        private readonly V validator;
        /// <summary>
        /// Next level down; null marks a leaf bound to a control.
        /// </summary>
        private readonly SettToIFLink child;

        public SettToIFLink(int key, bool readOnly, bool writeOnly, object target, ConversionType conv, bool isList, V validator, SettToIFLink child)
        {
            this.key = key;
            this.readOnly = readOnly;
            this.writeOnly = writeOnly;
            this.target = target;
            this.conv = conv;
            this.isList = isList;
            this.validator = validator;
            this.child = child;
        }

        /// <summary>Puts the value found at this path into the control; false when it is absent.</summary>
        public bool Load(List<object> fields)
        {
            // A writeOnly link counts as loaded without touching its control.
            return writeOnly || Load(fields, null);
        }

        private bool Load(List<object> fields, object row)
        {
            if (isList)
            {
                // For a list level the fields passed in are the rows themselves: field type i is
                // row i.
                List<object> rows = (List<object>)target;
                bool ok = true;
                for (int i = 0; i < rows.Count; i++)
                {
                    usep_field r = Find(fields, i);
                    // A row absent from the module is skipped and doesn't count as a failure; only
                    // a child that fails to load does.
                    if (r != null && !child.Load(r.data, rows[i]))
                        ok = false;
                }
                return ok;
            }
            usep_field f = Find(fields, key);
            // Missing field: the control keeps its value and the caller gets false.
            if (f == null)
                return false;
            if (child != null)
                return child.Load(f.data, row);
            // A leaf whose control can't be resolved for this row is skipped but still counts as
            // loaded.
            Control c = Resolve(row);
            if (c != null)
                SetValue(c, f.getBytes());
            return true;
        }

        private static usep_field Find(List<object> fields, int type)
        {
            // First match wins; entries that are not usep_field are ignored.
            foreach (object o in fields)
                if (o is usep_field && ((usep_field)o).type == type)
                    return (usep_field)o;
            return null;
        }

        /// <summary>Builds this path from the control's value and merges it into the list.</summary>
        public void GetData(ref List<object> list, bool all)
        {
            // readOnly links join only when every setting is requested.
            if (readOnly && !all)
                return;
            Merge(list, Build(null));
        }

        private List<usep_field> Build(object row)
        {
            List<usep_field> r = new List<usep_field>();
            if (isList)
            {
                List<object> rows = (List<object>)target;
                // Each row becomes a field of type i whose data is that row's child fields,
                // covering every row in target.
                for (int i = 0; i < rows.Count; i++)
                    r.Add(new usep_field((ushort)i, false, true, false, new List<object>(child.Build(rows[i]))));
            }
            else if (child != null)
                r.Add(new usep_field((ushort)key, false, true, false, new List<object>(child.Build(row))));
            else
            {
                Control c = Resolve(row);
                // A control that can't be resolved adds nothing, so the field is left out of the
                // tree.
                if (c != null)
                    r.Add(new usep_field((ushort)key, false, false, false, new List<object>() { GetValue(c) }));
            }
            return r;
        }

        private static void Merge(List<object> list, List<usep_field> fields)
        {
            foreach (usep_field f in fields)
            {
                // Fields match on type and on being containers, and every entry of list must be a
                // usep_field; matching containers merge recursively, so links 5→1 and 5→2 share
                // one field 5 holding 1 and 2, while a matching leaf is replaced by the newer one.
                int i = list.FindIndex(o => ((usep_field)o).type == f.type && ((usep_field)o).container == f.container);
                if (i < 0)
                    list.Add(f);
                else if (f.container)
                    Merge(((usep_field)list[i]).data, f.data.ConvertAll(o => (usep_field)o));
                else
                    list[i] = f;
            }
        }

        /// <summary>Validates the control's value and marks the control when it fails.</summary>
        public bool Check()
        {
            // Only the leaf validates, so a chain's result is its leaf's.
            if (child != null)
                return child.Check();
            Control c = target as Control;
            // No validator, or a target that isn't a control, passes.
            if (validator == null || c == null)
                return true;
            // Disabled controls always pass, and any pink marking on them is cleared.
            bool ok = !c.Enabled || validator.Valid(ValueText(c));
            if (ok)
                c.ResetBackColor();
            else
                c.BackColor = Color.LightPink;
            return ok;
        }

        public string Print()
        {
            Control c = target as Control;
            // Prints each key, [] on list levels and the leaf control's name, e.g. 4 -> 1[] -> 2
            // (cbx).
            return key + (isList ? "[]" : "") + (child != null ? " -> " + child.Print() : "") + (c != null ? " (" + c.Name + ")" : "");
        }

        /// <summary>The control that this leaf stands for, on its own or in a row.</summary>
        private Control Resolve(object row)
        {
            // Without a row the target itself is the control.
            if (row == null)
                return target as Control;
            if (row is ParamPair)
                return conv == ConversionType.unicodeBE ? (Control)((ParamPair)row).tb_Name : ((ParamPair)row).chb_InUse;
            if (row is UserPnl)
            {
                UserPnl u = (UserPnl)row;
                // hexstr is the ID, unicodeBE the name, anything else the hidden used flag.
                return conv == ConversionType.hexstr ? u.lb_id : conv == ConversionType.unicodeBE ? (Control)u.lb_name : u.chb_used;
            }
            if (row is OutputsPnl)
            {
                OutputsPnl o = (OutputsPnl)row;
                // A conversion with no case here gives null, so the leaf is skipped.
                switch (conv)
                {
                    case ConversionType.out_f: return o.cbx_func;
                    case ConversionType.out_inv: return o.chb_inv;
                    case ConversionType.out_pulse: return o.chb_pulse;
                    case ConversionType.out_pulseLen: return o.nud_pulse_len;
                }
            }
            if (row is InputsPnl)
            {
                InputsPnl n = (InputsPnl)row;
                switch (conv)
                {
                    case ConversionType.in_f: return n.cbx_func;
                    case ConversionType.in_lt: return n.cbx_loop;
                    case ConversionType.in_rst: return n.chb_restore;
                    case ConversionType.in_sens: return n.nud_sens;
                    case ConversionType.in_no_react: return n.nud_no_react;
                    case ConversionType.in_max_trg: return n.nud_max_trg;
                    case ConversionType.in_cid: return n.cbx_cid;
                }
            }
            // Any other row type gives null.
            return null;
        }

        private string ValueText(Control c)
        {
            // idx_nuo_1 combos are checked by their 1-based position, the value the module stores.
            if (c is ComboBox && conv == ConversionType.idx_nuo_1)
                return (((ComboBox)c).SelectedIndex + 1).ToString();
            // A time is checked as its seconds since midnight: 01:30 gives 5400.
            if (c is DateTimePicker)
                return ((int)((DateTimePicker)c).Value.TimeOfDay.TotalSeconds).ToString();
            return c.Text;
        }

        private static uint Number(string s, int fromBase)
        {
            // Text that fails to parse, overflows or is empty gives 0: "12x" and "" both give 0.
            try { return Convert.ToUInt32(s.Trim(), fromBase); }
            catch { return 0; }
        }

        private static string Text(byte[] v, Encoding e)
        {
            // Cuts at the first NUL, so a zero-padded field yields only its text.
            return e.GetString(v).Split('\0')[0];
        }

        private void SetValue(Control c, byte[] v)
        {
            uint n = 0;
            // Up to the first four bytes are read little-endian: {0x30, 0x11} gives 0x1130;
            // further bytes are ignored.
            for (int i = Math.Min(v.Length, 4) - 1; i >= 0; i--)
                n = (n << 8) | v[i];
            switch (conv)
            {
                case ConversionType.tbool:
                case ConversionType.in_rst:
                case ConversionType.out_inv:
                case ConversionType.out_pulse:
                    // Any nonzero value checks the box; the control may be a RadioButton or a
                    // CheckBox.
                    if (c is RadioButton) ((RadioButton)c).Checked = n != 0;
                    else ((CheckBox)c).Checked = n != 0;
                    break;
                case ConversionType.idx:
                case ConversionType.auth:
                case ConversionType.in_f:
                case ConversionType.in_lt:
                case ConversionType.out_f:
                case ConversionType.idx_nuo_1:
                    ComboBox cb = (ComboBox)c;
                    // idx_nuo_1 counts positions from 1, so 1 selects the first item; 0 and values
                    // past the list clear the selection.
                    int ix = (int)n - (conv == ConversionType.idx_nuo_1 ? 1 : 0);
                    cb.SelectedIndex = ix < cb.Items.Count ? ix : -1;
                    break;
                case ConversionType.idxByVal:
                    ((ComboBox)c).SelectedIndex = ((ComboBox)c).Items.IndexOf(n.ToString());
                    break;
                case ConversionType.in_cid:
                    ComboBox cc = (ComboBox)c;
                    // Matches on each entry's combined Code; no match clears the selection.
                    cc.SelectedIndex = cc.Items.Cast<CID_Entry>().ToList().FindIndex(e => e.Code == n);
                    break;
                case ConversionType.idx16:
                    DateTimePicker dt = (DateTimePicker)c;
                    // The value is seconds since midnight, applied to the picker's current date:
                    // 3600 shows 01:00.
                    dt.Value = dt.Value.Date.AddSeconds(n);
                    break;
                case ConversionType.in_sens:
                case ConversionType.in_no_react:
                case ConversionType.in_max_trg:
                case ConversionType.out_pulseLen:
                    NumericUpDown nud = (NumericUpDown)c;
                    // Clamped to the control's Maximum: 300 on a max-triggers box with Maximum 255
                    // shows 255.
                    nud.Value = Math.Min(n, nud.Maximum);
                    break;
                case ConversionType.u16:
                    c.Text = n.ToString();
                    break;
                case ConversionType.u16hex:
                    c.Text = n.ToString("X4");
                    break;
                case ConversionType.u32_10digits:
                    c.Text = n.ToString("D10");
                    break;
                case ConversionType.mac:
                    // Each byte as two uppercase hex digits, colon-separated.
                    c.Text = BitConverter.ToString(v).Replace('-', ':');
                    break;
                case ConversionType.ip:
                    c.Text = v.Length == 4 ? v[3] + "." + v[2] + "." + v[1] + "." + v[0] : "";
                    break;
                case ConversionType.ascii:
                    c.Text = Text(v, Encoding.ASCII);
                    break;
                case ConversionType.unicodeBE:
                    c.Text = Text(v, Encoding.BigEndianUnicode);
                    break;
                case ConversionType.hexstr:
                    c.Text = BitConverter.ToString(v).Replace("-", "");
                    break;
            }
        }

        private byte[] GetValue(Control c)
        {
            switch (conv)
            {
                case ConversionType.tbool:
                case ConversionType.in_rst:
                case ConversionType.out_inv:
                case ConversionType.out_pulse:
                    // One byte: 1 when checked, 0 when not.
                    return new byte[] { (byte)((c is RadioButton ? ((RadioButton)c).Checked : ((CheckBox)c).Checked) ? 1 : 0) };
                case ConversionType.idx:
                case ConversionType.auth:
                case ConversionType.in_f:
                case ConversionType.in_lt:
                case ConversionType.out_f:
                case ConversionType.idx_nuo_1:
                    // One byte of the selected position, 1-based for idx_nuo_1, so no selection
                    // there gives 0.
                    return new byte[] { (byte)(((ComboBox)c).SelectedIndex + (conv == ConversionType.idx_nuo_1 ? 1 : 0)) };
                case ConversionType.idxByVal:
                    // Four little-endian bytes of the decimal number in the text.
                    return BitConverter.GetBytes(Number(((ComboBox)c).Text, 10));
                case ConversionType.in_cid:
                    CID_Entry e = ((ComboBox)c).SelectedItem as CID_Entry;
                    // Two bytes of the entry's Code; no selection gives 0.
                    return BitConverter.GetBytes((ushort)(e == null ? 0 : e.Code));
                case ConversionType.idx16:
                    // Two bytes of seconds since midnight, the inverse of idx16 in SetValue.
                    return BitConverter.GetBytes((ushort)((DateTimePicker)c).Value.TimeOfDay.TotalSeconds);
                case ConversionType.in_max_trg:
                    // A single byte, matching the 255 limit of that box.
                    return new byte[] { (byte)((NumericUpDown)c).Value };
                case ConversionType.in_sens:
                case ConversionType.in_no_react:
                case ConversionType.out_pulseLen:
                    // Two bytes; the decimal value is cut to whole units.
                    return BitConverter.GetBytes((ushort)((NumericUpDown)c).Value);
                case ConversionType.u16:
                    return BitConverter.GetBytes((ushort)Number(c.Text, 10));
                case ConversionType.u16hex:
                    return BitConverter.GetBytes((ushort)Number(c.Text, 16));
                case ConversionType.u32_10digits:
                    return BitConverter.GetBytes(Number(c.Text, 10));
                case ConversionType.mac:
                    // Each colon-separated part is read as hex, so "0A:1B" gives {0x0A, 0x1B}; a
                    // bad part becomes 0.
                    return c.Text.Split(':').Select(s => (byte)Number(s, 16)).ToArray();
                case ConversionType.ip:
                    byte[] ip = c.Text.Split('.').Select(s => (byte)Number(s, 10)).Reverse().ToArray();
                    return ip.Length == 4 ? ip : new byte[4];
                case ConversionType.ascii:
                    return Encoding.ASCII.GetBytes(c.Text);
                case ConversionType.unicodeBE:
                    return Encoding.BigEndianUnicode.GetBytes(c.Text);
                case ConversionType.hexstr:
                    // Pairs of hex digits; an odd last digit is dropped, so "ABC" gives {0xAB}.
                    return Enumerable.Range(0, c.Text.Length / 2).Select(i => (byte)Number(c.Text.Substring(i * 2, 2), 16)).ToArray();
            }
            return new byte[0];
        }
    }

    /// <summary>A validator: a range of value (number) or of length (str, hexstr), or an IPv4 address.</summary>
    public class V
    {
        public enum Type { number, ip, str, hexstr }

        private readonly int min, max;
        private readonly Type type;

        public V(int min, int max, Type type)
        {
            this.min = min;
            this.max = max;
            this.type = type;
        }

        /// <summary>
        /// min and max bound the value for number and the length for str and hexstr; ip ignores
        /// them.
        /// </summary>
        public bool Valid(string s)
        {
            switch (type)
            {
                case Type.number:
                    int n;
                    // V(1, 255, number) accepts "10" but not "0" or "abc".
                    return int.TryParse(s, out n) && n >= min && n <= max;
                case Type.ip:
                    byte b;
                    string[] p = s.Split('.');
                    return p.Length == 4 && p.All(x => byte.TryParse(x, out b));
                case Type.hexstr:
                    // hexstr also needs every character to be a hex digit, then falls through to
                    // the length test.
                    if (!s.All(Uri.IsHexDigit)) return false;
                    break;
            }
            return s.Length >= min && s.Length <= max;
        }
    }

    /// <summary>A receiver protocol: its name, the transports it offers, whether it has a password,
    /// and the x positions of the TCP and UDP options.</summary>
    public class CMSProtocol
    {
        public string name;
        public bool tcp, udp, pass;
        public int tcpx, udpx;

        public CMSProtocol(string name, bool tcp, bool udp, bool pass, int tcpx, int udpx)
        {
            this.name = name;
            this.tcp = tcp;
            this.udp = udp;
            this.pass = pass;
            this.tcpx = tcpx;
            this.udpx = udpx;
        }
    }

    /// <summary>One Contact ID event of CID_Descriptions.txt.</summary>
    public class CID_Entry
    {
        /// <summary>What the group and zone numbers of the event stand for.</summary>
        public enum GZType { None, Partition, Zone, User, Module }

        public string name;
        public byte qual;
        public ushort eventCode;
        public GZType group, zone;
        public bool inst, detail;

        public CID_Entry(string name, byte qual, ushort eventCode, GZType group, GZType zone, bool inst, bool detail)
        {
            this.name = name;
            this.qual = qual;
            this.eventCode = eventCode;
            this.group = group;
            this.zone = zone;
            this.inst = inst;
            this.detail = detail;
        }

        /// <summary>The qualifier digit and the event, as the module stores them: 0x1130.</summary>
        public uint Code { get { return (uint)(qual << 12 | eventCode); } }

        /// <summary>P, Z, U or M (any case, any word starting so); anything else is None.</summary>
        public static GZType GetGZType(string s)
        {
            // An empty or blank string gives the default char and so None.
            switch (s.Trim().ToUpperInvariant().FirstOrDefault())
            {
                case 'P': return GZType.Partition;
                case 'Z': return GZType.Zone;
                case 'U': return GZType.User;
                case 'M': return GZType.Module;
            }
            return GZType.None;
        }

        public override string ToString()
        {
            // Code in four hex digits, then the name, as the CID combo boxes list it.
            return Code.ToString("X4") + " " + name;
        }
    }
}
