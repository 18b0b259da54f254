/*
 * Round-trips KRBP packets through getData and the parsing constructor, with and without
 * encryption under a fixed 16-byte key. Further tests feed the parser a split packet, a corrupted
 * packet and leading noise, checking both set and how many bytes it consumed. The last test
 * connects IPControl.Socket to a loopback TcpListener and exchanges bytes both ways.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IPControl;
using Xunit;

public class IPControlTests
{
    /// <summary>
    /// The key bytes are 1 to 16.
    /// </summary>
    static readonly byte[] Key = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void PacketParsesBackToItsFields(byte enc)
    {
        // The 21 data bytes are i*7, so the largest is 140 and no byte wraps.
        byte[] data = Enumerable.Range(0, 21).Select(i => (byte)(i * 7)).ToArray();
        KRBP k = new KRBP(0x1234, 0, enc, 5, 0x11b, data, Key);
        k.UpdateSQID(9);
        byte[] wire = k.getData();
        if (enc != 0)
            Assert.Equal(-1, IndexOf(wire, data));
        KRBP p = new KRBP(wire, Key);
        Assert.True(p.set);
        // A good packet is consumed whole, which lets a caller cut it off its buffer.
        Assert.Equal(wire.Length, p.bytesProccessed);
        Assert.Equal((ushort)9, p.SQID);
        Assert.Equal((ushort)0x11b, p.CMD);
        Assert.Equal(0x1234u, p.USRID);
        Assert.Equal(data, p.data);
    }

    static int IndexOf(byte[] a, byte[] b)
    {
        for (int i = 0; i + b.Length <= a.Length; i++)
            if (a.Skip(i).Take(b.Length).SequenceEqual(b)) return i;
        return -1;
    }

    [Fact]
    public void PacketInTwoPiecesWaitsForItsRest()
    {
        byte[] wire = new KRBP(15, 0, 0, 1, 0x106, new byte[] { 1, 2, 3 }, null).getData();
        // With only 7 bytes, nothing is consumed, so the caller keeps them and waits for more.
        KRBP first = new KRBP(wire.Take(7).ToArray(), null);
        Assert.False(first.set);
        Assert.Equal(0, first.bytesProccessed);
        // The extra 0x4B after the packet is left unconsumed for the next parse.
        KRBP whole = new KRBP(wire.Concat(new byte[] { 0x4B }).ToArray(), null);
        Assert.True(whole.set);
        Assert.Equal(wire.Length, whole.bytesProccessed);
    }

    [Fact]
    public void WrongChecksumAndNoiseAreTakenAndRefused()
    {
        byte[] wire = new KRBP(15, 0, 0, 1, 0x106, new byte[] { 1, 2, 3 }, null).getData();
        // After byte 14 is flipped, the packet is still consumed whole but is not set.
        wire[14] ^= 0xFF;
        KRBP bad = new KRBP(wire, null);
        Assert.False(bad.set);
        Assert.Equal(wire.Length, bad.bytesProccessed);

        KRBP noise = new KRBP(new byte[] { 1, 2, 3, 0x4B, 0 }, null);
        Assert.False(noise.set);
        // The three bytes before 0x4B are dropped as noise; 0x4B and the byte after it stay in the
        // buffer.
        Assert.Equal(3, noise.bytesProccessed);
    }

    [Fact]
    public void SocketConnectsSendsAndReceives()
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        byte[] got = null;
        var received = new ManualResetEvent(false);
        var s = new IPControl.Socket(d => { got = d; received.Set(); }, () => { });
        s.Connect("127.0.0.1", ((IPEndPoint)l.LocalEndpoint).Port.ToString(), false);
        using (TcpClient peer = l.AcceptTcpClient())
        {
            // Connecting is polled for at most 100 × 20 ms = 2 s.
            for (int i = 0; i < 100 && !s.Connected(); i++) Thread.Sleep(20);
            Assert.True(s.Connected());
            Assert.True(s.Send(new byte[] { 9, 8 }));
            byte[] b = new byte[2];
            Assert.Equal(2, peer.GetStream().Read(b, 0, 2));
            Assert.Equal(new byte[] { 9, 8 }, b);
            peer.GetStream().Write(new byte[] { 7 }, 0, 1);
            Assert.True(received.WaitOne(2000));
            Assert.Equal(new byte[] { 7 }, got);
        }
        s.Close();
        l.Stop();
        // Connected must be false once Close has run.
        Assert.False(s.Connected());
    }
}
