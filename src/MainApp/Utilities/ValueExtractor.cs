namespace Honeywell.SPMFlex.MainApp.Utilities
{
    // The two bytes of a register value, high byte first.
    public static class ValueExtractor
    {
        public static byte[] GetBytes(ushort value)
        {
            return BigEndianBitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(short value)
        {
            return BigEndianBitConverter.GetBytes((ushort)value);
        }

        public static byte[] GetBytes(byte[] source, int offset)
        {
            return new byte[] { source[offset], source[offset + 1] };
        }

        // The high word of a 32-bit value.
        public static byte[] GetFirstTwoBytes(uint value)
        {
            return BigEndianBitConverter.GetBytes((ushort)(value >> 16));
        }

        public static byte[] GetFirstTwoBytes(int value)
        {
            return GetFirstTwoBytes((uint)value);
        }

        // The low word of a 32-bit value.
        public static byte[] GetSecondTwoBytes(uint value)
        {
            return BigEndianBitConverter.GetBytes((ushort)value);
        }

        public static byte[] GetSecondTwoBytes(int value)
        {
            return GetSecondTwoBytes((uint)value);
        }
    }
}
