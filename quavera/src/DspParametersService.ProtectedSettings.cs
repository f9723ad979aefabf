/*
 * Persists login state and an offline copy of the DSP profile list in the application's user
 * settings. Each value is encrypted with Windows DPAPI in current-user scope, using a fresh
 * 20-byte random entropy. Each save method turns its value into UTF-8, protects it, and stores the
 * ciphertext and the entropy as dash-separated hex strings. Each restore method parses the hex,
 * unprotects with the stored entropy and decodes the text. Password credentials and the token
 * share one entropy setting, so saving either clears the other's ciphertext and only one login is
 * ever restorable. Logout erases those login settings and resets the service's DSP state.
 */
using System;
using System.Net;
using BrinoNex.Common.SolutionEnvironment;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Text;
using ipc_client_server_csharp;

namespace quavera
{
  public partial class DspParametersService
  {
    /// <summary>
    /// Caches the profile list for offline use; restoreDSPParameters reads it back. It has its own
    /// entropy setting, so it never disturbs the saved login entries.
    /// </summary>
    private void saveDSPParameters(System.Collections.Generic.List<
      IO.Swagger.Model.GenericDspParameters> parameters)
    {
      string json = JsonConvert.SerializeObject(parameters);
      byte[] dataToEncrypt = Encoding.UTF8.GetBytes(json);

      // A new random entropy is drawn on every save. Unprotect later needs these exact bytes,
      // which is why they are stored beside the ciphertext.
      byte[] entropy = new byte[20];
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(entropy);
      }
      byte[] cipher_p = ProtectedData.Protect(dataToEncrypt, entropy, DataProtectionScope.CurrentUser);

      // BitConverter.ToString gives upper-case hex pairs joined by dashes: bytes {0x0A, 0xFF}
      // become "0A-FF", the format every restore method splits on.
      quavera.Properties.Settings.Default.cipherParams =
        BitConverter.ToString(cipher_p);
      quavera.Properties.Settings.Default.paramsEntropy= 
        BitConverter.ToString(entropy);
      // Save writes the settings to disk; without it the new values last only until the process
      // exits.
      Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Returns null when nothing was cached. Malformed hex makes Convert.ToByte throw, and
    /// mismatched ciphertext or entropy makes Unprotect throw; neither exception is caught here.
    /// </summary>
    private System.Collections.Generic.List<
      IO.Swagger.Model.GenericDspParameters> restoreDSPParameters()
    {
      string savedEntropy = quavera.Properties.Settings.Default.paramsEntropy;
      string cipher = quavera.Properties.Settings.Default.cipherParams;
      if (string.IsNullOrEmpty(savedEntropy) || cipher == null || cipher.Length == 0)
      {
        return null;
      }

      // Reverses BitConverter.ToString: "0A-FF" splits into "0A" and "FF", which are parsed in
      // base 16 to 10 and 255.
      var split = savedEntropy.Split(new char[] { '-' });
      var bytes = new byte[split.Length];
      for (int i = 0; i < split.Length; i++)
      {
        bytes[i] = Convert.ToByte(split[i], 16);
      }

      split = cipher.Split(new char[] { '-' });
      var cipherBytes = new byte[split.Length];
      for (int i = 0; i < split.Length; i++)
      {
        cipherBytes[i] = Convert.ToByte(split[i], 16);
      }

      // CurrentUser scope means only the same Windows user account can decrypt what the save
      // methods wrote.
      byte[] data = ProtectedData.Unprotect(cipherBytes, bytes, DataProtectionScope.CurrentUser);
      
      string json = new string(Encoding.UTF8.GetChars(data));
      return JsonConvert.DeserializeObject<System.Collections.Generic.List<
        IO.Swagger.Model.GenericDspParameters>>(json);

    }

    /// <summary>
    /// Clearing cipherFbToken keeps the rule that only one login kind is stored, because both kinds
    /// share the entropy setting.
    /// </summary>
    private void saveCredentials(NetworkCredential creds)
    {
      string json = JsonConvert.SerializeObject(creds);
      byte[] dataToEncrypt = Encoding.UTF8.GetBytes(json);

      byte[] entropy = new byte[20];
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(entropy);
      }
      byte[] cipher_p = ProtectedData.Protect(dataToEncrypt, entropy, DataProtectionScope.CurrentUser);
      Properties.Settings.Default.cipher = BitConverter.ToString(cipher_p);

      Properties.Settings.Default.entropy = BitConverter.ToString(entropy);

      quavera.Properties.Settings.Default.cipherFbToken = "";
      Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Counterpart of saveCredentials for token logins. It overwrites the shared entropy, so the
    /// old credential ciphertext could no longer be decrypted, and it is blanked.
    /// </summary>
    private void saveFbToken(string fbToken)
    {
      byte[] dataToEncrypt = Encoding.UTF8.GetBytes(fbToken);

      byte[] entropy = new byte[20];
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(entropy);
      }
      byte[] cipher_t = ProtectedData.Protect(dataToEncrypt, entropy, DataProtectionScope.CurrentUser);
      Properties.Settings.Default.cipherFbToken = BitConverter.ToString(cipher_t);

