using System.Net.Sockets;
using DeviceStandIn;
using NModbus;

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
    }
}
