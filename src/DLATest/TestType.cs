namespace DLATest
{
    /// <summary>
    /// The link a test checks. J1708 shares its connector pins with CAN channel 3, so TestThread
    /// skips it once channel 3 found a speed.
    /// </summary>
    public enum TestType
    {
        CanAutoChannel1,
        CanAutoChannel2,
        CanAutoChannel3,
        J1708,
        PLC
    }
}
