using System;
using System.Collections.Generic;
using System.Linq;
using DeviceStandIn;
using FA450_ModBusLib;
using FAxxCommon.Data;
using ModbusLib;
using NModbus;
using Tests.Support;
using Xunit;
using static FA450_ModBusLib.FA450_ModBus;

namespace Tests
{
    public sealed class FA450Tests : IDisposable
    {
        /// <summary>U32 values as the sensor stores them (CDAB: low word first).</summary>
        internal static ushort[] Regs(params uint[] values)
        {
            // Each u32 becomes two registers, low word first, so 0x12345678 gives 0x5678, 0x1234.
            return values.SelectMany(v => new[] { (ushort)v, (ushort)(v >> 16) }).ToArray();
        }

        internal static uint B(float f)
        {
            // Returns the raw IEEE 754 bits of f, so a float can sit among u32 values in Regs;
            // B(1.0f) is 0x3F800000.
            return BitConverter.SingleToUInt32Bits(f);
        }

        private readonly Device device;
        private readonly IModbusMaster master;
        private readonly FA450_ModBus fa;

        /// <summary>
        /// xUnit creates a new instance for every test, so each test starts with an empty device
        /// and its own connection, and Dispose closes both afterwards.
        /// </summary>
        public FA450Tests()
        {
            (device, master) = Connect.Tcp();
            fa = new FA450_ModBus { MBMaster = master };
        }

        public void Dispose()
        {
            master.Dispose();
            device.Dispose();
        }

        [Fact]
        public void Identity_PartAtexDatesSignaturesAndTypeNames()
        {
            DateTime date = new DateTime(2024, 2, 29, 13, 14, 15);
            // Presets five consecutive u32 values from MOD_ADR_CAL_DATE: the calibration time,
            // part number 1234, run-time count 90061 s, a signature that getTypeName must name
            // FA545 when GetCodeSigApp returns it, and the number getAtexNum returns.
            device.SetRegisters(1, MOD_ADR_CAL_DATE, Regs(1709212455, 1234, 90061, 0x71482165, 0x15678));
            device.SetRegisters(1, MOD_ADR_CODESIGNATURE, Regs(0x71482155));
            device.SetRegisters(1, MOD_ADR_OPTIONBOARD, Regs(4));
            Assert.Equal(date, fa.getCalDate());
            // The part number comes back zero-padded to eight digits.
            Assert.Equal("00001234", fa.getPartNum());
            // 90061 s is one day (86400 s) plus 3661 s, which is 1 h 1 min 1 s.
            Assert.Equal("1d 1h 1m 1s", fa.getRTCount());
            Assert.Equal("FA545", fa.getTypeName(fa.GetCodeSigApp()));
            Assert.Equal("FA500", fa.getTypeName(fa.GetCodeSignature()));
            Assert.Equal("unknown", fa.getTypeName(0));
            Assert.Equal(0x15678u, fa.getAtexNum());
            Assert.Equal(eOption.OptMBus, fa.getOption());

            // The setters write to the _PROD registers rather than those the getters read. Only
            // the first two registers of each write are checked, holding the value low word first.
            fa.setCalDate(date);
            fa.setPartNum("1234");
            Assert.Equal(new[] { MOD_ADR_CAL_DATE_PROD, MOD_ADR_PART_NUM_PROD }, device.Writes.Select(w => w.Address));
            Assert.Equal(Regs(1709212455), device.Writes[0].Values.Take(2));
            Assert.Equal(Regs(1234), device.Writes[1].Values.Take(2));

            fa.setNextCalDate(date.AddYears(1));
            Assert.Equal(date.AddYears(1), fa.getNextCalDate());
            // The run-time target is the current run-time count plus the seconds from now until
            // the next date: 90061 + 30 * 86400 = 2682061.
            fa.setNextCalDateRT(date.AddDays(30), date);
            Assert.Equal(Regs(90061 + 30 * 86400), device.GetRegisters(1, MOD_ADR_NEXTCAL_RT, 2));
            // A target earlier than now gives a negative span, which must end in OverflowException
            // rather than a wrapped count.
            Assert.Throws<OverflowException>(() => fa.setNextCalDateRT(date, date.AddSeconds(1)));
        }

