/*
 * Plain data holders for a device's settings, live readings, calibration values and firmware or
 * font headers. They have no logic beyond default values. Only the constructors of Rs485Setting,
 * PresSet, AlarmSet, MBusVal and ProfiVal set values, and Rs485Setting can reset its own defaults.
 * Every other field starts at the language default: zero, false, null or DateTime.MinValue. The
 * classes are reference types and the structs are value types, so assigning a struct copies its
 * fields, while assigning a class shares one instance.
 */
using System;

namespace FA450_ModBusLib
{
    /// <summary>
    /// This is a struct, so a copy read from an array, list or property is separate, and setting
    /// its properties leaves the stored value unchanged. Its default value has all four fields at
    /// zero.
    /// </summary>
    public struct AnaSetDat
    {
        private int _index;
        private int _errorIndex;
        private float _scaleLow;
        private float _scaleHigh;

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public int ErrorIndex
        {
            get { return _errorIndex; }
            set { _errorIndex = value; }
        }

        public float ScaleLow
        {
            get { return _scaleLow; }
            set { _scaleLow = value; }
        }

        public float ScaleHigh
        {
            get { return _scaleHigh; }
            set { _scaleHigh = value; }
        }
    }

    public class FilterSet
    {
        public ushort InputFilterGrade;
        public ushort Filter2StageGrade;
        /// <summary>
        /// Each FilterSet gets its own two-element array. Because S2StageFilter is a struct, both
        /// elements start zeroed and can be changed in place by index, for example
        /// Filter2Stage[0].Boundary = 5.
        /// </summary>
        public S2StageFilter[] Filter2Stage = new S2StageFilter[2];
    }


    public class Rs485Setting
    {
        public byte ID { get; set; }
        public byte Baud { get; set; }
        public byte Stop { get; set; }
        public byte Par { get; set; }
        public Boolean Enable { get; set; }
        public UInt16 WordOrder { get; set; }
        /// <summary>
        /// Init never assigns Term, so it stays 0 on a new instance, and a later Init call keeps
        /// whatever value it already has.
        /// </summary>
        public byte Term { get; set; }

        public Rs485Setting()
        {
            // The constructor and any later reset share Init, so the defaults for ID, Baud, Stop,
            // Par, Enable and WordOrder are set in one place.
            Init();
        }

        public void Init()
        {
            ID = 1;
            Baud = 4;
            Stop = 0;
            Par = 1;
            Enable = true;
            WordOrder = 0xABCD;
        }
    }

    public class TempCompData
    {
        public bool Enable { get; set; }
        public float TempLow { get; set; }
        public float TempHigh { get; set; }
        public float TempCompOffset { get; set; }
        public UInt32 free { get; set; }
    }

    public class ActualData
    {
        public float Temp;
        public float TempFahren;
        public float RelHum;
        public float DewPoint;
        public float DewPointFahren;
        public float AbsHum;
        public float AbsHumMg;
        public float HumGrade;
        public float VapRatio;
        public float SatPres;
        public float PartPres;
        public float AtmDP;
        public float AtmDpFahren;       
    }

    public class RawActualData
    {
        public uint CntR;
        public float FreqR;
        public uint CntS;
        public float FreqS;
        public uint CntM;
        public uint CntRFilter;
        public uint CntSFilter;
        public uint CntMFilter;
        public float RelHumRaw;
        public float DpRaw;
        public float PartPresRaw;
        public float AutoCalOffsetAct;
        public float CapRatio;
        public float RawTemp;
    }

    public class BoundarySet
    {
        public bool BoundaryEnable;
        public bool AutoCalEnable;
        public bool AutoCalReloadEnable;
        public float UpperBoundary;
        public float LowerBoundary;
        public float AutoCalOffset;
        public float AutoCalResetVal;
        public float BoundaryRandomOffset;
        public float AutoCalBndLow;
        public float BoundaryRandomDeviation;
    }

    public class BoundaryExtendedSet
    {
        public UInt32 AutoCalDelay;
    }


    public class Offset
    {
        public ushort Cnt;
        public float Temp;
        public float SensorDp;
        public float RefDp;
        public float RelHumOffset;
    }

    public class PresSet
    {
        public PresSet()
        {
            // Both pressures start at the same value, and the external pressure source starts off
            // until a caller enables it.
            SysPresExtEnable = false ;
            SysPres =1013.25f;
            RefPres =1013.25f;
        }

        public Boolean SysPresExtEnable { get; set; }
        public float SysPres { get; set; }
        public float RefPres { get; set; }
    }

    public class OnePointCalibration
    {
        public float relHumOffset { get; set; }
        public int cnt { get; set; }
    }


    public class DisplaySet
    {
        public Boolean Rotate;
        public ushort BlValue;
        public Boolean DimEnable;
        public ushort DimTimeout;
    }

    public class AlarmSet
    {
        /// <summary>
        /// The constructor leaves Enable alone, so a new alarm is off by default even though its
        /// other fields are filled in.
        /// </summary>
        public Boolean Enable;
        public ushort ValIdx;
        public float Value;
        public float Hyst;
        public ushort Lim;

        public AlarmSet()
        {
            //init Settings
            ValIdx = 4;
            Value = 20;
            Hyst = 2;
            Lim = 1;
        }
    }

    public class UnitSet
    {
        public ushort Temp;
        public ushort Pres;
        public ushort AbsHum;
    }

    /// <summary>
    /// Id and Mfc are strings and start as null, not empty, so code that reads them before they are
    /// set must allow for null.
    /// </summary>
    public class MBusDat
    {
        public byte PrimAdr;
        public string Id;
        public byte Medium;
        public byte Baudrate;
        public string Mfc;
        public bool Units_as_String;
    }

    /// <summary>
    /// MBusVal and ProfiVal have the same shape: a value index paired with a unit index. Using new
    /// with no arguments gives both indices zero.
    /// </summary>
    public struct MBusVal 
    {
        public MBusVal(uint vidx, uint uidx)
        {
            valueIdx = vidx;
            unitIdx = uidx;
        }

        public uint valueIdx;
        public uint unitIdx;
    }

    public class ProfiDat
    {
        public byte StatAddr;
    }

    public struct ProfiVal
    {
        public ProfiVal(uint vidx, uint uidx)
        {
            valueIdx = vidx;
            unitIdx = uidx;
        }

        public uint valueIdx;
        public uint unitIdx;
    }

    /// <summary>
    /// In a default BootHeader the four strings are null and PackDateW is DateTime.MinValue.
    /// PackDate and PackDateW are separate fields, so setting one does not update the other.
    /// </summary>
    public struct BootHeader
    {
        public uint Length;
        public uint Crc;
        public uint CodeSig;
        public uint CodeVers;
        public uint PackDate;
        public DateTime PackDateW;
        public string ProjectName;
        public string CompileDate;
        public string CompileTime;
        public string CopyRight;
    }

    public struct CntRs
    {
        public uint CntR;
        public uint CntS;
    }

    public struct FontHeader
    {
        public uint Length;
        public uint Crc;
        public uint Signature;
        public uint Version;
    }

    /// <summary>
    /// As a struct stored in FilterSet's array, each element is changed in place by index. Reading
    /// an element into a local variable gives a copy that does not affect the array.
    /// </summary>
    public struct S2StageFilter
    {
        public ushort FilterGrade;
        public float Boundary;
        public float Hysteresis;
    }
}
