using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// Asks an NTP server (SNTP, RFC 4330, UDP port 123) for its time, on a background task, retrying until it
    /// answers or Stop is called. Finished gets the offset of the server's clock from the local UTC clock
    /// (server time = DateTime.UtcNow + offset).
    /// </summary>
    public class NtpSynchronizer
    {
        private const int NtpPort = 123;
        private const int PacketSize = 48;
        private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);
        private static readonly DateTime NtpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string server;
        private CancellationTokenSource cancellation;

        public event EventHandler<TimeSpan> Finished;

        public NtpSynchronizer(string server)
        {
            this.server = server ?? throw new ArgumentNullException(nameof(server));
        }

        public void Start()
        {
            if (cancellation != null)
                return;

            cancellation = new CancellationTokenSource();
            var token = cancellation.Token;
            Task.Run(() => Synchronize(token), token);
        }

        public void Stop()
        {
            cancellation?.Cancel();
            cancellation = null;
        }

        private async Task Synchronize(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var offset = await QueryOffset(token);
                    if (!token.IsCancellationRequested)
                        Finished?.Invoke(this, offset);
                    return;
                }
                catch (Exception) when (!token.IsCancellationRequested)
                {
                    // No answer (offline, timeout, bad packet): try again later.
                }

                try
                {
                    await Task.Delay(RetryDelay, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private async Task<TimeSpan> QueryOffset(CancellationToken token)
        {
            using (var client = new UdpClient())
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                timeout.CancelAfter(AnswerTimeout);
                client.Connect(server, NtpPort);

                var request = new byte[PacketSize];
                request[0] = 0x1B; // leap indicator 0, version 3, mode 3 (client)
                var sent = DateTime.UtcNow;
                WriteTimestamp(request, 40, sent);
                await client.SendAsync(request, timeout.Token);

                var answer = await client.ReceiveAsync(timeout.Token);
                var received = DateTime.UtcNow;
                var data = answer.Buffer;
                if (data.Length < PacketSize || (data[0] & 0x07) != 4)
                    throw new InvalidOperationException("Not an NTP server answer");

                var serverReceived = ReadTimestamp(data, 32);
                var serverSent = ReadTimestamp(data, 40);
                return TimeSpan.FromTicks(((serverReceived - sent) + (serverSent - received)).Ticks / 2);
            }
        }

        // NTP timestamps: big-endian seconds since 1900 and a 32-bit binary fraction of a second.
        private static DateTime ReadTimestamp(byte[] data, int offset)
        {
            ulong seconds = (ulong)data[offset] << 24 | (ulong)data[offset + 1] << 16 | (ulong)data[offset + 2] << 8 | data[offset + 3];
            ulong fraction = (ulong)data[offset + 4] << 24 | (ulong)data[offset + 5] << 16 | (ulong)data[offset + 6] << 8 | data[offset + 7];
            return NtpEpoch.AddTicks((long)(seconds * TimeSpan.TicksPerSecond + (fraction * TimeSpan.TicksPerSecond >> 32)));
        }

        private static void WriteTimestamp(byte[] data, int offset, DateTime time)
        {
            ulong ticks = (ulong)(time - NtpEpoch).Ticks;
            ulong seconds = ticks / TimeSpan.TicksPerSecond;
            ulong fraction = (ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond;
            for (int i = 0; i < 4; i++)
            {
                data[offset + i] = (byte)(seconds >> (24 - 8 * i));
                data[offset + 4 + i] = (byte)(fraction >> (24 - 8 * i));
            }
        }
    }
}
