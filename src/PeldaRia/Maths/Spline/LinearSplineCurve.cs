using System;
using System.Collections.Generic;

namespace PeldaRia.Maths.Spline
{
    /// <summary>
    /// A curve through points of a fixed dimension, each at a parameter t (e.g. the distance along a route),
    /// with the points added in increasing t and straight segments between them.
    /// </summary>
    public class LinearSplineCurve
    {
        private readonly int dimension;
        private readonly List<double> ts = new List<double>();
        private readonly List<double[]> points = new List<double[]>();

        public LinearSplineCurve(int dimension)
        {
            if (dimension <= 0)
                throw new ArgumentOutOfRangeException(nameof(dimension));
            this.dimension = dimension;
        }

        public int Count => points.Count;

        /// <summary>The t of the last point, 0 when there is none.</summary>
        public double LastT => ts.Count == 0 ? 0 : ts[ts.Count - 1];

        /// <summary>Adds a point after the others; t must not be less than the last point's.</summary>
        public void AddPoint(double t, double[] point)
        {
            if (point == null || point.Length != dimension)
                throw new ArgumentException($"A point has {dimension} coordinates.", nameof(point));
            if (ts.Count > 0 && t < LastT)
                throw new ArgumentException($"t {t} is before the last point's {LastT}.", nameof(t));
            ts.Add(t);
            points.Add((double[])point.Clone());
        }

        /// <summary>
        /// The number of points whose t is at most the given t: 0 before the first point, Count from the last on;
        /// otherwise i such that t lies in the segment from point i - 1 to point i.
        /// </summary>
        public int Index(double t)
        {
            int lo = 0, hi = ts.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (ts[mid] <= t)
                    lo = mid + 1;
                else
                    hi = mid;
            }
            return lo;
        }

        public double TAt(int index) => ts[index];

        /// <summary>A copy of the point at the index.</summary>
        public double[] PointAt(int index) => (double[])points[index].Clone();

        public double CoordAt(int index, int coord) => points[index][coord];

        public void SetCoordAt(int index, int coord, double value) => points[index][coord] = value;

        /// <summary>The point at t, interpolated between its segment's ends; the end point outside the curve.</summary>
        public double[] Point(double t)
        {
            var result = new double[dimension];
            for (int c = 0; c < dimension; c++)
                result[c] = Coord(t, c);
            return result;
        }

        /// <summary>One coordinate of the point at t.</summary>
        public double Coord(double t, int coord)
        {
            if (points.Count == 0)
                throw new InvalidOperationException("The curve has no point.");
            int i = Index(t);
            if (i == 0)
                return points[0][coord];
            if (i == points.Count)
                return points[points.Count - 1][coord];
            return VTMath.Lerp(ts[i - 1], points[i - 1][coord], ts[i], points[i][coord], t);
        }
    }
}
