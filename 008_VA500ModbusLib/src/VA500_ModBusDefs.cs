using System;


namespace VA500_ModbusLib
{
    /// <summary>
    /// Holds only constants: Modbus register addresses and the bit values of the error register.
    /// Many settings have a read address in a low range and a separate write address in the 60000
    /// range, so a value read from one address is written back through the other.
    /// </summary>
    public class VA500_ModBusDefs
    {

        //================================
        // Error codes for Error register
        //================================
        public const int ERR_NONE = 0x0000;
        public const int ERR_DEVICE_NOT_CALIBRATED = 0x0001;
        public const int ERR_LOW_VOLTAGE = 0x0002;
        public const int ERR_TEMP_SENS = 0x0004;
        public const int ERR_HEAT_SENS = 0x0008;
        public const int ERR_INTERNAL = 0x0010;          //EEPROM Read, Write Error
        public const int ERR_HEATER_NOT_CAL = 0x0020;
        public const int ERR_TEMP_NOT_CAL = 0x0040;
        public const int ERR_TEMP_OUT_OF_RANGE = 0x0080;  //try next calibration curve
        /// <summary>
        /// DIRECTION and CALZEROPNT have no ERR_ prefix but are still single bits in the same mask.
        /// A check such as code != ERR_NONE therefore also fires when only one of these two bits is
        /// set.
        /// </summary>
        public const int DIRECTION = 0x0100;
        public const int ERR_LOW_VOLT_4_20mA = 0x0200;
        public const int ERR_NEXT_CALDATE_ELAPSED = 0x0400;

        // new 14/01/2014
        public const int ERR_DIR_CALIBRATION = 0x0800;   //Calibration of direction sensor required
        public const int ERR_CONDITIONING = 0x1000;
        public const int CALZEROPNT = 0x2000;
        public const int ERR_PRESSURE = 0x4000;
        /// <summary>
        /// 0x8000 is the top bit of a 16-bit register. Storing the code in a signed 16-bit type
        /// makes this flag negative, so keep the code in an int or ushort before masking.
        /// </summary>
        public const int ERR_DELTAPRESS = 0x8000;




        //================================
        // Busy
        //================================
        public const int ERR_BUSY = 0x10000;            //Mainboard is busy --> further commands will be rejected


        //================================

        /// <summary>
        /// Defines the <see cref="MB_RTU_WRITE_TO" />
        /// </summary>
        public const int MB_RTU_WRITE_TO = 500;

        /// <summary>
        /// Defines the <see cref="MB_RTU_READ_TO" />
        /// </summary>
        public const int MB_RTU_READ_TO = 500;

        //===========================================================
        // String Parameter
        //===========================================================
        public const ushort MOD_ADR_CAL_DATE = 10;
        /// <summary>
        /// This is the write address that pairs with MOD_ADR_CAL_DATE. The read and write addresses
        /// differ, so the write cannot be checked by reading back the same address.
        /// </summary>
        public const ushort MOD_ADR_CAL_DATE_WR = 60020;
        public const ushort MOD_ADR_RTCOUNT = 14;
        // add 14/01/2014
        public const ushort MOD_ADR_BRANDNAME = 22;
        public const ushort MOD_ADR_BRANDNAME_WR = 60528;
        public const ushort MOD_ADR_GET_LockState = 26;
        // add 14/01/2014
        public const ushort MOD_ADR_COMPANYNAME = 32;

        public const ushort MOD_ADR_SWOPTIONS = 40;
        public const ushort MOD_ADR_ExtSensorSerial = 42;
        public const ushort MOD_ADR_ExtSensorSwV = 44;
        public const ushort MOD_ADR_ExtSensorHwV = 46;

        public const ushort MOD_ADR_RD_SHAFTLENGTH = 48;
        public const ushort MOD_ADR_RD_THREADTYPE = 50;
        public const ushort MOD_ADR_RD_SERIAL_OEM = 52;

        /// <summary>
        /// The write addresses step by 4 (60096, 60100, 60104), while the matching read addresses
        /// step by 2 (48, 50, 52). The write block is twice as wide per item.
        /// </summary>
        public const ushort MOD_ADR_WR_SHAFTLENGTH = 60096;
        public const ushort MOD_ADR_WR_THREADTYPE = 60100;
        public const ushort MOD_ADR_WR_SERIAL_OEM = 60104;

