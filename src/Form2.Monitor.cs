using System;

namespace WindowsFormsApplication1
{
    public partial class Form2
    {
        private partial class Monitor
        {
            /// <summary>
            /// XMODEM's CRC-16 of count bytes from offset: polynomial 0x1021, initial value 0, no
            /// reflection and no final xor ("123456789" gives 0x31C3).
            /// </summary>
            private static ushort crc16(Byte[] buffer, int offset, int count)
            {
                ushort crc = 0;
                for (int n = offset; n < offset + count; n++)
                {
                    crc ^= (ushort)(buffer[n] << 8);
                    for (int bit = 0; bit < 8; bit++)
                        crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
                return crc;
            }
        }
    }
}
