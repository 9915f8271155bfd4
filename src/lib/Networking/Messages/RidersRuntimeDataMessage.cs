/*
 * List of RiderRuntimeData entries sent as a count-prefixed collection. Reading clears the list
 * first, and Recycle empties it for pooled reuse.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RidersRuntimeDataMessage : IMPNetSerializable, IRecyclable
    {
        public List<RiderRuntimeData> RidersData { get; } = new List<RiderRuntimeData>();

        public void Recycle() => this.RidersData.Clear();

        public void Serialize(NetDataWriter w, uint version) => w.PutCollection(version, this.RidersData);

        public void Deserialize(NetDataReader r, uint version) => r.GetCollection(version, RidersData);
    }
}
