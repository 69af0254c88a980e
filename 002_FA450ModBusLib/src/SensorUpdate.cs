/*
 * Base class for the sensor flashers: it holds the sensor and serial port, forwards progress,
 * position, exception and result to event subscribers, and cuts byte buffers into Modbus register
 * frames. Subclasses call cpBytetoUInt16 repeatedly on a buffer until its index reaches the end,
 * sending each frame. Every call adds the bytes taken to NumTxBytes, which subclasses zero before
 * a transfer and use for progress.
 */
using System;
using System.Runtime.InteropServices;

namespace FA450_ModBusLib
{
    public abstract class SensorUpdate
    {
        public delegate void ReportUdProgress(int prog);
        public delegate void ReportSectorPos(int pos);
        public delegate void ReportDataBytePos(int pos);
        public delegate void ReportException(Exception ex);
        public delegate void ReportUdResult(bool res);


        private const UInt16 MOD_ADR_RESET_DEV_TO_BOOT = 0xFBC4;

        protected FA450_ModBus _fa450Sens = null;
        protected System.IO.Ports.SerialPort _serialPort = null;

        /// <summary>
        /// 246 bytes is 123 registers, the most that one Modbus write-multiple-registers request
        /// carries.
        /// </summary>
        protected const byte MB_MAX_FRAME_DAT = 246;
        protected int NumTxBytes = 0;

        public event ReportUdProgress ReportUpdateProgress;
        protected virtual void OnUpdateProgress(int prog)
        {
            ReportUpdateProgress?.Invoke(prog);
        }
        public event ReportSectorPos ReportUpdateSectorPos;
        protected virtual void OnUpdateSectorPos(int pos)
        {
            ReportUpdateSectorPos?.Invoke(pos);
        }
        public event ReportDataBytePos ReportUpdateDataBytePos;
        protected virtual void OnUpdateDataBytePos(int pos)
        {
            ReportUpdateDataBytePos?.Invoke(pos);
        }
        public event ReportException ReportUpdateException;
        protected virtual void OnUpdateException(Exception ex)
        {
            ReportUpdateException?.Invoke(ex);
        }
        public event ReportUdResult ReportUpdateResult;
        protected virtual void OnUpdateResult(bool res)
        {
            ReportUpdateResult?.Invoke(res);
        }

        public abstract BootHeader getBootHdr(string filePath);

        public SensorUpdate(FA450_ModBus sens, System.IO.Ports.SerialPort comPort)
        {
            _fa450Sens = sens;
            _serialPort = comPort;
        }

        /// <summary>
        /// byteVal0 sits at offset 1 and byteVal1 at offset 0 over ushortVal, so on a little-endian
        /// host byteVal0 is the high byte.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct USHORT_UNION
        {
            [FieldOffset(1)]
            public byte byteVal0;
            [FieldOffset(0)]
            public byte byteVal1;
            [FieldOffset(0)]
            public UInt16 ushortVal;
        }


        /// <summary>
        /// Timeouts and invalid-operation errors from the write are ignored; any other exception
        /// reaches the caller.
        /// </summary>
        public void resetDeviceToBoot()
        {
            try
            {
                _fa450Sens.writeSecureRegister(MOD_ADR_RESET_DEV_TO_BOOT, 0);
            }
            catch (InvalidOperationException) { }
            catch (TimeoutException) { }
        }

        /// <summary>
        /// Takes up to 246 bytes from index and advances it. From 1968 in a 2048-byte buffer, the
        /// 80 bytes left become 40 registers; 5 bytes left become 3 registers, with the odd byte
        /// paired with a zero second byte. When nothing is left, it returns null.
        /// </summary>
        protected UInt16[] cpBytetoUInt16(byte[] dat, ref int index)
        {
            int rest = dat.Length - index;
            UInt16[] retVal;
            if (rest >= MB_MAX_FRAME_DAT)
            {
                retVal = new UInt16[MB_MAX_FRAME_DAT / 2];
                NumTxBytes += MB_MAX_FRAME_DAT;
                for (int i = 0; i < MB_MAX_FRAME_DAT / 2; i++)
                {
                    retVal[i] = ToUInt16(dat, index);
                    index += 2;
                }
            }
            else if (rest > 0)
            {
                retVal = new UInt16[rest / 2 + rest % 2];
                NumTxBytes += rest;
                for (int i = 0; i < rest / 2; i++)
                {
                    retVal[i] = ToUInt16(dat, index);
                    index += 2;
                }
                if ((rest % 2) == 1)
                {
                    byte[] b = new byte[2];
                    b[0] = dat[index];
                    b[1] = 0;
                    retVal[rest / 2] = ToUInt16(b, 0);
                    index++;
                }
            }
            else
            {
                index = dat.Length;
                return null;
            }

            return retVal;
        }

        /// <summary>
        /// Reads two bytes as one register, with the first byte high on a little-endian host: 0x12,
        /// 0x34 give 0x1234.
        /// </summary>
        protected UInt16 ToUInt16(byte[] dat, int index)
        {
            USHORT_UNION s = new USHORT_UNION();
            s.byteVal0 = dat[index++];
            s.byteVal1 = dat[index];
            return s.ushortVal;
        }

        public abstract void UpdateSensor(string filePath);
    }
}
