/*
 * Checks how setting fields are encoded. A field tree is split into size-limited parts and
 * numbered the way the module numbers a reply. The parts are joined back in any order and decoded,
 * and the result is compared to the tree through Dump strings. Other tests cover a serial frame's
 * sum, finding a value by type in a byte buffer, template updates of matching fields, and an IP
 * link that reports settings only after all parts arrive, even when the last packet is split.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WL800_Loader;
using Xunit;
using static Fields;

/// <summary>Settings fields written short: a leaf and its value, a container and its children.</summary>
public static class Fields
{
    /// <summary>
    /// Leaf is a non-container field whose data is one byte array. Box is a container whose data
    /// holds its child fields.
    /// </summary>
    public static usep_field Leaf(int t, params byte[] v) { return new usep_field((ushort)t, false, false, false, new List<object>() { v }); }
    public static usep_field Box(int t, params usep_field[] c) { return new usep_field((ushort)t, false, true, false, new List<object>(c)); }
}

public class USEPTests
{

    public static List<usep_field> Tree()
    {
        // 40 name containers of 20 repeated bytes each make the tree large enough to need more
        // than five 247-byte parts.
        var names = Enumerable.Range(0, 40).Select(i => Box((ushort)i, Leaf(30, Enumerable.Repeat((byte)i, 20).ToArray()), Leaf(6, 1))).ToArray();
        return new List<usep_field>() {
            Box(128, Box(0, Leaf(2, 1, 0, 168, 192), Leaf(7, 0))),
            Leaf(258, 1),
            Box(0x380, names),
            Box(0x401),
        };
    }

    public static string Dump(IEnumerable<usep_field> fs)
    {
        // Containers recurse inside braces, and leaves print as type=hex. For example, Leaf(585,
        // 0x90, 0x1F) dumps as "585=90-1F".
        return string.Join(",", fs.Select(f => f.type + (f.container ? "{" + Dump(f.data.Cast<usep_field>()) + "}" : "=" + BitConverter.ToString(f.getBytes()))));
    }

    // The module side of a multi-part reply: fields 1 (is last) and 2 (part number) in front.
    public static List<byte[]> Numbered(List<byte[]> parts)
    {
        // Prefixes each part with field 1 (1 on the last part, otherwise 0) and field 2 holding
        // the part index as a ushort in BitConverter's byte order.
        return parts.Select((p, i) => data_field.Apend(data_field.Apend(new byte[0], 1, new[] { (byte)(i == parts.Count - 1 ? 1 : 0) }), 2, BitConverter.GetBytes((ushort)i)).Concat(p).ToArray()).ToList();
    }

    [Fact]
    public void TreeSurvivesPartsAndBack()
    {
        List<byte[]> parts = USEP.GetDataFromFields(Tree(), 247);
        Assert.True(parts.Count > 5);
        Assert.All(parts, p => Assert.True(p.Length <= 247));
        List<byte[]> numbered = Numbered(parts);
        // Reversed, to show that the order the parts arrive in does not matter.
        numbered.Reverse();
        Assert.True(USEP.LastDataPartReceived(numbered));
        string err = "";
        List<byte[]> data = USEP.ExtractDataParts(numbered, ref err);
        Assert.Equal(Dump(Tree()), Dump(USEP.GetFieldsFromData(data)));

        // a template holds one part, which decodes alone
        List<byte[]> one = USEP.GetDataFromFields(Tree(), 0x100000);
        Assert.Single(one);
        Assert.Equal(Dump(Tree()), Dump(USEP.GetFieldsFromData(one)));
    }

    [Fact]
    public void MissingPartIsReported()
    {
        List<byte[]> numbered = Numbered(USEP.GetDataFromFields(Tree(), 247));
        // The first two parts have no last-part mark, so reception is not complete.
        Assert.False(USEP.LastDataPartReceived(numbered.Take(2).ToList()));
        // Removing part 1 leaves a gap: extraction returns null and the error text names the
        // missing index.
        numbered.RemoveAt(1);
        string err = "";
        Assert.Null(USEP.ExtractDataParts(numbered, ref err));
        Assert.Contains("1", err);
    }

    [Fact]
    public void SerialFrameChecksItsSum()
    {
        byte[] f = UP.getRqPacket(new List<u_pack>() { new u_pack(3, new byte[] { 1, 4, 0, 9, 9, 9, 9 }, 0, 7), new u_pack(1, null, 0, 0) });
        Assert.True(UP.validate(f, f.Length));
        List<u_pack> packs = UP.getRspFields(f, 0, f.Length);
        Assert.Equal(new[] { 3, 1 }, packs.Select(p => p.type));
        Assert.Equal(new byte[] { 9, 9, 9, 9 }, UP.getFieldsOfType(1, packs[0].data, 0, packs[0].data.Length)[0].data);
        // validate fails on a shortened length and on one flipped bit at byte 4.
        Assert.False(UP.validate(f, f.Length - 1));
        f[4] ^= 1;
        Assert.False(UP.validate(f, f.Length));
    }

    [Fact]
    public void DataFieldFindsItsValue()
    {
        // Field 7 is present with a null value, so Extract returns an empty array, while type 8 is
        // absent and gives null.
        byte[] b = data_field.Apend(data_field.Apend(new byte[0], 7, null), 9, new byte[] { 5, 6 });
        Assert.Equal(new byte[] { 5, 6 }, data_field.Extract(b, 9));
        Assert.Empty(data_field.Extract(b, 7));
        Assert.Null(data_field.Extract(b, 8));
    }

    [Fact]
    public void TemplateValuesUpdateMatchingFields()
    {
        List<usep_field> sett = Tree();
        // Only fields with a matching path change. 999 matches nothing, 128/0/7 keeps its 0, and
        // the absent path 128/1/2 returns null.
        var tpl = new List<object>() { Box(128, Box(0, Leaf(2, 5, 5, 5, 5))), Leaf(258, 0), Leaf(999, 1) };
        foreach (usep_field f in sett) f.Update(tpl);
        Assert.Equal(new byte[] { 5, 5, 5, 5 }, sett[0].GetData(new List<ushort>() { 128, 0, 2 }));
        Assert.Equal(new byte[] { 0 }, sett[1].getBytes());
        Assert.Equal(new byte[] { 0 }, sett[0].GetData(new List<ushort>() { 128, 0, 7 }));
        Assert.Null(sett[0].GetData(new List<ushort>() { 128, 1, 2 }));
    }

    [Fact]
    public void IpLinkDeliversMultiPartSettingsOnceComplete()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        // The IPIF is created on the UI thread.
        IPIF ip = Ui.Get(() => new IPIF());
        List<usep_field> got = null;
        var done = new ManualResetEvent(false);
        ip.SettingsReceivedCallback += s => { got = s; done.Set(); };
        ip.ConnectDirect("127.0.0.1", ((IPEndPoint)l.LocalEndpoint).Port.ToString());
        using (TcpClient peer = l.AcceptTcpClient())
        {
            // Waits up to 100 × 20 ms = 2 s for the connected flag.
            for (int i = 0; i < 100 && !ip.connected; i++) Thread.Sleep(20);
            ip.GetAllSettings();
            byte[] rq = new byte[64];
            int n = peer.GetStream().Read(rq, 0, rq.Length);
            IPControl.KRBP req = new IPControl.KRBP(rq.Take(n).ToArray(), null);
            // A settings request is 0x11b, and every part of the answer goes back as 0x11c
            // numbered by i.
            Assert.Equal((ushort)0x11b, req.CMD);
            List<byte[]> parts = Numbered(USEP.GetDataFromFields(Tree(), 247));
            for (int i = 0; i < parts.Count; i++)
            {
                byte[] w = new IPControl.KRBP(15, 0, 0, (ushort)i, 0x11c, parts[i], null).getData();
                // the last packet arrives split in two
                if (i == parts.Count - 1)
                {
                    // No callback may fire in the 300 ms before the last part is sent.
                    Assert.False(done.WaitOne(300));
                    // a request made before the last part waits for it
                    Ui.Do(() => ip.GetAllSettings());
                    // The first 5 bytes, a pause, then the rest, so the receiver has to join one
                    // packet across two reads.
                    peer.GetStream().Write(w, 0, 5);
                    Thread.Sleep(100);
                    peer.GetStream().Write(w, 5, w.Length - 5);
                }
                else
                    peer.GetStream().Write(w, 0, w.Length);
            }
            // One callback delivers the whole tree once the last part is complete.
            Assert.True(done.WaitOne(3000));
            Assert.Equal(Dump(Tree()), Dump(got));
        }
        ip.Disconnect();
        l.Stop();
    }
}
