/*
 * Wraps a generated REST client for a profile server. It logs a user in, checks their
 * subscription, lists, saves and deletes their DSP parameter sets, and asks for password resets.
 * Login keeps the returned user and writes the bearer token into the shared Configuration.Default,
 * which the API objects created inside each method read, so Login must succeed before the other
 * calls can authenticate. The fetched parameter list is cached on the instance, and ClearUserData
 * resets the user, the cache and the global configuration. Failures are caught, logged and
 * returned as an ActionResult, false or null instead of being thrown.
 */
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using NLog;
using BrinoNex.Common.SolutionEnvironment;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace melberel
{
    public class HpsClient
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These fragments are searched for inside exception messages from the delete call. The two
        /// reasons only count when the message also contains deleteDspParamsError.
        /// </summary>
        private static string deleteFlatProfileError = "can't manipulate initial default DSP parameters";
        private static string deleteDefaultProfileError = "can't delete default DSP parameters";
        private static string deleteDspParamsError = "Error calling DeleteDspParams";
        private static string deleteDefaultDspMessage = "You can't delete this profile.";

        private static string loginIncorrectCredentialsError = "invalid credentials";
        private static string loginIncorrectCredentialsMessage = "Invalid credentials.";

        private ApiClient apiClient;
        private User currentUser;
        /// <summary>
        /// Cache filled by GetDspParametersList. It starts empty, never null, and ClearUserData
        /// replaces it.
        /// </summary>
        private List<GenericDspParameters> dsp_parameters = new List<GenericDspParameters>();

        //Dictionary of all server action CODE => Description
        private Dictionary<string, string> actionResultDictionary = new Dictionary<string, string>() {
            { deleteDspParamsError, deleteDefaultDspMessage },
            { loginIncorrectCredentialsError, loginIncorrectCredentialsMessage }
        };

        public HpsClient()
        {
            // The client is kept in a field so ClearUserData can attach the same base address to a
            // fresh Configuration.
            apiClient = new ApiClient(AddressSettings.ProfileServer);
            Configuration.Default.setApiClientUsingDefault(apiClient);
        }

        public ActionResult Login(string user_name, string password, string fbToken)
        {
            var api_instance = new UserApi();
            var request = new LoginRequest(user_name, password, fbToken);

            try
            {
                var response = api_instance.LoginUser(request);
                currentUser = response.User;
                // Set, not added, so a second Login without ClearUserData replaces the old token.
                Configuration.Default.ApiKey["Authorization"] = response.Token;
                // With this prefix, the generated client sends the header as "Bearer " followed by
                // the token.
                Configuration.Default.ApiKeyPrefix["Authorization"] = "Bearer";
                logger.Debug("Successfully logged in to HPS as: " + user_name);
                return new ActionResult(true, "", "");
            }
            catch (Exception e)
            {
                var errorMessage = e.Message;
                logger.Error(e, "Exception when calling UserApi.LoginUser");

                //Only action handled in our application

                if (errorMessage.Contains(loginIncorrectCredentialsError))
                {
                    // The match is a substring test on the exception text. For example, a message
                    // holding "invalid credentials" yields "Invalid credentials.", while any other
                    // failure, such as a network error, gets the generic text below.
                    return new ActionResult(false, "Login Failed", actionResultDictionary[loginIncorrectCredentialsError]);
                }

                return new ActionResult(false, "Login Failed", "Unable to login");
            }
        }

        public bool CheckSubscription()
        {
            var billingApiInstance = new BillingApi();

            try
            {
                var result = billingApiInstance.GetSubscriptionForMe();

                var isValid = result?.Valid ?? false;

                // All three conditions must hold. A valid flag with Expires one second before the
                // current UTC time still returns false.
                if (isValid && result.Expires != null && DateTime.UtcNow < result.Expires)
                {
                    logger.Debug("Subscription status is valid till: " + result.Expires);
                    return true;
                }

                logger.Debug("Subscription check failed" + " status: " + isValid + " expired: " + result.Expires + " client time: " + DateTime.UtcNow);
                return false;
            }
            catch (Exception e)
            {
                logger.Error(e, "CheckSubscription exception when calling billingApiInstance.GetSubscriptionForMe");
                return false;
            }
        }

        public List<GenericDspParameters> GetDspParametersList(bool get_from_server = true)
        {
            // The default argument always refetches. Passing false returns the cache only when it
            // already has entries, and an empty cache is fetched anyway.
            if ((dsp_parameters == null || dsp_parameters.Count == 0) || get_from_server)
            {
                var dsp_api = new DspParametersApi();

                // Without a logged-in user this returns a new empty list and leaves the cache
                // untouched.
                if (currentUser == null)
                {
                    return new List<GenericDspParameters>();
                }

                try
                {
                    var result = dsp_api.GetDspParamsForUser(currentUser.Id, true);

                    if (result == null)
                    {
                        return new List<GenericDspParameters>();
                    }

                    logger.Debug("GetDspParametersList successfull for user: " + currentUser.Id + " Number of parameters stored: " + result.Count);
                    // The list is cleared in place, so callers already holding the returned list
                    // see the new contents. Null entries from the server are skipped.
                    dsp_parameters.Clear();

                    foreach (GenericDspParameters p in result)
                    {
                        if (p != null)
                        {
                            dsp_parameters.Add(p);
                        }
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, "Exception when calling dsp_api.GetDspParamsForUser: " + currentUser);
                    // On failure the caller gets a fresh empty list, and the cache keeps whatever
                    // it held before.
                    return new List<GenericDspParameters>();
                }
            }
            // This returns the field itself, not a copy, so changes made by a caller alter the
            // cache.
            return dsp_parameters;
        }

        public ActionResult RemoveDspParameters(GenericDspParameters parameters)
        {
            var dsp_api = new DspParametersApi();

            try
            {
                dsp_api.DeleteDspParams(parameters.Id);
                logger.Debug("RemoveDspParameters successful for parameter: " + parameters.Name + " with ID: " + parameters.Id);
                return new ActionResult(true, "", "");
            }
            catch (Exception e)
            {
                logger.Error(e, "RemoveDspParameters failed for parameter: " + parameters.Name + " with ID: " + parameters.Id);

                // Both tests must match. A message containing "Error calling DeleteDspParams" and
                // "can't delete default DSP parameters" becomes "You can't delete this profile."
                // Otherwise the raw exception text is shown.
                if (e.Message.Contains(deleteDspParamsError))
                {
                    if (e.Message.Contains(deleteFlatProfileError) || e.Message.Contains(deleteDefaultProfileError))
                    {
                        return new ActionResult(false, "Oops", actionResultDictionary[deleteDspParamsError]);
                    }
                }

                return new ActionResult(false, "Oops", e.Message);
            }
        }

        public DspParameters SaveDspParameters(GenericDspParameters parameters)
        {
            var dsp_api = new DspParametersApi();

            try
            {
                // If the argument is not a DspParameters, the cast throws, and the catch below
                // turns that into a null result.
                DspParameters new_params = dsp_api.AddDspParamsForMe((DspParameters)parameters);
                logger.Debug("SaveDspParameters successful for parameter: " + new_params.Name + " with ID: " + new_params.Id);
                return new_params;
            }
            catch (Exception e)
            {
                logger.Error(e, "SaveDspParameters failed for parameter: " + parameters.Name);
            }
            // Null means the save failed, so callers must check it before use.
            return null;
        }

        public User GetCurrentUser()
        {
            return currentUser;
        }

        public void ClearUserData()
        {
            currentUser = null;
            // A new list is assigned instead of clearing the old one, so lists handed out earlier
            // keep their old entries.
            dsp_parameters = new List<GenericDspParameters>();

            // Replacing the configuration drops the stored token and prefix. Reattaching the saved
            // client keeps the server address for the next Login.
            Configuration.Default = new Configuration();
            Configuration.Default.setApiClientUsingDefault(apiClient);
        }

        public bool ForgotPassword(string email)
        {
            try
            {
                var api_instance = new UserApi();
                var request = new PasswordResetRequest(email);

                // True only means the server accepted the request. Every failure collapses to
                // false with no reason passed back.
                api_instance.ResetPassword(request);
                logger.Debug("ResetPassword successful for email: " + email);

                return true;
            }
            catch (Exception e)
            {
                logger.Error(e, "ForgotPassword failed.");
                return false;
            }
        }
    }
}
