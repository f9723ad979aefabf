using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using quavera;

namespace BrinoNex.Tests
{
    /// <summary>
    /// DspParametersService, ApoService and SliderController joined as SessionManager.Initialize
    /// joins them, with the APO server on a free loopback port.
    /// </summary>
    public sealed class DspWiring : IDisposable
    {
        public readonly DspParametersService Dsp;
        public readonly ApoService Apo;
        public readonly SliderController Sliders;
        public readonly int ApoPort;
        /// <summary>The last level each slider was shown at, by name and channel.</summary>
        public readonly Dictionary<string, int> Levels = new Dictionary<string, int>();

        public DspWiring()
        {
            // Binding to port 0 lets the OS choose a free loopback port; the listener is stopped
            // at once so ApoService can bind that number.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            ApoPort = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            Environment.SetEnvironmentVariable("BRINONEX_APO_PORT", ApoPort.ToString());

            Dsp = new DspParametersService();
            Apo = new ApoService();
            Apo.GetCurrentConfiguration = Dsp.GetCurrentConfiguration;
            Dsp.ApplyConfiguration = Apo.SetConfigurationForAll;
            Sliders = new SliderController()
            {
                UpdateConfigurationParameter = Dsp.UpdateParameter,
                UpdateConfigurationParameters = Dsp.UpdateParameters,
                SetComfortUiValue = (c, v) => Levels["Comfort" + c] = v,
                SetBoostUiValue = (c, v) => Levels["Boost" + c] = v,
                SetFullnessUiValue = (c, v) => Levels["Fullness" + c] = v,
                SetRichPinchedUiValue = (c, v) => Levels["RichPinched" + c] = v,
                SetVowelsUiValue = (c, v) => Levels["Vowels" + c] = v,
                SetConsonantsUiValue = (c, v) => Levels["Consonants" + c] = v,
                SetSharpMuffledUiValue = (c, v) => Levels["SharpMuffled" + c] = v,
            };
            // Set after the controller exists because the lambda calls Sliders; each new
            // configuration reaches the level recorders through SetConfiguration.
            Dsp.UpdateSliders = c => Sliders.SetConfiguration(c);
            // Starts each wiring without a signed-in user, whatever earlier tests left.
            Dsp.ClearHpsUserData();
        }

        public void Dispose()
        {
            // Logout(true) also drops saved credentials, so no test inherits them.
            Dsp.Logout(true);
            Apo.Stop();
            Environment.SetEnvironmentVariable("BRINONEX_APO_PORT", null);
        }
    }
}
