namespace DLATest.Properties
{
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager("DLATest.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The CorFlags tool, written to the temp folder to restart in 32-bit mode.
        /// </summary>
        internal static byte[] CorFlags
        {
            get { return (byte[])ResourceManager.GetObject("CorFlags"); }
        }
    }
}
