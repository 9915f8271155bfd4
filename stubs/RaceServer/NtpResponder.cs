// Stand-in of the time server the online races synchronize with (AppConfig's NtpServer): a plain NTP server on
// 127.0.0.1 that answers each client request (mode 3) with this machine's clock (mode 4, stratum 1), its originate
// timestamp the request's transmit timestamp, so that the app's clock offset comes out near zero.
using System;
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RaceServer
{
    public sealed class NtpResponder : IDisposable
    {
        const int PacketSize = 48;
        static readonly DateTime Epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        readonly UdpClient udp;
        readonly Thread thread;

        /// <summary>Listens on 127.0.0.1:port (0: a free port) and answers on a thread of its own.</summary>
        public NtpResponder(int port)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            thread = new Thread(Run) { IsBackground = true, Name = "NtpResponder" };
            thread.Start();
        }

        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        void Run()
        {
            while (true)
            {
                IPEndPoint from = null;
                byte[] request;
                try
                {
                    request = udp.Receive(ref from);
                }
                catch (Exception)
                {
                    return; // closed
                }
                var received = DateTime.UtcNow;
                if (request.Length < PacketSize || (request[0] & 7) != 3)
                    continue;

                var answer = new byte[PacketSize];
                int version = (request[0] >> 3) & 7;
                answer[0] = (byte)((version << 3) | 4); // no leap warning, the client's version, server mode
                answer[1] = 1;                          // stratum: a primary reference
                answer[2] = request[2];                 // poll interval
                answer[3] = unchecked((byte)-20);       // precision, about a microsecond
                answer[12] = (byte)'L'; answer[13] = (byte)'O'; answer[14] = (byte)'C'; answer[15] = (byte)'L';
                PutTimestamp(answer, 16, received);      // reference
                Array.Copy(request, 40, answer, 24, 8);  // originate: the request's transmit timestamp
                PutTimestamp(answer, 32, received);      // receive
                PutTimestamp(answer, 40, DateTime.UtcNow); // transmit
                try
                {
                    udp.Send(answer, answer.Length, from);
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        static void PutTimestamp(byte[] packet, int offset, DateTime time)
        {
            var ticks = time.Subtract(Epoch).Ticks;
            var seconds = (uint)(ticks / TimeSpan.TicksPerSecond);
            var fraction = (uint)((ticks % TimeSpan.TicksPerSecond) * 0x100000000L / TimeSpan.TicksPerSecond);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(offset), seconds);
            BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(offset + 4), fraction);
        }

        public void Dispose()
        {
            udp.Dispose();
            thread.Join(2000);
        }
    }
}
