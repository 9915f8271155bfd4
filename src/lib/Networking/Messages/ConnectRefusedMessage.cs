/*
 * Connection refusal message. The reason is written as a ushort. Only the Redirect reason carries
 * a payload: the redirect endpoint string, kept in Data and read with a length limit of 2048.
 * Recycle clears Data so a pooled instance starts empty.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class ConnectRefusedMessage : IMPNetSerializable, IRecyclable
    {
        public ConnectRefusedReason Reason { get; set; }

        public object Data { get; set; }

        /// <summary>
        /// Casts Data to string, so it throws if Data holds any other type and returns null when
        /// Data is null.
        /// </summary>
        public string GetRedirectEndPoint() => (string) this.Data;

        public void Recycle() => this.Data = null;

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put((ushort) this.Reason);
            switch (this.Reason)
            {
                case ConnectRefusedReason.Redirect:
                    w.Put((string) this.Data);
                    break;
            }
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.Reason = (ConnectRefusedReason) r.GetUShort();
            switch (this.Reason)
            {
                case ConnectRefusedReason.Redirect:
                    this.Data = r.GetString(2048);
                    break;
            }
        }

    }
}
