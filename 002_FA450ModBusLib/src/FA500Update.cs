/*
 * Writes a firmware image into the sensor page by page over Modbus, writes a font file into flash
 * in 240-byte frames, and decodes the fixed-offset headers of both file types. UpdateSensor puts
 * the device into boot and reopens the shared serial port at 115200 baud with little-endian word
 * order. It then checks the image's signature against the device's and announces the page count.
 * For each 2048-byte page it sets the page number, sends the page's bytes in frames cut by the
 * base class's cpBytetoUInt16, and commits the page. UpdateFont erases its pages first and sends
 * frames that each carry their own flash address. Both methods report through the base class
 * events and end by reporting success or failure.
 */
using ModbusLib;
using System;
using System.IO.Ports;
using System.Text;

namespace FA450_ModBusLib
{
    public class FA500Update : SensorUpdate
    {
        private const int PAGESIZE = 2048;
        /// <summary>
        /// File page n is sent to device page n + 4.
        /// </summary>
        private const byte PAGE_OFFSET = 4;
        private const ushort MOD_ADR_WRITE_FLASH = 0xF48A;
        private const uint LANGUAGE_LOCATION = 0x08060000;

        private const ushort MOD_ADR_SET_FLASH_PAGES = 0xEE48;
        private const ushort MOD_ADR_CURR_FLASH_PAGE = 0xEE52;
        private const ushort MOD_ADR_FLASH_DATA = 0xEE5C;
        private const ushort MOD_ADR_WRITE_FLASH_PAGE = 0xEE66;

        public FA500Update(FA450_ModBus sens, System.IO.Ports.SerialPort comPort) : base(sens, comPort) { }

      

        /// <summary>
        /// Decodes the header at offsets 312 to 427 of a firmware file: five 32-bit values in host
        /// byte order, then four zero-terminated text fields. A file of 428 bytes or fewer throws
        /// InvalidFlashFileException before anything is decoded.
        /// </summary>
        public override BootHeader getBootHdr(string filePath)
        {
            BootHeader d;
            d = new BootHeader();
            char[] c = new char[48];

            string s;
            int ci;
            byte[] buf = new byte[PAGESIZE];


            using (System.IO.FileStream fs = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                if (fs.Length > 428) {
                    fs.Read(buf, 0, 428);
                }
                else
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");
            }
            d.Length = BitConverter.ToUInt32(buf, 312);
            d.Crc = BitConverter.ToUInt32(buf, 316);
            d.CodeSig = BitConverter.ToUInt32(buf, 320);
            d.CodeVers = BitConverter.ToUInt32(buf, 324);
            d.PackDate = BitConverter.ToUInt32(buf, 328);

            // The text fields are 16, 16, 16 and 48 bytes long from offset 332, ending at 428,
            // with one char per byte. The reused array's slots past 16 stay zero until the last
            // field, so a 16-byte field without a zero byte is cut at 16 chars.
            int index = 332;
            for (int i = 0; i < 16; i++)
                c[i] = (char)buf[index++];
            s = new string(c);
            ci = s.IndexOf('\0');
            d.ProjectName = s.Substring(0, ci);

            for (int i = 0; i < 16; i++)
                c[i] = (char)buf[index++];
            s = new string(c);
            ci = s.IndexOf('\0');
            d.CompileDate = s.Substring(0, ci);

            for (int i = 0; i < 16; i++)
                c[i] = (char)buf[index++];
            s = new string(c);
            ci = s.IndexOf('\0');
            d.CompileTime = s.Substring(0, ci);

            for (int i = 0; i < 48; i++)
                c[i] = (char)buf[index++];
            s = new string(c);
            ci = s.IndexOf('\0');
            // This field fills the whole array, so it needs a zero byte; without one, IndexOf
            // gives -1 and Substring throws ArgumentOutOfRangeException.
            d.CopyRight = s.Substring(0, ci);

            return d;
        }

