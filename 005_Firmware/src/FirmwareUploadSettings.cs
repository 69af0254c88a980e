/*
 * Plain holder of the offset, baud rate, word order, page and flash-block values the uploaders
 * read.
 */
using ModbusLib;

namespace Firmware
{
    public class FirmwareUploadSettings
    {
        public int HeaderOffset;
        public int Baudrate;
        public eMbWordOrder WordOrder;
        public int Pagesize;
        public int StartPage;
        public int ExternalFlashBlocksize;

        public FirmwareUploadSettings()
        {
        }
    }
}
