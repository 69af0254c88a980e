/*
 * Defines three plain data holders whose constructors copy their arguments into public fields;
 * none of them computes or checks a value.
 */
using System;
using System.Windows;

namespace VA500Config.ViewModel
{
	class SysTecRaw
	{
		public UInt16 MassFlow;
		public UInt16 DeltaPressure;
		public UInt16 AbsPressure;
		public UInt16 TempGas;
		public byte Status;

		public SysTecRaw(UInt16 _MassFlow, UInt16 _DeltaPressure, UInt16 _AbsPressure, UInt16 _TempGas, byte _Status)
		{
			MassFlow = _MassFlow;
			DeltaPressure = _DeltaPressure;
			AbsPressure = _AbsPressure;
			TempGas = _TempGas;
			Status = _Status;
		}
	}

	class OctoMeterRaw
	{
		public UInt16 DeltaPressure;
		public UInt16 AbsPressure;

		public OctoMeterRaw(UInt16 _DeltaPressure, UInt16 _AbsPressure)
		{
			DeltaPressure = _DeltaPressure;
			AbsPressure = _AbsPressure;
		}
	}

	class VU570Raw
	{
		public UInt16 ADCRaw;
		public float Time;
		public float Pressure;
		/// <summary>
		/// Set by the constructor that was used: true when Time and Pressure were given, false when
		/// only ADCRaw was; the fields that were not given keep their default of zero.
		/// </summary>
		public bool IsPressure;

		public VU570Raw(UInt16 _ADCRaw)
		{
			ADCRaw = _ADCRaw;
			IsPressure = false;
		}

		public VU570Raw(float _Time, float _Pressure)
		{
			Time = _Time;
			Pressure = _Pressure;
			IsPressure = true;
		}
	}
}