        public const ushort MOD_ADR_PRODUCTION_CODE_WR = 60012;
        public const ushort MOD_ADR_PRODUCTION_DATE = 8;
        public const ushort MOD_ADR_PRODUCTION_DATE_WR = 60016;
        public const ushort MOD_ADR_PARTNUM = 12;
        public const ushort MOD_ADR_PARTNUM_WR = 60024;
        public const ushort MOD_ADR_VARIANT = 30;
        public const ushort MOD_ADR_VARIANT_WR = 60044;


        public const ushort MOD_ADR_OPTIONBOARD = 28;
        public const ushort MOD_ADR_OPTIONBOARD_HWV_ = 36;

        public const ushort MOD_ADR_OPTIONBOARD_HWV_WR = 60048;

        //===========================================================
        public const ushort MOD_ADR_WR_SPECIFIC_VAL_1 = 60080;

        //===========================================================
        // PRG_PROCESSDATA_INPUT Parameter Flow Current Values
        //===========================================================
        public const ushort MOD_ADR_Flow = 1000;                    //Flow Real
        /// <summary>
        /// Total consumption is split across two addresses. ConsumptionUP holds the high part and
        /// ConsumptionLO holds the fractional digits. Both must be read and combined to get the
        /// full value.
        /// </summary>
        public const ushort MOD_ADR_ConsumptionUP = 1002;           //Total Consumption
        public const ushort MOD_ADR_ConsumptionLO = 1004;           //Total Consumption, Low Significance Digit x.1 kWh --> x.9999999 kWh
        public const ushort MOD_ADR_VELOCITY = 1006;                //Flow Velocity
        public const ushort MOD_ADR_TEMP = 1008;                    //Flow Temperature
        public const ushort MOD_ADR_PCBTEMP = 1010;                 //PCB Temperature
        public const ushort MOD_ADR_SupplyVoltage = 1012;           //Supply Voltage
        public const ushort MOD_ADR_MAXSPEED = 1014;                //Maximum Velocity
        public const ushort MOD_ADR_MAXFLOW = 1016;                 //Maximum Flow
        public const ushort MOD_ADR_ERRORCODE = 1018;               //Actual Error Code
        public const ushort MOD_ADR_FlowMin = 1020;                 //Minimum Flow
        public const ushort MOD_ADR_FlowMax = 1022;                 //Maximum Flow
        public const ushort MOD_ADR_FlowAV = 1024;                  //Average Flow
        public const ushort MOD_ADR_ConsumptionAV = 1026;           //Average Total Consumption
        public const ushort MOD_ADR_TEMPMin = 1028;                 //Minimum Temperature
        public const ushort MOD_ADR_TEMPMax = 1030;                 //Maximum Temperature
        public const ushort MOD_ADR_TEMPAV = 1032;                  //Average Temperature
        public const ushort MOD_ADR_VELOCITYMin = 1034;             //Minimum Velocity
        public const ushort MOD_ADR_VELOCITYMax = 1036;             //Maximum Velocity
        public const ushort MOD_ADR_VELOCITYAV = 1038;              //Average Velocity
        /// <summary>
        /// This is a pulse count that must be scaled by the factor registers named in this comment.
        /// </summary>
        public const ushort MOD_ADR_GLOBALPULSES = 1040;            //Continuous Pulse Counter 3 digits (•factor MB_ADR_FCA100 ,MB_ADR_FCA10k)
        public const ushort MOD_ADR_PRESSURE = 1042;                //O2 Pressure
        public const ushort MOD_ADR_PRESSUREMIN = 1044;             //O2 Pressure Minimum
        public const ushort MOD_ADR_PRESSUREMAX = 1046;             //O2 Pressure Maximum  
        /// <summary>
        /// Addresses 1048 to 1054 are not defined here.
        /// </summary>
        public const ushort MOD_ADR_DELTAPRESSURE = 1056;           //Delta Pressure
        public const ushort MOD_ADR_CONDENSATEHTR = 1058;           //Condensate Heater      


