/*
 * Builds a test board at slave 0xF7 over TCP, runs power and mode commands on every channel and
 * checks the write addresses for each slave id, then reads two floats from one channel.
 */
using System.Linq;
using TestBoards;
using Tests.Support;
using Xunit;

namespace Tests
{
    public class TestBoardTests
    {
        [Fact]
        public void Channels_send_commands_and_read_floats_on_their_own_slave_ids()
        {
            var (device, master) = Connect.Tcp();
            using (device)
            {
                TestBoard board = new TestBoard(0xF7);
                board.SetMBMaster(master);
                // channel 3 (slave 0xF5): actual value 1.5 at 0, connection value 10 at 2, low word first
                device.SetRegisters(0xF5, 0, 0x0000, 0x3FC0, 0x0000, 0x4120);

                foreach (TestBoardChannel ch in board.CH)
                {
                    ch.PowerOn();
                    ch.PowerOff();
                    ch.Mode_I();
                    ch.Mode_U();
                }

                // Channel i answers on slave 0xF7 − i, and its four calls produce these six write
                // addresses in this order.
                for (int i = 0; i < 4; i++)
                    Assert.Equal(new ushort[] { 1004, 1002, 1010, 1006, 1010, 1008 },
                        device.Writes.Where(w => w.Slave == 0xF7 - i).Select(w => w.Address));
                // CH is zero-based, so CH[2] is channel 3 on slave 0xF5.
                Assert.Equal(1.5f, board.CH[2].getActual());
                Assert.Equal(10f, board.CH[2].TestConnection());
            }
        }
    }
}
