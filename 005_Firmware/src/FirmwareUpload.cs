/*
 * Shared base for the device uploaders. It holds the Modbus client and the settings, raises the
 * progress, position, exception and result events, and supplies helpers that subclasses chain
 * inside their Upload. Byte buffers become 16-bit register words, first byte high on a
 * little-endian host, in one of two ways: chunks of up to 246 bytes that advance the caller's
 * index and add to NumTxBytes, or fixed 240-byte frames. CheckFirmware parses a file header
 * through ProgramFile and compares its signature with one the device reports. UpdateBootloader is
 * a full path of its own: factory mode, erase, 240-byte flash writes from 0x8000000, then
 * resetDevice.
 */
using ModbusLib;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Firmware
{
    public abstract class FirmwareUpload
    {
        public delegate void ReportUpProgress(int prog);
        public event ReportUpProgress ReportUploadProgress;
        protected virtual void OnUpdateProgress(int prog)
        {
            ReportUploadProgress?.Invoke(prog);
        }

        public delegate void ReportSectorPos(int pos);
        public event ReportSectorPos ReportUpdateSectorPos;
        protected virtual void OnUpdateSectorPos(int pos)
        {
            if (ReportUpdateSectorPos == null) return;
            ReportUpdateSectorPos(pos);
        }

        public delegate void ReportDataBytePos(int pos);
        public event ReportDataBytePos ReportUpdateDataBytePos;
        protected virtual void OnUpdateDataBytePos(int pos)
        {
            if (ReportUpdateDataBytePos == null) return;
            ReportUpdateDataBytePos(pos);
        }

        public delegate void ReportException(Exception ex);
        public event ReportException ReportUpdateException;
        protected virtual void OnUpdateException(Exception ex)
        {
            ReportUpdateException?.Invoke(ex);
        }

        public delegate void ReportUpResult(bool res);
        public event ReportUpResult ReportUploadResult;
        protected virtual void OnUpdateResult(bool res)
        {
            // Every Upload ends here.
            ReportUploadResult?.Invoke(res);
        }

        /// <summary>
        /// The explicit layout lays the two bytes over the ushort, with byteVal0 at the higher
        /// address. On a little-endian host byteVal0 becomes the high byte, so writing 0x12 and
        /// then 0x34 gives 0x1234.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        protected struct USHORT_UNION
        {
            [FieldOffset(1)]
            public byte byteVal0;
            [FieldOffset(0)]
            public byte byteVal1;
            [FieldOffset(0)]
            public ushort ushortVal;
        }

        protected ModbusLib.CS_Modbus _modbus;
        protected FirmwareUploadSettings _settings;
        /// <summary>
        /// Largest data payload of one register write, in bytes; 246 bytes are 123 registers.
        /// </summary>
        protected const byte MB_MAX_FRAME_DATA_LENGTH = 246;
        /// <summary>
        /// Running count of file bytes packed by cpBytetoUInt16, padding excluded; uploaders that
        /// scale progress by it set it to 0 first.
        /// </summary>
        protected int NumTxBytes;
        public abstract void Upload(string filePath, int ReadTOut = 0, int WriteTOut = 0);

        public FirmwareUpload() { }

        public FirmwareUpload(ModbusLib.CS_Modbus modbus, FirmwareUploadSettings settings)
        {
            _modbus = modbus;
            _settings = settings;
        }

        /// <summary>
        /// The upper 16 bits give the major number and the lower 16 give the minor, padded to two
        /// digits: 0x00010005 gives "1.05".
        /// </summary>
        public static string Codeversion2String(uint version)
        {
            return (version >> 16).ToString() + "." + (version & 0xffff).ToString("D2");
        }

        /// <summary>
        /// Polls the code signature up to nTry times and sleeps timeout ms after each
        /// TimeoutException. It returns the milliseconds counted from before the first try, or 0
        /// when every try times out; any other exception leaves at once.
        /// </summary>
        public int TryToConnect(int nTry, int timeout)
        {
            DateTime dt = DateTime.Now;
            while (nTry > 0)
            {
                try
                {
                    _modbus.GetCodeSignature();
                    // The whole elapsed time in milliseconds: 1.2 s returns 1200.
                    return (int)(DateTime.Now - dt).TotalMilliseconds;
                }
                catch (System.TimeoutException)
                {
                    Thread.Sleep(timeout);
                }
                nTry--;
            }
            return 0;
        }

        /// <summary>
        /// The reset is written with a zero guard code, and the 3 s sleep gives the device time to
        /// restart. InvalidOperationException and TimeoutException are swallowed, so a reset that
        /// gets no reply does not fail the caller; other exceptions still propagate.
        /// </summary>
        public void resetDeviceToBoot()
        {
            const uint guardCode = 0;
            try
            {
                _modbus.writeSecureRegister(CS_Modbus.MOD_ADR_RESET_DEV_TO_BOOT, guardCode);
                Thread.Sleep(3000);
            }
            catch (System.InvalidOperationException) { }
            catch (System.TimeoutException) { }
        }

        /// <summary>
        /// Packs the next chunk of dat, from index on, into registers and moves index past it.
        /// Example: a 256-byte page gives 246 bytes (123 words) on the first call and 10 bytes (5
        /// words) on the second. Index then equals 256, so the caller's loop ends. With no bytes
        /// left it returns null and sets index to the end.
        /// </summary>
        protected ushort[] cpBytetoUInt16(byte[] dat, ref int index)
        {
            int leftBytes = dat.Length - index;
            ushort[] data;

            if (leftBytes >= MB_MAX_FRAME_DATA_LENGTH)
            {
                data = new ushort[MB_MAX_FRAME_DATA_LENGTH / 2];
                NumTxBytes += MB_MAX_FRAME_DATA_LENGTH;
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = ToUInt16(dat, index);
                    index = index + 2;
                }
            }
            else if (leftBytes > 0) // Letzter Block
            {
                data = new ushort[leftBytes / 2 + (leftBytes & 1)]; // Ganze Zahl oder Aufrunden bei ungerader Zahl
                NumTxBytes += leftBytes;
                for (int i = 0; i < leftBytes / 2; i++)
                {
                    data[i] = ToUInt16(dat, index);
                    index = index + 2;
                }
                if ((leftBytes & 1) == 1) // Byteanzahl ist ungerade
                {
                    // The odd last byte is paired with 0, so 5 bytes left give three words, the
                    // last being that byte shifted into the high half; NumTxBytes grows by 5, not
                    // 6.
                    byte[] lastPair = new byte[2];
                    lastPair[0] = dat[index];
                    lastPair[1] = 0;
                    data[data.Length - 1] = ToUInt16(lastPair, 0);
                    index++;
                }
            }
            else
            {
                index = dat.Length;
                return null;
            }
            return data;
        }

        /// <summary>
        /// Joins dat[index] and dat[index + 1] into one register through USHORT_UNION, first byte
        /// high; index + 1 must lie within dat.
        /// </summary>
        protected ushort ToUInt16(byte[] dat, int index)
        {
            USHORT_UNION shortVar;
            shortVar.ushortVal = 0;

            shortVar.byteVal0 = dat[index++];
            shortVar.byteVal1 = dat[index];

            return shortVar.ushortVal;
        }

        /// <summary>
        /// ProgramFile.Read also checks file size, header length and checksum, and it throws
        /// InvalidFlashFileException on each; only a file that passes reaches the signature
        /// comparison.
        /// </summary>
        public void CheckFirmware(String firmwarePath, UInt32 signature)
        {
            ProgramFile file = new ProgramFile();
            file.Read(firmwarePath, _settings.HeaderOffset);

            if (signature != file.Header.CodeSignature)
            {
                throw new InvalidFlashFileException("Chosen file does not fit to device...");
            }
        }

        /// <summary>
        /// Copies n / 4 groups of four bytes into pairs of registers, so n = 240 fills 120 words,
        /// the size of the buffers the callers pass. Bytes beyond a multiple of four are not
        /// copied, and Src must hold idxS + n bytes.
        /// </summary>
        protected void MemCopyBytesToMB(ref ushort[] des, int idxD, ref byte[] Src, int idxS, uint n)
        {
            for (int i = 0; i < (n / 4); i++)
            {
                des[idxD] = ToUInt16(Src, idxS);
                idxS += 2;
                des[idxD + 1] = ToUInt16(Src, idxS);
                idxS += 2;
                idxD += 2;
            }
        }

        /// <summary>
        /// Only InvalidOperationException is swallowed here; a TimeoutException from the erase
        /// write still reaches the caller.
        /// </summary>
        public void EraseBootloader()
        {
            UInt32 guardCode = 0x4F50454E;
            Int32 readTimeout = _modbus.MBMaster.Transport.ReadTimeout;
            // Erasing takes longer than a normal reply, so the read timeout is raised and then
            // restored afterwards, after a timeout too.
            _modbus.MBMaster.Transport.ReadTimeout = 7000;
            try
            {
                _modbus.writeSecureRegister(0xEC50, guardCode);
            }
            catch (System.InvalidOperationException) { }
            finally
            {
                _modbus.MBMaster.Transport.ReadTimeout = readTimeout;
            }
        }

        /// <summary>
        /// Factory mode is set before the try, so a failure there propagates instead of being
        /// reported. Everything after it is caught and passed to OnUpdateException, and resetDevice
        /// follows in every caught case. It returns false on failure and raises no result event
        /// itself.
        /// </summary>
        public bool UpdateBootloader(String filePath)
        {
            _modbus.setFactoryMode();
            bool res = true;
            int dataBytePos = 0;
            uint address = 0;
            ushort[] data = new ushort[120];

            try
            {
                // Inside the try, so that the device is reset after a failed erase too.
                EraseBootloader();
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    double proz = (double)100 / fs.Length;
                    long cntFrames = fs.Length / 240;
                    if ((fs.Length % 240) > 0) cntFrames++;
                    // The buffer is rounded up to whole 240-byte frames and starts zeroed, so the
                    // last frame is padded with zeros: a 500-byte file gives 3 frames and 720
                    // bytes, the last frame holding 20 data bytes.
                    byte[] fileData = new byte[cntFrames * 240];
                    fs.Read(fileData, 0, (int)fs.Length);
                    // Flash addresses step by 240 per frame, in step with dataBytePos.
                    address = 0x8000000;
                    while (dataBytePos < (cntFrames * 240))
                    {
                        MemCopyBytesToMB(ref data, 0, ref fileData, dataBytePos, 240);
                        _modbus.WriteFlash(address, data);
                        dataBytePos += 240;
                        address += 240;
                        OnUpdateDataBytePos(dataBytePos);
                        // proz is 100 / file length; the padding of the final block is not counted.
                        OnUpdateProgress((int)(proz * Math.Min(dataBytePos, fs.Length)));
                    }
                }
            }
            catch (Exception ex)
            {
                res = false;
                OnUpdateException(ex);
            }
            _modbus.resetDevice();
            return res;
        }
    }
}
