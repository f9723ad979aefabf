/*
 * Keeps the active DSP configuration for two channels in step with parameter profiles stored
 * through HpsClient. Profiles use dash-separated keys, either per-channel or shared.
 * UpdateCurrentConfiguration turns them into slash paths and then into shared mono names, stores
 * the same name on channel 0 and channel 1, swaps the result in, and notifies the
 * ApplyConfiguration and UpdateSliders callbacks. UploadDspParameters runs that mapping backwards
 * to send edited values as a new profile. Login, subscription and list loading go through
 * HpsClient, with the encrypted settings part supplying saved logins and the offline profile
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using BrinoNex.Common.SolutionEnvironment;
using ipc_client_server_csharp;
using IO.Swagger.Model;
using NLog;
using melberel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quavera
{
  public partial class DspParametersService
  {
    #region Member variables
    /// <summary>
    /// The selected profile; null means UpdateCurrentConfiguration builds from defaultParams.
    /// </summary>
    private GenericDspParameters currentDspParameters = null;
    private HpsClient hps_client = null;
    /// <summary>
    /// Live configuration with mono names on channel 0 (left) and channel 1 (right).
    /// UpdateCurrentConfiguration replaces it whole, while UpdateParameter and UpdateParameters
    /// edit it in place.
    /// </summary>
    private ConfigurationStereo current_configuration = null;
    private UiUpdateSlidersDelegate updateSliders;
    /// <summary>
    /// Copied into the enabled flag of every configuration UpdateCurrentConfiguration builds;
    /// changed only by SwitchDspProcessing.
    /// </summary>
    private bool dsp_enabled = false;
    private ApplyConfigurationDelegate applyConfiguration;
    /// <summary>
    /// Profile list from the server or the offline cache; each LoadDspParameters replaces it rather
    /// than merging into it.
    /// </summary>
    private List<GenericDspParameters> dspParameters = new List<GenericDspParameters>();
    #endregion

    /// <summary>
    /// Invoked with the full configuration by UpdateCurrentConfiguration and UpdateParameter, but
    /// with only the changed parameters by UpdateParameters.
    /// </summary>
    public delegate void ApplyConfigurationDelegate(
      ConfigurationStereo configuration);

    // Delegate property
    public ApplyConfigurationDelegate ApplyConfiguration { get => applyConfiguration; set => applyConfiguration = value; }
    /// <summary>
    /// Called only from UpdateCurrentConfiguration, so edits made through UpdateParameter or
    /// UpdateParameters do not trigger it.
    /// </summary>
    public UiUpdateSlidersDelegate UpdateSliders { get => updateSliders; set => updateSliders = value; }

    public delegate void UiUpdateSlidersDelegate(
      ConfigurationStereo configuration);    

    #region Properties

    /// <summary>
    /// Decrypts both stored values on every read; true if either a credential or a token can be
    /// restored.
    /// </summary>
    public bool HasSavedCredentials
    {
      get
      {
        return getSavedCredentials() != null || getSavedFbToken() != null;
      }
    }  

    #endregion

    #region Constructor
    public DspParametersService()
    {
      // Makes the code-page encodings available through Encoding for the whole process.
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      dsp_enabled = false;
      hps_client = new HpsClient();
      // Starts empty and disabled; parameters arrive on the first GetCurrentConfiguration or
      // SetCurrentDsp.
      current_configuration = new ConfigurationStereo();
      current_configuration.enabled = dsp_enabled;
    }
    #endregion

    #region Configuration

    /// <summary>
    /// With no profile selected, it rebuilds from defaultParams on every call, which also fires
    /// both callbacks each time.
    /// </summary>
    public ConfigurationStereo GetCurrentConfiguration()
    {
      if (currentDspParameters == null)
      {
        UpdateCurrentConfiguration();
      }
      return current_configuration;
    }

    /// <summary>
    /// Maps per-channel slash paths to shared mono names. The left and right entries for a slot map
    /// to the same name. Stereo indices start at 0 and mono ones at 1, so compressor/0 maps to
    /// compressor1 and gain/9 maps to freq10.
    /// </summary>
    public Dictionary<string, string> stereo_to_mono_parameters =
    new Dictionary<string, string>(){
      { "/fbcomp/leftchannel/input/gain/left", "/fbcomp/gain/filterbank/inputgain"},
      { "/fbcomp/rightchannel/input/gain/right", "/fbcomp/gain/filterbank/inputgain"},
      { "/fbcomp/leftchannel/output/gain/left", "/fbcomp/outputgain"},
      { "/fbcomp/rightchannel/output/gain/right", "/fbcomp/outputgain"},
      { "/fbcomp/leftchannel/compressor/0/left/compressor/threshold", "/fbcomp/compressors/compressor1/thresh1"},
      { "/fbcomp/rightchannel/compressor/0/right/compressor/threshold", "/fbcomp/compressors/compressor1/thresh1"},
      { "/fbcomp/leftchannel/compressor/1/left/compressor/threshold", "/fbcomp/compressors/compressor2/thresh2"},
      { "/fbcomp/rightchannel/compressor/1/right/compressor/threshold", "/fbcomp/compressors/compressor2/thresh2"},
      { "/fbcomp/leftchannel/compressor/2/left/compressor/threshold", "/fbcomp/compressors/compressor3/thresh3"},
      { "/fbcomp/rightchannel/compressor/2/right/compressor/threshold", "/fbcomp/compressors/compressor3/thresh3"},
      { "/fbcomp/leftchannel/compressor/3/left/compressor/threshold" ,"/fbcomp/compressors/compressor4/thresh4"},
      { "/fbcomp/rightchannel/compressor/3/right/compressor/threshold", "/fbcomp/compressors/compressor4/thresh4"},
      { "/fbcomp/leftchannel/compressor/4/left/compressor/threshold", "/fbcomp/compressors/compressor5/thresh5"},
      { "/fbcomp/rightchannel/compressor/4/right/compressor/threshold", "/fbcomp/compressors/compressor5/thresh5"},
      { "/fbcomp/leftchannel/compressor/5/left/compressor/threshold", "/fbcomp/compressors/compressor6/thresh6"},
      { "/fbcomp/rightchannel/compressor/5/right/compressor/threshold", "/fbcomp/compressors/compressor6/thresh6"},
      { "/fbcomp/leftchannel/compressor/6/left/compressor/threshold", "/fbcomp/compressors/compressor7/thresh7"},
      { "/fbcomp/rightchannel/compressor/6/right/compressor/threshold", "/fbcomp/compressors/compressor7/thresh7"},
      { "/fbcomp/leftchannel/compressor/7/left/compressor/threshold", "/fbcomp/compressors/compressor8/thresh8"},
      { "/fbcomp/rightchannel/compressor/7/right/compressor/threshold", "/fbcomp/compressors/compressor8/thresh8"},
      { "/fbcomp/leftchannel/compressor/8/left/compressor/threshold", "/fbcomp/compressors/compressor9/thresh9"},
      { "/fbcomp/rightchannel/compressor/8/right/compressor/threshold", "/fbcomp/compressors/compressor9/thresh9"},
      { "/fbcomp/leftchannel/compressor/9/left/compressor/threshold", "/fbcomp/compressors/compressor10/thresh10"},
      { "/fbcomp/rightchannel/compressor/9/right/compressor/threshold", "/fbcomp/compressors/compressor10/thresh10"},
      { "/fbcomp/leftchannel/compressor/0/left/compressor/attack", "/fbcomp/compressors/compressor1/attack1"},
      { "/fbcomp/rightchannel/compressor/0/right/compressor/attack", "/fbcomp/compressors/compressor1/attack1"},
      { "/fbcomp/leftchannel/compressor/1/left/compressor/attack", "/fbcomp/compressors/compressor2/attack2"},
      { "/fbcomp/rightchannel/compressor/1/right/compressor/attack", "/fbcomp/compressors/compressor2/attack2"},
      { "/fbcomp/leftchannel/compressor/2/left/compressor/attack", "/fbcomp/compressors/compressor3/attack3"},
      { "/fbcomp/rightchannel/compressor/2/right/compressor/attack", "/fbcomp/compressors/compressor3/attack3"},
      { "/fbcomp/leftchannel/compressor/3/left/compressor/attack", "/fbcomp/compressors/compressor4/attack4"},
      { "/fbcomp/rightchannel/compressor/3/right/compressor/attack", "/fbcomp/compressors/compressor4/attack4"},
      { "/fbcomp/leftchannel/compressor/4/left/compressor/attack", "/fbcomp/compressors/compressor5/attack5"},
      { "/fbcomp/rightchannel/compressor/4/right/compressor/attack", "/fbcomp/compressors/compressor5/attack5"},
      { "/fbcomp/leftchannel/compressor/5/left/compressor/attack", "/fbcomp/compressors/compressor6/attack6"},
      { "/fbcomp/rightchannel/compressor/5/right/compressor/attack", "/fbcomp/compressors/compressor6/attack6"},
      { "/fbcomp/leftchannel/compressor/6/left/compressor/attack", "/fbcomp/compressors/compressor7/attack7"},
      { "/fbcomp/rightchannel/compressor/6/right/compressor/attack", "/fbcomp/compressors/compressor7/attack7"},
      { "/fbcomp/leftchannel/compressor/7/left/compressor/attack", "/fbcomp/compressors/compressor8/attack8"},
      { "/fbcomp/rightchannel/compressor/7/right/compressor/attack", "/fbcomp/compressors/compressor8/attack8"},
      { "/fbcomp/leftchannel/compressor/8/left/compressor/attack", "/fbcomp/compressors/compressor9/attack9"},
      { "/fbcomp/rightchannel/compressor/8/right/compressor/attack", "/fbcomp/compressors/compressor9/attack9"},
      { "/fbcomp/leftchannel/compressor/9/left/compressor/attack", "/fbcomp/compressors/compressor10/attack10"},
      { "/fbcomp/rightchannel/compressor/9/right/compressor/attack", "/fbcomp/compressors/compressor10/attack10"},
      { "/fbcomp/leftchannel/compressor/0/left/compressor/ratio", "/fbcomp/compressors/compressor1/ratio1"},
      { "/fbcomp/rightchannel/compressor/0/right/compressor/ratio", "/fbcomp/compressors/compressor1/ratio1"},
      { "/fbcomp/leftchannel/compressor/1/left/compressor/ratio", "/fbcomp/compressors/compressor2/ratio2"},
      { "/fbcomp/rightchannel/compressor/1/right/compressor/ratio", "/fbcomp/compressors/compressor2/ratio2"},
      { "/fbcomp/leftchannel/compressor/2/left/compressor/ratio", "/fbcomp/compressors/compressor3/ratio3"},
      { "/fbcomp/rightchannel/compressor/2/right/compressor/ratio", "/fbcomp/compressors/compressor3/ratio3"},
      { "/fbcomp/leftchannel/compressor/3/left/compressor/ratio", "/fbcomp/compressors/compressor4/ratio4"},
      { "/fbcomp/rightchannel/compressor/3/right/compressor/ratio", "/fbcomp/compressors/compressor4/ratio4"},
      { "/fbcomp/leftchannel/compressor/4/left/compressor/ratio", "/fbcomp/compressors/compressor5/ratio5"},
      { "/fbcomp/rightchannel/compressor/4/right/compressor/ratio", "/fbcomp/compressors/compressor5/ratio5"},
      { "/fbcomp/leftchannel/compressor/5/left/compressor/ratio", "/fbcomp/compressors/compressor6/ratio6"},
      { "/fbcomp/rightchannel/compressor/5/right/compressor/ratio", "/fbcomp/compressors/compressor6/ratio6"},
      { "/fbcomp/leftchannel/compressor/6/left/compressor/ratio", "/fbcomp/compressors/compressor7/ratio7"},
      { "/fbcomp/rightchannel/compressor/6/right/compressor/ratio", "/fbcomp/compressors/compressor7/ratio7"},
      { "/fbcomp/leftchannel/compressor/7/left/compressor/ratio", "/fbcomp/compressors/compressor8/ratio8"},
      { "/fbcomp/rightchannel/compressor/7/right/compressor/ratio", "/fbcomp/compressors/compressor8/ratio8"},
      { "/fbcomp/leftchannel/compressor/8/left/compressor/ratio", "/fbcomp/compressors/compressor9/ratio9"},
      { "/fbcomp/rightchannel/compressor/8/right/compressor/ratio", "/fbcomp/compressors/compressor9/ratio9"},
      { "/fbcomp/leftchannel/compressor/9/left/compressor/ratio", "/fbcomp/compressors/compressor10/ratio10"},
      { "/fbcomp/rightchannel/compressor/9/right/compressor/ratio", "/fbcomp/compressors/compressor10/ratio10"},
      { "/fbcomp/leftchannel/compressor/0/left/compressor/release", "/fbcomp/compressors/compressor1/release1"},
      { "/fbcomp/rightchannel/compressor/0/right/compressor/release", "/fbcomp/compressors/compressor1/release1"},
      { "/fbcomp/leftchannel/compressor/1/left/compressor/release", "/fbcomp/compressors/compressor2/release2"},
      { "/fbcomp/rightchannel/compressor/1/right/compressor/release", "/fbcomp/compressors/compressor2/release2"},
      { "/fbcomp/leftchannel/compressor/2/left/compressor/release", "/fbcomp/compressors/compressor3/release3"},
      { "/fbcomp/rightchannel/compressor/2/right/compressor/release", "/fbcomp/compressors/compressor3/release3"},
      { "/fbcomp/leftchannel/compressor/3/left/compressor/release", "/fbcomp/compressors/compressor4/release4"},
      { "/fbcomp/rightchannel/compressor/3/right/compressor/release", "/fbcomp/compressors/compressor4/release4"},
      { "/fbcomp/leftchannel/compressor/4/left/compressor/release", "/fbcomp/compressors/compressor5/release5"},
      { "/fbcomp/rightchannel/compressor/4/right/compressor/release", "/fbcomp/compressors/compressor5/release5"},
      { "/fbcomp/leftchannel/compressor/5/left/compressor/release", "/fbcomp/compressors/compressor6/release6"},
      { "/fbcomp/rightchannel/compressor/5/right/compressor/release", "/fbcomp/compressors/compressor6/release6"},
      { "/fbcomp/leftchannel/compressor/6/left/compressor/release", "/fbcomp/compressors/compressor7/release7"},
      { "/fbcomp/rightchannel/compressor/6/right/compressor/release", "/fbcomp/compressors/compressor7/release7"},
      { "/fbcomp/leftchannel/compressor/7/left/compressor/release", "/fbcomp/compressors/compressor8/release8"},
      { "/fbcomp/rightchannel/compressor/7/right/compressor/release", "/fbcomp/compressors/compressor8/release8"},
      { "/fbcomp/leftchannel/compressor/8/left/compressor/release", "/fbcomp/compressors/compressor9/release9"},
      { "/fbcomp/rightchannel/compressor/8/right/compressor/release", "/fbcomp/compressors/compressor9/release9"},
      { "/fbcomp/leftchannel/compressor/9/left/compressor/release", "/fbcomp/compressors/compressor10/release10"},
      { "/fbcomp/rightchannel/compressor/9/right/compressor/release", "/fbcomp/compressors/compressor10/release10"},
      { "/fbcomp/leftchannel/gain/0/left/band/gain", "/fbcomp/gain/filterbank/freq1"},
      { "/fbcomp/rightchannel/gain/0/right/band/gain", "/fbcomp/gain/filterbank/freq1"},
      { "/fbcomp/leftchannel/gain/1/left/band/gain", "/fbcomp/gain/filterbank/freq2"},
      { "/fbcomp/rightchannel/gain/1/right/band/gain", "/fbcomp/gain/filterbank/freq2"},
      { "/fbcomp/leftchannel/gain/2/left/band/gain", "/fbcomp/gain/filterbank/freq3"},
      { "/fbcomp/rightchannel/gain/2/right/band/gain", "/fbcomp/gain/filterbank/freq3"},
      { "/fbcomp/leftchannel/gain/3/left/band/gain", "/fbcomp/gain/filterbank/freq4"},
      { "/fbcomp/rightchannel/gain/3/right/band/gain", "/fbcomp/gain/filterbank/freq4"},
      { "/fbcomp/leftchannel/gain/4/left/band/gain", "/fbcomp/gain/filterbank/freq5"},
      { "/fbcomp/rightchannel/gain/4/right/band/gain", "/fbcomp/gain/filterbank/freq5"},
      { "/fbcomp/leftchannel/gain/5/left/band/gain", "/fbcomp/gain/filterbank/freq6"},
      { "/fbcomp/rightchannel/gain/5/right/band/gain", "/fbcomp/gain/filterbank/freq6"},
      { "/fbcomp/leftchannel/gain/6/left/band/gain", "/fbcomp/gain/filterbank/freq7"},
      { "/fbcomp/rightchannel/gain/6/right/band/gain", "/fbcomp/gain/filterbank/freq7"},
      { "/fbcomp/leftchannel/gain/7/left/band/gain", "/fbcomp/gain/filterbank/freq8"},
      { "/fbcomp/rightchannel/gain/7/right/band/gain", "/fbcomp/gain/filterbank/freq8"},
      { "/fbcomp/leftchannel/gain/8/left/band/gain", "/fbcomp/gain/filterbank/freq9"},
      { "/fbcomp/rightchannel/gain/8/right/band/gain", "/fbcomp/gain/filterbank/freq9"},
      { "/fbcomp/leftchannel/gain/9/left/band/gain", "/fbcomp/gain/filterbank/freq10"},
      { "/fbcomp/rightchannel/gain/9/right/band/gain", "/fbcomp/gain/filterbank/freq10"},
      { "/fbcomp/leftchannel/outputlimiter/left/outputlimiter/attack", "/fbcomp/outputlimiter/attack"},
      { "/fbcomp/rightchannel/outputlimiter/right/outputlimiter/attack", "/fbcomp/outputlimiter/attack"},
      { "/fbcomp/leftchannel/outputlimiter/left/outputlimiter/ratio", "/fbcomp/outputlimiter/ratio"},
      { "/fbcomp/rightchannel/outputlimiter/right/outputlimiter/ratio", "/fbcomp/outputlimiter/ratio"},
      { "/fbcomp/leftchannel/outputlimiter/left/outputlimiter/release", "/fbcomp/outputlimiter/release"},
      { "/fbcomp/rightchannel/outputlimiter/right/outputlimiter/release", "/fbcomp/outputlimiter/release"},
      { "/fbcomp/leftchannel/outputlimiter/left/outputlimiter/threshold", "/fbcomp/outputlimiter/thresh"},
      { "/fbcomp/rightchannel/outputlimiter/right/outputlimiter/threshold", "/fbcomp/outputlimiter/thresh"},
      { "/fbcomp/leftchannel/scaler", "/fbcomp/gain/filterbank/scaler"},
      { "/fbcomp/rightchannel/scaler", "/fbcomp/gain/filterbank/scaler"}
    };

    /// <summary>
    /// Inverse map for the left channel only. Right-channel names come from the same entry with
    /// "left" replaced by "right": compressor1/thresh1 gives
    /// /fbcomp/rightchannel/compressor/0/right/compressor/threshold. UpdateCurrentConfiguration
    /// also uses its keys as the set of accepted mono names.
    /// </summary>
    public Dictionary<string, string> mono_to_stereo_left_parameters =
      new Dictionary<string, string>(){
      { "/fbcomp/gain/filterbank/inputgain", "/fbcomp/leftchannel/input/gain/left"},
      { "/fbcomp/outputgain", "/fbcomp/leftchannel/output/gain/left"},
      { "/fbcomp/compressors/compressor1/thresh1" ,"/fbcomp/leftchannel/compressor/0/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor2/thresh2", "/fbcomp/leftchannel/compressor/1/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor3/thresh3", "/fbcomp/leftchannel/compressor/2/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor4/thresh4", "/fbcomp/leftchannel/compressor/3/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor5/thresh5", "/fbcomp/leftchannel/compressor/4/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor6/thresh6", "/fbcomp/leftchannel/compressor/5/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor7/thresh7", "/fbcomp/leftchannel/compressor/6/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor8/thresh8", "/fbcomp/leftchannel/compressor/7/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor9/thresh9", "/fbcomp/leftchannel/compressor/8/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor10/thresh10", "/fbcomp/leftchannel/compressor/9/left/compressor/threshold"},
      { "/fbcomp/compressors/compressor1/attack1", "/fbcomp/leftchannel/compressor/0/left/compressor/attack"},
      { "/fbcomp/compressors/compressor2/attack2", "/fbcomp/leftchannel/compressor/1/left/compressor/attack"},
      { "/fbcomp/compressors/compressor3/attack3", "/fbcomp/leftchannel/compressor/2/left/compressor/attack"},
      { "/fbcomp/compressors/compressor4/attack4", "/fbcomp/leftchannel/compressor/3/left/compressor/attack"},
      { "/fbcomp/compressors/compressor5/attack5", "/fbcomp/leftchannel/compressor/4/left/compressor/attack"},
      { "/fbcomp/compressors/compressor6/attack6", "/fbcomp/leftchannel/compressor/5/left/compressor/attack"},
      { "/fbcomp/compressors/compressor7/attack7", "/fbcomp/leftchannel/compressor/6/left/compressor/attack"},
      { "/fbcomp/compressors/compressor8/attack8", "/fbcomp/leftchannel/compressor/7/left/compressor/attack"},
      { "/fbcomp/compressors/compressor9/attack9", "/fbcomp/leftchannel/compressor/8/left/compressor/attack"},
      { "/fbcomp/compressors/compressor10/attack10", "/fbcomp/leftchannel/compressor/9/left/compressor/attack"},
      { "/fbcomp/compressors/compressor1/ratio1", "/fbcomp/leftchannel/compressor/0/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor2/ratio2", "/fbcomp/leftchannel/compressor/1/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor3/ratio3", "/fbcomp/leftchannel/compressor/2/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor4/ratio4", "/fbcomp/leftchannel/compressor/3/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor5/ratio5", "/fbcomp/leftchannel/compressor/4/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor6/ratio6", "/fbcomp/leftchannel/compressor/5/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor7/ratio7", "/fbcomp/leftchannel/compressor/6/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor8/ratio8", "/fbcomp/leftchannel/compressor/7/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor9/ratio9", "/fbcomp/leftchannel/compressor/8/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor10/ratio10", "/fbcomp/leftchannel/compressor/9/left/compressor/ratio"},
      { "/fbcomp/compressors/compressor1/release1", "/fbcomp/leftchannel/compressor/0/left/compressor/release"},
      { "/fbcomp/compressors/compressor2/release2", "/fbcomp/leftchannel/compressor/1/left/compressor/release"},
      { "/fbcomp/compressors/compressor3/release3", "/fbcomp/leftchannel/compressor/2/left/compressor/release"},
      { "/fbcomp/compressors/compressor4/release4", "/fbcomp/leftchannel/compressor/3/left/compressor/release"},
      { "/fbcomp/compressors/compressor5/release5", "/fbcomp/leftchannel/compressor/4/left/compressor/release"},
      { "/fbcomp/compressors/compressor6/release6", "/fbcomp/leftchannel/compressor/5/left/compressor/release"},
      { "/fbcomp/compressors/compressor7/release7", "/fbcomp/leftchannel/compressor/6/left/compressor/release"},
      { "/fbcomp/compressors/compressor8/release8", "/fbcomp/leftchannel/compressor/7/left/compressor/release"},
      { "/fbcomp/compressors/compressor9/release9", "/fbcomp/leftchannel/compressor/8/left/compressor/release"},
      { "/fbcomp/compressors/compressor10/release10", "/fbcomp/leftchannel/compressor/9/left/compressor/release"},
      { "/fbcomp/gain/filterbank/freq1", "/fbcomp/leftchannel/gain/0/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq2", "/fbcomp/leftchannel/gain/1/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq3", "/fbcomp/leftchannel/gain/2/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq4", "/fbcomp/leftchannel/gain/3/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq5", "/fbcomp/leftchannel/gain/4/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq6", "/fbcomp/leftchannel/gain/5/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq7", "/fbcomp/leftchannel/gain/6/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq8", "/fbcomp/leftchannel/gain/7/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq9", "/fbcomp/leftchannel/gain/8/left/band/gain"},
      { "/fbcomp/gain/filterbank/freq10", "/fbcomp/leftchannel/gain/9/left/band/gain"},
      { "/fbcomp/outputlimiter/attack", "/fbcomp/leftchannel/outputlimiter/left/outputlimiter/attack"},
      { "/fbcomp/outputlimiter/ratio", "/fbcomp/leftchannel/outputlimiter/left/outputlimiter/ratio"},
      { "/fbcomp/outputlimiter/release", "/fbcomp/leftchannel/outputlimiter/left/outputlimiter/release"},
      { "/fbcomp/outputlimiter/thresh", "/fbcomp/leftchannel/outputlimiter/left/outputlimiter/threshold"},
      { "/fbcomp/gain/filterbank/scaler", "/fbcomp/leftchannel/scaler"}
    };

    /// <summary>
    /// Fallback profile in server naming, with dashes and a "gains-" prefix. It holds only shared
    /// keys, so every value lands on both channels; each compressor gets ratio 4, threshold -16,
    /// attack 0.001 and release 0.1.
    /// </summary>
    private JObject defaultParams = JObject.FromObject(
      new Dictionary<string, double>(){
      { "compressors-compressor1-attack1", 0.001 },
      { "compressors-compressor1-ratio1", 4 },
      { "compressors-compressor1-release1", 0.1 },
      { "compressors-compressor1-thresh1", -16 },
      { "compressors-compressor10-attack10", 0.001 },
      { "compressors-compressor10-ratio10", 4 },
      { "compressors-compressor10-release10", 0.1 },
      { "compressors-compressor10-thresh10", -16 },
      { "compressors-compressor2-attack2", 0.001 },
      { "compressors-compressor2-ratio2", 4 },
      { "compressors-compressor2-release2", 0.1 },
      { "compressors-compressor2-thresh2", -16 },
      { "compressors-compressor3-attack3", 0.001 },
      { "compressors-compressor3-ratio3", 4 },
      { "compressors-compressor3-release3", 0.1 },
      { "compressors-compressor3-thresh3", -16 },
      { "compressors-compressor4-attack4", 0.001 },
      { "compressors-compressor4-ratio4", 4 },
      { "compressors-compressor4-release4", 0.1 },
      { "compressors-compressor4-thresh4", -16 },
      { "compressors-compressor5-attack5", 0.001 },
      { "compressors-compressor5-ratio5", 4 },
      { "compressors-compressor5-release5", 0.1 },
      { "compressors-compressor5-thresh5", -16 },
      { "compressors-compressor6-attack6", 0.001 },
      { "compressors-compressor6-ratio6", 4 },
      { "compressors-compressor6-release6", 0.1 },
      { "compressors-compressor6-thresh6", -16 },
      { "compressors-compressor7-attack7", 0.001 },
      { "compressors-compressor7-ratio7", 4 },
      { "compressors-compressor7-release7", 0.1 },
      { "compressors-compressor7-thresh7", -16 },
      { "compressors-compressor8-attack8", 0.001 },
      { "compressors-compressor8-ratio8", 4 },
      { "compressors-compressor8-release8", 0.1 },
      { "compressors-compressor8-thresh8", -16 },
      { "compressors-compressor9-attack9", 0.001 },
      { "compressors-compressor9-ratio9", 4 },
      { "compressors-compressor9-release9", 0.1 },
      { "compressors-compressor9-thresh9", -16 },
      { "gains-filterbank-freq1", 20 },
      { "gains-filterbank-freq10", 20 },
      { "gains-filterbank-freq2", 20 },
      { "gains-filterbank-freq3", 20 },
      { "gains-filterbank-freq4", 20 },
      { "gains-filterbank-freq5", 20 },
      { "gains-filterbank-freq6", 20 },
      { "gains-filterbank-freq7", 20 },
      { "gains-filterbank-freq8", 20 },
      { "gains-filterbank-freq9", 20 },
      { "gains-filterbank-inputgain", -10.5 },
      { "gains-filterbank-scaler", 0.58 },
      { "outputgain", 0 },
      { "outputlimiter-attack", 0.0001 },
      { "outputlimiter-ratio", 6 },
      { "outputlimiter-release", 0.1 },
      { "outputlimiter-thresh", -12 }
    });

    /// <summary>
    /// Turns a slash path into a server key. "/fbcomp/gain/filterbank/freq1" loses its prefix,
    /// becomes "gain-filterbank-freq1", then "gains-filterbank-freq1". Per-channel names skip the
    /// gains rename, so "/fbcomp/leftchannel/gain/0/left/band/gain" becomes
    /// "leftchannel-gain-0-left-band-gain". "/fbcomp/outputgain" becomes "outputgain", since no
    /// dash follows its "gain".
    /// </summary>
    private static string ModifyDspNametoHpsName(string name)
    {
      string modified_name = name.Replace("/fbcomp/", "");
      modified_name = modified_name.Replace('/', '-');
      if (!name.Contains("channel"))
      {
        modified_name = modified_name.Replace("gain-", "gains-");
      }
      return modified_name;
    }

    /// <summary>
    /// Inverse of ModifyDspNametoHpsName. "gains-filterbank-inputgain" becomes
    /// "/fbcomp/gains/filterbank/inputgain" and then "/fbcomp/gain/filterbank/inputgain";
    /// per-channel keys only get the prefix and slashes.
    /// </summary>
    private static string ModifyHpsNametoDspName(string name)
    {
      string modified_name = "/fbcomp/" + name.Replace('-', '/');
      if (!name.Contains("channel") && modified_name.Contains("/gains/"))
      {
        modified_name = modified_name.Replace("/gains/", "/gain/");
      }
      return modified_name;
    }

    /// <summary>
    /// Rebuilds the whole configuration from the selected profile, or from defaultParams when none
    /// is selected. If not one key is recognised, it returns false and changes nothing; otherwise
    /// it swaps the new configuration in and fires the callbacks.
    /// </summary>
    private bool UpdateCurrentConfiguration()
    {
      ConfigurationStereo config = new ConfigurationStereo();
      JObject obj =
        currentDspParameters == null ?
        defaultParams : (JObject)currentDspParameters.Parameters;
      bool alteredConfig = false;
      foreach (var p in obj)
      {
        string name = p.Key;
        // Value<float> converts the JSON value; a non-numeric value throws before any state has
        // changed.
        var value = p.Value.Value<float>();
        string modified_name = ModifyHpsNametoDspName(name);
        // A per-channel key is stored under its shared mono name:
        // "leftchannel-compressor-0-left-compressor-threshold" goes onto channel 0 as
        // /fbcomp/compressors/compressor1/thresh1. Keys without a mapping are skipped and do not
        // count toward alteredConfig.
        if (name.Contains("leftchannel"))
        {
          if (!stereo_to_mono_parameters.ContainsKey(modified_name)) continue;
          config.AddParameterLeft(new Parameter(
            0,
            stereo_to_mono_parameters[modified_name],
            value));
        }
        else if (name.Contains("rightchannel"))
        {
          if (!stereo_to_mono_parameters.ContainsKey(modified_name)) continue;
          config.AddParameterRight(new Parameter(
            1,
            stereo_to_mono_parameters[modified_name],
            value));
        }
        else
        {
          // A shared key goes onto both channels under its own name; the left map serves here only
          // as the list of known mono names.
          if (!mono_to_stereo_left_parameters.ContainsKey(modified_name)) continue;
          config.AddParameterLeft(new Parameter(
            0,
            modified_name,
            value));
          config.AddParameterRight(new Parameter(
            1,
            modified_name,
            value));
        }
        alteredConfig = true;
      }
      // Leaving the old configuration in place lets SetCurrentDsp detect an unusable profile and
      // fall back.
      if (alteredConfig == false) return false;

      // The write lock belongs to the configuration being replaced, so the swap waits for readers
      // holding that object's lock.
      var wlock = current_configuration.parametersLock;
      wlock.EnterWriteLock();
      current_configuration = config;
      // The enabled flag comes from dsp_enabled, never from the profile.
      current_configuration.enabled = dsp_enabled;
      wlock.ExitWriteLock();

      if (applyConfiguration != null)
      {        
        logger.Debug("UpdateCurrentConfiguration on APO with dspEnabled: " + 
          current_configuration.enabled);
        applyConfiguration(current_configuration);
      }
      logger.Debug("UpdateCurrentConfiguration Sliders with parameters: " +
        currentDspParameters?.Name);
      UpdateSliders?.Invoke(current_configuration);      
      return true;
    }

    /// <summary>
    /// Applies a batch of edits to the live configuration in place. The callback gets a new
    /// configuration holding only these parameters, with the enabled flag copied over, and
    /// UpdateSliders is not called.
    /// </summary>
    public void UpdateParameters(List<Parameter> parameters)
    {
      ConfigurationStereo config = new ConfigurationStereo();
      config.enabled = current_configuration.enabled;
      foreach (Parameter p in parameters)
      {
        current_configuration.AddParameter(p.channel, p);
        config.AddParameter(p.channel, p);
      }

      if (applyConfiguration != null)
      {
        applyConfiguration(config);
      }
    }

    /// <summary>
    /// Writes one value into the live configuration and pushes the whole configuration, not just
    /// the change.
    /// </summary>
    public void UpdateParameter(int channel, string name, float value)
    {
      current_configuration.AddParameter(channel, new Parameter(channel, name, value));
      
      if (applyConfiguration != null)
      {
        applyConfiguration(current_configuration);
      }
    }

    #endregion

    #region HPS client

    /// <summary>
    /// Only profiles whose ProcessingAlgorithmId is "fb_comp_stereo" are returned, the same id
    /// UploadDspParameters gives new profiles.
    /// </summary>
    public List<GenericDspParameters> GetGenericDspParameters()
    {
      return dspParameters.Where(p =>
        p.ProcessingAlgorithmId.Equals("fb_comp_stereo")).ToList();
    }

    public GenericDspParameters GetCurrentDspParameters() { 
      return currentDspParameters;
    }

    /// <summary>
    /// Selects a profile and rebuilds from it. If none of its keys is recognised, it falls back to
    /// defaultParams and returns false; passing null selects the defaults and returns true.
    /// </summary>
    public bool SetCurrentDsp(GenericDspParameters dsp_parameters)
    {
      currentDspParameters = dsp_parameters;
      if (UpdateCurrentConfiguration()) return true;

      currentDspParameters = null;
      UpdateCurrentConfiguration();
      return false;
    }

    /// <summary>
    /// Online means the probe address could be opened; nothing is read from the stream, and any
    /// exception counts as offline.
    /// </summary>
    public static bool HaveInternet()
    {
      try
      {
        using (WebClient client = new WebClient())
        using (client.OpenRead(AddressSettings.ConnectivityProbe))
        {
          return true;
        }
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Fetches the profile list, and a non-empty result is also cached, encrypted, for offline use.
    /// An empty or missing result falls back to the cache only when the probe fails and the last
    /// saved login is under 72 hours old.
    /// </summary>
    public void LoadDspParameters()
    {
      logger.Debug("LoadDspParameters");

      dspParameters = hps_client.GetDspParametersList(true);
      if (dspParameters == null || dspParameters.Count == 0)
      {
        if (HaveInternet() == false)
        {
          var lastLogin = getSavedLoginTime();
          // The saved login time is midnight of the login day (see saveLoginTime). Counting from a
          // Monday login, 23:00 Wednesday is 71 hours, so the cache is used; 01:00 Thursday is 73
          // hours, so it is not.
          if (DateTime.Now - lastLogin < TimeSpan.FromHours(72))
          {
            logger.Debug("Check saved DSP parameters");
            // A missing cache becomes an empty list, which then reaches the error branch below.
            dspParameters = restoreDSPParameters() ?? new List<GenericDspParameters>();
          }
          else
          {
            // 72h have passed
            logger.Debug("Login time in offline mode is expired (72 hours)");
          }
        }

        // dspParameters is left empty; the current selection and configuration are not touched.
        if (dspParameters == null || dspParameters.Count == 0)
        {
          // Returns without touching the cache, so an older offline copy stays intact.
          logger.Error("No DSP parameters for user: " + GetCurrentUser());
          return;
        }
      }
      else
      {
        saveDSPParameters(dspParameters);
      }
    }

    /// <summary>
    /// Password credentials take precedence over a token, though the save methods keep only one of
    /// them. The internet check runs first, and its failure result is returned unchanged. A
    /// successful login records the time that starts the 72-hour offline window.
    /// </summary>
    public ActionResult LoginWithSavedCreds()
    {
      NetworkCredential credential = getSavedCredentials();
      string fbCredential = getSavedFbToken();
      if (credential != null || fbCredential != null)
      {
        var internetResult = ActionResult.VerifyInternetConnection("log in");
        if (!internetResult.Success) return internetResult;
        if (credential != null)
        {
          var login_result = hps_client.Login(credential.UserName, credential.Password, null);
          if (login_result.Success)
          {
            saveLoginTime();
          }
          return login_result;
        }
        else
        { // FB login
          var fb_result = hps_client.Login(null, null, fbCredential);
          if (fb_result.Success)
          {
            saveLoginTime();
          }
          return fb_result;
        }
      }
      else
      {
        // Nothing saved: a failure result with two empty strings.
        return new ActionResult(false, "", "");
      }
    }

    /// <summary>
    /// A non-null fbToken selects token login. On success the login used is saved, which discards
    /// the other kind. The login time is not recorded here; only LoginWithSavedCreds writes it.
    /// </summary>
    public ActionResult Login(string user, string password, string fbToken)
    {
      ActionResult login_result = hps_client.Login(user, password, fbToken);
      if (login_result.Success)
      {
        if (fbToken != null)
        {
          saveFbToken(fbToken);
        }
        else
        {
          NetworkCredential credential = new NetworkCredential(user, password);
          saveCredentials(credential);
        }
      }
      return login_result;
    }

    /// <summary>
    /// A failed subscription check returns before any profiles are loaded.
    /// </summary>
    public bool VerifySubscription(bool loadDsp)
    {
      bool status = hps_client.CheckSubscription();
      if (status == false) return false;
      if (loadDsp)
      {        
        LoadDspParameters();
      }
      return true;
    }

    /// <summary>
    /// Returns true without doing anything when the state is unchanged. Otherwise it flips the flag
    /// and rebuilds, so the new enabled value reaches the callback. A false return means the
    /// rebuild found no known keys, and the flag stays flipped anyway.
    /// </summary>
    public bool SwitchDspProcessing(bool state = true)
    {
      if (dsp_enabled == state) return true;
      dsp_enabled = state;
      return UpdateCurrentConfiguration();
    }

    public User GetCurrentUser()
    {
      return hps_client.GetCurrentUser();
    }

    /// <summary>
    /// Deletes the selected profile; the selection itself is not cleared.
    /// </summary>
    public ActionResult DeleteCurrentProfile()
    {
      if (currentDspParameters != null)
      {
        return RemoveDspParameters(currentDspParameters);
      }
      else
      {
        return new ActionResult(
           false,
           "Oops",
           "None of parameters were selected for delete.");
      }
    }

    /// <summary>
    /// The list is reloaded after the server call whether or not removal succeeded, and the
    /// server's result is returned.
    /// </summary>
    public ActionResult RemoveDspParameters(GenericDspParameters dsp_parameters)
    {
      var result = hps_client.RemoveDspParameters(dsp_parameters);
      LoadDspParameters();
      return result;
    }

    /// <summary>
    /// Saves the live configuration as a new profile under name, copying type, optimisation id and
    /// the parameter object from the selected profile. Returns null when no profile is selected.
    /// </summary>
    public DspParameters UploadDspParameters(string name)
    {
      if (currentDspParameters == null)
      {
        return null;
      }
      // The algorithm id is fixed to fb_comp_stereo, so GetGenericDspParameters lists the new
      // profile.
      GenericDspParameters model = new GenericDspParameters(
         currentDspParameters.Type,
         "fb_comp_stereo",
         currentDspParameters.OptimizationAlgorithmId,
         name,
         currentDspParameters.Parameters);
      JObject paramList = new JObject();
      // Copying
      Dictionary<string, Parameter> newConfig = new Dictionary<string, Parameter>();

      // Every live mono name must be a key of mono_to_stereo_left_parameters, or the indexer
      // throws KeyNotFoundException. The finally block releases the lock in that case too.
      current_configuration.parametersLock.EnterUpgradeableReadLock();
      try
      {
        foreach (var entry in current_configuration.ParametersLeft)
        {
          var newName = mono_to_stereo_left_parameters[entry.Key];
          // A copy carries the server name, so the live configuration keeps its mono names.
          newConfig.Add(newName, new Parameter(entry.Value.channel, newName, entry.Value.value));
        }
        foreach (var entry in current_configuration.ParametersRight)
        {
          // Right names reuse the left entry with "left" replaced: /fbcomp/outputgain gives
          // /fbcomp/leftchannel/output/gain/left, then /fbcomp/rightchannel/output/gain/right.
          var newName = mono_to_stereo_left_parameters[entry.Key].Replace("left", "right");
          newConfig.Add(newName, new Parameter(entry.Value.channel, newName, entry.Value.value));
        }
      }
      finally
      {
        current_configuration.parametersLock.ExitUpgradeableReadLock();
      }

      // Updating
      foreach (var p in newConfig)
      {
        // Turns the stereo path into a server key, e.g. leftchannel-output-gain-left. The check
        // against the copied parameters only logs, and unmatched keys are still uploaded.
        string hps_name = ModifyDspNametoHpsName(p.Value.name);
        paramList.Add(hps_name, new JValue(p.Value.value));
        if (!((JObject)model.Parameters).ContainsKey(hps_name))
          logger.Debug("Error, can not find parametsr " + hps_name);
        else
          logger.Debug("Success, parameter name " + hps_name + " exists in original paramaters.");
      }

      // The parameter object is replaced outright, so keys of the selected profile that are absent
      // from the live configuration are dropped.
      model.Parameters = paramList;

      // change optimization algorithm to manual
      if (model.OptimizationAlgorithmId == "sc_initial_defaults")
      {
        // A profile derived from initial defaults is relabelled as manual; other optimisation ids
        // are kept.
        model.OptimizationAlgorithmId = "sc_manual";
      }

      // The list is reloaded after saving so the new profile appears; currentDspParameters still
      // refers to the profile selected before.
      var result = hps_client.SaveDspParameters(model);
      LoadDspParameters();
      return result;
    }

    #endregion

  }
}