        /// <summary>
        /// This is the logger's copy of total consumption, at 10002/10004. It mirrors the 1002/1004
        /// pair at an address 9000 higher.
        /// </summary>
        public const ushort MOD_ADR_ConsumptionLUP = 10002;         //Total Consumption: Logger
        public const ushort MOD_ADR_ConsumptionLLO = 10004;         //Total Consumption: Logger

        //===========================================================
        // DEBUG Output
        //===========================================================
        public const ushort MOD_ADR_TEMP_RAW = 62000;               //Raw Temperature
        public const ushort MOD_ADR_HEATPWR = 62002;                //Heater Power
        public const ushort MOD_ADR_CTROUT = 62004;                 //Heater Control
        public const ushort MOD_ADR_IHEAT = 62006;                  //Heater Current
        public const ushort MOD_ADR_PCB = 62008;                    //Board ADC val
        public const ushort MOD_ADR_THEAT = 62012;                  //Raw heater resistor measurement    Heat Sense ADC

        public const ushort MOD_ADR_NVELOCITY = 62014;              //normalized velocity
        public const ushort MOD_ADR_NFlow = 62016;                  //normalized flow


        public const ushort MOD_ADR_Display = 62018;                // Display Test
        public const ushort MOD_ADR_Touch = 62020;                  // Touch Input Test
        public const ushort MOD_ADR_KEYPAD = 62022;                 // Keypad Test


        public const ushort MOD_ADR_DIRECTION = 62030;              //Actual Flow Direction

        public const ushort MOD_ADR_DIRECTIONVALUE = 62032;         //Flow Direction Raw Value

        public const ushort MOD_ADR_MAXLIFETIMETEMP = 62034;        //Maximum Life-Time Temperature
        public const ushort MOD_ADR_MAXLIFETIMEPRE = 62036;         //Maximum Life-Time Pressure

        public const ushort MOD_ADR_SPECIFIC_VAL_1 = 62038;          // special value 1
        public const ushort MOD_ADR_SPECIFIC_VAL_2 = 62040;          // special value 2


        public const ushort MOD_ADR_FREQ = 62042;                   //Frequency
        public const ushort MOD_ADR_VELOCITY_Raw = 62044;           //Raw flow velocity
        public const ushort MOD_ADR_STRENGTH = 62046;               //total signal strength of all 4 active sensors
        public const ushort MOD_ADR_PRESS_ABSOLUT = 62048;          //Absolut pressure
        public const ushort MOD_ADR_PRESS_RELATIVE = 62050;         //Relative pressure

        public const ushort MOD_ADR_MINLIFETIME_dP = 62052;         //Lifetime minimum delta pressure
        public const ushort MOD_ADR_MAXLIFETIME_dP = 62054;         //Lifetime maximum delta pressure

        //===========================================================
        // PRG_PROCESSDATA_OUTPUT Parameter
        //===========================================================
        public const ushort MOD_ADR_MODBUS_SETTING = 2000;
        public const ushort MOD_ADR_ROTATELCD = 2006;               //Rotate LCD
        public const ushort MOD_ADR_BackLight_SET = 2007;           //Backlight Set
        public const ushort MOD_ADR_LANGUAGE = 2008;                //language  
        /// <summary>
        /// The value written here is 0 for inlet and 1 for outlet.
        /// </summary>
        public const ushort MOD_ADR_LOCATION = 2020;                //Connection location: 0=inlet, 1=outlet
        public const ushort MOD_ADR_GASINDEX = 2028;                //Medium Type
        public const ushort MOD_ADR_GASSUBTYPE = 2030;              //Medium SubType
        public const ushort MOD_ADR_UnitLength = 2032;              //Length Unit: Meters, Feet
        public const ushort MOD_ADR_UnitFlow = 2034;                //Flow Unit          
        public const ushort MOD_ADR_UnitVelocity = 2036;            //Velocity Unit
        public const ushort MOD_ADR_UnitConsump = 2038;             //Consumption Unit

        public const ushort MOD_ADR_UnitTemp = 2040;                //Temperature Unit
        public const ushort MOD_ADR_UnitPres = 2042;                //Pressure Unit

