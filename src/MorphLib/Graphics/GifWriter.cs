// GifWriter: writes an animated, endlessly looping GIF89a from ARGB pixel arrays.
// Colours are mapped to a fixed 6x7x6 RGB palette; image data is LZW-compressed.
using System.Collections.Generic;
using System.IO;

namespace MorphLib.Graphics
{
    public class GifWriter
    {
        private readonly Stream _stream;
        private readonly int _width;
        private readonly int _height;
        private readonly int _delay;

        // Packed LZW output and the bit accumulator used while writing codes.
        private List<byte> _bytes;
        private int _bitBuffer;
        private int _bitCount;

        /// <summary>Writes the header, the global palette and the loop extension.</summary>
        /// <param name="delay">Frame delay in hundredths of a second.</param>
        public GifWriter(Stream stream, int width, int height, int delay)
        {
            _stream = stream;
            _width = width;
            _height = height;
            _delay = delay;

            WriteAscii("GIF89a");
            WriteShort(width);
            WriteShort(height);
            // Global table present, 8 bits colour resolution, 256 entries.
            _stream.WriteByte(0xF7);
            _stream.WriteByte(0);
            _stream.WriteByte(0);

            // 6 red x 7 green x 6 blue levels = 252 colours; the last 4 entries stay black.
            for (int i = 0; i < 256; i++)
            {
                int r = 0, g = 0, b = 0;
                if (i < 252)
                {
                    r = i / 42 * 51;
                    g = (i / 6 % 7 * 255 + 3) / 6;
                    b = i % 6 * 51;
                }
                _stream.WriteByte((byte)r);
                _stream.WriteByte((byte)g);
                _stream.WriteByte((byte)b);
            }

            // NETSCAPE2.0 application extension, loop count 0 = forever.
            _stream.WriteByte(0x21);
            _stream.WriteByte(0xFF);
            _stream.WriteByte(11);
            WriteAscii("NETSCAPE2.0");
            _stream.WriteByte(3);
            _stream.WriteByte(1);
            WriteShort(0);
            _stream.WriteByte(0);
        }

        /// <summary>Adds one frame of width*height ARGB pixels; alpha is ignored.</summary>
        public void AddFrame(int[] pixels)
        {
            // Graphic control extension: no disposal specified, no transparency.
            _stream.WriteByte(0x21);
            _stream.WriteByte(0xF9);
            _stream.WriteByte(4);
            _stream.WriteByte(0);
            WriteShort(_delay);
            _stream.WriteByte(0);
            _stream.WriteByte(0);

            // Image descriptor covering the whole screen, no local table.
            _stream.WriteByte(0x2C);
            WriteShort(0);
            WriteShort(0);
            WriteShort(_width);
            WriteShort(_height);
            _stream.WriteByte(0);

            _stream.WriteByte(8);
            Compress(pixels);

            // Sub-blocks of at most 255 bytes, then the block terminator.
            for (int pos = 0; pos < _bytes.Count; pos += 255)
            {
                int n = System.Math.Min(255, _bytes.Count - pos);
                _stream.WriteByte((byte)n);
                for (int i = 0; i < n; i++)
                {
                    _stream.WriteByte(_bytes[pos + i]);
                }
            }
            _stream.WriteByte(0);
            _bytes = null;
        }

        /// <summary>Writes the trailer and flushes the stream without closing it.</summary>
        public void Finish()
        {
            _stream.WriteByte(0x3B);
            _stream.Flush();
        }

        // Maps a colour to the nearest palette level of each channel.
        private static int ColorIndex(int argb)
        {
            int r = (argb >> 16) & 0xFF;
            int g = (argb >> 8) & 0xFF;
            int b = argb & 0xFF;
            return ((r * 5 + 127) / 255 * 7 + (g * 6 + 127) / 255) * 6 + (b * 5 + 127) / 255;
        }

        // LZW with minimum code size 8: codes of 9 to 12 bits, clear code when the table is full.
        private void Compress(int[] pixels)
        {
            const int clear = 256;
            const int end = 257;
            Dictionary<int, int> table = new Dictionary<int, int>();
            int codeSize = 9;
            int next = 258;
            int prefix = -1;

            _bytes = new List<byte>();
            _bitBuffer = 0;
            _bitCount = 0;
            WriteCode(clear, codeSize);

            for (int i = 0; i < _width * _height; i++)
            {
                int k = ColorIndex(pixels[i]);
                if (prefix < 0)
                {
                    prefix = k;
                    continue;
                }
                int key = (prefix << 8) | k;
                int code;
                if (table.TryGetValue(key, out code))
                {
                    prefix = code;
                    continue;
                }
                WriteCode(prefix, codeSize);
                if (next < 4096)
                {
                    table[key] = next++;
                    if (next > (1 << codeSize) && codeSize < 12)
                    {
                        codeSize++;
                    }
                }
                else
                {
                    // Table full: the decoder now holds 4096 entries too, so start over.
                    WriteCode(clear, codeSize);
                    table.Clear();
                    codeSize = 9;
                    next = 258;
                }
                prefix = k;
            }

            if (prefix >= 0)
            {
                WriteCode(prefix, codeSize);
                // The decoder adds an entry after this code, which may widen the end code.
                if (next < 4096 && next + 1 > (1 << codeSize) && codeSize < 12)
                {
                    codeSize++;
                }
            }
            WriteCode(end, codeSize);
            if (_bitCount > 0)
            {
                _bytes.Add((byte)_bitBuffer);
            }
        }

        // Appends a code least significant bit first.
        private void WriteCode(int code, int size)
        {
            _bitBuffer |= code << _bitCount;
            _bitCount += size;
            while (_bitCount >= 8)
            {
                _bytes.Add((byte)_bitBuffer);
                _bitBuffer >>= 8;
                _bitCount -= 8;
            }
        }

        private void WriteShort(int value)
        {
            _stream.WriteByte((byte)value);
            _stream.WriteByte((byte)(value >> 8));
        }

        private void WriteAscii(string text)
        {
            foreach (char c in text)
            {
                _stream.WriteByte((byte)c);
            }
        }
    }
}
