/*
 * Builds fourteen AggregatedSlider objects, a left one (channel 0) and a right one (channel 1) for
 * each of seven sound controls, and routes all traffic to them. The constructor gives each slider
 * a fixed list of parameter paths. Write-only delegate properties copy the caller's callbacks into
 * the sliders. SetConfiguration hands one ConfigurationStereo to every slider, and each
 * Set...SliderValue method sends a UI move to the single slider picked by control and channel. The
 * controller has no fields for positions or configuration, so those live only in the sliders, and
 * delegates can be assigned only after construction because the setters write into sliders the
 * constructor creates.
 */
using System.Collections.Generic;
using ipc_client_server_csharp;
using scdspconstants;

namespace quavera
{
    /// <summary>
    /// Reports one changed parameter: channel 0 is left and 1 is right.
    /// </summary>
    public delegate void UpdateConfigurationParameterDelegate(int channel, string name, float value);
    /// <summary>
    /// Carries a whole batch of parameters in one call, as opposed to the per-parameter delegate
    /// above.
    /// </summary>
    public delegate void UpdateConfigurationParametersDelegate(List<Parameter> parameters);
    /// <summary>
    /// The int value has the same type as the new_value that the Set...SliderValue methods accept.
    /// </summary>
    public delegate void SetUiValueDelegate(int channel, int value);

    /// <summary>
    /// Owns a left (channel 0) and right (channel 1) AggregatedSlider for each sound control. It
    /// fans callbacks and configurations out to all of them.
    /// </summary>
    public class SliderController
    {
        /// <summary>
        /// Each left/right pair is built from identical path lists and differs only in channel and
        /// label. All fourteen fields are assigned in the constructor, so they are non-null
        /// whenever a setter or method runs.
        /// </summary>
        private AggregatedSlider comfort_left;
        private AggregatedSlider comfort_right;
        private AggregatedSlider boost_left;
        private AggregatedSlider boost_right;
        private AggregatedSlider fullness_left;
        private AggregatedSlider fullness_right;
        private AggregatedSlider rich_pinched_left;
        private AggregatedSlider rich_pinched_right;
        private AggregatedSlider vowels_left;
        private AggregatedSlider vowels_right;
        private AggregatedSlider consonants_left;
        private AggregatedSlider consonants_right;
        private AggregatedSlider sharp_muffled_left;
        private AggregatedSlider sharp_muffled_right;

        /// <summary>
        /// The setters only forward the delegate to the sliders, so each slider keeps its own
        /// reference. Setting this later replaces the delegate in every slider.
        /// </summary>
        public UpdateConfigurationParametersDelegate UpdateConfigurationParameters
        {
            // The same delegate instance is stored in all fourteen sliders one after another.
            // Assigning null is passed on to every slider as it is, because this setter does no
            // check.
            set
            {
                // When this delegate is set, the sliders stop using UpdateConfigurationParameter.
                comfort_left.UpdateConfigurationParameters = value;
                comfort_right.UpdateConfigurationParameters = value;
                boost_left.UpdateConfigurationParameters = value;
                boost_right.UpdateConfigurationParameters = value;
                fullness_left.UpdateConfigurationParameters = value;
                fullness_right.UpdateConfigurationParameters = value;
                rich_pinched_left.UpdateConfigurationParameters = value;
                rich_pinched_right.UpdateConfigurationParameters = value;
                vowels_left.UpdateConfigurationParameters = value;
                vowels_right.UpdateConfigurationParameters = value;
                consonants_left.UpdateConfigurationParameters = value;
                consonants_right.UpdateConfigurationParameters = value;
                sharp_muffled_left.UpdateConfigurationParameters = value;
                sharp_muffled_right.UpdateConfigurationParameters = value;
            }
        }

