// Stand-in for psecrlibrary's TLV classes: a tag-length-value container and its byte encoding
// (2-byte big-endian tag, 2-byte big-endian length, value).
namespace psecrlibrary
{
    using System.Collections.Generic;
    using System.IO;

    public class TLVContainerCs
    {
        internal readonly List<KeyValuePair<ushort, byte[]>> items = new List<KeyValuePair<ushort, byte[]>>();

        public void add(ushort tag, ref byte[] value)
        {
            items.Add(new KeyValuePair<ushort, byte[]>(tag, value));
        }

        /// <summary>Value of the first entry with the tag, or null when the tag is absent.</summary>
        public byte[] get(ushort tag)
        {
            foreach (var item in items)
                if (item.Key == tag) return item.Value;
            return null;
        }
    }

    public static class TLVSerealizatorCs
    {
        public static byte[] toByteArray(TLVContainerCs container)
        {
            var ms = new MemoryStream();
            foreach (var item in container.items)
            {
                ms.Write(new byte[] { (byte)(item.Key >> 8), (byte)item.Key, (byte)(item.Value.Length >> 8), (byte)item.Value.Length });
                ms.Write(item.Value);
            }
            return ms.ToArray();
        }

        /// <summary>Decodes toByteArray's output; throws InvalidDataException on a truncated entry.</summary>
        public static TLVContainerCs fromByteArray(byte[] data)
        {
            var container = new TLVContainerCs();
            int i = 0;
            while (i < data.Length)
            {
                if (i + 4 > data.Length) throw new InvalidDataException("TLV: nepotpun zapis");
                ushort tag = (ushort)(data[i] << 8 | data[i + 1]);
                int len = data[i + 2] << 8 | data[i + 3];
                if (i + 4 + len > data.Length) throw new InvalidDataException("TLV: nepotpun zapis");
                byte[] value = data[(i + 4)..(i + 4 + len)];
                container.add(tag, ref value);
                i += 4 + len;
            }
            return container;
        }

        /// <summary>A number as big-endian bytes without leading zero bytes (at least one byte).</summary>
        public static byte[] fromNumber(long value)
        {
            var bytes = new List<byte>();
            do { bytes.Insert(0, (byte)value); value = (long)((ulong)value >> 8); } while (value != 0);
            return bytes.ToArray();
        }

        public static long toNumber(byte[] value)
        {
            long n = 0;
            foreach (byte b in value) n = n << 8 | b;
            return n;
        }
    }
}
