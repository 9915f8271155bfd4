/*
 * Adds normalized power on top of the value buffer. Once 30 samples exist, every new sample adds
 * the fourth power of the mean of the non-NaN values among the last 30 to a running sum.
 * GetNormalizedPower returns the fourth root of that sum's mean. Intensity factor, training stress
 * and work are derived from it and from the base statistics.
 */
using System;

namespace Sydenor.Backend.Training.Sample {
    public class ActivityPowerBuffer : ActivityValuesBuffer {
        public const int NormalizedPowerWindow = 30;

        /// <summary>
        /// Ring of the last 30 values; npBufferIndex points at the slot to overwrite next.
        /// </summary>
        private double[] npBuffer;
        private int npBufferIndex;

        private double npSum;
        private int npCount;
        
        public ActivityPowerBuffer() {
            Init();
        }

        public ActivityPowerBuffer(int invalidCount) : base(invalidCount) {
            Init();
        }

        private void Init() {
            npBuffer = new double[NormalizedPowerWindow];
            npBufferIndex = 0;
        }

        public double GetNormalizedPower() {
            if (npCount == 0) {
                return double.NaN;
            }
            // e.g. rolling means of 100 and 200 give (1e8 + 1.6e9) / 2 = 8.5e8, whose fourth root
            // is about 170.7.
            return Math.Pow(npSum / npCount, 0.25);
        }

        public double GetTrainingStressScore(double ftp) {
            double intensityFactor = GetIntesityFactor(ftp);
            // Count includes invalid samples, so 3600 samples at intensity 1.0 give 3600 / 36 =
            // 100.
            return (double)Count * intensityFactor * intensityFactor / 36.0;
        }

        public double GetIntesityFactor(double ftp) {
            if (ftp <= 0.0) {
                return double.NaN;
            }
            return GetNormalizedPower() / ftp;
        }

        public double GetWork() {
            if (double.IsNaN(Average)) {
                return 0.0;
            }
            return Average * ValidCount;
        }

        public override void Add(double value) {
            base.Add(value);
            
            npBuffer[npBufferIndex] = value;
            npBufferIndex = (npBufferIndex + 1) % npBuffer.Length;
            // Count includes NaN padding from the invalidCount constructor, so padded slots count
            // toward the first 30 and are skipped in the mean.
            if (Count >= npBuffer.Length) {
                double sum = 0.0;
                int count = 0;
                for (int i = 0; i < npBuffer.Length; i++) {
                    if (!double.IsNaN(npBuffer[i])) {
                        sum += npBuffer[i];
                        count++;
                    }
                }
                if (count > 0) {
                    double average = sum / count;
                    npSum += Math.Pow(average, 4.0);
                    npCount++;
                }
            }
        }
    }
}
