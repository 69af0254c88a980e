/*
 * Defines the sensor error bits and reduces a status word that may carry several of them to one
 * error. getSensorStat masks the word with each SensorStat value in a fixed order and returns the
 * first bit it finds set.
 */
using FA450_ModBusLib;

namespace FA450Config.Data
{
    /// <summary>
    /// Apart from ERR_NOERROR, each value is a single bit, so one status word can hold several
    /// errors at once.
    /// </summary>
    public enum SensorStat
    {
        ERR_NOERROR = 0,
        ERR_NOT_CALIBRATED = 0x01,
        ERR_LOW_VOLTAGE = 0x02,
        ERR_INTERNAL = 0x04,
        ERR_HUM = 0x08,
        ERR_HUM_RANGE = 0x10,
        ERR_TEMP = 0x20,
        ERR_TEMP_RANGE = 0x40,
        ERR_NextCalElapsed = 0x80
    };

    public static class SSensorState
    {
        /// <summary>
        /// Reduces the status bits to one error by fixed priority. 0x20 and 0x40 are tested before
        /// 0x10, so with both 0x10 and 0x20 set the result is ERR_TEMP. Bits above 0x80 alone yield
        /// ERR_NOERROR.
        /// </summary>
        public static SensorStat getSensorStat(uint stat)
        {
            if (stat == 0)
            {
                return SensorStat.ERR_NOERROR;
            }
            // This bit is tested first, so a status of 0x03 gives ERR_NOT_CALIBRATED, not
            // ERR_LOW_VOLTAGE.
            if ((stat & (uint)SensorStat.ERR_NOT_CALIBRATED) > 0)
            {
                return SensorStat.ERR_NOT_CALIBRATED;
            }
            if ((stat & (uint)SensorStat.ERR_LOW_VOLTAGE) > 0)
            {
                return SensorStat.ERR_LOW_VOLTAGE;
            }
            if ((stat & (uint)SensorStat.ERR_INTERNAL) > 0)
            {
                return SensorStat.ERR_INTERNAL;
            }
            if ((stat & (uint)SensorStat.ERR_HUM) > 0)
            {
                return SensorStat.ERR_HUM;
            }
            if ((stat & (uint)SensorStat.ERR_TEMP) > 0)
            {
                return SensorStat.ERR_TEMP;
            }
            if ((stat & (uint)SensorStat.ERR_TEMP_RANGE) > 0)
            {
                return SensorStat.ERR_TEMP_RANGE;
            }
            if ((stat & (uint)SensorStat.ERR_HUM_RANGE) > 0)
            {
                return SensorStat.ERR_HUM_RANGE;
            }
            // This bit is tested last, so 0x80 alone gives ERR_NextCalElapsed, while 0x81 gives
            // ERR_NOT_CALIBRATED.
            if ((stat & (uint)SensorStat.ERR_NextCalElapsed) > 0)
            {
                return SensorStat.ERR_NextCalElapsed;
            }
            return SensorStat.ERR_NOERROR;
        }
    }
}
