/*
 * Checks AnalyticsMgr by catching the hits it writes to System.Diagnostics.Trace. Capture attaches
 * a HitListener to the process-wide listener list, runs one send, waits briefly and returns a copy
 * of the lines seen. Every test uses the singleton from getInstance, so user details, suppression
 * and the time of the last usage-duration event carry over from one test to the next.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using analytics;
using Xunit;

namespace BrinoNex.Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// Only WriteLine records a hit and Write is ignored, so each hit is expected to arrive as
        /// one whole line.
        /// </summary>
        private class HitListener : TraceListener
        {
            public readonly List<string> Hits = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message)
            {
                // The lock pairs with the one in Capture, since lines may be written from another
                // thread while the test copies the list.
                lock (Hits) Hits.Add(message);
            }
        }

        private static List<string> Capture(System.Action send)
        {
            var listener = new HitListener();
            Trace.Listeners.Add(listener);
            try
            {
                send();
                // Gives a hit sent off the calling thread 100 ms to arrive; an empty result only
                // means something after this wait.
                Thread.Sleep(100);
                lock (listener.Hits) return listener.Hits.ToList();
            }
            finally
            {
                // Removed in finally so that a failing send does not leave the listener on the
                // global collection for later tests.
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void EventsCarryDescriptionsAndTheUser()
        {
            var mgr = AnalyticsMgr.getInstance();
            mgr.SetUserDetails("user-7", "a@b.c");
            var hits = Capture(() => mgr.SendEvent(AnalyticsMgr.Category.interaction, AnalyticsMgr.Action.buttonClick, AnalyticsMgr.Label.LogIn));
            var hit = Assert.Single(hits);
            Assert.Contains("t=event", hit);
            Assert.Contains("ec=interaction", hit);
            Assert.Contains("ea=buttonClick", hit);
            // The label's text has a space, which is URL-encoded as %20.
            Assert.Contains("el=Log%20In", hit);
            Assert.Contains("uid=user-7", hit);

            hit = Assert.Single(Capture(() => mgr.SendScreen(AnalyticsMgr.Screen.login_screen)));
            Assert.Contains("t=screenview", hit);
            Assert.Contains("cd=login_screen", hit);
        }

        [Fact]
        public void SuppressionDropsEventsButNotTimingsAndResumesAfterADelay()
        {
            var mgr = AnalyticsMgr.getInstance();
            mgr.SuppressEvents();
            Assert.Empty(Capture(() => mgr.SendEvent(AnalyticsMgr.Category.appEvent, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.Quit)));
            var timing = Assert.Single(Capture(() => mgr.SendUserTiming(AnalyticsMgr.SessionTracking.usageSession, AnalyticsMgr.Label.BrinoNex, 1234)));
            Assert.Contains("utv=usageSession", timing);
            Assert.Contains("utt=1234", timing);

            mgr.AllowSendingEvents();
            // Sending resumes only after a delay: right after AllowSendingEvents the event is
            // still dropped, and 600 ms later one goes through.
            Assert.Empty(Capture(() => mgr.SendEvent(AnalyticsMgr.Category.appEvent, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.Quit)));
            Thread.Sleep(600);
            Assert.Single(Capture(() => mgr.SendEvent(AnalyticsMgr.Category.appEvent, AnalyticsMgr.Action.automatic, AnalyticsMgr.Label.Quit)));
        }

        [Fact]
        public void UsageDurationIsMeasuredFromTheLastUsageDurationEvent()
        {
            var mgr = AnalyticsMgr.getInstance();
            // The shared instance may still be inside the resume delay that the suppression test
            // shows, so waiting lets the usage-duration event really be sent.
            Thread.Sleep(600);
            Assert.True(mgr.IsUsageDurationValid(10500));
            mgr.SendEvent(AnalyticsMgr.Category.appEvent, AnalyticsMgr.Action.usageDuration, AnalyticsMgr.Label.BrinoNex);
            // The same 10500 that was valid a moment ago is not valid right after a usageDuration
            // event, so validity is measured from that event.
            Assert.False(mgr.IsUsageDurationValid(10500));
        }
    }
}
