/*
 * Drives a relay switch over Modbus RTU through a pseudo-terminal pair and checks each call
 * against the device's coils and registers: single relays, a relay mask, the watchdog and the two
 * version registers.
 */
using System;
using System.IO.Ports;
using System.Linq;
using DeviceStandIn;
using MbSwtichAdpLib;
using NModbus;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class MbSwTests
    {
        [Fact]
        public void Relays_watchdog_and_versions_over_RTU()
        {
            const byte id = (byte)E_MBID.ID145;
            using (PtyPair pty = new PtyPair())
            using (Device device = new Device())
            using (SerialPort port = Rtu.Open(pty, device, MBSW_DEF.BAUD, MBSW_DEF.PARITY))
            {
                MbSw sw = new MbSw(new ModbusFactory().CreateRtuMaster(port), id);

                foreach (E_RELAY k in Enum.GetValues(typeof(E_RELAY)))
                {
                    sw.SetRelay(k, true);
                    // Only the coil at the relay's own offset from ADR_K1 may be on, so the enum
                    // value of k serves as the coil index 0 to 7.
                    Assert.Equal(Enumerable.Range(0, 8).Select(i => i == (int)k), device.GetCoils(id, MBSW_DEF.ADR_K1, 8));
                    Assert.True(sw.GetRelay(k));
                    sw.SetRelay(k, false);
                    Assert.False(sw.GetRelay(k));
                }

                sw.SetRelays(MBSW_DEF.MSK_K1 | MBSW_DEF.MSK_K3);
                // K1 and K3 together give 5, bits 0 and 2, held in one register at ADR_Kx.
                Assert.Equal(5, device.GetRegisters(id, MBSW_DEF.ADR_Kx, 1)[0]);
                Assert.Equal(5, sw.GetRelays());

                sw.SetWatchdog(2000);
                Assert.Equal(2000, device.GetRegisters(id, MBSW_DEF.ADR_WATCHDOG, 1)[0]);
                Assert.Equal(2000, sw.GetWatchdog());

                // The hardware version sits in the register right after ADR_SW_VERS.
                device.SetRegisters(id, MBSW_DEF.ADR_SW_VERS, 0x0102, 0x0003);
                Assert.Equal(0x0102, sw.GetSwVersion());
                Assert.Equal(0x0003, sw.GetHwVersion());
            }
        }
    }
}
