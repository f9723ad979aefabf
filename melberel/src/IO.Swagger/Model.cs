/*
 * Defines the JSON shapes exchanged with the profile server: login and password-reset requests,
 * the login answer with its user and token, subscription state, and the DSP profiles. Json.NET
 * maps each property through the snake_case name in its JsonProperty attribute, so those names,
 * not the C# ones, must match what the server sends and expects. Nullable fields such as Valid,
 * Expires, Created and IsDefault stay null when an answer leaves them out.
 */
using System;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    public class LoginRequest
    {
        /// <summary>
        /// Any of the three may be null. With Json.NET's default settings a null is still written,
        /// so a password login sends "fb_token": null and a token login sends "password": null.
        /// </summary>
        public LoginRequest(string user, string password, string fbToken)
        {
            User = user;
            Password = password;
            FbToken = fbToken;
        }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("fb_token")]
        public string FbToken { get; set; }
    }

    public class LoginResponse
    {
        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }

    public class PasswordResetRequest
    {
        public PasswordResetRequest(string email)
        {
            Email = email;
        }

        [JsonProperty("email")]
        public string Email { get; set; }
    }

    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }
    }

    /// <summary>
    /// Both fields are nullable, so an answer that lacks "valid" gives null rather than false, and
    /// a check must handle null separately.
    /// </summary>
    public class Subscription
    {
        [JsonProperty("valid")]
        public bool? Valid { get; set; }

        [JsonProperty("expires")]
        public DateTime? Expires { get; set; }
    }

    /// <summary>
    /// A profile as the server stores it. GenericDspParameters derives from it, so the profile that
    /// UploadDspParameters builds can be sent where DspParameters is asked for.
    /// </summary>
    public class DspParameters
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("created")]
        public DateTime? Created { get; set; }

        [JsonProperty("is_default")]
        public bool? IsDefault { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("processing_algorithm_id")]
        public string ProcessingAlgorithmId { get; set; }

        [JsonProperty("optimization_algorithm_id")]
        public string OptimizationAlgorithmId { get; set; }

        /// <summary>Parameter name to value; a JObject once read from JSON.</summary>
        [JsonProperty("parameters")]
        public object Parameters { get; set; }
    }

    /// <summary>
    /// Adds only constructors. The parameterless one lets Json.NET create instances when it reads
    /// the list that GetDspParamsForUser returns.
    /// </summary>
    public class GenericDspParameters : DspParameters
    {
        public GenericDspParameters()
        {
        }

        /// <summary>
        /// Id, Created and IsDefault stay null here and are serialized as nulls, leaving them for
        /// the server to set. The parameters object is serialized as whatever is passed in, such as
        /// a dictionary or a JObject.
        /// </summary>
        public GenericDspParameters(string type, string processingAlgorithmId, string optimizationAlgorithmId, string name, object parameters)
        {
            Type = type;
            ProcessingAlgorithmId = processingAlgorithmId;
            OptimizationAlgorithmId = optimizationAlgorithmId;
            Name = name;
            Parameters = parameters;
        }
    }
}
