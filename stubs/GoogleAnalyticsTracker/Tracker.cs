// Stand-in for the GoogleAnalyticsTracker packages (not served here): the members AnalyticsMgr calls.
// Each hit is written in measurement-protocol key=value form to System.Diagnostics.Trace; nothing is sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GoogleAnalyticsTracker.Core.Interface;
using GoogleAnalyticsTracker.Core.TrackerParameters;

namespace GoogleAnalyticsTracker.Core.Interface
{
    public interface IAnalyticsSession
    {
        string SessionId { get; }
    }

    public interface ITrackerEnvironment
    {
        string OsPlatform { get; }
        string OsVersion { get; }
        string OsVersionString { get; }
    }

    public interface IGeneralParameters
    {
        string HitType { get; }
        IDictionary<string, string> Parameters();
    }
}

namespace GoogleAnalyticsTracker.Core
{
    public class AnalyticsSession : IAnalyticsSession
    {
        public string SessionId { get; } = Guid.NewGuid().ToString();
    }
}

namespace GoogleAnalyticsTracker.Core.TrackerParameters
{
    /// <summary>The fields every hit carries.</summary>
    public abstract class GeneralParameters : IGeneralParameters
    {
        public abstract string HitType { get; }
        public string ApplicationName { get; set; }
        public string ApplicationId { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationInstallerId { get; set; }
        public string UserId { get; set; }
        public string ClientId { get; set; }
        public string CustomDimension1 { get; set; }

        public virtual IDictionary<string, string> Parameters()
        {
            return new Dictionary<string, string>
            {
                { "t", HitType },
                { "an", ApplicationName },
                { "aid", ApplicationId },
                { "av", ApplicationVersion },
                { "aiid", ApplicationInstallerId },
                { "uid", UserId },
                { "cid", ClientId },
                { "cd1", CustomDimension1 },
            };
        }
    }

    public class EventTracking : GeneralParameters
    {
        public override string HitType => "event";
        public string Category { get; set; }
        public string Action { get; set; }
        public string Label { get; set; }
        public long? Value { get; set; }

        public override IDictionary<string, string> Parameters()
        {
            var p = base.Parameters();
            p["ec"] = Category;
            p["ea"] = Action;
            p["el"] = Label;
            p["ev"] = Value?.ToString();
            return p;
        }
    }

    public class ScreenviewTracking : GeneralParameters
    {
        public override string HitType => "screenview";
        public string ScreenName { get; set; }

        public override IDictionary<string, string> Parameters()
        {
            var p = base.Parameters();
            p["cd"] = ScreenName;
            return p;
        }
    }

    public class UserTimings : GeneralParameters
    {
        public override string HitType => "timing";
        public string UserTimingCategory { get; set; }
        public string UserTimingVariable { get; set; }
        public long UserTimingTime { get; set; }
        public string UserTimingLabel { get; set; }
        public string UserAgent { get; set; }
        public string UserLanguage { get; set; }
        public string DocumentTitle { get; set; }
        public string DocumentLocationUrl { get; set; }
        public string DocumentHostName { get; set; }

        public override IDictionary<string, string> Parameters()
        {
            var p = base.Parameters();
            p["utc"] = UserTimingCategory;
            p["utv"] = UserTimingVariable;
            p["utt"] = UserTimingTime.ToString();
            p["utl"] = UserTimingLabel;
            p["ua"] = UserAgent;
            p["ul"] = UserLanguage;
            p["dt"] = DocumentTitle;
            p["dl"] = DocumentLocationUrl;
            p["dh"] = DocumentHostName;
            return p;
        }
    }
}

namespace GoogleAnalyticsTracker.Simple
{
    public class SimpleTrackerEnvironment : ITrackerEnvironment
    {
        public SimpleTrackerEnvironment(string osPlatform, string osVersion, string osVersionString)
        {
            OsPlatform = osPlatform;
            OsVersion = osVersion;
            OsVersionString = osVersionString;
        }

        public string OsPlatform { get; }
        public string OsVersion { get; }
        public string OsVersionString { get; }
    }

    public class SimpleTracker : IDisposable
    {
        private readonly string trackingAccount;
        private readonly IAnalyticsSession session;
        private readonly ITrackerEnvironment environment;

        public SimpleTracker(string trackingAccount, IAnalyticsSession analyticsSession, ITrackerEnvironment trackerEnvironment)
        {
            this.trackingAccount = trackingAccount;
            session = analyticsSession;
            environment = trackerEnvironment;
        }

        public Task TrackAsync(IGeneralParameters parameters)
        {
            var hit = new Dictionary<string, string> { { "v", "1" }, { "tid", trackingAccount } };
            foreach (var p in parameters.Parameters())
            {
                hit[p.Key] = p.Value;
            }
            var line = string.Join("&", hit.Where(p => !string.IsNullOrEmpty(p.Value))
                .Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
            Trace.WriteLine(line, "GoogleAnalyticsTracker " + environment.OsPlatform + " " + session.SessionId);
            // The returned task completes at once and carries no result, unlike the library's
            // TrackAsync, whose task yields a TrackingResult for the sent hit.
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
