// Stand-in for UnityEngine's Matrix4x4 (headless): a 4x4 float matrix set and read by rows and cells.
using System;

namespace UnityEngine
{
    public unsafe partial struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        fixed float cells[16];

        public float this[int row, int column]
        {
            get => cells[Index(row, column)];
            set => cells[Index(row, column)] = value;
        }

        static int Index(int row, int column)
        {
            // Unity maps [row, column] to cell row + column * 4 and throws only outside 0..15;
            // this stub throws when either index leaves 0..3.
            if (row < 0 || row > 3 || column < 0 || column > 3) throw new IndexOutOfRangeException("Invalid matrix index!");
            return row * 4 + column;
        }

        public static Matrix4x4 identity
        {
            get
            {
                var m = new Matrix4x4();
                for (int i = 0; i < 4; i++) m[i, i] = 1f;
                return m;
            }
        }

        public void SetRow(int index, Vector4 row)
        {
            this[index, 0] = row.x;
            this[index, 1] = row.y;
            this[index, 2] = row.z;
            this[index, 3] = row.w;
        }

        public bool Equals(Matrix4x4 other)
        {
            for (int i = 0; i < 16; i++)
                if (cells[i] != other.cells[i]) return false;
            return true;
        }

        public override bool Equals(object obj) => obj is Matrix4x4 m && Equals(m);

        public override int GetHashCode()
        {
            int hash = 17;
            for (int i = 0; i < 16; i++) hash = hash * 31 + cells[i].GetHashCode();
            return hash;
        }
    }
}
