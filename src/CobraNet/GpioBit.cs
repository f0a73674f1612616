namespace CobraMote.CobraNet
{
    /// <summary>
    /// Bit positions in the GPIO word; each value is the bit's index.
    /// </summary>
    public enum GpioBit
    {
        Bit0 = 0,
        Bit1 = 1,
        Bit2 = 2,
        Bit8 = 8,
        Bit9 = 9,
        Bit19 = 19,
        Bit20 = 20,
        Bit24 = 24,
        Bit28 = 28,
        Bit29 = 29,
        Bit30 = 30
    }
}
