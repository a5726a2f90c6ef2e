// Stand-in for the maker's CnRenlera.Pub.WebSocketLib: RFC 6455 frames, shared with stubs/KeyService.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CnRenlera.Pub.WebSocketLib.websocket
{
    internal static class WebSocketFrame
    {
        public const int OpText = 1, OpClose = 8, OpPing = 9, OpPong = 10;

        /// <summary>
        /// The Sec-WebSocket-Accept value for a Sec-WebSocket-Key.
        /// </summary>
        public static string AcceptKey(string key)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key.Trim() + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            }
        }

        /// <summary>
        /// Reads the header lines up to the empty line.
        /// </summary>
        public static string ReadHeader(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while (!sb.ToString().EndsWith("\r\n\r\n"))
            {
                if ((b = stream.ReadByte()) < 0)
                {
                    throw new EndOfStreamException("连接已关闭");
                }
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The value of a header line such as "Sec-WebSocket-Key: xxx", or null.
        /// </summary>
        public static string HeaderValue(string header, string name)
        {
            foreach (string line in header.Split(new string[] { "\r\n" }, StringSplitOptions.None))
            {
                int p = line.IndexOf(':');
                if (p > 0 && line.Substring(0, p).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(p + 1).Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// Writes one whole frame; a client masks its frames, a server does not.
        /// </summary>
        public static void Write(Stream stream, int opcode, byte[] payload, bool mask)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)(0x80 | opcode));
            int maskBit = mask ? 0x80 : 0;
            if (payload.Length < 126)
            {
                ms.WriteByte((byte)(maskBit | payload.Length));
            }
            else if (payload.Length <= 0xFFFF)
            {
                ms.WriteByte((byte)(maskBit | 126));
                ms.WriteByte((byte)(payload.Length >> 8));
                ms.WriteByte((byte)payload.Length);
            }
            else
            {
                ms.WriteByte((byte)(maskBit | 127));
                for (int i = 7; i >= 0; i--)
                {
                    ms.WriteByte((byte)((long)payload.Length >> (8 * i)));
                }
            }
            byte[] data = (byte[])payload.Clone();
            if (mask)
            {
                byte[] key = new byte[4];
                new Random().NextBytes(key);
                ms.Write(key, 0, 4);
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] ^= key[i % 4];
                }
            }
            ms.Write(data, 0, data.Length);
            byte[] frame = ms.ToArray();
            lock (stream)
            {
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Reads one frame and returns its payload, unmasked, with its opcode; null at the end of
        /// the stream.
        /// </summary>
        public static byte[] Read(Stream stream, out int opcode)
        {
            opcode = -1;
            byte[] head = ReadExactly(stream, 2);
            if (head == null)
            {
                return null;
            }
            opcode = head[0] & 0x0F;
            long length = head[1] & 0x7F;
            if (length >= 126)
            {
                byte[] ext = ReadExactly(stream, length == 126 ? 2 : 8);
                if (ext == null)
                {
                    return null;
                }
                length = 0;
                foreach (byte b in ext)
                {
                    length = (length << 8) | b;
                }
            }
            byte[] key = (head[1] & 0x80) != 0 ? ReadExactly(stream, 4) : null;
            byte[] payload = ReadExactly(stream, (int)length);
            if (payload == null)
            {
                return null;
            }
            if (key != null)
            {
                for (int i = 0; i < payload.Length; i++)
                {
                    payload[i] ^= key[i % 4];
                }
            }
            return payload;
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buf = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buf, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buf;
        }
    }
}
