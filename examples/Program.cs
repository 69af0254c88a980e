// Examples of the libraries, run against the device stand-in (stubs/DeviceStandIn):
//   dotnet run --project examples -- PART [host] [port]      (default: modbus 127.0.0.1 1502)
//   firmware and cmm500 take a file first, mbsw a serial device instead of host and port.
// One short part per library, chosen by the first argument.
using System;
using System.IO.Ports;
using System.Net.Sockets;
using FA450_ModBusLib;
using Firmware;
using MbSwtichAdpLib;
using ModbusLib;
using NModbus;
using TestBoards;
using VA_Common.Data;
using VA500_ModbusLib;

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
                case "fa450": Fa450(args); break;
                case "testboard": Board(args); break;
                case "firmware": Upload(args); break;
                case "mbsw": RelaySwitch(args); break;
                case "cmm500": Cmm500(args); break;
                case "va500": Va500(args); break;
                default:
                    Console.Error.WriteLine("usage: Examples modbus|fa450|testboard|va500 [host] [port]; firmware|cmm500 FILE [host] [port]; mbsw DEVICE");
                    return 2;
            }
            return 0;
        }

        /// <summary>A Modbus TCP master on host and port from the command line (args[at], args[at + 1]).</summary>
        private static IModbusMaster Tcp(string[] args, int at = 1)
        {
            string host = args.Length > at ? args[at] : "127.0.0.1";
            int port = args.Length > at + 1 ? int.Parse(args[at + 1]) : 1502;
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

        // 002 FA450_ModBus: identity and actual data of the sensor.
        private static void Fa450(string[] args)
        {
            using (IModbusMaster master = Tcp(args))
            {
                FA450_ModBus fa = new FA450_ModBus { MBMaster = master };
                Console.WriteLine("type: " + fa.getTypeName(fa.GetCodeSignature()) + ", part number " + fa.getPartNum()
                    + ", calibrated " + fa.getCalDate().ToString("yyyy-MM-dd"));
                ActualData data = fa.getActualData();
                Console.WriteLine("temperature " + data.Temp + " °C, humidity " + data.RelHum + " %RH, dew point " + data.DewPoint + " °Ctd");
            }
        }

        // 004 TestBoard: four channels on slave ids 0xF7 to 0xF4, sharing one master.
        private static void Board(string[] args)
        {
            using (IModbusMaster master = Tcp(args))
            {
                TestBoard board = new TestBoard();
                board.SetMBMaster(master);
                board.CH[0].PowerOn();
                board.CH[0].Mode_U();
                foreach (TestBoardChannel ch in board.CH)
                    Console.WriteLine("channel 0x" + ch.SlaveId.ToString("X2") + ": actual " + ch.getActual() + ", connection " + ch.TestConnection());
                board.CH[0].PowerOff();
            }
        }

        // 005 Firmware: a program file's header checked, then the file uploaded over Ethernet.
        private static void Upload(string[] args)
        {
            string file = args.Length > 1 ? args[1] : "examples/firmware-sample.bin";
            FirmwareUploadSettings settings = new FirmwareUploadSettings { HeaderOffset = 0xFC, ExternalFlashBlocksize = 4096 };
            ProgramFile program = new ProgramFile();
            program.Read(file, settings.HeaderOffset);
            Console.WriteLine(program.Header.ProjectName + " " + program.Header.CodeVersionString + ", code signature 0x"
                + program.Header.CodeSignature.ToString("X8") + ", packed " + program.Header.PackDateW.ToString("yyyy-MM-dd"));
            using (IModbusMaster master = Tcp(args, 2))
            {
                FirmwareUploadEthernet upload = new FirmwareUploadEthernet(new CS_Modbus(master, 1), settings);
                upload.ReportUploadProgress += p => Console.Write("\r" + p + " %");
                upload.ReportUpdateException += ex => Console.WriteLine(" " + ex.Message);
                upload.ReportUploadResult += ok => Console.WriteLine(ok ? " uploaded" : " upload failed");
                upload.Upload(file);
            }
        }

        // 006 MB-SW relay switch on a serial port: single relays, all relays as a bit mask, watchdog, versions.
        private static void RelaySwitch(string[] args)
        {
            using (SerialPort port = new SerialPort(args.Length > 1 ? args[1] : "/tmp/ttyA", MBSW_DEF.BAUD, MBSW_DEF.PARITY, MBSW_DEF.DATA_BITS, MBSW_DEF.STOP_BITS))
            {
                port.Open();
                MbSw sw = new MbSw(new ModbusFactory().CreateRtuMaster(port), (byte)E_MBID.ID143);
                sw.SetRelay(E_RELAY.K2, true);
                Console.WriteLine("K2 " + (sw.GetRelay(E_RELAY.K2) ? "on" : "off"));
                sw.SetRelays(MBSW_DEF.MSK_K1 | MBSW_DEF.MSK_K8);
                sw.SetWatchdog(5000);
                Console.WriteLine("relays 0x" + sw.GetRelays().ToString("X2") + ", watchdog " + sw.GetWatchdog() + " ms, software "
                    + sw.GetSwVersion() + ", hardware " + sw.GetHwVersion());
            }
        }

        // 009 CMM500 data: imported from JSON, packed into registers on the device and read back; lifetime data.
        private static void Cmm500(string[] args)
        {
            CMM500SpecificData data = new CMM500SpecificData();
            data.ImportFromJson(args.Length > 1 ? args[1] : "tests/Data/cmm500.json");
            ushort[] words = new ushort[72];
            data.ToModbus(ref words);
            using (IModbusMaster master = Tcp(args, 2))
            {
                CS_Modbus modbus = new CS_Modbus(master, 1);
                modbus.WriteMultipleRegisters(0, words);
                words = modbus.ReadHoldingRegisters(0, 72);
                CMM500SpecificData back = new CMM500SpecificData();
                back.FromModbus(ref words);
                Console.WriteLine("serial " + back.SerialNumber + ", supply " + back.ElectricSupply + " V");
                foreach (PressureCoefItem c in back.PressureCoefficients)
                    Console.WriteLine("pressure " + c.Name + ": " + c.C0 + ", " + c.C1 + ", " + c.C2 + ", " + c.C3);
                ushort[] life = modbus.ReadHoldingRegisters(100, 66);
                CMM500LifeTimeData lifeTime = new CMM500LifeTimeData();
                lifeTime.FromModbus(ref life);
                _LifeTimeDataItem_dP lt = lifeTime.dP_LifeTimeDataLongTime[0];
                Console.WriteLine("long-time record: " + lt.TimeStampStr + ", min " + lt.Min + ", max " + lt.Max);
            }
        }

        // 008 VA500_Modbus: type, serial, flow and temperature with their unit codes. The VA500 packs
        // 32-bit values high word first, so the word order is ABCD.
        private static void Va500(string[] args)
        {
            using (IModbusMaster master = Tcp(args))
            {
                VA500_Modbus va500 = new VA500_Modbus { MBMaster = master, WordOrder = eMbWordOrder.ABCD };
                SSensorSettings set = va500.getSensorSettings();
                Console.WriteLine("type: " + va500.getTypeName(va500.GetCodeSignature()));
                Console.WriteLine("serial: " + va500.getSerial());
                Console.WriteLine("flow: " + va500.getFlow() + " (unit " + set.UnitFlow + ")");
                Console.WriteLine("temperature: " + va500.getTemp() + " (unit " + set.UnitTemp + ")");
            }
        }
    }
}