        /// <summary>
        /// Fans out the per-parameter callback the same way. The controller never invokes either
        /// callback itself; it only hands them to the sliders, so this and the batch delegate can
        /// both be assigned.
        /// </summary>
        public UpdateConfigurationParameterDelegate UpdateConfigurationParameter
        {
            set
            {
                comfort_left.UpdateConfigurationParameter = value;
                comfort_right.UpdateConfigurationParameter = value;
                boost_left.UpdateConfigurationParameter = value;
                boost_right.UpdateConfigurationParameter = value;
                fullness_left.UpdateConfigurationParameter = value;
                fullness_right.UpdateConfigurationParameter = value;
                rich_pinched_left.UpdateConfigurationParameter = value;
                rich_pinched_right.UpdateConfigurationParameter = value;
                vowels_left.UpdateConfigurationParameter = value;
                vowels_right.UpdateConfigurationParameter = value;
                consonants_left.UpdateConfigurationParameter = value;
                consonants_right.UpdateConfigurationParameter = value;
                sharp_muffled_left.UpdateConfigurationParameter = value;
                sharp_muffled_right.UpdateConfigurationParameter = value;
            }
        }
        /// <summary>
        /// One delegate serves both ears, and the channel argument tells them apart.
        /// </summary>
        public SetUiValueDelegate SetComfortUiValue { set { comfort_left.SetUiValue = value; comfort_right.SetUiValue = value; } }
        /// <summary>
        /// Same pattern as comfort: one assignment reaches both the left and right boost sliders.
        /// </summary>
        public SetUiValueDelegate SetBoostUiValue { set { boost_left.SetUiValue = value; boost_right.SetUiValue = value; } }
        public SetUiValueDelegate SetFullnessUiValue { set { fullness_left.SetUiValue = value; fullness_right.SetUiValue = value; } }

        /// <summary>
        /// Each of these UI setters touches only its own control's pair, so controls can be given
        /// different callbacks.
        /// </summary>
        public SetUiValueDelegate SetRichPinchedUiValue { set { rich_pinched_left.SetUiValue = value; rich_pinched_right.SetUiValue = value; } }
        public SetUiValueDelegate SetVowelsUiValue { set { vowels_left.SetUiValue = value; vowels_right.SetUiValue = value; } }
        public SetUiValueDelegate SetConsonantsUiValue { set { consonants_left.SetUiValue = value; consonants_right.SetUiValue = value; } }

        public SetUiValueDelegate SetSharpMuffledUiValue { set { sharp_muffled_left.SetUiValue = value; sharp_muffled_right.SetUiValue = value; } }

