// Stand-in for the NModbus library (not served here): the master calls VA500Config makes,
// with real Modbus RTU (CRC16 over a SerialPort) and Modbus TCP (MBAP header) framing.
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace NModbus
{
    public interface IModbusTransport
    {
        /// <summary>Milliseconds to wait for a reply; taken on the next request.</summary>
        int ReadTimeout { get; set; }
        int WriteTimeout { get; set; }
    }

    public interface IModbusMaster : IDisposable
    {
        IModbusTransport Transport { get; }
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
        void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);
        TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request) where TResponse : IModbusMessage, new();
    }

    public class ModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client)
        {
            return new ModbusTcpMaster(client);
        }

        /// <summary>The master keeps using this port object, whatever its caller does with it.</summary>
        public IModbusMaster CreateRtuMaster(SerialPort port)
        {
            return new ModbusRtuMaster(port);
        }
    }

    public abstract class ModbusMaster : IModbusMaster, IModbusTransport
    {
        private int _readTimeout = 1000;
        private int _writeTimeout = 1000;
        private readonly object _transaction = new object();

        public IModbusTransport Transport { get { return this; } }
        public int ReadTimeout { get { return _readTimeout; } set { _readTimeout = value; } }
        public int WriteTimeout { get { return _writeTimeout; } set { _writeTimeout = value; } }

        /// <summary>Sends one request PDU and returns the reply PDU (function code first).</summary>
        protected abstract byte[] Exchange(byte slaveAddress, byte[] pdu);

        public abstract void Dispose();

        /// <summary>One transaction at a time: a caller on another thread waits until this reply is in.</summary>
        private byte[] Request(byte slaveAddress, byte[] pdu)
        {
            byte[] reply;
            lock (_transaction)
                reply = Exchange(slaveAddress, pdu);
            if ((reply[0] & 0x80) != 0)
            {
                if (reply[1] == 1 && !IsStandard(pdu[0]))
                    throw new NotImplementedException(string.Format("Function code {0} is not served by the slave", pdu[0]));
                throw new SlaveException(pdu[0], reply[1]);
            }
            return reply;
        }

        private static bool IsStandard(byte functionCode)
        {
            return functionCode == 1 || functionCode == 3 || functionCode == 5 || functionCode == 15 || functionCode == 16;
        }

        /// <summary>Length of a reply PDU, from its first bytes (function code, and byte count where there is one).</summary>
        protected static int ReplyLength(byte[] head)
        {
            if ((head[0] & 0x80) != 0)
                return 2;
            if (head[0] >= 1 && head[0] <= 4)
                return 2 + head[1];
            return 5;
        }

        /// <summary>
        /// Unlike NModbus, nothing here checks the point count: NModbus throws ArgumentException
        /// for a count outside 1 to 125 here, outside 1 to 2000 in ReadCoils, and for more than 123
        /// registers or 1968 coils in the writes.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] reply = Request(slaveAddress, new byte[] { 3, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints });
            ushort[] regs = new ushort[numberOfPoints];
            for (int i = 0; i < regs.Length; i++)
                regs[i] = (ushort)((reply[2 + 2 * i] << 8) | reply[3 + 2 * i]);
            return regs;
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] pdu = new byte[6 + data.Length * 2];
            pdu[0] = 16;
            pdu[1] = (byte)(startAddress >> 8);
            pdu[2] = (byte)startAddress;
            pdu[3] = (byte)(data.Length >> 8);
            pdu[4] = (byte)data.Length;
            pdu[5] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + 2 * i] = (byte)(data[i] >> 8);
                pdu[7 + 2 * i] = (byte)data[i];
            }
            Request(slaveAddress, pdu);
        }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] reply = Request(slaveAddress, new byte[] { 1, (byte)(startAddress >> 8), (byte)startAddress, (byte)(numberOfPoints >> 8), (byte)numberOfPoints });
            bool[] coils = new bool[numberOfPoints];
            for (int i = 0; i < coils.Length; i++)
                coils[i] = (reply[2 + i / 8] & (1 << (i % 8))) != 0;
            return coils;
        }

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            Request(slaveAddress, new byte[] { 5, (byte)(coilAddress >> 8), (byte)coilAddress, (byte)(value ? 0xFF : 0), 0 });
        }

        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        {
            int n = (data.Length + 7) / 8;
            byte[] pdu = new byte[6 + n];
            pdu[0] = 15;
            pdu[1] = (byte)(startAddress >> 8);
            pdu[2] = (byte)startAddress;
            pdu[3] = (byte)(data.Length >> 8);
            pdu[4] = (byte)data.Length;
            pdu[5] = (byte)n;
            for (int i = 0; i < data.Length; i++)
                if (data[i])
                    pdu[6 + i / 8] |= (byte)(1 << (i % 8));
            Request(slaveAddress, pdu);
        }

        public TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request) where TResponse : IModbusMessage, new()
        {
            byte[] reply = Request(request.SlaveAddress, request.ProtocolDataUnit);
            byte[] frame = new byte[reply.Length + 1];
            frame[0] = request.SlaveAddress;
            Array.Copy(reply, 0, frame, 1, reply.Length);
            TResponse response = new TResponse();
            response.Initialize(frame);
            return response;
        }
    }

    /// <summary>Modbus TCP: MBAP header, a new connection after the old one dropped.</summary>
    public class ModbusTcpMaster : ModbusMaster
    {
        private TcpClient _client;
        private readonly IPEndPoint _endPoint;
        private ushort _transactionId;

        public ModbusTcpMaster(TcpClient client)
        {
            _client = client;
            _endPoint = (IPEndPoint)client.Client.RemoteEndPoint;
        }

        /// <summary>
        /// Unlike NModbus, this stub reconnects and resends once after an IOException; the NModbus
        /// TCP master stays on the TcpClient it was built with.
        /// </summary>
        protected override byte[] Exchange(byte slaveAddress, byte[] pdu)
        {
            try
            {
                return Send(slaveAddress, pdu);
            }
            catch (IOException)
            {
                // The slave closed the connection under the request (a device that restarts): once more on a new one.
                return Send(slaveAddress, pdu);
            }
        }

        private byte[] Send(byte slaveAddress, byte[] pdu)
        {
            if (_client == null || !_client.Connected)
            {
                Drop();
                _client = new TcpClient();
                bool connected;
                try
                {
                    connected = _client.ConnectAsync(_endPoint.Address, _endPoint.Port).Wait(ReadTimeout);
                }
                catch (AggregateException ex)
                {
                    Drop();
                    throw ex.InnerException;
                }
                if (!connected)
                {
                    Drop();
                    throw new TimeoutException("No connection to " + _endPoint);
                }
            }
            ushort id = ++_transactionId;
            byte[] adu = new byte[7 + pdu.Length];
            adu[0] = (byte)(id >> 8);
            adu[1] = (byte)id;
            adu[4] = (byte)((pdu.Length + 1) >> 8);
            adu[5] = (byte)(pdu.Length + 1);
            adu[6] = slaveAddress;
            Array.Copy(pdu, 0, adu, 7, pdu.Length);
            try
            {
                NetworkStream stream = _client.GetStream();
                stream.WriteTimeout = WriteTimeout;
                stream.ReadTimeout = ReadTimeout;
                stream.Write(adu, 0, adu.Length);
                DateTime end = DateTime.Now.AddMilliseconds(ReadTimeout);
                while (true)
                {
                    byte[] head = ReadExactly(stream, 7);
                    byte[] reply = ReadExactly(stream, ((head[4] << 8) | head[5]) - 1);
                    if (((head[0] << 8) | head[1]) == id)
                        return reply;
                    if (DateTime.Now > end)
                        throw new TimeoutException("No reply from slave " + slaveAddress);
                }
            }
            catch (IOException ex)
            {
                Drop();
                SocketException sx = ex.InnerException as SocketException;
                if (sx != null && sx.SocketErrorCode == SocketError.TimedOut)
                    throw new TimeoutException("No reply from slave " + slaveAddress, ex);
                throw;
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buf = new byte[count];
            int pos = 0;
            while (pos < count)
            {
                int n = stream.Read(buf, pos, count - pos);
                if (n == 0)
                    throw new IOException("Connection closed by the slave");
                pos += n;
            }
            return buf;
        }

        private void Drop()
        {
            if (_client != null)
                _client.Close();
            _client = null;
        }

        public override void Dispose()
        {
            Drop();
        }
    }

    /// <summary>Modbus RTU on a SerialPort: CRC16, reply length from the function code.</summary>
    public class ModbusRtuMaster : ModbusMaster
    {
        private readonly SerialPort _port;

        public ModbusRtuMaster(SerialPort port)
        {
            _port = port;
        }

        protected override byte[] Exchange(byte slaveAddress, byte[] pdu)
        {
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            _port.ReadTimeout = ReadTimeout;
            _port.WriteTimeout = WriteTimeout;
            _port.DiscardInBuffer();
            _port.Write(frame, 0, frame.Length);

            byte[] head = Read(3);
            byte[] reply = new byte[1 + ReplyLength(new byte[] { head[1], head[2] }) + 2];
            Array.Copy(head, reply, 3);
            byte[] rest = Read(reply.Length - 3);
            Array.Copy(rest, 0, reply, 3, rest.Length);
            crc = Crc16(reply, reply.Length - 2);
            if (reply[reply.Length - 2] != (byte)crc || reply[reply.Length - 1] != (byte)(crc >> 8))
                throw new IOException("CRC error in the reply");
            if (reply[0] != slaveAddress)
                throw new IOException("Reply from slave " + reply[0] + " instead of " + slaveAddress);
            byte[] result = new byte[reply.Length - 3];
            Array.Copy(reply, 1, result, 0, result.Length);
            return result;
        }

        private byte[] Read(int count)
        {
            byte[] buf = new byte[count];
            int pos = 0;
            while (pos < count)
                pos += _port.Read(buf, pos, count - pos);
            return buf;
        }

        public static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>
        /// Leaves the SerialPort open and usable. Disposing an NModbus RTU master disposes its
        /// transport and, with it, the serial port it was built on.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
