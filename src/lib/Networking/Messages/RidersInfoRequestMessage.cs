/*
 * Request for rider ids, written as an int count followed by the ids. The list is created only
 * when the first id is added. A null list and an empty list both serialize as count 0.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class RidersInfoRequestMessage : IMPNetSerializable, IRecyclable
    {
        public List<int> RiderIds { get; set; }

        /// <summary>
        /// False for both a null list and an empty list, so callers need not check for null.
        /// </summary>
        public bool HasRiderIds => this.RiderIds != null && RiderIds.Count > 0;

        public void Recycle()
        {
            if (this.HasRiderIds)
                this.RiderIds.Clear();
        }
        
        public void AddRiderId(int id)
        {
            if (this.RiderIds == null) this.RiderIds = new List<int>();
            this.RiderIds.Add(id);
        }

        public void Serialize(NetDataWriter w, uint version)
        {
            var size = this.RiderIds?.Count ?? 0;
            w.Put(size);
            if (size > 0)
            {
                foreach (var item in this.RiderIds)
                    w.Put(item);
            }
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            var size = r.GetInt();
            // Uses the same limit as ReadCount: with 8 bytes left, at most 2 ids pass.
            if (size > r.AvailableBytes / sizeof(int))
                throw new System.FormatException($"Element count {size} exceeds remaining data.");
            // On count 0 the existing list is left as it is. Pooled instances are emptied by
            // Recycle.
            if (size > 0)
            {
                // A new list gets the count as its initial capacity. An existing list is cleared
                // and reused.
                if (this.RiderIds == null)
                    this.RiderIds = new List<int>(size);
                else
                    this.RiderIds.Clear();
                for (int i = 0; i < size; i++)
                    this.RiderIds.Add(r.GetInt());
            }
        }
    }
}
