/*
 * Bindable live view of a sensor: measured values, raw counts, unit labels, filter settings,
 * boundary and auto-calibration settings, and offset records. Measurements arrive in bulk through
 * two write paths. Assigning ActualData copies the processed values, picking Celsius or Fahrenheit
 * variants of temperature-like readings according to TempUnitIdx. Assigning RawActualData copies
 * raw and filtered counts and related raw values. Each target property raises its own change
 * notification, so views bind to the individual properties rather than to the source objects.
 * TempUnitIdx also drives the unit labels through SetUnits, which the constructor calls so the
 * labels are set from the start.
 */
using FA450_ModBusLib;
using MvvmFoundation.Wpf;
using System.Collections.ObjectModel;

namespace FAxxCommon.Data
{
    public class SensorData : ObservableObject
    {
        float _temp;
        float _relHum;
        float _frostP;
        float _absHum;
        float _absHumMg;
        float _humGrade;
        float _vapRatio;
        float _satPres;
        float _partPres;
        float _atmDP;

        /// <summary>
        /// Defaults to Celsius (0), which the constructor's SetUnits call turns into the "°C" and
        /// "°Ctd" labels.
        /// </summary>
        eTempSet _tempUnitIdx;
        string _unitDp;
        string _unitTemp;

        bool _boundaryEnable;
        bool _autoCalEnable;
        bool _autoCalReloadEnable;
        float _upperBoundary;
        float _lowerBoundary;
        float _autoCalOffset;
        float _autoCalResetVal;
        uint _AutoCalDelay;
        float _boundaryRandomOffset;
        float _boundaryRandomDeviation;
        float _autoCalBndLow;
        float _autoCalOffsetAct;

        OffsetVal _stdOffset;
        OffsetVal _onePointCalib;

        /// <summary>
        /// These text fields start as empty strings rather than null, so bound text shows blank
        /// until it is filled.
        /// </summary>
        string _inputFilterGrade = "";
        string _Filter2StageGrade = "";

        string _onePVal = "";
        string _onePCnt = "";
        string _onePOffset = "";

        uint _CntS;
        uint _CntR;
        uint _CntM;
        uint _CntSFiltered;
        uint _CntRFiltered;
        uint _CntMFiltered;
        double _Ratio;
        float _RelHumRaw;
        float _PartPresRaw;
        ActualData _ActualData;

        float _TempRaw;
        uint _DeviceState;

        /// <summary>
        /// Celsius is 0 and Fahrenheit is implicitly 1. Both the ActualData setter and SetUnits
        /// switch on this value.
        /// </summary>
        public enum eTempSet
        {
            Celsius = 0,
            Fahrenheit
        }

        /// <summary>
        /// SensorData Constructor
        /// </summary>
        public SensorData()
        {
            // The collection starts with exactly two second-stage filter entries, each with empty
            // text settings, so positions 0 and 1 exist right after construction.
            Filter2StageArr = new ObservableCollection<SecondStageFilter>();
            Filter2StageArr.Add(new SecondStageFilter());
            Filter2StageArr.Add(new SecondStageFilter());
            // Both offset records exist from construction, so StdOffset and OnePointCalib are not
            // null unless replaced.
            _stdOffset = new OffsetVal();
            _onePointCalib = new OffsetVal();

            SetUnits();
        }

        public ActualData ActualData
        {
            get { return _ActualData; }
            set
            {
                // The source object is kept so the getter can return it, but no notification is
                // raised for ActualData itself. Bound views see the change through the copied
                // properties.
                _ActualData = value;
                // Only temperature, frost point and atmospheric dew point have unit variants; for
                // Fahrenheit they come from the Fahren members of ActualData. The unit in force at
                // assignment time decides. Changing TempUnitIdx later relabels the units but
                // leaves these three numbers as they are until ActualData is assigned again.
                if (_tempUnitIdx == eTempSet.Celsius)
                {
                    Temp = _ActualData.Temp;
                    FrostP = _ActualData.DewPoint;
                    AtmDP = _ActualData.AtmDP;
                }
                else // _tempUnitIdx ==  eTempSet.Fahrenheit
                {
                    Temp = _ActualData.TempFahren;
                    FrostP = _ActualData.DewPointFahren;
                    AtmDP = _ActualData.AtmDpFahren;
                }
                // The remaining values are copied unchanged in either unit mode.
                RelHum = _ActualData.RelHum;
                AbsHum = _ActualData.AbsHum;
                AbsHumMg = _ActualData.AbsHumMg;
                HumGrade = _ActualData.HumGrade;
                VapRatio = _ActualData.VapRatio;
                SatPres = _ActualData.SatPres;
                PartPres = _ActualData.PartPres;
            }
        }

