using System;
using System.Text;
using CyriLin.debug;

namespace CyriLin.my_code
{
    /// <summary>
    /// Hexadecimal text of byte buffers for the debug log.
    /// </summary>
    public static class my_prints
    {
        /// <summary>
        /// The first count bytes (at most the buffer length) as "XX XX XX".
        /// </summary>
        public static string HexBuffer(byte[] buf, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < Math.Min(count, buf.Length); i++)
            {
                sb.Append(string.Format("{0:X2} ", buf[i]));
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Logs the whole buffer, per_line bytes a line, each line led by its offset.
        /// </summary>
        public static void HexDump(byte[] buf, string prefix, string suffix, int per_line)
        {
            for (int off = 0; off < buf.Length; off += per_line)
            {
                byte[] line = new byte[Math.Min(per_line, buf.Length - off)];
                Array.Copy(buf, off, line, 0, line.Length);
                my_debug.debug_print_timestamp(true, prefix + string.Format("{0:X4}: ", off) + HexBuffer(line, line.Length) + suffix, "[HEX_DUMP] ");
            }
        }
    }
}
