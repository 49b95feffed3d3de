using System;
using System.Linq;
using System.Text;

namespace NorviRio
{
    /// <summary>
    /// Reads the body of a server reply (shared/protocol.md): big-endian numbers, NUL-ended UTF-8
    /// strings, and the '\n'-ended lines and '^'-separated fields of report text.
    /// </summary>
    public class PacketParser
    {
        private byte[] _buf;
        private int _pos;

        public PacketParser(byte[] body)
        {
            _buf = body ?? new byte[0];
            _pos = 0;
        }

        private void need(int count)
        {
            if (_pos + count > _buf.Length)
                throw new IndexOutOfRangeException("PacketParser: read past the end of the packet.");
        }

        public bool Eof()
        {
            return _pos >= _buf.Length;
        }

        public void BackUp(int count)
        {
            _pos = Math.Max(0, _pos - count);
        }

        public char get_char()
        {
            return (char)get_byte();
        }

        public byte get_byte()
        {
            need(1);
            return _buf[_pos++];
        }

        public short get_short()
        {
            need(2);
            short value = (short)((_buf[_pos] << 8) | _buf[_pos + 1]);
            _pos += 2;
            return value;
        }

        public int get_int()
        {
            need(4);
            int value = (_buf[_pos] << 24) | (_buf[_pos + 1] << 16) | (_buf[_pos + 2] << 8) | _buf[_pos + 3];
            _pos += 4;
            return value;
        }

        /// <summary>UTF-8 text up to the next NUL, which is consumed; null at the end.</summary>
        public string get_string()
        {
            if (Eof())
                return null;
            int end = Array.IndexOf(_buf, (byte)0, _pos);
            if (end < 0)
                end = _buf.Length;
            string value = Encoding.UTF8.GetString(_buf, _pos, end - _pos);
            _pos = Math.Min(end + 1, _buf.Length);
            return value;
        }

        /// <summary>
        /// A header line up to the next '\n' (consumed, not returned); "" at the end. Header lines
        /// are ASCII, so one char is one byte and BackUp(line.Length + 1) returns to its start.
        /// </summary>
        public string get_headerline()
        {
            if (Eof())
                return "";
            int end = Array.IndexOf(_buf, (byte)'\n', _pos);
            if (end < 0)
                end = _buf.Length;
            string line = Encoding.Latin1.GetString(_buf, _pos, end - _pos);
            _pos = Math.Min(end + 1, _buf.Length);
            return line;
        }

        /// <summary>
        /// Text up to the next '^' (consumed); at a '\n' it returns "" and consumes it; null at
        /// the end.
        /// </summary>
        public string get_field()
        {
            if (Eof())
                return null;
            if (_buf[_pos] == (byte)'\n')
            {
                _pos++;
                return "";
            }
            int end = _pos;
            while (end < _buf.Length && _buf[end] != (byte)'^' && _buf[end] != (byte)'\n')
                end++;
            string value = Encoding.UTF8.GetString(_buf, _pos, end - _pos);
            _pos = (end < _buf.Length && _buf[end] == (byte)'^') ? end + 1 : end;
            return value;
        }

        /// <summary>Removes every '\r' from what is left to read.</summary>
        public void cleanup_carriagereturns()
        {
            _buf = _buf.Take(_pos).Concat(_buf.Skip(_pos).Where(b => b != (byte)'\r')).ToArray();
        }
    }
}