        /// <summary>
        /// Write-only: the assigned object is not stored. Only its raw values are copied, each
        /// raising its own notification. Source names differ from target names, e.g. CntRFilter
        /// goes to CntRFiltered, CapRatio to Ratio and RawTemp to TempRaw.
        /// </summary>
        public RawActualData RawActualData
        {
            set
            {
                CntR = value.CntR;
                CntS = value.CntS;
                CntM = value.CntM;
                CntRFiltered = value.CntRFilter;
                CntSFiltered = value.CntSFilter;
                CntMFiltered = value.CntMFilter;
                Ratio = value.CapRatio;
                RelHumRaw = value.RelHumRaw;
                PartPresRaw = value.PartPresRaw;
                AutoCalOffsetAct = value.AutoCalOffsetAct;
                TempRaw = value.RawTemp;
            }
        }

        public eTempSet TempUnitIdx
        {
            get
            {
                return _tempUnitIdx;
            }
            set
            {
                // The field is set before SetUnits runs, because SetUnits reads it to choose the
                // labels.
                _tempUnitIdx = value;
                SetUnits();
                RaisePropertyChanged("TempUnitIdx");
            }
        }

        /// <summary>
        /// Sets UnitTemp and UnitDp through their properties so both labels notify. A value outside
        /// the two enum members matches no case and leaves the labels unchanged.
        /// </summary>
        private void SetUnits()
        {
            switch(this._tempUnitIdx)
            {
                case (eTempSet.Celsius):
                    UnitTemp = "°C";
                    UnitDp = "°Ctd";
                    break;

                case (eTempSet.Fahrenheit):
                    UnitTemp = "°F";
                    UnitDp = "°Ftd";
                    break;
            }
        }

        public string UnitDp
        {
            get { return _unitDp; }
            set
            {
                _unitDp = value;
                RaisePropertyChanged("UnitDp");
            }
        }

        public string UnitTemp
        {
            get { return _unitTemp; }
            set
            {
                _unitTemp = value;
                RaisePropertyChanged("UnitTemp");
            }
        }
        public string InputFilterGrade
        {
            get { return _inputFilterGrade; }
            set
            {
                _inputFilterGrade = value;
                RaisePropertyChanged("InputFilterGrade");
            }
        }

        public string Filter2StageGrade
        {
            get { return _Filter2StageGrade; }
            set
            {
                _Filter2StageGrade = value;
                RaisePropertyChanged("Filter2StageGrade");
            }
        }

        /// <summary>
        /// Auto-property without notification, so replacing the whole collection is not announced.
        /// Adding or removing entries is still signalled by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<SecondStageFilter> Filter2StageArr { get; set; }

        public bool BoundaryEnable
        {
            get { return _boundaryEnable; }
            set
            {
                _boundaryEnable = value;
                RaisePropertyChanged("BoundaryEnable");
            }
        }

        public bool AutoCalEnable
        {
            get { return _autoCalEnable; }
            set
            {
                _autoCalEnable = value;
                RaisePropertyChanged("AutoCalEnable");
            }
        }

        public bool AutoCalReloadEnable
        {
            get { return _autoCalReloadEnable; }
            set
            {
                _autoCalReloadEnable = value;
                RaisePropertyChanged("AutoCalReloadEnable");
            }
        }

        /// <summary>
        /// Upper Boundary
        /// </summary>
        public float UpperBoundary
        {
            get { return _upperBoundary; }
            set
            {
                _upperBoundary = value;
                RaisePropertyChanged("UpperBoundary");
            }
        }

