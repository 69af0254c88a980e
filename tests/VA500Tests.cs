/*
 * Checks the VA500 Modbus wrapper against a simulated device, mostly over TCP and in some tests
 * over RTU through a pseudo-terminal pair. Each test seeds device registers, calls the wrapper,
 * and compares what comes back or what landed in the device's registers and write log. Reads use
 * word order ABCD, while secure writes are checked low word first through Secure. A value read
 * back after a secure write is therefore re-split with U before the wrapper reads it. Each test
 * opens its own device and master.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceStandIn;
using FA450_ModBusLib;
using ModbusLib;
using NModbus;
using Tests.Support;
using VA_Common.Data;
using VA500_ModbusLib;
using Xunit;
using SensorUpdate = VA500_ModbusLib.SensorUpdate;

namespace Tests
{
    public class VA500Tests
    {
        /// <summary>
        /// These are the values the lock calls write, and they read back as "LOCK" and "OPEN".
        /// </summary>
        private const uint LOCK = 0x4C4F434B, OPEN = 0x4F50454E;

        /// <summary>The VA500 packs 32-bit values high word first, so it runs with WordOrder ABCD.</summary>
        private static (Device, VA500_Modbus) Open()
        {
            var (device, master) = Connect.Tcp();
            return (device, new VA500_Modbus { MBMaster = master, WordOrder = eMbWordOrder.ABCD });
        }

        /// <summary>
        /// Splits each 32-bit value high word first, as ABCD reads it: 1234 becomes {0, 1234} and
        /// 0x10005 becomes {1, 5}.
        /// </summary>
        private static ushort[] U(params uint[] values) => values.SelectMany(v => new[] { (ushort)(v >> 16), (ushort)v }).ToArray();
        /// <summary>
        /// Takes each float's IEEE 754 bit pattern and splits it with U: 12.5f is 0x41480000, which
        /// gives {0x4148, 0}.
        /// </summary>
        private static ushort[] F(params float[] values) => U(values.Select(BitConverter.SingleToUInt32Bits).ToArray());

        /// <summary>Value of a secure write: low word first, whatever the word order.</summary>
        private static uint Secure(Device d, ushort address)
        {
            ushort[] r = d.GetRegisters(1, address, 2);
            // r[0] is the low word and r[1] the high word: {5678, 0} gives 5678.
            return (uint)(r[0] | r[1] << 16);
        }

        [Fact]
        public void Identity_TypePartNumberVariantDatesVersionsRunTime()
        {
            var (d, s) = Open();
            using (d)
            {
                s.setConnectionMode(1);
                Connect.AssertConnectionMode(d, 1);
                // Register 65000 holds the code signature that getTypeName maps to a name.
                d.SetRegisters(1, 65000, U(51000124));
                Assert.Equal("CMM500", s.getTypeName(s.GetCodeSignature()));
                Assert.Equal("VA500/VA520", s.getTypeName(11111114));
                Assert.Equal("unknown", s.getTypeName(12345678));

                d.SetRegisters(1, 12, U(1234));
                d.SetRegisters(1, 30, U(42));
                // The part number is read from register 12 and the variant from register 30, each
                // zero-padded to eight digits.
                Assert.Equal("00001234", s.getPartNum());
                Assert.Equal("00000042", s.getVariant());
                s.setPartNum("00005678");
                s.setVariant("77");
                // The strings are written as numbers through secure writes, so "77" arrives as 77.
                Assert.Equal(5678u, Secure(d, 0xEA78));
                Assert.Equal(77u, Secure(d, 0xEA8C));

                DateTime date = new DateTime(2024, 5, 6, 7, 8, 9);
                s.setCalDate(date);
                // The secure write is low word first, but getCalDate reads register 10 in ABCD
                // order, so the value is decoded with Secure and re-split with U before it is
                // copied.
                d.SetRegisters(1, 10, U(Secure(d, 0xEA74)));
                Assert.Equal(date, s.getCalDate());

                d.SetRegisters(1, 36, 1, 5);
                // Register 36 holds the major part and register 37 the minor part, shown with two
                // digits. "2.10" is written back as 0x2000A, with major 2 in the high word and
                // minor 10 in the low word.
                Assert.Equal("1.05", s.getOptionBoardHwVersion());
                s.setOptionBoardHwVersion("2.10");
                Assert.Equal(0x2000Au, Secure(d, 0xEA90));

                d.SetRegisters(1, 14, U(221950));
                // 221950 s is 2 × 86400 + 13 × 3600 + 39 × 60 + 10.
                Assert.Equal("2d 13h 39m 10s", s.getRTCount());
            }
        }

        [Fact]
        public void LiveValues_AndTheErrorCodeByPriority()
        {
            var (d, s) = Open();
            using (d)
            {
                d.SetRegisters(1, 1000, F(12.5f));
                d.SetRegisters(1, 1002, U(1234));
                d.SetRegisters(1, 1004, F(0.5f, 3.25f, 21.5f));
                d.SetRegisters(247, 0, F(12f));
                Assert.Equal(12.5f, s.getFlow());
                // Consumption adds the integer count at 1002 to the float fraction at 1004: 1234 +
                // 0.5.
                Assert.Equal(1234.5, s.getConsumption());
                // Velocity and temperature follow at 1006 and 1008.
                Assert.Equal(3.25f, s.getVelocity());
                Assert.Equal(21.5f, s.getTemp());
                // The current output is read from slave 247, register 0, not from slave 1.
                Assert.Equal(12f, s.getI4_20mA());

                // 0x100000 has no text, so its decimal value comes back.
                var codes = new Dictionary<uint, string> { [0] = "OK", [0x0003] = "Low Voltage", [0x0401] = "Device not calibrated",
                    [0x10000] = "Sensor Busy", [0x100000] = "1048576" };
                foreach (var code in codes)
                {
                    d.SetRegisters(1, 1018, U(code.Key));
                    Assert.Equal(code.Value, s.getErrorcode());
                    // Among these codes, only 0x10000 sets the busy state.
                    Assert.Equal(code.Key == 0x10000, s.getBusyState());
                }
            }
        }

        [Fact]
        public void UnitsAndProcessSettings_ComeBackThroughGetSensorSettings()
        {
            var (d, s) = Open();
            using (d)
            {
                s.setGasIndex(3);
                s.setGasSubType(1);
                s.setDiameterUnit(2);
                s.setFlowUnit(4);
                s.setVelocityUnit(5);
                s.setConsumptionUnit(6);
                s.setTemperatureUnit(7);
                s.setPressureUnit(8);
                s.setDiameter(52.5f);
                s.setRefTemp(20f);
                s.setRefPressure(1013.25f);
                s.setSysPressure(6f);
                s.setSetZeroPnt(0.1f);
                s.setZeroPointSet(1);
                s.setSetFltTime(0.5f);
                s.setSetAVTime(60);
                s.setHeatRating(2.5f);
                // The date is midnight ten days ahead, so the seconds until it fall between nine
                // and ten days.
                DateTime next = DateTime.Now.Date.AddDays(10);
                s.setNextCalDate(next);
                s.setTempOffset(0.3f);
                s.setUserPressureOffset(-1f);
                s.setSetFltType(2);
                s.setPressTypeRelAbs(true);
                s.setCondensateHeaterOnOff(false);
                // Register 0x1C supplies OptionBoard, which none of the setters here writes.
                d.SetRegisters(1, 0x1C, U(5));

                SSensorSettings st = s.getSensorSettings();
                // ZeroPointSet, AVTime and FilterType come back as the 1, 60 and 2 set above.
                Assert.Equal(new uint[] { 3, 1, 2, 4, 5, 6, 7, 8, 1, 60, 5, 2 }, new[] { st.GasIndex, st.GasSubType, st.UnitLength, st.UnitFlow,
                    st.UnitVel, st.UnitCons, st.UnitTemp, st.UnitPres, st.ZeroPointSet, st.AVTime, st.OptionBoard, st.FilterType });
                Assert.Equal(new[] { 52.5f, 20f, 1013.25f, 6f, 0.1f, 0.5f, 2.5f, 0.3f, -1f }, new[] { st.Diameter, st.RefTemp, st.RefPressure,
                    st.SysPressure, st.ZeroPnt, st.LP_RC, st.HeatRating, st.TempOffset, st.PressureOffsetUser });
                Assert.Equal(next, st.NextCalDate);
                Assert.True(st.PressureTypeRelAbs);
                Assert.False(st.CondensateHeaterOnOff);
                // The run-time target is the run time plus the seconds until the date.
                Assert.InRange(s.getU32(0x810), 9u * 86400, 10u * 86400);
            }
        }

        [Fact]
        public void GasAndCalibration_PointsConditionsParametersAndControl()
        {
            var (d, s) = Open();
            using (d)
            {
                s.setCalPnt(2, 7, 1.5f, 10f);
                // Six registers: gas index 2, point number 7, then the two floats high word first.
                Assert.Equal(new ushort[] { 2, 7 }.Concat(F(1.5f, 10f)), d.GetRegisters(1, 0xEE5E, 6));

                SCALCONDITIONS c = new SCALCONDITIONS { RefPressure = 1013.25f, RefTemp = 20, Diameter = 50, Pressure = 1000, Temperature = 21,
                    NoCalPoints = 1, PCBTemp = 30, MaxSpeed = 92.7f, CalType = 2, MinSpeed = 0.1f, CalMethodVerion = 4 };
                s.setCalCon(5, c);
                // The gas index comes first at 0xEE48, and the 22 condition registers follow from
                // 0xEE49.
                Assert.Equal(5, d.GetRegisters(1, 0xEE48, 1)[0]);
                // The device answers the conditions without the gas index in front.
                d.SetRegisters(1, 0xEE48, d.GetRegisters(1, 0xEE49, 22));
                Assert.Equal(c, s.GetCalConditions());

                // Points 1-20 are read at 0xEE5E, 21-40 at 0xEE60 (two registers on in the stand-in's memory).
                d.SetRegisters(1, 0xEE5E, F(Enumerable.Range(0, 42).Select(k => (float)k).ToArray()));
                List<SCalPoint> points = s.GetCalPnts(25);
                Assert.Equal(25, points.Count);
                // Point 20 is the twentieth float pair from 0xEE5E, floats 38 and 39.
                Assert.Equal(new SCalPoint(38, 39), points[19]);
                // Point 21 restarts at 0xEE60, two registers in, so it pairs floats 1 and 2; point
                // 25 lies four pairs further on, floats 9 and 10.
                Assert.Equal(new SCalPoint(1, 2), points[20]);
                Assert.Equal(new SCalPoint(9, 10), points[24]);
                // Asking for more than 40 points yields an empty list.
                Assert.Empty(s.GetCalPnts(41));

                SGasParameters g = new SGasParameters { RS = 1, Rho = 1.2f, Nusselt = 3, Faktor = 0.9f, Offset = 0.1f, HeatRating = 2, FCA = 1.1f, MediumType = 1 };
                s.setGasParameters(g);
                Assert.Equal(g, s.getGasParameters());

                d.SetRegisters(1, 0xEC54, F(1.25f));
                d.SetRegisters(1, 0xEC5C, U(LOCK));
                // LoadGas(5) gathers the value at 0xEC54, the lock word at 0xEC5C, and the gas
                // parameters, conditions and points set above.
                SCalGas gas = s.LoadGas(5);
                Assert.Equal(1.25f, gas.AmbCalVal);
                Assert.Equal("LOCK", gas.IsLocked);
                Assert.Equal(g, gas.GasParam);
                Assert.Equal(c, gas.CalConditions);
                // NoCalPoints is 1, so only one point is read: floats 0 and 1 from the fill at
                // 0xEE5E.
                Assert.Equal(new[] { new SCalPoint(0, 1) }, gas.CalPoints);

                SCtrSettings pid = new SCtrSettings { P = 1, I = 2, D = 3, dTH = 4 };
                s.setCtrSettings(pid);
                // P, I, D and dTH take one byte each, with P in the lowest byte: 0x04030201.
                Assert.Equal(0x04030201u, Secure(d, 0xEC60));
                // Read back high word first, as the device presents it.
                d.SetRegisters(1, 0xEC60, U(0x04030201));
                Assert.Equal(pid, s.getCtrSettings());
            }
        }

        [Fact]
        public void Locks_WriteLockOrOpenAndReportTheState()
        {
            var (d, s) = Open();
            using (d)
            {
                s.LockGas();
                s.UnLockDiameter();
                s.LockCounter();
                s.UnLockRef();
                // The addresses are gas 0xEC5C, diameter 0xEC64, counter 0xEC68 and reference
                // 0xEC6C.
                Assert.Equal(new[] { LOCK, OPEN, LOCK, OPEN }, new ushort[] { 0xEC5C, 0xEC64, 0xEC68, 0xEC6C }.Select(a => Secure(d, a)));

                d.SetRegisters(1, 0xEC5C, U(LOCK));
                Assert.Equal(("LOCK", true), (s.GetGasLockState(), s.IsGasLocked()));
                d.SetRegisters(1, 0xEC5C, U(OPEN));
                Assert.Equal(("OPEN", false), (s.GetGasLockState(), s.IsGasLocked()));
                // Any other value reads as unlocked.
                d.SetRegisters(1, 0xEC5C, U(0x12345678));
                Assert.False(s.IsGasLocked());

                d.SetRegisters(1, 0x1A, U(0x15));
                cLockState ls = s.GetLockState();
                // 0x15 is binary 10101: bits 0, 2 and 4 mark diameter, gas and reference pressure
                // as locked, while bits 1 and 3, consumption and reference temperature, stay
                // clear.
                Assert.Equal(new[] { true, false, true, false, true },
                    new[] { ls.DiameterLocked, ls.ConsumptionLocked, ls.GasLocked, ls.RefTempLocked, ls.RefPressureLocked });
            }
        }

        [Fact]
        public void Direction_LeftRightAndValues()
        {
            var (d, s) = Open();
            using (d)
            {
                s.SetDirectionLR(true);
                Assert.True(s.GetDirectionLR());
                s.SetDirectionLR(false);
                Assert.False(s.GetDirectionLR());
                d.SetRegisters(1, 0xF24E, F(-1f, 0.75f));
                Assert.Equal(-1f, s.GetDirection());
                Assert.Equal(0.75f, s.GetDirectionValue());
            }
        }

        [Fact]
        public void DisplayAndKeypad_PackedFlagsAndKeypadValues()
        {
            var (d, s) = Open();
            using (d)
            {
                // A timeout outside 1..240 becomes 60.
                s.setLCD_Rot_Dim_Tout(1, 0, 1, 0);
                // Rotate, dim and key lock fill bits 0 to 2 of the low byte (1 + 4 = 5), and the
                // timeout fills the high byte.
                Assert.Equal((60 << 8) | 5, d.GetRegisters(1, 2006, 1)[0]);
                Assert.Equal(new uint[] { 1, 0, 1, 60 }, new uint[] { s.getRotateLCD(), s.getDimLCD(), s.getKeyLock(), s.getToutLCD() });
                s.setLCD_Rot_Dim_Tout(0, 1, 0, 30);
                Assert.Equal(new uint[] { 0, 1, 0, 30 }, new uint[] { s.getRotateLCD(), s.getDimLCD(), s.getKeyLock(), s.getToutLCD() });
                s.setBlBrightness(80);
                Assert.Equal(80u, s.getBlBrightness());

                d.SetRegisters(1, 0xF246, U(100, 200, 0x10005, 4));
                // The third value 0x10005 gives LedDifLeft 5, so its high word is dropped.
                Assert.Equal(new KeyPadValues { LedRawLeft = 100, LedRawRight = 200, LedDifLeft = 5, LedDifRight = 4 }, s.getKeyPadValues());
                s.setKeyPadCalValues(0x01020304);
                Assert.Equal(0x01020304u, s.getKeyPadCalValues());
            }
        }

        /// <summary>The keypad window polls on a task with no pause while its buttons write on the UI thread.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Keypad_PolledWhileKeysAreSet_EveryReplyIsRight(bool serial)
        {
            // Runs once over TCP and once over RTU; for TCP the pty and serial port are null,
            // which using accepts.
            using (PtyPair pty = serial ? new PtyPair() : null)
            using (Device d = new Device())
            using (SerialPort port = serial ? Rtu.Open(pty, d) : null)
            {
                IModbusMaster master = serial ? new ModbusFactory().CreateRtuMaster(port)
                    : new ModbusFactory().CreateMaster(new TcpClient("127.0.0.1", d.StartTcp()));
                VA500_Modbus s = new VA500_Modbus { MBMaster = master, WordOrder = eMbWordOrder.ABCD };
                d.SetRegisters(1, 0xF246, U(100, 200, 0x10005, 4));
                KeyPadValues values = new KeyPadValues { LedRawLeft = 100, LedRawRight = 200, LedDifLeft = 5, LedDifRight = 4 };
                // Counts the polls whose reply matches, and all 100 must match while the loop
                // below writes and reads through the same master.
                Task<int> poll = Task.Run(() => Enumerable.Range(0, 100).Count(i => s.getKeyPadValues().Equals(values)));
                for (uint k = 1; k <= 50; k++)
                {
                    s.setKeyPadCalValues(k);
                    // Each calibration value read back must be the one just written, not a keypad
                    // reply.
                    Assert.Equal(k, s.getKeyPadCalValues());
                }
                Assert.Equal(100, await poll);
            }
        }

        [Fact]
        public void Ethernet_AddressesHostNameAndMacBothWays()
        {
            var (d, s) = Open();
            using (d)
            {
                s.SetIpAddress(0xC0A80102);
                s.SetMask(0xFFFFFF00);
                Assert.Equal(0xC0A80102u, s.GetIpAddress());
                Assert.Equal(0xFFFFFF00u, s.GetMask());
                s.SetHostName("va500-1");
                Assert.Equal("va500-1", s.GetHostName());

                // The MAC is read as two 32-bit values from 0xC82 and written back through secure
                // writes at 0xEA94 and 0xEA98.
                d.SetRegisters(1, 0xC82, U(0x00112233, 0x44550000));
                uint[] mac = s.GetMac();
                Assert.Equal(new uint[] { 0x00112233, 0x44550000 }, mac);
                s.SetMac(mac);
                Assert.Equal(mac, new uint[] { Secure(d, 0xEA94), Secure(d, 0xEA98) });
            }
        }

        [Fact]
        public void FieldBuses_MBusProfibusAndRs485()
        {
            var (d, s) = Open();
            using (d)
            {
                s.SetMBusSet(new MBusDat { PrimAdr = 5, Id = "1234ABCD", Medium = 7, Baudrate = 3, Mfc = "ABC", Units_as_String = true });
                Assert.Equal(new object[] { (byte)5, "1234ABCD", (byte)7, (byte)3, "ABC" },
                    new object[] { s.GetMBusPrimaryAddress(), s.GetMBusID(), s.GetMBusMedium(), s.GetMBusBaudrate(), s.GetMBusMFC() });
                s.SetMBusPrimaryAddress(9);
                s.SetMBusID("00C0FFEE");
                s.SetMBusMedium(2);
                s.SetMBusBaudrate(1);
                s.SetMBusMFC("XYZ");
                MBusDat m = s.GetMBusSet();
                Assert.Equal(new object[] { (byte)9, "00C0FFEE", (byte)2, (byte)1, "XYZ", true },
                    new object[] { m.PrimAdr, m.Id, m.Medium, m.Baudrate, m.Mfc, m.Units_as_String });
                // Value lists round-trip, and the count read back equals the number written.
                s.SetMBusValSet(new List<MBusVal> { new MBusVal(1, 2), new MBusVal(3, 4) });
                Assert.Equal(new[] { new MBusVal(1, 2), new MBusVal(3, 4) }, s.GetMBusValSet());
                Assert.Equal(2, s.getNumOfMBusValues());

                s.SetProfiSet(new ProfiDat { StatAddr = 12 });
                Assert.Equal(12, s.GetProfiSet().StatAddr);
                s.SetProfiValSet(new List<ProfiVal> { new ProfiVal(5, 6) });
                Assert.Equal(new[] { new ProfiVal(5, 6) }, s.GetProfiValSet());

                s.setRs485(new Rs485Setting { ID = 3, Baud = 5, Par = 2, Stop = 1, WordOrder = 0xCDAB, Term = 1 });
                // The settings occupy registers 2000 to 2005 in field order.
                Assert.Equal(new ushort[] { 3, 5, 2, 1, 0xCDAB, 1 }, d.GetRegisters(1, 2000, 6));
                // Overwrites everything but the ID with out-of-range baud, parity, stop and
                // terminator values; these read back as 7, 3, 1 and 0, while the word order passes
                // through as written.
                d.SetRegisters(1, 2001, 0xFF, 0xFF, 0xFF, 0xABCD, 0xFE);
                Rs485Setting r = s.getRs485();
                Assert.Equal(new object[] { (byte)3, (byte)7, (byte)3, (byte)1, (ushort)0xABCD, (byte)0 },
                    new object[] { r.ID, r.Baud, r.Par, r.Stop, r.WordOrder, r.Term });
            }
        }

        [Fact]
        public void Analog4_20mA_SettingsAndCalibration()
        {
            var (d, s) = Open();
            using (d)
            {
                mA4_20 a = new mA4_20 { IError = 1 };
                a.CH1.value = 1; a.CH1.Unit = 2; a.CH1.ManRange = 1; a.CH1.Scale_4mA = -5; a.CH1.Scale_20mA = 100;
                a.CH2.value = 3; a.CH2.Unit = 4; a.CH2.Scale_20mA = 50;
                // nCh is the device's: written by nobody, read after IError.
                d.SetRegisters(1, 0x898 + 22, U(2));
                s.set4_20mASettings(a);
                // nCh is set only so that the comparison includes the value read from the device.
                a.nCh = 2;
                Assert.Equal(a, s.get4_20mASettings());

                s.Set4_20mA_CalValue(2, 4.01f, 19.98f);
                // One register holds the channel, followed by both floats.
                Assert.Equal(new ushort[] { 2 }.Concat(F(4.01f, 19.98f)), d.GetRegisters(1, 0xEE7E, 5));
                // Channels 0 and 1 read the first pair, 2 and above the second.
                d.SetRegisters(1, 0xEE7E, F(4.1f, 20.1f, 3.9f, 19.9f));
                // Channel 1 reads the first pair at 0xEE7E, and channel 2 reads the second pair at
                // 0xEE82.
                Assert.Equal(new S4_20mACal { Cal4mA = 4.1f, Cal20mA = 20.1f }, s.Get4_20mA_CalValue(1));
                Assert.Equal(new S4_20mACal { Cal4mA = 3.9f, Cal20mA = 19.9f }, s.Get4_20mA_CalValue(2));
                s.set4_20mA_CalSetPointLower(4.2f);
                Assert.Equal(4.2f, s.Get4_20mA_CalSetPointLower());
            }
        }

        [Fact]
        public void Relays_SettingsRoundTrip()
        {
            var (d, s) = Open();
            using (d)
            {
                SRelaisSettings r = new SRelaisSettings { RelayMode = 2, UnitPuls = 3, PulsValue = 0.5f, PlsPol = 1, UnitAlarm = 4, AlmValue = 80, Hyst = 2.5f, Lim = 1 };
                s.setRelaisSettings(r);
                // RelayMode and UnitPuls are written as 32-bit values high word first, {0, 2} and
                // {0, 3}, followed by PulsValue at 0x824.
                Assert.Equal(new ushort[] { 0, 2, 0, 3 }.Concat(F(0.5f)), d.GetRegisters(1, 0x820, 6));
                Assert.Equal(r, s.getRelaisSettings());
            }
        }

        [Fact]
        public void Service_FactoryModeQuitAndPassword()
        {
            var (d, s) = Open();
            using (d)
            {
                d.SetRegisters(1, 0, U(12345));
                s.setFactoryMode();
                // setFactoryMode copies the 32-bit value at register 0 into a secure write at
                // 64444.
                Assert.Equal(12345u, Secure(d, 64444));
                s.quitFactoryMode();
                // 0xFBBC is 64444 again; quitting writes the bitwise complement of the same value.
                Assert.Equal(~12345u, Secure(d, 0xFBBC));
                s.SetPassword("abcdef");
                // The first four characters are packed with the first character in the lowest
                // byte.
                Assert.Equal(0x64636261u, Secure(d, 0xEA9C));
                Assert.Throws<ArgumentException>(() => s.SetPassword("abc"));
            }
        }

        [Fact]
        public void Cmm500_SpecificAndLifeTimeData()
        {
            var (d, s) = Open();
            using (d)
            {
                CMM500SpecificData spec = new CMM500SpecificData { SerialNumber = 4711, ElectricSupply = 24f };
                spec.PressureCoefficients[2].C1 = 1.5f;
                // The specific data spans 72 registers in both directions.
                ushort[] data = new ushort[72];
                spec.ToModbus(ref data);
                s.StoreSpecificData(ref data);
                ushort[] back = new ushort[72];
                s.GetSpecificData(ref back);
                CMM500SpecificData read = new CMM500SpecificData();
                read.FromModbus(ref back);
                Assert.Equal(4711u, read.SerialNumber);
                Assert.Equal(24f, read.ElectricSupply);
                Assert.Equal(1.5f, read.PressureCoefficients[2].C1);

                ModbusDataConvert conv = new ModbusDataConvert();
                ushort[] life = new ushort[66];
                int p = 60;
                // The entry starts at offset 60 of the 66 registers seeded at 0xF264 and reads
                // back as item 9 of dP_LifeTimeDataZP.
                conv.WrU32(ref life, ref p, 31626061);
                conv.WrFloat(ref life, ref p, -1f);
                conv.WrFloat(ref life, ref p, 2f);
                d.SetRegisters(1, 0xF264, life);
                ushort[] got = new ushort[0];
                s.getLifeTimeDeltaPressureValues(ref got);
                CMM500LifeTimeData lt = new CMM500LifeTimeData();
                lt.FromModbus(ref got);
                _LifeTimeDataItem_dP zp9 = lt.dP_LifeTimeDataZP[9];
                Assert.Equal((31626061u, -1f, 2f), (zp9.TimeStamp, zp9.Min, zp9.Max));

                // A store that does not reach the device is reported.
                d.Stop();
                Assert.ThrowsAny<Exception>(() => s.StoreSpecificData(ref data));
            }
        }

        [Fact]
        public void Evrato_SerialAndMaterialNumberBothWays()
        {
            var (d, s) = Open();
            using (d)
            {
                ModbusEvrato e = new ModbusEvrato(s);
                // The serial number sits at register 52, and the material number shares part
                // number register 12.
                d.SetRegisters(1, 52, U(4711));
                d.SetRegisters(1, 12, U(123));
                Assert.Equal(4711u, e.GetSerialEvrato());
                Assert.Equal("00000123", e.GetMaterialNumber());
                e.SetSerialEvrato(815);
                e.SetMaterialNumber("0042");
                Assert.Equal(815u, Secure(d, 60104));
                // 60024 is 0xEA78, the same secure address setPartNum wrote to above.
                Assert.Equal(42u, Secure(d, 60024));
            }
        }

        [Fact]
        public void FontUpdate_ChecksTheHeaderWritesFramesAndReportsOnce()
        {
            // The temporary file is deleted after the using block, once the port and pty are
            // closed.
            string file = Path.GetTempFileName();
            using (PtyPair pty = new PtyPair())
            using (Device d = new Device { ResetSilenceMs = 0 })
            using (SerialPort port = new SerialPort(pty.A, 19200))
            {
                d.StartRtu(pty.B);
                // This port is opened at 19200 directly rather than through Rtu.Open, and
                // UpdateFont closes it, as checked below.
                port.Open();
                VA500_Modbus s = new VA500_Modbus { MBMaster = new ModbusFactory().CreateRtuMaster(port), WordOrder = eMbWordOrder.ABCD };
                SensorUpdate up = new SensorUpdate(s);
                List<bool> results = new List<bool>();
                List<Exception> errors = new List<Exception>();
                up.ReportUpdateResult += results.Add;
                up.ReportUpdateException += errors.Add;

                File.WriteAllBytes(file, new byte[100]);
                // A file of 100 zero bytes has no valid header and is rejected.
                Assert.Throws<InvalidFlashFileException>(() => { up.getFontHdr(file); });
                byte[] font = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();
                // The signature goes at offset 8 and the version at offset 12, in BitConverter's
                // byte order.
                BitConverter.GetBytes(0x53544E46u).CopyTo(font, 8);
                BitConverter.GetBytes(0x00010005u).CopyTo(font, 12);
                File.WriteAllBytes(file, font);
                FontHeader hdr = up.getFontHdr(file);
                Assert.Equal((0x53544E46u, 0x00010005u), (hdr.Signature, hdr.Version));

                up.UpdateFont(file, port);
                Assert.Equal(new[] { true }, results);
                Assert.Empty(errors);
                Assert.False(port.IsOpen);
                List<RegisterWrite> w = d.Writes;
                // Factory mode at 64444, one write at 61066, three frames at 61068, then one write
                // at 2008 and a last one at 64448.
                Assert.Equal(new ushort[] { 64444, 61066, 61068, 61068, 61068, 2008, 64448 }, w.Select(x => x.Address));
                Assert.Equal(new ushort[] { 0x0806, 0, 0, 1 }, w[1].Values);
                // The second word of a frame is its byte offset, so 0x00F0 is 240, and the data
                // begins with bytes 240 and 241 packed high byte first; the first two frames carry
                // 240 bytes each.
                Assert.Equal(new ushort[] { 0x0806, 0x00F0, 0xF0F1 }, w[3].Values.Take(3));
                Assert.Equal(new ushort[] { 0x0806, 0x01E0, 0xE0E1 }, w[4].Values.Take(3));
                // The last frame starts at 480 and holds the remaining 120 bytes; its data word 59
                // carries bytes 598 and 599, and zeros pad the rest.
                Assert.Equal(new ushort[] { 0x5657, 0 }, w[4].Values.Skip(61).Take(2));
                Assert.Equal(0, w[5].Values[0]);

                // A failed update still cleans up and reports its result once.
                port.Open();
                up.UpdateFont(file + ".missing", port);
                // The missing file adds one false result and one error, still one report per
                // update.
                Assert.Equal(new[] { true, false }, results);
                Assert.IsType<FileNotFoundException>(Assert.Single(errors));
            }
            File.Delete(file);
        }
    }
}
