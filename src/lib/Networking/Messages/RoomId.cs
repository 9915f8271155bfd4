/*
 * Identifies a room by kind and numeric id. The kind is written as a short and the id as an int, 6
 * bytes in all. The properties are get-only, so reading goes through the reader constructor and
 * Deserialize throws. Rooms sort by kind first, then by id.
 */
using LiteNetLib.Utils;
using System;

namespace MPCommon.Messages
{
    public struct RoomId : IComparable<RoomId>, IMPNetSerializable
    {
        public RoomId(RideKind kind, int id)
        {
            this.Kind = kind;
            this.Id = id;
        }

        public RoomId(NetDataReader r, uint version)
        {
            this.Kind = (RideKind)r.GetShort();
            this.Id = r.GetInt();
        }

        public RideKind Kind { get; }

        public int Id { get; }

        /// <summary>
        /// An id of zero or below counts as fake.
        /// </summary>
        public bool IsFake => Id <= 0;

        public void Serialize(NetDataWriter w, uint version)
        {
            w.Put((short)this.Kind);
            w.Put(this.Id);
        }

        public void Deserialize(NetDataReader r, uint version) =>
            throw new System.InvalidOperationException("use ctor to deserialize struct");

        /// <summary>
        /// Renders as kind and id separated by a slash, e.g. "&lt;kind&gt;/42".
        /// </summary>
        public override string ToString() => $"{this.Kind}/{this.Id}";

        /// <summary>
        /// Kind decides first. Only when the kinds are equal does the id decide, so id 5 sorts
        /// before id 9 within the same kind.
        /// </summary>
        public int CompareTo(RoomId other)
        {
            var res = this.Kind.CompareTo(other.Kind);
            if (res != 0) return res;
            return this.Id.CompareTo(other.Id);
        }
    }
}
