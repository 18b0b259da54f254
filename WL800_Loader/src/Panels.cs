/*
 * Builds the form's repeating rows: one group box per input and per output, and one panel per
 * TCP-server user, each placed by its index below the ones before it. Row.Add lays out every
 * caption-and-control pair. The public controls are what SettToIFLink resolves when it loads
 * module values into a row or reads them back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WL800_Loader
{
    /// <summary>One input's settings (the in_* links), placed below the inputs before it.</summary>
    public class InputsPnl : GroupBox
    {
        public ComboBox cbx_func = new ComboBox();
        public ComboBox cbx_loop = new ComboBox();
        public CheckBox chb_restore = new CheckBox();
        public NumericUpDown nud_sens = new NumericUpDown();
        public NumericUpDown nud_no_react = new NumericUpDown();
        public NumericUpDown nud_max_trg = new NumericUpDown();
        public ComboBox cbx_cid = new ComboBox();
        private readonly int index;
        private readonly string name;

        public InputsPnl(Point loc, int index, string name, List<CID_Entry> cids)
        {
            this.index = index;
            this.name = name;
            Text = name;
            // Boxes are 78 px high and 81 px apart, leaving a 3 px gap: input 2 starts 162 px
            // below input 0.
            Location = new Point(loc.X, loc.Y + index * 81);
            Size = new Size(630, 78);
            Row.Add(this, "Function:", cbx_func, 10, 18, 90, new object[] { "Disabled", "Zone", "Arm/disarm" });
            Row.Add(this, "Loop:", cbx_loop, 170, 18, 60, new object[] { "NO", "NC" });
            chb_restore.Text = "Send restore";
            chb_restore.Location = new Point(300, 18);
            chb_restore.AutoSize = true;
            Controls.Add(chb_restore);
            // The items are CID_Entry objects, shown through their ToString as code and name.
            Row.Add(this, "CID:", cbx_cid, 400, 18, 180, cids.ToArray());
            Row.Add(this, "Sensitivity, ms:", nud_sens, 10, 46, 60, null);
            Row.Add(this, "No reaction, s:", nud_no_react, 170, 46, 60, null);
            Row.Add(this, "Max triggers:", nud_max_trg, 330, 46, 50, null);
            // Set after Row.Add, which gives every NumericUpDown 65535; this value is sent as a
            // single byte, so it must stay at 255 or below.
            nud_max_trg.Maximum = 255;
        }

        /// <summary>The input reports as the zone of its own number: its name goes into the title.</summary>
        public void SetSysNames(List<List<object>> names)
        {
            // Zone names are the rows of the first list; no list, a short list or a row that is
            // not a ParamPair leave the plain name.
            ParamPair z = (names.Count != 0 && index < names[0].Count) ? names[0][index] as ParamPair : null;
            // Always rebuilt from name, so repeated calls don't stack suffixes.
            Text = (z == null || z.tb_Name.Text.Length == 0) ? name : name + " - " + z.tb_Name.Text;
        }
    }

    /// <summary>One output's settings (the out_* links), placed below the outputs before it.</summary>
    public class OutputsPnl : GroupBox
    {
        public ComboBox cbx_func = new ComboBox();
        public CheckBox chb_inv = new CheckBox();
        public CheckBox chb_pulse = new CheckBox();
        public NumericUpDown nud_pulse_len = new NumericUpDown();

        public OutputsPnl(Point loc, int index, string name)
        {
            Text = name;
            // Same 81 px spacing as the inputs.
            Location = new Point(loc.X, loc.Y + index * 81);
            Size = new Size(630, 78);
            Row.Add(this, "Function:", cbx_func, 10, 18, 90, new object[] { "Disabled", "PGM", "Status" });
            chb_inv.Text = "Inverted";
            chb_inv.Location = new Point(170, 18);
            chb_inv.AutoSize = true;
            chb_pulse.Text = "Pulse";
            chb_pulse.Location = new Point(260, 18);
            chb_pulse.AutoSize = true;
            Controls.Add(chb_inv);
            Controls.Add(chb_pulse);
            Row.Add(this, "Pulse length, s:", nud_pulse_len, 10, 46, 60, null);
        }
    }

    /// <summary>One TCP-server user: its ID and name as the module reports them, and Remove.</summary>
    public class UserPnl : Panel
    {
        public Label lb_id = new Label();
        public Label lb_name = new Label();
        /// <summary>
        /// Hidden: it holds the used state that SettToIFLink reads and writes, and the visible
        /// label and button follow it.
        /// </summary>
        public CheckBox chb_used = new CheckBox();
        private readonly Label lb_state = new Label();
        private readonly string not_used;

        public UserPnl(bool used, int index, string id, string name, Point loc, string user_t, string name_t, string not_used_t, string id_t, string remove_t)
        {
            not_used = not_used_t;
            // Rows are 28 px apart.
            Location = new Point(loc.X, loc.Y + index * 28);
            Size = new Size(600, 26);
            Controls.Add(new Label() { Text = user_t + " " + (index + 1), Location = new Point(0, 5), AutoSize = true });
            Controls.Add(new Label() { Text = id_t, Location = new Point(60, 5), AutoSize = true });
            lb_id.Location = new Point(85, 5);
            lb_id.Size = new Size(90, 15);
            lb_id.Text = id;
            Controls.Add(new Label() { Text = name_t, Location = new Point(180, 5), AutoSize = true });
            lb_name.Location = new Point(220, 5);
            lb_name.Size = new Size(150, 15);
            lb_name.Text = name;
            lb_state.Location = new Point(380, 5);
            lb_state.AutoSize = true;
            Button remove = new Button() { Text = remove_t, Location = new Point(470, 1), Size = new Size(75, 23) };
            // Remove only clears the hidden flag; the handler below updates the row.
            remove.Click += (s, e) => chb_used.Checked = false;
            chb_used.Visible = false;
            chb_used.CheckedChanged += (s, e) =>
            {
                lb_state.Text = chb_used.Checked ? "" : not_used;
                remove.Enabled = chb_used.Checked;
            };
            // When used is false Checked doesn't change, so no event fires; the next two lines set
            // the label and button for both cases.
            chb_used.Checked = used;
            lb_state.Text = used ? "" : not_used;
            remove.Enabled = used;
            Controls.AddRange(new Control[] { lb_id, lb_name, lb_state, remove, chb_used });
        }
    }

    static class Row
    {
        /// <summary>Adds a caption and its control at (x, y); a combo box gets its items.</summary>
        public static void Add(Control parent, string caption, Control c, int x, int y, int width, object[] items)
        {
            Label l = new Label() { Text = caption, Location = new Point(x, y + 3), AutoSize = true };
            parent.Controls.Add(l);
            // The control starts 4 px past the caption's measured width; the caption sits 3 px
            // lower to line up with the control's text.
            c.Location = new Point(x + TextRenderer.MeasureText(caption, l.Font).Width + 4, y);
            c.Width = width;
            if (c is ComboBox)
            {
                ((ComboBox)c).DropDownStyle = ComboBoxStyle.DropDownList;
                ((ComboBox)c).Items.AddRange(items);
            }
            if (c is NumericUpDown)
                ((NumericUpDown)c).Maximum = 65535;
            parent.Controls.Add(c);
        }
    }
}
