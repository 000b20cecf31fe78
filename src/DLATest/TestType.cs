namespace DLATest
{
    /// <summary>
    /// The link a test checks. J1708 comes first: it shares its connector pins with CAN channel 3,
    /// and TestThread skips the default TestType once channel 3 found a speed.
    /// </summary>
    public enum TestType
    {
        J1708,
        CanAutoChannel1,
        CanAutoChannel2,
        CanAutoChannel3,
        PLC
    }
}