        public override void UpdateSensor(string filePath)
        {
            bool ok = true;
            int i = 0;
            UInt32 fwCodeSignature;
            int sNum = 0;
            int numPages;
            int rest = 0;
            bool firstIt = true;
            byte[] u;
            UInt16[] addr = new UInt16[1];
            UInt16[] writeFlashPages = new UInt16[2];
            NumTxBytes = 0;
            byte[] buf = new byte[PAGESIZE];
            int currBaudrate = _serialPort.BaudRate;
            eMbWordOrder currWordOrder = _fa450Sens.WordOrder;

            //open serialPort and set word order for byte pairs
            try
            {
                using (System.IO.FileStream fs = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // Percent per byte: for a 10000-byte file, 5000 sent bytes report 50. The same
                    // file makes 4 full pages and a 1808-byte rest.
                    double oneProz = 1.0d / fs.Length * 100.0d;
                    numPages = (int)(fs.Length / PAGESIZE);
                    rest = (int)(fs.Length % PAGESIZE);
                    // A file shorter than one page goes out as one zero-padded page, so that its
                    // signature is checked and the page count set like any other.
                    if (numPages == 0) { numPages = 1; rest = 0; }
                    try
                    {
                        // Failures here are ignored, and the transfer goes on at the boot port
                        // settings regardless.
                        _fa450Sens.setFactoryMode();
                        resetDeviceToBoot();
                    }
                    catch { }

                    // Reopens the port at 115200 baud with little-endian word order for the
                    // bootloader; the old baud rate and word order are restored at the end, after a
                    // failure too.
                    if (_serialPort.IsOpen)
                        _serialPort.Close();
                    _fa450Sens.WordOrder = eMbWordOrder.MB_WORDORDER_LITTLEENDIAN;
                    _serialPort.BaudRate = 115200;

                    _serialPort.Open();

                    // The device's signature, read at the boot settings, is compared with the
                    // file's on the first page.
                    fwCodeSignature = _fa450Sens.GetCodeSignature();
                    while (sNum < numPages)
                    {
                        // File page 0 is device page 4, and it is reported as sector position 3.
                        addr[0] = (ushort)(sNum + PAGE_OFFSET);
                        OnUpdateSectorPos(addr[0] - 1);
                        fs.Read(buf, 0, PAGESIZE);
                        if (firstIt)
                        {
                            // Offset 320 holds CodeSig as getBootHdr reads it. Any differing byte
                            // resets the device and aborts before anything is written.
                            int bufIndex = 320;
                            firstIt = false;
                            u = BitConverter.GetBytes(fwCodeSignature);
                            for (int z = 0; z < u.Length; z++)
                            {
                                if (u[z] != buf[bufIndex++])
                                {
                                    resetDeviceToBoot();
                                    throw new InvalidFlashFileException("Chosen file does not fit to device...");
                                }
                            }
                            // The start is the first device page times 2048 (4 × 2048 = 8192). The
                            // count adds one page for a rest, so 10000 bytes give 5, and counts
                            // above 252 are sent as 252.
                            writeFlashPages[0] = (ushort)(addr[0] * PAGESIZE);
                            writeFlashPages[1] = (ushort)(numPages);
                            if (rest > 0)
                                writeFlashPages[1]++;
                            if (writeFlashPages[1] > 252)
                                writeFlashPages[1] = 252;
                            // This 7 s timeout stays for every later write until the success path
                            // restores it.
                            _fa450Sens.MBMaster.Transport.ReadTimeout = 7000;
                            _fa450Sens.WriteMultipleRegisters(MOD_ADR_SET_FLASH_PAGES, writeFlashPages);
                        }
                        i = 0;

                        _fa450Sens.WriteMultipleRegisters(MOD_ADR_CURR_FLASH_PAGE, addr);

                        // A 2048-byte page takes 9 frames: eight of 246 bytes and one of 80.
                        // Progress is raised before each write, from NumTxBytes already raised by
                        // cpBytetoUInt16.
                        while (i < buf.Length)
                        {
                            OnUpdateDataBytePos(i);
                            UInt16[] pData = cpBytetoUInt16(buf, ref i);
                            OnUpdateProgress((int)(oneProz * Math.Min(NumTxBytes, fs.Length)));
                            _fa450Sens.WriteMultipleRegisters(MOD_ADR_FLASH_DATA, pData);
                        }
                        // Commits the page just sent, named by the same number.
                        _fa450Sens.WriteMultipleRegisters(MOD_ADR_WRITE_FLASH_PAGE, addr);
                        sNum++;
                    }
                    if (rest > 0)
                    {
                        // addr still holds the last full page here, so the reported position stays
                        // one below the rest page's number.
                        OnUpdateSectorPos(addr[0]);
                        addr[0] = (ushort)(numPages + PAGE_OFFSET);
                        // Zeroing keeps the previous page's bytes from being flashed after the
                        // file's end.
                        for (int z = 0; z < PAGESIZE; z++)
                            buf[z] = 0;
                        fs.Read(buf, 0, rest);
                        i = 0;

                        _fa450Sens.WriteMultipleRegisters(MOD_ADR_CURR_FLASH_PAGE, addr);

                        while (i < buf.Length)
                        {
                            UInt16[] pData = cpBytetoUInt16(buf, ref i);
                            _fa450Sens.WriteMultipleRegisters(MOD_ADR_FLASH_DATA, pData);
                            // The padding is not counted, so progress ends at 100.
                            OnUpdateProgress((int)(oneProz * Math.Min(NumTxBytes, fs.Length)));
                        }
                        _fa450Sens.WriteMultipleRegisters(MOD_ADR_WRITE_FLASH_PAGE, addr);
                    }
                    // On success the timeout and baud rate are restored here, so the finally block
                    // finds nothing left to restore but the word order.
                    _fa450Sens.MBMaster.Transport.ReadTimeout = FA450_ModBus.MB_RTU_READ_TO;
                    resetDeviceToBoot();
                    if (_serialPort.IsOpen)
                        _serialPort.Close();
                    _serialPort.BaudRate = currBaudrate;
                    _serialPort.Open();
                }
            }
            catch (Exception ex)
            {
                ok = false;
                OnUpdateException(ex);
            }
            finally
            {
                // The sensor's word order comes back in any case; after a failure the port is also
                // still at 115200.
                _fa450Sens.WordOrder = currWordOrder;
                // Only a failure after the baud change leaves the rate different.
                if (_serialPort.BaudRate != currBaudrate)
                {
                    _fa450Sens.MBMaster.Transport.ReadTimeout = FA450_ModBus.MB_RTU_READ_TO;
                    if (_serialPort.IsOpen)
                        _serialPort.Close();
                    _serialPort.BaudRate = currBaudrate;
                    _serialPort.Open();
                }
            }
            OnUpdateResult(ok);
        }

