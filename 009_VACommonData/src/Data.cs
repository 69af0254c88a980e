/*
 * Keeps device data in objects that raise a property-change notice on every set, and moves it to
 * and from a flat array of 16-bit Modbus registers. CMM500SpecificData creates fixed sets of
 * coefficient items in its constructor. ToModbus and FromModbus walk those items in the same order
 * with one running register index, so both ends must agree on that order and on the item counts.
 * ImportFromJson fills the same items from a JSON file. CMM500LifeTimeData reads eleven min/max
 * records from registers and formats their timestamps, while ModbusDataConvert does all the
 * bit-level packing.
 */
using MvvmFoundation.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Linq;

#region Data Structures

namespace VA_Common.Data
{
    /// <summary>
    /// Serial number, supply value and three coefficient tables. The number of items in each table
    /// sets both the register layout and how many JSON rows are read.
    /// </summary>
    public class CMM500SpecificData : ObservableObject
    {
        /// <summary>
        /// Shared converter used by every register read and write in this class. It holds no state,
        /// so calls in any order are fine.
        /// </summary>
        private ModbusDataConvert MBConvert;
        private ObservableCollection<TemperatureCoefItem> _TemperatureCoefficients;
        private ObservableCollection<PressureCoefItem> _PressureCoefficients;
        private ObservableCollection<LinePressureItem> _LinePressureCoefficients;
        private UInt32 _SerialNumber;
        private float _ElectricSupply;
        #region Properties
        #region Main Parameter
        public UInt32 SerialNumber
        {
            get { return _SerialNumber; }
            set
            {
                _SerialNumber = value;
                RaisePropertyChanged("SerialNumber");
            }
        }
        public float ElectricSupply
        {
            get { return _ElectricSupply; }
            set
            {
                _ElectricSupply = value;
                RaisePropertyChanged("ElectricSupply");
            }
        }
        #endregion

