using ModbusLib;
using NModbus;

namespace TestBoards
{
    /// <summary>
    /// тестовая плата 30В
    /// </summary>
    public class TestBoard
    {
        /// <summary>
        /// каналы
        /// </summary>
        public TestBoardChannel[] CH;

       
        public TestBoard(ushort ID=0xF7)
        {
            CH = new TestBoardChannel[4];
            for (int i = 0; i < 4; i++)
            {
                CH[i] = new TestBoardChannel();
            }

            SetID(ID);
        }

        /// <summary>
        /// Установка идентификатора доски. Каналы на доске имеют смывольные адреса относительно базового ID:
        /// базовый     0xF7
        /// CH2         0xF6
        /// CH3         0xF5
        /// CH4         0xF4
        /// </summary>
        /// <param name="ID">идентификатор базы</param>
        public void SetID(ushort ID)
        {
            for (int i = 0; i < 4; i++)
            {
                // Channel i gets ID minus i, so 0xF7 gives 0xF7, 0xF6, 0xF5, 0xF4. The byte cast
                // keeps only the low byte, so ID 1 gives 0xFF for the third channel.
                CH[i].SlaveId = (byte)(ID - i);
            }
        }

        public void SetMBMaster(IModbusMaster MBMaster)
        {
            for (int i = 0; i < 4; i++)
            {
                 // All four channels share one master instance, so they share its connection.
                 CH[i].MBMaster=MBMaster;
            }
        }
    }
}
