// Stand-in for the NModbus library (not served here): message and register types that VA500Config uses.
using System;
using System.Collections.ObjectModel;

namespace NModbus
{
    public interface IModbusMessage
    {
        byte FunctionCode { get; set; }
        byte SlaveAddress { get; set; }
        /// <summary>Function code followed by the data.</summary>
        byte[] ProtocolDataUnit { get; }
        /// <summary>Fills the message from a received frame (slave address first, no CRC).</summary>
        void Initialize(byte[] frame);
    }

    /// <summary>
    /// The slave answered with a Modbus exception.
    /// </summary>
    public class SlaveException : InvalidOperationException
    {
        public SlaveException(byte functionCode, byte exceptionCode)
            : base(string.Format("Function code {0}: slave exception {1}", functionCode, exceptionCode))
        {
        }
    }
}

namespace NModbus.Data
{
    /// <summary>
    /// Registers in network order. From bytes, two bytes make a register, first byte high; an odd
    /// last byte goes to the high half of the last register.
    /// </summary>
    public class RegisterCollection : Collection<ushort>
    {
        public RegisterCollection() { }

        public RegisterCollection(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 2)
                Add((ushort)((bytes[i] << 8) | (i + 1 < bytes.Length ? bytes[i + 1] : 0)));
        }

        public byte ByteCount { get { return (byte)(Count * 2); } }

        public byte[] NetworkBytes
        {
            get
            {
                byte[] b = new byte[Count * 2];
                for (int i = 0; i < Count; i++)
                {
                    b[2 * i] = (byte)(this[i] >> 8);
                    b[2 * i + 1] = (byte)this[i];
                }
                return b;
            }
        }
    }
}