        [Fact]
        public void Readings_ActualDataSingleValuesAndRawCounts()
        {
            float[] actual = { 21.5f, 70.7f, 45f, -10f, 14f, 3.1f, 3100f, 0.5f, 1200f, 25.6f, 11.5f, -12f, 10.4f };
            device.SetRegisters(1, MOD_ADR_ACTUAL_DATA, Regs(actual.Select(B).ToArray()));
            device.SetRegisters(1, MOD_ADR_DEVSTAT, Regs(0x21));
            // The raw block mixes counts and floats: CntR, FreqR, CntS, FreqS, CntM, the three
            // filtered counts, then six floats. 32768.5f makes sure FreqR is decoded from float
            // bits rather than as a count.
            device.SetRegisters(1, MOD_ADR_RAW_ACTUAL_DATA, Regs(100, B(32768.5f), 200, B(1000f), 300, 101, 201, 301,
                B(50f), B(-5f), B(7f), B(0.25f), B(1.5f), B(22f)));

            ActualData a = fa.getActualData();
            Assert.Equal(actual, new[] { a.Temp, a.TempFahren, a.RelHum, a.DewPoint, a.DewPointFahren, a.AbsHum, a.AbsHumMg,
                a.HumGrade, a.VapRatio, a.SatPres, a.PartPres, a.AtmDP, a.AtmDpFahren });
            // getFrostP returns the dew point value, -10, as well.
            Assert.Equal(new[] { 21.5f, 45f, -10f, -10f }, new[] { fa.getTemp(), fa.getRelHum(), fa.getDewP(), fa.getFrostP() });
            Assert.Equal(0x21u, fa.getDeviceState());

            RawActualData r = fa.getRawActualData();
            Assert.Equal(new[] { 100u, 200u, 300u, 101u, 201u, 301u }, new[] { r.CntR, r.CntS, r.CntM, r.CntRFilter, r.CntSFilter, r.CntMFilter });
            Assert.Equal(new[] { 32768.5f, 1000f, 50f, -5f, 7f, 0.25f, 1.5f, 22f },
                new[] { r.FreqR, r.FreqS, r.RelHumRaw, r.DpRaw, r.PartPresRaw, r.AutoCalOffsetAct, r.CapRatio, r.RawTemp });
            CntRs rs = fa.getCntRS();
            // getCntRS and the single count getters read the same raw block, so they match the
            // counts preset above.
            Assert.Equal(new[] { 100u, 200u, 300u, 200u, 100u }, new[] { rs.CntR, rs.CntS, fa.getCntM(), fa.getCntS(), fa.getCntR() });
            Assert.Equal(new[] { 0.25f, 1.5f, 22f }, new[] { fa.getActAutoCalOffsetVal(), fa.getCapRatio(), fa.getTempRaw() });
        }

        [Theory]
        [InlineData(0xABCD, eMbWordOrder.ABCD)]
        [InlineData(0x1234, eMbWordOrder.CDAB)]
        public void WordOrder_IsTheRegisterValueOrElseCdab(ushort register, eMbWordOrder expected)
        {
            // Only 0xABCD selects ABCD; any other register value, such as 0x1234 here, falls back
            // to CDAB.
            device.SetRegisters(1, MOD_ADR_MODBUS_MBWORDSWAPACT, register);
            Assert.Equal(expected, fa.getMbWordOrderAct());
        }

