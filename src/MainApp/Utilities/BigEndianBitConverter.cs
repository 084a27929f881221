/*
 * Packs and unpacks 16- and 32-bit values regardless of the machine's byte order.
 */
namespace Honeywell.SPMFlex.MainApp.Utilities
{
    // Conversions with the most significant byte first, as the registers carry them.
    public static class BigEndianBitConverter
    {
        public static byte[] GetBytes(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        public static ushort ToUInt16(byte[] value, int startIndex)
        {
            // Bytes 0x01 and 0xF4 give 500.
            return (ushort)((value[startIndex] << 8) | value[startIndex + 1]);
        }

        public static uint ToUInt32(byte[] value, int startIndex)
        {
            // Reads four bytes; the word at startIndex is the high half.
            return ((uint)ToUInt16(value, startIndex) << 16) | ToUInt16(value, startIndex + 2);
        }
    }
}
