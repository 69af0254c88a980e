using System;
using VA500_ModbusLib;

namespace ModbusLib
{
    /// <summary>
    /// Evrato serial and material number of a sensor: the OEM serial and the part number registers.
    /// </summary>
    public class ModbusEvrato
    {
        private CS_Modbus _mb;

        public ModbusEvrato(CS_Modbus mb)
        {
            _mb = mb;
        }

        public uint GetSerialEvrato()
        {
            return (_mb.getU32(VA500_ModBusDefs.MOD_ADR_RD_SERIAL_OEM));
        }

        public void SetSerialEvrato(uint serial)
        {
            _mb.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_WR_SERIAL_OEM, serial);
        }

        /// <summary>
        /// Eight digits with leading zeros, as getPartNum shows it.
        /// </summary>
        public string GetMaterialNumber()
        {
            return (_mb.getU32(VA500_ModBusDefs.MOD_ADR_PARTNUM).ToString("D8"));
        }

        public void SetMaterialNumber(string materialNo)
        {
            _mb.writeSecureRegister(VA500_ModBusDefs.MOD_ADR_PARTNUM_WR, Convert.ToUInt32(materialNo));
        }
    }
}