        static Dictionary<string, SliderConstant> sliders = SliderConstant.GetAllSliders();
        public SliderController()
        {
            // Every name has to be a key of SliderConstant.GetAllSliders(), or AggregatedSlider's
            // constructor throws. Left and right use the same names because each slider picks its
            // ear's store by channel.
            var comfort_left_names = new List<string>{
                "/fbcomp/gain/filterbank/inputgain",
            };
            // The names match the left list but are a separate List instance, so each slider
            // receives its own list rather than a shared one.
            var comfort_right_names = new List<string>{
                "/fbcomp/gain/filterbank/inputgain",
            };

            // Boost covers just the output gain, while comfort covers the filterbank input gain,
            // so the two controls never share a path.
            var boost_left_names = new List<string>{
                "/fbcomp/outputgain",
            };
            // Keep this list in step with the left one, since the constructor otherwise builds
            // both sliders identically.
            var boost_right_names = new List<string>{
                "/fbcomp/outputgain"
            };

            // The fullness average is mapped with the range of thresh1, so all ten thresholds need
            // the same range.
            var fullness_left_names = new List<string>{
                "/fbcomp/compressors/compressor1/thresh1",                
                "/fbcomp/compressors/compressor2/thresh2",                
                "/fbcomp/compressors/compressor3/thresh3",                
                "/fbcomp/compressors/compressor4/thresh4",                
                "/fbcomp/compressors/compressor5/thresh5",                
                "/fbcomp/compressors/compressor6/thresh6",                
                "/fbcomp/compressors/compressor7/thresh7",                
                "/fbcomp/compressors/compressor8/thresh8",                
                "/fbcomp/compressors/compressor9/thresh9",                
                "/fbcomp/compressors/compressor10/thresh10",                

            };
            // Mirrors the left list entry for entry and in the same order, compressor1 through
            // compressor10.
            var fullness_right_names = new List<string>{
                "/fbcomp/compressors/compressor1/thresh1",
                "/fbcomp/compressors/compressor2/thresh2",
                "/fbcomp/compressors/compressor3/thresh3",
                "/fbcomp/compressors/compressor4/thresh4",
                "/fbcomp/compressors/compressor5/thresh5",
                "/fbcomp/compressors/compressor6/thresh6",
                "/fbcomp/compressors/compressor7/thresh7",
                "/fbcomp/compressors/compressor8/thresh8",
                "/fbcomp/compressors/compressor9/thresh9",
                "/fbcomp/compressors/compressor10/thresh10",
            };

            // The filterbank bands are split across four controls with no overlap: freq1 here,
            // freq2 and freq3 for vowels, freq4 for consonants, and freq5 to freq10 for
            // sharp_muffled. Each band therefore belongs to exactly one control per ear.
            var rich_pinched_left_names = new List<string>{
                "/fbcomp/gain/filterbank/freq1",
            };
            var rich_pinched_right_names = new List<string>{
                "/fbcomp/gain/filterbank/freq1",
            };

            // Vowels is one of the multi-path controls, so one slider move concerns two bands.
            var vowels_left_names = new List<string>{
                "/fbcomp/gain/filterbank/freq2",
                "/fbcomp/gain/filterbank/freq3"
            };
            var vowels_right_names = new List<string>{
                "/fbcomp/gain/filterbank/freq2",
                "/fbcomp/gain/filterbank/freq3"
            };

            // Consonants, like rich_pinched, holds a single band.
            var consonants_left_names = new List<string>{
                "/fbcomp/gain/filterbank/freq4",
            };
            var consonants_right_names = new List<string>{
                "/fbcomp/gain/filterbank/freq4",
            };

            // The average over freq5..freq10 is mapped with freq5's range.
            var sharp_muffled_left_names = new List<string>{
                "/fbcomp/gain/filterbank/freq5",
                "/fbcomp/gain/filterbank/freq6",
                "/fbcomp/gain/filterbank/freq7",
                "/fbcomp/gain/filterbank/freq8",
                "/fbcomp/gain/filterbank/freq9",
                "/fbcomp/gain/filterbank/freq10"
            };
            // Must list the same six bands as the left list for the two ears to stay symmetrical.
            var sharp_muffled_right_names = new List<string>{
                "/fbcomp/gain/filterbank/freq5",
                "/fbcomp/gain/filterbank/freq6",
                "/fbcomp/gain/filterbank/freq7",
                "/fbcomp/gain/filterbank/freq8",
                "/fbcomp/gain/filterbank/freq9",
                "/fbcomp/gain/filterbank/freq10"
            };

            // The first argument is the channel: 0 selects ParametersLeft and 1 selects
            // ParametersRight.
            comfort_left = new AggregatedSlider(0, "comfort_left", comfort_left_names);
            // Each slider gets a distinct label, built from the control name plus the ear.
            comfort_right = new AggregatedSlider(1, "comfort_right", comfort_right_names);

            boost_left = new AggregatedSlider(0, "boost_left", boost_left_names);
            boost_right = new AggregatedSlider(1, "boost_right", boost_right_names);

            fullness_left = new AggregatedSlider(0, "fullness_left", fullness_left_names);
            fullness_right = new AggregatedSlider(1, "fullness_right", fullness_right_names);

            rich_pinched_left = new AggregatedSlider(0, "rich_pinched_left", rich_pinched_left_names);
            rich_pinched_right = new AggregatedSlider(1, "rich_pinched_right", rich_pinched_right_names);

            vowels_left = new AggregatedSlider(0, "vowels_left", vowels_left_names);
            vowels_right = new AggregatedSlider(1, "vowels_right", vowels_right_names);

            consonants_left = new AggregatedSlider(0, "consonants_left", consonants_left_names);
            consonants_right = new AggregatedSlider(1, "consonants_right", consonants_right_names);

            sharp_muffled_left = new AggregatedSlider(0, "sharp_muffled_left", sharp_muffled_left_names);
            sharp_muffled_right = new AggregatedSlider(1, "sharp_muffled_right", sharp_muffled_right_names);
        }

