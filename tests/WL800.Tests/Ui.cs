using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WL800_Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One UI thread for every window of the tests. Message boxes are closed as they open and their
/// texts kept in Messages.
/// </summary>
public static class Ui
{
    static Form host;
    public static readonly List<string> Messages = new List<string>();
    /// <summary>The paths that the next file dialogs are given; with none left, a file dialog is cancelled.</summary>
    public static readonly Queue<string> Files = new Queue<string>();

    static Form Host()
    {
        if (host != null) return host;
        var ready = new ManualResetEvent(false);
        var t = new Thread(() =>
        {
            host = new Form();
            host.CreateControl();
            IntPtr h = host.Handle;
            var closer = new System.Windows.Forms.Timer() { Interval = 100, Enabled = true };
            closer.Tick += (s, e) =>
            {
                foreach (Form f in new List<Form>(Application.OpenForms.Cast()))
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        lock (Messages) Messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.Close();
                    }
                    else if (f.GetType().Name == "DialogForm")
                    {
                        object d = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                        Func<string, object> field = n => typeof(FileDialog).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d);
                        if (Files.Count == 0)
                            ((Button)field("cancelButton")).PerformClick();
                        else
                        {
                            ((ComboBox)field("fileNameComboBox")).Text = Files.Dequeue();
                            ((Button)field("openSaveButton")).PerformClick();
                        }
                    }
            };
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        ready.WaitOne();
        return host;
    }

    static IEnumerable<Form> Cast(this FormCollection c) { foreach (Form f in c) yield return f; }

    public static void Do(Action a) { Host().Invoke(a); }
    public static T Get<T>(Func<T> f) { return (T)Host().Invoke(f); }

    /// <summary>Waits, with the UI running, until cond holds on the UI thread.</summary>
    public static bool WaitFor(Func<bool> cond, int ms = 15000)
    {
        for (int i = 0; i < ms / 50; i++)
        {
            if (Get(cond)) return true;
            Thread.Sleep(50);
        }
        return false;
    }

    public static T F<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
    }

    public static object Call(object o, string name, params object[] args)
    {
        return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
    }

    /// <summary>Shows the button's tab and clicks the button, as a user does.</summary>
    public static void Click(Form f, string button)
    {
        Button b = F<Button>(f, button);
        Assert.True(WaitFor(() => b.Enabled, 5000), button + " stays disabled");
        // A request made while the answer to the form's last poll still waits would have its own
        // answer read together with that one, which the form takes for one frame: a user clicks
        // after the form has read what came.
        WaitFor(() => !F<System.Windows.Forms.Timer>(f, "tmr_uart_answ_to").Enabled && !F<System.Windows.Forms.Timer>(f, "tmr_uart_received").Enabled, 3000);
        Do(() =>
        {
            Show(b);
            b.PerformClick();
        });
    }

    /// <summary>Brings the tab page that holds a control to the front.</summary>
    public static void Show(Control c)
    {
        for (Control p = c; p != null; p = p.Parent)
            if (p is TabPage)
                ((TabControl)p.Parent).SelectedTab = (TabPage)p;
    }

    /// <summary>A control's text.</summary>
    public static string Text(Form f, string control) { return Get(() => F<Control>(f, control).Text); }

    public static string Folder { get { return Application.StartupPath; } }

    /// <summary>Writes settings.ini in the program's folder and opens the form as Program.Main does.</summary>
    public static Form1 Open(params string[] settings)
    {
        File.WriteAllLines(Path.Combine(Folder, "settings.ini"), settings);
        lock (Messages) Messages.Clear();
        return Get(() => { Form1 f = new Form1(new CoreFunc()); f.Show(); return f; });
    }

    /// <summary>Closes the form and stops what it started (the program would end here).</summary>
    public static void Close(Form1 f)
    {
        Do(() =>
        {
            f.Close();
            F<System.ComponentModel.IContainer>(f, "components").Dispose();
            F<System.Windows.Forms.Timer>(F<CoreFunc>(f, "c").MyIpIf, "t").Dispose();
            f.Dispose();
        });
    }
}
