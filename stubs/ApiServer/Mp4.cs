// Stand-in of the app's CDN (route videos): writes a tiny valid MP4 with no real frames: ftyp, moov (mvhd, one
// video track: tkhd with the size, mdhd with the time scale, hdlr "vide", stbl with an avc1 sample description,
// stts with the frame count and duration, empty stsc/stsz/stco) and a free box that pads the file to a size, so
// that a download has something to show progress on. Players read the size, frame rate and frame count from it.
using System;
using System.IO;
using System.Text;

namespace ApiServer
{
    public static class Mp4
    {
        const uint TimeScale = 30000;
        const uint FrameDuration = 1001; // 29.97 frames per second

        public static byte[] Create(int width, int height, uint frames, int padTo)
        {
            uint duration = frames * FrameDuration;
            var ftyp = Box("ftyp", Ascii("isom"), U32(512), Ascii("isom"), Ascii("avc1"), Ascii("mp41"));
            var mvhd = FullBox("mvhd", 0, U32(0), U32(0), U32(TimeScale), U32(duration), U32(0x00010000), U16(0x0100),
                new byte[10], Matrix(), new byte[24], U32(2));
            var tkhd = FullBox("tkhd", 3, U32(0), U32(0), U32(1), U32(0), U32(duration), new byte[8], U16(0), U16(0),
                U16(0), U16(0), Matrix(), U32((uint)width << 16), U32((uint)height << 16));
            var mdhd = FullBox("mdhd", 0, U32(0), U32(0), U32(TimeScale), U32(duration), U16(0x55C4), U16(0));
            var hdlr = FullBox("hdlr", 0, U32(0), Ascii("vide"), new byte[12], Ascii("VideoHandler\0"));
            var avc1 = Box("avc1", new byte[6], U16(1), new byte[16], U16((ushort)width), U16((ushort)height),
                U32(0x00480000), U32(0x00480000), U32(0), U16(1), new byte[32], U16(0x0018), U16(0xFFFF));
            var stbl = Box("stbl",
                FullBox("stsd", 0, U32(1), avc1),
                FullBox("stts", 0, U32(1), U32(frames), U32(FrameDuration)),
                FullBox("stsc", 0, U32(0)),
                FullBox("stsz", 0, U32(0), U32(0)),
                FullBox("stco", 0, U32(0)));
            var dinf = Box("dinf", FullBox("dref", 0, U32(1), FullBox("url ", 1)));
            var minf = Box("minf", FullBox("vmhd", 1, new byte[8]), dinf, stbl);
            var moov = Box("moov", mvhd, Box("trak", tkhd, Box("mdia", mdhd, hdlr, minf)));

            int used = ftyp.Length + moov.Length;
            var free = Box("free", new byte[Math.Max(0, padTo - used - 8)]);
            var result = new MemoryStream();
            foreach (var part in new[] { ftyp, moov, free })
                result.Write(part, 0, part.Length);
            return result.ToArray();
        }

        static byte[] Box(string type, params byte[][] content)
        {
            var s = new MemoryStream();
            int size = 8;
            foreach (var c in content) size += c.Length;
            s.Write(U32((uint)size));
            s.Write(Ascii(type));
            foreach (var c in content) s.Write(c);
            return s.ToArray();
        }

        static byte[] FullBox(string type, uint flags, params byte[][] content)
        {
            var all = new byte[content.Length + 1][];
            all[0] = U32(flags & 0xFFFFFF);
            Array.Copy(content, 0, all, 1, content.Length);
            return Box(type, all);
        }

        static byte[] Matrix()
        {
            var s = new MemoryStream();
            foreach (uint v in new uint[] { 0x00010000, 0, 0, 0, 0x00010000, 0, 0, 0, 0x40000000 })
                s.Write(U32(v));
            return s.ToArray();
        }

        static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static byte[] U16(ushort v) => new[] { (byte)(v >> 8), (byte)v };
        static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);
    }
}
