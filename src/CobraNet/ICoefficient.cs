namespace CobraMote.CobraNet
{
    /// <summary>
    /// A DSP coefficient as written to the device: its OID and raw fixed-point value.
    /// </summary>
    public interface ICoefficient
    {
        string Oid { get; }

        int RawValue { get; }
    }
}
