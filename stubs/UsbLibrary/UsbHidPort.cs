// Stand-in for the USB HID component and the test rig on it (these machines have no rig). The rig
// is reached over loopback at the TCP port in the environment variable WL800_RIG_PORT (default
// 5051), where the module's stand-in keeps a model of it. On connecting, the rig sends one 65-byte
// identity report ("product\0serial\0"); after that both sides exchange 65-byte reports, byte 0
// being the report id. Arrival, removal and received reports are raised on the thread that
// registered the window handle.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace UsbLibrary
{
    public class DataRecievedEventArgs : EventArgs
    {
        public byte[] data;

        public DataRecievedEventArgs(byte[] data)
        {
            this.data = data;
        }
    }

    public delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);

    public class HIDDevice
    {
        public const int ReportLength = 65;
        public int OutputReportLength = ReportLength;
        private readonly Stream stream;
        private readonly Action sent;

        internal HIDDevice(Stream stream, Action sent)
        {
            this.stream = stream;
            this.sent = sent;
        }

        /// <summary>Writes one output report, cut or padded to the report length.</summary>
        public void SendData(byte[] data)
        {
            byte[] r = new byte[OutputReportLength];
            Array.Copy(data, r, Math.Min(data.Length, r.Length));
            stream.Write(r, 0, r.Length);
            sent();
        }
    }

    public class UsbHidPort : Component
    {
        public int ProductId { get; set; }
        public int VendorId { get; set; }
        public HIDDevice SpecifiedDevice { get; private set; }
        public string Product_String { get; private set; }
        public string SerialNumber_String { get; private set; }

        public event EventHandler OnSpecifiedDeviceArrived;
        public event EventHandler OnSpecifiedDeviceRemoved;
        public event EventHandler OnDeviceArrived;
        public event EventHandler OnDeviceRemoved;
        public event EventHandler OnDataSend;
        public event DataRecievedEventHandler OnDataRecieved;

        private SynchronizationContext context;
        private volatile bool disposed;
        private TcpClient client;

        public UsbHidPort(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }

        /// <summary>Starts watching for the rig; its events are raised on the calling thread.</summary>
        public void RegisterHandle(IntPtr handle)
        {
            if (context != null)
                return;
            context = SynchronizationContext.Current ?? new SynchronizationContext();
            new Thread(Watch) { IsBackground = true }.Start();
        }

        /// <summary>Arrival and removal come from the loopback link here, not from window messages.</summary>
        public void ParseMessages(ref Message m)
        {
        }

        private void Raise(Action a)
        {
            context.Post(s => { if (!disposed) a(); }, null);
        }

        private void Watch()
        {
            int port = Convert.ToInt32(Environment.GetEnvironmentVariable("WL800_RIG_PORT") ?? "5051");
            while (!disposed)
            {
                try
                {
                    client = new TcpClient("127.0.0.1", port);
                    NetworkStream s = client.GetStream();
                    string[] id = Encoding.ASCII.GetString(ReadReport(s)).Split('\0');
                    Product_String = id[0];
                    SerialNumber_String = id.Length > 1 ? id[1] : "";
                    SpecifiedDevice = new HIDDevice(s, () => Raise(() => OnDataSend?.Invoke(this, EventArgs.Empty)));
                    Raise(() => OnDeviceArrived?.Invoke(this, EventArgs.Empty));
                    Raise(() => OnSpecifiedDeviceArrived?.Invoke(this, EventArgs.Empty));
                    while (true)
                    {
                        DataRecievedEventArgs a = new DataRecievedEventArgs(ReadReport(s));
                        Raise(() => OnDataRecieved?.Invoke(this, a));
                    }
                }
                catch (Exception)
                {
                }
                if (SpecifiedDevice != null)
                {
                    SpecifiedDevice = null;
                    Raise(() => OnSpecifiedDeviceRemoved?.Invoke(this, EventArgs.Empty));
                    Raise(() => OnDeviceRemoved?.Invoke(this, EventArgs.Empty));
                }
                client?.Close();
                Thread.Sleep(1000);
            }
        }

        private static byte[] ReadReport(Stream s)
        {
            byte[] r = new byte[HIDDevice.ReportLength];
            for (int n = 0; n < r.Length; )
            {
                int k = s.Read(r, n, r.Length - n);
                if (k <= 0) throw new IOException("rig gone");
                n += k;
            }
            return r;
        }

        protected override void Dispose(bool disposing)
        {
            disposed = true;
            client?.Close();
            base.Dispose(disposing);
        }
    }
}