        /// <summary>
        /// Lower Boundary
        /// </summary>
        public float LowerBoundary
        {
            get { return _lowerBoundary; }
            set
            {
                _lowerBoundary = value;
                RaisePropertyChanged("LowerBoundary");
            }
        }

        /// <summary>
        /// AutoCalOffset
        /// </summary>
        public float AutoCalOffset
        {
            get { return _autoCalOffset; }
            set
            {
                _autoCalOffset = value;
                RaisePropertyChanged("AutoCalOffset");
            }
        }

        /// <summary>
        /// AutoCalResetVal
        /// </summary>
           public float AutoCalResetVal
        {
            get { return _autoCalResetVal; }
            set
            {
                _autoCalResetVal = value;
                RaisePropertyChanged("AutoCalResetVal");
            }
        }

        /// <summary>
        /// AutoCalDelay
        /// </summary>
            public uint AutoCalDelay
        {
            get { return _AutoCalDelay; }
            set
            {
                _AutoCalDelay = value;
                RaisePropertyChanged("AutoCalDelay");
            }
        }

        public float BoundaryRandomOffset
        {
            get { return _boundaryRandomOffset; }
            set
            {
                _boundaryRandomOffset = value;
                RaisePropertyChanged("BoundaryRandomOffset");
            }
        }

        public float BoundaryRandomDeviation
        {
            get { return _boundaryRandomDeviation; }
            set
            {
                _boundaryRandomDeviation = value;
                RaisePropertyChanged("BoundaryRandomDeviation");
            }
        }

        public float AutoCalBndLow
        {
            get { return _autoCalBndLow; }
            set
            {
                _autoCalBndLow = value;
                RaisePropertyChanged("AutoCalBndLow");
            }
        }

        /// <summary>
        /// Also written by the RawActualData setter, so a value set here is overwritten by the next
        /// raw update.
        /// </summary>
        public float AutoCalOffsetAct
        {
            get { return _autoCalOffsetAct; }
            set
            {
                _autoCalOffsetAct = value;
                RaisePropertyChanged("AutoCalOffsetAct");
            }
        }

        /// <summary>
        /// Unlike most setters here, replacing StdOffset raises no change notification. Changes to
        /// the record's own properties still notify through OffsetVal.
        /// </summary>
        public OffsetVal StdOffset
        {
            get { return _stdOffset; }
            set
            {
                _stdOffset = value;
            }
        }

        public string OnePVal
        {
            get { return _onePVal; }
            set
            {
                _onePVal = value;
                RaisePropertyChanged("OnePVal");
            }
        }

        public string OnePCnt
        {
            get { return _onePCnt; }
            set
            {
                _onePCnt = value;
                RaisePropertyChanged("OnePCnt");
            }
        }

        public string OnePOffset
        {
            get { return _onePOffset; }
            set
            {
                _onePOffset = value;
                RaisePropertyChanged("OnePOffset");
            }
        }

        /// <summary>
        /// As with StdOffset, replacing the record itself is not announced.
        /// </summary>
        public OffsetVal OnePointCalib
        {
            get { return _onePointCalib; }
            set
            {
                _onePointCalib = value;
            }
        }

        /// <summary>
        /// This property and the other raw counts, filtered counts and raw values that follow are
        /// written in bulk by the RawActualData setter.
        /// </summary>
        public uint CntS
        {
            get { return _CntS; }
            set
            {
                _CntS = value;
                RaisePropertyChanged("CntS");
            }
        }

        public uint CntR
        {
            get { return _CntR; }
            set
            {
                _CntR = value;
                RaisePropertyChanged("CntR");
            }
        }

        public uint CntM
        {
            get { return _CntM; }
            set
            {
                _CntM = value;
                RaisePropertyChanged("CntM");
            }
        }

        public uint CntSFiltered
        {
            get { return _CntSFiltered; }
            set
            {
                _CntSFiltered = value;
                RaisePropertyChanged("CntSFiltered");
            }
        }

