using System;
using System.Net.Sockets;
using System.IO.Ports;
using System.Collections.Generic;
using FA450_ModBusLib;

namespace VA500_ModbusLib
{
    /// <summary>
    /// Sammelt die Funktionen für den Zugriff zu VA500
    /// erbt von CS_Modbus
    /// </summary>
    public class VA500_Modbus : ModbusLib.CS_Modbus
    {
        public VA500_Modbus() : base() //benötigtder richtige Konstruktor von CS_Modbus wird aufgerufen
        {
        }

        /// <summary>
        /// setConnectionMode(Byte address)
        /// Versetzt das Gerät vom VGA- in den Klartextmodus (wenn zuvor eine GAA-Anzeige vorhanden war)
        /// </summary>
        public void setConnectionMode(byte address)
        {
            // This ASCII text is sent as register data. The custom message uses function code 100,
            // start register 0xFFFC and the given slave address.
            byte[] data = System.Text.Encoding.ASCII.GetBytes("QualaNo"); //Konvertierung in ein ASCII-Byte-Array
            //Zusammensetzen des CustomMessage Objekts: Continue-Command, Ziel-Adresse, Start-Regsiter, Byte-Array als RegisterCollection
            //es ist genau das gleiche als ob zwei Bytes direkt mit setU16 gesetzt worden wären
            ModbusLib.ModbusCustomMes request = new ModbusLib.ModbusCustomMes(100, address, 0xFFFC, new NModbus.Data.RegisterCollection(data));
            ModbusLib.ModbusCustomMes response = new ModbusLib.ModbusCustomMes();
            // Devices that do not support this command end in NotImplementedException, which is
            // ignored. Any other exception reaches the caller.
            try
            {
                //Konnte das Custommessage ausführen
                response = _mMaster.ExecuteCustomMessage<ModbusLib.ModbusCustomMes>(request);
            }
            catch (NotImplementedException) //jedes andere Gerät!
            {

            }
        }
        /// <summary>
        /// getTypeName
        /// Überprüft den Codesignatur des Gerätes und liefert das Ergebnis als Gerätebezeichnung
        /// zurück!
        /// </summary>
        /// <param name="codeSignature"></param>
        /// <returns></returns>
        public string getTypeName(uint codeSignature)
        {
            string result = "unknown";
            switch (codeSignature)
            {
                case 78219975:
                    result = "VA500/VA520_DIR";
                    break;
                case 11111111:
                case 11111114:
                    result = "VA500/VA520";
                    break;
                case 11101111:
                case 11101114:
                    result = "VA500L/VA520L";
                    break;
                case 145328839:
                    result = "VA525";
                    break;
                case 145328849:
                    result = "VA525P";
                    break;
                case 145318849:
                    result = "VA525PL";
                    break;
                case 22222222:
                case 22222225:
                    result = "IST_2.0";
                    break;
                case 33333333:
                case 33333337:
                    result = "MUN_1.8";
                    break;
                case 44444444:
                case 44444447:
                    result = "VA550/VA570";
                    break;
                case 44404444:
                case 44404447:
                    result = "VA550L/VA570L";
                    break;
                case 55555555:
                    result = "free1";
                    break;
                case 66666666:
                    result = "free2";
                    break;
                case 11112222:
                case 11112225:
                    result = "MUN_IST";
                    break;
                case 51000130:
                case 122664419:
                    result = "VD500";
                    break;
                case 50000000:
                    result = "VU570";
                    break;
                case 51000124:
                    result = "CMM500";
                    break;
                case 51000136:
                case 122664428:
                    result = "KMFA-P";
                    break;
                case 44443343:
                    result = "KMFA-T";
                    break;
                case 51000129:
                    result = "VDATEX";
                    break;
            }
            return result;

        }

        /// <summary>
        /// setRemoteConnectionMode
        /// Das Geätet wird von Ortssteuerung auf Steuerung via Modbus umgeschaltet und umgekehrt
        /// </summary>
        public void setRemoteConnectionMode(bool state)
        {
            // Register 2122 receives 1 for control via Modbus and 0 for local control.
            if (state)
            {
                setU32(VA500_ModBusDefs.MOD_ADR_REMOTE_CONNECTION_MODE, 1);
            }
            else
            {
                setU32(VA500_ModBusDefs.MOD_ADR_REMOTE_CONNECTION_MODE, 0);
            }
        }
        /// <summary>
        /// getTemp
        /// Liefert die aktuelle Gastemperatur in °C
        /// </summary>
        public float getTemp()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_TEMP));
        }
        /// <summary>
        /// getTempMin
        /// Liefert die minimal gemessene Gastempertur in °C
        /// </summary>
        public float getTempMin()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_TEMPMin));
        }
        /// <summary>
        /// getTempMax
        /// Liefert die maximal gemessene Gastempertur in °C
        /// </summary>
        public float getTempMax()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_TEMPMax));
        }
        /// <summary>
        /// getTempAV
        /// Liefert die mittlere gemessene Gastempertur in °C
        /// </summary>
        public float getTempAV()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_TEMPAV));
        }
        /// <summary>
        /// getTempRaw
        /// Liefert die Roh-Temperatur des Gases
        /// </summary>
        public float getTempRaw()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_TEMP_RAW));
        }
        /// <summary>
        /// getNFlow
        /// liefert den normierten Durchfluss zurück
        /// </summary>
        /// <returns></returns>
        public float getNFlow()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_NFlow));
        }
#region Velocity

        /// <summary>
        /// getFlow
        /// klassischer Weg der Volumensstromerfassung im Schiebemaß gezeichnet wird 
        /// das Ergebnis ist abhängig von der eingestellten Einheit
        /// </summary>
        public float getFlow()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_Flow));
        }
        /// <summary>
        /// getFlowMin
        /// Liefert den gemessenen Minumum-Durchfluss
        /// </summary>
        /// <returns></returns>
        public float getFlowMin()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_FlowMin));
        }
        /// <summary>
        /// getFlowMax
        /// Liefert den gemessenen Maximum-Durchfluss
        /// </summary>
        /// <returns></returns>
        public float getFlowMax()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_FlowMax));
        }
        /// <summary>
        /// getFlowAV
        /// Liefert den über der einstellbaren Zeitperiode gemessenen Durchschnittsfluss
        /// </summary>
        /// <returns></returns>
        public float getFlowAV()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_FlowAV));
        }
        /// <summary>
        /// getI4_20mA
        /// Liefert den aktuellen Stromwert des 4-20mA-Ausgangs
        /// </summary>
        public float getI4_20mA()
        {
            int p = 0;
            // This read goes to slave address 247, register 0, and not through the class's usual
            // register helpers.
            return (RdFloat(_mMaster.ReadHoldingRegisters(247, 0, 2), ref p));
        }
        /// <summary>
        /// getTouch
        /// Liefert den aktuellen Zustand der Tasten
        /// </summary>
        public uint getTouch()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_Touch));
        }
        /// <summary>
        /// getDisplay
        /// Liefert, ob ein Display vorhanden ist
        /// </summary>
        public bool getDisplay()
        {
            bool state = false;
            // Only the value 1 counts as present.
            if (getU32(VA500_ModBusDefs.MOD_ADR_Display) == 1)
            {
                state = true;
            }
            return (state);
        }
        /// <summary>
        /// getConsumption
        /// Liefert den Verbrauch (ganzzahliger Anteil + Nachkommaanteil)
        /// </summary>
        public double getConsumption()
        {
            // The counter is split into an integer register and a float fraction. For example,
            // 1234 and 0.56 give 1234.56.
            return ((double)getU32(VA500_ModBusDefs.MOD_ADR_ConsumptionUP) + (double)getFloat(VA500_ModBusDefs.MOD_ADR_ConsumptionLO));
        }
        /// <summary>
        /// getConsumptionAV
        /// Liefert den mittleren Verbrauch
        /// </summary>
        public float getConsumptionAV()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_ConsumptionAV));
        }
        /// <summary>
        /// getConsumptionL
        /// Liefert den zweiten Verbrauchszähler (ganzzahliger Anteil + Nachkommaanteil)
        /// </summary>
        public double getConsumptionL()
        {
            // This is the same split as getConsumption, for the second counter at 10002/10004.
            return ((double)getU32(VA500_ModBusDefs.MOD_ADR_ConsumptionLUP) + (double)getFloat(VA500_ModBusDefs.MOD_ADR_ConsumptionLLO));
        }
        /// <summary>
        /// getNVelocity
        /// liefert die normierte Geschwindigkeit zurück
        /// </summary>
        public float getNVelocity()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_NVELOCITY));
        }
        /// <summary>
        /// getVelocity
        /// daraus errechnet sich der Volumenstrom gemäß: V = Geschwindigkeit x Kanalquerschnitt
        /// liefert die aktuelle gemessene Strömungsgeschwindigkeit
        /// die Einheit wird vorgegeben über das Verzeichnis [Geschwindigkeitseinheit]
        /// </summary>
        public float getVelocity()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_VELOCITY));
        }
        /// <summary>
        /// getVelocityMin
        /// Liefert die gemessene Minumum-Geschwindigkeit
        /// </summary>
        public float getVelocityMin()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_VELOCITYMin));
        }
        /// <summary>
        /// getVelocityMax
        /// Liefert die gemessene Maximum-Geschwindigkeit
        /// </summary>
        public float getVelocityMax()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_VELOCITYMax));
        }
        /// <summary>
        /// getVelocityAV
        /// Liefert die über der eingestellten Zeitperiode gemessene Durchschnitts-Geschwindigkeit
        /// </summary>
        public float getVelocityAV()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_VELOCITYAV));
        }
        /// <summary>
        /// getVelocityRaw
        /// liefert die aktuelle Rohgeschwindigkeit Wärmeleitfähigkeit
        /// </summary>
        public float getVelocityRaw()
        {
            // If the register cannot be read, NaN is returned in place of an exception. The
            // frequency, signal strength and raw-value getters behave the same way.
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_VELOCITY_Raw));
            }
            catch
            {
                return float.NaN;
            }
        }
        #endregion
        #region Electrical values
        /// <summary>
        /// getSupplyVoltage
        /// liefert die Versorgungsspannung des Sensors
        /// </summary>
        public float getSupplyVoltage()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_SupplyVoltage));
        }
        /// <summary>
        /// getPCBTemp
        /// Liefert die Temperatur der Auswerteelektronik
        /// </summary>
        public float getPCBTemp()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_PCBTEMP));
        }
        /// <summary>
        /// getHeatPwr
        /// </summary>
        public float getHeatPwr()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_HEATPWR));
        }
        /// <summary>
        /// getIHeat
        /// </summary>
        public float getIHeat()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_IHEAT));
        }
        /// <summary>
        /// getPCB
        /// liefert den Versorgungstrom des Sensors
        /// </summary>
        public float getPCB()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_PCB));
        }
        /// <summary>
        /// getTHeat
        /// Liefert die Temperatur des Heater Widerstandes
        /// </summary>
        public float getTHeat()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_THEAT));
        }
        /// <summary>
        /// getCTR
        /// Control Rating
        /// </summary>
        public float getCTR()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_CTROUT));
        }
        #endregion
        #region Sensor specific values
        /// <summary>
        /// getMaxSpeed
        /// liefert die Maximalgeschwindigkeit, die der Sensor messen kann
        /// </summary>
        public float getMaxSpeed()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_MAXSPEED));
        }
        /// <summary>
        /// getMaxFlow
        /// Liefert den Maximalfluss, den der Sensor messen kann
        /// </summary>
        public float getMaxFlow()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_MAXFLOW));
        }

        #endregion
