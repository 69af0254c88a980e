/*
 * Two bindable data holders used around calibration. SensorCalibrationPoint keeps one calibration
 * point as a temperature, three raw counts, a frost point and a relative humidity. OffsetVal keeps
 * a count, a temperature, sensor and reference dew points, and a relative humidity offset between
 * them. Each property setter stores its value and raises a change notification under the
 * property's name. Constructors write the backing fields directly, so building or copying a point
 * raises no notifications.
 */
using MvvmFoundation.Wpf;

namespace FAxxCommon.Data
{   
    /// <summary>
    /// Data class containing one calibration data point
    /// </summary>
    public class SensorCalibrationPoint : ObservableObject
    {
        #region private members

        float _temp;
        uint _cntM;
        uint _cntR;
        uint _cntS;
        float _frostP;
        /// <summary>
        /// Only this value is a double; the other measurements in this class are float.
        /// </summary>
        double _relHum;

        #endregion

        /// <summary>
        /// Leaves every value at zero.
        /// </summary>
        public SensorCalibrationPoint()
        {            
            
        }

        /// <summary>
        /// standard copy constructor
        /// </summary>
        /// <param name="cp"></param>
        public SensorCalibrationPoint(SensorCalibrationPoint cp)
        {
            // Copies field by field from cp, so the new point shares no state with it. A null cp
            // throws NullReferenceException at the first read.
            this._temp = cp._temp;
            this._cntR = cp._cntR;
            this._cntS = cp._cntS;
            this._cntM = cp._cntM;
            this._frostP = cp._frostP;
            this._relHum = cp._relHum;
        }

        /// <summary>
        /// constructor expecting calibration parameters for one point for all parameters
        /// </summary>
        /// <param name="temp"></param>
        /// <param name="cntr"></param>
        /// <param name="cnts"></param>
        /// <param name="cntm"></param>
        /// <param name="fp"></param>
        /// <param name="relHum"></param>
        public SensorCalibrationPoint(float temp, uint cntr, uint cnts, uint cntm, float fp, float relHum)
        {
            // The parameter order is counts R, S, then M, which differs from the M, R, S order of
            // the fields. relHum arrives as float and is widened to double when stored.
            this._temp = temp;
            this._cntR = cntr;
            this._cntS = cnts;
            this._cntM = cntm;
            this._frostP = fp;
            this._relHum = relHum;
        }

        /// <summary>
        /// temperature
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

        /// <summary>
        /// Measurement Capacitance
        /// </summary>
        public uint CntM
        {
            get { return _cntM; }
            set
            {
                _cntM = value;
                RaisePropertyChanged("CntM");
            }
        }

        /// <summary>
        /// Reference Capacitance
        /// </summary>
        public uint CntR
        {
            get { return _cntR; }
            set
            {
                _cntR = value;
                RaisePropertyChanged("CntR");
            }
        }

        /// <summary>
        /// Sensor Capacitance
        /// </summary>
        public uint CntS
        {
            get { return _cntS; }
            set
            {
                _cntS = value;
                RaisePropertyChanged("CntS");
            }
        }

        /// <summary>
        /// frost point
        /// </summary>
        public float FrostP
        {
            get { return _frostP; }
            set
            {
                _frostP = value;
                RaisePropertyChanged("FrostP");
            }
        }

        /// <summary>
        /// real relative humidity
        /// </summary>
        public double RelHum
        {
            get { return _relHum; }
            set
            {
                _relHum = value;
                RaisePropertyChanged("RelHum");
            }
        }
    }

    /// <summary>
    /// Offset record with no explicit constructor, so all five values start at zero until set
    /// through the properties.
    /// </summary>
    public class OffsetVal : ObservableObject
    {
        #region private members

        /// <summary>
        /// The count is a 16-bit ushort here, whereas the counts of SensorCalibrationPoint are
        /// uint.
        /// </summary>
        ushort _cnt;
        float _temp;
        float _sensDp;
        float _refDp;
        float _relHumOffset;

        #endregion

        public ushort Cnt
        {
            get { return _cnt; }
            set
            {
                _cnt = value;
                RaisePropertyChanged("Cnt");
            }
        }

        /// <summary>
        /// temperature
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

        /// <summary>
        /// sensor dew point temperature
        /// </summary>
        public float SensDp
        {
            get { return _sensDp; }
            set
            {
                _sensDp = value;
                RaisePropertyChanged("SensDp");
            }
        }
        /// <summary>
        /// reference dew point temperature
        /// </summary>
        public float RefDp
        {
            get { return _refDp; }
            set
            {
                _refDp = value;
                RaisePropertyChanged("RefDp");
            }
        }
        /// <summary>
        /// Relative humidity offset between sensor and reference
        /// </summary>
        public float RelHumOffset
        {
            get { return _relHumOffset; }
            set
            {
                _relHumOffset = value;
                RaisePropertyChanged("RelHumOffset");
            }
        }

    }
}
