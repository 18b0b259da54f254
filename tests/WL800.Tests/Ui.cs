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

    public static string Folder { get { return Application.StartupPath; } }

    /// <summary>Writes settings.ini in the program's folder and opens the form as Program.Main does.</summary>
    public static Form1 Open(params string[] settings)
    {
        File.WriteAllLines(Path.Combine(Folder, "settings.ini"), settings);
        lock (Messages) Messages.Clear();
        return Get(() => { Form1 f = new Form1(new CoreFunc()); f.Show(); return f; });
    }

    public static void Close(Form1 f)
    {
        Do(() => { f.Close(); f.Dispose(); });
    }
}