#region "allgemeine Messwerte"
        public float getSensorSpecificValue_1()
        {
            return(getFloat(VA500_ModBusDefs.MOD_ADR_SPECIFIC_VAL_1));
        }
        public float getSensorSpecificValue_2()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_SPECIFIC_VAL_2));
        }
        public void setSensorSpecificValue_1(float Value)
        {
            setSecureFloat(VA500_ModBusDefs.MOD_ADR_WR_SPECIFIC_VAL_1, Value);
        }
            /// <summary>
            /// getFrequency
            /// Liefert die Abtastfrequenz des Impulsverfahrens
            /// </summary>
            public float getFrequency()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_FREQ));
            }
            catch
            {
                return float.NaN;
            }
        }
        /// <summary>
        /// getSignalStrength
        /// Liefert die Signalstärke des Impulsverfahrens
        /// </summary>
        public float getSignalStrength()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_STRENGTH));
            }
            catch
            {
                return float.NaN;
            }
        }
        #endregion




        #region Systemsettings
        /// <summary>
        /// getErrorcode
        /// Liefert den aktuellen Fehlercode
        /// </summary>
        public string getErrorcode()
        {
            // Only the first match in this order is reported. Reordering these checks changes
            // which message a caller sees when several bits are set at once.
            int en = (int)getU32(VA500_ModBusDefs.MOD_ADR_ERRORCODE);
            if (en == VA500_ModBusDefs.ERR_NONE)
            {
                return ("OK");
            }
            if ((en & VA500_ModBusDefs.ERR_LOW_VOLTAGE) == VA500_ModBusDefs.ERR_LOW_VOLTAGE) return ("Low Voltage");
            if ((en & VA500_ModBusDefs.ERR_TEMP_SENS) == VA500_ModBusDefs.ERR_TEMP_SENS) return ("Temp Sens Error");
            if ((en & VA500_ModBusDefs.ERR_HEAT_SENS) == VA500_ModBusDefs.ERR_HEAT_SENS) return ("Heat Sens Error");
            if ((en & VA500_ModBusDefs.ERR_INTERNAL) == VA500_ModBusDefs.ERR_INTERNAL) return ("Internal Error");
            if ((en & VA500_ModBusDefs.ERR_HEATER_NOT_CAL) == VA500_ModBusDefs.ERR_HEATER_NOT_CAL) return ("Heater not Calibrated");
            if ((en & VA500_ModBusDefs.ERR_TEMP_NOT_CAL) == VA500_ModBusDefs.ERR_TEMP_NOT_CAL) return ("Temp Sensor not Calibrated");
            if ((en & VA500_ModBusDefs.ERR_TEMP_OUT_OF_RANGE) == VA500_ModBusDefs.ERR_TEMP_OUT_OF_RANGE) return ("Temp out of Range");
            if ((en & VA500_ModBusDefs.DIRECTION) == VA500_ModBusDefs.DIRECTION) return ("Direction!");
            if ((en & VA500_ModBusDefs.ERR_LOW_VOLT_4_20mA) == VA500_ModBusDefs.ERR_LOW_VOLT_4_20mA) return ("Low Voltage 4-20mA");
            // This bit is deliberately tested after 0x0002–0x0200, so any of those faults hides
            // "Device not calibrated".
            if ((en & VA500_ModBusDefs.ERR_DEVICE_NOT_CALIBRATED) == VA500_ModBusDefs.ERR_DEVICE_NOT_CALIBRATED) return ("Device not calibrated");
            if ((en & VA500_ModBusDefs.ERR_NEXT_CALDATE_ELAPSED) == VA500_ModBusDefs.ERR_NEXT_CALDATE_ELAPSED) return ("Next CalDate elapsed");
            if ((en & VA500_ModBusDefs.ERR_DIR_CALIBRATION) == VA500_ModBusDefs.ERR_DIR_CALIBRATION) return ("Direction not Calibrated");
            if ((en & VA500_ModBusDefs.ERR_CONDITIONING) == VA500_ModBusDefs.ERR_CONDITIONING) return ("Sensor Conditioning");
            if ((en & VA500_ModBusDefs.CALZEROPNT) == VA500_ModBusDefs.CALZEROPNT) return ("Zero Point not Calibrated");
            if ((en & VA500_ModBusDefs.ERR_PRESSURE) == VA500_ModBusDefs.ERR_PRESSURE) return ("Pressure Sens Error");
            if ((en & VA500_ModBusDefs.ERR_DELTAPRESS) == VA500_ModBusDefs.ERR_DELTAPRESS) return ("deltaPress Error");
            if ((en & VA500_ModBusDefs.ERR_BUSY) == VA500_ModBusDefs.ERR_BUSY) return ("Sensor Busy");
            if ((en & 0x20000) == 0x20000) return ("CondensateHeater Error");
            if ((en & 0x40000) == 0x40000) return ("Valve Error");
            if ((en & 0x80000) == 0x80000) return ("delta Pressure Range");
            // Reached only when no listed bit is set, for example en = 0x100000 returns "1048576".
            return (Convert.ToString(en));
        }

        /// <summary>
        /// getErrorcodeU32
        /// Liefert den aktuellen Fehlercode
        /// </summary>
        public uint getErrorcodeU32()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_ERRORCODE));
        }

        /// <summary>
        /// getBusyState
        /// Prüft ob das Gerät gerade beschäftitg ist
        /// </summary>
        public  bool getBusyState()
        {
            // This is the same bit that getErrorcode reports as "Sensor Busy".
            return ((this.getErrorcodeU32() & VA500_ModBusDefs.ERR_BUSY) != 0);
        }
        

        /// <summary>
        /// getRTCountRaw
        /// Liefert die Betriebszeit des Gerätes in Sekunden
        /// </summary>
        public ulong getRTCountRaw()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_RTCOUNT));
        }
        /// <summary>
        /// getRTCount
        /// Liefert die Betriebszeit des Gerätes in Form einer Zeichenkette wie z.B. 2d 13h 59m 10s
        /// </summary>
        public string getRTCount()
        {
            // This splits the runtime in seconds into days, hours, minutes and seconds. For
            // example, 221950 s gives "2d 13h 39m 10s".
            ulong c = getU32(VA500_ModBusDefs.MOD_ADR_RTCOUNT);
            ulong time;

            string retstr;

            time = c / (3600 * 24);
            retstr = (time.ToString() + "d ");
            time = (c / 3600) % 24;
            retstr = retstr + time.ToString() + "h ";
            time = (c / 60) % 60;
            retstr = retstr + time.ToString() + "m ";
            time = c % 60;
            retstr = retstr + time.ToString() + "s";
            return (retstr);
        }


        public float getPressure()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_PRESSURE));
        }
        public float getPressureAbsolut()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_PRESS_ABSOLUT));
        }
        public float getPressureRelative()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_PRESS_RELATIVE));
        }
        public float getPressureMin()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_PRESSUREMIN));
        }
        public float getPressureMax()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_PRESSUREMAX));
        }
        public float getDeltaPressure()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_DELTAPRESSURE));
        }

        /// <summary>
        /// If the read fails, 0 is returned. That cannot be told apart from a genuine zero.
        /// </summary>
        public float getMaxLifeTimeTemp()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_MAXLIFETIMETEMP) );
            }
            catch
            {
                return 0;
            }
        }
        public float getMaxLifeTimePressure()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_MAXLIFETIMEPRE));
            }
            catch
            {
                return 0;
            }
        }
        public float getCondensateHeaterTemp()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_CONDENSATEHTR));
            }
            catch
            {
                return (0);
            }
        }
            /// <summary>
            /// getRawValue
            /// Kanalübergreifend - Geschwindigkeitsabhängig - Differenz zwischen zwei gegenatmigen Sensoren 
            /// in Wertepaaren vorliegend
            /// </summary>
            public float getRawValue()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_RAW_VALUE));

            }
            catch
            {
                return float.NaN;
            }

        }

        public float getTestValue_8()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_TEST_VALUE_8));
            }
            catch
            {
                return float.NaN;
            }
        }

        public string getPartNum()
        {
            // "D8" pads with zeros to 8 digits. For example, 1234 gives "00001234".
            return (getU32(VA500_ModBusDefs.MOD_ADR_PARTNUM).ToString("D8"));
        }
        public void setPartNum(string pnum)
        {
            // The part number must parse as an int. A leading-zero string such as "00001234" is
            // accepted.
            writeSecureRegister(VA500_ModBusDefs.MOD_ADR_PARTNUM_WR, (ulong)Convert.ToInt32(pnum));
        }

        public string getVariant()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_VARIANT).ToString("D8"));
        }
        public void setVariant(string variant)
        {
            writeSecureRegister(VA500_ModBusDefs.MOD_ADR_VARIANT_WR, (ulong)Convert.ToInt32(variant));
        }
        public void setCalDate(DateTime date)
        {
            writeSecureRegister(VA500_ModBusDefs.MOD_ADR_CAL_DATE_WR, ToUnixtime(date));
        }
        public DateTime getCalDate()
        {
            return (ToCSharpTime(getU32(VA500_ModBusDefs.MOD_ADR_CAL_DATE)));
        }
        public DateTime getNextCalDate()
        {
            return (ToCSharpTime(getU32(VA500_ModBusDefs.MOD_ADR_NextCalDate)));
        }

        /// <summary>
        /// The device receives both the absolute date and a runtime-counter target, which is the
        /// current runtime plus the seconds from now until the date. For example, with a runtime of
        /// 1000 s and a date one day ahead, 0x810 receives 87400.
        /// </summary>
        public void setNextCalDate(DateTime date)
        {
            TimeSpan diff;
            ulong RT;

            diff = (date - DateTime.Now);
            RT = this.getRTCountRaw();
            // Convert.ToUInt64 throws OverflowException for a negative span, so a date earlier
            // than now fails here, before either register is written.
            RT += Convert.ToUInt64(diff.TotalSeconds);
            // The date register is written before the runtime target. A failure on the second
            // write leaves only the date updated.
            this.setU32(VA500_ModBusDefs.MOD_ADR_NextCalDate, (uint)ToUnixtime(date));
            this.setU32(VA500_ModBusDefs.MOD_ADR_NextCalRunCnt, (uint)RT);
        }
        public string getBrandName()
        {
            ushort[] re = new ushort[4];
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_BRANDNAME, 4);
            
            return(MBDataToString(re));
        }

        public void setPartName(uint value)
        {
            writeSecureRegister(0xEC70, value);
        }

        /// <summary>
        /// A device that cannot answer returns "0" instead of throwing.
        /// </summary>
        public string getCompanyName()
        {
            try
            {
                ushort[] re = new ushort[4];
                re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_COMPANYNAME, 4);

                return (MBDataToString(re));
            }
            catch (Exception) //Gerät kann das kommando nicht ausführen
            {
                return ("0");
            }
        }

        public uint GetExternalSensorSerial()
        {
            try
            {
                return (getU32(VA500_ModBusDefs.MOD_ADR_ExtSensorSerial));
            }
            catch
            {
                return (0);
            }
        }

        public string GetExternalSensorSwV()
        {
            try
            {
                return (ToVersionString(this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_ExtSensorSwV, 2)));
            }
            catch
            {
                return ("----");
            }
        }
        public string GetExternalSensorHwV()
        {
            try
            {
                return (ToVersionString(this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_ExtSensorHwV, 2)));
            }
            catch
            {
                return ("----");
            }
        }
        public void quitFactoryMode()
        {
            ulong cs;

            // The key is the bitwise complement of the serial number taken as a 64-bit value.
            // ClearEEProm uses the uncomplemented serial. Convert.ToInt32 throws on a non-numeric
            // serial.
            cs = (ulong)Convert.ToInt32(this.getSerial());
            cs = ~cs;
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_FACTORYMODE, cs);
        }
  
        public void ClearEEProm()
        {
            ulong cs;
            cs = (ulong)Convert.ToInt32(this.getSerial());
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_CLEAR_EEPROM, cs);
        }
        public void SetPassword(string Password)
        {
            ulong p;

            // Only the first four ASCII bytes are used, taken little-endian into the 32-bit value,
            // and longer passwords are cut to four characters. BitConverter throws
            // ArgumentException if there are fewer than four bytes.
            p = System.BitConverter.ToUInt32(System.Text.Encoding.ASCII.GetBytes(Password), 0);
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_PASSWORD, p);
        }
        public void SetSWOptions(uint Options)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_SetSWOptions,Options);
        }

        public uint getSWOptions()
        {
            return (this.getU32(VA500_ModBusDefs.MOD_ADR_SWOPTIONS));
        }
        public void ActivateSWOption(uint OptionCode)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_ActivateSWOption, OptionCode);
        }
        public void SetConditioningTime(uint Seconds)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_CONDITIONINGTIME, Seconds);
        }

        /// <summary>
        /// SetRAmbientPt
        /// Raumtemperatur ändern
        /// </summary>
        public void SetRAmbientPt(float Ptx)
        {
            this.setSecureFloat(VA500_ModBusDefs.MOD_ADR_RAMBPT, Ptx);
        }
        public float GetRAmbientPt()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_RAMBPT));
        }
        public void SetRHeatPt(float Ptx)
        {
            this.setSecureFloat(VA500_ModBusDefs.MOD_ADR_RHEATPT, Ptx);
        }
        public float GetRHeatPt()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_RHEATPT));
        }
        public void CalibrateDirection()
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_CAL_DIRECTION, 0);
        }
        public float GetDirectionCalVal()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_CAL_DIRECTION));
        }
        public bool GetDirectionLR()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_DIRECTION_LR) != 0);
        }
        public void SetDirectionLR(bool L_R)
        {
            setU32(VA500_ModBusDefs.MOD_ADR_DIRECTION_LR, (uint)(L_R == true ? 1 : 0));
        }
        public float GetDirection()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_DIRECTION));
        }
        public float GetDirectionValue()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_DIRECTIONVALUE));
        }
        #endregion

