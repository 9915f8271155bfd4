using System;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;

namespace MPCommon
{
    // Asks an NTP server ("host" or "host:port") how far the local clock is off, through LiteNetLib's NTP request. The request is
    // repeated until the server answers or Stop is called; Finished is raised once, with the offset to add
    // to DateTime.UtcNow, on LiteNetLib's thread.
    public class NtpSynchronizer
    {
        private const int RetryIntervalMs = 5000;

        private readonly string server;
        private readonly object sync = new object();
        private NetManager manager;
        private Timer retryTimer;

        public event EventHandler<TimeSpan> Finished;

        public NtpSynchronizer(string server)
        {
            this.server = server;
        }

        public void Start()
        {
            lock (this.sync)
            {
                if (this.manager != null) return;
                var listener = new EventBasedNetListener();
                listener.NtpResponseEvent += this.OnNtpResponse;
                this.manager = new NetManager(listener) { UnsyncedEvents = true };
                this.manager.Start();
                this.retryTimer = new Timer(_ => this.Request(), null, 0, RetryIntervalMs);
            }
        }

        public void Stop()
        {
            lock (this.sync)
            {
                this.retryTimer?.Dispose();
                this.retryTimer = null;
                this.manager?.Stop();
                this.manager = null;
            }
        }

        private void Request()
        {
            lock (this.sync)
            {
                try
                {
                    // "host" asks NTP's port, "host:port" another one
                    var colon = this.server.LastIndexOf(':');
                    if (colon > 0 && int.TryParse(this.server.Substring(colon + 1), out var port))
                        this.manager?.CreateNtpRequest(this.server.Substring(0, colon), port);
                    else
                        this.manager?.CreateNtpRequest(this.server);
                }
                catch (Exception)
                {
                    // the name doesn't resolve or the network is down: the next round tries again
                }
            }
        }

        private void OnNtpResponse(NtpPacket packet)
        {
            if (packet == null) return;
            lock (this.sync)
            {
                // stopped, or already answered
                if (this.manager == null || this.retryTimer == null) return;
                this.retryTimer.Dispose();
                this.retryTimer = null;
            }
            this.Finished?.Invoke(this, packet.CorrectionOffset);
        }
    }
}
