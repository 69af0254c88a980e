/*
 * Round-trip tests for the CMM500 data classes. One test imports device data from a JSON file,
 * checks a few fields, packs the data into 72 Modbus registers and unpacks it into a new object to
 * compare every value. The other test writes eleven records with ModbusDataConvert and checks that
 * CMM500LifeTimeData reads them back and spells out their time stamps.
 */
using System;
using System.IO;
using System.Linq;
using VA_Common.Data;
using Xunit;

namespace Tests
{
    public class CMM500DataTests
    {
        /// <summary>
        /// Flattens all numeric fields in a fixed order so two objects compare with one
        /// Assert.Equal; the uint serial number becomes a float here, which rounds integers above
        /// 16777216, so it is also compared exactly on its own.
        /// </summary>
        static float[] Values(CMM500SpecificData d) =>
            new[] { d.SerialNumber, d.ElectricSupply }
                .Concat(d.LinePressureCoefficients.SelectMany(c => new[] { c.C0, c.C1 }))
                .Concat(d.PressureCoefficients.SelectMany(c => new[] { c.C0, c.C1, c.C2, c.C3 }))
                .Concat(d.TemperatureCoefficients.SelectMany(c => new[] { c.C0, c.C1, c.C2, c.C3 })).ToArray();

        [Fact]
        public void Json_import_then_Modbus_pack_and_unpack_keep_the_values()
        {
            CMM500SpecificData data = new CMM500SpecificData();
            data.ImportFromJson(Path.Combine(AppContext.BaseDirectory, "Data", "cmm500.json"));

            Assert.Equal(20261214u, data.SerialNumber);
            Assert.Equal(24.5f, data.ElectricSupply);
            Assert.Equal(7.25f, data.PressureCoefficients[1].C2);
            Assert.Equal(0.001f, data.TemperatureCoefficients[3].C3);
            Assert.Equal(-0.125f, data.LinePressureCoefficients[0].C1);

            ushort[] words = new ushort[72];
            data.ToModbus(ref words);
            CMM500SpecificData back = new CMM500SpecificData();
            back.FromModbus(ref words);
            Assert.Equal(data.SerialNumber, back.SerialNumber);
            Assert.Equal(Values(data), Values(back));
        }

        [Fact]
        public void LifeTimeData_reads_records_and_spells_their_time()
        {
            ModbusDataConvert convert = new ModbusDataConvert();
            ushort[] words = new ushort[66];
            int at = 0;
            // The first record lands in the long-time slot and the next ten in ZP slots 0 to 9;
            // each record holds a time stamp, then Min (-i), then Max (i + 0.5).
            for (int i = 0; i < 11; i++)
            {
                // 31626061 = 31536000 + 86400 + 3600 + 60 + 1, one each of 365-day year, day,
                // hour, minute and second; the other records use i × 3661 s.
                convert.WrU32(ref words, ref at, i == 0 ? 31626061u : (uint)i * 3661);
                convert.WrFloat(ref words, ref at, -i);
                convert.WrFloat(ref words, ref at, i + 0.5f);
            }

            CMM500LifeTimeData data = new CMM500LifeTimeData();
            data.FromModbus(ref words);

            _LifeTimeDataItem_dP lt = data.dP_LifeTimeDataLongTime[0], zp9 = data.dP_LifeTimeDataZP[9];
            Assert.Equal("1y 1d 1h 1m 1s", lt.TimeStampStr);
            Assert.Equal(0.5f, lt.Max);
            Assert.Equal(10u * 3661, zp9.TimeStamp);
            // 10 × 3661 = 36610 s = 10 h 10 m 10 s, so years and days print as 0.
            Assert.Equal("0y 0d 10h 10m 10s", zp9.TimeStampStr);
            Assert.Equal(-10f, zp9.Min);
        }
    }
}