        /// <summary>
        /// Packs n bytes, rounded down to a multiple of 4, into registers from des[idxD] using
        /// ToUInt16's byte order. With n = 240 it fills 120 registers, so des needs idxD + 120
        /// slots.
        /// </summary>
        public void MemCopyBytesToMB(ref ushort[] des, int idxD, ref byte[] Src, int idxS, uint n)
        {
            for (int i = 0; i < n/4; i++)
            {
                des[idxD] = ToUInt16(Src, idxS);
                idxS += 2;
                des[idxD+1] = ToUInt16(Src, idxS);
                idxS += 2;
                idxD +=2;
            }
        }

        /// <summary>
        /// Writes a font file into flash from LANGUAGE_LOCATION at the current baud rate and word
        /// order, without switching to boot. Errors go to OnUpdateException and make the result
        /// false.
        /// </summary>
        public void UpdateFont(string filePath)
        {
            bool ok = true;
            UInt32 numPages;
            UInt32 addr = LANGUAGE_LOCATION;
            UInt16[] datAdr = new UInt16[122];

            try
            {
                using (System.IO.FileStream fs = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    double oneProz = 1.0d / fs.Length * 100.0d;
                    // Pages to erase, rounded up: a 5000-byte file erases 3.
                    numPages = (uint)(fs.Length / PAGESIZE);
                    if (fs.Length % PAGESIZE > 0)
                        numPages++;
                    
                    // Unlike in UpdateSensor, a failure here aborts the update.
                    _fa450Sens.setFactoryMode();
                    _fa450Sens.MBMaster.Transport.ReadTimeout = 3000;
                    _fa450Sens.EraseFlash(addr, numPages);
                    // Frames round up and the buffer holds whole frames, so its zero tail pads the
                    // last one. For example, 500 bytes give 3 frames, written at
                    // LANGUAGE_LOCATION, +240 and +480.
                    long numFrames = (fs.Length / 240);
                    if (fs.Length % 240 > 0)
                        numFrames++;
                    byte[] buf = new byte[numFrames * 240];

                    fs.Read(buf, 0, (int)(fs.Length));
                    long pos = 0;

                    while (pos < numFrames*240)
                    {
                        int bufIndex = 0;
                        // The address goes in from index 0, ahead of the 120 data registers copied
                        // from index 2.
                        _fa450Sens.WrU32(ref datAdr, ref bufIndex, addr);
                        MemCopyBytesToMB(ref datAdr, 2, ref buf, (int)pos, 240);
                        _fa450Sens.WriteMultipleRegisters(MOD_ADR_WRITE_FLASH, datAdr);
                        pos += 240;
                        addr += 240;
                        OnUpdateDataBytePos((int)pos);
                        OnUpdateProgress((int)(oneProz * Math.Min(pos, fs.Length)));
                    }
                }
            }
            catch (Exception ex)
            {
                ok = false;
                OnUpdateException(ex);
            }
            // Cleanup runs even after a failure: language is reset to 0, the device restarts and
            // the port is closed. The result is reported once, after it.
            _fa450Sens.MBMaster.Transport.ReadTimeout = FA450_ModBus.MB_RTU_READ_TO;
            _fa450Sens.setLanguage(0);
            _fa450Sens.resetDevice();
            if (_serialPort.IsOpen)
                _serialPort.Close();
            OnUpdateResult(ok);

        }

        /// <summary>
        /// Decodes the four 32-bit values at the start of a font file in host byte order. The file
        /// must still exceed 428 bytes, although only the first 16 are used.
        /// </summary>
        public FontHeader getFontHdr(string filePath)
        {
            FontHeader d;
            d = new FontHeader();
            byte[] buf = new byte[PAGESIZE];

            using (System.IO.FileStream fs = System.IO.File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                if (fs.Length > 428)
                {
                    fs.Read(buf, 0, 428);
                }
                else
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");
            }
            d.Length = BitConverter.ToUInt32(buf, 0);
            d.Crc = BitConverter.ToUInt32(buf, 4);
            d.Signature = BitConverter.ToUInt32(buf, 8);
            d.Version = BitConverter.ToUInt32(buf, 12);

            return d;
        }

    }
}
