using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Grpc.Core;
using IO.Swagger.Model;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrinoNex.Tests
{
    public class QuaveraTests : IClassFixture<ProfileServerFixture>
    {
        /// <summary>
        /// Internal parameter names are paths like these, while profiles on the server use flat
        /// names such as "outputgain".
        /// </summary>
        private const string InputGain = "/fbcomp/gain/filterbank/inputgain";
        private const string OutputGain = "/fbcomp/outputgain";

        private static GenericDspParameters Profile(JObject parameters)
        {
            // A fresh Id on each call, so every built profile is a distinct one.
            return new GenericDspParameters("stereo", "fb_comp_stereo", "sc_manual", "test", parameters) { Id = Guid.NewGuid().ToString() };
        }

        [Fact]
        public void DefaultConfigurationHasTheMonoNamesOnBothChannels()
        {
            using (var w = new DspWiring())
            {
                var config = w.Dsp.GetCurrentConfiguration();
                Assert.False(config.enabled);
                // 57 parameters per channel, with the same set of names on left and right.
                Assert.Equal(57, config.ParametersLeft.Count);
                Assert.Equal(config.ParametersLeft.Keys.OrderBy(k => k), config.ParametersRight.Keys.OrderBy(k => k));
                Assert.Equal(-10.5f, config.ParametersLeft[InputGain].value);
                // Parameters of the right channel carry channel 1.
                Assert.Equal(1, config.ParametersRight[OutputGain].channel);
                Assert.Equal(86, w.Levels["Comfort0"]);
                Assert.Equal(50, w.Levels["Boost1"]);
                Assert.Equal(73, w.Levels["Fullness0"]);
                Assert.Equal(20, w.Levels["SharpMuffled1"]);
            }
        }

        [Fact]
        public void ProfilesMapPerChannelAndMonoNamesAndAnUnknownProfileFallsBackToDefaults()
        {
            using (var w = new DspWiring())
            {
                // Mixes a mono name, a plain "outputgain" and a name the mapping does not know,
                // which is dropped.
                var parameters = new JObject { ["gains-filterbank-inputgain"] = -45, ["outputgain"] = 0, ["unknown-name"] = 1 };
                for (int i = 1; i <= 10; i++)
                {
                    parameters[$"gains-filterbank-freq{i}"] = i == 2 ? 40 : i == 3 ? 60 : 20;
                    parameters[$"compressors-compressor{i}-thresh{i}"] = -30;
                }
                // Per-channel names win over the mono value: the left input gain ends at -30, not
                // -45.
                parameters["leftchannel-input-gain-left"] = -30;
                parameters["rightchannel-input-gain-right"] = -60;
                var profile = Profile(parameters);
                Assert.True(w.Dsp.SetCurrentDsp(profile));
                var config = w.Dsp.GetCurrentConfiguration();
                Assert.Equal(-30f, config.ParametersLeft[InputGain].value);
                Assert.Equal(-60f, config.ParametersRight[InputGain].value);
                Assert.Equal(40f, config.ParametersRight["/fbcomp/gain/filterbank/freq2"].value);
                // Only mapped parameters remain: input gain, output gain, ten filter-bank
                // frequencies and ten thresholds make 22, with no defaults filled in.
                Assert.Equal(22, config.ParametersLeft.Count);
                // The level a slider shows: the mapped average of its parameters.
                Assert.Equal(60, w.Levels["Comfort0"]);
                Assert.Equal(20, w.Levels["Comfort1"]);
                Assert.Equal(50, w.Levels["Vowels1"]);
                Assert.Equal(50, w.Levels["Fullness0"]);
                // The profile object itself becomes the current selection.
                Assert.Same(profile, w.Dsp.GetCurrentDspParameters());

                // A profile with no known names is refused, the selection is cleared and the
                // configuration returns to the defaults, with input gain -10.5 again.
                Assert.False(w.Dsp.SetCurrentDsp(Profile(new JObject { ["nothing-known"] = 1 })));
                Assert.Null(w.Dsp.GetCurrentDspParameters());
                Assert.Equal(-10.5f, w.Dsp.GetCurrentConfiguration().ParametersLeft[InputGain].value);
            }
        }

        [Fact]
        public void SliderMovesReachTheApoClampedAtTheRange()
        {
            using (var w = new DspWiring())
            using (var apo = new ApoStandIn.ApoStandIn("apo-test", w.ApoPort))
            {
                Assert.False(w.Apo.ApoActive);
                // With no argument it turns processing on here and returns true.
                Assert.True(w.Dsp.SwitchDspProcessing());
                apo.MessageOnce();
                Assert.True(w.Apo.ApoActive);
                Assert.True(apo.Enabled);
                Assert.Equal(57, apo.Left.Count);
                Assert.Equal(0f, apo.Right[OutputGain]);

                // Boost on the right ear from 50 to 75: a quarter of [-20; 20].
                w.Sliders.SetBoostSliderValue(1, 75);
                // Comfort on the left ear from 86 to 100 would pass 0: clamped.
                w.Sliders.SetComfortSliderValue(0, 100);
                // Both moves arrive together on the next message; the right input gain keeps its
                // default -10.5 and the left output gain stays 0.
                apo.MessageOnce();
                Assert.Equal(10f, apo.Right[OutputGain]);
                Assert.Equal(0f, apo.Left[OutputGain]);
                Assert.Equal(0f, apo.Left[InputGain]);
                Assert.Equal(-10.5f, apo.Right[InputGain]);

                w.Dsp.SwitchDspProcessing(false);
                apo.MessageOnce();
                Assert.False(apo.Enabled);
            }
        }

        [Fact]
        public void ApoIsActiveOnlyWhileItMessagesRecently()
        {
            using (var w = new DspWiring())
            using (var apo = new ApoStandIn.ApoStandIn("apo-active", w.ApoPort))
            {
                apo.MessageOnce();
                Assert.True(w.Apo.ApoActive);
                // After 5.5 s with no message the service counts the APO as gone, so this test
                // takes that long.
                Thread.Sleep(TimeSpan.FromSeconds(5.5));
                Assert.False(w.Apo.ApoActive);
            }
        }

        [Fact]
        public void AfterStopTheNextConfigurationReachesTheApoAgain()
        {
            using (var w = new DspWiring())
            using (var apo = new ApoStandIn.ApoStandIn("apo-restart", w.ApoPort))
            {
                Assert.True(w.Dsp.SwitchDspProcessing());
                apo.MessageOnce();
                Assert.Equal(0f, apo.Right[OutputGain]);

                w.Apo.Stop();
                // A second Stop on a stopped service must not throw.
                w.Apo.Stop();
                Assert.False(w.Apo.ApoActive);
                Assert.Throws<RpcException>(() => apo.MessageOnce());

                // A login sets the chosen profile's configuration.
                Assert.True(w.Dsp.Login(ProfileServerFixture.Email, ProfileServerFixture.Password, null).Success);
                w.Dsp.LoadDspParameters();
                // No Start is called: setting the profile pushes its configuration through
                // ApplyConfiguration, and that brings the server back on the same port.
                Assert.True(w.Dsp.SetCurrentDsp(w.Dsp.GetGenericDspParameters().Single(p => p.Name == "Speech")));
                // The same APO on a fresh channel, as the first has backed off from the refused call.
                using (var back = new ApoStandIn.ApoStandIn("apo-restart", w.ApoPort))
                {
                    back.MessageOnce();
                    Assert.True(w.Apo.ApoActive);
                    Assert.True(back.Enabled);
                    // Enabled survives Stop, and the right output gain is now the Speech profile's
                    // 3, not 0.
                    Assert.Equal(3f, back.Right[OutputGain]);
                }
            }
        }

        [Fact]
        public void UploadTurnsNamesBackToServerForm()
        {
            using (var w = new DspWiring())
            {
                // Without a login or a selected profile, upload gives null.
                Assert.Null(w.Dsp.UploadDspParameters("none selected"));
                Assert.True(w.Dsp.Login(ProfileServerFixture.Email, ProfileServerFixture.Password, null).Success);
                w.Dsp.LoadDspParameters();
                var flat = w.Dsp.GetGenericDspParameters().Single(p => p.Name == "Flat");
                Assert.True(w.Dsp.SetCurrentDsp(flat));
                // Left boost to 75 gives the left output gain 10, as the right boost does in the
                // slider test.
                w.Sliders.SetBoostSliderValue(0, 75);

                var saved = w.Dsp.UploadDspParameters("Louder left");

                Assert.Equal("Louder left", saved.Name);
                Assert.Equal("sc_manual", saved.OptimizationAlgorithmId);
                // Names are turned back on the uploaded copy: the current configuration keeps its
                // path names.
                Assert.Equal(OutputGain, w.Dsp.GetCurrentConfiguration().ParametersLeft[OutputGain].name);
                var parameters = (JObject)saved.Parameters;
                Assert.Equal(10f, parameters["leftchannel-output-gain-left"].Value<float>());
                Assert.Equal(0f, parameters["rightchannel-output-gain-right"].Value<float>());
                // Values not moved keep the Flat profile's numbers, under per-channel server
                // names.
                Assert.Equal(-16f, parameters["rightchannel-compressor-9-right-compressor-threshold"].Value<float>());
                // The saved profile joins the service's list without another LoadDspParameters.
                Assert.Contains(w.Dsp.GetGenericDspParameters(), p => p.Id == saved.Id);
            }
        }

        [Fact]
        public void LoginIsSavedForLaterAndATokenLoginReplacesIt()
        {
            using (var w = new DspWiring())
            {
                w.Dsp.Logout(true);
                Assert.False(w.Dsp.HasSavedCredentials);
                Assert.False(w.Dsp.LoginWithSavedCreds().Success);

                Assert.False(w.Dsp.Login(ProfileServerFixture.Email, "wrong", null).Success);
                // A failed login saves nothing.
                Assert.False(w.Dsp.HasSavedCredentials);
                Assert.True(w.Dsp.Login(ProfileServerFixture.Email, ProfileServerFixture.Password, null).Success);
                Assert.True(w.Dsp.HasSavedCredentials);

                w.Dsp.ClearHpsUserData();
                // ClearHpsUserData signs out but keeps the saved credentials, which log the same
                // user back in.
                Assert.True(w.Dsp.LoginWithSavedCreds().Success);
                Assert.Equal(ProfileServerFixture.Email, w.Dsp.GetCurrentUser().Email);

                w.Dsp.ClearHpsUserData();
                Assert.True(w.Dsp.Login(null, null, ProfileServerFixture.FbToken).Success);
                w.Dsp.ClearHpsUserData();
                Assert.True(w.Dsp.LoginWithSavedCreds().Success);
                // The token login replaced the saved password login, so the saved credentials now
                // sign in fb-user.
                Assert.Equal("fb-user@example.com", w.Dsp.GetCurrentUser().Email);
            }
        }

        [Fact]
        public void OfflineProfilesComeFromTheCacheWithin72HoursOfTheLastLogin()
        {
            using (var w = new DspWiring())
            {
                Assert.True(w.Dsp.Login(ProfileServerFixture.Email, ProfileServerFixture.Password, null).Success);
                w.Dsp.LoadDspParameters();
                var names = w.Dsp.GetGenericDspParameters().Select(p => p.Name).ToList();
                w.Dsp.ClearHpsUserData();
                Assert.True(w.Dsp.LoginWithSavedCreds().Success);
                w.Dsp.ClearHpsUserData();

                // Port 1 on loopback makes the connectivity check fail, so the services built
                // below load offline.
                Environment.SetEnvironmentVariable("BRINONEX_CONNECTIVITY_PROBE", "http://127.0.0.1:1/generate_204");
                var online = Environment.GetEnvironmentVariable("BRINONEX_PROFILE_SERVER");
                try
                {
                    var offline = new quavera.DspParametersService();
                    offline.LoadDspParameters();
                    // Offline, the list comes from the cache with the same names in the same order
                    // as online.
                    Assert.Equal(names, offline.GetGenericDspParameters().Select(p => p.Name));

                    // With the stored cache text cleared there is nothing to load.
                    quavera.Properties.Settings.Default.cipherParams = "";
                    offline = new quavera.DspParametersService();
                    offline.LoadDspParameters();
                    Assert.Empty(offline.GetGenericDspParameters());

                    var entropy = new byte[20];
                    // A login time four days back, past 72 hours, protected with DPAPI for the
                    // current user and stored as BitConverter hex together with its entropy.
                    var cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(DateTime.Now.AddDays(-4).ToLongDateString()), entropy, DataProtectionScope.CurrentUser);
                    quavera.Properties.Settings.Default.LoginTimeToken = BitConverter.ToString(cipher);
                    quavera.Properties.Settings.Default.LoginEntropy = BitConverter.ToString(entropy);
                    offline = new quavera.DspParametersService();
                    offline.LoadDspParameters();
                    Assert.Empty(offline.GetGenericDspParameters());
                }
                finally
                {
                    // Rebuilds the fixture's probe as /generate_204 on the profile server, so
                    // later tests in the class are online again.
                    Environment.SetEnvironmentVariable("BRINONEX_CONNECTIVITY_PROBE", new Uri(new Uri(online), "/generate_204").ToString());
                }
            }
        }
    }
}
