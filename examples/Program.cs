// Examples of the libraries, run against the device stand-in (stubs/DeviceStandIn):
//   dotnet run --project examples -- PART [host] [port]      (default: modbus 127.0.0.1 1502)
// One short part per library, chosen by the first argument.
using System;
using System.Net.Sockets;
using ModbusLib;
using NModbus;

namespace Examples
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string part = args.Length > 0 ? args[0] : "modbus";
            switch (part)
            {
                case "modbus": Modbus(args); break;
                default:
                    Console.Error.WriteLine("usage: Examples modbus [host] [port]");
                    return 2;
            }
            return 0;
        }

        /// <summary>A Modbus TCP master on host and port from the command line.</summary>
        private static IModbusMaster Tcp(string[] args)
        {
            string host = args.Length > 1 ? args[1] : "127.0.0.1";
            int port = args.Length > 2 ? int.Parse(args[2]) : 1502;
            return new ModbusFactory().CreateMaster(new TcpClient(host, port));
        }

        // 001 CS_Modbus: registers, word order, strings, code signature.
        private static void Modbus(string[] args)
        {
            using (IModbusMaster master = Tcp(args))
            {
                CS_Modbus modbus = new CS_Modbus(master, 1);
                Console.WriteLine("code signature: 0x" + modbus.GetCodeSignature().ToString("X8"));
                modbus.setFloat(100, 21.5f);
                Console.WriteLine("float at 100: " + modbus.getFloat(100) + " as " + string.Join(", ", modbus.ReadHoldingRegisters(100, 2)));
                modbus.WriteMultipleRegisters(200, modbus.StringToMBData("VA500"));
                Console.WriteLine("text at 200: " + modbus.MBDataToString(modbus.ReadHoldingRegisters(200, 3)));
            }
        }
    }
}
