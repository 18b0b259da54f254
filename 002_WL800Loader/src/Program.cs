using System;
using System.Windows.Forms;

namespace WL800_Loader
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            CoreFunc c = new CoreFunc();
            Application.Run(new Form1(c));
        }
    }
}
