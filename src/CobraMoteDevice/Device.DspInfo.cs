/*
 * Holds one integer per DSP control. The field names are spelled exactly like the control names
 * listed by DeviceConstants.DspInformationList and ParametricEqList, which between them give 66
 * names with no overlap, one for each field here. Renaming a field or a list entry without the
 * other breaks that match by name.
 */
namespace CobraMote.CobraMoteDevice
{
    public class DeviceDspInfo
    {
        /// <summary>
        /// Fields are in alphabetical order, not the order of the control lists, so nothing here
        /// can rely on position.
        /// </summary>
        public int AmplifierOutput1_Out;
        public int AmplifierOutput2_Out;
        public int AmplifierOutput3_Out;
        public int CobraNetOutput1_Out;
        public int CobraNetOutput2_Out;
        public int CobraNetOutput3_Out;
        public int CobraNetOutput4_Out;
        public int CobraNetOutput5_Out;
        public int CobraNetOutput6_Out;
        public int CobraNetOutput7_Out;
        public int CobraNetOutput8_Out;
        public int Compressor_Attack;
        public int Compressor_Bypass;
        public int Compressor_Ratio;
        public int Compressor_Reduction;
        public int Compressor_Region;
        public int Compressor_Release;
        public int Compressor_SoftKnee;
        public int Compressor_Threshold;
        public int Delay_Delay1;
        public int DspGain_Clip;
        public int DspGain_Gain;
        public int DspOutput_Out;
        public int HighShelf_Amplitude;
        public int HighShelf_Gain;
        public int LowShelf_Amplitude;
        public int LowShelf_Gain;
        public int Monitor_Read;
        /// <summary>
        /// The four ParametricEQ fields per band come from ParametricEqList, not from the DSP list.
        /// </summary>
        public int ParametricEQ1_Amplitude;
        public int ParametricEQ1_Bandwidth;
        public int ParametricEQ1_Clip;
        public int ParametricEQ1_Gain;
        public int ParametricEQ2_Amplitude;
        public int ParametricEQ2_Bandwidth;
        public int ParametricEQ2_Clip;
        public int ParametricEQ2_Gain;
        public int ParametricEQ3_Amplitude;
        public int ParametricEQ3_Bandwidth;
        public int ParametricEQ3_Clip;
        public int ParametricEQ3_Gain;
        public int ParametricEQ4_Amplitude;
        public int ParametricEQ4_Bandwidth;
        public int ParametricEQ4_Clip;
        public int ParametricEQ4_Gain;
        public int ParametricEQ5_Amplitude;
        public int ParametricEQ5_Bandwidth;
        public int ParametricEQ5_Clip;
        public int ParametricEQ5_Gain;
        public int ParametricEQ6_Amplitude;
        public int ParametricEQ6_Bandwidth;
        public int ParametricEQ6_Clip;
        public int ParametricEQ6_Gain;
        public int ParametricEQ7_Amplitude;
        public int ParametricEQ7_Bandwidth;
        public int ParametricEQ7_Clip;
        public int ParametricEQ7_Gain;
        public int ParametricEQ8_Amplitude;
        public int ParametricEQ8_Bandwidth;
        public int ParametricEQ8_Clip;
        public int ParametricEQ8_Gain;
        public int PinkNoise_Gain;
        public int SineWave_Gain;
        public int SineWave_Omega;
        public int XlrGain_Clip;
        public int XlrGain_Gain;
        public int XlrOutput_Out;
    }
}
