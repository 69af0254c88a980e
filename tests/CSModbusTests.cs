using System;
using System.Threading;
using ModbusLib;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class CSModbusTests
    {
        /// <summary>
        /// 1.0f has the bits 0x3F800000 and the u32 splits into 0x1234 and 0x5678. CDAB puts the
        /// low word first (0x0000, 0x3F80), while ABCD puts the high word first. The float at 100
        /// takes two registers, so the u32 goes at 102.
        /// </summary>
        [Theory]
        [InlineData(eMbWordOrder.CDAB, new ushort[] { 0x0000, 0x3F80, 0x5678, 0x1234 })]
        [InlineData(eMbWordOrder.ABCD, new ushort[] { 0x3F80, 0x0000, 0x1234, 0x5678 })]
        public void FloatAndU32_FollowTheWordOrder(eMbWordOrder order, ushort[] registers)
        {
            var (device, master) = Connect.Tcp();
            using (device)
            using (master)
            {
                // Unit id 3 here must match the unit the registers are read back from on the
                // device.
                CS_Modbus modbus = new CS_Modbus(master, 3) { WordOrder = order };
                modbus.setFloat(100, 1.0f);
                modbus.setU32(102, 0x12345678);
                Assert.Equal(registers, device.GetRegisters(3, 100, 4));
                Assert.Equal(1.0f, modbus.getFloat(100));
                Assert.Equal(0x12345678u, modbus.getU32(102));
            }
        }

        [Fact]
        public void Strings_PackTwoBytesARegisterWithATerminator()
        {
            var (device, master) = Connect.Tcp();
            using (device)
            using (master)
            {
                CS_Modbus modbus = new CS_Modbus(master);
                // Two ASCII bytes go in each register, first byte high. For "abc", 0x61 and 0x62
                // fill one register, and 0x63 shares the next with the zero terminator. "ab" fills
                // a register exactly, so its terminator needs a whole extra register.
                Assert.Equal(new ushort[] { 0x6162, 0x6300 }, modbus.StringToMBData("abc"));
                Assert.Equal(new ushort[] { 0x6162, 0x0000 }, modbus.StringToMBData("ab"));
                modbus.WriteMultipleRegisters(20, modbus.StringToMBData("abc"));
                // Reading four registers, two past those written, still yields "abc", so decoding
                // ends at the first zero byte.
                Assert.Equal("abc", modbus.MBDataToString(modbus.ReadHoldingRegisters(20, 4)));
                // 0x0041 has a zero high byte, which ends the string before the 0x41 is reached.
                Assert.Equal("", modbus.MBDataToString(new ushort[] { 0x0041 }));
            }
        }

        [Fact]
        public void SecureRegister_SendsValueAndCheckLowWordFirst()
        {
            var (device, master) = Connect.Tcp();
            using (device)
            using (master)
            {
                CS_Modbus modbus = new CS_Modbus(master) { WordOrder = eMbWordOrder.ABCD };
                // Each secure write is expected to send four registers: the value as a u32 with
                // the low word first, despite the ABCD order set above, then two check words.
                modbus.writeSecureRegister(2, 1);
                modbus.setSecureFloat(2, 1.0f);
                Assert.Equal(new ushort[] { 0x0001, 0x0000, 0x55A9, 0xAA57 }, device.Writes[0].Values);
                Assert.Equal(new ushort[] { 0x0000, 0x3F80, 0x55A8, 0x95D7 }, device.Writes[1].Values);
            }
        }

        [Fact]
        public void FactoryModeAndReset_WriteSecurely_ThenTheDeviceIsSilentForAWhile()
        {
            var (device, master) = Connect.Tcp();
            using (device)
            using (master)
            {
                device.ResetSilenceMs = 1500;
                device.SetRegisters(1, CS_Modbus.MOD_ADR_SERIAL, 12345, 0);
                master.Transport.ReadTimeout = 200;
                CS_Modbus modbus = new CS_Modbus(master);
                Assert.Equal("12345", modbus.getSerial());
                modbus.setFactoryMode();
                modbus.resetDevice();
                DateTime reset = DateTime.Now;
                Assert.Equal(CS_Modbus.MOD_ADR_FACTORY, device.Writes[0].Address);
                // Factory mode writes the serial back as (12345, 0) plus two check words, and the
                // reset writes two zeros with its own check words.
                Assert.Equal(new ushort[] { 12345, 0, 0x9E2F, 0x51E9 }, device.Writes[0].Values);
                Assert.Equal(CS_Modbus.MOD_ADR_RESET_DEV, device.Writes[1].Address);
                Assert.Equal(new ushort[] { 0, 0, 0xAE6A, 0x5195 }, device.Writes[1].Values);

                Thread.Sleep(300); // callers wait after a reset; by then the device has dropped the connection
                Assert.Throws<TimeoutException>(() => modbus.getSerial());
                Assert.NotEqual(0, modbus.GetStatusConn());
                // Sleeps until 1.6 s after the reset, just past the 1.5 s silence. If 450 ms have
                // already passed, it sleeps 1150 ms, and Math.Max keeps a late start from giving a
                // negative sleep.
                Thread.Sleep(Math.Max(0, 1600 - (int)(DateTime.Now - reset).TotalMilliseconds));
                master.Transport.ReadTimeout = 1000;
                // Once the device answers again, GetStatusConn returns 0 and the serial reads as
                // before.
                Assert.Equal(0, modbus.GetStatusConn());
                Assert.Equal("12345", modbus.getSerial());
            }
        }

        [Fact]
        public void TimeAndVersion_ConvertBothWays()
        {
            CS_Modbus modbus = new CS_Modbus();
            DateTime date = new DateTime(2024, 2, 29, 13, 14, 15);
            // The DateTime maps to 1709212455 seconds and converts back unchanged.
            Assert.Equal(1709212455ul, modbus.ToUnixtime(date));
            Assert.Equal(date, modbus.ToCSharpTime(1709212455));
            // In the default order the first register is the minor number, so {5, 1} reads as
            // major 1, minor 05. "1.05" packs back to 0x10005 with the major in the high word.
            // Under ABCD, {2, 10} puts the major first.
            Assert.Equal("1.05", modbus.ToVersionString(new ushort[] { 5, 1 }));
            Assert.Equal(0x10005ul, modbus.VersionStringToUlong("1.05"));
            modbus.WordOrder = eMbWordOrder.ABCD;
            Assert.Equal("2.10", modbus.ToVersionString(new ushort[] { 2, 10 }));
        }
    }
}
