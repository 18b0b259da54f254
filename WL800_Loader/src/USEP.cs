using System;
using System.Collections.Generic;

namespace WL800_Loader
{
    /// <summary>
    /// Setting and info type ids that the form names.
    /// </summary>
    public enum UsepTypes : ushort
    {
        CONT = 0,
        AS_USEP_DATA = 2,
        RJ_STATIC_IP = 128,
        RF_TCP_SRV_USER = 512,
        SCTS = 0x402,
        TCID = 0x403,

        // Wi-Fi scan list: IAW holds one container per network found, with these fields
        IAW = 0x140,
        SSID = 0,
        DBME = 1,
        CHAN = 2,
        CONN = 3,
        WAUT = 4,
        WPSK = 5,
        WEAP = 6,
        WWPA = 7,
        WWP2 = 8,
    }

    /// <summary>
    /// A TLV field on a byte[]: [u16 length of what follows][u16 type][value], little-endian.
    /// </summary>
    public static class data_field
    {
        public static byte[] Apend(byte[] buf, ushort type, byte[] value)
        {
            if (value == null) value = new byte[0];
            byte[] r = new byte[buf.Length + 4 + value.Length];
            Array.Copy(buf, r, buf.Length);
            Array.Copy(BitConverter.GetBytes((ushort)(2 + value.Length)), 0, r, buf.Length, 2);
            Array.Copy(BitConverter.GetBytes(type), 0, r, buf.Length + 2, 2);
            Array.Copy(value, 0, r, buf.Length + 4, value.Length);
            return r;
        }

        public static byte[] Extract(byte[] buf, int type)
        {
            if (buf == null) return null;
            for (int i = 0; i + 4 <= buf.Length; )
            {
                int len = BitConverter.ToUInt16(buf, i);
                if (len < 2 || i + 2 + len > buf.Length) return null;
                if (BitConverter.ToUInt16(buf, i + 2) == type)
                {
                    byte[] v = new byte[len - 2];
                    Array.Copy(buf, i + 4, v, 0, v.Length);
                    return v;
                }
                i += 2 + len;
            }
            return null;
        }
    }

    /// <summary>
    /// A node of the settings tree: a leaf holds one byte[] in data, a container holds
    /// usep_field children. On the wire it is a data_field whose type has bit 15 set for a
    /// container, the children's encoding being its value.
    /// </summary>
    public class usep_field
    {
        public const ushort CONTAINER = 0x8000;

        public ushort type;
        public bool container;
        public List<object> data;

        public usep_field(ushort type, bool readOnly, bool container, bool writeOnly, List<object> data)
        {
            this.type = type;
            this.container = container;
            this.data = data ?? new List<object>();
        }

        /// <summary>The value of a leaf.</summary>
        public byte[] getBytes()
        {
            return (!container && data.Count != 0 && data[0] is byte[]) ? (byte[])data[0] : new byte[0];
        }

        public usep_field Clone()
        {
            List<object> d = new List<object>();
            foreach (object o in data)
                d.Add(o is usep_field ? (object)((usep_field)o).Clone() : (object)((byte[])o).Clone());
            return new usep_field(type, false, container, false, d);
        }

