/*
 * Exposes a humidity and dew-point measuring device's Modbus register map as typed get and set
 * calls, built on the register access of CS_Modbus. Each block method packs or unpacks a ushort
 * buffer using a running index, where each float or 32-bit value takes two registers. It then
 * reads or writes the buffer in one call at a fixed address constant. Each setter writes the same
 * layout that its getter reads, so field order must change in both together. Factory values are
 * read from low addresses but written through writeSecureRegister to separate *_PROD addresses.
 * The calibration-point transfers temporarily raise the shared transport read timeout and restore
 * it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Windows;
using ModbusLib;
using CalibrationPoint = FAxxCommon.Data.SensorCalibrationPoint;

namespace FA450_ModBusLib
{
	public class FA450_ModBus : CS_Modbus
	{
		#region Constructor
	
		#region ModBus adresses
		// --- ModBus register adresses ---------
		public const int MB_RTU_WRITE_TO	= 1000;    // ms
		public const int MB_RTU_READ_TO	= 1000;    // ms

		// Data Set that are defined in adresses 0x03e8 - 0x05DC
		public const ushort MOD_ADR_ACTUAL_DATA = 0x03E8; // start of actual data
		/// <summary>
		/// Measured values sit two registers apart because each is a 32-bit value, so the next
		/// value starts at base + 2 (0x03E8, 0x03EA, 0x03EC).
		/// </summary>
		public const ushort MOD_ADR_TEMP_C = 0x03E8; // Temperature in degree C
		public const ushort MOD_ADR_TEMP_F = 0x03EA; // Temperature in degree F
		public const ushort MOD_ADR_RELHUM = 0x03EC; // Relative humidity
		public const ushort MOD_ADR_FP = 0x03EE; // Frost point in degree C
		public const ushort MOD_ADR_DP = 0x03EE; // Dew Point in degree C
		public const ushort MOD_ADR_DEVSTAT = 0x044C; // Device state information

		public const ushort MOD_ADR_MODBUS_SETTING = 0x07D0; // Modbus settings
		public const ushort MOD_ADR_ANA_SET = 0x07D6; // analog output settings (if available)
		public const ushort MOD_ADR_SYS_PRES_SET = 0x07DC; // Pressure settings for cap. ratio (Ma001)
		public const ushort MOD_ADR_ONEPC_VAL = 0x07E2; // one point calibration settings
		public const ushort MOD_ADR_ONEPC_DAT = 0x07E4;
		public const ushort MOD_ADR_LOCATION = 0x07E8;
		public const ushort MOD_ADR_NEXTCAL_DATE = 0x07F0;
		public const ushort MOD_ADR_NEXTCAL_RT = 	0x07F2;
		public const ushort MOD_ADR_DISPSET = 0x080C;
		public const ushort MOD_ADR_LANGUAGE = 0x0810;
		public const ushort MOD_ADR_ALARMSET = 0x0816;
		public const ushort MOD_ADR_UNITSET = 0x0820;
		public const ushort MOD_ADR_REMOTE_CONNECTION_MODE = 0x082A;	// 0; disabled; 1: Enabled
		public const ushort MOD_ADR_ONEPC_DATE = 0x0992;
		public const ushort MOD_ADR_ONEPC_DATE1 = 0x0994;
		public const ushort MOD_ADR_MODBUS_MBWORDSWAPACT = 0x09C3;    // MbWordSwapAct
		
		public const ushort MOD_ADR_MBUS_DAT = 0x0BB8; // Data for Mbus option board
		public const ushort MOD_ADR_MBUS_VAL = 0x0BC2; // Value/Unit for Mbus
		public const ushort MOD_ADR_PROFI_DAT = 0x0D48; // Profibus slave address
		public const ushort MOD_ADR_PROFI_VAL = 0x0D4A; // Value/Unit for Profibus

		// Device Info Set that are defined in adresses 0x000a - 0x001c
		public const ushort MOD_ADR_CAL_DATE = 0x0A;	// UNIX date # from device
		/// <summary>
		/// Each *_PROD address is the write target for the plain read address above it; the getters
		/// read the plain address and the setters write the *_PROD one through writeSecureRegister.
		/// </summary>
		public const ushort MOD_ADR_CAL_DATE_PROD = 0xEA74;
		public const ushort MOD_ADR_PART_NUM = 0x0C;	// Part Number from Device
		public const ushort MOD_ADR_PART_NUM_PROD = 0xEA78;
		public const ushort MOD_ADR_RTCOUNT = 0x0E;	// RT Count from device
		public const ushort MOD_ADR_RTCOUNT_PROD = 0xEA7C;
		public const ushort MOD_ADR_CODESIG_APP = 0x10; // Code Signature from Application
		public const ushort MOD_ADR_CODESIG_APP_PROD = 0xEA80;
		public const ushort MOD_ADR_ATEXNUM = 0x12;	// ATEX Number from Device
		public const ushort MOD_ADR_ATEXNUM_PROD = 0xEA84;
		public const ushort MOD_ADR_OPTIONBOARD = 0x1C; // Built In OptionBoard

		// Analog output (if available)
		public const ushort MOD_ADR_AnalogState = 0xEC54;           // Input-Val: 0- ANRESET, 1- ANACALLOW, 2- ANACALHIGH
		public const ushort MOD_ADR_AnalogCurrentTest = 0xEC58;     // Input-Val: [4.0, 20.0] mA (-1.0 disables analog output)
		public const ushort MOD_ADR_AnalogCalLowVal = 0xEC5C;       // Input-Val: [3.5, 4.5] mA
		public const ushort MOD_ADR_AnalogCalHighVal = 0xEC60;      // Input-Val: [19.5, 20.5] mA
		public const ushort MOD_ADR_MB_TIMEOUT  = 0xEC62;           // [sec] fall-back to analog output set value after mb timeout

		public const ushort MOD_ADR_RAW_ACTUAL_DATA = 0xEE48; // start of actual raw data
		public const ushort MOD_ADR_CNTR = 0xEE48; // Resonator counter (R) raw data
		public const ushort MOD_ADR_FREQR = 0xEE4A; // Resonator Frequ (R) in Hz
		public const ushort MOD_ADR_CNTS = 0xEE4C; // Sensor counter (S) raw data
		public const ushort MOD_ADR_FREQS = 0xEE4E; // Sensor Frequ (S) in Hz
		public const ushort MOD_ADR_CNTM = 0xEE50; // Main counter (M) raw data
		public const ushort MOD_ADR_ACTAUTOCALOFFSET = 0xEE5E; // Autocalibration offset (dEw)
		public const ushort MOD_ADR_CAPRAT = 0xEE60; // (VpR)
		public const ushort MOD_ADR_TEMP_RAW = 0xEE62; // temperature in target is unit with no calibration offsets applied
		public const ushort MOD_ADR_CALVAL = 0xF230;
		public const ushort MOD_ADR_CALTEMPVAL = 0xF234;
		public const ushort MOD_ADR_BOUNDARY = 0xF236;
		public const ushort MOD_ADR_STDOFFSET = 0xF238;
		public const ushort MOD_ADR_AMBTEMPOFFSET = 0xF23A; 
		public const ushort MOD_ADR_LINEAR_COEF = 0xF23C; 
		public const ushort MOD_ADR_ONEPOINTCALIB = 0xF23E;
		public const ushort MOD_ADR_BOUNDARY_EXT = 0xF240;
		public const ushort MOD_ADR_INPUTFILTERGRADE = 0xF424;    // High byte: Index, lowbyte: length
		public const ushort MOD_ADR_CODESIGNATURE = 0xFDE8; // Code Signature (Ca000)
		public const ushort MOD_ADR_ERASE_FLASH = 0xF488; // Force (user row) flash erasure!

		public const ushort MOD_ADR_RELAIS = 0xF4EC;
		public const ushort MOD_ADR_RELAIS_CK = 0xF4ED;

		// Display Tests
		public const ushort MOD_ADR_DISP_TEST = 0xF4F6;
		public const ushort MOD_ADR_Touch = 0xF4F7;
		#endregion

		public FA450_ModBus(): base()
		{
		}
		#endregion

		#region UserFunctions
		public string getPartNum()
		{
			// Formats the 32-bit value as at least eight decimal digits, padded with leading
			// zeros, so 1234 becomes "00001234".
			return getU32(MOD_ADR_PART_NUM).ToString("D8");
		}

		public void setPartNum(string pnum)
		{
			// Convert.ToInt32 parses the string as a decimal number and throws on non-numeric
			// text, so only the numeric form of the part number reaches the device.
			writeSecureRegister(MOD_ADR_PART_NUM_PROD, (UInt64)Convert.ToInt32(pnum));
		}

		public UInt32 getAtexNum()
		{
			return (getU32(MOD_ADR_ATEXNUM));
		}

		public void setAtexNum(UInt32 pnum)
		{
			writeSecureRegister(MOD_ADR_ATEXNUM_PROD, pnum);
		}

		public UInt32 GetCodeSignature() // Read the code signature of the bootloader
		{
			return (getU32(MOD_ADR_CODESIGNATURE));
		}

		public UInt32 GetCodeSigApp() // Read the code signature of the application
		{
			return (getU32(MOD_ADR_CODESIG_APP));
		}

		public string getTypeName(UInt32 codeSignature)
		{
			// Any signature not listed in the switch leaves the result as "unknown".
			string retval = "unknown";
			switch (codeSignature)
			{
				// DP Type
				case 0x78326522:
					retval = "FA500_DP";
					break;

				// Standard RH Devices
				case 0x71482145:
					retval = "FA515";
					break;
				case 0x704D5241:
					retval = "FA510";
					break;
				case 0x71482150:
					retval = "FA505";
					break;
				case 0x71482155:
					retval = "FA500";
					break;
				case 0x71482160:
					retval = "FA540";
					break;
				case 0x71482165:
					retval = "FA545";
					break;
				case 0x71482170:
					retval = "FA515Ex";
					break;
			}
			return retval;
		}

		public void setCalDate(DateTime date)
		{
			// The date goes through ToUnixtime and is narrowed to 32 bits before the secure write
			// to the production address.
			writeSecureRegister(MOD_ADR_CAL_DATE_PROD, (UInt32)(ToUnixtime(date)));
		}

		public DateTime getCalDate()
		{
			return ToCSharpTime(getU32(MOD_ADR_CAL_DATE));
		}

		public void setNextCalDate(DateTime date)
		{
			setU32(MOD_ADR_NEXTCAL_DATE, (UInt32)ToUnixtime(date));
		}

		public DateTime getNextCalDate()
		{
			return ToCSharpTime(getU32(MOD_ADR_NEXTCAL_DATE));
		}

		public void setNextCalDateRT(DateTime NextDate, DateTime now)
		{
			// Converts a calendar due date into a run-time counter target: the target is the
			// device's current run-time seconds plus the seconds left until the due date.
			TimeSpan ddif = NextDate - now;
			UInt64 rt;
			rt = getRTCountRaw();
			// Convert.ToUInt64 rounds to the nearest second and throws OverflowException when
			// NextDate lies more than half a second before now. The sum is then cut to 32 bits
			// when it is written.
			rt = rt + Convert.ToUInt64(ddif.TotalSeconds);
			setU32(MOD_ADR_NEXTCAL_RT, (UInt32)rt);
		}

		// Read Installed Option Board
		public eOption getOption()
		{
			UInt32 opt = getU32(MOD_ADR_OPTIONBOARD);
			// The raw 32-bit value is cast directly, so a value that matches no listed member
			// gives an unnamed eOption value rather than an error.
			return (eOption)opt;
		}

	
		// Read Temperature
		public float getTemp()
		{
			return getFloat(MOD_ADR_TEMP_C);
		}

		public float getCapRatio()
		{
			return getFloat(MOD_ADR_CAPRAT);
		}

		// Read Relative Humidity
		public float getRelHum()
		{
			return getFloat(MOD_ADR_RELHUM);
		}

		// Read Dew Point in degree C
		public float getDewP()
		{
			return getFloat(MOD_ADR_DP);
		}

		// Read Frost Point in degree C
		public float getFrostP()
		{
			return getFloat(MOD_ADR_FP);
		}

		public float getActAutoCalOffsetVal()
		{
			return getFloat(MOD_ADR_ACTAUTOCALOFFSET);
		}

		public void resetActAutoCalOffsetVal()
		{
			setU32(MOD_ADR_ACTAUTOCALOFFSET, 0);
		}

		// Read Actual Data
		public ActualData getActualData()
		{
			int idx = 0;
			ActualData odat = new ActualData();
			// Reads 26 registers in one transfer: 13 consecutive floats of two registers each,
			// taken in the order below. Reordering the reads would assign values to the wrong
			// fields.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_ACTUAL_DATA, 26);

			odat.Temp = RdFloat(buf, ref idx);
			odat.TempFahren = RdFloat(buf, ref idx);
			odat.RelHum = RdFloat(buf, ref idx);
			odat.DewPoint = RdFloat(buf, ref idx);
			odat.DewPointFahren = RdFloat(buf, ref idx);
			odat.AbsHum = RdFloat(buf, ref idx);
			odat.AbsHumMg = RdFloat(buf, ref idx);
			odat.HumGrade = RdFloat(buf, ref idx);
			odat.VapRatio = RdFloat(buf, ref idx);
			odat.SatPres = RdFloat(buf, ref idx);
			odat.PartPres = RdFloat(buf, ref idx);
			odat.AtmDP = RdFloat(buf, ref idx);
			odat.AtmDpFahren = RdFloat(buf, ref idx);
			return odat;
		}

		public string getRTCount()
		{
			UInt32 rt = getU32(MOD_ADR_RTCOUNT);

			// Splits the run-time seconds into days, hours, minutes and seconds. For example,
			// 90061 gives 1d (86400 s), 1h (90061/3600 = 25, 25 % 24 = 1), 1m (1501 % 60) and 1s.
			return (rt / (60 * 60 * 24)).ToString() + "d "
				+ ((rt / (60 * 60)) % 24).ToString() + "h "
				+ ((rt / 60) % 60).ToString() + "m "
				+ (rt % 60).ToString() + "s";
		}

		public UInt32 getRTCountRaw()
		{
			return getU32(MOD_ADR_RTCOUNT);
		}

		public void ResetRTCount()
		{
			writeSecureRegister(MOD_ADR_RTCOUNT_PROD, 0);
		}

		public UInt32 getDeviceState()
		{
			return getU32(MOD_ADR_DEVSTAT);
		}

		// Read raw temperature
		public float getTempRaw()
		{
			return getFloat(MOD_ADR_TEMP_RAW);
		}

		public UInt32 getCntS()
		{
			return getU32(MOD_ADR_CNTS);
		}

		public UInt32 getCntR()
		{
			return getU32(MOD_ADR_CNTR);
		}
		public CntRs getCntRS()
		{
			CntRs rs;

			rs = new CntRs();
			int idx = 0;
			// Six registers cover counter R, frequency R and counter S, two registers each, so
			// both counters come from one read.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_CNTR, 6);
			rs.CntR = RdU32(buf, ref idx);
			idx += 2;   //   Skip Frequency R
			rs.CntS = RdU32(buf, ref idx);
			return (rs);
		}

		public UInt32 getCntM()
		{
			return getU32(MOD_ADR_CNTM);
		}

		// Read Raw Actual Data
		public RawActualData getRawActualData()
		{
			int idx = 0;
			RawActualData rdat;
			rdat = new RawActualData();
			// Reads 28 registers, which hold 14 two-register values, starting at the R counter.
			// The read order below follows the device layout.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_CNTR, 28);
			rdat.CntR = RdU32(buf, ref idx);
			rdat.FreqR = RdFloat(buf, ref idx);
			rdat.CntS = RdU32(buf, ref idx);
			rdat.FreqS = RdFloat(buf, ref idx);
			rdat.CntM = RdU32(buf, ref idx);
			rdat.CntRFilter = RdU32(buf, ref idx);
			rdat.CntSFilter = RdU32(buf, ref idx);
			rdat.CntMFilter = RdU32(buf, ref idx);
			rdat.RelHumRaw = RdFloat(buf, ref idx);
			rdat.DpRaw = RdFloat(buf, ref idx);
			rdat.PartPresRaw = RdFloat(buf, ref idx);
			rdat.AutoCalOffsetAct = RdFloat(buf, ref idx);
			rdat.CapRatio = RdFloat(buf, ref idx);
			rdat.RawTemp = RdFloat(buf, ref idx);
			return (rdat);
		}

		public void setStdOffset(Offset odat)
		{
			// The index starts at 1 because register 0 holds the 16-bit count. The four floats
			// fill registers 1 to 8, giving 9 registers in total.
			int idx = 1;
			ushort[] buf;

			buf = new ushort[9];

			buf[0] = odat.Cnt;
			WrFloat(ref buf, ref idx, odat.Temp);
			WrFloat(ref buf, ref idx, odat.SensorDp);
			WrFloat(ref buf, ref idx, odat.RefDp);
			WrFloat(ref buf, ref idx, odat.RelHumOffset);

			WriteMultipleRegisters(MOD_ADR_STDOFFSET, buf);
		}

		public Offset getStdOffset()
		{
			int idx = 1;
			Offset odat;
			odat = new Offset();

			ushort[] buf = ReadHoldingRegisters(MOD_ADR_STDOFFSET, 9);
			odat.Cnt = buf[0];
			odat.Temp = RdFloat(buf, ref idx);
			odat.SensorDp = RdFloat(buf, ref idx);
			odat.RefDp = RdFloat(buf, ref idx);
			odat.RelHumOffset = RdFloat(buf, ref idx);
			return odat;
		}

		public void setRs485(Rs485Setting set)
		{
			ushort[] buf = new ushort[6];

			buf[0] = set.ID;
			buf[1] = set.Baud;
			buf[2] = set.Par;
			buf[3] = set.Stop;
			buf[4] = set.WordOrder;
			// The enable flag is written as 0xFF. getRs485 treats any nonzero low byte as enabled.
			if (set.Enable == true)	buf[5] = 0xFF;
			else buf[5] = 0x00;

			WriteMultipleRegisters(MOD_ADR_MODBUS_SETTING, buf);
		}

		public Rs485Setting getRs485()
		{
			Rs485Setting rs485;
			rs485 = new Rs485Setting();

			ushort[] buf = ReadHoldingRegisters(MOD_ADR_MODBUS_SETTING, 6);

			rs485.ID = (byte)buf[0];
			// Only the low bits are kept: 3 bits for baud (0 to 7), 2 bits for parity (0 to 3) and
			// 1 bit for stop. Higher bits in the registers are ignored.
			rs485.Baud = (byte)(buf[1] & 0x07);
			rs485.Par = (byte)(buf[2] & 0x03);
			rs485.Stop = (byte)(buf[3] & 0x01);
			rs485.WordOrder = buf[4];

			if ((buf[5] & 0x00FF) != 0) rs485.Enable = true;
			else rs485.Enable = false;
			return rs485;
		}

		// Set Description
		public void SetLocation(string dat)
		{
			WriteMultipleRegisters(MOD_ADR_LOCATION, StringToRegister(dat));
		}

		public string GetLocation()
		{
			// Reads a fixed block of 8 registers for the location text, independent of how long
			// the string last written was.
			return (RegisterToString(ReadHoldingRegisters(MOD_ADR_LOCATION, 8)));
		}

		public void setOnePointCalibDate(DateTime date)
		{
			setU32(MOD_ADR_ONEPC_DATE, (UInt32)(ToUnixtime(date)));
		}

		public DateTime getOnePointCalibDate()
		{
			return ToCSharpTime(getU32(MOD_ADR_ONEPC_DATE));
		}

		public void setOnePointCalib(float val)
		{
			int idx = 0;
			ushort[] buf;
			buf = new ushort[2];
			WrFloat(ref buf, ref idx, val);
			// The value is written to the one-point value address, while getOnePointCalib reads
			// the separate data block that starts two registers later.
			WriteMultipleRegisters(MOD_ADR_ONEPC_VAL, buf);
		}

		// Read one point calibration data
		public OnePointCalibration getOnePointCalib()
		{
			int idx = 0;
			OnePointCalibration opc = new OnePointCalibration();

			// Four registers hold a float offset followed by a 32-bit count.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_ONEPC_DAT, 4);
			opc.relHumOffset = RdFloat(buf, ref idx);
			opc.cnt = (int)RdU32(buf, ref idx);
			return opc;
		}

		public void resetOnePointCalib()
		{
			int idx = 0;
			ushort[] buf;
			buf = new ushort[2];
			// Writes NaN into the same register pair that setOnePointCalib uses for its value.
			WrFloat(ref buf, ref idx, float.NaN);
			WriteMultipleRegisters(MOD_ADR_ONEPC_VAL, buf);
		}

		// Set Pressure Setting
		public void setSysPresSet(PresSet dat)
		{
			int idx = 0;
			ushort[] buf;
			// Six registers: a 32-bit enable flag (1 or 0) followed by system pressure and
			// reference pressure as floats.
			buf = new ushort[3 * 2];
			if (dat.SysPresExtEnable == true)
				WrU32(ref buf, ref idx, 1);
			else
				WrU32(ref buf, ref idx, 0);

			WrFloat(ref buf, ref idx, dat.SysPres);
			WrFloat(ref buf, ref idx, dat.RefPres);
			WriteMultipleRegisters(MOD_ADR_SYS_PRES_SET, buf);
		}

		// Read Pressure Setting
		public PresSet getSysPresSet()
		{
			PresSet pres = new PresSet();
			int idx = 0;
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_SYS_PRES_SET, 6);
			if (RdU32(buf, ref idx) != 0)
				pres.SysPresExtEnable = true;
			else
				pres.SysPresExtEnable = false;

			pres.SysPres = RdFloat(buf, ref idx);
			pres.RefPres = RdFloat(buf, ref idx);
			return pres;
		}

		// Set Analog Settings
		public void setAnaSettings(AnaSetDat data)
		{
			// The index starts at 2 because registers 0 and 1 hold the output and error indices as
			// single registers. The two scale floats follow, giving 6 registers.
			int idx = 2;
			ushort[] buf;
			buf = new ushort[(1 + 2) * 2];

			buf[0] = (ushort)data.Index;
			buf[1] = (ushort)data.ErrorIndex;
			WrFloat(ref buf, ref idx, data.ScaleLow);
			WrFloat(ref buf, ref idx, data.ScaleHigh);
			WriteMultipleRegisters(MOD_ADR_ANA_SET, buf);
		}

		public AnaSetDat getAnaSettings()
		{
			int idx;
			AnaSetDat ad;
			ad = new AnaSetDat();
			idx = 2;
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_ANA_SET, 6);

			// Only the low 4 bits of each index register are used, so values range from 0 to 15.
			ad.Index = buf[0] & 0x0F;
			ad.ErrorIndex = buf[1] & 0x0F;
			ad.ScaleLow = RdFloat(buf, ref idx);
			ad.ScaleHigh = RdFloat(buf, ref idx);

			return ad;
		}

		// Set Remote Connection Mode
		public void setRemoteConnectionMode(Boolean state)
		{
			if (state)
				setU32(MOD_ADR_REMOTE_CONNECTION_MODE, 1);
			else
				setU32(MOD_ADR_REMOTE_CONNECTION_MODE, 0);
		}

		public void SetInputFilterGrade(FilterSet set)
		{
			int idx = 2;    // Skip two ushorts
			ushort[] buf;
			// Twelve registers: the input filter grade and the two-stage grade, then two stages of
			// five registers each (a one-register grade plus boundary and hysteresis floats).
			buf = new ushort[(2 + 2 * 5)];

			buf[0] = set.InputFilterGrade;
			buf[1] = set.Filter2StageGrade;
			for (int i = 0; i < 2; i++)
			{
				// set.Filter2Stage must hold at least two entries, or this indexing throws.
				buf[idx++] = set.Filter2Stage[i].FilterGrade;
				WrFloat(ref buf, ref idx, set.Filter2Stage[i].Boundary);
				WrFloat(ref buf, ref idx, set.Filter2Stage[i].Hysteresis);
			}
			WriteMultipleRegisters(MOD_ADR_INPUTFILTERGRADE, buf);
		}

		public FilterSet GetInputFilterGrade()
		{
			FilterSet set;
			set = new FilterSet();

			int idx = 0;
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_INPUTFILTERGRADE, 2 + 2 * 5);
			set.InputFilterGrade = buf[idx++];
			set.Filter2StageGrade = buf[idx++];
			for (int i = 0; i < 2; i++)
			{
				set.Filter2Stage[i].FilterGrade = buf[idx++];
				set.Filter2Stage[i].Boundary = RdFloat(buf, ref idx);
				set.Filter2Stage[i].Hysteresis = RdFloat(buf, ref idx);
			}
			return (set);
		}


		public void setBoundary(BoundarySet set)
		{
			int idx = 0;
			ushort[] buf;
			// Sixteen registers: two flag registers followed by seven floats.
			buf = new ushort[4 * 4];
			if (set.AutoCalEnable == true) buf[idx] = 0x0001;
			else buf[idx] = 0x0000;

			// Register 0 packs two flags. Auto-calibration sits in the low byte and the boundary
			// flag in the high byte, so both enabled gives 0x0101.
			if (set.BoundaryEnable == true) buf[idx] |= 0x0100;
			else buf[idx] |= 0x0000;

			idx++;
			if (set.AutoCalReloadEnable == true) buf[idx] = 0x0001;
			else buf[idx] = 0x0000;
			idx++;
			WrFloat(ref buf, ref idx, set.UpperBoundary);
			WrFloat(ref buf, ref idx, set.LowerBoundary);
			WrFloat(ref buf, ref idx, set.AutoCalOffset);
			WrFloat(ref buf, ref idx, set.AutoCalResetVal);
			WrFloat(ref buf, ref idx, set.BoundaryRandomOffset); // Boundary random offset
			WrFloat(ref buf, ref idx, set.AutoCalBndLow);        // Boundaray AutoCal
			WrFloat(ref buf, ref idx, set.BoundaryRandomDeviation);
			WriteMultipleRegisters(MOD_ADR_BOUNDARY, buf);
		}

		public BoundarySet getBoundary()
		{
			int idx = 0;
			BoundarySet set = new BoundarySet();

			ushort[] buf = ReadHoldingRegisters(MOD_ADR_BOUNDARY, 4 * 4);
			// Each flag is true when any bit in its byte is set, not only the exact value written
			// by setBoundary.
			if ((buf[idx] & 0x00FF) > 0)
				set.AutoCalEnable = true;
			else
				set.AutoCalEnable = false;

			if ((buf[idx] & 0xFF00) > 0)
				set.BoundaryEnable = true;
			else
				set.BoundaryEnable = false;

			idx++;
			if ((buf[idx] & 0x00FF) > 0)
				set.AutoCalReloadEnable = true;
			else
				set.AutoCalReloadEnable = false;
			idx++;
			set.UpperBoundary = RdFloat(buf, ref idx);
			set.LowerBoundary = RdFloat(buf, ref idx);
			set.AutoCalOffset = RdFloat(buf, ref idx);
			set.AutoCalResetVal = RdFloat(buf, ref idx);
			set.BoundaryRandomOffset = RdFloat(buf, ref idx);
			set.AutoCalBndLow = RdFloat(buf, ref idx);
			set.BoundaryRandomDeviation = RdFloat(buf, ref idx);
			return set;
		}

		public void setBoundaryExtended(BoundaryExtendedSet set)
		{
			int idx = 0;
			ushort[] buf;
			buf = new ushort[2];

			// The auto-calibration delay is the only field of this block and fills two registers
			// as a 32-bit value.
			WrU32(ref buf, ref idx, set.AutoCalDelay);
			WriteMultipleRegisters(MOD_ADR_BOUNDARY_EXT, buf);
		}

		public BoundaryExtendedSet getBoundaryExtended()
		{
			int idx = 0;
			BoundaryExtendedSet set = new BoundaryExtendedSet();

			ushort[] buf = ReadHoldingRegisters(MOD_ADR_BOUNDARY_EXT, 2);
			set.AutoCalDelay = RdU32(buf, ref idx);

			return set;
		}

		public void setOnePointCalibration(Offset odat)
		{
			// Uses the same 9-register layout as setStdOffset (count, then four floats), at the
			// one-point calibration address.
			int idx = 1;
			ushort[] buf;

			buf = new ushort[9];

			buf[0] = odat.Cnt;
			WrFloat(ref buf, ref idx, odat.Temp);
			WrFloat(ref buf, ref idx, odat.SensorDp);
			WrFloat(ref buf, ref idx, odat.RefDp);
			WrFloat(ref buf, ref idx, odat.RelHumOffset);

			WriteMultipleRegisters(MOD_ADR_ONEPOINTCALIB, buf);
		}

		public Offset getOnePointCalibration()
		{
			int idx = 1;
			Offset odat;
			odat = new Offset();

			ushort[] buf = ReadHoldingRegisters(MOD_ADR_ONEPOINTCALIB, 9);
			odat.Cnt = buf[0];
			odat.Temp = RdFloat(buf, ref idx);
			odat.SensorDp = RdFloat(buf, ref idx);
			odat.RefDp = RdFloat(buf, ref idx);
			odat.RelHumOffset = RdFloat(buf, ref idx);
			return odat;
		}

		public eMbWordOrder getMbWordOrderAct()
		{
			eMbWordOrder wordOrderAct = eMbWordOrder.MbWordOrder_0xCDAB;

			// clamp return value to one of the valid options
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_MODBUS_MBWORDSWAPACT, 1);
			// Any register value other than the two known orders falls back to the 0xCDAB default,
			// so callers always get a named member.
			if ((buf[0] == (UInt16)eMbWordOrder.MbWordOrder_0xABCD) || 
				(buf[0] == (UInt16)eMbWordOrder.MbWordOrder_0xCDAB))
			{
				wordOrderAct = (eMbWordOrder)buf[0];
			}
			return (wordOrderAct);
		}

		public void setConnectionMode(byte address)
		{
			byte[] data = System.Text.Encoding.ASCII.GetBytes("QualaNo");
			NModbus.Data.RegisterCollection col = new NModbus.Data.RegisterCollection(data);
			// Sends a custom message built from the ASCII bytes of a fixed string to the given
			// slave address, outside the normal register calls.
			ModbusCustomMes mes = new ModbusCustomMes(0x64, address, 0xfffc, col);
			try
			{
				// Only NotImplementedException from executing the message is swallowed, so the
				// call then returns normally. Any other exception reaches the caller.
				_mMaster.ExecuteCustomMessage<ModbusCustomMes>(mes);
			}
			catch (NotImplementedException)
			{}
		}

	
		// Write Calibration Points
		public void setCalVal(List<CalibrationPoint> calPointList)
		{
			int rto;
			ushort[] buf;
			int idx = 0;
			// The points are sorted by frost point in ascending order into a new list. The
			// caller's list keeps its own order, and a null list throws here.
			calPointList = calPointList.OrderBy(x => x.FrostP).ToList();
			// The register count is one count register plus 12 registers per point (a float, three
			// counters and two floats, each two registers). For example, 3 points give 37
			// registers.
			buf = new ushort[(1 + calPointList.Count * 6 * 2)];
			buf[idx++] = (ushort)calPointList.Count;

			foreach (CalibrationPoint cal in calPointList)
			{
				WrFloat(ref buf, ref idx, cal.Temp);
				WrU32(ref buf, ref idx, cal.CntR);
				WrU32(ref buf, ref idx, cal.CntS);
				WrU32(ref buf, ref idx, cal.CntM);
				WrFloat(ref buf, ref idx, cal.FrostP);
				WrFloat(ref buf, ref idx, (float)cal.RelHum);
			}
			// The shared transport read timeout is raised to 3000 ms for this large transfer. The
			// finally block restores the previous value, so later calls are not left with the
			// longer timeout.
			rto = _mMaster.Transport.ReadTimeout;
			_mMaster.Transport.ReadTimeout = 3000;
			try
			{
				WriteMultipleRegisters(MOD_ADR_CALVAL, buf);
			}
			catch (Exception ex)
			{ throw ex; }
			finally
			{
				_mMaster.Transport.ReadTimeout = rto;
			}
		}

		// Read Calibration Points
		public List<CalibrationPoint> getCalVal()
		{
			int rto;
			List<CalibrationPoint> calPointList = new List<CalibrationPoint>();
			float temp, rh;
			UInt32 cntr, cnts, cntm;
			float FrostP;
			int idx = 0;
			rto = _mMaster.Transport.ReadTimeout;
			_mMaster.Transport.ReadTimeout = 3000;
			try
			{
				// The fixed read of 121 registers covers the count plus at most 10 points of 12
				// registers each. Only as many points as the device's count are parsed.
				ushort[] buf = ReadHoldingRegisters(MOD_ADR_CALVAL, 10 * (6 * 2) + 1);

				ushort cnt = buf[idx++];
				for (int i = 0; i < cnt; i++)
				{
					temp = RdFloat(buf, ref idx);
					cntr = RdU32(buf, ref idx);
					cnts = RdU32(buf, ref idx);
					cntm = RdU32(buf, ref idx);
					FrostP = RdFloat(buf, ref idx);
					rh = RdFloat(buf, ref idx);
					calPointList.Add(new CalibrationPoint(temp, cntr, cnts, cntm, FrostP, rh));
				}
			}
			catch (Exception ex)
			{ throw ex; }
			finally
			{
				_mMaster.Transport.ReadTimeout = rto;
			}
			return calPointList;
		}

		// Write Temperature Compensation Point
		public void setTempCompVal(CalibrationPoint dat, Boolean enabled)
		{
			int idx = 0;
			UInt32 val = 0;
			if (enabled)
				val = 1;

			// Fourteen registers: a 32-bit enable flag followed by one calibration point in the
			// same 12-register layout that setCalVal uses.
			ushort[] buf = new ushort[7 * 2];
			WrU32(ref buf, ref idx, val);
			WrFloat(ref buf, ref idx, dat.Temp);
			WrU32(ref buf, ref idx, dat.CntR);
			WrU32(ref buf, ref idx, dat.CntS);
			WrU32(ref buf, ref idx, dat.CntM);
			WrFloat(ref buf, ref idx, dat.FrostP);
			WrFloat(ref buf, ref idx, (float)dat.RelHum);
			WriteMultipleRegisters(MOD_ADR_CALTEMPVAL, buf);
		}

		// Read Temperature Compensation Point
		public Boolean getTempCompVal(ref CalibrationPoint dat)
		{
			Boolean ret = false;
			int idx = 0;
			// Fills the caller's point through ref and returns true when the stored enable flag is
			// nonzero. The point fields are filled even when the flag is off.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_CALTEMPVAL, 7 * 2);
			if (RdU32(buf, ref idx) > 0)
				ret=true;

			dat.Temp = RdFloat(buf, ref idx);
			dat.CntR = RdU32(buf, ref idx);
			dat.CntS = RdU32(buf, ref idx);
			dat.CntM = RdU32(buf, ref idx);
			dat.FrostP = RdFloat(buf, ref idx);
			dat.RelHum = RdFloat(buf, ref idx);
			return ret;
		}

		// Set Ambient Temperature Offset
		public void setAmbientTempOffset(float val)
		{
			int idx = 0;
			ushort[] buf = new ushort[1 * 2];
			WrFloat(ref buf, ref idx, val);
			WriteMultipleRegisters(MOD_ADR_AMBTEMPOFFSET, buf);
		}

		// Get Ambient Temperature Offset
		public float getAmbientTempOffset()
		{
			int idx = 0;
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_AMBTEMPOFFSET, 1 * 2);
			return RdFloat(buf, ref idx);
		}

		/* ANALOG OUTPUT */
		// ANSET
		public void AnalogCalSet(AnalogCalState stat)
		{
			// The enum's numeric value (0, 1 or 2) is written through the secure write path.
			writeSecureRegister(MOD_ADR_AnalogState, (UInt64)stat);
		}

		public float AnalogCalValLowGet()
		{
			return getFloat(MOD_ADR_AnalogCalLowVal);
		}

		public float AnalogCalValHighGet()
		{
			return getFloat(MOD_ADR_AnalogCalHighVal);
		}

		public void AnalogCalValLowSet(float current)
		{
			// The calibration currents and the test current are written as secure floats, but read
			// back with plain getFloat.
			setSecureFloat(MOD_ADR_AnalogCalLowVal, current);
		}

		public void AnalogCalValHighSet(float current)
		{
			setSecureFloat(MOD_ADR_AnalogCalHighVal, current);
		}

		public void AnalogTest(float current)
		{
			setSecureFloat(MOD_ADR_AnalogCurrentTest, current);
		}

		public void AnalogMbTimeout(UInt16 time)
		{
			// Every exception from the secure write is caught and dropped, so a failed timeout
			// write gives no signal to the caller.
			try
			{
				writeSecureRegister(MOD_ADR_MB_TIMEOUT, time);
			}
			catch
			{}
		}

		/* DISPLAY */
		// Display Settings
		public DisplaySet GetDispSet()
		{
			DisplaySet ds = new DisplaySet();
			// Four single registers hold rotation, backlight value, dim enable and dim timeout.
			// Any nonzero flag register reads as true.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_DISPSET, 4);

			// OD
			if (buf[0] != 0) ds.Rotate = true;
			else ds.Rotate = false;

			// TN
			ds.BlValue = buf[1];

			// DEnab
			if (buf[2] != 0) ds.DimEnable = true;
			else ds.DimEnable = false;

			// DTi
			ds.DimTimeout = buf[3];

			return ds;
		}

		// Display Set Settings
		public void SetDispSet(DisplaySet dat)
		{
			ushort[] buf = new ushort[4];

			// OD
			buf[0] = 0x0000;
			// Flags are written as exactly 0 or 1.
			if (dat.Rotate == true) buf[0] = 0x0001;

			// TN
			buf[1] = dat.BlValue;

			// DEnab
			buf[2] = 0x0000;
			if (dat.DimEnable == true) buf[2] = 0x0001;

			// DTi
			buf[3] = dat.DimTimeout;

			WriteMultipleRegisters(MOD_ADR_DISPSET, buf);
		}

		// Language
		public void setLanguage(UInt32 value)
		{
			ushort[] buffer = new ushort[1];
			// The value is cut to its low 16 bits to fit one register.
			buffer[0] = (ushort)value;
			WriteMultipleRegisters(MOD_ADR_LANGUAGE, buffer);
		}

		// Read Touch Raw Values
		public UInt32 getTouch()
		{
			// A 16-bit register read widened to UInt32, so the result never exceeds 65535.
			return getU16(MOD_ADR_Touch);
		}

		// Start Display Test (dynamic)
		public void SetDispTestView(Boolean stat)
		{
			ushort buf;
			if (stat == true)
				buf = 0x0001;
			else
				buf = 0x0000;
			// Writes 1 to start the display test view and 0 to stop it.
			setU16(MOD_ADR_DISP_TEST, buf);
		}

		// Alarm
		public AlarmSet GetAlarmSet()
		{
			int Idx = 0;
			AlarmSet Dat = new AlarmSet();

			// Seven registers: enable, value index, alarm value and hysteresis floats (two
			// registers each), then the limit register.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_ALARMSET, 7);

			// OD
			if (buf[Idx++] != 0) Dat.Enable = true;
			else Dat.Enable = false;

			// TN
			Dat.ValIdx = buf[Idx++];

			// AVal
			Dat.Value = RdFloat(buf, ref Idx);
			// Hyst
			Dat.Hyst = RdFloat(buf, ref Idx);
			// Alim
			Dat.Lim = buf[Idx++];
			return Dat;
		}

		// Alarm Set Settings
		public void SetAlarmSet(AlarmSet dat)
		{
			int idx = 0;
			ushort[] buf = new ushort[7];

			// OD
			if (dat.Enable == true)
				buf[idx++] = 0x0001;
			else
				buf[idx++] = 0x0000;

			// TN
			buf[idx++] = dat.ValIdx;

			// AVal
			WrFloat(ref buf, ref idx, dat.Value);
			// Hyst
			WrFloat(ref buf, ref idx, dat.Hyst);
			// Alim
			buf[idx++] = dat.Lim;

			WriteMultipleRegisters(MOD_ADR_ALARMSET, buf);
		}

		public void setRelaisCk(Boolean enable)
		{
			ushort[] buf = new ushort[1];

			// The array starts at zero, so disabled writes 0 and enabled writes 1.
			if (enable)
				buf[0] = 0x0001;

			WriteMultipleRegisters(MOD_ADR_RELAIS_CK, buf);
		}

		public void SetRelaisState(RelaisState state)
		{
			ushort[] buf = new ushort[1];
			// Closed writes register value 1 and any other state writes 0. The register value does
			// not follow the enum's numeric values.
			if (state == RelaisState.close) buf[0] = 0x0001;
			else buf[0] = 0x0000;
			WriteMultipleRegisters(MOD_ADR_RELAIS, buf);
		}

		/* OPTION BOARDS */
		public MBusDat GetMBusSet()
		{
			int idx = 0;
			MBusDat dat = new MBusDat();
			// Ten registers hold five 32-bit fields. Each is narrowed to the byte, hex string or
			// manufacturer text used by MBusDat.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_MBUS_DAT, 10);

			dat.PrimAdr = (Byte)RdU32(buf, ref idx);
			dat.Id = HexToHexString(RdU32(buf, ref idx));
			dat.Medium = (Byte)RdU32(buf, ref idx);
			dat.Baudrate = (Byte)RdU32(buf, ref idx);
			dat.Mfc = MfcToString((ushort)RdU32(buf, ref idx));
			return dat;
		}

		public void SetMBusSet(MBusDat dat)
		{
			int idx = 0;
			ushort[] buf = new ushort[10];

			WrU32(ref buf, ref idx, dat.PrimAdr);
			WrU32(ref buf, ref idx, HexStringToHex(dat.Id));
			WrU32(ref buf, ref idx, dat.Medium);
			WrU32(ref buf, ref idx, dat.Baudrate);
			WrU32(ref buf, ref idx, StringToMfc(dat.Mfc));
			WriteMultipleRegisters(MOD_ADR_MBUS_DAT, buf);
		}

		private UInt32 HexStringToHex(string str)
		{
			// Parses hexadecimal digits without a prefix. Non-hex text throws FormatException, and
			// more than 8 significant digits throws OverflowException.
			return (uint.Parse(str, System.Globalization.NumberStyles.HexNumber));
		}

		private string HexToHexString(uint h)
		{
			// Always eight uppercase hex digits with leading zeros, so 0x1A2B gives "00001A2B".
			return (h.ToString("X8"));
		}

		private ushort StringToMfc(string mfc)
		{
			char[] c = mfc.ToCharArray();
			// Packs three letters into 5 bits each by subtracting 64, so 'A' is 1. For example,
			// "ABC" gives 1*1024 + 2*32 + 3 = 1091. Fewer than three characters throws
			// IndexOutOfRangeException.
			return ( (ushort)( ((c[0]-64) * 32*32) + ((c[1]-64) * 32) + (c[2]-64)));
		}
		private string MfcToString(ushort mfc)
		{
			string ret;
			char[] c = new char[3];
			if (mfc != 0)
			{
				// Reverses StringToMfc. For 1091, the first letter is 1091/1024 + 64 = 'A', the
				// second is (1091 - 1024)/32 + 64 = 'B', and the third is 67 - 64 + 64 = 'C'. Zero
				// maps to "Unknown".
				c[0] = (char)(mfc / 1024 + 64);
				c[1] = (char)((mfc- ((c[0]-64) * 1024)) / 32 + 64);
				c[2] = (char)(mfc - ((c[0]-64) * 1024) - (c[1]-64)*32 + 64);

				ret = String.Format("{0}{1}{2}", c[0], c[1], c[2]);
			}
			else ret="Unknown";
			return (ret);
		}


		public List<MBusVal> GetMBusValSet()
		{
			int idx = 0;
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_MBUS_VAL, 20 * 4 + 2); // Read up to 20 records + 2 ushorts
			List<MBusVal> list = new List<MBusVal>();

			// The first two registers hold the record count as a 32-bit value, narrowed to 16
			// bits. The fixed read of 82 registers has room for 20 records of 4 registers.
			int count = (UInt16)RdU32(buf, ref idx);
			for (int i = 0; i < count; i++)
			{
				// C# evaluates arguments left to right, so the first stored 32-bit value goes to
				// the first constructor argument and the second value to the second.
				list.Add(new MBusVal(RdU32(buf, ref idx), RdU32(buf, ref idx)));
			}
			return (list);
		}

		public void SetMBusValSet(List<MBusVal> dat)
		{
			int idx = 0;
			int listidx = 0;
			// Two count registers plus four registers per record. Records are written in list
			// order as value index followed by unit index, mirroring GetMBusValSet.
			ushort[] buf = new ushort[2 + dat.Count * 4]; // 2 ushorts + the records
			WrU32(ref buf, ref idx, (UInt32)(dat.Count));
			foreach (MBusVal m in dat)
			{
				WrU32(ref buf, ref idx, dat[listidx].valueIdx);
				WrU32(ref buf, ref idx, dat[listidx].unitIdx);
				listidx++;
			}
			WriteMultipleRegisters(MOD_ADR_MBUS_VAL, buf);
		}

		/* PROFIBUS */
		// Profibus Data
		public ProfiDat GetProfiSet()
		{
			int idx = 0;
			ProfiDat dat = new ProfiDat();
			// The station address is stored as a 32-bit value in two registers and narrowed to a
			// byte on read.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_PROFI_DAT, 2); // Read a Profidescription

			dat.StatAddr = (Byte)RdU32(buf, ref idx);
			return dat;
		}

		public void SetProfiSet(ProfiDat dat)
		{
			int idx = 0;
			ushort[] buf = new ushort[2]; // Write a Profidescription
			WrU32(ref buf, ref idx, dat.StatAddr);
			WriteMultipleRegisters(MOD_ADR_PROFI_DAT, buf);
		}

		// Profibus Value/Unit
		public List<ProfiVal> GetProfiValSet()
		{
			int idx = 0;
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_PROFI_VAL, 20 * 4 + 2); // Read up to 20 records + 2 ushorts
			List<ProfiVal> list = new List<ProfiVal>();

			// Same layout as the M-Bus value list: a 32-bit count, then pairs of 32-bit value and
			// unit indices, read in order.
			int count = (UInt16)RdU32(buf, ref idx);
			for (int i = 0; i < count; i++)
			{
				list.Add(new ProfiVal(RdU32(buf, ref idx), RdU32(buf, ref idx)));
			}
			return (list);
		}

		public void SetProfiValSet(List<ProfiVal> dat)
		{
			int idx = 0;
			int listidx = 0;
			// Two count registers plus four registers per record, in list order, matching
			// GetProfiValSet.
			ushort[] buf = new ushort[2 + dat.Count * 4]; // 2 ushorts + the records
			WrU32(ref buf, ref idx, (UInt32)(dat.Count));
			foreach (ProfiVal m in dat)
			{
				WrU32(ref buf, ref idx, dat[listidx].valueIdx);
				WrU32(ref buf, ref idx, dat[listidx].unitIdx);
				listidx++;
			}
			WriteMultipleRegisters(MOD_ADR_PROFI_VAL, buf);
		}

		// Unit Settings
		public UnitSet GetUnitSet()
		{
			int idx = 0;
			UnitSet dat = new UnitSet();
			// Three units, each stored as a 32-bit value in two registers, read back and narrowed
			// to 16 bits.
			ushort[] buf = ReadHoldingRegisters(MOD_ADR_UNITSET, 3*2);

			dat.Temp = (ushort)RdU32(buf, ref idx);
			dat.Pres = (ushort)RdU32(buf, ref idx);
			dat.AbsHum = (ushort)RdU32(buf, ref idx);
			return dat;
		}

		public void SetUnitSet(UnitSet dat)
		{
			int idx = 0;
			ushort[] buf = new ushort[3*2];

			WrU32(ref buf, ref idx, dat.Temp);
			WrU32(ref buf, ref idx, dat.Pres);
			WrU32(ref buf, ref idx, dat.AbsHum);
			WriteMultipleRegisters(MOD_ADR_UNITSET, buf);
		}

		public void EraseFlash(UInt32 StartAdr, UInt32 n)
		{
			int idx = 0;
			// Four registers: the start address, then the count, each as a 32-bit value.
			ushort[] buf = new ushort[4];

			WrU32(ref buf, ref idx, StartAdr);
			WrU32(ref buf, ref idx, n);
			WriteMultipleRegisters(MOD_ADR_ERASE_FLASH, buf);
		}
		#endregion

		/// <summary>
		/// Written as its numeric value to the analog state register by AnalogCalSet.
		/// </summary>
		public enum AnalogCalState : int
		{
			ANRESET = 0,
			ANACALLOW = 1,
			ANACALHIGH = 2,
		}

		/// <summary>
		/// Only close is tested in SetRelaisState; every other member writes register value 0.
		/// </summary>
		public enum RelaisState : int
		{
			close = 0,
			open = 1,
		}

		/// <summary>
		/// getOption casts the raw register value to this enum, so values outside these members
		/// come back unnamed.
		/// </summary>
		public enum eOption : int
		{
			None = 0,
			Analog4_20 = 1,
			Ethernet = 2,
			OptMBus = 4,
			OptProfi = 8,
		}
	}
}
