/*
 * Wraps the profile server's REST operations as typed methods that all go through ApiBase.Call.
 * Call takes the ApiClient and the Authorization key from the static Configuration.Default at the
 * moment of each call, so an ApiClient must be set with setApiClientUsingDefault before the first
 * call. A key placed in that shared configuration goes with every request that follows.
 */
using System;
using System.Collections.Generic;
using IO.Swagger.Client;
using IO.Swagger.Model;

namespace IO.Swagger.Api
{
    /// <summary>
    /// Base of the APIs: each call goes through the default configuration's ApiClient.
    /// </summary>
    public abstract class ApiBase
    {
        /// <summary>
        /// Configuration.Default is read again on every call, so replacing it or its ApiClient
        /// affects the next request. With no ApiClient set, configuration.ApiClient is null and the
        /// call throws NullReferenceException.
        /// </summary>
        protected T Call<T>(string operation, string method, string path, object body = null)
        {
            var configuration = Configuration.Default;
            return configuration.ApiClient.CallApi<T>(configuration, operation, method, path, body);
        }
    }

    public class UserApi : ApiBase
    {
        public LoginResponse LoginUser(LoginRequest body)
        {
            return Call<LoginResponse>("LoginUser", "POST", "/users/login", body);
        }

        public void ResetPassword(PasswordResetRequest body)
        {
            // The answer is read as object and discarded. A failing status still comes back from
            // CallApi as ApiException.
            Call<object>("ResetPassword", "POST", "/users/password-reset", body);
        }
    }

    public class BillingApi : ApiBase
    {
        public Subscription GetSubscriptionForMe()
        {
            return Call<Subscription>("GetSubscriptionForMe", "GET", "/billing/subscriptions/me");
        }
    }

    public class DspParametersApi : ApiBase
    {
        public List<GenericDspParameters> GetDspParamsForUser(string userId, bool includeDefaults)
        {
            // userId is percent-escaped so that characters such as '/' or '?' stay inside one path
            // segment; for example, userId "a b" with includeDefaults true gives
            // /dsp-parameters/users/a%20b?include_defaults=true.
            return Call<List<GenericDspParameters>>("GetDspParamsForUser", "GET",
                "/dsp-parameters/users/" + Uri.EscapeDataString(userId) + "?include_defaults=" + (includeDefaults ? "true" : "false"));
        }

        public void DeleteDspParams(string id)
        {
            Call<object>("DeleteDspParams", "DELETE", "/dsp-parameters/" + Uri.EscapeDataString(id));
        }

        public DspParameters AddDspParamsForMe(DspParameters body)
        {
            return Call<DspParameters>("AddDspParamsForMe", "POST", "/dsp-parameters/me", body);
        }
    }
}
