namespace DLATest
{
    /// <summary>
    /// How the adapter is reached: device id 100 over USB, 200 wireless.
    /// </summary>
    public enum InterfaceType
    {
        USB,
        WiFi
    }
}
