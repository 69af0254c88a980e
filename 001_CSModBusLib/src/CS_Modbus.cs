/*
 * Wraps an NModbus master and a slave id into a register-level client for one device. Typed
 * getters and setters read or write holding registers through that master, splitting 32-bit values
 * and floats into two registers in the chosen word order and packing strings as UTF-8, two bytes
 * per register with the high byte first. Fixed addresses reach device functions such as serial,
 * versions, factory mode, reset, code signature and flash writes; the factory and reset calls go
 * through writeSecureRegister, which appends a key built from the address and the value. The
 * master must be set, by constructor or MBMaster, before any device call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ModbusLib
{
    public class CS_Modbus
    {
        /// <summary>
        /// Each *_PROD address is this base plus an offset; for example MOD_ADR_HW_VERSION_PROD is
        /// 60008.
        /// </summary>
        public const ushort PRODOFFSET_BASIC = 60000;
        public const ushort MOD_ADR_SERIAL = 0;
        public const ushort MOD_ADR_SERIAL_PROD = PRODOFFSET_BASIC + 0;
        public const ushort MOD_ADR_SW_VERSION = 2;
        public const ushort MOD_ADR_HW_VERSION = 4;
        public const ushort MOD_ADR_HW_VERSION_PROD = PRODOFFSET_BASIC + 8;
        public const ushort MOD_ADR_PRODUCTION_CODE = 6;
        public const ushort MOD_ADR_PRODUCTION_CODE_PROD = PRODOFFSET_BASIC + 12;
        public const ushort MOD_ADR_PRODUCTION_DATE = 8;
        public const ushort MOD_ADR_PRODUCTION_DATE_PROD = PRODOFFSET_BASIC + 16;
        public const ushort MOD_ADR_FACTORY = 64444;
        public const ushort MOD_ADR_RESET_DEV = 64448;
        public const ushort MOD_ADR_RESET_DEV_TO_BOOT = 64452;
        public const ushort MOD_ADR_CODESIGNATURE = 65000;
        public const ushort MOD_ADR_CODESIG_APP = 0x10;
        public const ushort MOD_ADR_ERASEExtFLASH = 3498;
        public const ushort MOD_ADR_WriteExtFLASH = 3500;
        public const ushort MOD_ADR_Write_FLASH = 61068;
        // The external erase answers only after about a minute.
        public const int ERASE_EXT_FLASH_TO = 70000;

        /// <summary>
        /// Stays null after the parameterless constructor, and every register method dereferences
        /// it, so MBMaster must be assigned first.
        /// </summary>
        protected NModbus.IModbusMaster _mMaster = null;
        protected byte _slaveId = 1;
        /// <summary>
        /// Used by RdFloat, WrFloat, RdU32 and WrU32, and through them by getFloat, setFloat,
        /// getU32, setU32, AddressFrame, EraseExtFlash and ToVersionString; writeSecureRegister
        /// ignores it.
        /// </summary>
        private eMbWordOrder _WordOrder = eMbWordOrder.CDAB;

        public CS_Modbus()
        {
        }
        public CS_Modbus(NModbus.IModbusMaster mMaster, byte Id = 1)
        {
            _mMaster = mMaster;
            _slaveId = Id;
        }
        public NModbus.IModbusMaster MBMaster
        {
            get { return _mMaster; }
            set { _mMaster = value; }
        }
        //从机ID
        public byte SlaveId
        {
            get { return _slaveId; }
            set { _slaveId = value; }
        }
        //浮点数根据字节序类型
        public eMbWordOrder WordOrder
        {
            get { return _WordOrder; }
            set { _WordOrder = value; }
        }


        /// <summary>
        /// Overlays two 16-bit words, a 32-bit integer and a float on the same four bytes, so
        /// writing one member and reading another reinterprets the bits with no numeric conversion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct FLOAT_UNION
        {
            [FieldOffset(0)]
            public UInt16 ushortVal0;

            [FieldOffset(2)]
            public UInt16 ushortVal1;

            [FieldOffset(0)]
            public UInt32 dwordVal;

            [FieldOffset(0)]
            public float floatVal;
        }

        /// <summary>
        /// Reads two registers starting at index and advances index by two. On a little-endian
        /// host, CDAB takes the first register as the low word: registers 0x0000, 0x3F80 give 1.0f,
        /// while ABCD needs 0x3F80, 0x0000.
        /// </summary>
        public float RdFloat(UInt16[] dat, ref int index)
        {
            FLOAT_UNION tx;
            tx = new FLOAT_UNION();
            // Only CDAB is tested, so every other WordOrder value, aliases included, takes the
            // ABCD branch.
            if (_WordOrder == eMbWordOrder.CDAB)
            {
                tx.ushortVal0 = dat[index++];
                tx.ushortVal1 = dat[index++];
            }
            else
            {
                tx.ushortVal1 = dat[index++];
                tx.ushortVal0 = dat[index++];
            }
            return tx.floatVal;
        }
        /// <summary>
        /// Only elements of buf are written; the caller must leave two free slots from index, which
        /// advances by two.
        /// </summary>
        public void WrFloat(ref UInt16[] buf, ref int index, float dat)
        {
            FLOAT_UNION tx;
            tx = new FLOAT_UNION();
            tx.floatVal = dat;
            if (_WordOrder == eMbWordOrder.CDAB)
            {
                buf[index++] = tx.ushortVal0;
                buf[index++] = tx.ushortVal1;
            }
            else
            {
                buf[index++] = tx.ushortVal1;
                buf[index++] = tx.ushortVal0;
            }
        }
        /// <summary>
        /// Same layout as RdFloat but returns the raw 32 bits; under CDAB, registers 0x0005, 0x0001
        /// give 0x00010005.
        /// </summary>
        public UInt32 RdU32(UInt16[] dat, ref int index)
        {
            FLOAT_UNION tx;
            tx = new FLOAT_UNION();
            if (_WordOrder == eMbWordOrder.CDAB)
            {
                tx.ushortVal0 = dat[index++];
                tx.ushortVal1 = dat[index++];
            }
            else
            {
                tx.ushortVal1 = dat[index++];
                tx.ushortVal0 = dat[index++];
            }
            return tx.dwordVal;
        }
        public void WrU32(ref UInt16[] buf, ref int index, UInt32 dat)
        {
            FLOAT_UNION tx;
            tx = new FLOAT_UNION();
            tx.dwordVal = dat;
            if (_WordOrder == eMbWordOrder.CDAB)
            {
                buf[index++] = tx.ushortVal0;
                buf[index++] = tx.ushortVal1;
            }
            else
            {
                buf[index++] = tx.ushortVal1;
                buf[index++] = tx.ushortVal0;
            }
        }
        /// <summary>
        /// Packs UTF-8 bytes two per register, high byte first, and always ends with a zero byte.
        /// "AB" gives 0x4142, 0x0000; "ABC" gives 0x4142, 0x4300; an empty string gives a single
        /// 0x0000.
        /// </summary>
        public UInt16[] StringToRegister(string dat)
        {
            UInt16[] ret;
            int i;
            byte[] oBytes = System.Text.Encoding.UTF8.GetBytes(dat);
            // One register more than the full byte pairs, to hold the odd last byte or the zero
            // terminator.
            ret = new ushort[(oBytes.Length >> 1) + 1];
            for (i = 0; i < (ret.Length - 1); i++)
            {
                ret[i] = (UInt16)((oBytes[(i << 1) + 0] << 8) | oBytes[(i << 1) + 1]);
            }
            if ((oBytes.Length & 0x01) == 0x01)
            {
                ret[i] = (UInt16)((oBytes[(i << 1) + 0] << 8));
            }
            else
            {
                ret[i] = 0;
            }
            return ret;
        }
        /// <summary>
        /// Reverses StringToRegister by splitting each register high byte first. dat must hold at
        /// least one register, and a zero first byte returns an empty string without decoding.
        /// </summary>
        public string RegisterToString(UInt16[] dat)
        {
            string oRet = "";
            List<byte> oStr = new List<byte>();
            foreach (UInt16 oVal in dat)
            {
                oStr.Add((byte)(oVal >> 8));
                oStr.Add((byte)oVal);
            }
            if (oStr[0] != 0)
            {
                oRet = System.Text.Encoding.UTF8.GetString(oStr.ToArray());
                // Cutting at the first NUL drops the terminator StringToRegister adds and any zero
                // bytes after it.
                int oEnd = oRet.IndexOf('\0');
                if (oEnd >= 0)
                {
                    oRet = oRet.Substring(0, oEnd);
                }
            }
            return oRet;
        }
        public void WriteMultipleRegisters(UInt16 startAddress, UInt16[] data)
        {
            _mMaster.WriteMultipleRegisters(_slaveId, startAddress, data);
        }
        public UInt16[] ReadHoldingRegisters(UInt16 startAddress, UInt16 num)
        {
            return _mMaster.ReadHoldingRegisters(_slaveId, startAddress, num);
        }
        public bool[] ReadCoils(UInt16 startAddress, UInt16 numberOfPoints)
        {
            return _mMaster.ReadCoils(_slaveId, startAddress, numberOfPoints);
        }
        public void WriteMultipleCoils(UInt16 startAddress, bool[] data)
        {
            _mMaster.WriteMultipleCoils(_slaveId, startAddress, data);
        }
        /// <summary>
        /// Reads two registers from adr and decodes them with the current WordOrder; setFloat
        /// writes the same two registers back.
        /// </summary>
        public float getFloat(UInt16 adr)
        {
            int oIndex = 0;
            return RdFloat(ReadHoldingRegisters(adr, 2), ref oIndex);
        }
        public void setFloat(UInt16 adr, float val)
        {
            int oIndex = 0;
            UInt16[] oDat = new UInt16[2];
            WrFloat(ref oDat, ref oIndex, val);
            WriteMultipleRegisters(adr, oDat);
        }
        public UInt32 getU32(UInt16 adr)
        {
            int oIndex = 0;
            return RdU32(ReadHoldingRegisters(adr, 2), ref oIndex);
        }
        public void setU32(UInt16 adr, UInt32 val)
        {
            int oIndex = 0;
            UInt16[] oDat = new UInt16[2];
            WrU32(ref oDat, ref oIndex, val);
            WriteMultipleRegisters(adr, oDat);
        }
        public void setU16(UInt16 adr, UInt16 dat)
        {
            UInt16[] oDat = new UInt16[1];
            oDat[0] = dat;
            WriteMultipleRegisters(adr, oDat);
        }
        public UInt16 getU16(UInt16 adr)
        {
            return ReadHoldingRegisters(adr, 1)[0];
        }
        /// <summary>
        /// Sends four registers: the low and high words of the value's low 32 bits, then the same
        /// two words of KEY. As ^ binds looser than +, KEY is ((adr &lt;&lt; 16) + adr) XOR
        /// 0xAA5555AA XOR value; for adr 1 and value 0 that is 0xAA5455AB, sent as 0, 0, 0x55AB,
        /// 0xAA54.
        /// </summary>
        public void writeSecureRegister(UInt16 adr, UInt64 value)
        {
            UInt64 KEY = (UInt64)(adr << 16) + adr ^ 0xAA5555AA ^ value;
            UInt16[] data = new UInt16[4];
            data[0] = (UInt16)((value) & 0xFFFF);
            data[1] = (UInt16)((value >> 16) & 0xFFFF);
            data[2] = (UInt16)((KEY) & 0xFFFF);
            data[3] = (UInt16)((KEY >> 16) & 0xFFFF);
            WriteMultipleRegisters(adr, data);
        }
        public void setSecureFloat(UInt16 adr, float val)
        {
            // Takes the float's IEEE bit pattern, so 1.0f becomes 0x3F800000 and is sent as
            // 0x0000, 0x3F80 whatever WordOrder is.
            UInt64 value = BitConverter.ToUInt32(BitConverter.GetBytes(val), 0);
            writeSecureRegister(adr, value);
        }
        public void WriteSingleCoil(UInt16 coilAddress, bool value)
        {
            _mMaster.WriteSingleCoil(_slaveId, coilAddress, value);
        }
        public string MBDataToString(UInt16[] dat)
        {
            return RegisterToString(dat);
        }
        public UInt16[] StringToMBData(string dat)
        {
            return StringToRegister(dat);
        }
        /// <summary>
        /// Unix seconds (UTC) to DateTime, as ProgramFile reads its pack date.
        /// </summary>
        public DateTime ToCSharpTime(UInt64 unixTime)
        {
            // The result has DateTimeKind.Unspecified; ToUnixtime subtracts the same epoch, so
            // whole seconds survive a round trip.
            return (new DateTime(1970, 1, 1)).AddSeconds(unixTime);
        }
        public UInt64 ToUnixtime(DateTime date)
        {
            return (UInt64)(date - new DateTime(1970, 1, 1)).TotalSeconds;
        }
        /// <summary>
        /// Two registers read as one U32 in WordOrder: high word major, low word minor ("1.05").
        /// </summary>
        public string ToVersionString(UInt16[] dat)
        {
            int oIndex = 0;
            UInt32 version = RdU32(dat, ref oIndex);
            // The minor part is padded to two digits: 0x00010005 gives "1.05", 0x0002000C gives
            // "2.12".
            return (version >> 16).ToString() + "." + (version & 0xffff).ToString("D2");
        }
        /// <summary>
        /// Inverse of ToVersionString: "1.05" splits into 1 and 5 and gives 0x10005. The text needs
        /// a dot with numbers on both sides, or Parse or the index throws.
        /// </summary>
        public UInt64 VersionStringToUlong(string version)
        {
            string[] parts = version.Split('.');
            return (UInt32.Parse(parts[0]) << 16) | UInt32.Parse(parts[1]);
        }
        public string getSerial()
        {
            // Decimal text of the two serial registers read as a U32 in WordOrder.
            return getU32(MOD_ADR_SERIAL).ToString();
        }
        /// <summary>
        /// Secure write of the serial number to MOD_ADR_FACTORY; its complement leaves factory mode.
        /// </summary>
        public void setFactoryMode()
        {
            // The serial is read from the device and parsed back to a number, so factory mode
            // needs a working connection and a read before the secure write.
            writeSecureRegister(MOD_ADR_FACTORY, Convert.ToUInt64(getSerial()));
        }
        /// <summary>
        /// The device restarts at once, so a missing or refused reply is expected.
        /// </summary>
        public void resetDevice()
        {
            try
            {
                writeSecureRegister(MOD_ADR_RESET_DEV, 0);
            }
            catch (System.InvalidOperationException) { }
            catch (System.TimeoutException) { }
        }
        public UInt32 GetCodeSignature()
        {
            // Reads two registers at 65000; GetCodeSignatureApp reads them at 16.
            return getU32(MOD_ADR_CODESIGNATURE);
        }
        public UInt32 GetCodeSignatureApp()
        {
            return getU32(MOD_ADR_CODESIG_APP);
        }
        /// <summary>
        /// [U32 address, data] to the internal flash.
        /// </summary>
        public void WriteFlash(UInt32 address, UInt16[] data)
        {
            WriteMultipleRegisters(MOD_ADR_Write_FLASH, AddressFrame(address, data));
        }
        public void WriteExtFlash(UInt32 address, UInt16[] data)
        {
            WriteMultipleRegisters(MOD_ADR_WriteExtFLASH, AddressFrame(address, data));
        }
        /// <summary>
        /// Builds [address words in WordOrder, data...], two registers longer than data. Under CDAB
        /// on a little-endian host, address 0x00012345 with data {7} gives 0x2345, 0x0001, 7.
        /// </summary>
        private UInt16[] AddressFrame(UInt32 address, UInt16[] data)
        {
            int oIndex = 0;
            UInt16[] oDat = new UInt16[data.Length + 2];
            WrU32(ref oDat, ref oIndex, address);
            Array.Copy(data, 0, oDat, 2, data.Length);
            return oDat;
        }
        /// <summary>
        /// Sends address and count as two U32 values in four registers.
        /// </summary>
        public void EraseExtFlash(UInt32 address, UInt32 count)
        {
            int oIndex = 0;
            UInt16[] oDat = new UInt16[4];
            WrU32(ref oDat, ref oIndex, address);
            WrU32(ref oDat, ref oIndex, count);
            // The long timeout is set on the shared transport only for this write, and finally
            // restores the old value even when the write throws.
            int readTimeout = _mMaster.Transport.ReadTimeout;
            _mMaster.Transport.ReadTimeout = ERASE_EXT_FLASH_TO;
            try
            {
                WriteMultipleRegisters(MOD_ADR_ERASEExtFLASH, oDat);
            }
            finally
            {
                _mMaster.Transport.ReadTimeout = readTimeout;
            }
        }
        /// <summary>
        /// 0 while the device answers a short read, 1 while it does not. Never throws.
        /// </summary>
        public int GetStatusConn()
        {
            try
            {
                // One register is enough to probe the link; a null master also lands in the catch
                // and yields 1.
                ReadHoldingRegisters(MOD_ADR_SERIAL, 1);
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }

    /// <summary>
    /// The three long names are aliases of the two base values, so code that compares values sees
    /// only CDAB or ABCD.
    /// </summary>
    public enum eMbWordOrder
    {
        CDAB = 0xCDAB,
        ABCD = 0xABCD,
        MbWordOrder_0xCDAB = CDAB,
        MbWordOrder_0xABCD = ABCD,
        MB_WORDORDER_LITTLEENDIAN = CDAB
    }

    /// <summary>
    /// A message with its own function code: start register, register count, byte count and the
    /// registers, as a write of several registers is framed. The reply carries the start register
    /// and the count.
    /// </summary>
    public class ModbusCustomMes : NModbus.IModbusMessage
    {
        private UInt16 _startAddress;
        private NModbus.Data.RegisterCollection _data = new NModbus.Data.RegisterCollection();

        public ModbusCustomMes()
        {
        }
        /// <summary>
        /// data becomes the register block sent by ProtocolDataUnit; the parameterless form starts
        /// with an empty collection and start register 0.
        /// </summary>
        public ModbusCustomMes(byte functionCode, byte slaveAddress, UInt16 startAddress, NModbus.Data.RegisterCollection data)
        {
            FunctionCode = functionCode;
            SlaveAddress = slaveAddress;
            _startAddress = startAddress;
            _data = data;
        }
        public byte FunctionCode { get; set; }
        public byte SlaveAddress { get; set; }
        public UInt16 StartAddress
        {
            get { return _startAddress; }
        }
        public byte[] ProtocolDataUnit
        {
            get
            {
                // Start register and register count go big-endian, followed by the block's byte
                // count and its registers in network order; two registers 0x0102, 0x0304 at start
                // 10 give function, 0x00, 0x0A, 0x00, 0x02, 0x04, 0x01, 0x02, 0x03, 0x04.
                List<byte> pdu = new List<byte> { FunctionCode, (byte)(_startAddress >> 8), (byte)_startAddress,
                    (byte)(_data.Count >> 8), (byte)_data.Count, _data.ByteCount };
                pdu.AddRange(_data.NetworkBytes);
                return pdu.ToArray();
            }
        }
        /// <summary>
        /// Keeps only slave address, function code and start register from the first four bytes of
        /// frame, which must hold at least that many; bytes after the fourth are not read.
        /// </summary>
        public void Initialize(byte[] frame)
        {
            SlaveAddress = frame[0];
            FunctionCode = frame[1];
            _startAddress = (UInt16)((frame[2] << 8) | frame[3]);
        }
    }
}