        public ObservableCollection<TemperatureCoefItem> TemperatureCoefficients
        {
            get { return _TemperatureCoefficients; }
            set
            {
                _TemperatureCoefficients = value;
                RaisePropertyChanged("TemperatureCoefficients");
            }
        }
        public ObservableCollection<PressureCoefItem> PressureCoefficients
        {
            get { return _PressureCoefficients; }
            set
            {
                _PressureCoefficients = value;
                RaisePropertyChanged("PressureCoefficients");
            }
        }
        public ObservableCollection<LinePressureItem> LinePressureCoefficients
        {
            get { return _LinePressureCoefficients; }
            set
            {
                _LinePressureCoefficients = value;
                RaisePropertyChanged("LinePressureCoefficients");
            }
        }
        #endregion
        public CMM500SpecificData()
        {
            MBConvert = new ModbusDataConvert();
            // These counts fix the register map: 4 temperature and 4 pressure items of 4 floats
            // each, plus 1 line-pressure item of 2 floats. Changing a count, or replacing a
            // collection through its setter with one of a different size, shifts every later
            // register address.
            _TemperatureCoefficients = new ObservableCollection<TemperatureCoefItem>()
            {
                new TemperatureCoefItem("a"),
                new TemperatureCoefItem("b"),
                new TemperatureCoefItem("c"),
                new TemperatureCoefItem("d"),
            };
            _PressureCoefficients = new ObservableCollection<PressureCoefItem>()
            {
                new PressureCoefItem("a"),
                new PressureCoefItem("b"),
                new PressureCoefItem("c"),
                new PressureCoefItem("d"),
            };
            _LinePressureCoefficients = new ObservableCollection<LinePressureItem>()
            {
                new LinePressureItem("a"),
            };
        }
        /// <summary>
        /// Writes registers from address 0 in this order: serial number, supply, line pressure,
        /// pressure, temperature. Each value takes two registers, so with the default items it
        /// fills 2+2+4+32+32 = 72 registers. The array must be at least that long, or the indexing
        /// throws partway through. It reads the backing fields directly and sends no change
        /// notices.
        /// </summary>
        public void ToModbus(ref UInt16[] data)
        {
            int addr = 0;

            //Convert data
            MBConvert.WrU32(ref data, ref addr, _SerialNumber);
            MBConvert.WrFloat(ref data, ref addr, _ElectricSupply);

            //Line Pressure Coefficient
            foreach (var coef in _LinePressureCoefficients)
            {
                // Each line-pressure item adds two floats, which is four registers.
                MBConvert.WrFloat(ref data, ref addr, coef.C0);
                MBConvert.WrFloat(ref data, ref addr, coef.C1);
            }
            //Pressure Coefficient
            foreach (var coef in _PressureCoefficients)
            {
                MBConvert.WrFloat(ref data, ref addr, coef.C0);
                MBConvert.WrFloat(ref data, ref addr, coef.C1);
                MBConvert.WrFloat(ref data, ref addr, coef.C2);
                MBConvert.WrFloat(ref data, ref addr, coef.C3);
            }
            //Temperature Coefficient
            foreach (var coef in _TemperatureCoefficients)
            {
                MBConvert.WrFloat(ref data, ref addr, coef.C0);
                MBConvert.WrFloat(ref data, ref addr, coef.C1);
                MBConvert.WrFloat(ref data, ref addr, coef.C2);
                MBConvert.WrFloat(ref data, ref addr, coef.C3);
            }
        }
        /// <summary>
        /// Mirror of ToModbus with the same order and the same 72-register span. Serial number and
        /// supply are set through their properties so bound views see the change. Coefficients are
        /// written into the existing items rather than new collections, so bindings to those items
        /// stay valid. A shorter array throws after the earlier values have already been
        /// overwritten.
        /// </summary>
        public void FromModbus(ref UInt16[] data)
        {
            int addr = 0;

            //Convert data
            SerialNumber = MBConvert.RdU32(data, ref addr);
            ElectricSupply = MBConvert.RdFloat(data, ref addr);

            //Line Pressure Coefficient
            foreach (var coef in _LinePressureCoefficients)
            {
                // With the default layout these two floats sit at registers 4–5 and 6–7.
                coef.C0 = MBConvert.RdFloat(data, ref addr);
                coef.C1 = MBConvert.RdFloat(data, ref addr);
            }
            //Pressure Coefficient
            foreach (var coef in _PressureCoefficients)
            {
                coef.C0 = MBConvert.RdFloat(data, ref addr);
                coef.C1 = MBConvert.RdFloat(data, ref addr);
                coef.C2 = MBConvert.RdFloat(data, ref addr);
                coef.C3 = MBConvert.RdFloat(data, ref addr);
            }
            //Temperature Coefficient
            foreach (var coef in _TemperatureCoefficients)
            {
                coef.C0 = MBConvert.RdFloat(data, ref addr);
                coef.C1 = MBConvert.RdFloat(data, ref addr);
                coef.C2 = MBConvert.RdFloat(data, ref addr);
                coef.C3 = MBConvert.RdFloat(data, ref addr);
            }
        }
        /// <summary>
        /// Reads the whole file into a JObject and copies values into the existing items by index.
        /// A missing key or too few rows makes the lookups throw. Values assigned before the
        /// failure stay in place, because nothing is staged or rolled back.
        /// </summary>
        public void ImportFromJson(string path)
        {
            using (System.IO.StreamReader file = System.IO.File.OpenText(path))
            using (Newtonsoft.Json.JsonTextReader reader = new Newtonsoft.Json.JsonTextReader(file))
            {
                // Fixes the reader's culture to en-US instead of the machine's current culture.
                reader.Culture = new System.Globalization.CultureInfo("en-US");
                // The cast requires the root token to be a JSON object; an array or scalar root
                // throws InvalidCastException here.
                Newtonsoft.Json.Linq.JObject jsonData = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.Linq.JToken.ReadFrom(reader);
                SerialNumber = jsonData["header"]["serialNumber"].ToObject<uint>();
                ElectricSupply = jsonData["header"]["electricSupply"]["magnitude"].ToObject<float>();
                // All three coefficient tables come from the same model node. Each is read as an
                // array of rows that is indexed by item position.
                var pressure = jsonData["compensationMethods"]["mathematicalModels"]["MM0338"]["parts"]["pressure"]["coefficients"];
                var temperature = jsonData["compensationMethods"]["mathematicalModels"]["MM0338"]["parts"]["temperature"]["coefficients"];
                var linePressure = jsonData["compensationMethods"]["mathematicalModels"]["MM0338"]["parts"]["linePressureDependency"]["coefficients"];
                int dpIndex = 0;
                foreach (var coef in _PressureCoefficients)
                {
                    // Row dpIndex supplies C0..C3 from its first four entries, so item "a" takes
                    // row 0, "b" row 1, and so on. Extra rows or entries are ignored.
                    coef.C0 = pressure[dpIndex][0].ToObject<float>();
                    coef.C1 = pressure[dpIndex][1].ToObject<float>();
                    coef.C2 = pressure[dpIndex][2].ToObject<float>();
                    coef.C3 = pressure[dpIndex][3].ToObject<float>();
                    dpIndex++;
                }
                dpIndex = 0;
                foreach (var coef in _TemperatureCoefficients)
                {
                    coef.C0 = temperature[dpIndex][0].ToObject<float>();
                    coef.C1 = temperature[dpIndex][1].ToObject<float>();
                    coef.C2 = temperature[dpIndex][2].ToObject<float>();
                    coef.C3 = temperature[dpIndex][3].ToObject<float>();
                    dpIndex++;
                }
                dpIndex = 0;
                //Linepressure
                foreach (var coef in LinePressureCoefficients)
                {
                    // C0 and C1 come from the first entry of two consecutive rows. With the single
                    // default item, C0 is linePressure[0][0] and C1 is linePressure[1][0], so at
                    // least two rows must exist.
                    coef.C0 = linePressure[dpIndex][0].ToObject<float>();
                    coef.C1 = linePressure[dpIndex + 1][0].ToObject<float>();
                    dpIndex++;
                }
            }
        }
    }
    /// <summary>
    /// One named row of four float coefficients. It is identical in shape to PressureCoefItem but
    /// kept as its own type.
    /// </summary>
    public class TemperatureCoefItem : ObservableObject
    {
        private string _Name;
        private float _C0;
        private float _C1;
        private float _C2;
        private float _C3;
        public TemperatureCoefItem(string name)
        {
            _Name = name;
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                RaisePropertyChanged("Name");
            }
        }
        public float C0
        {
            get { return _C0; }
            set
            {
                _C0 = value;
                RaisePropertyChanged("C0");
            }
        }
        public float C1
        {
            get { return _C1; }
            set
            {
                _C1 = value;
                RaisePropertyChanged("C1");
            }
        }
        public float C2
        {
            get { return _C2; }
            set
            {
                _C2 = value;
                RaisePropertyChanged("C2");
            }
        }
        public float C3
        {
            get { return _C3; }
            set
            {
                _C3 = value;
                RaisePropertyChanged("C3");
            }
        }
    }
    /// <summary>
    /// Four-float coefficient row for the pressure table. The order of C0..C3 matches the register
    /// and JSON order used by CMM500SpecificData.
    /// </summary>
    public class PressureCoefItem : ObservableObject
    {
        private string _Name;
        private float _C0;
        private float _C1;
        private float _C2;
        private float _C3;
        public PressureCoefItem(string name)
        {
            _Name = name;
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                RaisePropertyChanged("Name");
            }
        }
        public float C0
        {
            get { return _C0; }
            set
            {
                _C0 = value;
                RaisePropertyChanged("C0");
            }
        }
        public float C1
        {
            get { return _C1; }
            set
            {
                _C1 = value;
                RaisePropertyChanged("C1");
            }
        }
        public float C2
        {
            get { return _C2; }
            set
            {
                _C2 = value;
                RaisePropertyChanged("C2");
            }
        }
        public float C3
        {
            get { return _C3; }
            set
            {
                _C3 = value;
                RaisePropertyChanged("C3");
            }
        }
    }
    /// <summary>
    /// Two-coefficient row. Both its register layout and its JSON layout differ from the
    /// four-coefficient items.
    /// </summary>
    public class LinePressureItem : ObservableObject
    {
        private string _Name;
        private float _C0;
        private float _C1;
        public LinePressureItem(string name)
        {
            _Name = name;
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                RaisePropertyChanged("Name");
            }
        }
        public float C0
        {
            get { return _C0; }
            set
            {
                _C0 = value;
                RaisePropertyChanged("C0");
            }
        }
        public float C1
        {
            get { return _C1; }
            set
            {
                _C1 = value;
                RaisePropertyChanged("C1");
            }
        }
    }
    /// <summary>
    /// Read-only lifetime record set. It only converts from registers and has no write-back path.
    /// </summary>
    public class CMM500LifeTimeData : ObservableObject
    {
        private ModbusDataConvert MBConvert;
        private ObservableCollection<_LifeTimeDataItem_dP> _dP_LifeTimeDataLongTime;
        private ObservableCollection<_LifeTimeDataItem_dP> _dP_LifeTimeDataZP;

        #region Properties
        public ObservableCollection<_LifeTimeDataItem_dP> dP_LifeTimeDataLongTime
        {
            get { return _dP_LifeTimeDataLongTime; }
            set
            {
                _dP_LifeTimeDataLongTime = value;
                RaisePropertyChanged("dP_LifeTimeDataLongTime");
            }
        }
        public ObservableCollection<_LifeTimeDataItem_dP> dP_LifeTimeDataZP
        {
            get { return _dP_LifeTimeDataZP; }
            set
            {
                _dP_LifeTimeDataZP = value;
                RaisePropertyChanged("dP_LifeTimeDataZP");
            }
        }

        #endregion

        public CMM500LifeTimeData()
        {
            MBConvert = new ModbusDataConvert();
            _dP_LifeTimeDataLongTime = new ObservableCollection<_LifeTimeDataItem_dP>()
            {
                new _LifeTimeDataItem_dP("LT"),
            };
            _dP_LifeTimeDataZP = new ObservableCollection<_LifeTimeDataItem_dP>();
            // Adds the items "ZP0" to "ZP9", giving ten zero-point records after the single "LT"
            // record.
            for (int i = 0; i < 10; i++)
            {
                string name = "ZP" + i.ToString();
                _dP_LifeTimeDataZP.Add(new _LifeTimeDataItem_dP(name));
            }
        }
        /// <summary>
        /// Reads the long-time record first, then the ten zero-point records. Each record is a
        /// 32-bit timestamp, a min float and a max float, which is six registers. The 11 records
        /// therefore need 66 registers from address 0.
        /// </summary>
        public void FromModbus(ref UInt16[] data)
        {
            int addr = 0;

            //Convert data
            //Long Time Lifetime Datas
            foreach (var dP in _dP_LifeTimeDataLongTime)
            {
                dP.TimeStamp = MBConvert.RdU32(data, ref addr);
                UInt32 n = dP.TimeStamp;
                // Splits the seconds count using 365-day years with integer division. For example,
                // n = 90061 gives 90061/86400 = 1 day (0 years, 1d), 90061/3600 = 25 → 25 % 24 =
                // 1h, 1501 % 60 = 1m and 90061 % 60 = 1s, shown as "0y 1d 1h 1m 1s".
                dP.TimeStampStr = string.Format("{0}y {1}d {2}h {3}m {4}s", (n / 86400 / 365), (n / 86400 % 365), (n / 3600 % 24), (n / 60 % 60), (n % 60));
                dP.Min = MBConvert.RdFloat(data, ref addr);
                dP.Max = MBConvert.RdFloat(data, ref addr);
            }
            //Zero Point Lifetime Datas
            foreach (var dP in _dP_LifeTimeDataZP)
            {
                // Zero-point records continue from the same running address, so the first one
                // starts at register 6.
                dP.TimeStamp = MBConvert.RdU32(data, ref addr);
                UInt32 n = dP.TimeStamp;
                dP.TimeStampStr = string.Format("{0}y {1}d {2}h {3}m {4}s", (n / 86400 / 365), (n / 86400 % 365), (n / 3600 % 24), (n / 60 % 60), (n % 60));
                dP.Min = MBConvert.RdFloat(data, ref addr);
                dP.Max = MBConvert.RdFloat(data, ref addr);
            }
        }
    }
    /// <summary>
    /// One lifetime record. TimeStampStr is not derived from TimeStamp inside this class; whoever
    /// sets TimeStamp must set it as well, as FromModbus does.
    /// </summary>
    public class _LifeTimeDataItem_dP : ObservableObject
    {
        private string _Name;
        private UInt32 _TimeStamp;
        private string _TimeStampStr = "";
        private float _Min;
        private float _Max;
        public _LifeTimeDataItem_dP(string name)
        {
            _Name = name;
        }
        #region Properties
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                RaisePropertyChanged("Name");
            }
        }
        public UInt32 TimeStamp
        {
            get { return _TimeStamp; }
            set
            {
                _TimeStamp = value;
                RaisePropertyChanged("TimeStamp");
            }
        }
        public string TimeStampStr
        {
            get { return _TimeStampStr; }
            set
            {
                _TimeStampStr = value;
                RaisePropertyChanged("TimeStampStr");
            }
        }
        public float Min
        {
            get { return _Min; }
            set
            {
                _Min = value;
                RaisePropertyChanged("Min");
            }
        }
        public float Max
        {
            get { return _Max; }
            set
            {
                _Max = value;
                RaisePropertyChanged("Max");
            }
        }
        #endregion
    }

    /// <summary>
    /// Packs 32-bit values into pairs of Modbus registers and unpacks them. The caller's index is
    /// advanced by exactly two per call, which is what lets the data classes chain calls with one
    /// address variable.
    /// </summary>
    public class ModbusDataConvert
    {
        /// <summary>
        /// With explicit layout, all fields overlay the same four bytes. Writing floatVal and then
        /// reading ushortVal0/ushortVal1 reuses the raw bits without any numeric conversion, and
        /// the same holds for dwordVal.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
        private struct FLOAT_UNION
        {
            [System.Runtime.InteropServices.FieldOffset(0)]
            public byte b0;
            [System.Runtime.InteropServices.FieldOffset(1)]
            public byte b1;
            [System.Runtime.InteropServices.FieldOffset(2)]
            public byte b2;
            [System.Runtime.InteropServices.FieldOffset(3)]
            public byte b3;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public UInt16 ushortVal0;
            [System.Runtime.InteropServices.FieldOffset(2)]
            public UInt16 ushortVal1;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public UInt32 dwordVal;
            [System.Runtime.InteropServices.FieldOffset(0)]
            public float floatVal;
        }
        /// <summary>
        /// Exchanges the two bytes inside each 16-bit half (b0↔b1, b2↔b3) but keeps the halves in
        /// place, so word order is unchanged. The same swap applied twice restores the input, which
        /// is why reads and writes can both call it.
        /// </summary>
        private FLOAT_UNION BigLittleEndianCorrection(FLOAT_UNION data)
        {
            byte[] temp;
            temp = new byte[4];
            temp[0] = data.b0;
            temp[1] = data.b1;
            temp[2] = data.b2;
            temp[3] = data.b3;
            Array.Reverse(temp, 0, 2);
            Array.Reverse(temp, 2, 2);
            data.b0 = temp[0];
            data.b1 = temp[1];
            data.b2 = temp[2];
            data.b3 = temp[3];
            return data;
        }
        /// <summary>
        /// Reinterprets the float bits, byte-swaps each half and stores the half at offset 0 first,
        /// then the half at offset 2. The buffer must have room at index and index+1.
        /// </summary>
        public void WrFloat(ref UInt16[] buf, ref int index, float dat)
        {
            FLOAT_UNION temp;
            temp = new FLOAT_UNION();
            temp.floatVal = dat;
            temp = BigLittleEndianCorrection(temp);
            buf[index++] = temp.ushortVal0;
            buf[index++] = temp.ushortVal1;
        }
        /// <summary>
        /// Exact reverse of WrFloat. It loads the two registers into the halves, undoes the byte
        /// swap and returns the bits as a float with no rounding.
        /// </summary>
        public float RdFloat(UInt16[] dat, ref int index)
        {
            FLOAT_UNION temp;
            temp = new FLOAT_UNION();
            temp.ushortVal0 = dat[index++];
            temp.ushortVal1 = dat[index++];
            temp = BigLittleEndianCorrection(temp);
            return temp.floatVal;
        }
        /// <summary>
        /// Same packing as WrFloat applied to an unsigned 32-bit value, so integer and float fields
        /// share one register format.
        /// </summary>
        public void WrU32(ref UInt16[] buf, ref int index, UInt32 dat)
        {
            FLOAT_UNION temp;
            temp = new FLOAT_UNION();
            temp.dwordVal = dat;
            temp = BigLittleEndianCorrection(temp);
            buf[index++] = temp.ushortVal0;
            buf[index++] = temp.ushortVal1;
        }
        /// <summary>
        /// Reverse of WrU32. It takes two registers starting at index and advances index by 2.
        /// </summary>
        public UInt32 RdU32(UInt16[] dat, ref int index)
        {
            FLOAT_UNION temp;
            temp = new FLOAT_UNION();
            temp.ushortVal0 = dat[index++];
            temp.ushortVal1 = dat[index++];
            temp = BigLittleEndianCorrection(temp);
            return temp.dwordVal;
        }
    }
    public class VA5xxGas : ObservableObject
    {
        public VA5xxGas() { }
        /// <summary>
        /// Enum values count from 0 in declaration order, so undef is 14 and NH3 is 15. Inserting
        /// or reordering entries changes any numbers already stored or sent.
        /// </summary>
        public enum Gas { Air, CO2, N2O, N2, O2, NG, Ar, He, H2, C3H8, CH4, Biogas, Customgas, Custommix, undef, NH3 };
        public enum Medium { Gas, Steam, Liquid };
    }
    public class VA5xxOption : ObservableObject
    {
        /// <summary>
        /// The option values are distinct bits, so they combine with OR. For example, Opt_4_20 |
        /// Opt_MBus = 5, and an option is present when (value &amp; Opt_x) != 0.
        /// </summary>
        public const byte Opt_4_20 = 1;
        public const byte Opt_ETH = 2;
        public const byte Opt_MBus = 4;
        public const byte Opt_Profi = 8;
        public VA5xxOption() {}
    }
}

#endregion