        public const ushort MOD_ADR_Diameter = 2044;                //Pipe Diameter
        public const ushort MOD_ADR_RefTemp = 2046;                 //Reference Temperature
        public const ushort MOD_ADR_RefPres = 2048;                 //Reference Pressure
        public const ushort MOD_ADR_SYSPRES = 2050;                 //After Compressor
        public const ushort MOD_ADR_ZerPnt = 2052;                  //Flow Zero-Point Value
        public const ushort MOD_ADR_ZEROPNTSET = 2054;              //Flow Zero-Point setting


        public const ushort MOD_ADR_LP_RC = 2056;                   //Low Pass Filter value
        public const ushort MOD_ADR_AVTime = 2058;                  //Averaging Time
        public const ushort MOD_ADR_Flammable = 2060;               //Not Flammable / ---

        public const ushort MOD_ADR_NextCalDate = 2062;
        public const ushort MOD_ADR_NextCalRunCnt = 2064;

        public const ushort MOD_ADR_FilterType = 2066;

        /// <summary>
        /// The value is 1 for absolute pressure and 0 for relative pressure, matching the sensor
        /// type at MOD_ADR_MEDIUM_PRES_TYP.
        /// </summary>
        public const ushort MOD_ADR_PressTypeRelAbs = 2068;         // 1 = absolute pressure, 0 = relative pressure

        public const ushort MOD_ADR_CondensateHeater = 2070;        // Condensate heater set value

        public const ushort MOD_ADR_Unused6 = 2072;                 //Not used: LCD Message display time 
        public const ushort MOD_ADR_Unused7 = 2074;                 //Not used: Flow Display UPDATE time
        public const ushort MOD_ADR_Unused8 = 2076;                 //Not used: Free
        public const ushort MOD_ADR_Unused9 = 2078;                 //Not used: Free


        /// <summary>
        /// The settings after this jump to 2112. Addresses 2082 to 2111 are not named here.
        /// </summary>
        public const ushort MOD_ADR_RelaisSetting = 2080;           //Relais Setting

        /// <summary>
        /// Only the first address is defined. The analog settings occupy 2200 to 2219, so other
        /// indexes must be reached by offset from this address.
        /// </summary>
        public const ushort MOD_ADR_AnalogValInd0 = 2200;           //Adr 2200-2219: Analog Setting index 0 

        /// <summary>
        /// This address is higher than the 2112 to 2126 entries that follow, so the constants are
        /// not in address order.
        /// </summary>
        public const ushort MOD_ADR_GASNAMES = 2500;

        /// <summary>
        /// These addresses trigger actions, such as a factory default, a consumption preset or a
        /// reset of min/max, rather than holding values.
        /// </summary>
        public const ushort MOD_ADR_FACTORYDEFAULT = 2112;
        public const ushort MOD_ADR_CONSUMPTIONSet = 2114;
        public const ushort MOD_ADR_RESET_MIN_MAX = 2116;           //RESET MIN MAX
        public const ushort MOD_ADR_RESET_AV = 2118;                //AVERAGE RESTART
        public const ushort MOD_ADR_TEMPOFFSET = 2120;              //TEMP OFFSET
        public const ushort MOD_ADR_REMOTE_CONNECTION_MODE = 2122;  //Running Mode: Remote connection mode
        public const ushort MOD_ADR_PRESSUREOFFSET_USER = 2124;     // Pressure Offset Value (user)
        /// <summary>
        /// This is the low part of the consumption preset. It pairs with MOD_ADR_CONSUMPTIONSet at
        /// 2114.
        /// </summary>
        public const ushort MOD_ADR_CONSUMPTIONSetL = 2126;         // Set Consumption (Low)

        //===========================================================
        // Ethernet Adapter
        //===========================================================
        public const ushort MOD_ADR_ETH_DHCP = 3200;                //DHCP On/OFF
        /// <summary>
        /// The MAC address is read as two parts at 3202/3204. It is written through the separate
        /// addresses 60052/60056.
        /// </summary>
        public const ushort MOD_ADR_ETH_Mac_0 = 3202;               //Mac Address High
        public const ushort MOD_ADR_ETH_Mac_1 = 3204;               //Mac Address Low

        public const ushort MOD_ADR_ETH_Mac_0_wr = 60052;
        public const ushort MOD_ADR_ETH_Mac_1_wr = 60056;


