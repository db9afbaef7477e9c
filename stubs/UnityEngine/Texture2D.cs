// Stands in for the engine's Texture2D: nothing renders, so pixels stay blank; EncodeToPNG gives a real blank PNG.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        private readonly int _width, _height;
        private readonly TextureFormat _format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            _format = textureFormat;
        }

        /// <summary>
        /// Copies nothing, so the texture keeps its blank pixels, unlike Unity, which reads them
        /// from the active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>
        /// Does nothing here, whereas Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Black for RGB24, transparent otherwise.</summary>
        public byte[] EncodeToPNG()
        {
            bool rgb = _format == TextureFormat.RGB24;
            int rowBytes = 1 + _width * (rgb ? 3 : 4);
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(0), _width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), _height);
            header[8] = 8;
            header[9] = (byte)(rgb ? 2 : 6);

            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                zlib.Write(new byte[rowBytes * _height]);
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var number = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            png.Write(typeAndData);
            BinaryPrimitives.WriteUInt32BigEndian(number, Crc32(typeAndData));
            png.Write(number);
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
