/*
 * Stores a sample series in which NaN marks an invalid slot. It keeps a running minimum, maximum
 * and average over the valid values only, and reads the series at fractional times by linear
 * interpolation between neighbouring samples.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Maths;

namespace Sydenor.Backend.Training.Sample {
    public class ActivityValuesBuffer {
        protected double sum;
        
        public ActivityValuesBuffer() {
            Samples = new List<double>();
            InvalidCount = 0;
            Minimum = double.NaN;
            Maximum = double.NaN;
            Average = double.NaN;
        }

        /// <summary>
        /// Pre-fills invalidCount NaN slots, which count as invalid and are skipped by the
        /// statistics.
        /// </summary>
        public ActivityValuesBuffer(int invalidCount) : this() {
            InvalidCount = invalidCount;
            for (int i = 0; i < invalidCount; i++) {
                Samples.Add(double.NaN);
            }
        }
        
        public List<double> Samples { get; private set; }
        public int InvalidCount { get; private set; }
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
        public double Average { get; private set; }
        
        public int Count => Samples.Count;
        public int ValidCount => Count - InvalidCount;

        public double ValueAt(int index) {
            return Samples[index];
        }

        public double Value(double time) {
            return GetValue(Samples, time);
        }

        public virtual void Add(double value) {
            Samples.Add(value);
            if (double.IsNaN(value)) {
                InvalidCount++;
                return;
            }
            sum += value;

            // The first valid value seeds both extremes, since Math.Min and Math.Max against the
            // initial NaN would yield NaN.
            if (ValidCount > 1) {
                Minimum = Math.Min(value, Minimum);
                Maximum = Math.Max(value, Maximum);
            } else {
                Minimum = Maximum = value;
            }
            // Invalid samples return early above, so sum and ValidCount cover the same values.
            Average = sum / ValidCount;
        }

        public static double GetValue(List<double> samples, double time) {
            // Time is a fractional sample index: 2.25 gives from = 3 and blends samples[2] and
            // samples[3] with t = 0.25. Times at or below 0 give the first sample, times past the
            // end give the last, and the list must not be empty.
            int from = (int)Math.Ceiling(time);
            if (from <= 0) {
                return samples[0];
            }
            
            if (from >= samples.Count) {
                return samples[samples.Count - 1];
            }

            double value1 = samples[from - 1];
            double value2 = samples[from];
            // When one neighbour is NaN, the other is returned unblended.
            if (double.IsNaN(value1)) {
                return value2;
            }
            if (double.IsNaN(value2)) {
                return value1;
            }
            double t = (time - (from - 1));
            return VTMath.Lerp(value1, value2, t);
        }

        public static double GetLastValid(List<double> samples) {
            if (samples == null) {
                return double.NaN;
            }
            // Scans from the end, so the result is the most recent non-NaN value, or NaN when
            // there is none.
            for (int i = samples.Count - 1; i >= 0; i--) {
                double value = samples[i];
                if (!double.IsNaN(value)) {
                    return value;
                }
            }
            return double.NaN;
        }
    }
}
