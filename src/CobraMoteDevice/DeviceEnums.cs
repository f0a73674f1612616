namespace CobraMote.CobraMoteDevice
{
    /// <summary>
    /// Amplifier models; Generic is any device that is not one of them.
    /// </summary>
    public enum DeviceModel
    {
        Generic,
        SP1,
        SP2L,
        SP2H,
        SP3
    }

    /// <summary>
    /// What the shared meter reads, selected by GPIO bits 9 and 8.
    /// </summary>
    public enum MuxMode
    {
        ChannelOneCurrent,
        ChannelTwoCurrent,
        ChannelThreeCurrent,
        Temperature
    }

    public enum NotificationType
    {
        Clip,
        Multiplexer
    }

    public enum DeviceState
    {
        Online,
        PresetSave,
        PresetLoad,
        FirmwareUpload
    }

    public enum StandbyMode
    {
        NoStandby,
        Channel1,
        Channel2,
        Channel3,
        All
    }

    /// <summary>
    /// The sources an amplifier or CobraNet output can be routed from; a router's Output is the
    /// index into these names.
    /// </summary>
    public enum DeviceInput
    {
        Dsp,
        Xlr,
        CobraNet1,
        CobraNet2,
        CobraNet3,
        CobraNet4,
        CobraNet5,
        CobraNet6,
        CobraNet7,
        CobraNet8
    }

    /// <summary>
    /// The sources the DSP input can be routed from; DspOutput's Output is the index into these
    /// names.
    /// </summary>
    public enum DspInput
    {
        Xlr,
        CobraNet1,
        CobraNet2,
        CobraNet3,
        CobraNet4,
        CobraNet5,
        CobraNet6,
        CobraNet7,
        CobraNet8,
        SineWave,
        PinkNoise
    }
}
