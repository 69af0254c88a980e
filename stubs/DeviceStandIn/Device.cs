// Stand-in for the devices (VA500 or FA450 sensor, test board, MB-SW relay switch): a plain Modbus
// slave keeping holding registers and coils per slave id in memory, over Modbus TCP and Modbus RTU.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NModbus;

namespace DeviceStandIn
{
    public class RegisterWrite
    {
        public byte Slave;
        /// <summary>16, or 100 for the connection mode message, which sets no register.</summary>
        public byte Function;
        public ushort Address;
        public ushort[] Values;
    }

    public class Device : IDisposable
    {
        private const ushort ResetDev = 64448;
        private const ushort ResetDevToBoot = 64452;

        private readonly object _lock = new object();
        private readonly Dictionary<byte, ushort[]> _registers = new Dictionary<byte, ushort[]>();
        private readonly Dictionary<byte, bool[]> _coils = new Dictionary<byte, bool[]>();
        private readonly List<RegisterWrite> _writes = new List<RegisterWrite>();
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;
        private SerialPort _port;
        private DateTime _silentUntil = DateTime.MinValue;
        private volatile bool _stopped;

        /// <summary>After a write to the reset registers nothing is answered for this long.</summary>
        public int ResetSilenceMs { get; set; } = 1500;

        public List<RegisterWrite> Writes
        {
            get { lock (_lock) return new List<RegisterWrite>(_writes); }
        }

        public void SetRegisters(byte slave, ushort address, params ushort[] values)
        {
            Set(_registers, slave, address, values);
        }

        public ushort[] GetRegisters(byte slave, ushort address, int count)
        {
            return Get(_registers, slave, address, count);
        }

        public bool[] GetCoils(byte slave, ushort address, int count)
        {
            return Get(_coils, slave, address, count);
        }

        private void Set<T>(Dictionary<byte, T[]> tables, byte slave, ushort address, T[] values)
        {
            lock (_lock) Array.Copy(values, 0, Table(tables, slave), address, values.Length);
        }

        private T[] Get<T>(Dictionary<byte, T[]> tables, byte slave, ushort address, int count)
        {
            T[] values = new T[count];
            lock (_lock) Array.Copy(Table(tables, slave), address, values, 0, count);
            return values;
        }

        private static T[] Table<T>(Dictionary<byte, T[]> tables, byte slave)
        {
            if (!tables.ContainsKey(slave))
                tables[slave] = new T[65536];
            return tables[slave];
        }

