using System;
using System.IO.Ports;
using FA450_ModBusLib;

namespace VA500_ModbusLib
{
    /// <summary>
    /// Language (font) update of a VA500: the font image is written to the device's internal flash
    /// through its erase and write-flash registers, with progress and the result reported by events.
    /// </summary>
    public class SensorUpdate
    {
        public delegate void ReportUdProgress(int prog);
        public delegate void ReportSectorPos(int pos);
        public delegate void ReportDataBytePos(int pos);
        public delegate void ReportException(Exception ex);
        public delegate void ReportUdResult(bool res);

        public event ReportUdProgress ReportUpdateProgress;
        public event ReportSectorPos ReportUpdateSectorPos;
        public event ReportDataBytePos ReportUpdateDataBytePos;
        public event ReportException ReportUpdateException;
        public event ReportUdResult ReportUpdateResult;

        private const int PAGESIZE = 2048;
        private const int FRAMESIZE = 240;
        private const uint LANGUAGE_LOCATION = 0x08060000;

        private VA500_Modbus _va500Sens;

        public SensorUpdate(VA500_Modbus sens)
        {
            _va500Sens = sens;
        }

        /// <summary>
        /// The font header sits at the start of the file: length, CRC, signature and version.
        /// </summary>
        public FontHeader getFontHdr(string filePath)
        {
            FontHeader d = new FontHeader();
            byte[] buf = new byte[16];

            using (System.IO.FileStream fs = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                if (fs.Length <= 428)
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");
                fs.Read(buf, 0, buf.Length);
            }
            d.Length = BitConverter.ToUInt32(buf, 0);
            d.Crc = BitConverter.ToUInt32(buf, 4);
            d.Signature = BitConverter.ToUInt32(buf, 8);
            d.Version = BitConverter.ToUInt32(buf, 12);
            return d;
        }

        /// <summary>
        /// Erases whole 2048-byte pages, writes the file in 240-byte frames (the last one padded
        /// with zeros), then sets language 0, restarts the device and closes the port. The result
        /// is reported once, after that cleanup.
        /// </summary>
        public void UpdateFont(string filePath, SerialPort port)
        {
            bool ok = true;
            UInt32 addr = LANGUAGE_LOCATION;

            try
            {
                byte[] file = System.IO.File.ReadAllBytes(filePath);
                uint numPages = (uint)((file.Length + PAGESIZE - 1) / PAGESIZE);
                int numFrames = (file.Length + FRAMESIZE - 1) / FRAMESIZE;
                byte[] buf = new byte[numFrames * FRAMESIZE];
                Array.Copy(file, buf, file.Length);

                _va500Sens.setFactoryMode();
                _va500Sens.MBMaster.Transport.ReadTimeout = 3000;
                int idx = 0;
                UInt16[] erase = new UInt16[4];
                _va500Sens.WrU32(ref erase, ref idx, addr);
                _va500Sens.WrU32(ref erase, ref idx, numPages);
                _va500Sens.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_ERASE_FLASH, erase);

                for (int pos = 0; pos < buf.Length; pos += FRAMESIZE)
                {
                    // Two bytes per register, the first one in the high half.
                    UInt16[] frame = new UInt16[FRAMESIZE / 2];
                    for (int i = 0; i < frame.Length; i++)
                        frame[i] = (UInt16)((buf[pos + 2 * i] << 8) | buf[pos + 2 * i + 1]);
                    ReportUpdateSectorPos?.Invoke(pos / PAGESIZE);
                    _va500Sens.WriteFlash(addr, frame);
                    addr += FRAMESIZE;
                    ReportUpdateDataBytePos?.Invoke(pos + FRAMESIZE);
                    ReportUpdateProgress?.Invoke((int)(100L * (pos + FRAMESIZE) / buf.Length));
                }
            }
            catch (Exception ex)
            {
                ok = false;
                ReportUpdateException?.Invoke(ex);
            }
            _va500Sens.MBMaster.Transport.ReadTimeout = 1000;
            _va500Sens.setLanguage(0);
            _va500Sens.resetDevice();
            if (port.IsOpen)
                port.Close();
            ReportUpdateResult?.Invoke(ok);
        }
    }
}
