using ModbusLib;
using NModbus;
using System.IO.Ports;

namespace MbSwtichAdpLib
{
    /// <summary>
    /// Relay values follow from K1 = 0 by implicit numbering; SetRelay and GetRelay add them to
    /// ADR_Kx_OFFSET, so reordering or inserting members shifts the addressed coils.
    /// </summary>
    public enum E_RELAY : byte
    {
        /// <summary>Relay 1.</summary>
        K1 = 0
        /// <summary>Relay 2.</summary>
        ,
        K2
        /// <summary>Relay 3.</summary>
        ,
        K3
        /// <summary>Relay 4.</summary>
        ,
        K4
        /// <summary>Relay 5.</summary>
        ,
        K5
        /// <summary>Relay 6.</summary>
        ,
        K6
        /// <summary>Relay 7.</summary>
        ,
        K7
        /// <summary>Relay 8.</summary>
        ,
        K8
    }

    /// <summary>
    /// Relay switch (MB-SW) definitions.
    /// </summary>
    public static class MBSW_DEF
    {
        /// <summary>
        /// The serial settings are 19200 baud, 8 data bits, even parity and one stop bit.
        /// </summary>
        public const int BAUD = 19200;
        public const Parity PARITY = Parity.Even;
        public const int DATA_BITS = 8;
        public const StopBits STOP_BITS = StopBits.One;
        /// <summary>Modbus address of relay Kx offset (x = 1...8)</summary>
        public const ushort ADR_Kx_OFFSET = 0x1388;
        /// <summary>Modbus address of relay K1</summary>
        public const ushort ADR_K1 = ADR_Kx_OFFSET;
        /// <summary>Modbus address of relay K2</summary>
        public const ushort ADR_K2 = 0x1389;
        /// <summary>Modbus address of relay K3.</summary>
        public const ushort ADR_K3 = 0x138A;
        /// <summary>Modbus address of relay K4.</summary>
        public const ushort ADR_K4 = 0x138B;
        /// <summary>Modbus address of relay K5.</summary>
        public const ushort ADR_K5 = 0x138C;
        /// <summary>Modbus address of relay K6.</summary>
        public const ushort ADR_K6 = 0x138D;
        /// <summary>Modbus address of relay K7.</summary>
        public const ushort ADR_K7 = 0x138E;
        /// <summary>Modbus address of relay K8.</summary>
        public const ushort ADR_K8 = 0x138F;
        /// <summary>Modbus address of relay Kx.</summary>
        public const ushort ADR_Kx = 0x1390;
        /// <summary>Relay 1 mask.</summary>
        public const ushort MSK_K1 = 1;
        /// <summary>Relay 2 mask.</summary>
        public const ushort MSK_K2 = 2;
        /// <summary>Relay 3 mask.</summary>
        public const ushort MSK_K3 = 4;
        /// <summary>Relay 4 mask.</summary>
        public const ushort MSK_K4 = 8;
        /// <summary>Relay 5 mask.</summary>
        public const ushort MSK_K5 = 16;
        /// <summary>Relay 6 mask.</summary>
        public const ushort MSK_K6 = 32;
        /// <summary>Relay 7 mask.</summary>
        public const ushort MSK_K7 = 64;
        /// <summary>Relay 8 mask.</summary>
        public const ushort MSK_K8 = 128;
        /// <summary>Modbus address of the watchdog timer.</summary>
        public const ushort ADR_WATCHDOG = 5009;
        /// <summary>Modbus address of the software version.</summary>
        public const ushort ADR_SW_VERS = 5010;
        /// <summary>Modbus address of the hardware version.</summary>
        public const ushort ADR_HW_VERS = 5011;
        /// <summary>Relay switch ON value.</summary>
        public const ushort ON = 0xff00;
        /// <summary>Relay switch OFF value.</summary>
        public const ushort OFF = 0x0000;
    }

    public enum E_MBID : byte
    {
        /// <summary>
        /// The ids run on from 143 without gaps, so ID150 is 150.
        /// </summary>
        ID143 = 143
        ,ID144, ID145, ID146, ID147, ID148, ID149, ID150
    }

