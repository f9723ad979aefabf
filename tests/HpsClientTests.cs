using System;
using System.Linq;
using IO.Swagger.Model;
using melberel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrinoNex.Tests
{
    public class HpsClientTests : IClassFixture<ProfileServerFixture>
    {
        private readonly ProfileServerFixture fixture;
        private readonly HpsClient client;

        public HpsClientTests(ProfileServerFixture fixture)
        {
            this.fixture = fixture;
            client = new HpsClient();
            // As SessionManager does before a login: the configuration is shared by every client.
            client.ClearUserData();
        }

        [Fact]
        public void LoginByPasswordOrTokenAndTheInvalidCredentialsMessage()
        {
            // Login takes an email, a password and a token; here the token is null and the
            // password is used.
            var wrong = client.Login(ProfileServerFixture.Email, "wrong", null);
            Assert.False(wrong.Success);
            // A wrong password gives the fixed text "Invalid credentials.".
            Assert.Equal("Invalid credentials.", wrong.ErrorMessageText);

            Assert.True(client.Login(ProfileServerFixture.Email, ProfileServerFixture.Password, null).Success);
            Assert.Equal("Demo", client.GetCurrentUser().FirstName);

            // A second login without ClearUserData signs in and sends the new user's token.
            Assert.True(client.Login(null, null, ProfileServerFixture.FbToken).Success);
            Assert.Equal("fb-user@example.com", client.GetCurrentUser().Email);
            // This changes the shared server: fb-user stays paid for 30 days in every later test
            // too.
            fixture.Server.MakePaid("fb-user@example.com", DateTime.UtcNow.AddDays(30));
            Assert.True(client.CheckSubscription());

            client.ClearUserData();
            // After ClearUserData there is no current user until the next login.
            Assert.Null(client.GetCurrentUser());
        }

        [Fact]
        public void SubscriptionIsUnpaidUntilMadePaidAndEndsWhenExpired()
        {
            Assert.True(client.Login(ProfileServerFixture.Email, ProfileServerFixture.Password, null).Success);
            // Only this test pays the demo user and it ends with an expired date, so the demo user
            // is unpaid here whatever order the tests run in.
            Assert.False(client.CheckSubscription());

            fixture.Server.MakePaid(ProfileServerFixture.Email, DateTime.UtcNow.AddDays(30));
            Assert.True(client.CheckSubscription());

            // An end date one minute in the past counts as expired.
            fixture.Server.MakePaid(ProfileServerFixture.Email, DateTime.UtcNow.AddMinutes(-1));
            Assert.False(client.CheckSubscription());
        }

        [Fact]
        public void ProfilesAreListedSavedAndDeleted()
        {
            // Before any login the list is empty.
            Assert.Empty(client.GetDspParametersList());
            Assert.True(client.Login(ProfileServerFixture.Email, ProfileServerFixture.Password, null).Success);
            var defaults = client.GetDspParametersList();
            // The seed gives two default profiles in this order, with parameters read as JObject.
            Assert.Equal(new[] { "Flat", "Speech" }, defaults.Select(p => p.Name));
            Assert.All(defaults, p => Assert.True(p.IsDefault));
            Assert.IsType<JObject>(defaults[0].Parameters);

            var saved = client.SaveDspParameters(new GenericDspParameters("stereo", "fb_comp_stereo", "sc_manual", "Mine",
                new JObject { ["outputgain"] = 2.5 }));
            Assert.Equal("Mine", saved.Name);
            Assert.NotNull(saved.Id);
            // Id and Created come back filled in by the server.
            Assert.NotNull(saved.Created);
            var mine = client.GetDspParametersList().Single(p => p.Id == saved.Id);
            Assert.False(mine.IsDefault);
            // The saved 2.5 comes back unchanged in the listed profile.
            Assert.Equal(2.5, ((JObject)mine.Parameters)["outputgain"].Value<double>());

            Assert.True(client.RemoveDspParameters(mine).Success);
            Assert.DoesNotContain(client.GetDspParametersList(), p => p.Id == saved.Id);
        }

        [Fact]
        public void DeletingADefaultProfileGivesTheFriendlyMessage()
        {
            Assert.True(client.Login(ProfileServerFixture.Email, ProfileServerFixture.Password, null).Success);
            foreach (var profile in client.GetDspParametersList())
            {
                var result = client.RemoveDspParameters(profile);
                Assert.False(result.Success);
                // Every profile listed right after login is a default one, and each refusal gives
                // the same friendly text.
                Assert.Equal("You can't delete this profile.", result.ErrorMessageText);
            }
            var missing = client.RemoveDspParameters(new GenericDspParameters { Id = "no-such-id", Name = "x" });
            // An unknown id is not turned into friendly text, so only part of the message is
            // checked.
            Assert.Contains("DSP parameters not found", missing.ErrorMessageText);
        }

        [Fact]
        public void ForgotPasswordSendsOnlyToAKnownEmail()
        {
            Assert.True(client.ForgotPassword(ProfileServerFixture.Email));
            // False for an email the server does not know.
            Assert.False(client.ForgotPassword("nobody@example.com"));
        }
    }
}
