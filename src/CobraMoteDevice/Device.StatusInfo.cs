/*
 * Holds one value per status control. The 31 integer fields match the 31 names in
 * DeviceConstants.StatusInformationList, and IPAddress is an extra field.
 */
namespace CobraMote.CobraMoteDevice
{
    /// <summary>
    /// Status fields named after the status-list controls, so they are mapped by name.
    /// </summary>
    public class DeviceStatusInfo
    {
        /// <summary>
        /// Field order is alphabetical and differs from the status list order.
        /// </summary>
        public int C1Compressor_Reduction;
        public int C1Compressor_Region;
        public int C2Compressor_Reduction;
        public int C2Compressor_Region;
        public int C3Compressor_Reduction;
        public int C3Compressor_Region;
        public int Compressor_Reduction;
        public int Compressor_Region;
        public int Delay_Clip1;
        public int DspGain_Clip;
        public int ExitCompressor_Reduction;
        public int ExitCompressor_Region;
        public int HighMeter_Level;
        public int HighShelf_Clip;
        /// <summary>
        /// The only string field, and the only field with no matching name in the status list.
        /// </summary>
        public string IPAddress;
        public int InputMeter_Level;
        public int LowMeter_Level;
        public int LowShelf_Clip;
        public int MidMeter_Level;
        public int Monitor_Read;
        public int MuxMeter_Level;
        public int ParametricEQ1_Clip;
        public int ParametricEQ2_Clip;
        public int ParametricEQ3_Clip;
        public int ParametricEQ4_Clip;
        public int ParametricEQ5_Clip;
        public int ParametricEQ6_Clip;
        public int ParametricEQ7_Clip;
        public int ParametricEQ8_Clip;
        public int ReceiverActive;
        public int TransmitterActive;
        public int XlrMeter_Level;
    }
}
