// Stand-in for the WL800 module and the test rig (see Module.cs). Started by start.sh:
//   ModuleSim.exe [--tty <pty end>] [--port <TCP port>] [--rig-port <TCP port>] [--sn <serial>]
// On its console: b + Enter presses the module's button, q + Enter quits.
using System;
using System.Threading;

namespace ModuleSim
{
    static class Program
    {
        static void Main(string[] args)
        {
            Module m = new Module();
            string tty = null;
            int port = 5050, rigPort = 5051;
            for (int i = 0; i + 1 < args.Length; i += 2)
                switch (args[i])
                {
                    case "--tty": tty = args[i + 1]; break;
                    case "--port": port = Convert.ToInt32(args[i + 1]); break;
                    case "--rig-port": rigPort = Convert.ToInt32(args[i + 1]); break;
                    case "--sn": m.SN = Convert.ToUInt32(args[i + 1]); break;
                }
            if (tty != null) new SerialLink(m, tty);
            new IpLink(m, port);
            new RigLink(m, rigPort);
            Console.WriteLine("Module " + m.Name + " SN " + m.SN + ": serial " + (tty ?? "-") + ", TCP " + port + ", rig " + rigPort);
            Console.WriteLine("b + Enter: press the module's button; q + Enter: quit");
            string line;
            while ((line = Console.ReadLine()) != "q")
            {
                if (line == null) Thread.Sleep(Timeout.Infinite);
                if (line == "b") m.PressButton();
            }
        }
    }
}
