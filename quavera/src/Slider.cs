using System.Linq;
using ipc_client_server_csharp;
using scdspconstants;

namespace quavera
{
    /// <summary>
    /// Base for one slider bound to one channel. Value holds the last UI position (0..100), and
    /// relative moves are measured from it.
    /// </summary>
    internal abstract class Slider
    {
        // Why dont we merge these constants with the constants from MomentActor
        // at the two apporpriate locations in sc-dsp-constants:RtpGraph.cs?
        // Because those constants are PER WIDGET while these ones are GLOBAL.
        // Sharing would mean that all widets share the same value range which we do not must not want.
        public const int scroll_bar_minimum = 0;
        public const int scroll_bar_maximum = 100;

        public SetUiValueDelegate SetUiValue { get => setUiValue; set => setUiValue = value; }

        public int Channel { get => channel; set => channel = value; }
        public int Value { get => value; set => this.value = value; }
        public UpdateConfigurationParameterDelegate UpdateConfigurationParameter { get => updateConfigurationParameter; set => updateConfigurationParameter = value; }
        public UpdateConfigurationParametersDelegate UpdateConfigurationParameters { get => updateConfigurationParameters; set => updateConfigurationParameters = value; }

        private UpdateConfigurationParameterDelegate updateConfigurationParameter;
        private UpdateConfigurationParametersDelegate updateConfigurationParameters;
        private int channel;
        private int value;
        private SetUiValueDelegate setUiValue;

        abstract public void HandleUiValueChange(int new_value);

        abstract public void HandleConfigurationChange(ConfigurationStereo configuration);

        /// <summary>
        /// Map DSP value to UI slider value.
        /// </summary>
        /// <param name="value">DSP value that should be mapped to UI slider value.</param>
        /// <param name="slider_constant">Constants describing the relationship between DSP and UI value.</param>
        /// <returns></returns>
        public static int MapSliderRealValueToUiValue(float value, SliderConstant slider_constant)
        {
            // Linear inverse of MapSliderUiValueToRealValue. The cast truncates toward zero, so a
            // DSP value of -3.7 in a range [-10; 10] gives 31.5 and ends up as 31. Values outside
            // the range give UI values outside 0..100, and GetMax equal to GetMin divides by zero.
            return (int)((value - slider_constant.GetMin()) /
                (slider_constant.GetMax() - slider_constant.GetMin()) *
                (scroll_bar_maximum - scroll_bar_minimum) + scroll_bar_minimum);
        }

        /// <summary>
        /// Map UI value to DSP value.
        /// </summary>
        /// <param name="value">UI slider value that should be mapped to DSP value.</param>
        /// <param name="slider_constant">Constants describing the relationship between DSP and UI value.</param>
        /// <returns></returns>
        public static float MapSliderUiValueToRealValue(int value, SliderConstant slider_constant)
        {
            // For a range [-10; 10], UI value 25 gives 25/100*20 + -10 = -5. The float cast keeps
            // the division from being integer division.
            return (value - scroll_bar_minimum) /
                (float)(scroll_bar_maximum - scroll_bar_minimum) * (slider_constant.GetMax() - slider_constant.GetMin()) +
                slider_constant.GetMin();
        }
    }
}
