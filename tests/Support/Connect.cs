using System.Net.Sockets;
using DeviceStandIn;
using NModbus;
using Xunit;

// The serial tests time their replies in hundreds of milliseconds: one test at a time keeps them on time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Support
{
    public static class Connect
    {
        /// <summary>A device stand-in on a free port and a TCP master connected to it.</summary>
        public static (Device device, IModbusMaster master) Tcp()
        {
            Device device = new Device();
            int port = device.StartTcp();
            return (device, new ModbusFactory().CreateMaster(new TcpClient("127.0.0.1", port)));
        }

        /// <summary>The one connection mode message that reached the device: function 100 at 0xFFFC carrying "QualaNo".</summary>
        public static void AssertConnectionMode(Device device, byte slave)
        {
            RegisterWrite mode = Assert.Single(device.Writes, w => w.Function == 100);
            Assert.Equal((slave, (ushort)0xFFFC), (mode.Slave, mode.Address));
            Assert.Equal(new ushort[] { 0x5175, 0x616C, 0x614E, 0x6F00 }, mode.Values);
        }
    }
}