        [Fact]
        public void Settings_RoundTripWithTheirRegisterRules()
        {
            fa.setRs485(new Rs485Setting { ID = 7, Baud = 5, Par = 2, Stop = 1, WordOrder = 0xCDAB });
            // The five settings go out in order, followed by 0xFF in a sixth register that no
            // field of the written setting supplies.
            Assert.Equal(new ushort[] { 7, 5, 2, 1, 0xCDAB, 0xFF }, device.GetRegisters(1, MOD_ADR_MODBUS_SETTING, 6));
            // Overwrites the registers after ID with out-of-range values. Baud 0x0F reads back as
            // 7, parity 0x07 as 3 and stop 0x03 as 1, and 0xFF00 in the sixth register reads as
            // not enabled.
            device.SetRegisters(1, MOD_ADR_MODBUS_SETTING + 1, 0x0F, 0x07, 0x03, 0xABCD, 0xFF00);
            Rs485Setting rs = fa.getRs485();
            Assert.Equal(new[] { 7, 7, 3, 1, 0xABCD }, new int[] { rs.ID, rs.Baud, rs.Par, rs.Stop, rs.WordOrder });
            Assert.False(rs.Enable);

            fa.setAnaSettings(new AnaSetDat { Index = 3, ErrorIndex = 2, ScaleLow = -20f, ScaleHigh = 80f });
            // With 0x13 in the first analog register, the index still reads 3 and the error index
            // 2.
            device.SetRegisters(1, MOD_ADR_ANA_SET, 0x13);
            AnaSetDat ana = fa.getAnaSettings();
            Assert.Equal((3, 2, -20f, 80f), (ana.Index, ana.ErrorIndex, ana.ScaleLow, ana.ScaleHigh));

            fa.setSysPresSet(new PresSet { SysPresExtEnable = true, SysPres = 900f });
            PresSet pres = fa.getSysPresSet();
            // RefPres reads 1013.25 even though the written PresSet left it at its default.
            Assert.Equal((true, 900f, 1013.25f), (pres.SysPresExtEnable, pres.SysPres, pres.RefPres));

            fa.SetDispSet(new DisplaySet { Rotate = true, BlValue = 80, DimEnable = false, DimTimeout = 30 });
            DisplaySet disp = fa.GetDispSet();
            Assert.Equal((true, (ushort)80, false, (ushort)30), (disp.Rotate, disp.BlValue, disp.DimEnable, disp.DimTimeout));

            fa.SetAlarmSet(new AlarmSet { Enable = true, Hyst = 1.5f });
            AlarmSet alarm = fa.GetAlarmSet();
            // Only Enable and Hyst were set, yet ValIdx 4, Value 20 and Lim 1 are expected back.
            Assert.Equal((true, (ushort)4, 20f, 1.5f, (ushort)1), (alarm.Enable, alarm.ValIdx, alarm.Value, alarm.Hyst, alarm.Lim));

            fa.SetUnitSet(new UnitSet { Temp = 2, Pres = 37, AbsHum = 9 });
            UnitSet units = fa.GetUnitSet();
            Assert.Equal(((ushort)2, (ushort)37, (ushort)9), (units.Temp, units.Pres, units.AbsHum));

            fa.SetLocation("Hall 3");
            Assert.Equal("Hall 3", fa.GetLocation());

            fa.SetMBusSet(new MBusDat { PrimAdr = 5, Id = "00001A2B", Medium = 7, Baudrate = 2, Mfc = "ABC" });
            // The hex Id "00001A2B" is stored as the number 0x1A2B, and the three letters as one
            // number. With A=1, B=2 and C=3, that is (1 * 32 + 2) * 32 + 3 = 1091.
            Assert.Equal(Regs(5, 0x1A2B, 7, 2, 1091), device.GetRegisters(1, MOD_ADR_MBUS_DAT, 10));
            MBusDat mbus = fa.GetMBusSet();
            Assert.Equal(((byte)5, "00001A2B", (byte)7, (byte)2, "ABC"), (mbus.PrimAdr, mbus.Id, mbus.Medium, mbus.Baudrate, mbus.Mfc));
            // A zero manufacturer number reads back as "Unknown".
            device.SetRegisters(1, MOD_ADR_MBUS_DAT + 8, 0);
            Assert.Equal("Unknown", fa.GetMBusSet().Mfc);
            // An Id with non-hex characters, such as "0x12", fails to parse.
            Assert.Throws<FormatException>(() => fa.SetMBusSet(new MBusDat { Id = "0x12", Mfc = "ABC" }));

            List<MBusVal> mbusVals = new List<MBusVal> { new MBusVal(0, 1), new MBusVal(5, 37) };
            fa.SetMBusValSet(mbusVals);
            // The list is stored as its count, followed by one (value, unit) pair per entry, each
            // as a u32.
            Assert.Equal(Regs(2, 0, 1, 5, 37), device.GetRegisters(1, MOD_ADR_MBUS_VAL, 10));
            Assert.Equal(mbusVals, fa.GetMBusValSet());

            fa.SetProfiSet(new ProfiDat { StatAddr = 12 });
            Assert.Equal(12, fa.GetProfiSet().StatAddr);
            List<ProfiVal> profiVals = new List<ProfiVal> { new ProfiVal(2, 4), new ProfiVal(1, 56), new ProfiVal(3, 9) };
            fa.SetProfiValSet(profiVals);
            // The entries come back in the order written, not sorted.
            Assert.Equal(profiVals, fa.GetProfiValSet());
        }