        public const ushort MOD_ADR_ETH_IP = 3206;                  //IP Address
        public const ushort MOD_ADR_ETH_Mask = 3208;                //Network Mask
        public const ushort MOD_ADR_ETH_Gateway = 3210;             //Gateway Address
        public const ushort MOD_ADR_ETH_Dns = 3212;                 //DNS Address
        public const ushort MOD_ADR_ETH_HostName = 3214;            //Host Name
        public const ushort MOD_ADR_ETH_MBTCPUI = 3222;             //Modbus TCP/IP Unit Identifier
        public const ushort MOD_ADR_ETH_MBTCPPort = 3224;           //Port Modbus TCP/IP
        public const ushort MOD_ADR_ETH_MBTCORDER = 3226;           //Modbus TCP Word ordering
        public const ushort MOD_ADR_ETH_MBTCPTOUT = 3228;           //Modbus TCP/IP Timeout

        public const ushort MOD_ADR_PROFI_DAT = 3400;               //Profinet Station name
        public const ushort MOD_ADR_PROFI_VAL = 3402;               //Profinet Parameter values

        /// <summary>
        /// The acknowledgement for this erase comes about a minute after the request. Any read that
        /// waits for the acknowledgement needs a timeout far longer than MB_RTU_READ_TO.
        /// </summary>
        public const ushort MOD_ADR_ERASEExtFLASH = 3498;           //Erase External FLASH - this procedure takes about 1 minute before the ACK is sent
        public const ushort MOD_ADR_WriteExtFLASH = 3500;           //Write External FLASH

        /// <summary>
        /// MOD_ADR_MBUS_DAT and MOD_ADR_MBUS_ADDR share address 3000. MOD_ADR_MBUS_VAL and
        /// MOD_ADR_MBUS_N_VALUES share address 3012. Each pair is two names for the same register.
        /// </summary>
        public const ushort MOD_ADR_MBUS_DAT = 3000;                //M-Bus Address, Medium
        public const ushort MOD_ADR_MBUS_VAL = 3012;                //number of M-Bus values

        public const ushort MOD_ADR_MBUS_ADDR = 3000;               //M-Bus primary address
        public const ushort MOD_ADR_MBUS_ID1 = 3002;                //ID1
        public const ushort MOD_ADR_MBUS_MEDIUM = 3004;             //Medium
        public const ushort MOD_ADR_MBUS_BR = 3006;                 //Baud Rate
        public const ushort MOD_ADR_MBUS_MFC = 3008;                //Manufacturer Code
        public const ushort MOD_ADR_MBUS_N_VALUES = 3012;           //Number of M-Bus Values
        /// <summary>
        /// Up to four 16-bit values follow this address.
        /// </summary>
        public const ushort MOD_ADR_MBUS_VALUES = 3014;             //Currently up to 4 values (in 16-bit format) are supported.

        public const ushort MOD_ADR_MEDIUM_PRES_SERIAL = 5000;      //Medium Pressure sensor serial number               
        public const ushort MOD_ADR_MEDIUM_PRES_MIN = 5002;         //Medium Pressure sensor measuring range, min
        public const ushort MOD_ADR_MEDIUM_PRES_MAX = 5004;         //Medium Pressure sensor measuring range, max
        /// <summary>
        /// The value is 0 for relative pressure and 1 for absolute pressure.
        /// </summary>
        public const ushort MOD_ADR_MEDIUM_PRES_TYP = 5006;         //Medium Pressure sensor type: 0=Relative pressure, 1=Absolute pressure

        //===========================================================
        // ExtSensor: Same Info as Mainboard Serial and HW Vers
        //===========================================================
        public const ushort MOD_ADR_EXTSENSSERIAL = 60088;          //ExternalSensor Serial
        public const ushort MOD_ADR_EXTSENSHWV = 60092;             //ExternalSensor Hardware Version
        //===========================================================                    
        public const ushort MOD_ADR_RUNTIME = 60028;                //Runtime in Sec
        public const ushort MOD_ADR_CALAMBIENT = 60500;             //Get Calibration Ambient Pressure
        public const ushort MOD_ADR_CALHEATER = 60504;              //Get Calibration Heater Resistor

