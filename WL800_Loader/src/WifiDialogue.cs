/*
 * Builds a fixed-size WinForms dialog in code; the caller fills it through the public setters and
 * hears back only through the three events. OK and a double-click on the list both go through
 * Ok(). Cancel raises its event and then closes the form, while Retry only raises its event and
 * leaves the form open. The OK button stays hidden until ShowDirectConn or SetupWL800List turns
 * one of the two input modes on.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WL800_Loader
{
    /// <summary>
    /// Modeless dialog: a message, and either the list of modules found by a Wi-Fi scan or a box
    /// for a direct IP address. OK passes the chosen row's index as text, or the address typed;
    /// Cancel closes the dialog; Retry is relabelled where it stands for YES.
    /// </summary>
    public class WifiDialogue : Form
    {
        public delegate void OkEventHandler(string rez);
        public delegate void CancelkEventHandler();
        public delegate void RetryEventHandler();

        public event OkEventHandler OKCallback;
        public event CancelkEventHandler CancelCallback;
        public event RetryEventHandler RetryCallback;

        private readonly Label lb_msg = new Label();
        private readonly ListBox lbx_list = new ListBox();
        private readonly TextBox tb_ip = new TextBox();
        private readonly Button btn_cancel = new Button();
        private readonly Button btn_ok = new Button();
        private readonly Button btn_retry = new Button();

        public WifiDialogue()
        {
            Text = "WL800";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 230);
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            lb_msg.SetBounds(12, 10, 336, 40);
            lbx_list.SetBounds(12, 55, 336, 130);
            lbx_list.Visible = false;
            // A double-click is handled like OK, so the index of the row clicked goes out through
            // OKCallback.
            lbx_list.DoubleClick += (s, e) => Ok();
            // The IP box takes the same spot as the list; Ok() reads the box whenever it is
            // visible.
            tb_ip.SetBounds(12, 55, 150, 20);
            tb_ip.Visible = false;
            btn_cancel.SetBounds(258, 195, 90, 23);
            btn_ok.SetBounds(162, 195, 90, 23);
            btn_retry.SetBounds(66, 195, 90, 23);
            btn_ok.Visible = false;
            SetBtnNames("Cancel", "OK", "Retry");
            // The event fires before Close(), so a handler still sees the open form.
            btn_cancel.Click += (s, e) => { CancelCallback?.Invoke(); Close(); };
            btn_ok.Click += (s, e) => Ok();
            btn_retry.Click += (s, e) => RetryCallback?.Invoke();
            Controls.AddRange(new Control[] { lb_msg, lbx_list, tb_ip, btn_cancel, btn_ok, btn_retry });
        }

        private void Ok()
        {
            // The IP box is read first. If it is hidden and no row is selected (SelectedIndex -1),
            // OK does nothing and no event fires. With rows "A" and "B" and the second picked,
            // OKCallback receives "1".
            if (tb_ip.Visible)
                OKCallback?.Invoke(tb_ip.Text.Trim());
            else if (lbx_list.SelectedIndex >= 0)
                OKCallback?.Invoke(lbx_list.SelectedIndex.ToString());
        }

        public void ShowRetry(bool show)
        {
            btn_retry.Visible = show;
        }

        public void SetBtnNames(string cancel, string ok, string retry)
        {
            btn_cancel.Text = cancel;
            btn_ok.Text = ok;
            btn_retry.Text = retry;
        }

        public void ShowCustomLabel(string text)
        {
            lb_msg.Text = text;
        }

        public void SetFocusRetry()
        {
            btn_retry.Focus();
        }

        public void ShowDirectConn(string ip)
        {
            // This replaces any text set earlier through ShowCustomLabel.
            lb_msg.Text = "Module's IP address:";
            tb_ip.Text = ip;
            tb_ip.Visible = true;
            btn_ok.Visible = true;
        }

        public void SetupWL800List(List<string> names)
        {
            lbx_list.Items.Clear();
            lbx_list.Items.AddRange(names.ToArray());
            // Row 0 is preselected so OK works without a click; an empty list leaves the index at
            // -1.
            if (names.Count != 0)
                lbx_list.SelectedIndex = 0;
            lbx_list.Visible = true;
            btn_ok.Visible = true;
            lb_msg.Text = names.Count == 0 ? "No modules found" : "Choose the module:";
        }
    }
}
