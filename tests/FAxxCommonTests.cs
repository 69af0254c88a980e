/*
 * Checks the in-memory helpers shared by the sensor libraries, with no device involved. SensorData
 * picks Celsius or Fahrenheit fields. SSUnits and ValIdx map names to indexes. SSensorState ranks
 * status bits, and SensorState applies masks. BusValue keeps its unit list in step with the chosen
 * value.
 */
using System;
using System.Collections.Generic;
using FA450Config.Data;
using FA450_ModBusLib;
using FAxxCommon.Data;
using Xunit;

namespace Tests
{
    public class FAxxCommonTests
    {
        [Fact]
        public void SensorData_PicksValuesByTempUnit_AndFansOutRawData()
        {
            ActualData actual = new ActualData { Temp = 20f, TempFahren = 68f, DewPoint = -10f, DewPointFahren = 14f, AtmDP = -12f, AtmDpFahren = 10.4f, RelHum = 45f };
            SensorData data = new SensorData();
            // A new SensorData starts with Celsius units.
            Assert.Equal(("°C", "°Ctd"), (data.UnitTemp, data.UnitDp));
            data.TempUnitIdx = SensorData.eTempSet.Fahrenheit;
            // ActualData is assigned after each unit switch, and the values read back are the
            // fields for the unit in force, with FrostP taking the dew point.
            data.ActualData = actual;
            Assert.Equal(("°F", "°Ftd"), (data.UnitTemp, data.UnitDp));
            Assert.Equal(new[] { 68f, 14f, 10.4f, 45f }, new[] { data.Temp, data.FrostP, data.AtmDP, data.RelHum });
            data.TempUnitIdx = SensorData.eTempSet.Celsius;
            data.ActualData = actual;
            Assert.Equal(new[] { 20f, -10f, -12f, 45f }, new[] { data.Temp, data.FrostP, data.AtmDP, data.RelHum });

            data.RawActualData = new RawActualData { CntR = 1, CntS = 2, CntM = 3, CntRFilter = 4, CntSFilter = 5, CntMFilter = 6, CapRatio = 1.5f, RawTemp = 22f, AutoCalOffsetAct = 0.25f };
            // The filtered counts come from the Filter fields, and Ratio is CapRatio as a double.
            Assert.Equal(new[] { 1u, 2u, 3u, 4u, 5u, 6u }, new[] { data.CntR, data.CntS, data.CntM, data.CntRFiltered, data.CntSFiltered, data.CntMFiltered });
            Assert.Equal((1.5, 22f, 0.25f), (data.Ratio, data.TempRaw, data.AutoCalOffsetAct));
        }

        [Fact]
        public void Units_NamesIndexesAndTypes()
        {
            Assert.Equal("hpa", SSUnits.getUnitName(34));
            Assert.Equal(34u, SSUnits.getUnitIndex("hpa"));
            // Index lookup is case-sensitive, so "hPa" is not found and gives 0xFF, which
            // getUnitName then cannot index.
            Assert.Equal(0xFFu, SSUnits.getUnitIndex("hPa"));
            Assert.Throws<IndexOutOfRangeException>(() => SSUnits.getUnitName(0xFF));
            Assert.True(SSUnits.IsUnitOfType(SSUnits.UnitPresList, "bar"));
            Assert.False(SSUnits.IsUnitOfType(SSUnits.UnitRelHumList, "%RH"));
            Assert.Equal(2, ValIdx.getValIdx("Dew Point"));
            // An unknown name gives list.Count, one past the last index.
            Assert.Equal(ValIdx.list.Count, ValIdx.getValIdx("Flow"));
        }

        [Fact]
        public void SensorStatus_PriorityOrderAndMasks()
        {
            Assert.Equal(SensorStat.ERR_NOERROR, SSensorState.getSensorStat(0));
            Assert.Equal(SensorStat.ERR_NOT_CALIBRATED, SSensorState.getSensorStat(0xFF));
            // 0x78 also holds the bits of the 0x30 and 0x50 cases, so the humidity error outranks
            // both temperature errors.
            Assert.Equal(SensorStat.ERR_HUM, SSensorState.getSensorStat(0x78));
            Assert.Equal(SensorStat.ERR_TEMP, SSensorState.getSensorStat(0x30));
            Assert.Equal(SensorStat.ERR_TEMP_RANGE, SSensorState.getSensorStat(0x50));
            Assert.Equal(SensorStat.ERR_HUM_RANGE, SSensorState.getSensorStat(0x90));
            // 0x100 alone is no error, but together with 0x80 it reports an elapsed calibration.
            Assert.Equal(SensorStat.ERR_NextCalElapsed, SSensorState.getSensorStat(0x180));
            Assert.Equal(SensorStat.ERR_NOERROR, SSensorState.getSensorStat(0x100));

            SensorState state = new SensorState("Humidity", true, 0x18);
            // With mask 0x18, a value holding 0x10 returns false and clears State, while 0x27
            // holds neither masked bit and returns true.
            Assert.False(state.SetState(0x10));
            Assert.False(state.State);
            Assert.True(state.SetState(0x27));
            // With a zero mask and the false flag, the call returns true even with all bits set.
            Assert.True(new SensorState("Any", false, 0).SetState(0xFFFFFFFF));
        }

        [Fact]
        public void BusValue_KeepsTheUnitListOfTheChosenValue()
        {
            BusValue value = new BusValue(5, 37);
            // Value 5 with unit 37 is the saturation pressure in mbar, so the pressure unit list
            // is offered.
            Assert.Equal(("Saturation Pressure", "mbar"), (value.SelectedValue, value.SelectedUnit));
            Assert.Equal(SSUnits.UnitPresList, value.UnitNameList);
            value.SelectedValue = "Dew Point";
            Assert.Equal(new List<string> { "°Ctd", "°Ftd" }, value.UnitNameList);
            // Switching the value replaces the unit list and selects its first unit.
            Assert.Equal("°Ctd", value.SelectedUnit);
            Assert.Equal(("Temperature", "°C"), (new BusValue().SelectedValue, new BusValue().SelectedUnit));
            // getValIdx gives list.Count for "Flow", so setting it indexes past the list.
            Assert.ThrowsAny<ArgumentOutOfRangeException>(() => value.SelectedValue = "Flow");
        }
    }
}
