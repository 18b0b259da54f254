/*
 * Places a checkbox and a text box as a pair on the caller's panel, names both from the short type
 * and number, and keeps the box enabled only while the checkbox is ticked. The first constructor
 * lays pairs out in columns of eight by index in 12-point type, and the second stacks them at a
 * vertical offset the caller gives.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WL800_Loader
{
    public class ParamPair
    {
        public CheckBox chb_InUse = new CheckBox();
        public TextBox tb_Name = new TextBox();

        public ParamPair(string param_type, string param_type_short, string param_nr, Panel parent, int index, bool big)
        {
            int x, y;
            // Columns of eight fill top to bottom, each 230 pixels apart; index 10 gives x = 10 +
            // 230 = 240 and y = 5 + 50 = 55, and the text box then sits at (292, 53).
            x = 10 + (230 * (index / 8));
            y = 5 + (25 * (index % 8));

            chb_InUse.AutoSize = true;
            chb_InUse.Location = new System.Drawing.Point(x, y);
            chb_InUse.Name = "chb_" + param_type_short + "_" + param_nr;
            chb_InUse.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            chb_InUse.Text = param_nr;
            chb_InUse.UseVisualStyleBackColor = true;
            chb_InUse.Checked = false;
            chb_InUse.CheckedChanged += new System.EventHandler(chb_InUse_CheckedChanged);
            x += 52;
            y -= 2;

            tb_Name.Location = new System.Drawing.Point(x, y);
            tb_Name.Name = "tb_" + param_type_short + "_" + param_nr;
            tb_Name.Size = new System.Drawing.Size(160, 26);
            tb_Name.Text = param_type + " " + param_nr;
            // Starts disabled to match the unticked checkbox; only the CheckedChanged handler
            // changes it.
            tb_Name.Enabled = false;
            tb_Name.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);

            parent.Controls.Add(chb_InUse);
            parent.Controls.Add(tb_Name);
        }

        public ParamPair(string param_type, string param_type_short, string param_nr, Panel parent, int offset)
        {
            int x, y;
            x = 10;
            // Every pair from this constructor shares x = 10, so callers must space the offsets
            // themselves.
            y = 5 + offset;

            chb_InUse.AutoSize = true;
            chb_InUse.Location = new System.Drawing.Point(x, y);
            chb_InUse.Name = "chb_" + param_type_short + "_" + param_nr;
            chb_InUse.Text = param_nr;
            chb_InUse.UseVisualStyleBackColor = true;
            chb_InUse.Checked = false;
            chb_InUse.CheckedChanged += new System.EventHandler(chb_InUse_CheckedChanged);
            x += 40;
            y -= 2;

            tb_Name.Location = new System.Drawing.Point(x, y);
            tb_Name.Name = "tb_" + param_type_short + "_" + param_nr;
            tb_Name.Size = new System.Drawing.Size(115, 20);
            tb_Name.Text = param_type + " " + param_nr;
            tb_Name.Enabled = false;

            parent.Controls.Add(chb_InUse);
            parent.Controls.Add(tb_Name);
        }

        private void chb_InUse_CheckedChanged(object sender, EventArgs e)
        {
            // Unticking disables the box but keeps whatever text it holds.
            if (chb_InUse.Checked)
                tb_Name.Enabled = true;
            else
                tb_Name.Enabled = false;
        }
    }
}