        public const ushort MOD_ADR_CTRSETTINGS = 60512;

        /// <summary>
        /// The value is 0 for not locked and 1 for locked.
        /// </summary>
        public const ushort MOD_ADR_GASLOCKSTATE = 60508;           //Get Medium Lockstate (0 = not locked, 1 =locked)


        /// <summary>
        /// The lock registers step by 4: 60516, 60520, 60524. The value is 1 for locked and 0 for
        /// unlocked.
        /// </summary>
        public const ushort MOD_ADR_DIALOCK = 60516;               //Dial Sensor locked=1 unlocked=0
        public const ushort MOD_ADR_CNTLOCK = 60520;                //Controller Dial Sensor  locked=1 unlocked=0


        public const ushort MOD_ADR_REFLOCK = 60524;                // (Dial Sensor /  Controller)  Ratio locked=1 unlocked=0


        /// <summary>
        /// A breakpoint temperature below 20 reports a good status.
        /// </summary>
        public const ushort MOD_ADR_RAMBPT = 60532;                 // (Dial Sensor /  Controller) Ambient Breakpoint  temp < 20 status is good temp is ignored 
        public const ushort MOD_ADR_RHEATPT = 60536;                // (Dial Sensor /  Controller) Heater Breakpoint temp < 20 status is good


        public const ushort MOD_ADR_K_Factor = 60540;                   //Connection K-Factor

        public const ushort MOD_ADR_StartCalLR = 60544;                   //Start Direction Run Left/Right


        //===========================================================
        // PRG_PROCESSDATA_INPUT Parameter Flow Current Values
        //===========================================================
        public const ushort MOD_ADR_CALCON = 61000;                 //Get Calibration data from curve
        /// <summary>
        /// MOD_ADR_SETCALPNT and MOD_ADR_GETSTDCALPNT both use 61022. Writing either name targets
        /// the same register.
        /// </summary>
        public const ushort MOD_ADR_SETCALPNT = 61022;              //SetActiveCalPnt
        public const ushort MOD_ADR_SETGASNAME = 61026;             //Set Gas Name
        public const ushort MOD_ADR_GAS_RS = 61028;                 //Specific Gas Constant
        public const ushort MOD_ADR_GAS_ROH = 61030;                //Specific isentropic exponent = isobaric heat (cp)/isochoric heat (cv)
        public const ushort MOD_ADR_GAS_NUSSELT = 61032;            //Dimensionless ratio - NUSSELT NUMBER
        public const ushort MOD_ADR_GAS_FAKTOR = 61034;             //Extinction coeffiecent of gas multiplied with sensor length
        public const ushort MOD_ADR_GAS_OFFSET = 61036;             //Temperature correction factor [difference of conductivity between gas and air at 0 Celsius]
        /// <summary>
        /// The value here is stored as htr * 1000 - 2000. For example, htr = 2.5 is stored as 500,
        /// and a stored 0 means htr = 2.0.
        /// </summary>
        public const ushort MOD_ADR_GAS_HeatRate = 61038;           //Heat Rate Setting = htr * 1000 - 2000
        public const ushort MOD_ADR_GAS_FCA = 61040;                //IsoType factor for this gas
        public const ushort MOD_ADR_MediumType = 61042;             //Medium Lock 

        /// <summary>
        /// The value is 0 for voltage output and 2 for current output, according to this comment.
        /// </summary>
        public const ushort MOD_ADR_SET4_20_I = 61050;              //Set 4-20mA Output: 0=U, 2=I 
        /// <summary>
        /// The output assignment is 0 to 4 in the order listed.
        /// </summary>
        public const ushort MOD_ADR_SET4_20_PWM = 61052;            //Output Assignment for Analog Signal: 0=Velocity, 1=Temperature, 2=Flow Rate, 3=Heat Output, 4=Power Consumption
        public const ushort MOD_ADR_SET4_20CalVal = 61054;          //Analog Output cal value: >=0 mV = 10mV, <0 mV = -10mV

        public const ushort MOD_ADR_TOGGLERELAIS = 61062;           //Toggle Relay Outputs

        public const ushort MOD_ADR_KEYPADSET = 61064;              // Activate Buttons for Keypad

