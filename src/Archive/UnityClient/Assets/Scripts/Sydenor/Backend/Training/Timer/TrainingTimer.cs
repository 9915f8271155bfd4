/*
 * Keeps two clocks for a training: Time counts only running periods, while TotalTime counts clock
 * seconds since Start, including pauses. Pause and Resume append the total time at each
 * transition, and Pause also appends the running time; the lists grow in clock order and so stay
 * sorted for the binary search in IndexOf. The interpolation methods use these lists to tell
 * whether a moment was paused, to convert between the two clocks, and to list paused or running
 * intervals within a range. Until Start, the timer is paused and not started.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.Timer {
    public class TrainingTimer {
        public const double InvalidTime = -1.0;
        
        private double startClockTime;
        /// <summary>
        /// Clock second of the latest Start or Resume; while running, Time adds the seconds elapsed
        /// since then.
        /// </summary>
        private double lastResumeClockTime;
        private List<double> pauseTotalTimes;
        private List<double> resumeTotalTimes;
        /// <summary>
        /// Running time at each pause, index-aligned with pauseTotalTimes.
        /// </summary>
        private List<double> pauseTimes;
        /// <summary>
        /// Running time accumulated up to the last Start, Pause or Resume.
        /// </summary>
        private double time;
        
        public double Time {
            get {
                if (Paused) {
                    return time;
                }

                double now = GetClockTime();
                // e.g. resumed at clock 100 with 30 accumulated, a reading at clock 112 gives 42.
                return (now - lastResumeClockTime) + time;
            }
        }

        public double TotalTime {
            get {
                if (!Started) {
                    return 0.0;
                }
                double now = GetClockTime();
                return now - startClockTime;
            }
        }

        public double LastPauseTime {
            get {
                if (pauseTimes.Count > 0) {
                    return pauseTimes[pauseTimes.Count - 1];
                }

                return InvalidTime;
            }
        }

        public double LastPauseTotalTime {
            get {
                if (pauseTotalTimes.Count > 0) {
                    return pauseTotalTimes[pauseTotalTimes.Count - 1];
                }

                return InvalidTime;
            }
        }

        public bool Paused {
            get;
            private set;
        }

        public bool Started => startClockTime != InvalidTime;

        public TrainingTimer() {
            startClockTime = InvalidTime;
            lastResumeClockTime = InvalidTime;
            pauseTotalTimes = new List<double>();
            resumeTotalTimes = new List<double>();
            pauseTimes = new List<double>();
            time = 0.0;
            Paused = true;
        }

        public void Start() {
            time = 0.0;
            pauseTotalTimes.Clear();
            resumeTotalTimes.Clear();
            pauseTimes.Clear();
            startClockTime = GetClockTime();
            lastResumeClockTime = startClockTime;
            Paused = false;
        }

        public void Pause() {
            if (Paused) {
                //Already paused
                return;
            }
            // Time must be frozen before Paused is set, because once paused the getter returns the
            // stored value instead of reading the clock.
            time = Time;
            pauseTotalTimes.Add(TotalTime);
            pauseTimes.Add(time);
            Paused = true;
        }

        public void Resume() {
            if (Started && !Paused) {
                //Already running
                return;
            }
            // Read while still paused, Time returns the frozen value; lastResumeClockTime then
            // starts the new running segment.
            time = Time;
            resumeTotalTimes.Add(TotalTime);
            lastResumeClockTime = GetClockTime();
            Paused = false;
        }

        private double GetClockTime() => Clock.Now.TotalSeconds;

        #region Interpolation

        //Returns true if training was paused at the specified total training time
        public bool PausedAt(double totalTime) {
            if (!Started || totalTime < 0.0 || totalTime > TotalTime) {
                return false;
            }
            if (pauseTotalTimes.Count == 0) {
                //No pause
                return false;
            }
            
            // IndexOf gives how many pauses and resumes lie before the point, and more pauses than
            // resumes means paused; e.g. a pause at 10 and resume at 15 give 1 and 0 at 12, but 1
            // and 1 at 20.
            int index = IndexOf(totalTime, pauseTotalTimes);
            
            int index2 = IndexOf(totalTime, resumeTotalTimes);

            return index != index2;
        }
        
        //Returns true if training was running at the specified total training time
        public bool RunAt(double totalTime) {
            if (!Started || totalTime < 0.0 || totalTime > TotalTime) {
                return false;
            }
            if (pauseTotalTimes.Count == 0) {
                //No pause
                return true;
            }
            
            int index = IndexOf(totalTime, pauseTotalTimes);

            int index2 = IndexOf(totalTime, resumeTotalTimes);
            
            // Equal counts mean every earlier pause has been resumed; a moment exactly at a pause
            // still counts as running.
            return index == index2; 
        }

        public double TotalTimeAtTimestamp(TimeSpan timestamp) {
            if (!Started) {
                return 0.0;
            }
            // Converts an absolute clock timestamp into seconds since Start; e.g. clock 130 with a
            // start of 100 gives 30.
            return timestamp.TotalSeconds - startClockTime;
        }
        public double TotalTimeAt(double time) {
            if (time < 0.0) {
                return 0.0;
            }

            double currentTime = Time;
            double currentTotalTime = TotalTime;
            if (time >= currentTime) {
                // Running times not yet reached have no total time and map to infinity.
                return double.PositiveInfinity;
            }

            if (pauseTimes.Count == 0) {
                //No pause
                return time;
            }
            
            int index = IndexOf(time, pauseTimes);
            if (index == 0) {
                //Before anything paused
                return time;
            }
            
            int pauseCount = pauseTimes.Count;
            int resumeCount = resumeTotalTimes.Count;
            
            if (index == pauseCount && pauseCount != resumeCount) {
                //After paused
                return currentTotalTime;
            }
            
            //Interpolate
            //resumeTotalTimes.Count = pauseTimes.Count always
            double startRunningTotalTime = resumeTotalTimes[index - 1];
            // e.g. with a pause at running 10 and a resume at total 15, running 12 gives index 1
            // and 15 + (12 - 10) = 17.
            double timeAfterRunning = time - pauseTimes[index - 1];
            return startRunningTotalTime + timeAfterRunning;
        }

        public double TimeAt(double totalTime) {
            if (totalTime < 0.0) {
                return 0.0;
            }

            double currentTotalTime = TotalTime;
            double currentTime = Time;
            if (totalTime >= currentTotalTime) {
                return double.PositiveInfinity;
            }

            if (pauseTotalTimes.Count == 0) {
                //No pause
                return totalTime;
            }
            
            int index = IndexOf(totalTime, pauseTotalTimes);
            if (index == 0) {
                //Before anything paused
                return totalTime;
            }
            
            int pauseCount = pauseTotalTimes.Count;
            int resumeCount = resumeTotalTimes.Count;
            if (index == pauseCount && pauseCount != resumeCount) {
                //After pause
                return currentTime;
            }
            
            //Interpolate
            //resumeTotalTimes.Count = pauseTimes.Count always
            double startRunningTime = pauseTimes[index - 1];
            // e.g. with the same pause, total 17 gives 10 + (17 - 15) = 12, and total 12, inside
            // the pause, gives 10 + 0, the frozen value.
            double timeAfterRunning = Math.Max(0.0, totalTime - resumeTotalTimes[index - 1]);
            return startRunningTime + timeAfterRunning;
        }

        public List<double> PauseTimes(double totalTime1, double totalTime2) {
            // The result is flat start/end pairs of paused intervals clipped to the range; e.g.
            // pauses at 10 and 30 with resumes at 15 and 35 over [12, 40] give 12, 15, 30, 35.
            var pauseTimes = new List<double>();
            if (!Started) {
                return pauseTimes;
            }

            totalTime1 = Math.Max(0.0, totalTime1);
            totalTime2 = Math.Max(0.0, totalTime2);
            
            if (totalTime1 >= totalTime2) {
                return pauseTimes;
            }

            if (PausedAt(totalTime1)) {
                pauseTimes.Add(totalTime1);
                double nextResume = NextResumeAfter(totalTime1);
                pauseTimes.Add(Math.Min(nextResume, totalTime2));
            }
            double nextPause = NextPauseAfter(totalTime1);
            while (nextPause < totalTime2) {
                pauseTimes.Add(nextPause);
                // An open pause has no resume: infinity is clipped to totalTime2, and
                // NextPauseAfter(infinity) returns infinity, which ends the loop.
                double nextResume = NextResumeAfter(nextPause);
                pauseTimes.Add(Math.Min(nextResume, totalTime2));
                nextPause = NextPauseAfter(nextResume);
            }
            
            return pauseTimes;
        }

        public List<double> RunningTimes(double totalTime1, double totalTime2) {
            // Uses the same flat pair layout for running intervals; e.g. with the pauses above,
            // [0, 40] gives 0, 10, 15, 30, 35, 40.
            var times = new List<double>();
            if (!Started) {
                return times;
            }

            totalTime1 = Math.Max(0.0, totalTime1);
            totalTime2 = Math.Max(0.0, totalTime2);
            
            if (totalTime1 >= totalTime2) {
                return times;
            }

            if (RunAt(totalTime1)) {
                times.Add(totalTime1);
                double nextPause = NextPauseAfter(totalTime1);
                times.Add(Math.Min(nextPause, totalTime2));
            }

            double nextResume = NextResumeAfter(totalTime1);
            while (nextResume < totalTime2) {
                times.Add(nextResume);
                double nextPause = NextPauseAfter(nextResume);
                times.Add(Math.Min(nextPause, totalTime2));
                nextResume = NextResumeAfter(nextPause);
            }

            return times;
        }

        public double NextPauseAfter(double totalTime) {
            // Returns the first pause at or after totalTime, or infinity when none remains.
            int index = IndexOf(totalTime, pauseTotalTimes);
            if (index == pauseTotalTimes.Count) {
                return double.PositiveInfinity;
            }
            return pauseTotalTimes[index];
        }
        
        public double NextResumeAfter(double totalTime) {
            int index = IndexOf(totalTime, resumeTotalTimes);
            if (index == resumeTotalTimes.Count) {
                return double.PositiveInfinity;
            }
            return resumeTotalTimes[index];
        }

        private static int IndexOf(double value, List<double> values) {
            // List.BinarySearch returns either the match index or the bitwise complement of the
            // insertion point. With distinct entries, both cases give the position of the first
            // entry not smaller than value; the list must be sorted.
            int a = values.BinarySearch(value);
            if (a < 0) {
                return ~a;
            }
            return a;
        }

        #endregion
    }
}
