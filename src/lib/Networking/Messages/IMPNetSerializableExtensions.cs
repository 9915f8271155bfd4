/*
 * Encodes lists as an int count followed by the items. A null or empty source writes a count of 0.
 * Readers go through ReadCount, which rejects a count larger than the remaining bytes allow before
 * anything is allocated. The generic versions pass each element to its own Serialize or
 * Deserialize with the protocol version. The int versions write and read raw ints. The Get methods
 * for collections clear the target list before filling it.
 */
using System;
using System.Collections.Generic;
using LiteNetLib.Utils;

namespace MPCommon.Messages
{
    public static class IMPNetSerializableExtensions
    {
        public static void PutArray<T>(this NetDataWriter w, uint version, T[] arr)
            where T : IMPNetSerializable
        {
            // Writing null as count 0 means the reader gets an empty array, not null.
            int size = arr?.Length ?? 0;
            w.Put(size);
            if (size > 0)
            {
                foreach (var item in arr)
                    item.Serialize(w, version);
            }
        }
        public static T[] GetArray<T>(this NetDataReader r, uint version)
            where T : IMPNetSerializable, new()
        {
            // The minimum element size is 1 byte because serializable items have no fixed size.
            // With 10 bytes left, a count above 10 is rejected.
            var size = ReadCount(r, 1);
            var arr = new T[size];
            for (int i = 0; i < size; i++)
            {
                var item = new T();
                item.Deserialize(r, version);
                arr[i] = item;
            }
            return arr;
        }
        public static void PutCollection<T>(this NetDataWriter w, uint version, ICollection<T> list)
            where T : IMPNetSerializable
        {
            var size = list?.Count ?? 0;
            w.Put(size);
            if (size > 0)
            {
                foreach (var item in list)
                    item.Serialize(w, version);
            }
        }
        public static void PutCollection(this NetDataWriter w, ICollection<int> list)
        {
            var size = list?.Count ?? 0;
            w.Put(size);
            if (size > 0)
            {
                foreach (var item in list)
                    w.Put(item);
            }
        }
        public static void GetCollection<T>(this NetDataReader r, uint version, ICollection<T> list)
            where T : IMPNetSerializable, new()
        {
            var size = ReadCount(r, 1);
            // ReadCount runs before Clear, so a rejected count leaves the list untouched. Clearing
            // stops a reused list from keeping old entries.
            list.Clear();
            for (int i = 0; i < size; i++)
            {
                var item = new T();
                item.Deserialize(r, version);
                list.Add(item);
            }
        }
        public static void GetCollection(this NetDataReader r, ICollection<int> list)
        {
            // Each int takes 4 bytes. With 12 bytes left, 12 / 4 = 3, so a count of 4 throws.
            var size = ReadCount(r, sizeof(int));
            list.Clear();
            for (int i = 0; i < size; i++)
            {
                var item = r.GetInt();
                list.Add(item);
            }
        }

        private static int ReadCount(NetDataReader r, int minElementSize)
        {
            var size = r.GetInt();
            // The division rounds down. With 7 bytes left and a 4-byte minimum, at most 1 element
            // passes.
            if (size > r.AvailableBytes / minElementSize)
                throw new FormatException($"Element count {size} exceeds remaining data.");
            return size;
        }
    }
}
