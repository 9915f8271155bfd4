/*
 * Results for one split index: a short index, then a count-prefixed list of SplitResult.
 * Deserialize clears the list before refilling it. Recycle empties it, and IsEmpty reports when no
 * results are present.
 */
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public class SplitResultsMessage : IMPNetSerializable, IRecyclable
    {
        public List<SplitResult> Results { get; } = new List<SplitResult>();

        public short Index { get; set; }

        /// <summary>
        /// True when the list holds no results. Count is never negative, so &lt;= 0 means exactly
        /// 0.
        /// </summary>
        public bool IsEmpty => this.Results.Count <= 0;

        public void Recycle() => this.Results.Clear();

        public void AddResult(SplitResult result) => this.Results.Add(result);

        /// <summary>
        /// Appends to any results already present. Nothing is cleared first.
        /// </summary>
        public void AddResultRange(IEnumerable<SplitResult> results) => this.Results.AddRange(results);

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put(this.Index);
            w.PutCollection(version, this.Results);
        }

        public void Deserialize(NetDataReader r, uint version)
        {
            this.Index = r.GetShort();
            r.GetCollection(version, this.Results);
        }
    }
}