        public const ushort MOD_ADR_ERASE_FLASH = 61066;              //Erase Internal FLASH
        public const ushort MOD_ADR_Write_FLASH = 61068;            //Write Internal FLASH

        /// <summary>
        /// This is a different register from MOD_ADR_GASLOCKSTATE (60508), despite the similar
        /// name.
        /// </summary>
        public const ushort MOD_ADR_GASLOCKSTATES = 61072;           //Break Point Control0=break poitn in sensor failed 1=ok

        /// <summary>
        /// Both this address and MOD_ADR_CAL_DIRECTION are written with a password, as the comments
        /// state.
        /// </summary>
        public const ushort MOD_ADR_PWRZP = 61074;                  // Power On + ZeroPoint Write Password

        public const ushort MOD_ADR_PRESSUREOFFSET = 61076;         // Set Pressure Offset Value
        public const ushort MOD_ADR_DIRECTION_LR = 61078;           // Running Mode: Direction Left/Right = FALSE/TRUE
        public const ushort MOD_ADR_CAL_DIRECTION = 61080;          // Writing passwort for direction sensor calibration start
        public const ushort MOD_ADR_VD5xxCaptureRawON = 61082;
        public const ushort MOD_ADR_VD5xxSampleCnt = 61084;
        public const ushort MOD_ADR_VD5xxGetRawData = 61086;
        public const ushort MOD_ADR_VENTURI_DIAMETER = 61088;
        
        public const ushort MOD_ADR_VALVE_1_ON_OFF = 61090;         // Turn On-Off for VALVE1 solenoid
        public const ushort MOD_ADR_VALVE_2_ON_OFF = 61092;         // Turn On-Off for VALVE2 solenoid
        public const ushort MOD_ADR_VALVE_3_ON_OFF = 61094;         // Turn On-Off for VALVE3 solenoid

        public const ushort MOD_ADR_CONDENSATEHEATER = 61096;       // Condensate Heater Set

        public const ushort MOD_ADR_4_20SetPointLower = 61098;       // Current 4..20mA Setpoint lower
        public const ushort MOD_ADR_4_20SetPointUpper = 61100;       // Current 4..20mA Setpoint upper

        public const ushort MOD_ADR_SPECIFIC_DATA = 61102;

        public const ushort MOD_ADR_ClearLIFETIME_DATA = 61104;

        // for Debugging
        public const ushort MOD_ADR_GETSTDCALPNT = 61022;           //Activate                                                        
        public const ushort MOD_ADR_GETEXTCALPNT = 61024;           //Activate Ext


        //===========================================================
        // Debug Functions
        //===========================================================
        public const ushort MOD_ADR_DEBUG = 64004;
        public const ushort MOD_ADR_FACTORYMODE = 64444;
        public const ushort MOD_ADR_STARTCAL = 64456;            //Start Calibration
        public const ushort MOD_ADR_COPYCURVE = 64460;           //Copy Curve
        public const ushort MOD_ADR_DELETECURVE = 64464;         //Delete Curve
        public const ushort MOD_ADR_SAVEDEFSET = 64468;          //Save Defaults
        public const ushort MOD_ADR_DIAMETER_INTERNAL = 64472;  //Activate Internal Flow Sense Resistance
        public const ushort MOD_ADR_CLEAR_EEPROM = 64476;       //Clear EEPROM
                                                                //===========================================================
                                                                // CodeSignature
                                                                //===========================================================
        public const ushort MOD_ADR_CODESIGNATURE = 65000;          // 98 df c3 cc = Meas Core

        public const ushort MOD_ADR_PASSWORD = 60060;               //Write Password - not intended for show                 

        public const ushort MOD_ADR_SetSWOptions = 60064;

        public const ushort MOD_ADR_ActivateSWOption = 60068;

        public const ushort MOD_ADR_CONDITIONINGTIME = 64480;   // Conditioning Time


        /// <summary>
        /// These are given in hex. 0x043e is 1086 and 0x0444 is 1092, which places them in the
        /// process-value range after MOD_ADR_CONDENSATEHTR (1058).
        /// </summary>
        public const ushort MOD_ADR_TEST_VALUE_8 = 0x043e;
        public const ushort MOD_ADR_RAW_VALUE = 0x0444;
    }

}
