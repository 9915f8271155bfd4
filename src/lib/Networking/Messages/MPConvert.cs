/*
 * Packs floats into a byte or ushort and reserves the type's maximum value as a NaN marker. NaN,
 * infinities, negative values and values at or above the maximum all map to the marker. Everything
 * else is truncated toward zero, so 12.9f becomes 12, and 300f becomes 255, which reads back as
 * NaN.
 */
namespace MPCommon.Messages
{
    public static class MPConvert
    {
        public const byte ByteNaN = 255;
        public const ushort UShortNaN = 65535;

        public static byte FloatToByte(float v)
        {
            if (float.IsNaN(v) || float.IsPositiveInfinity(v) || float.IsNegativeInfinity(v))
                return ByteNaN;
            if (v < 0 || v >= 255f)
                return ByteNaN;
            // The cast drops the fraction: 87.6f is sent as 87.
            return (byte) v;
        }

        public static float ByteToFloat(byte v)
        {
            if (v == ByteNaN)
                return float.NaN;
            return v;
        }

        public static ushort FloatToUShort(float v)
        {
            if (float.IsNaN(v) || float.IsPositiveInfinity(v) || float.IsNegativeInfinity(v))
                return UShortNaN;
            if (v < 0 || v >= 65535f)
                return UShortNaN;
            return (ushort) v;
        }

        public static float UShortToFloat(ushort v)
        {
            if (v == UShortNaN)
                return float.NaN;
            return v;
        }
    }
}
