// Stand-in for Android.Media.ExifInterface: reads and writes the EXIF tags the app uses in the
// JPEG file itself (the APP1 "Exif" segment, the TIFF IFD0 entries). Strings are stored and read
// as Android does: ASCII, other characters become '?'. Saving keeps IFD0's other entries but not
// its sub-IFDs (Exif, GPS) nor the thumbnail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Media
{
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagImageDescription = "ImageDescription";
        public const string TagMake = "Make";
        public const string TagModel = "Model";
        public const string TagOrientation = "Orientation";
        public const string TagDatetime = "DateTime";

        static readonly Dictionary<string, ushort> Ids = new Dictionary<string, ushort>
        {
            [TagImageDescription] = 0x010E, [TagMake] = 0x010F, [TagModel] = 0x0110, [TagOrientation] = 0x0112, [TagDatetime] = 0x0132,
        };
        static readonly ushort[] SubIfdPointers = { 0x8769, 0x8825, 0xA005 };
        static readonly int[] TypeSize = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };
        const ushort Ascii = 2, Short = 3, Long = 4, Rational = 5;

        class Entry { public ushort Type; public uint Count; public byte[] Data; }
        readonly string path;
        readonly SortedDictionary<ushort, Entry> ifd0 = new SortedDictionary<ushort, Entry>();
        bool little;

        public ExifInterface(string filename)
        {
            path = filename;
            var b = File.ReadAllBytes(filename);
            var segments = Segments(b, out _);
            var exif = segments?.FirstOrDefault(IsExif(b));
            if (exif?.length > 10)
            {
                try { Read(b, exif.Value.start + 10, exif.Value.start + exif.Value.length); }
                catch (IndexOutOfRangeException) { ifd0.Clear(); } // a damaged segment counts as none
            }
        }

        public string GetAttribute(string tag)
        {
            // Only these five tags are known here. Any other tag, such as a GPS or exposure tag,
            // gives null even when the file holds it, whereas Android's ExifInterface reads the
            // full standard tag set.
            if (!Ids.TryGetValue(tag, out var id) || !ifd0.TryGetValue(id, out var e)) return null;
            switch (e.Type)
            {
                case Ascii:
                    var s = new StringBuilder();
                    foreach (var c in e.Data) { if (c == 0) break; s.Append(c >= 32 && c < 128 ? (char)c : '?'); }
                    return s.ToString();
                case Short: return string.Join(",", Enumerable.Range(0, (int)e.Count).Select(i => U16(e.Data, 2 * i)));
                case Long: return string.Join(",", Enumerable.Range(0, (int)e.Count).Select(i => U32(e.Data, 4 * i)));
                case Rational: return string.Join(",", Enumerable.Range(0, (int)e.Count).Select(i => U32(e.Data, 8 * i) + "/" + U32(e.Data, 8 * i + 4)));
                default: return null;
            }
        }

        /// <summary>Sets (null removes) a tag in memory; SaveAttributes writes it to the file.</summary>
        public void SetAttribute(string tag, string value)
        {
            // A tag outside the five known ones is dropped without a word here. Android's
            // ExifInterface would store it, and saveAttributes would write it.
            if (!Ids.TryGetValue(tag, out var id)) return;
            if (value == null) { ifd0.Remove(id); return; }
            if (id == Ids[TagOrientation])
            {
                if (!ushort.TryParse(value, out var o)) return;
                ifd0[id] = new Entry { Type = Short, Count = 1, Data = little ? new[] { (byte)o, (byte)(o >> 8) } : new[] { (byte)(o >> 8), (byte)o } };
                return;
            }
            var data = Encoding.ASCII.GetBytes(value + "\0");
            ifd0[id] = new Entry { Type = Ascii, Count = (uint)data.Length, Data = data };
        }

        /// <summary>Rewrites the JPEG: SOI, the new APP1 segment, the other segments and the image data.</summary>
        public void SaveAttributes()
        {
            var b = File.ReadAllBytes(path);
            var segments = Segments(b, out int imageData) ?? throw new IOException("ExifInterface only supports saving attributes on JPEG formats.");
            var o = new MemoryStream();
            o.Write(b, 0, 2);
            if (ifd0.Count > 0)
            {
                var tiff = Tiff();
                if (tiff.Length + 8 > 0xFFFF) throw new IOException("EXIF data too large");
                o.Write(new byte[] { 0xFF, 0xE1, (byte)((tiff.Length + 8) >> 8), (byte)(tiff.Length + 8) }, 0, 4);
                o.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
                o.Write(tiff, 0, tiff.Length);
            }
            foreach (var s in segments.Where(s => !IsExif(b)(s))) o.Write(b, s.start, s.length);
            o.Write(b, imageData, b.Length - imageData);
            File.WriteAllBytes(path, o.ToArray());
        }

        /// <summary>The marker segments before the image data (start of scan), or null if not a JPEG.</summary>
        static List<(byte marker, int start, int length)> Segments(byte[] b, out int imageData)
        {
            imageData = 0;
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return null;
            var list = new List<(byte, int, int)>();
            int p = 2;
            while (p + 4 <= b.Length && b[p] == 0xFF)
            {
                byte m = b[p + 1];
                if (m == 0xFF) { p++; continue; }
                if (m == 0xDA || m == 0xD9) break;
                int length = ((b[p + 2] << 8) | b[p + 3]) + 2;
                list.Add((m, p, Math.Min(length, b.Length - p)));
                p += length;
            }
            imageData = Math.Min(p, b.Length);
            return list;
        }

        static Func<(byte marker, int start, int length), bool> IsExif(byte[] b)
            => s => s.marker == 0xE1 && s.length >= 10 && Encoding.ASCII.GetString(b, s.start + 4, 6) == "Exif\0\0";

        void Read(byte[] b, int tiff, int end)
        {
            little = b[tiff] == (byte)'I';
            int ifd = tiff + (int)U32(b, tiff + 4);
            int n = U16(b, ifd);
            for (int i = 0; i < n; i++)
            {
                int e = ifd + 2 + 12 * i;
                ushort tag = U16(b, e), type = U16(b, e + 2);
                uint count = U32(b, e + 4);
                if (type == 0 || type >= TypeSize.Length) continue;
                long size = TypeSize[type] * (long)count;
                long at = size <= 4 ? e + 8 : tiff + (long)U32(b, e + 8);
                if (at + size > end) continue;
                ifd0[tag] = new Entry { Type = type, Count = count, Data = b.Skip((int)at).Take((int)size).ToArray() };
            }
        }

        byte[] Tiff()
        {
            var entries = ifd0.Where(kv => !SubIfdPointers.Contains(kv.Key)).ToList();
            var t = new List<byte>(little ? new byte[] { (byte)'I', (byte)'I', 42, 0 } : new byte[] { (byte)'M', (byte)'M', 0, 42 });
            Put(t, 8, 4);
            Put(t, (uint)entries.Count, 2);
            int dataAt = 8 + 2 + 12 * entries.Count + 4;
            var data = new List<byte>();
            foreach (var kv in entries)
            {
                Put(t, kv.Key, 2); Put(t, kv.Value.Type, 2); Put(t, kv.Value.Count, 4);
                if (kv.Value.Data.Length <= 4) t.AddRange(kv.Value.Data.Concat(new byte[4 - kv.Value.Data.Length]));
                else
                {
                    Put(t, (uint)(dataAt + data.Count), 4);
                    data.AddRange(kv.Value.Data);
                    if (data.Count % 2 == 1) data.Add(0);
                }
            }
            Put(t, 0, 4);
            t.AddRange(data);
            return t.ToArray();
        }

        ushort U16(byte[] b, int i) => (ushort)(little ? b[i] | b[i + 1] << 8 : b[i] << 8 | b[i + 1]);
        uint U32(byte[] b, int i) => little ? (uint)(U16(b, i) | U16(b, i + 2) << 16) : (uint)(U16(b, i) << 16 | U16(b, i + 2));
        void Put(List<byte> t, uint v, int bytes)
        {
            for (int k = 0; k < bytes; k++) t.Add((byte)(v >> (8 * (little ? k : bytes - 1 - k))));
        }
    }
}
