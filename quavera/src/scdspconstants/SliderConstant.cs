using System.Collections.Generic;

namespace scdspconstants
{
    /// <summary>
    /// The DSP range [min; max] that a slider's 0..100 maps onto, for each mono parameter a slider
    /// moves.
    /// </summary>
    public class SliderConstant
    {
        private readonly float min;
        private readonly float max;

        public SliderConstant(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float GetMin()
        {
            return min;
        }

        public float GetMax()
        {
            return max;
        }

        /// <summary>
        /// The built-in defaults land on the profile's initial slider levels: inputgain -10.5 on
        /// Comfort 86, outputgain 0 on Boost 50, each threshold -16 on Fullness 73 and each band gain
        /// 20 on 20.
        /// </summary>
        public static Dictionary<string, SliderConstant> GetAllSliders()
        {
            var sliders = new Dictionary<string, SliderConstant>
            {
                { "/fbcomp/gain/filterbank/inputgain", new SliderConstant(-75, 0) },
                { "/fbcomp/outputgain", new SliderConstant(-20, 20) },
            };
            for (int i = 1; i <= 10; i++)
            {
                sliders.Add($"/fbcomp/compressors/compressor{i}/thresh{i}", new SliderConstant(-60, 0));
                sliders.Add($"/fbcomp/gain/filterbank/freq{i}", new SliderConstant(0, 100));
            }
            return sliders;
        }
    }
}
