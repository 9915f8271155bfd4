/*
 * These tests check that the byte helpers read little-endian integers at an offset, which is 0
 * when none is given, and format bytes as spaced upper-case hex. A read past the end of the array,
 * or from a negative offset, throws ArgumentOutOfRangeException.
 */
using System;
using PeldaRia.Utils;
using Xunit;

namespace Sydenor.Tests.Utils
{
    public class BitConvertHelperTests
    {
        [Fact]
        public void ReadsLittleEndianAtOffset()
        {
            var data = new byte[] { 0xAA, 0x34, 0x12, 0xFE, 0xFF, 0x78, 0x56, 0x34, 0x12 };
            Assert.Equal(0xAA, data.ToUInt8());
            // The bytes 34 12 read as 0x1234. At offset 3, FE FF read as 0xFFFE, which is −2 as a
            // signed 16-bit value.
            Assert.Equal(0x1234, data.ToUInt16(1));
            Assert.Equal(-2, data.ToInt16(3));
            Assert.Equal(0x12345678u, BitConvertHelper.ToUInt32(data, 5));
            Assert.Equal("AA 34 12", new byte[] { 0xAA, 0x34, 0x12 }.ToHexString());
        }

        [Fact]
        public void ShortInputThrows()
        {
            var data = new byte[] { 0x01, 0x02, 0x03 };
            // Two bytes from offset 2 would run past the end of a three-byte array, and ToUInt32
            // needs four bytes.
            Assert.Throws<ArgumentOutOfRangeException>(() => data.ToUInt16(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => data.ToUInt32());
            Assert.Throws<ArgumentOutOfRangeException>(() => data.ToUInt8(-1));
        }
    }
}
