/*
 * Holds the parameters of one adapter and protocol test, plus the connection speed that is written
 * back after the test runs.
 */
namespace DLATest
{
    using System;

    public class TestInfo
    {
        public TestInfo(string adapterName, TestType testType, string protocol, string protocolFriendlyName, short deviceId, InterfaceType interfaceType, string interfaceName, TimeSpan trafficCheckDuration)
        {
            this.AdapterName = adapterName;
            this.TestType = testType;
            this.Protocol = protocol;
            this.ProtocolFriendlyName = protocolFriendlyName;
            this.DeviceId = deviceId;
            this.InterfaceType = interfaceType;
            this.Interface = interfaceName;
            this.TrafficCheckDuration = trafficCheckDuration;
            // Starts as "0", which TestThread treats as no CAN3 speed found, until RunTest stores
            // the shortened speed label.
            this.ConnectionSpeed = "0"; // detect
        }

        public string Protocol { get; private set; }

        public string ProtocolFriendlyName { get; private set; }

        public short DeviceId { get; private set; }

        public string Interface { get; private set; }

        public string AdapterName { get; private set; }

        /// <summary>
        /// Public setter because RunTest records its result on this same shared instance.
        /// </summary>
        public string ConnectionSpeed { get; set; }
        
        public TimeSpan TrafficCheckDuration { get; private set; }

        public TestType TestType { get; private set; }

        public InterfaceType InterfaceType { get; private set; }
    }
}