        [Fact]
        public void Calibration_PointsCompensationOffsetsOnePointAndBoundaries()
        {
            SensorCalibrationPoint wet = new SensorCalibrationPoint(20f, 11, 12, 13, 5f, 40f);
            SensorCalibrationPoint dry = new SensorCalibrationPoint(25f, 21, 22, 23, -30f, 2.5f);
            fa.setCalVal(new List<SensorCalibrationPoint> { wet, dry });
            // The count 2 comes first, then the dry point fills the next 12 registers. The points
            // are stored last-first, and getCalVal returns dry before wet.
            Assert.Equal(new ushort[] { 2 }.Concat(Regs(B(25f), 21, 22, 23, B(-30f), B(2.5f))), device.GetRegisters(1, MOD_ADR_CALVAL, 13));
            List<SensorCalibrationPoint> points = fa.getCalVal();
            Assert.Equal(new[] { (25f, 21u, 22u, 23u, -30f, 2.5), (20f, 11u, 12u, 13u, 5f, 40.0) },
                points.Select(p => (p.Temp, p.CntR, p.CntS, p.CntM, p.FrostP, p.RelHum)));
            // The read timeout must be back at 1000 after the calibration calls.
            Assert.Equal(1000, master.Transport.ReadTimeout);

            fa.setTempCompVal(wet, true);
            SensorCalibrationPoint comp = new SensorCalibrationPoint();
            // getTempCompVal returns the enable flag and fills the point passed by ref.
            Assert.True(fa.getTempCompVal(ref comp));
            Assert.Equal((20f, 11u, 12u, 13u, 5f, 40.0), (comp.Temp, comp.CntR, comp.CntS, comp.CntM, comp.FrostP, comp.RelHum));
            fa.setTempCompVal(wet, false);
            Assert.False(fa.getTempCompVal(ref comp));

            fa.setStdOffset(new Offset { Cnt = 3, Temp = 20f, SensorDp = -40f, RefDp = -41f, RelHumOffset = 0.5f });
            Offset std = fa.getStdOffset();
            Assert.Equal(((ushort)3, 20f, -40f, -41f, 0.5f), (std.Cnt, std.Temp, std.SensorDp, std.RefDp, std.RelHumOffset));

            fa.setOnePointCalib(1.5f);
            Assert.Equal(1.5f, fa.getFloat(MOD_ADR_ONEPC_VAL));
            fa.resetOnePointCalib();
            // Resetting the one-point calibration leaves NaN in the float at MOD_ADR_ONEPC_VAL.
            Assert.True(float.IsNaN(fa.getFloat(MOD_ADR_ONEPC_VAL)));
            // The one-point data block holds the relative humidity offset as a float, then the
            // count as a u32.
            device.SetRegisters(1, MOD_ADR_ONEPC_DAT, Regs(B(-1.25f), 4));
            OnePointCalibration opc = fa.getOnePointCalib();
            Assert.Equal((-1.25f, 4), (opc.relHumOffset, opc.cnt));

            fa.setBoundary(new BoundarySet { BoundaryEnable = true, AutoCalReloadEnable = true, UpperBoundary = 9f, BoundaryRandomDeviation = 0.1f });
            // BoundaryEnable and AutoCalReloadEnable give 0x0100 in the first register and 0x0001
            // in the second.
            Assert.Equal(new ushort[] { 0x0100, 0x0001 }, device.GetRegisters(1, MOD_ADR_BOUNDARY, 2));
            BoundarySet bnd = fa.getBoundary();
            Assert.Equal((true, false, true, 9f, 0.1f), (bnd.BoundaryEnable, bnd.AutoCalEnable, bnd.AutoCalReloadEnable, bnd.UpperBoundary, bnd.BoundaryRandomDeviation));
            // 0x0204 reads as both BoundaryEnable and AutoCalEnable, and 0x0100 in the second
            // register reads as reload off.
            device.SetRegisters(1, MOD_ADR_BOUNDARY, 0x0204, 0x0100);
            bnd = fa.getBoundary();
            Assert.Equal((true, true, false), (bnd.BoundaryEnable, bnd.AutoCalEnable, bnd.AutoCalReloadEnable));
        }

        [Fact]
        public void AnalogOutputService_WritesSecurely_MbTimeoutSwallowsErrors()
        {
            fa.AnalogCalSet(AnalogCalState.ANACALHIGH);
            fa.AnalogTest(12f);
            Assert.Equal(new[] { MOD_ADR_AnalogState, MOD_ADR_AnalogCurrentTest }, device.Writes.Select(w => w.Address));
            // ANACALHIGH goes out as 2 and the test current as the float 12, each in the first two
            // registers of its write.
            Assert.Equal(Regs(2), device.Writes[0].Values.Take(2));
            Assert.Equal(Regs(B(12f)), device.Writes[1].Values.Take(2));
            fa.AnalogCalValLowSet(3.9f);
            Assert.Equal(3.9f, fa.AnalogCalValLowGet());
            fa.AnalogMbTimeout(30);
            Assert.Equal(Regs(30), device.GetRegisters(1, MOD_ADR_MB_TIMEOUT, 2));

            device.Stop();
            fa.AnalogMbTimeout(60);
            Assert.ThrowsAny<Exception>(() => fa.AnalogTest(4f));
        }

        [Fact]
        public void ConnectionMode_RemoteFlagAndCustomMessage()
        {
            fa.setRemoteConnectionMode(true);
            // The remote flag is written as a u32, 1 or 0.
            Assert.Equal(Regs(1), device.GetRegisters(1, MOD_ADR_REMOTE_CONNECTION_MODE, 2));
            fa.setConnectionMode(7);
            Connect.AssertConnectionMode(device, 7);
            fa.setRemoteConnectionMode(false);
            Assert.Equal(Regs(0), device.GetRegisters(1, MOD_ADR_REMOTE_CONNECTION_MODE, 2));
        }
    }
}
