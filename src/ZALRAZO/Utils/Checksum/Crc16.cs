/*
 * Computes a 16-bit CRC of a byte array using a 256-entry table that is built once, when the class
 * is first used, so each input byte then costs one table lookup instead of eight shift steps.
 */
namespace ZALRAZO.Utils.Checksum
{
    /// <summary>
    /// CRC-16 (polynomial 0x8005 reflected as 0xA001, initial value 0, no final xor: the
    /// "CRC-16/ARC" variant). "123456789" gives 0xBB3D.
    /// </summary>
    public static class Crc16
    {
        const ushort POLYNOMIAL = 0xA001;
        static readonly ushort[] _table = CreateTable();

        static ushort[] CreateTable()
        {
            ushort[] table = new ushort[256];
            for (ushort i = 0; i < table.Length; i++)
            {
                ushort value = 0;
                ushort temp = i;
                for (byte j = 0; j < 8; j++)
                {
                    if (((value ^ temp) & 0x0001) != 0)
                        value = (ushort)((value >> 1) ^ POLYNOMIAL);
                    else
                        value >>= 1;
                    temp >>= 1;
                }
                table[i] = value;
            }
            return table;
        }

        public static ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                // Only the low byte of crc meets the input byte, because this reflected form
                // shifts right; an empty array skips the loop and returns the initial 0.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ _table[index]);
            }
            return crc;
        }
    }
}
