#region

using System;
using System.Linq;
using Sydenor.Backend.Utils.IO;

#endregion

namespace Sydenor.Backend.Device.Tacx
{
    /// <summary>
    /// Builds 13-byte messages: four fixed header bytes, an 8-byte payload starting with the page
    /// byte, and a checksum byte.
    /// </summary>
    public static class TacxFactory
    {
        public static byte[] RequestPagePacket(TacxFecPages pages)
        {
            // Index   Description                                     Values
            // 0       SYNC byte                                       0xA4
            // 1       LENGTH                                          0x09
            // 2       MESSAGE ID                                      0x4F
            // 3       CHANNEL                                         0x05
            // 4       DATA-0x46                                       0x46
            // 5       DATA-xFF                                        0xFF
            // 6       DATA-xFF                                        0xFF
            // 7       DATA-xFF                                        0xFF
            // 8       DATA-xFF                                        0xFF
            // 9       DATA-x02                                        0x02
            // 10      DATA-value defined on table I.1.1.              0x00 - 0xFF
            // 11      DATA-x01                                        0x01
            // 12      CHECKSUM byte (XOR of bytes 0-11)               0x00 – 0xFF

            return GetPacket(new byte[]
            {
                0x46,
                0xFF,
                0xFF,
                0xFF,
                0xFF,
                0x02,
                (byte) pages,
                0x01
            });
        }

        /// <summary>
        /// p.ByteData must be exactly 7 bytes, so that with the page byte the payload is 8.
        /// GetPacket throws on any other length.
        /// </summary>
        public static byte[] SetPowerPacket(PowerParams p)
        {
            // Index   Description                                     Values
            // 0       SYNC byte                                       0xA4
            // 1       LENGTH                                          0x09
            // 2       MESSAGE ID                                      0x4F
            // 3       CHANNEL                                         0x05
            // 4       DATA-0x31                                       0x31
            // 5       DATA-xFF                                        0xFF
            // 6       DATA-xFF                                        0xFF
            // 7       DATA-xFF                                        0xFF
            // 8       DATA-xFF                                        0xFF
            // 9       DATA-xFF                                        0xFF
            // 10      DATA-LSB of POWER (4000W range - 0,25W LSB)     0 - 255
            // 11      DATA-MSB of POWER (4000W range - 0,25W LSB)     0 - 255
            // 12      CHECKSUM byte (XOR of bytes 0-11)               0x00 – 0xFF

            var mw = new MemoryStreamWriter();
            mw.Write((byte) 0x31);
            mw.Write(p.ByteData);
            return GetPacket(mw.GetBytes());
        }

        /// <summary>
        /// Same layout as the other setters: the page byte, then 7 parameter bytes, with the length
        /// checked in GetPacket.
        /// </summary>
        public static byte[] SetUserConfigurationPacket(UserConfigurationParams p)
        {
            var mw = new MemoryStreamWriter();
            mw.Write((byte) 0x37);
            mw.Write(p.ByteData);
            return GetPacket(mw.GetBytes());
        }

        /// <summary>
        /// Same layout: the page byte, then 7 parameter bytes from WindParams.
        /// </summary>
        public static byte[] SetWindPacket(WindParams p)
        {
            var mw = new MemoryStreamWriter();
            mw.Write((byte) 0x32);
            mw.Write(p.ByteData);
            return GetPacket(mw.GetBytes());
        }

        /// <summary>
        /// SlopeParams supplies four 0xFF bytes, two grade bytes and one crr byte, which fills
        /// bytes 5 to 11.
        /// </summary>
        public static byte[] SetSlopePacket(SlopeParams p)
        {
            // Index   Description                                     Values
            // 0       SYNC byte                                       0xA4
            // 1       LENGTH                                          0x09
            // 2       MESSAGE ID                                      0x4F
            // 3       CHANNEL                                         0x05
            // 4       DATA-0x33                                       0x33
            // 5       DATA-xFF                                        0xFF
            // 6       DATA-xFF                                        0xFF
            // 7       DATA-xFF                                        0xFF
            // 8       DATA-xFF                                        0xFF
            // 9       DATA-LSB of grade                               0xFF - x00
            // 10      DATA-MSB of grade                               0xFF - x00
            // 11      DATA-Coefficient of Rolling Resistance          0-255
            //         value=byte*0.00005
            // 12      CHECKSUM byte (XOR of bytes 0-11)               0x00 – 0xFF

            var mw = new MemoryStreamWriter();
            mw.Write((byte) 0x33);
            mw.Write(p.ByteData);
            return GetPacket(mw.GetBytes());
        }

        /// <summary>
        /// Accepts only 8-byte payloads. The header bytes are fixed, so every packet goes out on
        /// the same channel.
        /// </summary>
        private static byte[] GetPacket(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                // An empty array also raises ArgumentNullException, not ArgumentException.
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length != 8)
            {
                throw new ArgumentException("Data must by 8 bytes long");
            }

            // 4 header bytes + 8 payload bytes + 1 checksum byte = 13.
            var packet = new byte[data.Length + 5];
            packet[0] = 0xA4; //sync
            packet[1] = 0x09; //length
            packet[2] = 0x4F; //ant_message_id
            packet[3] = 0x05; //channel
            Array.Copy(data, 0, packet, 4, data.Length);
            // Must run after the header and payload are filled, because the checksum covers bytes
            // 0 to 11.
            packet[12] = CheckSum(packet.Take(12).ToArray());
            return packet;
        }


        /// <summary>
        /// XOR of all bytes; for example, {0xA4, 0x09} gives 0xAD. Throws on null or empty input.
        /// </summary>
        public static byte CheckSum(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException(nameof(data));
            }

            byte checksum = data[0];
            for (var i = 1; i < data.Length; i++)
            {
                checksum ^= data[i];
            }

            return checksum;
        }
    }
}
