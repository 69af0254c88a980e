/*
 * Flashes a firmware image into the sensor in 4096-byte sectors over Modbus at the port's current
 * settings, and decodes the image's header. UpdateSensor resets the device to boot, checks the
 * image's signature against the device's, and sends the total count of 256-byte pages. Then, for
 * each sector, it sets the sector number, streams its bytes in frames from the base class's
 * cpBytetoUInt16, and ends the sector with a final write. WriteSectorAddress carries the three
 * control writes and lengthens the read timeout only for that one write; data frames use the
 * current timeout.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace FA450_ModBusLib
{
    public class FA5xxUpdate : SensorUpdate
    {
        private const int SECTOR_BYTE_SIZE = 4096;
        private const int PAGE_BYTE_SIZE = 256;
        /// <summary>
        /// File sector n is sent to device sector n + 2.
        /// </summary>
        private const byte SECTOR_OFFSET = 2;

        private const ushort MOD_ADR_SET_NUM_PAG_FLASH = 0xEE48;
        private const ushort MOD_ADR_SET_PROG_SEC_ADR = 0xEE52;
        private const ushort MOD_ADR_PROG_SEC_DATA = 0xEE5C;
        private const ushort MOD_ADR_ERA_WR_SEC = 0xEE66;

        public FA5xxUpdate(FA450_ModBus sens, System.IO.Ports.SerialPort comPort) : base(sens, comPort) { }

        /// <summary>
        /// Decodes the header at 0xFC to 0x16F, the same layout FA500Update reads from offset 312:
        /// five 32-bit values in host byte order, then text fields of 16, 16, 16 and 48 bytes from
        /// 0x110. The last field must contain a zero byte, or Substring throws.
        /// </summary>
        public override BootHeader getBootHdr(string filePath)
        {
            BootHeader d;
            d = new BootHeader();
            char[] c = new char[48];
            byte[] r = new byte[SECTOR_BYTE_SIZE];
            string s;
            int ci;

            using (System.IO.FileStream fs = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                // 0x170 (368) is where the last text field ends; a file of that size or smaller
                // throws InvalidFlashFileException.
                if (fs.Length > 0x170)
                {
                    fs.Read(r, 0, 0x170);
                }
                else
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");
            }
            d.Length = BitConverter.ToUInt32(r, 0xfc); //0x00fc - 0x00ff
            d.Crc = BitConverter.ToUInt32(r, 0x100);//0x0100 - 0x0103
            d.CodeSig = BitConverter.ToUInt32(r, 0x104);
            d.CodeVers = BitConverter.ToUInt32(r, 0x108);
            d.PackDate = BitConverter.ToUInt32(r, 0x10C);

            int index = 0x110;
            for (int i = 0; i < 16; i++)
                c[i] = (char)r[index++];
            s = new string(c);
            ci = s.IndexOf('\0');
            d.ProjectName = s.Substring(0, ci);

            for (int i = 0; i < 16; i++)
                c[i] = (char)r[index++];
            s = new string(c);
            ci = s.IndexOf('\0');
            d.CompileDate = s.Substring(0, ci);

            for (int i = 0; i < 16; i++)
                c[i] = (char)r[index++];
            s = new string(c);
            ci = s.IndexOf('\0');
            d.CompileTime = s.Substring(0, ci);

            for (int i = 0; i < 48; i++)
                c[i] = (char)r[index++];
            s = new string(c);
            ci = s.IndexOf('\0');
            d.CopyRight = s.Substring(0, ci);

            return d;
        }

        /// <summary>
        /// Writes with a 5 s read timeout and puts the previous timeout back even when the write
        /// throws; the exception is rethrown to the caller.
        /// </summary>
        private void WriteSectorAddress(ushort address, UInt16[] SectorAddress)
        {
            int currTo = _fa450Sens.MBMaster.Transport.ReadTimeout;
            _fa450Sens.MBMaster.Transport.ReadTimeout = 5000;
            try
            {
                _fa450Sens.WriteMultipleRegisters(address, SectorAddress);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _fa450Sens.MBMaster.Transport.ReadTimeout = currTo;
            }


        }

        /// <summary>
        /// Flashes the firmware file without changing baud rate or word order. Any exception,
        /// including a signature mismatch, goes to OnUpdateException and makes the reported result
        /// false.
        /// </summary>
        public override void UpdateSensor(string filePath)
        {
            bool ok = true;
            int i = 0;
            UInt32 fwCodeSignature;
            int sNum = 0;
            int numSec;
            byte[] buf = new byte[SECTOR_BYTE_SIZE];
            int rest = 0;
            bool firstIt = true;
            byte[] u;
            UInt16[] addr = new UInt16[1];
            NumTxBytes = 0;

            try
            {
                using (System.IO.FileStream fs = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    double oneProz = 1.0d / fs.Length * 100.0d;
                    numSec = (int)(fs.Length / SECTOR_BYTE_SIZE);
                    rest = (int)(fs.Length % SECTOR_BYTE_SIZE);
                    // A file shorter than one sector goes out as one zero-padded sector, so that its
                    // signature is checked and the page count set like any other.
                    if (numSec == 0) { numSec = 1; rest = 0; }

                    // Exceptions from this reset other than timeouts and invalid operations
                    // propagate to the catch.
                    resetDeviceToBoot();
                    fwCodeSignature = _fa450Sens.GetCodeSignature();
                    while (sNum < numSec)
                    {
                        addr[0] = (ushort)(sNum + SECTOR_OFFSET);
                        OnUpdateSectorPos(addr[0] - 1);
                        fs.Read(buf, 0, SECTOR_BYTE_SIZE);
                        if (firstIt)
                        {
                            // Offset 260 is 0x104, where getBootHdr reads CodeSig. A differing
                            // byte resets the device and aborts before any sector is written.
                            int bufIndex = 260;
                            firstIt = false;
                            u = BitConverter.GetBytes(fwCodeSignature);
                            for (int z = 0; z < 4; z++)
                            {
                                if (u[z] != buf[bufIndex++])
                                {
                                    resetDeviceToBoot();
                                    throw new InvalidFlashFileException("Chosen file does not fit to device...");
                                }
                            }
                            UInt16[] flashPages = new ushort[1];
                            // There are 16 pages of 256 bytes per sector, plus 16 more for a rest
                            // sector. For example, 10000 bytes give 2 sectors and a 1808-byte
                            // rest, so the count is 48.
                            flashPages[0] = (ushort)(((numSec * SECTOR_BYTE_SIZE) / PAGE_BYTE_SIZE));
                            if (rest != 0)
                                flashPages[0] += 16;
                            WriteSectorAddress(MOD_ADR_SET_NUM_PAG_FLASH, flashPages);
                            System.Threading.Thread.Sleep(5);
                        }
                        i = 0;

                        WriteSectorAddress(MOD_ADR_SET_PROG_SEC_ADR, addr);

                        // A 4096-byte sector takes 17 frames: sixteen of 246 bytes and one of 160.
                        // Progress uses NumTxBytes already raised by cpBytetoUInt16.
                        while (i < buf.Length)
                        {
                            OnUpdateDataBytePos(i);
                            UInt16[] pData = cpBytetoUInt16(buf, ref i);
                            OnUpdateProgress((int)(oneProz * Math.Min(NumTxBytes, fs.Length)));
                            _fa450Sens.WriteMultipleRegisters(MOD_ADR_PROG_SEC_DATA, pData);
                        }
                        // Ends the sector by writing its number to MOD_ADR_ERA_WR_SEC.
                        WriteSectorAddress(MOD_ADR_ERA_WR_SEC, addr);
                        sNum++;
                    }
                    if (rest > 0)
                    {
                        OnUpdateSectorPos(addr[0]);
                        // The position is reported from the last full sector's number before addr
                        // moves to the rest sector.
                        addr[0] = (ushort)(numSec + SECTOR_OFFSET);
                        // Zeroing keeps the last full sector's bytes from following the file's
                        // end.
                        for (int z = 0; z < SECTOR_BYTE_SIZE; z++)
                            buf[z] = 0;
                        fs.Read(buf, 0, rest);
                        i = 0;

                        WriteSectorAddress(MOD_ADR_SET_PROG_SEC_ADR, addr);

                        // The whole padded 4096-byte buffer is sent, so NumTxBytes can go past the
                        // file length; progress counts no more than the file.
                        while (i < buf.Length)
                        {
                            OnUpdateDataBytePos(i);
                            UInt16[] pData = cpBytetoUInt16(buf, ref i);
                            _fa450Sens.WriteMultipleRegisters(MOD_ADR_PROG_SEC_DATA, pData);
                            OnUpdateProgress((int)(oneProz * Math.Min(NumTxBytes, fs.Length)));
                        }
                        WriteSectorAddress(MOD_ADR_ERA_WR_SEC, addr);
                    }
                    // Runs only on success.
                    resetDeviceToBoot();
                }
            }
            catch (Exception ex)
            {
                ok = false;
                OnUpdateException(ex);
            }
            OnUpdateResult(ok);
        }

    }
}
