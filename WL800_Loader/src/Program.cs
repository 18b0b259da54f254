/*
 * Starts the loader: sets up WinForms, gives this thread a WinForms synchronization context, then
 * builds the core and runs the main form.
 */
using System;
using System.Threading;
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
            // the IP link hands its data to this thread
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            CoreFunc c = new CoreFunc();
            Application.Run(new Form1(c));
        }
    }
}