#region "Optionparameter"
        public void setOptionBoardHwVersion(string version)
        {
            writeSecureRegister(VA500_ModBusDefs.MOD_ADR_OPTIONBOARD_HWV_WR, VersionStringToUlong(version));
        }
        public string getOptionBoardHwVersion()
        {
            return ToVersionString(this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_OPTIONBOARD_HWV_, 2));
        }
        public float GetShaftLength()
        {
            try
            {
                return(getFloat(VA500_ModBusDefs.MOD_ADR_RD_SHAFTLENGTH));
            }
            catch
            {
                return (0);
            }
        }

        public void SetShaftLength(float ShaftLength)
        {
            this.setSecureFloat(VA500_ModBusDefs.MOD_ADR_WR_SHAFTLENGTH, ShaftLength);
        }
        public void SetThreadType(uint ThreadType)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_WR_THREADTYPE, ThreadType);
        }


        public uint GetThreadType()
        {
            try
            {
                return(getU32(VA500_ModBusDefs.MOD_ADR_RD_THREADTYPE));
            }
            catch
            {
                return (0);
            }
        }

        public string getSerial_OEM()
        {
            try
            {
                return (getU32(VA500_ModBusDefs.MOD_ADR_RD_SERIAL_OEM).ToString("D8"));
            }
            catch
            {
                return ("----");
            }
        }

        public void SetSerial_OEM(uint Serial)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_WR_SERIAL_OEM, Serial);
        }

        public void VD5xxStartCapture()
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_VD5xxCaptureRawON, 1);
        }
        public bool VD5xxGetCaptureState()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_VD5xxCaptureRawON) != 0);
        }
        public uint VD5xxGetNumberOfSamples()
        {
            return (this.getU32(VA500_ModBusDefs.MOD_ADR_VD5xxSampleCnt));
        }
        public ushort[] VD5xxGetRawData(ushort n)
        {
            return(this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_VD5xxGetRawData,n));
        }


        #endregion

        #region Ethernetparameters
        //Control the State of DHCP Client
        public bool GetEthernetDHCP()
        {
            bool state = false;
            // Any nonzero value counts as DHCP enabled.
            if (getU32(VA500_ModBusDefs.MOD_ADR_ETH_DHCP) != 0)
            {
                state = true;
            }
            return (state);
        }
        public void SetEthernetDHCP(bool dhcp)
        {
            uint state = 0;
            if (dhcp)
            {
                state = 1;
            }
            setU32(VA500_ModBusDefs.MOD_ADR_ETH_DHCP, state);
        }

        //Control Mac-Address
        public uint[] GetMac()
        {
            uint[] mac = new uint[2];
            mac[0] = getU32(VA500_ModBusDefs.MOD_ADR_ETH_Mac_0);
            mac[1] = getU32(VA500_ModBusDefs.MOD_ADR_ETH_Mac_1);
            return (mac);
        }
        /// <summary>
        /// Each element goes to its own secure register, in the order GetMac reads them. An array
        /// with fewer than two elements writes the first half and then throws.
        /// </summary>
        public void SetMac(uint[] mac)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_ETH_Mac_0_wr,mac[0]);
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_ETH_Mac_1_wr,mac[1]);
        }

        //Control local ip
        public uint GetIpAddress()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_ETH_IP));
        }
        public void SetIpAddress(uint ipAddress)
        {
            setU32(VA500_ModBusDefs.MOD_ADR_ETH_IP, ipAddress);
        }

        //Control network mask
        public uint GetMask()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_ETH_Mask));
        }
        public void SetMask(uint mask)
        {
            setU32(VA500_ModBusDefs.MOD_ADR_ETH_Mask, mask);
        }

        //Control Gateway
        public uint GetGateway()
        {
            return (this.getU32(VA500_ModBusDefs.MOD_ADR_ETH_Gateway));
        }
        public void SetGateway(uint gateway)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_ETH_Gateway, gateway);
        }

        //Control Dns
        public uint GetDns()
        {
            return (this.getU32(VA500_ModBusDefs.MOD_ADR_ETH_Dns));
        }
        public void SetDns(uint dns)
        {
            setU32(VA500_ModBusDefs.MOD_ADR_ETH_Dns, dns);
        }
            /// <summary>
            /// GetHostName
            /// </summary>
            /// <returns></returns>
            public string GetHostName()
        {
            ushort[] re = new ushort[8];
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_ETH_HostName, 8);
            return (MBDataToString(re));
        }
        /// <summary>
        /// SetHostName
        /// </summary>
        public void SetHostName(string hostName)
        {
            // StringToMBData decides the register count, and nothing limits it to the 8 registers
            // that GetHostName reads back.
            ushort[] rb = StringToMBData(hostName);
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_ETH_HostName, rb);
        }

        //Control Modbus Tcp port
        public uint GetMBTCPUI()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_ETH_MBTCPUI));
        }
        public void SetMBTCPUI(uint UI)
        {
            setU32(VA500_ModBusDefs.MOD_ADR_ETH_MBTCPUI, UI);
        }

        //Control Modbus Tcp port
        public uint GetMBTCPPort()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_ETH_MBTCPPort));
        }
        public void SetMBTCPPort(uint port)
        {
            setU32(VA500_ModBusDefs.MOD_ADR_ETH_MBTCPPort, port);
        }
        public UInt16 GetMBTCWordOrder()
        {
            return (getU16(VA500_ModBusDefs.MOD_ADR_ETH_MBTCORDER));
        }
        /// <summary>
        /// SetMBTWordOrder
        /// </summary>
        public void SetMBTWordOrder(UInt16 WordOrder)
        {
            // This writes one register directly, the same as setU16 would.
            UInt16[] record = { WordOrder };
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_ETH_MBTCORDER, record);
        }
        public UInt16 GetMBTCPTimeOut()
        {
            return (getU16(VA500_ModBusDefs.MOD_ADR_ETH_MBTCPTOUT));
        }
        public void SetMBTCPTimeOut(UInt16 TimeOut)
        {
            setU16(VA500_ModBusDefs.MOD_ADR_ETH_MBTCPTOUT, TimeOut);
        }
        #endregion
        #region MBus
        /// <summary>
        /// GetMBusSet
        /// Holt die gesamten MBusParameter
        /// </summary>
        public MBusDat GetMBusSet()
        {
            // The 12 registers hold six 32-bit values in the same order that SetMBusSet writes
            // them. Each is narrowed to the field's type.
            int p = 0;
            ushort[] re = new ushort[12 ];
            MBusDat dat = new MBusDat();

            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_DAT , 12 );
            dat.PrimAdr = (byte)RdU32(re, ref p);
            dat.Id = HexToHexString(RdU32(re, ref p));
            dat.Medium = (byte)RdU32(re, ref p);
            dat.Baudrate = (byte)RdU32(re, ref p);
            dat.Mfc = MfcToString((UInt16)RdU32(re, ref p));
            // Only the value 1 counts as true.
            dat.Units_as_String = (RdU32(re, ref p) == 1 ? true : false);
            return (dat);

        }
            /// <summary>
            /// SetMBusSet
            /// Setzt die gesamten MBusparameter
            /// </summary>
            public void SetMBusSet(MBusDat dat)
        {
            // The order here must match GetMBusSet. Id must be a hex string and Mfc needs at least
            // three letters.
            ushort[] reg = new ushort[12];
            int p = 0;

            this.WrU32(ref reg, ref p, dat.PrimAdr);
            this.WrU32(ref reg, ref p, HexStringToHex(dat.Id));
            this.WrU32(ref reg, ref p, dat.Medium);
            this.WrU32(ref reg, ref p, dat.Baudrate);
            this.WrU32(ref reg, ref p, StringToMfc(dat.Mfc));
            // true is written as 1 and false as 0.
            this.WrU32(ref reg, ref p, (uint)(dat.Units_as_String == true ? 1 : 0));
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_DAT, reg);

        }
        /// <summary>
        /// This accepts hex digits only, with no prefix, and throws FormatException or
        /// OverflowException on bad input.
        /// </summary>
        private uint HexStringToHex(string str)
        {
            return (uint.Parse(str, System.Globalization.NumberStyles.HexNumber));
        }

        private string HexToHexString(uint h)
        {
            // For example, 0xAB gives "000000AB".
            return (h.ToString("X8"));

        }

        /// <summary>
        /// This packs three letters into 15 bits, 5 bits each, as the letter's code minus 0x40,
        /// with the first letter highest. For example, "ABC" gives 1*1024 + 2*32 + 3 = 1091. The
        /// input needs at least three characters or indexing throws.
        /// </summary>
        private ushort StringToMfc (string mfc)
        {
            char[] chrs = mfc.ToCharArray();
            return ((ushort)(((chrs[0] - 0x40) * 32 * 32) + ((chrs[1] - 0x40) * 32) + (chrs[2] - 0x40)));
        }
        /// <summary>
        /// This is the inverse of StringToMfc. For example, 1091 gives 'A', 'B', 'C'. A value of 0
        /// is shown as "Unknown" instead of three '@' characters.
        /// </summary>
        private string MfcToString(ushort mfc)
        {
            string str;
            char[] chrs = new char [3];

            if (mfc != 0)
            {
                chrs[0] = (char)((mfc / (32 * 32)) + 0x40);
                // The first letter's share is subtracted before dividing, so only the middle 5
                // bits remain.
                chrs[1] = (char)(((mfc - (chrs[0] - 0x40)*32*32 )/ 32) + 0x40);
                chrs[2] = (char)(mfc - (chrs[0] - 0x40)*32*32 - (chrs[1] - 0x40)*32 + 0x40);
                str = $"{chrs[0]}{chrs[1]}{chrs[2]}";
            }
            else
                str = "Unknown";
            return (str);
        }
        /// <summary>
        /// GetMBusValSet
        /// Holt alle definierten Werte, die der MBus liefert
        /// </summary>
        public List<MBusVal> GetMBusValSet()
        {
            // The block at 3012 holds a count followed by up to 20 value/unit pairs, each 32-bit.
            // That gives 2 + 20*4 = 82 registers, read in full regardless of the count.
            int p = 0;
            ushort[] re = new ushort[2 + 20*4 ];
            List<MBusVal> dat = new List<MBusVal>();

            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_VAL, 2 +  20 * 4);
            int no = (ushort)RdU32(re, ref p);
            // The stored count is trusted as is. A count above 20 would read past the 82
            // registers.
            for (int i = 0; i < no; i++)
            {
                dat.Add(new MBusVal(RdU32(re, ref p), RdU32(re, ref p)));
            }
            return (dat);

        }

        /// <summary>
        /// SetMBusValSet
        /// Setzt die Werte, welche vom MBus geliefert werden sollen.
        /// Dabei sind das die Indices der Messwerte (valueIdx) und der Einheiten (unitIdx)
        /// Die List-dat enthält die gewünschten Messwerte die zu liefern sind.
        /// </summary>
        public void SetMBusValSet(List<MBusVal> dat)
        {
            // This writes only count*4 + 2 registers, so slots beyond the list keep their old
            // contents. The count register tells the device how many are valid.
            int p = 0;
            int j = 0;
            ushort[] reg = new ushort[2 + dat.Count * 4 ];

            this.WrU32(ref reg, ref p, (uint)dat.Count);
            foreach (MBusVal item in dat)
            {
                this.WrU32(ref reg, ref p, dat[j].valueIdx);
                this.WrU32(ref reg, ref p, dat[j].unitIdx);
                j++;
            }
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_VAL, reg);

        }
        /// <summary>
        /// SetMBusPrimaryAddress(int addr)
        /// Setzt die herstellerspezifische Master-Adresse des MBus-Interfaces
        /// </summary>
        public void SetMBusPrimaryAddress(int addr)
        {
            // Only the low word of the 32-bit register is set, and the high word is written as 0.
            ushort[] reg = new ushort[2];
            reg[1] = (ushort)addr;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_ADDR, reg);
        }
        /// <summary>
        /// GetMBusPrimaryAddress
        /// Holt die Master-Adresse des MBus-Interfaces
        /// </summary>
        public byte GetMBusPrimaryAddress()
        {
            ushort[] re = new ushort[2];
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_ADDR, 2);
            return ((Byte)re[1]);
        }
        /// <summary>
        /// SetMBusID(string ID)
        /// Setzt die Simulierte Master-Identifikation des MBus-Interfaces als HexString (32Bit HEX ASCII)
        /// </summary>
        public void SetMBusID(string ID)
        {
            // Int32.Parse with HexNumber accepts up to 8 hex digits, with no "0x" prefix. The high
            // 16 bits go to the first register. For example, "12345678" writes 0x1234, 0x5678.
            ushort[] reg = new ushort[2];
            int val = Int32.Parse(ID, System.Globalization.NumberStyles.HexNumber);
            reg[0] = (UInt16)(val >> 16);
            reg[1] = (UInt16)(val);
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_ID1, reg);
        }
        /// <summary>
        /// GetMBusID
        /// holt die Simulierte Master-Identifikation des MBus-Interfaces als HexString (32Bit HEX ASCII)
        /// </summary>
        public string GetMBusID()
        {
            UInt16[] record = { 0, 0 };
            record = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_ID1, 2);
            // The first register is the high word. For example, 0x1234 and 0x5678 give "12345678".
            // "X8" pads with zeros to 8 digits.
            return (((UInt32)(record[1] + (record[0] << 16))).ToString("X8"));
        }

        /// <summary>
        /// SetMBusMedium(byte medium)
        /// Legt fest, welches Medium auf dem MBus sendet. 
        /// </summary>
        public void SetMBusMedium(byte medium)
        {
            ushort[] reg = new ushort[2];
            reg[1] = medium;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_MEDIUM, reg);
        }
        /// <summary>
        /// GetMBusMedium()
        /// Gibt das eingestellte Medium des MBus zurück.
        /// </summary>
        public byte GetMBusMedium()
        {
            ushort[] re = new ushort[2];
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_MEDIUM, 2);
            return ((Byte)re[1]);
        }
        /// <summary>
        /// SetMBusBaudrate(byte br)
        /// Legt die Übertragungsgeschwindigkeit auf dem MBus fest
        /// </summary>
        public void SetMBusBaudrate(byte br)
        {
            ushort[] reg = new ushort[2];
            reg[1] = br;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_BR, reg);
        }
        /// <summary>
        /// GetMBusBaudrate
        /// Gibt die eingestellte Baudrate zurück.
        /// </summary>
        public byte GetMBusBaudrate()
        {
            ushort[] re = new ushort[2];
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_BR, 2);
            return ((Byte)re[1]);
        }
        /// <summary>
        /// SetMBusMFC(string mfc_string)
        /// Stellt den im MBus zu verwendenden Hersteller-Code ein
        /// </summary>
        public void SetMBusMFC(string mfc_string)
        {
            // This uses the same 5-bit-per-letter packing as StringToMfc, but the value goes into
            // the low word of the 32-bit register at 3008 with the high word left 0.
            ushort[] reg = new ushort[2];
            char[] mfc = new char[3];
            mfc = mfc_string.ToCharArray();
            ushort value = (ushort)((mfc[0] - 0x40) * 32 * 32);
            value += (ushort)((mfc[1] - 0x40) * 32);
            value += (ushort)(mfc[2] - 0x40);

            reg[1] = value;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_MFC, reg);
        }
        /// <summary>
        /// GetMBusMFC
        /// Liefert den aktuellen Hersteller-Code, der für die Instrumenteninformationen im MBus verwendet wird.
        /// </summary>
        public string GetMBusMFC()
        {
            ushort[] re = new ushort[2];
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_MFC, 2);
            string fmc;
            char[] mfc = new char[3];
            // This uses the same decoding as MfcToString, with 0 reported as "Unknown".
            if (re[1] != 0)
            {
                mfc[0] = (char)((re[1] / (32 * 32)) + 0x40);
                mfc[1] = (char)(((re[1] - (mfc[0] - 0x40)*32*32 )/ 32)+ 0x40) ;
                mfc[2] = (char)(re[1] - (mfc[0] - 0x40)*32*32 - (mfc[1] - 0x40)*32 + 0x40);
                fmc = $"{mfc[0]}{mfc[1]}{mfc[2]}";
            }
            else
                fmc = "Unknown";
            return (fmc);
        }
        /// <summary>
        /// setNumOfMBusValues(int Num)
        /// Legt fest, wieviele unterschiedliche Werte über MBus abgefragt werden können (max 20)
        /// </summary>
        public void setNumOfMBusValues(int Num)
        {
            // This writes only the count register, with the high word 0, and leaves existing pairs
            // as they are.
            ushort[] reg = new ushort[2];
            reg[1] = (ushort)Num;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_N_VALUES, reg);
        }

        /// <summary>
        /// getNumOfMBusValues()
        /// Gibt die Anzahl der MBusValues zurück.
        /// </summary>
        public int getNumOfMBusValues()
        {
            ushort[] re = new ushort[2];
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MBUS_N_VALUES, 2);
            return (re[1]);
        }
        /// <summary>
        /// setMBusValues(UInt16 valueIndex, UInt16 unitIndex, int reg)
        /// Legt einzelne Messwerte und deren einheit für den MBusausgang fest, die 
        /// über die Funktion setNumOfMBusvalues bestimmt wurde
        /// </summary>
        public void setMBusValues(UInt16 valueIndex, UInt16 unitIndex, int reg)
        {
            // Value and unit are each written as a 32-bit register with the high word 0. The reg
            // argument must point at the pair's first register.
            ushort[] re = new ushort[4];
            re[1] = valueIndex;
            re[3] = unitIndex;
            this.WriteMultipleRegisters((ushort)reg, re);
        }
        /// <summary>
        /// getMBusValueSetting(int reg)
        /// Gibt die einzelnen MBus-Values für das entsprechende Register zurück
        /// </summary>
        public ushort[] getMBusValueSetting(int reg)
        {
            // This returns the low words of the value index and the unit index, which mirrors
            // setMBusValues.
            ushort[] ret = new ushort[2];
            ushort[] re = new ushort[4];
            re = this.ReadHoldingRegisters((ushort)reg, 4);
            ret[0] = re[1];
            ret[1] = re[3];
            return (ret);
        }
        #endregion MBus

        #region PROFIBUS
        /// <summary>
        /// GetProfiSet
        /// Holt die gesamten ProfibusParameter
        /// </summary>
        public ProfiDat GetProfiSet()
        {
            // This reads a single 32-bit value at 3400, the station address.
            int p = 0;
            ushort[] re = new ushort[2];
            ProfiDat dat = new ProfiDat();

            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_PROFI_DAT, 2);
            dat.StatAddr = (byte)RdU32(re, ref p);
            return (dat);

        }
        /// <summary>
        /// SetProfiSet
        /// Setzt die gesamten Profibusparameter
        /// </summary>
        public void SetProfiSet(ProfiDat dat)
        {
            ushort[] reg = new ushort[2];
            int p = 0;

            this.WrU32(ref reg, ref p, dat.StatAddr);
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_PROFI_DAT, reg);

        }

        /// <summary>
        /// GetProfiValSet
        /// Holt alle definierten Werte, die der Profibus liefert
        /// </summary>
        public List<ProfiVal> GetProfiValSet()
        {
            // This uses the same count-plus-20-pairs layout as the M-Bus value set, at 3402.
            int p = 0;
            ushort[] re = new ushort[2 + 20 * 4];
            List<ProfiVal> dat = new List<ProfiVal>();

            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_PROFI_VAL, 2 + 20 * 4);
            int no = (ushort)RdU32(re, ref p);
            for (int i = 0; i < no; i++)
            {
                dat.Add(new ProfiVal(RdU32(re, ref p), RdU32(re, ref p)));
            }
            return (dat);

        }

        /// <summary>
        /// SetProfiValSet
        /// Setzt die Werte, welche vom Profibus geliefert werden sollen.
        /// Dabei sind das die Indices der Messwerte (valueIdx) und der Einheiten (unitIdx)
        /// Die List-dat enthält die gewünschten Messwerte die zu liefern sind.
        /// </summary>
        public void SetProfiValSet(List<ProfiVal> dat)
        {
            // This uses the same partial-write layout as SetMBusValSet: the count comes first and
            // only the given pairs are written.
            int p = 0;
            int j = 0;
            ushort[] reg = new ushort[2 + dat.Count * 4];

            this.WrU32(ref reg, ref p, (uint)dat.Count);
            foreach (ProfiVal item in dat)
            {
                this.WrU32(ref reg, ref p, dat[j].valueIdx);
                this.WrU32(ref reg, ref p, dat[j].unitIdx);
                j++;
            }
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_PROFI_VAL, reg);

        }
        #endregion

        #region Local Modbus

        /// <summary>
        /// setBlBrightness
        /// Setzt die Helligkeit der Hintergrundbeleuchtung im Gerät
        /// </summary>
        public void setBlBrightness(uint value)
        {
            // This is a single register, so values above 65535 lose their upper bits.
            ushort[] re = new ushort[1];
            re[0] = (ushort)value;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_BackLight_SET, re);
        }
        public uint getBlBrightness()
        {
            return (this.getU16(VA500_ModBusDefs.MOD_ADR_BackLight_SET));
        }
        /// <summary>
        /// The register layout is: timeout in the high byte, bit 0 for rotate, bit 1 for dim, bit 2
        /// for key lock. Any nonzero flag argument counts as set.
        /// </summary>
        public void setLCD_Rot_Dim_Tout(uint rotate, uint dim, uint KeyLock, byte tout)
        {
            ushort[] re = new ushort[1];

            // A timeout outside 1..240 is replaced by 60 rather than rejected. A byte value of 0
            // therefore becomes 60 as well.
            if ((tout < 1) || (tout > 240))
            {
                tout = 60;
            }
            // The timeout is shifted into the high byte before the flag bits are OR-ed in below.
            re[0] = (ushort)(tout << 8);
            if (rotate >= 1)
            {
                re[0] |= (ushort)1;
            }
            if (dim >= 1)
            {
                re[0] |= (ushort)0x0002;
            }
            if (KeyLock >= 1)
            {
                re[0] |= (ushort)0x0004;
            }
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_ROTATELCD, re);
        }

        /// <summary>
        /// The getters below decode the same register 2006 that setLCD_Rot_Dim_Tout packs. Each
        /// reports 1 or 0 per flag, and the timeout comes from the high byte.
        /// </summary>
        public uint getRotateLCD()
        {
            if ((this.getU16(VA500_ModBusDefs.MOD_ADR_ROTATELCD) & 1) == 1)
                return (1);
            return (0);
        }
        public uint getDimLCD()
        {
            if ((this.getU16(VA500_ModBusDefs.MOD_ADR_ROTATELCD) & 2) == 2)
                return (1);
            return (0);
        }
        public byte getToutLCD()
        {
            return ((byte)(this.getU16(VA500_ModBusDefs.MOD_ADR_ROTATELCD) >> 8));
        }
        public uint getKeyLock()
        {
            if ((this.getU16(VA500_ModBusDefs.MOD_ADR_ROTATELCD) & 4) == 4)
                return (1);
            return (0);
        }


        #endregion

        #region Geraeteparameter

        /// <summary>
        /// setGasIndex
        /// Setzt den entsprechendender Kalibierkurve
        /// </summary>
        public void setGasIndex(uint index)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_GASINDEX, index);
        }

        public uint getGasIndex()
        {
            // This gives the device up to 3 s to leave the busy state before the gas index is
            // read, so a value written just before is not read back stale.
            this.WaitWhileBusy(3);
            return (this.getU32(VA500_ModBusDefs.MOD_ADR_GASINDEX));
        }

        public void setGasSubType(uint SubType)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_GASSUBTYPE, SubType);
        }
        public uint getGasSubType()
        {
            return (this.getU32(VA500_ModBusDefs.MOD_ADR_GASSUBTYPE));
        }

        /// <summary>
        /// The target curve goes into the upper 16 bits and the source into the lower 16 bits. For
        /// example, copying curve 2 to curve 5 writes 0x00050002.
        /// </summary>
        public void CopyCalCurve(uint from, uint to)
        {
            ulong x;

            x = to << 16;
            x += from;
            writeSecureRegister(VA500_ModBusDefs.MOD_ADR_COPYCURVE, x);
        }

        public void DeleteCalCurve(uint Curve)
        {
            writeSecureRegister(VA500_ModBusDefs.MOD_ADR_DELETECURVE, Curve);
        }

        /// <summary>
        /// setGasName
        /// Setzt den Gasnamen für den vorhandenen Kalibrierkurvensatz
        /// max. Länge von Gasname + 1 ist 16
        /// </summary>
        public void setGasName(byte No, string Name)
        {
            // The first register holds the curve number and the name follows from the second
            // register. The byte offset 2 in BlockCopy skips exactly that one register.
            ushort[] b = StringToMBData(Name);
            ushort[] b2 = new ushort[b.Length+1];
            b2[0] = No;
            Buffer.BlockCopy(b, 0, b2, 2, b.Length * 2);

            WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_SETGASNAME, b2);
        }
            /// <summary>
            /// getGasName
            /// Holt den Gasnamen für den entsprechenden Kalibrierkurve
            /// </summary>
            public string getGasName(uint No)
        {
            // Each curve name occupies 8 registers (16 bytes) in the block at 2500, so curve No
            // starts at 2500 + No*8. If that read throws, the same offset is tried in the block at
            // 14000.
            string result = "";
            uint offset = No * 8;
            byte[] b = new byte[16];
            int p = 0;
            ushort[] data;
            try
            {
                data = this.ReadHoldingRegisters((ushort)(VA500_ModBusDefs.MOD_ADR_GASNAMES + offset), 8);
            }
            catch
            {
              data =  this.ReadHoldingRegisters((ushort)(14000 + offset), 8);
            }
            // Characters are stored with the high byte first. Copying stops at the first zero
            // byte, and p marks the length.
            for (int i = 0; i < 8; i++)
            {
                b[i * 2] = (byte)(data[i] >> 8);
                if (b[i * 2] == 0)
                {
                    p = i * 2;
                    break;
                }
                b[i * 2 + 1] = (byte)(data[i]);
                if (b[i * 2 + 1] == 0)
                {
                    p = i * 2 + 1;
                    break;
                }
            }
            result = System.Text.Encoding.ASCII.GetString(b, 0, p);
            // An empty stored name can decode as a single "\0". It is normalised to "".
            if (result == "\0")
            {
                result = "";
            }
            return (result);
        }

        public void startCal()
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_STARTCAL, 1);
        }

        /// <summary>
        /// The layout is: gas type, point number, then raw and velocity as two floats starting at
        /// register 2. That is 6 registers in all.
        /// </summary>
        public void setCalPnt(byte GasType, byte No, float raw, float velocity)
        {
            int p = 2;
            ushort[] b = new ushort[6];
            b[0] = GasType;
            b[1] = No;
            WrFloat(ref b, ref p, raw);
            WrFloat(ref b, ref p, velocity);
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_SETCALPNT, b);
        }

        /// <summary>
        /// Each point is two floats, which is 4 registers. Up to 20 points are read from the block
        /// at 0xEE5E and points 21 to 40 from 0xEE60. Pnts above 40 returns an empty list without
        /// touching the device, and 0 returns an empty list after one read.
        /// </summary>
        public List<SCalPoint> GetCalPnts(uint Pnts)
        {
            List<SCalPoint> calpnts = new List<SCalPoint>();

            if (Pnts <= 40)
            {
                int p = 0;
                uint l = 20;
                ushort[] b;
                b = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_GETSTDCALPNT, 80);
                if (Pnts <= 20)
                {
                    l = Pnts;
                }
                for (int i = 0; i < l; i++)
                {
                    calpnts.Add(new SCalPoint(RdFloat(b, ref p), RdFloat(b, ref p)));
                }
                if (Pnts > 20)
                {
                    p = 0;
                    ushort[] b2 = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_GETEXTCALPNT, 80);
                    // For example, Pnts = 25 takes 20 points from the first block and 5 from the
                    // second.
                    for (int i = 0; i < Pnts - 20; i++)
                    {
                        calpnts.Add(new SCalPoint(RdFloat(b2, ref p), RdFloat(b2, ref p)));
                    }
                }
            }
            return (calpnts);
        }

        /// <summary>
        /// This reads 22 registers as 11 values of 2 registers each. The order of these reads must
        /// match setCalCon exactly.
        /// </summary>
        public SCALCONDITIONS GetCalConditions()
        {
            SCALCONDITIONS data = new SCALCONDITIONS();
            int p = 0;
            ushort[] b;

            b = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_CALCON, 22);
            data.RefPressure = RdFloat(b, ref p);
            data.RefTemp = RdFloat(b, ref p);
            data.Diameter = RdFloat(b, ref p);
            data.Pressure = RdFloat(b, ref p);
            data.Temperature = RdFloat(b, ref p);
            data.NoCalPoints = RdU32(b, ref p);
            data.PCBTemp = RdFloat(b, ref p);
            data.MaxSpeed = RdFloat(b, ref p);
            data.CalType = RdU32(b, ref p);
            data.MinSpeed = RdFloat(b, ref p);
            data.CalMethodVerion = RdU32(b, ref p);
            return (data);
        }

        /// <summary>
        /// The gas index sits in front, and then the same 11 values follow in the same order as
        /// GetCalConditions, for 1 + 22 = 23 registers.
        /// </summary>
        public void setCalCon(UInt16 GasIndex, SCALCONDITIONS data)
        {
            ushort[] b = new ushort[23];
            b[0] = GasIndex;
            int p = 1;
            WrFloat(ref b, ref p, data.RefPressure);
            WrFloat(ref b, ref p, data.RefTemp);
            WrFloat(ref b, ref p, data.Diameter);
            WrFloat(ref b, ref p, data.Pressure);
            WrFloat(ref b, ref p, data.Temperature);
            WrU32(ref b, ref p, data.NoCalPoints);
            WrFloat(ref b, ref p, data.PCBTemp);
            WrFloat(ref b, ref p, data.MaxSpeed);
            WrU32(ref b, ref p, data.CalType);
            WrFloat(ref b, ref p, data.MinSpeed);
            WrU32(ref b, ref p, data.CalMethodVerion);
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_CALCON, b);
        }

        /// <summary>
        /// These are the ASCII codes of "LOCK" and "OPEN" packed with the first character in the
        /// highest byte. The lock registers 0xEC5C, 0xEC64, 0xEC68 and 0xEC6C all take them.
        /// </summary>
        private const uint LOCKED = (((uint)'L') << 24 | ((uint)'O') << 16 | ((uint)'C') << 8 | ((uint)'K'));
        private const uint UNLOCKED = (((uint)'O') << 24 | ((uint)'P') << 16 | ((uint)'E') << 8 | ((uint)'N'));

        /// <summary>
        /// Only InvalidOperationException is swallowed, so a device that rejects the lock change
        /// fails silently. Any other exception still reaches the caller.
        /// </summary>
        public void UnLockGas()
        {
            uint code = UNLOCKED;
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_GASLOCKSTATE, code);
            }
            catch (InvalidOperationException)
            {

            }
        }

        public void LockGas()
        {
            uint code = LOCKED;
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_GASLOCKSTATE,code);
            }
			catch(InvalidOperationException)
            {

            }
        }

        /// <summary>
        /// The register is read through getFloat only to obtain its four raw bytes. Reversing the
        /// little-endian byte array puts the highest byte first, so the text reads "LOCK" or "OPEN"
        /// in order.
        /// </summary>
        public string GetGasLockState()
        {
            byte[] rb = new byte[4];
            byte[] res = new byte[4];
            rb = BitConverter.GetBytes(getFloat( VA500_ModBusDefs.MOD_ADR_GASLOCKSTATE));
            for(int i=0;i<4;i++)
            {
                res[3-i] = rb[i];
            }
            return(System.Text.Encoding.ASCII.GetString(res, 0, 4));
        }
        public bool IsGasLocked()
        {
            bool result = false;

            // Any value other than the two codes reports false, so an unknown state reads as
            // unlocked.
            switch(getU32(VA500_ModBusDefs.MOD_ADR_GASLOCKSTATE))
            {
                case LOCKED:
                    result = true;
                    break;
                case UNLOCKED:
                    result = false;
                    break;
            }
            return(result);
        }

        public uint getAllGasLockStates()
        {
            try
            {
                return (getU32(VA500_ModBusDefs.MOD_ADR_GASLOCKSTATES));
            }
            catch
            {
                return (0);
            }
        }

        public void setPwrZP(float PwrZP)
        {
            try
            {
                this.setFloat(VA500_ModBusDefs.MOD_ADR_PWRZP, PwrZP);
            }
            catch
            {

            }
        }
            /// <summary>
            /// getPwrZP
            /// Liefert den akuellen Powerendwert für Calibration zurück
            /// </summary>
            public float getPwrZP()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_PWRZP));
            }
            catch
            {
                return (0);
            }
        }

        #region RS485
        public void setRs485(Rs485Setting set)
        {
            ushort[] b = new ushort[6];
            b[0] = set.ID;
            b[1] = set.Baud;
            b[2] = set.Par;
            b[3] = set.Stop;
            b[4] = set.WordOrder;
            b[5] = set.Term;

            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_MODBUS_SETTING, b);
        }

        public Rs485Setting getRs485()
        {
            Rs485Setting r = new Rs485Setting();
            ushort[] b;

            // This reads six single registers. Each field is masked to its valid bits: baud 3
            // bits, parity 2, stop 1, termination 1. WordOrder is not masked.
            b = ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_MODBUS_SETTING, 6);
            r.ID = (byte)b[0];
            r.Baud = (byte)(b[1] & 7);
            r.Par = (byte)(b[2] & 3);
            r.Stop = (byte)(b[3] & 1);
            r.WordOrder = b[4];
            r.Term = (byte)(b[5] & 1);
            return (r);
        }
        #endregion
        #endregion
        #region Nullpunkteinstellungen
        /// <summary>
        /// setZeroPointSet
        /// Setzt den eingestellten NullPunkt des Sensors
        /// Der Nullpunkt wird also ein Differenzdruckwert im Sensor gesetzt
        /// </summary>
        public void setZeroPointSet(uint dat)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_ZEROPNTSET, dat);
        }
        /// <summary>
        /// setSetZeroPnt
        /// Schreibt den Deltadruckwert bei Nullfluss in die Zwischenablage
        /// ». über die Funktion setZeroPointSet die Nullfluskorrektur in Kraft gesetzt wird
        /// </summary>
        public void setSetZeroPnt(float ZeroPnt)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_ZerPnt, ZeroPnt);
        }
        #endregion
        #region Mediumdruckversorgung GPC500
        /// <summary>
        /// GetMediumPresSerial
        /// Holt die Seriennummer aus dem GPC500
        /// </summary>
        public string GetMediumPresSerial()
        {
            return (getU32(VA500_ModBusDefs.MOD_ADR_MEDIUM_PRES_SERIAL).ToString("D8"));
        }
        /// <summary>
        /// GetMediumPresMin
        /// Liefert den eingestellten Druckwert bei unterschreiten des Mindestausgangsdruckes
        /// </summary>
        public float GetMediumPresMin()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_MEDIUM_PRES_MIN));
        }
        /// <summary>
        /// GetMediumPresMax
        /// Liefert den eingestellten Druckwert bei überlastung des GPC500
        /// </summary>
        public float GetMediumPresMax()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_MEDIUM_PRES_MAX));
        }
        /// <summary>
        /// Mediumdruckaufnehemr liefert entweder Absolutdruck oder Relativdruck, letzteres dann, wenn eine Belüftungsbohrung
        /// vorhanden ist.
        /// Dieser Wert stellt den Druck im Messrohr dar, der zur Kompensationsrechnung des VA500/ VA550 verwendet wird.
        /// Liefert folgende Parameter:
        /// 0=Relativdruck
        /// 1=Absolutdruck
        /// </summary>
        public PressureSensorType GetPressureSensorTyp()
        {
            // 0 means relative. Any other value is reported as absolute.
            if (getU32(VA500_ModBusDefs.MOD_ADR_MEDIUM_PRES_TYP) == 0)
                return (PressureSensorType.Relative);
            else
                return (PressureSensorType.Absolute);
        }

        public float GetVenturiDiameter()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_VENTURI_DIAMETER));
            }
            catch
            {
                return (0);
            }
        }
        public void SetVenturiDiameter(float VenturiDiameter)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_VENTURI_DIAMETER, VenturiDiameter);
        }
        
        #endregion
        #region Optionsregister
        public enum eOption
        {
            None = 0,
            Analog4_20 = 0x01,
            Ethernet = 0x02,
            OptMBus = 0x4,
            OptProfi = 0x8,
            OptSDI = 0x10,
            OptPressure = 0x20,
            OptDirection = 0x40,
            OptRelais = 0x80,
            Opt_HART = 0x100,
            OptProfiNet = 0x200,
            Opt_2nd_Cal_Curve = 0x400,
            Opt_CondensHeater = 0x800,
            End = 0x1000,

        }
        #endregion

        public enum PressureSensorType
        {
            Relative = 0,
            Absolute = 1,
        }

        /// <summary>
        /// StartLeftRightCalibration
        /// Startet Abgleich für gegenatmige Geräte
        /// </summary>
        public void StartLeftRightCalibration()
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_StartCalLR, 0);
        }
        #region Test Functions
        public void Valve_1(bool on_off)
        {
            try
            {
                // Failures are swallowed, so the valve state is not confirmed to the caller.
                this.setU32(VA500_ModBusDefs.MOD_ADR_VALVE_1_ON_OFF, (uint)(on_off == true ? 1 : 0));
            }
            catch
            {

            }
        }

        public void Valve_2(bool on_off)
        {
            try
            {
                this.setU32(VA500_ModBusDefs.MOD_ADR_VALVE_2_ON_OFF, (uint)(on_off == true ? 1 : 0));
            }
            catch
            {

            }
        }

        public void Valve_3(bool on_off)
        {
            try
            {
                this.setU32(VA500_ModBusDefs.MOD_ADR_VALVE_3_ON_OFF, (uint)(on_off == true ? 1 : 0));
            }
            catch
            {

            }
        }
        /// <summary>
        /// GetSpecificData
        /// Liest Daten aus dem EEProm bzw. aus der Recorderdatei
        /// prüft abhängig von der Peripherie der Daten immer das Gerät seriell
        /// </summary>
        public void GetSpecificData(ref ushort[] Data)
        {
            try
            {
                // A failed read is passed on to the caller. The read length is taken from the array
                // passed in.
                Data = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_SPECIFIC_DATA, (ushort)Data.Length);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// StoreSpecificData
        /// laden eines Konfigurationssatzes in den Herstellerbereich des EEPromes
        /// unabhängig von der eingestellten Peripherie wird immer das Gerät seriell angesteuert
        /// </summary>
        public void StoreSpecificData(ref ushort[] Data)
        {
            try
            {
                this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_SPECIFIC_DATA, Data);
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// getLifeTimeDeltaPressureValues
        /// Liefert die bisher maximal gemessenen Strömungsgeschwindigkeiten
        /// 22 Wertepaare (definiert in VA5xx_types.h)
        /// schlägt fehl wenn kein neuer Sensor vorhanden ist!
        ///  
        /// </summary>
        public void getLifeTimeDeltaPressureValues(ref ushort[] Data)
        {
            try
            {
                // This reads 66 registers, and Data keeps its previous contents on failure.
                Data = this.ReadHoldingRegisters(0xF264, 66);
            }
            catch
            {

            }
        }
        /// <summary>
        /// ClearLifeTimeData
        /// Löscht die im Sensor hinterlegten maximalen Messwerte bezogen auf die überschreitung der Spezifikationsgrenzen der Geräte
        /// </summary>
        public void ClearLifeTimeData()
        {
            setU32(VA500_ModBusDefs.MOD_ADR_ClearLIFETIME_DATA, 0);
        }

        /// <summary>
        /// setExternalSensorSerialNumber
        /// Schreibt die Seriennummer in das Sensormodul-EEProm bei externen Sensoren
        /// </summary>
        /// <param name="Serial"></param>
        public void setExternalSensorSerialNumber(uint Serial)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_EXTSENSSERIAL, Serial);
        }

        /// <summary>
        /// setExternalSensorHwVersion
        /// Schreibt die Hardwareversion eines externen Sensormoduls
        /// </summary>
        /// <param name="version"></param>
        public void setExternalSensorHwVersion(string version)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_EXTSENSHWV, this.VersionStringToUlong(version));
        }
            #endregion

            /// <summary>
            /// SaveDefSettings
            /// Löschung von Bereichen im EEPROM um DefaultSettings zu schreiben
            /// Beim nächsten Start mit der Seriennummer des Sensormoduls wird das entsprechende Gerät
            /// default Werte bekommen.
            /// </summary>
            public void SaveDefSettings()
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_SAVEDEFSET, 0);
        }


            /// <summary>
            /// UnLockDiameter
            /// "Sperre" des Durchmessereinstellungsregisters wieder aufheben. 
            /// </summary>
            public void UnLockDiameter()
        {
            uint code = UNLOCKED;
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_DIALOCK, code);
            }
            catch (InvalidOperationException)
            {

            }
        }
        /// <summary>
        /// LockDiameter
        /// Verhindert Schreibzugriff auf das Durchmessersregister
        /// </summary>
        public void LockDiameter()
        {
            uint code = LOCKED;
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_DIALOCK, code);
            }
            catch (InvalidOperationException)
            {

            }
        }

        /// <summary>
        /// UnLockCounter
        /// "Sperre" des Volumenzählerregisters wieder aufheben. => Volumenzähler kann rückgesetzt werden
        /// Über das Unlock bleibt der Zähler bei uint32 RW (GA5xx, VAMOS)
        /// </summary>
        public void UnLockCounter()
        {
            uint code = UNLOCKED;
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_CNTLOCK, code);
            }
            catch (InvalidOperationException)
            {

            }
        }
        /// <summary>
        /// LockCounter
        /// "Sperre" des Volumenzählerregisters wiedertzen. => Volumenzähler kann nicht rückgesetzt werden
        /// Über das Lock wird der Counter uint32 RO (GA5xx, VAMOS)
        /// </summary>
        public void LockCounter()
        {
            uint code = LOCKED;
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_CNTLOCK, code);
            }
            catch (InvalidOperationException)
            {

            }
        }
        /// <summary>
        /// UnLockRef
        /// "Sperre" der Referenzwerteinstellung aufheben
        /// Entsperrt den Systemplatz für die Referenzregister
        /// </summary>
        public void UnLockRef()
        {
            uint code = UNLOCKED;
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_REFLOCK, code);
            }
            catch (InvalidOperationException)
            {

            }
        }

        /// <summary>
        /// LockRef
        /// Sperrt das "Systemregister"
        /// </summary>
        public void LockRef()
        {
            uint code = LOCKED;
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_REFLOCK, code);
            }
            catch (InvalidOperationException)
            {

            }
        }
            /// <summary>
            /// GetLockState
            /// Holt die aktuellen Sperreinstellungen des Gerätes
            /// </summary>
            public cLockState GetLockState()
        {
            cLockState LockState = new cLockState();
            uint val;

            val = this.getU32(VA500_ModBusDefs.MOD_ADR_GET_LockState);
            // Bits 0 to 4 map to diameter, consumption, gas, reference temperature and reference
            // pressure. Higher bits are ignored.
            if((val & 0x01) == 0x01)
            {
                LockState.DiameterLocked = true;
            }
            if ((val & 0x02) == 0x02)
            {
                LockState.ConsumptionLocked = true;
            }
            if ((val & 0x04) == 0x04)
            {
                LockState.GasLocked = true;
            }
            if ((val & 0x08) == 0x08)
            {
                LockState.RefTempLocked = true;
            }
            if ((val & 0x10) == 0x10)
            {
                LockState.RefPressureLocked = true;
            }
            return (LockState);

        }

        public void setAmbCalVal(float CalVal)
        {
                this.setSecureFloat(VA500_ModBusDefs.MOD_ADR_CALAMBIENT, CalVal);
        }

        public float getAmbCalVal()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_CALAMBIENT));
        }

        public void startHeatCalibration()
        {
            // startHeatCalibration and StartHeaterCalibration write the same value 0x5A5A to the
            // same register.
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_CALHEATER, 0x5A5A);
        }

        public void StartHeaterCalibration()
        {
            ulong val = 0x5A5A;
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_CALHEATER, val);
        }
        public void SetHeaterCalibration(float x)
        {
            // This is the same register as the start command above, here written as a float value.
            this.setSecureFloat(VA500_ModBusDefs.MOD_ADR_CALHEATER, x);
        }
        public float getHeatCalVal()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_CALHEATER));
        }
    

        public SGasParameters getGasParameters()
        {
            SGasParameters Type = new SGasParameters();
            Type.RS = this.getFloat(VA500_ModBusDefs.MOD_ADR_GAS_RS);
            Type.Rho = this.getFloat(VA500_ModBusDefs.MOD_ADR_GAS_ROH);
            Type.Nusselt = this.getFloat(VA500_ModBusDefs.MOD_ADR_GAS_NUSSELT);
            Type.Faktor = this.getFloat(VA500_ModBusDefs.MOD_ADR_GAS_FAKTOR);
            Type.Offset = this.getFloat(VA500_ModBusDefs.MOD_ADR_GAS_OFFSET);
            Type.HeatRating = this.getFloat(VA500_ModBusDefs.MOD_ADR_GAS_HeatRate);
            Type.FCA = this.getFloat(VA500_ModBusDefs.MOD_ADR_GAS_FCA);
            Type.MediumType = (Byte)this.getU32(VA500_ModBusDefs.MOD_ADR_MediumType);
            return (Type);
        }
        public void setGasParameters(SGasParameters Type)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_RS, Type.RS);
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_ROH, Type.Rho);
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_NUSSELT, Type.Nusselt);
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_FAKTOR, Type.Faktor);
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_OFFSET, Type.Offset);
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_HeatRate, Type.HeatRating);
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_FCA, Type.FCA);
            this.setU32(VA500_ModBusDefs.MOD_ADR_MediumType, Type.MediumType);
        }

        public void setGasFaktor(float dat)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_FAKTOR, dat);
        }
        public void setGasOffset(float dat)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_OFFSET, dat);
        }

        public float getGasFCA()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_GAS_FCA));
        }
        public void setGasFCA(float FCA)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_GAS_FCA, FCA);
        }

        public float getK_Factor()
        {
            try
            {
                return (getFloat(VA500_ModBusDefs.MOD_ADR_K_Factor));
            }
            catch
            {
                return (0);
            }
        }

        public void setK_Factor(float K_Factor)
        {
            this.setSecureFloat(VA500_ModBusDefs.MOD_ADR_K_Factor, K_Factor);
        }

        /// <summary>
        /// The calibration points are fetched using the point count from the conditions just read,
        /// so GetCalConditions must run first.
        /// </summary>
        public SCalGas LoadGas(uint index)
        {
            SCalGas g = new SCalGas();
            g.AmbCalVal = this.getAmbCalVal();
            g.HeatCalVal = this.getHeatCalVal();
            g.IsLocked = this.GetGasLockState();
            g.CalDate = this.getCalDate();
            g.GasParam = this.getGasParameters();
            g.CalConditions = this.GetCalConditions();
            // A NoCalPoints value above 40 yields an empty list here.
            g.CalPoints = this.GetCalPnts(g.CalConditions.NoCalPoints);
            return (g);
        }


        public void setLanguage(uint value)
        {
            ushort[] re = new ushort[1];
            re[0] = (ushort)value;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_LANGUAGE, re);
        }
        public byte getLanguage()
        {
            ushort[] re = new ushort[1];
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_LANGUAGE, 1);
            return ((byte)re[0]);
        }


        #region Regler

        public SCtrSettings getCtrSettings()
        {
            ushort[] re = new ushort[2];
            SCtrSettings dat = new SCtrSettings();

            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_CTRSETTINGS, 2);

            // The two registers hold the bytes of the 32-bit value packed by setCtrSettings, with
            // the high word first: register 0 carries D in its low byte and dTH in its high byte,
            // and register 1 carries P and I.
            dat.D = (byte)re[0];
            dat.dTH = (byte)(re[0] >> 8);
            dat.P = (byte)re[1];
            dat.I = (byte)(re[1] >> 8);

            return (dat);
        }
        public void setCtrSettings(SCtrSettings PID)
        {
            ulong res = PID.P;

            res |= (uint)((PID.I) << 8);
            res |= (uint)((PID.D) << 16);
            res |= (uint)((PID.dTH) << 24);
            try
            {
                this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_CTRSETTINGS, res);
            }
            catch
            {
                throw;
            }


        }
        #endregion

        #region Location
        /// <summary>
        /// setLocation
        /// Schreibt einen Ortstext in das Gerät
        /// </summary>
        public void setLocation(string Name)
        {
            // getLocation reads back only 8 registers from this address.
            ushort[] b = StringToMBData(Name);
            WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_LOCATION, b);
        }

        /// <summary>
        /// getLocation
        /// liest den aktuellen Ortstext aus
        /// </summary>
        public string getLocation()
        {
            string result = "";
            ushort[] data;
            // This reads 8 registers. A "\0" result is normalised to an empty string.
            data = ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_LOCATION, 8);
            result = MBDataToString(data);
            if(result == "\0")
            {
                result = "";
            }
            return (result);
        }
            #endregion

            /// <summary>
            /// setTempOffset
            /// Setzt den Temperaturoffset eines Temperatursensors
            /// </summary>
            public void setTempOffset(float Temp)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_TEMPOFFSET, Temp);
        }
        /// <summary>
        /// setUserPressureOffset
        /// Setzt den von Hand mit der Hand zu ermittelnden Druckofsetwert aufgrund der 
        /// a priori unbekannten Umwelteinflüssen
        /// => arbeitet grundsätzlich mit dem Absolutdruck von GPC500 o. VA550
        /// </summary>
        public void setUserPressureOffset(float Pressure)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_PRESSUREOFFSET_USER, Pressure);
        }
        /// <summary>
        /// getFactoryPressureOffset
        /// Liefert den Druckofsetwert, der von Werk aus gesetzt wurde
        /// </summary>
        public float getFactoryPressureOffset()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_PRESSUREOFFSET));
        }
        /// <summary>
        ///setFactoryPressureOffset 
        /// Setzt den Druckofset des Geräts ab Werk aufgrund aktueller Umweltbedingungen
        /// </summary>
        /// <param name="Pressure"></param>
        public void setFactoryPressureOffset(float Pressure)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_PRESSUREOFFSET, Pressure);
        }


        #region Settings
        /// <summary>
        /// setRunTime
        /// Setzt die Brennzeit der Elektronik
        /// Bei der Herstellung wird die Seriennummer zur elektronischen Identifikation verwendet um
        /// davon ausgehend, dass diese nach Brennzeit und damit streng aufsteigend vergeben ist.
        /// </summary>
        public void setRunTime(ulong RT)
        {
            this.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_RUNTIME,RT);
        }
        /// <summary>
        /// setFlowUnit
        /// Setzt die Einheit der Durchflussanzeige / Kommunikation
        /// </summary>
        public void setFlowUnit(uint Unit)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_UnitFlow, Unit);
        }
        /// <summary>
        /// setVelocityUnit
        /// Setzt die Einheit der Geschwindigkeitsanzeige / Kommunikation
        /// </summary>
        public void setVelocityUnit(uint Unit)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_UnitVelocity, Unit);
        }
        /// <summary>
        /// setDiameterUnit
        /// Setzt die Einheit der Durchmesseranzeige / Kommunikation
        /// </summary>
        public void setDiameterUnit(uint Unit)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_UnitLength, Unit);
        }

        /// <summary>
        /// setDiameter
        /// Setzt den aktuell verwendeten Durchmesser (entspricht dem REgister, welches über das Schiebemaß gezeichnet wird)
        /// </summary>
        public void setDiameter(float Diameter)
        {
            // After the diameter changes, the device reports NaN flow while it recalculates. This
            // waits 1.5 s, then polls every 0.5 s for up to 32 more tries, about 16 s. It returns
            // without an error if flow is still NaN after that.
            this.setFloat(VA500_ModBusDefs.MOD_ADR_Diameter, Diameter);
            System.Threading.Thread.Sleep(1500);
            int tryout = 0;
            while (float.IsNaN(this.getFlow()))
            {
                if (tryout > 30)
                {
                    break;
                }
                System.Threading.Thread.Sleep(500);
                tryout++;
            }

        }

        /// <summary>
        /// setDiameterInternal
        /// Schreibt den Referenzdurchmesser, der in Abhängigkeit der "ClearDiameter" Konfiguration im Gerät für die Berechnung
        /// des Messsystems herangezogen wird. Welcher Wert in diesem Register gesschrieben wird, ist somit abhängig von der Einstellung
        /// "ClearDiameter" im VA3. 
        /// Dieser wird für VA5xx Geräte relevant, bei denen mittels Konfigurationssoftware der Referenzdurchmesser per Hand eingestellt wird.
        /// Für externe Sensoren (GA5xx) ist das die Durchmesseringstallation anhängig vom Ausdeaktivier des entsprechenden Settings in VA3
        /// 
        /// </summary>
        public void setDiameterInternal(float Diameter)
        {
            this.setSecureFloat(VA500_ModBusDefs.MOD_ADR_DIAMETER_INTERNAL, Diameter);
        }
        /// <summary>
        /// getDiameter
        /// Liefert den aktuellen Rechendurchmesser des Sensors
        /// </summary>
        public float getDiameter()
        {
            return (getFloat(VA500_ModBusDefs.MOD_ADR_Diameter));
        }

        /// <summary>
        /// setConsumptionUnit
        /// Setzt die Verbrauchsanzeige / Kommunikation
        /// </summary>
        public void setConsumptionUnit(uint Unit)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_UnitConsump, Unit);
        }
        public void setConsumption(uint Consumption)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_CONSUMPTIONSet, Consumption);
        }

        public void setConsumptionL(uint Consumption)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_CONSUMPTIONSetL, Consumption);
        }
        /// <summary>
        /// setTemperatureUnit
        /// Setzt die Temperatueinheit im Gerät
        /// </summary>
        public void setTemperatureUnit(uint Unit)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_UnitTemp, Unit);
        }
        /// <summary>
        /// setRefTemp
        /// Setzt die Referenztemperatur
        /// </summary>
        public void setRefTemp(float RefTemp)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_RefTemp,RefTemp);
        }
        /// <summary>
        /// setPressureUnit
        /// Setzt die Druckeinheit im Gerät
        /// </summary>
        public void setPressureUnit(uint Unit)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_UnitPres, Unit);
        }
        /// <summary>
        /// setRefPressure
        /// Setzt den Referenzdruck
        /// </summary>
        public void setRefPressure(float RefPressure)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_RefPres, RefPressure);
        }

        /// <summary>
        /// setSysPressure
        /// schreibt den Systemdruck in den Sensor um die Mediumsdruckversorgung GPC500 zu regeln
        /// Der Wert wird gepspeichert
        /// </summary>
        public void setSysPressure(float SysPressure)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_SYSPRES, SysPressure);
        }
        /// <summary>
        /// setSetFltTime
        /// Setzt die Tiefpasszeitkonstante für die digitale Signalfilterung
        /// </summary>
        public void setSetFltTime(float FltTime)
        {
            this.setFloat( VA500_ModBusDefs.MOD_ADR_LP_RC, FltTime);
        }
        /// <summary>
        /// setSetFltType
        /// Setzt den digitalen Tiefpasstyp
        /// </summary>
        public void setSetFltType(uint FltType)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_FilterType, FltType);
        }
        /// <summary>
        /// setPressTypeRelAbs
        /// Legt fest, mittels welchen Drucksensors die Druckkompensation gemessen wird. Der andere Drucksensor kis
        /// dann als Mediendrucksensor verwendet. Es ist nicht gattungs-afhängig geregelt, sondern immer geräte abhängig.
        /// </summary>
        public void setPressTypeRelAbs(bool PressTypeRelAbs)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_PressTypeRelAbs, (uint)(PressTypeRelAbs == true ? 1 : 0));
        }
        /// <summary>
        /// setCondensateHeaterOnOff,
        /// legt fest, ob im Gerät die (sofern vorhandene) Kondensatheizung eingeschaltet ist
        /// nur wenn das GDL Options-Register gesetzt ist, ist die Heizung aktiv
        /// </summary>
        public void setCondensateHeaterOnOff(bool OnOff)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_CondensateHeater, (uint)(OnOff == true ? 1 : 0));
        }
        /// <summary>
        /// setSetAVTime
        /// Setzt die Mittelwertsbildungszeit für die Summenstrommessung
        /// (AV= Average (mehrere Werte gleicher Art, die nacheinander gemessen werden, bilden den Mittelwert)
        /// </summary>
        public void setSetAVTime(uint AVTime)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_AVTime, AVTime);
        }
        /// <summary>
        /// setHeatRating
        /// Setzt die Heizleistung des Sensors.
        /// Man regelt den Sensor Leistungsregler auf eine konstante Temperatur
        /// Der Wert wird im Attribut gespeichert
        /// </summary>
        public void setHeatRating(float HeatRating)
        {
            this.setFloat(0x80C, HeatRating);
        }
        /// <summary>
        /// ClearMinMax
        /// Löscht die Min- und Maxwerte in den entsprechenden Registern
        /// </summary>
        public void ClearMinMax()
        {
            // Writing 0 to this register triggers the clear. ClearAV does the same at 0x846.
            ushort[] re = new ushort[1];
            re[0] = 0;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_RESET_MIN_MAX, re);
        }
        /// <summary>
        /// ClearAV
        /// Löscht die Zwischenergebnisse der Mittelwertsbildung
        /// </summary>
        public void ClearAV()
        {
            ushort[] re = new ushort[1];
            re[0] = 0;
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_RESET_AV, re);
        }

        /// <summary>
        /// SetFactoryDefaults
        /// setzt die Werkseinstellungen zurück zur Sensorvorgabe. Mit diesem Sensor definiert sich die Einstellung.
        /// Die Serialnummer wird aber hierbei, abhängig von VA3, nicht verwendet wenn diese auf einen anderen Sensor geschrieben wurde
        /// </summary>
        public void SetFactoryDefaults(string serial)
        {
            try
            {
                // A serial that is not a number, or a failed write, is passed on to the caller.
                this.setU32(VA500_ModBusDefs.MOD_ADR_FACTORYDEFAULT, Convert.ToUInt32(serial));
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Settings
            /// <summary>
            /// getSensorSettings()
            /// liefert die aktuelle Einstellung des Sensors (AVA5xx)
            /// this.Sensordata.Registers.GasIndex = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.GasSubType = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.UnitLength = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.UnitFlow = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.UnitVel = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.UnitCons = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.UnitTemp = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.UnitPres = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.Diameter = data:BitConverter.GetBytes( of float)
            /// this.Sensordata.Registers.RefTemp = data:BitConverter.GetBytes( of float)
            /// this.Sensordata.Registers.RefPressure = data:BitConverter.GetBytes( of float)
            /// this.Sensordata.Registers.SysPressure = data:BitConverter.GetBytes( of float);
            /// this.Sensordata.Registers.ZeroPnt = data:BitConverter.GetBytes( of float)
            /// this.Sensordata.Registers.LP_RC = data:BitConverter.GetBytes( of float)
            /// this.Sensordata.Registers.AVTime = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.HeatRating = data:BitConverter.GetBytes( of float)
            /// this.Sensordata.Registers.LastCal = data:BitConverter.GetBytes( of uint32)
            /// this.Sensordata.Registers.NextClibrationRegister = data:BitConverter.GetBytes( of UInt32)
            /// this.Sensordata.Registers.OptionBoard = data:BitConverter.GetBytes( from Register OptionsRegister (OPT_REG_ADDR )
            /// this.Sensordata.Registers.TempOffset(From Register 0x848)
            /// this.Sensordata.Registers.PressureOffset(from register  REG_PRESSOFFSET)
            /// this.Sensordata.Registers.FilterType(From Register REG_SETFILTER_TYPE)
            /// this.Sensordata.Registers.PressureTypeRelAbs(From Register REG_SETPRESSTYPE_REABS)
            /// this.Sensordata.Registers.CondensateHeaterOnOff (From Register REG_SETHEATER_ONOFF)
            /// </summary>
            public SSensorSettings getSensorSettings()
        {
            // This reads 36 registers from 0x7EC, which are 18 consecutive 32-bit values. Their
            // order must match the register layout exactly. The remaining fields come from
            // separate single reads.
            SSensorSettings dat = new SSensorSettings();
            ushort[] re = new ushort[128]; //definitiv zu groß (?!)
            int p = 0;

            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_GASINDEX, 36);
            dat.GasIndex = this.RdU32(re, ref p);
            dat.GasSubType = this.RdU32(re, ref p);
            dat.UnitLength = this.RdU32(re, ref p);
            dat.UnitFlow = this.RdU32(re, ref p);
            dat.UnitVel = this.RdU32(re, ref p);
            dat.UnitCons = this.RdU32(re, ref p);
            dat.UnitTemp = this.RdU32(re, ref p);
            dat.UnitPres = this.RdU32(re, ref p);
            dat.Diameter = this.RdFloat(re, ref p);
            dat.RefTemp = this.RdFloat(re, ref p);
            dat.RefPressure = this.RdFloat(re, ref p);
            dat.SysPressure = this.RdFloat(re, ref p);
            dat.ZeroPnt = this.RdFloat(re, ref p);
            dat.ZeroPointSet = this.RdU32(re, ref p);
            dat.LP_RC = this.RdFloat(re, ref p);
            dat.AVTime = this.RdU32(re, ref p);
            dat.HeatRating = this.RdFloat(re, ref p);
            dat.NextCalDate = this.ToCSharpTime(this.RdU32(re, ref p));
            dat.OptionBoard = this.getU32(VA500_ModBusDefs.MOD_ADR_OPTIONBOARD);
            dat.TempOffset = this.getFloat(VA500_ModBusDefs.MOD_ADR_TEMPOFFSET);
            dat.PressureOffsetUser = this.getFloat(VA500_ModBusDefs.MOD_ADR_PRESSUREOFFSET_USER);
            dat.FilterType = this.getU32(VA500_ModBusDefs.MOD_ADR_FilterType);
            dat.PressureTypeRelAbs = this.getU32(VA500_ModBusDefs.MOD_ADR_PressTypeRelAbs) != 0;
            dat.CondensateHeaterOnOff = this.getU32(VA500_ModBusDefs.MOD_ADR_CondensateHeater) != 0;
            return (dat);
        }
        #endregion
        #region 4_20mA
        /// <summary>
        /// get4_20mASettings
        /// liefert die aktuelle Einstellung der 4-20mA-Signale
        /// this.Sensordata.Registers.CH1.value = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.CH1.Unit = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.CH1.ManRange = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.CH1.Scale_4mA = data:BitConverter.GetBytes( of float
        /// this.Sensordata.Registers.CH1.Scale_20mA = data:BitConverter.GetBytes( of float
        /// this.Sensordata.Registers.CH2.value = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.CH2.Unit = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.CH2.ManRange = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.CH2.Scale_4mA = data:BitConverter.GetBytes( of float
        /// this.Sensordata.Registers.CH2.Scale_20mA = data:BitConverter.GetBytes( of float
        /// this.Sensordata.Registers.IError = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.nCh = data:BitConverter.GetBytes( of UInt32
        /// </summary>
        public mA4_20 get4_20mASettings()
        {
            mA4_20 dat = new mA4_20();
            ushort[] re = new ushort[128]; //definitiv zu groß
            int p = 0;

            // This reads 12 values of 2 registers: five per channel, then IError and nCh.
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_AnalogValInd0, 24);
            dat.CH1.value = RdU32(re, ref p);
            dat.CH1.Unit = RdU32(re, ref p);
            dat.CH1.ManRange = RdU32(re, ref p);
            dat.CH1.Scale_4mA = RdFloat(re, ref p);
            dat.CH1.Scale_20mA = RdFloat(re, ref p);
            dat.CH2.value = RdU32(re, ref p);
            dat.CH2.Unit = RdU32(re, ref p);
            dat.CH2.ManRange = RdU32(re, ref p);
            dat.CH2.Scale_4mA = RdFloat(re, ref p);
            dat.CH2.Scale_20mA = RdFloat(re, ref p);
            dat.IError = RdU32(re, ref p);
            dat.nCh = RdU32(re, ref p);
            return (dat);
        }
        /// <summary>
        /// set4_20mASettings
        /// Setzt die entsprechenden 4-20mA Ausgangsparameter im Instrument
        /// Es sind alle Parameter für beide 4-20mA-Ausgangssignale zusammengefasst
        /// </summary>
        public void set4_20mASettings(mA4_20 Data)
        {
            int p = 0;
            // This writes 22 registers, which is everything up to IError. nCh is read back by
            // get4_20mASettings but not written here.
            ushort[] re = new ushort[22];

            WrU32(ref re, ref p, Data.CH1.value);
            WrU32(ref re, ref p, Data.CH1.Unit);
            WrU32(ref re, ref p, Data.CH1.ManRange);
            WrFloat(ref re, ref p, Data.CH1.Scale_4mA);
            WrFloat(ref re, ref p, Data.CH1.Scale_20mA);
            WrU32(ref re, ref p, Data.CH2.value);
            WrU32(ref re, ref p, Data.CH2.Unit);
            WrU32(ref re, ref p, Data.CH2.ManRange);
            WrFloat(ref re, ref p, Data.CH2.Scale_4mA);
            WrFloat(ref re, ref p, Data.CH2.Scale_20mA);
            WrU32(ref re, ref p, Data.IError);

            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_AnalogValInd0, re);
        }

        /// <summary>
        /// Set4_20mA_I
        /// Spezifiziert den aktuellen Stromhunt des Ausgangs (ist vom Registersatz nicht unterscheidbar
        /// welcher der Ausgänge eingestell ist, also nur eine Referenz auf den Ausgang!
        /// </summary>
        public void Set4_20mA_I(float Value)
        {
            this.setFloat(VA500_ModBusDefs.MOD_ADR_SET4_20_I, Value);
        }

        /// <summary>
        /// Set4_20mA_PWM
        /// Spezifiziert den aktuellen PWM-Wert des Ausgangs -> Umrechnung im Gerät in den entsrechenden Stromwert (s.o.)
        /// </summary>
        public void Set4_20mA_PWM(uint Value)
        {
            // The uint is written through setFloat, so it is converted to float first. Values
            // above 2^24 lose precision.
            this.setFloat(VA500_ModBusDefs.MOD_ADR_SET4_20_PWM, Value);
        }

        public void set4_20mA_CalSetPointLower(float value)
        {
            try
            {
                this.setFloat(VA500_ModBusDefs.MOD_ADR_4_20SetPointLower, value);
            }
            catch
            {

            }
        }

        public void set4_20mA_CalSetPointUpper(float value)
        {
            try
            {
                this.setFloat(VA500_ModBusDefs.MOD_ADR_4_20SetPointUpper, value);

            }
            catch
            {

            }
        }
        /// <summary>
        /// If the read fails, the nominal 4 mA is returned instead of an error. The upper getter
        /// falls back to 20 mA the same way.
        /// </summary>
        public float Get4_20mA_CalSetPointLower()
        {
            try
            {
                return (this.getFloat(VA500_ModBusDefs.MOD_ADR_4_20SetPointLower));
            }
            catch
            {
                return (4.0f);
            }
        }

        public float Get4_20mA_CalSetPointUpper()
        {
            try
            {
                return (this.getFloat(VA500_ModBusDefs.MOD_ADR_4_20SetPointUpper));
            }
            catch
            {
                return (20.0f);
            }
        }
        /// <summary>
        /// Set4_20mA_CalValue
        /// Ist für die Kalibrierung der beiden 4-20mA-Ausgänge vorgesehen!
        /// </summary>
        public void Set4_20mA_CalValue(uint Ch, float lower, float upper)
        {
            // The channel sits in the first register, followed by the lower and upper calibration
            // floats, for 5 registers.
            int p = 0;
            ushort[] re = new ushort[5];

            re[0] = (ushort)Ch;
            p = 1;
            WrFloat(ref re, ref p, lower);
            WrFloat(ref re, ref p, upper);
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_SET4_20CalVal, re);

        }

        public S4_20mACal Get4_20mA_CalValue(uint Ch)
        {
            int p = 0;
            S4_20mACal dat = new S4_20mACal();

            // Channel values above 1 read the second pair of floats, 4 registers further on.
            // Channels 0 and 1 both read the first pair.
            ushort addr = VA500_ModBusDefs.MOD_ADR_SET4_20CalVal;
            // Any Ch of 2 or above selects the second output.
            if (Ch > 1)
            {
                addr += 4;
            }
            ushort[] re = new ushort[5];
            re = this.ReadHoldingRegisters(addr, 4);
            dat.Cal4mA = RdFloat(re, ref p);
            dat.Cal20mA = RdFloat(re, ref p);

            return (dat);
        }
        #endregion

        #region Relaissettings
                           /// <summary>
                           /// ToggleRelais
                           /// schaltet bei jedem Aufruf die Relais entsprechend ihrem Ausgangszustand um
                           /// </summary>
                           public void ToggleRelais()
        {
            // The written value is ignored. Each write toggles the relays.
            this.setU32(VA500_ModBusDefs.MOD_ADR_TOGGLERELAIS, 0);
        }
        /// <summary>
        /// getRelaisSettings
        /// liefert die aktuelle Einstellung der Relais im Instrument
        /// this.Sensordata.Registers.RelayMode = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.UnitPuls = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.PulsValue = data:BitConverter.GetBytes( of float
        /// this.Sensordata.Registers.PlsPol = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.UnitAlarm = data:BitConverter.GetBytes( of UInt32
        /// this.Sensordata.Registers.AlmValue = data:BitConverter.GetBytes( of float
        /// this.Sensordata.Registers.Hyst = data:BitConverter.GetBytes( of float
        /// this.Sensordata.Registers.Lim = data:BitConverter.GetBytes( of UInt32
        /// ACHTUNG:Je nach Option stehen bis zu 4 Relais im Instrument zur Verfügung!
        /// </summary>
        public SRelaisSettings getRelaisSettings()
        {
            SRelaisSettings dat = new SRelaisSettings();
            ushort[] re = new ushort[128];  //Definitv zu groß
            int p = 0;

            // This reads 8 values of 2 registers. setRelaisSettings writes them back in the same
            // order.
            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_RelaisSetting, 16);
            dat.RelayMode = this.RdU32(re, ref p);
            dat.UnitPuls = this.RdU32(re, ref p);
            dat.PulsValue = this.RdFloat(re, ref p);
            dat.PlsPol = this.RdU32(re, ref p);
            dat.UnitAlarm = this.RdU32(re, ref p);
            dat.AlmValue = this.RdFloat(re, ref p);
            dat.Hyst = this.RdFloat(re, ref p);
            dat.Lim = this.RdU32(re, ref p);
            return (dat);
        }
        /// <summary>
        /// setRelaisSettings
        /// Setzt die entsprechenden Parameter der im Instrument verfügbaren Relais
        /// </summary>
        public void setRelaisSettings(SRelaisSettings Data)
        {
            int p = 0;
            ushort[] re = new ushort[16];

            WrU32(ref re, ref p, Data.RelayMode);
            WrU32(ref re, ref p, Data.UnitPuls);
            WrFloat(ref re, ref p, Data.PulsValue);
            WrU32(ref re, ref p, Data.PlsPol);
            WrU32(ref re, ref p, Data.UnitAlarm);
            WrFloat(ref re, ref p, Data.AlmValue);
            WrFloat(ref re, ref p, Data.Hyst);
            WrU32(ref re, ref p, Data.Lim);
            this.WriteMultipleRegisters(VA500_ModBusDefs.MOD_ADR_RelaisSetting, re);
        }

        /// <summary>
        /// getKeyPadValues
        /// Tasterabfrage für nicht durch Nutzer aufrufbares Testmenü
        /// </summary>
        /// <returns></returns>
        public KeyPadValues getKeyPadValues()
        {
            // Each 32-bit value is cut to its low 16 bits.
            int p = 0;
            KeyPadValues dat = new KeyPadValues();
            ushort[] re = new ushort[3 * 2 + 2];

            re = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_KEYPAD, 8);
            dat.LedRawLeft = (ushort)RdU32(re, ref p);
            dat.LedRawRight = (ushort)RdU32(re, ref p);
            dat.LedDifLeft = (ushort)RdU32(re, ref p);
            dat.LedDifRight = (ushort)RdU32(re, ref p);
            return (dat);
        }
        /// <summary>
        /// setKeyPadCalValues
        /// Lösung der Schwellwerte per Halbautomatik. Spricht per Schrittmotor das
        /// Scanrad an und bestimmt somit anhand der Tastencodes die notwendigen Schwellwerte
        /// für das Tastwerkfeld.
        /// </summary>
        public void setKeyPadCalValues(uint Keys)
        {
            this.setU32(VA500_ModBusDefs.MOD_ADR_KEYPADSET, Keys);
        }
        /// <summary>
        /// getKeyPadCalValues
        /// liefert den aktuellen Wert der Schwellwerte zur internen Auswertung für das Tastfeld
        /// </summary>
        public uint getKeyPadCalValues()
        {
            return (this.getU32(VA500_ModBusDefs.MOD_ADR_KEYPADSET));
        }
        #endregion

        #region Debug
        public string getDebug()
        {
            // This reads 120 registers in one request and returns them as text.
            ushort[] data = this.ReadHoldingRegisters(VA500_ModBusDefs.MOD_ADR_DEBUG, 120);
            return (MBDataToString(data));
        }
        #endregion

        /// <summary>
        /// This sleeps before the first check, so every call costs at least one second. It returns
        /// after at most timeout seconds whether or not the device is still busy, and it never
        /// throws on a timeout.
        /// </summary>
        private void WaitWhileBusy (uint timeout)
        {
            while (timeout > 0)
            {
                timeout--;
                System.Threading.Thread.Sleep(1000);
                if (getBusyState() == false)
                    break;
            }
        }

    }
}
