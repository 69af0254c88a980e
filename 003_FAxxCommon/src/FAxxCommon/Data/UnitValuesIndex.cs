/*
 * Lookup tables and bindable settings for measured values and their units. SSUnits holds the unit
 * text table, where a unit's position is its index, plus shortlists of units per quantity; ValIdx
 * pairs each selectable quantity name with its shortlist. BusValue builds on both: choosing a
 * quantity rebuilds its unit choices from ValIdx and selects the first one. Its index constructor
 * then takes the unit from the full SSUnits table. SUnits, MBusData and ProfiData are plain
 * bindable settings with defaults set at construction.
 */
using FA450_ModBusLib;
using MvvmFoundation.Wpf;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FAxxCommon.Data
{
    /// <summary>
    /// Pairs a quantity name with the units it may be shown in. The list is stored by reference,
    /// not copied, so entries built from the SSUnits shortlists share those lists.
    /// </summary>
    public class ValUnit
    {
        public string Value;
        public List<string> UnitList;

        public ValUnit(string val, List<string> units)
        {
            Value = val;
            UnitList = units;
        }
    }

    public static class ValIdx
    {
        /// <summary>
        /// Position matters here: a quantity's index is what getValIdx returns and what the
        /// BusValue index constructor accepts, e.g. "Dew Point" is 2. Saturation and Partial
        /// Pressure share one pressure list, and Dew Point and Atmospheric Dew Point share one dew
        /// point list.
        /// </summary>
        public static List<ValUnit> list = new List<ValUnit> {
            new ValUnit("Temperature", SSUnits.UnitTempList),
            new ValUnit("Relative Humidity", SSUnits.UnitRelHumList),
            new ValUnit("Dew Point", SSUnits.UnitDpList),
            new ValUnit("Absolute Humidity", SSUnits.UnitAbsHumList),
            new ValUnit("Vapor Ratio", SSUnits.UnitVapRatList),
            new ValUnit("Saturation Pressure", SSUnits.UnitPresList),
            new ValUnit("Partial Pressure", SSUnits.UnitPresList),
            new ValUnit("Atmospheric Dew Point", SSUnits.UnitDpList)
        };

        /// <summary>
        /// Linear search that counts entries before the first exact, case-sensitive match. If
        /// nothing matches, the loop runs to the end and the result equals the list count, 8, one
        /// past the last index.
        /// </summary>
        public static int getValIdx(string val)
        {
            int rc = 0;

            foreach(ValUnit vu in list)
            {
                if(vu.Value == val)
                {
                    break;
                }
                rc++;
            }

            return rc;
        }
    }

    public static class SSUnits
    {
        /// <summary>
        /// The array position is the unit index used by getUnitName and getUnitIndex, so inserting
        /// or removing an entry shifts every later index.
        /// </summary>
        public static string[] units = new string[]
        {
            " ",        // 0
            "°C",       // 1  UNIT_TEMP_CELSIUS	        
            "°F",       // 2  UNIT_TEMP_FAHRENH	        
            "%RH",      // 3  UNIT_REL_HUMIDITY			
            "°Ctd",     // 4  UNIT_FROST_P_DEW_P_CELSIUS
            "°Ftd",     // 5  UNIT_FROST_P_DEW_P_FAHREN	
            "mg/kg",    // 6  UNIT_ABS_H_MG_KG          
            "mg/m³",    // 7  UNIT_ABS_H_MG_M3          
            "g/kg",     // 8  UNIT_ABS_H_G_KG           
            "g/m³",     // 9  UNIT_ABS_H_G_M3           
            "m/s",      // 10	UNIT_VEL_M_S            
            "fpm",      // 11	UNIT_VEL_FPM            
            "Nm/s",     // 12	UNIT_VEL_NORM_M_S       
            "SFPM",     // 13	UNIT_VEL_STD_FPM        
            "m³/h",     // 14	UNIT_FLOW_M3_H          
            "m³/min",   // 15	UNIT_FLOW_M3_MIN        
            "ltr/min",  // 16	UNIT_FLOW_L_MIN         
            "ltr/s",    // 17	UNIT_FLOW_L_S           
            "cfm",      // 18	UNIT_FLOW_CF_MIN        
            "Nm³/h",    // 19	UNIT_FLOW_NORM_M3_H     
            "Nm³/min",  // 20	UNIT_FLOW_NORM_M3_MIN   
            "Nltr/min", // 21	UNIT_FLOW_NORM_L_MIN    
            "Nltr/s",   // 22	UNIT_FLOW_NORM_L_S      
            "SCFM",     // 23	UNIT_FLOW_STD_CF_MIN    
            "m³",       // 24	UNIT_VOL_M3             
            "ltr",      // 25	UNIT_VOL_L              
            "cf",       // 26	UNIT_VOL_CF             
            "Nm³",      // 27	UNIT_VOL_NORM_M3        
            "Nltr",     // 28	UNIT_VOL_NORM_L         
            "SCF",      // 29	UNIT_VOL_STD_CF         
            "ppm",      // 30	UNIT_PPM_MOL            
            "atm°C",    // 31	UNIT_FROST_P_DEW_P_CELS_a
            "atm°F",    // 32	UNIT_FROST_P_DEW_P_FAHR_a
            "pa",       // 33	UNIT_PRESSURE_PA        
            "hpa",      // 34	UNIT_PRESSURE_HPA       
            "kpa",      // 35	UNIT_PRESSURE_KPA       
            "Mpa",      // 36	UNIT_PRESSURE_MPA       
            "mbar",     // 37	UNIT_PRESSURE_MBAR      
            "bar",      // 38	UNIT_PRESSURE_BAR       
            "psi",      // 39	UNIT_PRESSURE_PSI       
            "mV",       // 40	UNIT_VOLT_MILLIVOLT     
            "V",        // 41	UNIT_VOLT_VOLT          
            "µV",       // 42	UNIT_VOLT_MICROVOLT     
            "kV",       // 43	UNIT_VOLT_KILOVOLT      
            "mA",       // 44	UNIT_CURRENT_MILLIAMP   
            "A",        // 45	UNIT_CURRENT_AMPERE     
            "kg/s",     // 46	UNIT_FLOW_KG_S          
            "kg",       // 47	UNIT_VOL_KG             
            "AVm³/h",   // 48	UNIT_FLOW_AV_M3_H       
            "AVl/h",    // 49	UNIT_FLOW_AV_L_H        
            "AVkg/h",   // 50	UNIT_FLOW_AV_KG_H       
            "AVcf/h",   // 51	UNIT_FLOW_AV_CF_H       
            "kg/h",     // 52	UNIT_FLOW_KG_H          
            "kg/min",   // 53	UNIT_FLOW_KG_MIN        
            "Ohm",      // 54	UNIT_RESISTANCE_OHM     
            "Hz",       // 55	UNIT_FREQUENCY_HZ       
            "%",        // 56	UNIT_RATIO_PERCENT      
            "kW",       // 57
            "kWh",      // 58	UNIT_POWER_KILOWATTH    
            "PCS",      // 59	UNIT_COUNT_QTY_PIECES   
            "kVA",      // 60	UNIT_POWER_KILOVOLTAMPERE
            "kVAr",     // 61	UNIT_POWER_KILO_VOLTAMPER_REACTIVE
            "-",        // 62   (unknown)
            "€",        // 63   (24:UNIT_CURRENCY_EUR)
            "cts/m³",   // 64   (25:UNIT_COUNT_CTS_PER_M3)
            "W",        // 65   (26:UNIT_POWER_WATT)  
            "Wh",       // 66   (27:UNIT_ENERGY_WATT_H)
            "h",        // 67   (28:UNIT_TIME_HOUR)   
            "dB",       // 68   (29:UNIT_SOUND_LEVEL_DB)
            "mm",       // 69   (30:UNIT_LENGTH_MM)     
            "inch",     // 70   (31:UNIT_LENGTH_INCH)   
            "ltr/h",    // 71   (32:UNIT_FLOW_L_H)      
            "Nltr/h"    // 72   (33:UNIT_FLOW_NORM_L_H) 
        };

        public static string getUnitName(uint UnitIndex)
        {
            // No range check is done, so an index at or above the table length (73) throws
            // IndexOutOfRangeException.
            return units[UnitIndex];
        }

        public static uint getUnitIndex(string name)
        {
            // 0xff (255) is returned when no entry matches, including for null. When there is a
            // match, the first and lowest index wins.
            uint UnitIndex = 0xff;
            for (uint i = 0; i < units.Length; i++)
            {
                if (name == units[i])
                {
                    UnitIndex = i;
                    break;
                }
            }
            return UnitIndex;
        }

        //Shortcuts for important unit lists
        public static List<string> UnitTempList = new List<string>(new string[] { "°C", "°F" });
        public static List<string> UnitDpList = new List<string>(new string[] { "°Ctd", "°Ftd" });
        /// <summary>
        /// The first entry, "hpa", becomes the default selection in SUnits and in
        /// BusValue.UpdateUnit for pressure quantities.
        /// </summary>
        public static List<string> UnitPresList = new List<string>(new string[] { "hpa", "mbar", "bar", "psi", "Mpa" });
        public static List<string> UnitAbsHumList = new List<string>(new string[] { "g/m³", "mg/m³" });
        /// <summary>
        /// Relative humidity offers "%" (index 56 in units), not "%RH" (index 3).
        /// </summary>
        public static List<string> UnitRelHumList = new List<string>(new string[] { "%" });
        public static List<string> UnitVapRatList = new List<string>(new string[] { "ppm" });

        /// <summary>
        /// Exact, case-sensitive membership test; an empty list gives false.
        /// </summary>
        public static bool IsUnitOfType(List<string> typeList, string unit)
        {
            bool rc = false;
            foreach(string check in typeList)
            {
                if(check == unit)
                {
                    rc = true;
                    break;
                }
            }
            return rc;
        }
    }


    /// <summary>
    /// Units
    /// </summary>
    public class SUnits : ObservableObject
    {
        /// <summary>
        /// Each instance copies the shared shortlist, so edits to this list do not change SSUnits.
        /// The selected unit starts as the first entry, "°C"; pressure and absolute humidity below
        /// start as "hpa" and "g/m³".
        /// </summary>
        private List<string> _UnitTempList = new List<string>(SSUnits.UnitTempList);
        public List<string> UnitTempList
        {
            get { return _UnitTempList; }
        }
        private string _SelectedUnitTemp = SSUnits.UnitTempList[0];
        public string SelectedUnitTemp
        {
            get { return _SelectedUnitTemp; }
            set
            {
                _SelectedUnitTemp = value;
                RaisePropertyChanged("SelectedUnitTemp");
            }
        }

        private List<string> _UnitPresList = new List<string>(SSUnits.UnitPresList);
        public List<string> UnitPresList
        {
            get { return _UnitPresList; }
        }
        private string _SelectedUnitPres = SSUnits.UnitPresList[0];
        public string SelectedUnitPres
        {
            get { return _SelectedUnitPres; }
            set
            {
                _SelectedUnitPres = value;
                RaisePropertyChanged("SelectedUnitPres");
            }
        }

        private List<string> _UnitAbsHumList = new List<string>(SSUnits.UnitAbsHumList);
        public List<string> UnitAbsHumList
        {
            get { return _UnitAbsHumList; }
        }
        private string _SelectedUnitAbsHum = SSUnits.UnitAbsHumList[0];
        public string SelectedUnitAbsHum
        {
            get { return _SelectedUnitAbsHum; }
            set
            {
                _SelectedUnitAbsHum = value;
                RaisePropertyChanged("SelectedUnitAbsHum");
            }
        }

    }

    /// <summary>
    /// MBus configuration data
    /// </summary>
    public class MBusData : ObservableObject
    {

        byte _primAddr;
        string _id;
        byte _medium;
        byte _br_index;
        string _mfc;

        /// <summary>
        /// Values are written directly to the fields, so construction raises no notifications.
        /// </summary>
        public MBusData()
        {
            _primAddr = 1;
            _id = "00000000";
            _medium = 0x0E;
            _br_index = 0;
            _mfc = "ZENLELIX";
        }

        /// <summary>
        /// Primary Address
        /// </summary>
        public byte PrimAddr
        {
            get { return _primAddr; }
            set
            {
                _primAddr = value;
                RaisePropertyChanged("PrimAddr");
            }
        }

        /// <summary>
        /// Meter ID
        /// </summary>
        public string ID
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged("ID");
            }
        }

        /// <summary>
        /// Medium
        /// </summary>
        public byte Medium
        {
            get { return _medium; }
            set
            {
                _medium = value;
                RaisePropertyChanged("Medium");
            }
        }

        /// <summary>
        /// BaudRate Index
        /// </summary>
        public byte Br_index
        {
            get { return _br_index; }
            set
            {
                _br_index = value;
                RaisePropertyChanged("Br_index");
            }
        }

        /// <summary>
        /// Manufacture DEviceName
        /// </summary>
        public string Mfc
        {
            get { return _mfc; }
            set
            {
                _mfc = value;
                RaisePropertyChanged("Mfc");
            }
        }
    }

    public class BusValue : ObservableObject
    {
        private int _SequenceNumber;
        private List<string> _ValueNameList;
        private string _SelectedValue;

        /// <summary>
        /// UnitNameList is rebuilt by matching a name's position in this list to ValIdx.list, so a
        /// replacement list must keep that order.
        /// </summary>
        public List<string> ValueNameList
        {
            get { return _ValueNameList; }
            set { _ValueNameList = value; }
        }

        /// <summary>
        /// Setting a value name rebuilds UnitNameList and selects its first unit. No notification
        /// is raised for SelectedValue itself.
        /// </summary>
        public string SelectedValue
        {
            get { return _SelectedValue; }
            set
            {
                _SelectedValue = value;
                UpdateUnit();
            }
        }

        /// <summary>
        /// Finds the selected name's position in _ValueNameList and uses it as an index into
        /// ValIdx.list; this works because both constructors fill the name list from ValIdx.list in
        /// the same order. A name not in the list gives -1, and the indexer throws
        /// ArgumentOutOfRangeException. The collection is cleared and refilled in place, so bound
        /// views see collection events. For example, "Temperature" yields "°C" and "°F" and selects
        /// "°C".
        /// </summary>
        private void UpdateUnit()
        {
            int valIdx = 0;

            _UnitNameList.Clear();
            valIdx = _ValueNameList.IndexOf(_SelectedValue);
            foreach (string u in ValIdx.list[valIdx].UnitList)
            {
                UnitNameList.Add(u);
            }
            SelectedUnit = UnitNameList[0];
        }

        private ObservableCollection<string> _UnitNameList = new ObservableCollection<string>();
        public ObservableCollection<string> UnitNameList
        {
            get { return _UnitNameList; }
            set
            {
                _UnitNameList = value;
                RaisePropertyChanged("UnitNameList");
            }
        }

        private string _SelectedUnit;
        public string SelectedUnit
        {
            get { return _SelectedUnit; }
            set
            {
                _SelectedUnit = value;
                RaisePropertyChanged("SelectedUnit");
            }
        }

        /// <summary>
        /// Selects the first quantity, Temperature, then fills the units, so SelectedUnit starts as
        /// "°C".
        /// </summary>
        public BusValue()
        {
            _ValueNameList = new List<string>();
            foreach (ValUnit vu in ValIdx.list)
            {
                _ValueNameList.Add(vu.Value);
            }
            _SelectedValue = _ValueNameList[0];
            UpdateUnit();
        }

        /// <summary>
        /// idx is a position in ValIdx.list and unitIdx a position in SSUnits.units; e.g. (0, 2)
        /// selects Temperature and "°F". The unit is written to the field after UpdateUnit,
        /// replacing its first-unit choice without a change notification. It is taken from the full
        /// table rather than from UnitNameList.
        /// </summary>
        public BusValue(int idx, int unitIdx)
        {
            _ValueNameList = new List<string>();
            foreach (ValUnit vu in ValIdx.list)
            {
                _ValueNameList.Add(vu.Value);
            }
            _SelectedValue = ValIdx.list[idx].Value;
            UpdateUnit();
            _SelectedUnit = SSUnits.units[unitIdx];
        }

        /// <summary>
        /// SequenceNumber
        /// </summary>
        public int SequenceNumber
        {
            get { return _SequenceNumber; }
            set
            {
                _SequenceNumber = value;
                RaisePropertyChanged("SequenceNumber");
            }
        }
    }

    /// <summary>
    /// Profibus configuration data
    /// </summary>
    public class ProfiData : ObservableObject
    {
        byte _statAddr;

        /// <summary>
        /// The station address starts at 1; the constructor writes the field directly, so no
        /// notification is raised.
        /// </summary>
        public ProfiData()
        {
            _statAddr = 1;
        }

        /// <summary>
        /// Station Address
        /// </summary>
        public byte StatAddr
        {
            get { return _statAddr; }
            set
            {
                _statAddr = value;
                RaisePropertyChanged("StatAddr");
            }
        }
    }
}
