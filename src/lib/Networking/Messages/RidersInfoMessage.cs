/*
 * List of RiderInfo entries sent as a count-prefixed collection. Reading clears the list first,
 * and Recycle empties it for pooled reuse.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RidersInfoMessage : IMPNetSerializable, IRecyclable
    {
        public List<RiderInfo> Riders { get; } = new List<RiderInfo>();

        public void Recycle() => this.Riders.Clear();

        public void Serialize(NetDataWriter w, uint version) => w.PutCollection(version, this.Riders);

        public void Deserialize(NetDataReader r, uint version) => r.GetCollection(version, this.Riders);
    }
}