      Properties.Settings.Default.entropy = BitConverter.ToString(entropy);
      Properties.Settings.Default.cipher = "";
      Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Records the login day for the 72-hour offline window in LoadDspParameters. ToLongDateString
    /// keeps only the date, so getSavedLoginTime reads back midnight of that day; a login at 18:00
    /// counts as made at 00:00.
    /// </summary>
    private void saveLoginTime()
    {
      byte[] dataToEncrypt = Encoding.UTF8.GetBytes( DateTime.Now.ToLongDateString());

      byte[] entropy = new byte[20];
      using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
      {
        rng.GetBytes(entropy);
      }
      byte[] cipher_t = ProtectedData.Protect(dataToEncrypt, entropy, DataProtectionScope.CurrentUser);
      Properties.Settings.Default.LoginTimeToken = BitConverter.ToString(cipher_t);

      Properties.Settings.Default.LoginEntropy = BitConverter.ToString(entropy);
      Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Shared by both parts of the partial class.
    /// </summary>
    static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Returns DateTime.MinValue when no time was saved. The gap from that value to now is far
    /// beyond 72 hours, so LoadDspParameters treats offline use as expired.
    /// </summary>
    private DateTime getSavedLoginTime()
    {
      logger.Debug("getSavedCredentials");
      string savedEntropy = quavera.Properties.Settings.Default.LoginEntropy;
      string cipher = quavera.Properties.Settings.Default.LoginTimeToken;
      if (string.IsNullOrEmpty(savedEntropy) || cipher == null || cipher.Length == 0)
      {
        return DateTime.MinValue;
      }

      var split = savedEntropy.Split(new char[] { '-' });
      var bytes = new byte[split.Length];
      for (int i = 0; i < split.Length; i++)
      {
        bytes[i] = Convert.ToByte(split[i], 16);
      }

      split = cipher.Split(new char[] { '-' });
      var cipherBytes = new byte[split.Length];
      for (int i = 0; i < split.Length; i++)
      {
        cipherBytes[i] = Convert.ToByte(split[i], 16);
      }

      byte[] data = ProtectedData.Unprotect(cipherBytes, bytes, DataProtectionScope.CurrentUser);
      return DateTime.Parse(new string(Encoding.UTF8.GetChars(data)));
    }

    /// <summary>
    /// Returns null if no token was saved, including after saveCredentials blanked cipherFbToken.
    /// </summary>
    private string getSavedFbToken()
    {
      string savedEntropy = quavera.Properties.Settings.Default.entropy;
      string cipher = quavera.Properties.Settings.Default.cipherFbToken;
      if (string.IsNullOrEmpty(savedEntropy) || cipher == null || cipher.Length == 0)
      {
        return null;
      }

      var split = savedEntropy.Split(new char[] { '-' });
      var bytes = new byte[split.Length];
      for (int i = 0; i < split.Length; i++)
      {
        bytes[i] = Convert.ToByte(split[i], 16);
      }

      split = cipher.Split(new char[] { '-' });
      var cipherBytes = new byte[split.Length];
      for (int i = 0; i < split.Length; i++)
      {
        cipherBytes[i] = Convert.ToByte(split[i], 16);
      }

      byte[] data = ProtectedData.Unprotect(cipherBytes, bytes, DataProtectionScope.CurrentUser);
      return new string(Encoding.UTF8.GetChars(data));
    }

    /// <summary>
    /// Returns null if no credential was saved, including after saveFbToken blanked cipher.
    /// </summary>
    private NetworkCredential getSavedCredentials()
    {
      string savedEntropy = quavera.Properties.Settings.Default.entropy;
      string cipher = quavera.Properties.Settings.Default.cipher;
      if (string.IsNullOrEmpty(savedEntropy) || cipher == null || cipher.Length == 0)
      {
        return null;
      }

      var split = savedEntropy.Split(new char[] { '-' });
      var bytes = new byte[split.Length];
      for (int i = 0; i < split.Length; i++)
      {
        bytes[i] = Convert.ToByte(split[i], 16);
      }

      split = cipher.Split(new char[] { '-' });
      var cipherBytes = new byte[split.Length];
      for (int i = 0; i < split.Length; i++)
      {
        cipherBytes[i] = Convert.ToByte(split[i], 16);
      }

      byte[] data = ProtectedData.Unprotect(cipherBytes, bytes, DataProtectionScope.CurrentUser);
      return JsonConvert.DeserializeObject<NetworkCredential>(new string(Encoding.UTF8.GetChars(data)));
    }

    /// <summary>
    /// With eraseSettings false, saved logins survive for a later LoginWithSavedCreds. The cached
    /// profile list and the login time are not erased in either case.
    /// </summary>
    public void Logout(bool eraseSettings)
    {
      if (eraseSettings)
      {
        // clean settings
        quavera.Properties.Settings.Default.entropy = "";
        quavera.Properties.Settings.Default.cipher = "";
        quavera.Properties.Settings.Default.cipherFbToken = "";
        Properties.Settings.Default.Save();
      }

      // Runs while the previous profile is still selected. Unless processing is already off, the
      // disabled configuration it pushes is built from that profile, before the state below is
      // reset.
      SwitchDspProcessing(false);

      current_configuration = new ConfigurationStereo();
      currentDspParameters = null;
      dspParameters = new System.Collections.Generic.List<
        IO.Swagger.Model.GenericDspParameters>();
      ClearHpsUserData();
    }

    public void ClearHpsUserData()
    {
      hps_client.ClearUserData();
    }

    public bool ForgotPassword(string email)
    {
      return hps_client.ForgotPassword(email);
    }
    
  }
}
