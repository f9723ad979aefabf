/*
 * Outcome of a user action with an optional caption and message, plus a connectivity check that
 * reports through the same shape.
 */
using System;
using System.Net;

namespace BrinoNex.Common.SolutionEnvironment
{
    public class ActionResult
    {
        public readonly static string NoInternetConnection = "No Internet connection.";
        public bool Success { get; set; }
        public string ErrorHeader { get; set; }
        public string ErrorMessageText{ get; set; }

        public bool IsInternetConnected { get; set; }

        public ActionResult(bool result, string caption = "", string message = "")
        {
            Success = result;
            ErrorHeader = caption;
            ErrorMessageText = message;
            // Only the exact NoInternetConnection text marks the result offline; any other
            // message, including the empty default, leaves it true.
            IsInternetConnected = !message.Equals(NoInternetConnection);

        }

        public static ActionResult VerifyInternetConnection(string actionName)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Opening the probe stream is the whole test, and nothing is read. Any
                    // exception counts as offline: actionName "sign in" gives the caption "Failed
                    // to sign in".
                    using (var stream = client.OpenRead(AddressSettings.ConnectivityProbe))
                    {
                        return new ActionResult(true);
                    }
                }
            }
            catch
            {
                return new ActionResult(false, "Failed to " + actionName, NoInternetConnection);
            }

        }
    }
}
