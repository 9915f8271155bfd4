/*
 * These tests check PeldaRia and Sydenor helpers: interpolation, clamping, bounds and step
 * rounding; string trimming, hex, random strings and HTML stripping; gzip round trips; picking an
 * unused id; and a weak event whose handlers may be collected.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.Utils;
using Sydenor.Utils;
using Xunit;

namespace Sydenor.Tests.Utils
{
    public class CoreUtilsTests
    {
        [Fact]
        public void VTMathInterpolatesWithoutClampingAndRoundsToStep()
        {
            // The line through (10, 1) and (20, 2) at x = 60 gives 1 + (60 − 10)/10 = 6, far past
            // the second point, because there is no clamping.
            Assert.Equal(6.0, VTMath.Lerp(10.0, 1.0, 20.0, 2.0, 60.0));
            Assert.Equal(0.5f, VTMath.Lerp(10, 1, 80, 0.5f, 80f));
            Assert.Equal(1.5, VTMath.Lerp(1.0, 2.0, 0.5));
            // (5 − 10)/(20 − 10) = −0.5, below the range, which is not clamped.
            Assert.Equal(-0.5, VTMath.InverseLerp(10, 20, 5));
            Assert.Equal(5, VTMath.Clamp(9, 0, 5));
            Assert.True(25.0.InBounds(0, 25));
            // Rounding is to the nearest multiple of 5: 107.5/5 = 21.5 goes up to 22, giving 110,
            // while 107.4/5 = 21.48 gives 21, so 105.
            Assert.Equal(110, VTMath.Round(107.5, 5));
            Assert.Equal(105, VTMath.Round(107.4, 5));
        }

        [Fact]
        public void StringHelpers()
        {
            // The prefix and suffix are removed only when present. A prefix that does not match
            // leaves the string unchanged.
            Assert.Equal("route", StringUtils.RemoveRight(StringUtils.RemoveLeft("dir/route.json", "dir/"), ".json"));
            Assert.Equal("dir/x", StringUtils.RemoveLeft("dir/x", "other/"));
            Assert.Null(StringUtils.EmptyToNull(""));
            // BytesToString gives lower-case hex with no separators, unlike ToHexString.
            Assert.Equal("0aff", new byte[] { 0x0A, 0xFF }.BytesToString());
            Assert.Equal("abc", "abcdef".SubstringMax(3));
            Assert.Matches("^[A-Za-z0-9]{8}$", StringUtils.RandomString(8));
            // Tags are removed and &amp; is decoded. The closing paragraph puts a line break
            // before the text that follows.
            Assert.Equal("A & B\nnext", HtmlUtils.StripHtml("<p><b>A</b> &amp; B</p>next"));
        }

        [Fact]
        public void GzipRoundTripsAndIdsSkipUsedOnes()
        {
            Assert.Equal("záznam", EncoderUtils.UncompressGzipToString(EncoderUtils.ToGzipBytes("záznam")));
            // 1, 2 and 3 are taken, so the first free id from 1 is 4.
            Assert.Equal(4, IdGenerator.GenerateId(new[] { 1, 2, 3, 5 }, 1));
        }

        /// <summary>
        /// Each listener counts its own calls, and the static AllCalls counts calls across all
        /// listeners.
        /// </summary>
        private class Listener
        {
            public static int AllCalls;
            public int Calls;
            public void OnEvent(object sender, EventArgs args)
            {
                Calls++;
                AllCalls++;
            }
        }

        [Fact]
        public void WeakEventCallsLiveHandlersAndDropsDeadOnes()
        {
            WeakEvent<EventHandler> weakEvent = null;
            var listener = new Listener();
            weakEvent += listener.OnEvent;
            // The listener added there has no other reference. NoInlining keeps that object out of
            // this method's frame, so the collection below can reclaim it.
            AddCollectableListener(ref weakEvent);
            int closureCalls = 0;
            weakEvent += (s, e) => closureCalls++;

            GC.Collect();
            GC.WaitForPendingFinalizers();
            weakEvent.Call(this, EventArgs.Empty);

            // Only one listener was called, which shows the collected listener got no call. The
            // lambda was still called.
            Assert.Equal(1, Listener.AllCalls);
            Assert.Equal(1, closureCalls);

            // Removing the live listener leaves only the lambda, so its count rises while the
            // listener's stays at 1.
            weakEvent -= listener.OnEvent;
            weakEvent.Call(this, EventArgs.Empty);
            Assert.Equal(1, listener.Calls);
            Assert.Equal(2, closureCalls);
            // This keeps the listener reachable until here, so the collection above cannot take
            // it.
            GC.KeepAlive(listener);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AddCollectableListener(ref WeakEvent<EventHandler> weakEvent)
        {
            weakEvent += new Listener().OnEvent;
        }
    }
}