        /// <summary>The value at a path of types, the first being this field's own, or null.</summary>
        public byte[] GetData(List<ushort> path)
        {
            if (path.Count == 0 || path[0] != type) return null;
            if (path.Count == 1) return container ? null : getBytes();
            foreach (object o in data)
            {
                byte[] r = (o as usep_field)?.GetData(path.GetRange(1, path.Count - 1));
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>Takes the values of the matching fields (same type, same place) of a field list.</summary>
        public void Update(List<object> fields)
        {
            foreach (object o in fields)
            {
                usep_field f = o as usep_field;
                if (f == null || f.type != type || f.container != container) continue;
                if (container)
                    foreach (object c in data)
                        ((usep_field)c).Update(f.data);
                else
                    data = new List<object>(f.Clone().data);
            }
        }

        internal byte[] Encode()
        {
            List<byte> v = new List<byte>();
            if (container)
                foreach (object o in data)
                    v.AddRange(((usep_field)o).Encode());
            else
                v.AddRange(getBytes());
            return data_field.Apend(new byte[0], (ushort)(type | (container ? CONTAINER : 0)), v.ToArray());
        }

        /// <summary>Decodes the fields of buf[off..off+len); null when they do not fit.</summary>
        internal static List<usep_field> Decode(byte[] buf, int off, int len)
        {
            List<usep_field> r = new List<usep_field>();
            int end = off + len;
            while (off < end)
            {
                if (off + 4 > end) return null;
                int l = BitConverter.ToUInt16(buf, off);
                ushort t = BitConverter.ToUInt16(buf, off + 2);
                if (l < 2 || off + 2 + l > end) return null;
                usep_field f;
                if ((t & CONTAINER) != 0)
                {
                    List<usep_field> ch = Decode(buf, off + 4, l - 2);
                    if (ch == null) return null;
                    f = new usep_field((ushort)(t & ~CONTAINER), false, true, false, new List<object>(ch));
                }
                else
                {
                    byte[] v = new byte[l - 2];
                    Array.Copy(buf, off + 4, v, 0, v.Length);
                    f = new usep_field(t, false, false, false, new List<object>() { v });
                }
                r.Add(f);
                off += 2 + l;
            }
            return r;
        }

        /// <summary>
        /// Puts the fields of a later part into a list: a container already there takes the
        /// children, anything else is added.
        /// </summary>
        internal static void Merge(List<object> into, List<object> fields)
        {
            foreach (usep_field f in fields)
            {
                usep_field same = f.container ? into.Find(o => o is usep_field && ((usep_field)o).container && ((usep_field)o).type == f.type) as usep_field : null;
                if (same != null)
                    Merge(same.data, f.data);
                else
                    into.Add(f);
            }
        }
    }

    /// <summary>
    /// The settings codec: field lists to parts and back. Each part is a whole field list by
    /// itself; a container too long for one part goes into several parts, each with some of its
    /// children. Multi-part replies start each part with field 1 (1 byte: is last) and field 2
    /// (u16: part number).
    /// </summary>
    public static class USEP
    {
        public static List<byte[]> GetDataFromFields(List<usep_field> fields, int maxPart)
        {
            List<usep_field> pieces = new List<usep_field>();
            foreach (usep_field f in fields)
                pieces.AddRange(Split(f, maxPart));
            List<byte[]> parts = new List<byte[]>();
            List<byte> cur = new List<byte>();
            foreach (usep_field p in pieces)
            {
                byte[] b = p.Encode();
                if (cur.Count != 0 && cur.Count + b.Length > maxPart)
                {
                    parts.Add(cur.ToArray());
                    cur.Clear();
                }
                cur.AddRange(b);
            }
            if (cur.Count != 0)
                parts.Add(cur.ToArray());
            return parts;
        }

        private static List<usep_field> Split(usep_field f, int max)
        {
            if (!f.container || f.Encode().Length <= max)
                return new List<usep_field>() { f };
            List<usep_field> r = new List<usep_field>();
            usep_field cur = null;
            int size = 0;
            foreach (usep_field c in f.data)
                foreach (usep_field p in Split(c, max - 4))
                {
                    int l = p.Encode().Length;
                    if (cur == null || size + l > max)
                    {
                        cur = new usep_field(f.type, false, true, false, new List<object>());
                        r.Add(cur);
                        size = 4;
                    }
                    cur.data.Add(p);
                    size += l;
                }
            return r;
        }

        public static List<usep_field> GetFieldsFromData(List<byte[]> parts)
        {
            List<object> all = new List<object>();
            foreach (byte[] p in parts)
            {
                List<usep_field> f = usep_field.Decode(p, 0, p.Length);
                if (f == null) return null;
                usep_field.Merge(all, new List<object>(f));
            }
            return all.ConvertAll(o => (usep_field)o);
        }

        /// <summary>The supported-types reply is a field tree without values.</summary>
        public static List<usep_field> GetSupportedFromData(List<byte[]> parts)
        {
            return GetFieldsFromData(parts);
        }

        public static bool LastDataPartReceived(List<byte[]> parts)
        {
            foreach (byte[] p in parts)
            {
                byte[] last = data_field.Extract(p, 1);
                if (last != null && last.Length == 1 && last[0] != 0)
                    return true;
            }
            return false;
        }

        /// <summary>The data of every part in part order, or null and the reason when one is missing.</summary>
        public static List<byte[]> ExtractDataParts(List<byte[]> parts, ref string err)
        {
            SortedDictionary<int, byte[]> byNo = new SortedDictionary<int, byte[]>();
            int last = -1;
            foreach (byte[] p in parts)
            {
                byte[] no = data_field.Extract(p, 2);
                byte[] isLast = data_field.Extract(p, 1);
                if (no == null || no.Length != 2 || isLast == null || isLast.Length != 1)
                {
                    err = "Part without a number";
                    return null;
                }
                int n = BitConverter.ToUInt16(no, 0);
                if (isLast[0] != 0) last = n;
                int off = 0;
                for (int i = 0; i < 2 && off + 4 <= p.Length; i++)
                {
                    ushort t = BitConverter.ToUInt16(p, off + 2);
                    if (t != 1 && t != 2) break;
                    off += 2 + BitConverter.ToUInt16(p, off);
                }
                byte[] d = new byte[p.Length - off];
                Array.Copy(p, off, d, 0, d.Length);
                byNo[n] = d;
            }
            for (int n = 0; n <= last; n++)
                if (!byNo.ContainsKey(n))
                {
                    err = "Part " + n + " missing";
                    return null;
                }
            if (last < 0)
            {
                err = "Last part missing";
                return null;
            }
            return new List<byte[]>(byNo.Values);
        }

        public static byte[] StringToByteArray(string hex)
        {
            byte[] r = new byte[hex.Length / 2];
            for (int i = 0; i < r.Length; i++)
                r[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return r;
        }
    }

    /// <summary>One pack of a serial frame: a type and its data.</summary>
    public class u_pack
    {
        public int type;
        public byte[] data;

        public u_pack(int type, byte[] data, int off, int len)
        {
            this.type = type;
            this.data = new byte[data == null ? 0 : len];
            if (data != null)
                Array.Copy(data, off, this.data, 0, len);
        }
    }

    /// <summary>
    /// Serial frames: [u16 length of what follows][packs][u16 sum of every byte before it], a pack
    /// being [u8 type][u16 length][data]. Little-endian.
    /// </summary>
    public static class UP
    {
        public static byte[] getRqPacket(List<u_pack> packs)
        {
            List<byte> f = new List<byte>() { 0, 0 };
            foreach (u_pack p in packs)
            {
                f.Add((byte)p.type);
                f.AddRange(BitConverter.GetBytes((ushort)p.data.Length));
                f.AddRange(p.data);
            }
            byte[] r = new byte[f.Count + 2];
            f.CopyTo(r);
            Array.Copy(BitConverter.GetBytes((ushort)(r.Length - 2)), r, 2);
            Array.Copy(BitConverter.GetBytes(Sum(r, r.Length - 2)), 0, r, r.Length - 2, 2);
            return r;
        }

        private static ushort Sum(byte[] b, int len)
        {
            ushort s = 0;
            for (int i = 0; i < len; i++)
                s += b[i];
            return s;
        }

        /// <summary>True when the first len bytes start with a whole frame whose sum is right.</summary>
        public static bool validate(byte[] data, int len)
        {
            if (len < 4 || len > data.Length) return false;
            int flen = BitConverter.ToUInt16(data, 0) + 2;
            return flen >= 4 && flen <= len && BitConverter.ToUInt16(data, flen - 2) == Sum(data, flen - 2);
        }

        /// <summary>The packs of the frame at data[off..off+len).</summary>
        public static List<u_pack> getRspFields(byte[] data, int off, int len)
        {
            return getFields(data, off + 2, len - 4);
        }

        /// <summary>The packs in data[off..off+len).</summary>
        public static List<u_pack> getFields(byte[] data, int off, int len)
        {
            List<u_pack> r = new List<u_pack>();
            int end = off + len;
            while (off + 3 <= end)
            {
                int l = BitConverter.ToUInt16(data, off + 1);
                if (off + 3 + l > end) break;
                r.Add(new u_pack(data[off], data, off + 3, l));
                off += 3 + l;
            }
            return r;
        }

        public static List<u_pack> getFieldsOfType(int type, byte[] data, int off, int len)
        {
            return getFields(data, off, len).FindAll(p => p.type == type);
        }
    }
}