        /// <summary>Serves Modbus TCP on 127.0.0.1; returns the bound port (0 = any free one).</summary>
        public int StartTcp(int port = 0)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        private void AcceptLoop()
        {
            try
            {
                while (!_stopped)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    lock (_lock) _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                while (true)
                {
                    byte[] head = ReadExactly(stream, 7);
                    byte[] pdu = ReadExactly(stream, ((head[4] << 8) | head[5]) - 1);
                    bool reset;
                    byte[] reply = Handle(head[6], pdu, out reset);
                    if (reply != null)
                    {
                        byte[] adu = new byte[7 + reply.Length];
                        Array.Copy(head, adu, 7);
                        adu[4] = (byte)((reply.Length + 1) >> 8);
                        adu[5] = (byte)(reply.Length + 1);
                        Array.Copy(reply, 0, adu, 7, reply.Length);
                        stream.Write(adu, 0, adu.Length);
                    }
                    if (reset)
                        DropClients();
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                client.Close();
                lock (_lock) _clients.Remove(client);
            }
        }

        private void DropClients()
        {
            lock (_lock)
                foreach (TcpClient c in _clients)
                    c.Close();
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buf = new byte[count];
            stream.ReadExactly(buf, 0, count);
            return buf;
        }

        /// <summary>Serves Modbus RTU on a serial device path (one end of a socat pty pair).</summary>
        public void StartRtu(string devicePath)
        {
            _port = new SerialPort(devicePath, 19200);
            _port.Open();
            new Thread(RtuLoop) { IsBackground = true }.Start();
        }

        private void RtuLoop()
        {
            while (!_stopped)
            {
                try
                {
                    // Waits as long as it takes for a frame to begin, so that no frame is cut in two.
                    _port.ReadTimeout = SerialPort.InfiniteTimeout;
                    int first = _port.BaseStream.ReadByte();
                    if (first < 0)
                        return;
                    _port.ReadTimeout = 1000;
                    byte[] head = new byte[] { (byte)first, ReadExactly(_port.BaseStream, 1)[0] };
                    // Reads and coil writes have a fixed length; writes of several values and the
                    // custom functions carry a byte count after start and count.
                    bool counted = head[1] == 15 || head[1] == 16 || head[1] > 6;
                    byte[] rest = ReadExactly(_port.BaseStream, counted ? 5 : 6);
                    byte[] tail = counted ? ReadExactly(_port.BaseStream, rest[4] + 2) : new byte[0];
                    byte[] frame = new byte[head.Length + rest.Length + tail.Length];
                    head.CopyTo(frame, 0);
                    rest.CopyTo(frame, 2);
                    tail.CopyTo(frame, 2 + rest.Length);
                    ushort crc = ModbusRtuMaster.Crc16(frame, frame.Length - 2);
                    if (frame[frame.Length - 2] != (byte)crc || frame[frame.Length - 1] != (byte)(crc >> 8))
                    {
                        _port.DiscardInBuffer();
                        continue;
                    }
                    byte[] pdu = new byte[frame.Length - 3];
                    Array.Copy(frame, 1, pdu, 0, pdu.Length);
                    bool reset;
                    byte[] reply = Handle(frame[0], pdu, out reset);
                    if (reply == null)
                        continue;
                    byte[] answer = new byte[reply.Length + 3];
                    answer[0] = frame[0];
                    reply.CopyTo(answer, 1);
                    crc = ModbusRtuMaster.Crc16(answer, answer.Length - 2);
                    answer[answer.Length - 2] = (byte)crc;
                    answer[answer.Length - 1] = (byte)(crc >> 8);
                    _port.Write(answer, 0, answer.Length);
                }
                catch (TimeoutException)
                {
                    // Idle, or an incomplete frame: start again with the next one.
                }
                catch (Exception)
                {
                    if (_stopped || !_port.IsOpen)
                        return;
                }
            }
        }

        /// <summary>
        /// Answers one request PDU (function code first) for a slave; null while the device is silent.
        /// reset tells that the request was a write to a reset register.
        /// </summary>
        private byte[] Handle(byte slave, byte[] pdu, out bool reset)
        {
            reset = false;
            byte fc = pdu[0];
            int start = (pdu[1] << 8) | pdu[2];
            int count = (pdu[3] << 8) | pdu[4];
            byte[] echo = new byte[] { fc, pdu[1], pdu[2], pdu[3], pdu[4] };
            lock (_lock)
            {
                if (DateTime.Now < _silentUntil)
                    return null;
                // Any slave id gets its own 65536-entry tables on first use, so this stub answers
                // requests for every id, unlike a Modbus RTU slave, which ignores frames addressed
                // to other ids.
                ushort[] registers = Table(_registers, slave);
                bool[] coils = Table(_coils, slave);
                if (fc == 5)
                {
                    // In this stub, any value with high byte 0xFF turns the coil on and anything
                    // else turns it off. The Modbus standard accepts only 0xFF00 and 0x0000 and
                    // answers other values with exception 3.
                    coils[start] = pdu[3] == 0xFF;
                    return echo;
                }
                if (fc == 100)
                {
                    _writes.Add(new RegisterWrite { Slave = slave, Function = fc, Address = (ushort)start, Values = Values(pdu, count) });
                    return echo;
                }
                if (fc != 1 && fc != 3 && fc != 15 && fc != 16)
                    return new byte[] { (byte)(fc | 0x80), 1 };
                // Only a range ending past 65536 is refused here. Counts are not held to the
                // Modbus limits (for example 1 to 125 for reading registers, where 0 or more gives
                // exception 3 in the standard), and the byte count a write request carries is not
                // checked against its count.
                if (start + count > 65536)
                    return new byte[] { (byte)(fc | 0x80), 2 };
                if (fc == 1)
                {
                    byte[] reply = new byte[2 + (count + 7) / 8];
                    reply[0] = fc;
                    reply[1] = (byte)(reply.Length - 2);
                    for (int i = 0; i < count; i++)
                        if (coils[start + i])
                            reply[2 + i / 8] |= (byte)(1 << (i % 8));
                    return reply;
                }
                if (fc == 3)
                {
                    byte[] reply = new byte[2 + 2 * count];
                    reply[0] = fc;
                    reply[1] = (byte)(2 * count);
                    for (int i = 0; i < count; i++)
                    {
                        reply[2 + 2 * i] = (byte)(registers[start + i] >> 8);
                        reply[3 + 2 * i] = (byte)registers[start + i];
                    }
                    return reply;
                }
                if (fc == 15)
                {
                    for (int i = 0; i < count; i++)
                        coils[start + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                    return echo;
                }
                ushort[] values = Values(pdu, count);
                values.CopyTo(registers, start);
                _writes.Add(new RegisterWrite { Slave = slave, Function = fc, Address = (ushort)start, Values = values });
                reset = Covers(start, count, ResetDev) || Covers(start, count, ResetDevToBoot);
                if (reset)
                    _silentUntil = DateTime.Now.AddMilliseconds(ResetSilenceMs);
                return echo;
            }
        }

        /// <summary>The registers of a request that carries them after its byte count.</summary>
        private static ushort[] Values(byte[] pdu, int count)
        {
            ushort[] values = new ushort[count];
            for (int i = 0; i < count; i++)
                values[i] = (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]);
            return values;
        }

        private static bool Covers(int start, int count, ushort address)
        {
            return start <= address && address < start + count;
        }

        public void Stop()
        {
            _stopped = true;
            if (_listener != null)
                _listener.Stop();
            DropClients();
            if (_port != null)
                _port.Close();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