        /// <summary>
        /// Has to be called before slider moves take effect, because sliders ignore UI changes
        /// until they hold a configuration. It also pushes the resulting positions to the UI
        /// callbacks.
        /// </summary>
        public void SetConfiguration(ConfigurationStereo configuration)
        {
            // The same configuration instance goes to all fourteen sliders. The order is comfort,
            // boost, fullness, rich_pinched, vowels, consonants, then sharp_muffled, with left
            // before right within each control, so any callbacks the sliders raise follow that
            // order.
            comfort_left.HandleConfigurationChange(configuration);
            comfort_right.HandleConfigurationChange(configuration);

            boost_left.HandleConfigurationChange(configuration);
            boost_right.HandleConfigurationChange(configuration);

            fullness_left.HandleConfigurationChange(configuration);
            fullness_right.HandleConfigurationChange(configuration);

            rich_pinched_left.HandleConfigurationChange(configuration);
            rich_pinched_right.HandleConfigurationChange(configuration);

            vowels_left.HandleConfigurationChange(configuration);
            vowels_right.HandleConfigurationChange(configuration);

            consonants_left.HandleConfigurationChange(configuration);
            consonants_right.HandleConfigurationChange(configuration);

            sharp_muffled_left.HandleConfigurationChange(configuration);
            sharp_muffled_right.HandleConfigurationChange(configuration);
        }

        /// <summary>
        /// Channels other than 0 or 1 are ignored.
        /// </summary>
        public void SetComfortSliderValue(int channel, int new_value)
        {
            // For example, SetComfortSliderValue(1, 40) fails this test, passes the next one and
            // hands 40 to comfort_right only. The left slider is untouched, and new_value is
            // forwarded without any range check here.
            if (0 == channel)
            {
                comfort_left.HandleUiValueChange(new_value);
            }
            else if (1 == channel)
            {
                comfort_right.HandleUiValueChange(new_value);
            }
        }

        /// <summary>
        /// Routes the same way as comfort: 0 goes to boost_left and 1 goes to boost_right, and the
        /// value is passed through unchanged.
        /// </summary>
        public void SetBoostSliderValue(int channel, int new_value)
        {
            if (0 == channel)
            {
                boost_left.HandleUiValueChange(new_value);
            }
            else if (1 == channel)
            {
                boost_right.HandleUiValueChange(new_value);
            }
        }

        /// <summary>
        /// One call reaches the slider built over all ten compressor thresholds of that ear. How
        /// the value is spread across them is left to AggregatedSlider.
        /// </summary>
        public void SetFullnessSliderValue(int channel, int new_value)
        {
            if (0 == channel)
            {
                fullness_left.HandleUiValueChange(new_value);
            }
            else if (1 == channel)
            {
                fullness_right.HandleUiValueChange(new_value);
            }
        }

        /// <summary>
        /// Despite the shorter method name, this drives the rich_pinched pair, which holds only
        /// freq1.
        /// </summary>
        public void SetRichSliderValue(int channel, int new_value)
        {
            if (0 == channel)
            {
                rich_pinched_left.HandleUiValueChange(new_value);
            }
            else if (1 == channel)
            {
                rich_pinched_right.HandleUiValueChange(new_value);
            }
        }

        /// <summary>
        /// Applies a vowels slider move to the chosen ear.
        /// </summary>
        public void SetVowelsSliderValue(int channel, int new_value)
        {
            // Channel 2 or -1 falls through both tests, so the call does nothing and raises no
            // error.
            if (0 == channel)
            {
                vowels_left.HandleUiValueChange(new_value);
            }
            else if (1 == channel)
            {
                vowels_right.HandleUiValueChange(new_value);
            }
        }

        /// <summary>
        /// Drives the consonants pair, whose only path is freq4.
        /// </summary>
        public void SetConsonantsSliderValue(int channel, int new_value)
        {
            if (0 == channel)
            {
                consonants_left.HandleUiValueChange(new_value);
            }
            else if (1 == channel)
            {
                consonants_right.HandleUiValueChange(new_value);
            }
        }

        /// <summary>
        /// Drives the sharp_muffled pair, so a single move concerns the six bands freq5 to freq10
        /// of the chosen ear.
        /// </summary>
        public void SetSharpSliderValue(int channel, int new_value)
        {
            if (0 == channel)
            {
                sharp_muffled_left.HandleUiValueChange(new_value);
            }
            else if (1 == channel)
            {
                sharp_muffled_right.HandleUiValueChange(new_value);
            }
        }
    }
}
