/*
 * Compares dotted version strings part by part, numerically where both parts are integers. It is
 * used by the updater to decide whether the server's version is newer than the running app.
 */
using System;

namespace Sydenor.Backend.Updater
{
    public class VersionComparer : IComparable<VersionComparer>, IEquatable<VersionComparer>
    {
        /// <summary>
        /// Creates the version comparer from version string.
        /// </summary>
        /// <param name="version">The version string (e.g. 0.2.5).</param>
        public VersionComparer(string version)
        {
            this.Version = version;
        }


        /// <summary>
        /// Gets the full version string.
        /// </summary>
        public string Version { get; private set; }


        public static int Compare(string version1, string version2)
        {
            return new VersionComparer(version1).CompareTo(new VersionComparer(version2));
        }

        /// <summary>
        /// Null becomes "", and splitting "" gives a single empty part.
        /// </summary>
        private string NullToEmpty(string s)
        {
            if (s != null && s.Length > 0)
                return s;
            else
                return "";
        }

        /// <summary>
        /// Identical strings compare equal and a null other sorts after this one. Otherwise the
        /// first differing part decides, e.g. "1.10" vs "1.9" gives 1 because 10 &gt; 9. If all
        /// shared parts match, more parts wins, so "1.2" vs "1.2.0" gives -1.
        /// </summary>
        public int CompareTo(VersionComparer other)
        {
            if (this.Equals(other))
                return 0;
            if (other == null)
                return -1;

            var thisParts = NullToEmpty(this.Version).Split('.');
            var otherParts = NullToEmpty(other.Version).Split('.');

            int length = Math.Min(thisParts.Length, otherParts.Length);

            for (int n = 0; n < length; ++n)
            {
                int result = ComparePart(thisParts[n], otherParts[n]);
                if (result != 0)
                    return result;
            }

            return thisParts.Length.CompareTo(otherParts.Length);
        }

        public bool Equals(VersionComparer other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return this.Version == other.Version;
        }

        private static int ComparePart(string thisPart, string otherPart)
        {
            int thisInt;
            int otherInt;
            if (int.TryParse(thisPart, out thisInt) && int.TryParse(otherPart, out otherInt))
            {
                return thisInt.CompareTo(otherInt);
            }

            // When either part is not an integer, the parts fall back to string CompareTo.
            return thisPart.CompareTo(otherPart);
        }

    }
}
