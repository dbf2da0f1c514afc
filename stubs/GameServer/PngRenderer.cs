// Stand-in for the game's image renderer: no art is drawn. Each layer of a composite image is a
// band of flat colour, bottom layer at the bottom, in the layer's colour (or one made from its
// image name), written as a PNG.
using System;
using System.IO;
using System.IO.Compression;
using MagnaliumEngine.Data;

namespace GameServer
{
    public class PngRenderer : ICompositeImageRenderer
    {
        public byte[] GetImageBytes(CompositeImage image, int size, int marginLeft, int marginTop, int marginRight, int marginBottom)
        {
            size = Math.Clamp(size, 1, 1024);
            var pixels = new byte[size * size * 4];
            var layers = image.Layers;

            for (int i = 0; i < layers.Count; i++)
            {
                var color = layers[i].Color ?? ColorOf(layers[i].ImageName);
                // Higher layers cover more of the picture from the top down.
                int top = size * (layers.Count - 1 - i) / layers.Count;
                for (int y = top; y < size; y++)
                    for (int x = 0; x < size; x++)
                        SetPixel(pixels, size, x, y, color.R, color.G, color.B, 255);
            }

            return Encode(size, size, pixels);
        }

        static ColorRgb24 ColorOf(string imageName)
        {
            int hash = 17;
            foreach (var c in imageName ?? string.Empty)
                hash = hash * 31 + c;
            return ColorRgb24.FromHsl((hash & 0xFFFF) / 65535f, 0.5f, 0.5f);
        }

        static void SetPixel(byte[] pixels, int width, int x, int y, byte r, byte g, byte b, byte a)
        {
            int i = (y * width + x) * 4;
            pixels[i] = r; pixels[i + 1] = g; pixels[i + 2] = b; pixels[i + 3] = a;
        }

        /// <summary>
        /// A transparent picture, for art the data folder does not have.
        /// </summary>
        public static byte[] Blank(int width, int height) => Encode(width, height, new byte[width * height * 4]);

        static byte[] Encode(int width, int height, byte[] rgba)
        {
            using var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });

            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8; // bits per channel
            header[9] = 6; // RGBA
            WriteChunk(ms, "IHDR", header);

            using (var raw = new MemoryStream())
            {
                using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                    for (int y = 0; y < height; y++)
                    {
                        z.WriteByte(0);
                        z.Write(rgba, y * width * 4, width * 4);
                    }
                WriteChunk(ms, "IDAT", raw.ToArray());
            }

            WriteChunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            stream.Write(length);

            var typeAndData = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) typeAndData[i] = (byte)type[i];
            data.CopyTo(typeAndData, 4);
            stream.Write(typeAndData);

            var crc = new byte[4];
            WriteBigEndian(crc, 0, (int)Crc32(typeAndData));
            stream.Write(crc);
        }

        static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
