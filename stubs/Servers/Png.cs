// Stand-in for the image files the real servers serve (loading background, captcha picture): small grey PNGs drawn in code.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Servers
{
    static class Png
    {
        // 3x5 digit glyphs, row-major, top bit first.
        static readonly int[] Digits = { 0x7B6F, 0x2C97, 0x73E7, 0x73CF, 0x5BC9, 0x79CF, 0x79EF, 0x7249, 0x7BEF, 0x7BCF };

        /// <summary>A solid grey image.</summary>
        public static byte[] Solid(int width, int height, byte grey)
        {
            var px = new byte[width * height];
            for (int i = 0; i < px.Length; i++) px[i] = grey;
            return Encode(width, height, px);
        }

        /// <summary>The digits of text drawn dark on light, each glyph cell scale pixels wide.</summary>
        public static byte[] Text(string text, int scale = 6)
        {
            int w = (text.Length * 4 + 1) * scale, h = 7 * scale;
            var px = new byte[w * h];
            for (int i = 0; i < px.Length; i++) px[i] = 230;
            for (int c = 0; c < text.Length; c++)
            {
                int d = text[c] - '0';
                if (d < 0 || d > 9) continue;
                for (int gy = 0; gy < 5; gy++)
                    for (int gx = 0; gx < 3; gx++)
                    {
                        if ((Digits[d] >> (14 - (gy * 3 + gx)) & 1) == 0) continue;
                        for (int y = 0; y < scale; y++)
                            for (int x = 0; x < scale; x++)
                                px[((gy + 1) * scale + y) * w + (c * 4 + 1 + gx) * scale + x] = 30;
                    }
            }
            return Encode(w, h, px);
        }

        static byte[] Encode(int w, int h, byte[] grey)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = 0; y < h; y++)
                {
                    z.WriteByte(0);
                    z.Write(grey, y * w, w);
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w);
            BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8; // bit depth; colour type 0 (grey), default compression, filter, no interlace
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head);
            s.Write(data);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            BigEndian(tail, 0, crc);
            s.Write(tail);
        }

        static uint Crc(uint crc, byte[] b, int off, int len)
        {
            for (int i = off; i < off + len; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        static void BigEndian(byte[] b, int off, uint v)
        {
            b[off] = (byte)(v >> 24); b[off + 1] = (byte)(v >> 16); b[off + 2] = (byte)(v >> 8); b[off + 3] = (byte)v;
        }
    }
}
