/*
 * Computes a 16-bit CRC with the reflected polynomial 0xA001, starting from 0 with no final XOR.
 * It uses a 256-entry lookup table that the constructor fills.
 */
using System;
using System.Web;
using System.Data;
using System.Text;

namespace TP_DCL_Application
{
    public class Crc16
    {
        const ushort polynomial = 0xA001;
        ushort[] table = new ushort[256];
        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Each byte is XORed into the low byte of the running CRC to pick a table entry.
                // For the single byte 0x01 from crc 0, index 1 gives table[1] = 0xC0C1.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }
            return crc;
        }
        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // The two bytes come out in the machine's byte order, as BitConverter writes them.
            return BitConverter.GetBytes(crc);
        }
        public Crc16()
        {
            ushort value;
            ushort temp;
            for (ushort i = 0; i < table.Length; ++i)
            {
                value = 0;
                temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ polynomial);
                    }
                    else
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = value;
            }
        }
    }
}
