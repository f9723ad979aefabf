/*
 * Drives several DSP parameters of one channel from a single UI slider. HandleConfigurationChange
 * must run first: it stores the stereo configuration and sets the slider position from the average
 * of the grouped parameter values. HandleUiValueChange then turns each UI step into a relative
 * change applied to every grouped parameter, clamps each result to its own range, and reports the
 * new values through the update delegates.
 */
using scdspconstants;
using ipc_client_server_csharp;
using System.Collections.Generic;
using System.Linq;
using System;

namespace quavera
{

    internal class AggregatedSlider : Slider
    {
        private readonly string slider_name;
        private readonly List<string> parameter_names;
        private readonly Dictionary<string, SliderConstant> constants;
        private ConfigurationStereo stored_configuration = null;

        public AggregatedSlider(int channel, string slider_name, List<string> dsp_parameters_names)
        {
            Channel = channel;
            this.slider_name = slider_name;
            parameter_names = dsp_parameters_names;
            // Throws if any name has no slider constant, and ToDictionary throws if a name is
            // listed twice.
            constants = parameter_names.ToDictionary(name => name, name => SliderConstant.GetAllSliders()[name]);
        }

        public override void HandleUiValueChange(int new_value)
        {
            // UI changes are ignored until a configuration has been received.
            if (stored_configuration == null)
            {
                return;
            }

            var delta_ui = new_value - Value;

            // Delta is a fraction of the UI range: moving from 40 to 50 gives 10 / 100 = 0.1.
            var delta = delta_ui /
                (float)(scroll_bar_maximum - scroll_bar_minimum);

            // The lock is held only while the left or right parameter dictionary is chosen for
            // channel 0 or 1.
            stored_configuration.parametersLock.EnterUpgradeableReadLock();
            Dictionary<string, Parameter> store = null;
            try
            {
                switch (Channel)
                {
                    case 0:
                        {
                            store = stored_configuration.ParametersLeft;
                            break;
                        }
                    case 1:
                        {
                            store = stored_configuration.ParametersRight;
                            break;
                        }
                    default:
                        {
                            // Any other channel returns here without updating Value.
                            return;
                        }
                }
            }
            finally
            {
                stored_configuration.parametersLock.ExitUpgradeableReadLock();
            }

            List<Parameter> slider_params = new List<Parameter>();
            foreach (var param_name in parameter_names)
            {
                var param = store[param_name];
                var const_value = constants[param_name];
                var value_before = param.value;

                // Map change to the configured range of delta and perform the change.                    
                var delta_range = (const_value.GetMax() - const_value.GetMin()) * delta;
                // The change is relative, so parameters with different values keep their offsets
                // until one of them reaches a bound.
                if (delta >= 0)
                {
                    // With range [-10, 10] and delta 0.1, delta_range is 2, so 9.5 becomes
                    // min(11.5, 10) = 10.
                    param.value = Math.Min(param.value + delta_range, const_value.GetMax());
                }
                else
                {
                    param.value = Math.Max(param.value + delta_range, const_value.GetMin());
                }

                slider_params.Add(param);

                Console.WriteLine("{0} {1} {2} {3}->{4} delta {5} in range [{6}; {7}]",
                    slider_name, Channel, param_name, value_before, param.value, delta, const_value.GetMin(), const_value.GetMax());

                // Single-parameter updates are sent only when no batch delegate is set, so each
                // change is reported once.
                if (UpdateConfigurationParameters == null && UpdateConfigurationParameter != null)
                {
                    // Provide the value to the function updating the control data structure to send it to the device.                        
                    UpdateConfigurationParameter.Invoke(Channel, param_name, param.value);
                }
            }
            UpdateConfigurationParameters?.Invoke(slider_params);

            // Storing the new position makes the next delta relative to this move.
            Value = new_value;
        }

        public override void HandleConfigurationChange(ConfigurationStereo configuration)
        {
            // The configuration is stored even when the channel is invalid, which enables later UI
            // changes.
            stored_configuration = configuration;
            stored_configuration.parametersLock.EnterUpgradeableReadLock();
            Dictionary<string, Parameter> store = null;
            try
            {
                switch (Channel)
                {
                    case 0:
                        {
                            store = stored_configuration.ParametersLeft;
                            break;
                        }
                    case 1:
                        {
                            store = stored_configuration.ParametersRight;
                            break;
                        }
                    default:
                        {
                            return;
                        }
                }
            }
            finally
            {
                stored_configuration.parametersLock.ExitUpgradeableReadLock();
            }

            // Average throws if none of the grouped names are in the store.
            float avrg = store
                .Where(x => parameter_names.Contains(x.Key))
                .Select(x => x.Value)
                .ToList()
                .Select(item => item.value)
                .Average();

            // Only the range of the first constant in the dictionary is used for the mapping: an
            // average of 0 in [-10, 10] gives (0 + 10) / 20 * 100 = 50.
            Value = MapSliderRealValueToUiValue(avrg, constants.Values.ToArray()[0]);

            if (SetUiValue != null)
            {
                Console.WriteLine("Set Slider {0} {1} {2} in range [{3}; {4}]",
                    slider_name, Channel, Value, scroll_bar_minimum, scroll_bar_maximum);
                SetUiValue.Invoke(Channel, Value);
            }
        }
    }
}
