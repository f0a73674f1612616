/*
 * Names two sample rates, 48K and 96K; 48K is the enum's default value.
 */
namespace CobraMote.CobraNet
{
    public enum SampleRate
    {
        SampleRate48K,
        SampleRate96K
    }
}
