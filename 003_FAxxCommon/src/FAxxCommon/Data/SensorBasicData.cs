/*
 * Bindable record of a sensor's identity data: serial, codes, hardware and software versions,
 * production and calibration dates, part, ATEX and RT numbers, and type. Each property setter
 * stores the value and raises a change notification named after the property, with no equality
 * check, so assigning an unchanged value still notifies bound views. Option and CodeSignature are
 * plain public fields and raise no notification when written. The class only stores values and
 * does no conversion or validation.
 */
using FA450_ModBusLib;
using MvvmFoundation.Wpf;
using System;

namespace FAxxCommon.Data
{
    /// <summary>
    /// Sensor basic information
    /// </summary>
    public class SensorBasicData : ObservableObject
    {
        /// <summary>
        /// Public field, not a property, so writes are not announced and a bound view will not
        /// refresh when it changes.
        /// </summary>
        public FA450_ModBus.eOption Option;
        public UInt32 CodeSignature;

        #region private members

        string _Serial;
        string _ProdCode;
        string _hwVersion;
        string _swVersion;
        /// <summary>
        /// The DateTime fields hold DateTime.MinValue until a setter is called, so an unset date
        /// reads as that value rather than as null.
        /// </summary>
        DateTime _ProdDate;
        DateTime _CalDate;
        DateTime _OnePCalDate;
        DateTime _NextCalDate;

        string _PartNum;
        /// <summary>
        /// Stored as a number, unlike the string-valued part and RT numbers.
        /// </summary>
        UInt32 _AtexNum ;
        string _RT;
        string _Type;
            
        #endregion

        #region properties

        /// <summary>
        /// sensor serial number
        /// </summary>
        public string Serial
        {
            get { return _Serial; }
            // Every setter in this class follows this pattern of storing first and then notifying
            // under the literal property name. Renaming a property without changing its string
            // silently breaks that property's notification.
            set
            {
                _Serial = value;
                RaisePropertyChanged("Serial");
            }
        }

        /// <summary>
        /// sensor production code
        /// </summary>
        public string ProdCode
        {
            get
            {
                return _ProdCode;
            }
            set
            {
                _ProdCode = value;
                RaisePropertyChanged("ProdCode");
            }
        }

        /// <summary>
        /// Hardware Version
        /// </summary>
        public string HwVersion
        {
            get { return _hwVersion; }
            set
            {
                _hwVersion = value;
                RaisePropertyChanged("HwVersion");
            }
        }

        /// <summary>
        /// Software Version
        /// </summary>
        public string SwVersion
        {
            get { return _swVersion; }
            set
            {
                _swVersion = value;
                RaisePropertyChanged("SwVersion");
            }
        }

        /// <summary>
        /// production date
        /// </summary>
        public DateTime ProdDate
        {
            get { return _ProdDate; }
            set
            {
                _ProdDate = value;
                RaisePropertyChanged("ProdDate");
            }
        }

        /// <summary>
        /// last calibration date
        /// </summary>
        public DateTime CalDate
        {
            get { return _CalDate; }
            set
            {
                _CalDate = value;
                RaisePropertyChanged("CalDate");
            }
        }

        /// <summary>
        /// last one point calibration date
        /// </summary>
        public DateTime OnePCalDate
        {
            get { return _OnePCalDate; }
            set
            {
                _OnePCalDate = value;
                RaisePropertyChanged("OnePCalDate");
            }
        }

        /// <summary>
        /// next recommended calibration date
        /// </summary>
        public DateTime NextCalDate
        {
            get { return _NextCalDate; }
            set
            {
                _NextCalDate = value;
                RaisePropertyChanged("NextCalDate");
            }
        }

        /// <summary>
        /// sensor part number
        /// </summary>
        public string PartNum
        {
            get { return _PartNum; }
            set
            {
                _PartNum = value;
                RaisePropertyChanged("PartNum");
            }
        }

        /// <summary>
        /// atex number
        /// </summary>
        public UInt32 AtexNum
        {
            get { return _AtexNum; }
            set
            {
                _AtexNum = value;
                RaisePropertyChanged("AtexNum");
            }
        }

        /// <summary>
        /// sensor RT number
        /// </summary>
        public string RT
        {
            get { return _RT; }
            set
            {
                _RT = value;
                RaisePropertyChanged("RT");
            }
        }

        /// <summary>
        /// sensor type
        /// </summary>
        public string Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
                RaisePropertyChanged("Type");
            }
        }

        #endregion

    }
}