        public uint CntRFiltered
        {
            get { return _CntRFiltered; }
            set
            {
                _CntRFiltered = value;
                RaisePropertyChanged("CntRFiltered");
            }
        }

        public uint CntMFiltered
        {
            get { return _CntMFiltered; }
            set
            {
                _CntMFiltered = value;
                RaisePropertyChanged("CntMFiltered");
            }
        }

        public double Ratio
        {
            get { return _Ratio; }
            set
            {
                _Ratio = value;
                RaisePropertyChanged("Ratio");
            }
        }

        public float RelHumRaw
        {
            get { return _RelHumRaw; }
            set
            {
                _RelHumRaw = value;
                RaisePropertyChanged("RelHumRaw");
            }
        }

        public float PartPresRaw
        {
            get { return _PartPresRaw; }
            set
            {
                _PartPresRaw = value;
                RaisePropertyChanged("PartPresRaw");
            }
        }

        public float TempRaw
        {
            get { return _TempRaw; }
            set
            {
                _TempRaw = value;
                RaisePropertyChanged("TempRaw");
            }
        }

        /// <summary>
        /// Holds Celsius or Fahrenheit depending on TempUnitIdx at the last ActualData assignment,
        /// and UnitTemp gives the matching label. FrostP and AtmDP work the same way with UnitDp.
        /// </summary>
        public float Temp
        {
            get { return _temp; }
            set
            {
                _temp = value;
                RaisePropertyChanged("Temp");
            }
        }

        public float RelHum
        {
            get { return _relHum; }
            set
            {
                _relHum = value;
                RaisePropertyChanged("RelHum");
            }
        }

        public float FrostP
        {
            get { return _frostP; }
            set
            {
                _frostP = value;
                RaisePropertyChanged("FrostP");
            }
        }

        public float AbsHum
        {
            get { return _absHum; }
            set
            {
                _absHum = value;
                RaisePropertyChanged("AbsHum");
            }
        }

        public float AbsHumMg
        {
            get { return _absHumMg; }
            set
            {
                _absHumMg = value;
                RaisePropertyChanged("AbsHumMg");
            }
        }

        public float HumGrade
        {
            get { return _humGrade; }
            set
            {
                _humGrade = value;
                RaisePropertyChanged("HumGrade");
            }
        }

        public float VapRatio
        {
            get { return _vapRatio; }
            set
            {
                _vapRatio = value;
                RaisePropertyChanged("VapRatio");
            }
        }

        public float SatPres
        {
            get { return _satPres; }
            set
            {
                _satPres = value;
                RaisePropertyChanged("SatPres");
            }
        }

        public float PartPres
        {
            get { return _partPres; }
            set
            {
                _partPres = value;
                RaisePropertyChanged("PartPres");
            }
        }

        public float AtmDP
        {
            get { return _atmDP; }
            set
            {
                _atmDP = value;
                RaisePropertyChanged("AtmDP");
            }
        }

        /// <summary>
        /// Stored and announced only; nothing in this class interprets its bits.
        /// </summary>
        public uint DeviceState
        {
            get { return _DeviceState; }
            set
            {
                _DeviceState = value;
                RaisePropertyChanged("DeviceState");
            }
        }

    }

    /// <summary>
    /// One second-stage filter setting held as three text values, all starting empty. SensorData
    /// holds two of these in Filter2StageArr.
    /// </summary>
    public class SecondStageFilter : ObservableObject
    {
        private string _FilterGrade = "";
        private string _Boundary = "";
        private string _Hysteresis = "";

        public string FilterGrade
        {
            get { return _FilterGrade; }
            set
            {
                _FilterGrade = value;
                RaisePropertyChanged("FilterGrade");
            }
        }

        public string Boundary
        {
            get { return _Boundary; }
            set
            {
                _Boundary = value;
                RaisePropertyChanged("Boundary");
            }
        }

        public string Hysteresis
        {
            get { return _Hysteresis; }
            set
            {
                _Hysteresis = value;
                RaisePropertyChanged("Hysteresis");
            }
        }
    };
}
