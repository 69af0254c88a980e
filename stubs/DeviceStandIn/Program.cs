// Stand-in for the devices: command line of the Modbus slave in Device.cs.
//   DeviceStandIn --tcp 1502 [--rtu /path/to/pty] [--preset slave:address=v1,v2,...]... [--silence ms]
// Numbers are decimal or 0x-hex. Runs until it is stopped (Ctrl+C).
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Device device = new Device();
            int tcp = -1;
            string rtu = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--tcp": tcp = (int)Number(value); break;
                    case "--rtu": rtu = value; break;
                    case "--silence": device.ResetSilenceMs = (int)Number(value); break;
                    case "--preset":
                        string[] parts = value.Split(':', '=');
                        device.SetRegisters((byte)Number(parts[0]), (ushort)Number(parts[1]),
                            parts[2].Split(',').Select(v => (ushort)Number(v)).ToArray());
                        break;
                    default: return Usage();
                }
            }
            if (args.Length % 2 != 0 || (tcp < 0 && rtu == null))
                return Usage();
            if (tcp >= 0)
                Console.WriteLine("Modbus TCP on 127.0.0.1:" + device.StartTcp(tcp));
            if (rtu != null)
            {
                device.StartRtu(rtu);
                Console.WriteLine("Modbus RTU on " + rtu);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static uint Number(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return uint.Parse(text.Substring(2), NumberStyles.HexNumber);
            return uint.Parse(text);
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: DeviceStandIn --tcp PORT [--rtu DEVICE] [--preset SLAVE:ADDRESS=V1,V2,...]... [--silence MS]");
            return 2;
        }
    }
}
