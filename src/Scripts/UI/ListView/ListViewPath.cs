/*
 * A section and row pair that orders list positions section first, then row, and serves as an
 * equality and hash key.
 */
using System;

namespace PeldaRia.UI.ListView
{
    public struct ListViewPath : IComparable<ListViewPath>, IEquatable<ListViewPath>
    {
        // A row of -1 stands for the section's header.
        public int section;
        public int row;

        /// <summary>
        /// Lower and upper bounds: no path compares below MinValue or above MaxValue.
        /// </summary>
        public static readonly ListViewPath MinValue = new ListViewPath(int.MinValue, int.MinValue);
        public static readonly ListViewPath MaxValue = new ListViewPath(int.MaxValue, int.MaxValue);

        public ListViewPath(int section, int row)
        {
            this.section = section;
            this.row = row;
        }

        public int CompareTo(ListViewPath other)
        {
            int result = section.CompareTo(other.section);
            // Rows only break a tie in section: (1, 5) sorts before (2, -1), and a header row of
            // -1 sorts ahead of row 0 of its section.
            return result != 0 ? result : row.CompareTo(other.row);
        }

        public bool Equals(ListViewPath other)
        {
            return section == other.section && row == other.row;
        }

        public override bool Equals(object obj)
        {
            return obj is ListViewPath other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Mixes both fields so that (1, 0) and (0, 1) hash apart, as 397 and 1.
            return (section * 397) ^ row;
        }

        public override string ToString()
        {
            return "(" + section + ", " + row + ")";
        }

        public static bool operator ==(ListViewPath a, ListViewPath b) => a.Equals(b);
        public static bool operator !=(ListViewPath a, ListViewPath b) => !a.Equals(b);
        public static bool operator <(ListViewPath a, ListViewPath b) => a.CompareTo(b) < 0;
        public static bool operator >(ListViewPath a, ListViewPath b) => a.CompareTo(b) > 0;
    }
}
