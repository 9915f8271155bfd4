/*
 * Connection request carrying the protocol version, the app id and the room id, in that fixed
 * order on both sides. The room id is read through the RoomId reader constructor, because the
 * struct rejects Deserialize.
 */
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class ConnectRequestMessage : IMPNetSerializable
    {
        public uint ProtocolVersion { get; set; }

        public string AppId { get; set; }

        public RoomId RoomId { get ; set ; }

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(this.ProtocolVersion);
            w.Put(this.AppId);
            this.RoomId.Serialize(w, version);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.ProtocolVersion = r.GetUInt();
            this.AppId = r.GetString();
            this.RoomId = new RoomId(r, version);
        }
    }
}
