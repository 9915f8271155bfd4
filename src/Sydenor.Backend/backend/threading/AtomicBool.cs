/*
 * A boolean stored as an int so it can be read and swapped atomically with Interlocked, plus
 * helpers for fenced reads of ints and references.
 */
using System.Threading;

namespace Sydenor.Backend.Utils.Threading
{
    /// <summary>
    /// This is a struct, so it must live in a mutable field and be used in place. A copy, or a
    /// readonly field, would act on separate storage.
    /// </summary>
    public struct AtomicBool
    {
        private const int FALSE = 0;
        private const int TRUE = 1;

        public AtomicBool(bool initialValue = false)
        {
            _value = BoolToInt(initialValue);
        }

        public bool Value
        {
            // The read goes through CompareExchange so it sees the latest write from any thread.
            get => IntToBool(InterlockedHelper.Read(ref _value));
            set => GetAndSet(value);
        }

        public bool GetAndSet (bool value)
        {
            var oldValue = Interlocked.Exchange(ref _value, BoolToInt(value));
            return IntToBool(oldValue);
        }

        private static int BoolToInt(bool value) => value ? TRUE : FALSE;
        /// <summary>
        /// Only 1 reads as true, and default(AtomicBool) reads as false.
        /// </summary>
        private static bool IntToBool(int value) => value == TRUE;

        private int _value;
    }

    public static class InterlockedHelper
    {
        public static int Read(ref int location)
        {
            // Swaps 0 for 0 only when the value is already 0, so the stored value never changes,
            // while the call returns the current value with a full fence.
            return Interlocked.CompareExchange(ref location, 0, 0);
        }

        public static T Read<T>(ref T location) where T : class
        {
            return Interlocked.CompareExchange<T>(ref location, null, null);
        }
    }
}
