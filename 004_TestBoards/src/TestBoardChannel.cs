/*
 * Controls one board channel over Modbus: each command writes a single register to a fixed
 * address, and readings take two registers from a low address and return them as a float. Mode
 * changes write the stop address first, wait 100 ms, then write the mode address.
 */
using ModbusLib;
using NModbus;

namespace TestBoards
{
    /// <summary>
    /// тестовая плата 500В для ll
    /// </summary>
    public class TestBoardChannel : CS_Modbus


    {
        /// <summary>
        /// Command addresses are two apart, while the read addresses 0 and 2 each cover a
        /// two-register value.
        /// </summary>
        const ushort MOD_ADR_POFF = 1002;
        const ushort MOD_ADR_PON = 1004;
        const ushort MOD_ADR_MODE_I = 1006;
        const ushort MOD_ADR_MODE_U = 1008;
        const ushort MOD_ADR_STOP = 1010;
        const ushort MOD_ADR_ACTUAL = 0;
        const ushort MOD_ADR_CONN = 2;
        /// <summary>
        /// Выключение высоковольтного питания
        /// </summary>
        public void PowerOff()
        {
            // The new array holds a single 0, so only the target address tells the commands apart.
            ushort[] val = new ushort[1];
            WriteMultipleRegisters(MOD_ADR_POFF, val);
        }

        /// <summary>
        /// Включение высоковольтного питания
        /// </summary>
        public void PowerOn()
        {
            ushort[] val = new ushort[1];
            WriteMultipleRegisters(MOD_ADR_PON, val);
        }

        public void Mode_I()
        {
            ushort[] val = new ushort[1];
            WriteMultipleRegisters(MOD_ADR_STOP, val);
            // The 100 ms pause keeps the stop write and the mode write apart.
            System.Threading.Thread.Sleep(100);
            WriteMultipleRegisters(MOD_ADR_MODE_I, val);
        }
        public void Mode_U()
        {
            ushort[] val = new ushort[1];
            WriteMultipleRegisters(MOD_ADR_STOP, val);
            System.Threading.Thread.Sleep(100);
            WriteMultipleRegisters(MOD_ADR_MODE_U, val);
        }
        /// <summary>
        /// TestConnection
        /// </summary>
        public float TestConnection() 
        {
            int index=0;
            // The value spans two holding registers combined into one float.
            return RdFloat(ReadHoldingRegisters(MOD_ADR_CONN, 2),ref index);
        }
        public float getActual()
        {
            // The index starts at 0, so RdFloat reads from the first returned register.
            int index = 0;
            return RdFloat(ReadHoldingRegisters(MOD_ADR_ACTUAL, 2), ref index);
        }
    }
}