    /// <summary>
    /// Relay switch (MB-SW).
    /// </summary>
    public class MbSw : CS_Modbus
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        public MbSw()
        {}

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mMaster">Modbus master.</param>
        /// <param name="Id">Modbus slave id.</param>
        public MbSw(IModbusMaster mMaster, byte Id = 0) : base(mMaster, Id)
        {
        }



        #region member functions
        /// <summary>
        /// Set Watchdog timeout value in milliseconds.
        /// </summary>
        /// <param name="u16Watchdog">Watchdog timeout value in milliseconds. 0 = watchdog disabled.</param>
        public void SetWatchdog(ushort u16Watchdog)
        {
            // The watchdog is written as a one-element register block at ADR_WATCHDOG; per the
            // parameter description, writing 0 disables it.
            WriteMultipleRegisters(MBSW_DEF.ADR_WATCHDOG, new ushort[] { u16Watchdog });
        }

        /// <summary>
        /// Get Watchdog timeout value in milliseconds.
        /// </summary>
        /// <returns>Watchdog timeout value in milliseconds.</returns>
        public ushort GetWatchdog()
        {
            // Reads back the same register that SetWatchdog writes.
            return getU16(MBSW_DEF.ADR_WATCHDOG);
        }

        /// <summary>
        /// Switch on/off the specific relay.
        /// </summary>
        /// <param name="eRelay">Reference to the relay to be switched.</param>
        /// <param name="xOnOff">On/Off</param>
        public void SetRelay(E_RELAY eRelay, bool xOnOff)
        {
            // The coil address is the base plus the enum's byte value, so K1..K8 (0..7) map to
            // 0x1388..0x138F; this relies on E_RELAY staying zero-based and contiguous and on the
            // addresses matching ADR_K1..ADR_K8.
            WriteSingleCoil((ushort)(MBSW_DEF.ADR_Kx_OFFSET + (byte)eRelay), xOnOff);
        }

        /// <summary>
        /// Get relay on/off status.
        /// </summary>
        /// <param name="eRelay">Reference to the relay that shall be asked for.</param>
        /// <returns>Relay on/off status.</returns>
        public bool GetRelay(E_RELAY eRelay)
        {
            // Reads exactly one coil at the relay's address, so the returned array is expected to
            // hold a single state at index 0.
            bool[] ab = ReadCoils((ushort)(MBSW_DEF.ADR_Kx_OFFSET + (byte)eRelay), 1);

            return ab[0];
        }

        /// <summary>
        /// Switch on/off all relays simultaneously.
        /// </summary>
        /// <param name="u16OnOff">Bit-field of all relay ON/OFFs. 1: ON, 0: OFF. Bit 0 ~ Bit 7 represent Relay 1 ~ Relay 8 respectively.</param>
        public void SetRelays(ushort u16OnOff)
        {
            // All relays are written through one register at ADR_Kx, which sits directly after the
            // eight coil addresses; bit 0 is K1 and bit 7 is K8, matching MSK_K1..MSK_K8, so a
            // value of 0x0005 (MSK_K1 | MSK_K3) switches on K1 and K3 and switches off the rest.
            setU16(MBSW_DEF.ADR_Kx, u16OnOff);
        }

        /// <summary>
        /// Get relay on/off status.
        /// </summary>
        /// <returns>Bit-field of all relay ON/OFFs.</returns>
        public ushort GetRelays()
        {
            // Returns the same bit layout that SetRelays takes, so MSK_K1..MSK_K8 can test single
            // relays in the result.
            return getU16(MBSW_DEF.ADR_Kx);
        }

        /// <summary>
        /// Get the Software version.
        /// </summary>
        /// <returns>Software version.</returns>
        public ushort GetSwVersion()
        {
            // The version registers follow the watchdog register as 5009, 5010 and 5011.
            return getU16(MBSW_DEF.ADR_SW_VERS);
        }

        /// <summary>
        /// Get the Hardwareversion.
        /// </summary>
        /// <returns>Hardware version.</returns>
        public ushort GetHwVersion()
        {
            return getU16(MBSW_DEF.ADR_HW_VERS);
        }
        #endregion member functions
    }  // class MbSw
}  // namespace MbSwtichAdpLib
