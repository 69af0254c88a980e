/*
 * Plain value types that carry VA500 data between calls: calibration points and conditions, gas
 * parameters, sensor and controller settings, 4-20 mA output and calibration values, relay
 * settings, keypad LED readings and lock flags. Every type except cLockState is a struct, so
 * assigning or passing one copies its fields. SCalGas is the one case where a copy still shares
 * data, because its CalPoints list is a reference held by every copy. Nothing in these types reads
 * the device or checks ranges.
 */
using System;
using System.Collections.Generic;

namespace VA500_ModbusLib
{
    /// <summary>
    /// One calibration point: raw sensor value and the velocity it stands for.
    /// </summary>
    public struct SCalPoint
    {
        /// <summary>
        /// Assigns both fields; default(SCalPoint) leaves raw and velocity at 0.
        /// </summary>
        public SCalPoint(float raw, float velocity)
        {
            this.raw = raw;
            this.velocity = velocity;
        }

        public float raw;
        public float velocity;
    }

    public struct SCALCONDITIONS
    {
        public float RefPressure;
        public float RefTemp;
        public float Diameter;
        public float Pressure;
        public float Temperature;
        /// <summary>
        /// A count kept apart from the points themselves; nothing in these types keeps it equal to
        /// SCalGas.CalPoints.Count.
        /// </summary>
        public uint NoCalPoints;
        public float PCBTemp;
        public float MaxSpeed;
        public uint CalType;
        public float MinSpeed;
        public uint CalMethodVerion;
    }

    public struct SGasParameters
    {
        public float RS;
        public float Rho;
        public float Nusselt;
        public float Faktor;
        public float Offset;
        public float HeatRating;
        public float FCA;
        public byte MediumType;
    }

    public struct SCalGas
    {
        public float AmbCalVal;
        public float HeatCalVal;
        public string IsLocked;
        public DateTime CalDate;
        public SGasParameters GasParam;
        public SCALCONDITIONS CalConditions;
        /// <summary>
        /// A reference inside a struct: default(SCalGas) leaves it null. Copying an SCalGas copies
        /// only the reference, so a point added through one copy shows in every other copy.
        /// </summary>
        public List<SCalPoint> CalPoints;
    }

    public struct SCtrSettings
    {
        /// <summary>
        /// Byte fields, so each value is limited to 0 to 255.
        /// </summary>
        public byte P;
        public byte I;
        public byte D;
        public byte dTH;
    }

    public struct SSensorSettings
    {
        public uint GasIndex;
        public uint GasSubType;
        public uint UnitLength;
        public uint UnitFlow;
        public uint UnitVel;
        public uint UnitCons;
        public uint UnitTemp;
        public uint UnitPres;
        public float Diameter;
        public float RefTemp;
        public float RefPressure;
        public float SysPressure;
        public float ZeroPnt;
        public uint ZeroPointSet;
        public float LP_RC;
        public uint AVTime;
        public float HeatRating;
        public DateTime NextCalDate;
        public uint OptionBoard;
        public float TempOffset;
        public float PressureOffsetUser;
        public uint FilterType;
        public bool PressureTypeRelAbs;
        public bool CondensateHeaterOnOff;
    }

    /// <summary>
    /// One 4-20 mA output channel.
    /// </summary>
    public struct mA4_20CH
    {
        public uint value;
        public uint Unit;
        public uint ManRange;
        public float Scale_4mA;
        public float Scale_20mA;
    }

    /// <summary>
    /// CH1 and CH2 are fields, so their members can be set in place.
    /// </summary>
    public struct mA4_20
    {
        public mA4_20CH CH1;
        public mA4_20CH CH2;
        public uint IError;
        public uint nCh;
    }

    public struct S4_20mACal
    {
        public float Cal4mA;
        public float Cal20mA;
    }

    public struct SRelaisSettings
    {
        public uint RelayMode;
        public uint UnitPuls;
        public float PulsValue;
        public uint PlsPol;
        public uint UnitAlarm;
        public float AlmValue;
        public float Hyst;
        public uint Lim;
    }

    public struct KeyPadValues
    {
        public ushort LedRawLeft;
        public ushort LedRawRight;
        public ushort LedDifLeft;
        public ushort LedDifRight;
    }

    /// <summary>
    /// A class, unlike the types above: every holder of one instance sees the same flags, and a new
    /// instance starts with all five flags false.
    /// </summary>
    public class cLockState
    {
        public bool DiameterLocked;
        public bool ConsumptionLocked;
        public bool GasLocked;
        public bool RefTempLocked;
        public bool RefPressureLocked;
    }
}
