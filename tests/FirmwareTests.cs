using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using DeviceStandIn;
using Firmware;
using ModbusLib;
using NModbus;
using Tests.Support;
using VA500_ModbusLib;
using Xunit;

namespace Tests
{
    public class FirmwareTests
    {
        const uint Signature = 0x500A0001;
        static readonly ushort[] SignatureWords = { 0x0001, 0x500A };   // low word first (CDAB)
        static readonly ushort[] SensorSignatureWords = { 0x500A, 0x0001 };   // high word first, as the sensor reads it (ABCD)
        const int HeaderOffset = 0xFC;   // puts the code signature at 0x104, where the L151 uploader looks

        /// <summary>
        /// Serial uploads use 256-byte pages from page 4, external flash uses 1024-byte blocks, and
        /// data travels in CDAB at 115200 baud.
        /// </summary>
        static FirmwareUploadSettings Settings() => new FirmwareUploadSettings
        {
            HeaderOffset = HeaderOffset, Baudrate = 115200, WordOrder = eMbWordOrder.CDAB,
            Pagesize = 256, StartPage = 4, ExternalFlashBlocksize = 1024
        };

        /// <summary>A program file with its header; the Crc word makes the little-endian u32 sum of the file 0.</summary>
        static (string path, byte[] bytes) Program(int size, uint signature = Signature, string name = "fw.bin", Action<byte[]> spoil = null)
        {
            // The filler byte at i is i * 7 + 3, so a shifted or dropped byte changes the
            // comparison.
            byte[] b = Enumerable.Range(0, size).Select(i => (byte)(i * 7 + 3)).ToArray();
            void Put(int at, uint v) => BitConverter.GetBytes(v).CopyTo(b, HeaderOffset + at);
            void Text(int at, string s) => Encoding.ASCII.GetBytes(s.PadRight(16, '\0')).CopyTo(b, HeaderOffset + at);
            Put(0, (uint)size);
            Put(4, 0);
            Put(8, signature);
            // 0x0002000A reads as "2.10", with the major in the high word and 10 in the low. The
            // 86400 s written next reads back one day past the epoch.
            Put(12, 0x0002000A);
            Put(16, 86400);
            Text(20, "VA500");
            Text(36, "Dec 14 2026");
            // The sum runs over u32 words, so the bytes are copied into a zero-filled buffer
            // rounded up to a multiple of 4; 1001 bytes give 1004.
            byte[] words = new byte[(size + 3) / 4 * 4];
            b.CopyTo(words, 0);
            uint sum = 0;
            for (int i = 0; i < words.Length; i += 4)
                sum += BitConverter.ToUInt32(words, i);
            // The sum was taken with the CRC field at 0, so storing 0 - sum there makes the word
            // sum of the file wrap to 0 modulo 2^32.
            Put(4, 0u - sum);
            // spoil runs after the CRC, so any change it makes is caught by the length or CRC
            // check.
            spoil?.Invoke(b);
            // A fresh directory per file lets a case choose the exact file name, such as
            // VA500_BOOT.bin.
            string dir = Directory.CreateTempSubdirectory().FullName;
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, b);
            return (path, b);
        }

        /// <summary>The data registers written to address (after skip address registers each), as bytes, high byte first.</summary>
        static byte[] Sent(Device device, ushort address, int skip = 0) =>
            device.Writes.Where(w => w.Address == address).SelectMany(w => w.Values.Skip(skip))
                .SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray();

        /// <summary>
        /// Throws if bytes is already longer than length, so expected sizes must be whole pages or
        /// frames.
        /// </summary>
        static byte[] Padded(byte[] bytes, int length) => bytes.Concat(new byte[length - bytes.Length]).ToArray();

        /// <summary>The sensor as the app hands it to the uploader: VA500_Modbus in ABCD.</summary>
        static VA500_Modbus Sensor(IModbusMaster master) => new VA500_Modbus { MBMaster = master, WordOrder = eMbWordOrder.ABCD };

        /// <summary>Addresses sent in front of flash data, high word first.</summary>
        static uint Address(RegisterWrite w) => (uint)w.Values[0] << 16 | w.Values[1];

        /// <summary>
        /// result.Value throws InvalidOperationException if no result was reported, so every run
        /// must raise ReportUploadResult. Upload gets 900, which is the read timeout seen during
        /// progress, and 800.
        /// </summary>
        static (bool result, Exception error) Run(FirmwareUpload upload, string path)
        {
            bool? result = null;
            Exception error = null;
            upload.ReportUpdateException += e => error = e;
            upload.ReportUploadResult += r => result = r;
            upload.Upload(path, 900, 800);
            return (result.Value, error);
        }

        /// <summary>Runs act on a CS_Modbus over RTU to the stand-in (code signature preset) and returns the stand-in.</summary>
        static Device WithRtu(Action<CS_Modbus, SerialPort> act, int silenceMs = 200)
        {
            // The device is returned for assertions after the using blocks end.
            using (PtyPair pty = new PtyPair())
            using (Device device = new Device { ResetSilenceMs = silenceMs })
            using (SerialPort port = Rtu.Open(pty, device))
            {
                // Presets the code signature low word first, matching CDAB in Settings.
                device.SetRegisters(1, CS_Modbus.MOD_ADR_CODESIGNATURE, SignatureWords);
                IModbusMaster master = new ModbusFactory().CreateRtuMaster(port);
                master.Transport.ReadTimeout = 1000;
                act(new CS_Modbus(master), port);
                return device;
            }
        }

        static (bool result, Exception error, Device device) RunSerial(Func<CS_Modbus, SerialPort, FirmwareUpload> make, string path)
        {
            (bool result, Exception error) run = default;
            // run is filled inside the callback, while the link is still open.
            Device device = WithRtu((m, p) => run = Run(make(m, p), path));
            return (run.result, run.error, device);
        }

        [Fact]
        public void Serial_upload_writes_the_file_page_by_page()
        {
            var (path, bytes) = Program(700);
            int timeout = 0;
            var (result, error, device) = RunSerial((m, p) =>
            {
                FirmwareUpload upload = new FirmwareUploadSerial(m, p, Settings());
                upload.ReportUploadProgress += _ => timeout = m.MBMaster.Transport.ReadTimeout;
                return upload;
            }, path);

            Assert.Null(error);
            Assert.True(result);
            // The first Upload argument, 900, is the read timeout in force during the upload.
            Assert.Equal(900, timeout);
            // 2.7 pages: three pages erased from page 4, the last one zero-filled
            Assert.Equal(new ushort[] { 4 * 256, 3 }, device.Writes.Single(w => w.Address == 0xEE48).Values);
            Assert.Equal(new ushort[] { 4, 5, 6 }, device.Writes.Where(w => w.Address == 0xEE52).Select(w => w.Values[0]));
            // The data at 0xEE5C is the file zero-padded to 3 * 256 = 768 bytes.
            Assert.Equal(Padded(bytes, 768), Sent(device, 0xEE5C));
        }

        [Fact]
        public void Serial_upload_refuses_a_file_for_another_device()
        {
            var (path, _) = Program(700, Signature + 1);
            var (result, error, device) = RunSerial((m, p) => new FirmwareUploadSerial(m, p, Settings()), path);

            Assert.False(result);
            Assert.IsType<InvalidFlashFileException>(error);
            // With a wrong signature, no erase, page or data write between 0xEE48 and 0xEE66 is
            // expected.
            Assert.DoesNotContain(device.Writes, w => w.Address >= 0xEE48 && w.Address <= 0xEE66);
        }

        [Fact]
        public void Serial_upload_of_a_boot_file_rewrites_the_boot_loader()
        {
            // The _BOOT.bin name marks a boot file, which goes over Modbus TCP with no serial port
            // passed.
            var (path, bytes) = Program(500, name: "VA500_BOOT.bin");
            var (device, master) = Connect.Tcp();
            using (device)
            {
                var (result, error) = Run(new FirmwareUploadSerial(Sensor(master), null, Settings()), path);

                Assert.Null(error);
                Assert.True(result);
                // Distinct keeps first occurrences in order, so this checks the sequence factory
                // mode, 0xEC50, flash writes, then reset.
                Assert.Equal(new ushort[] { CS_Modbus.MOD_ADR_FACTORY, 0xEC50, CS_Modbus.MOD_ADR_Write_FLASH, CS_Modbus.MOD_ADR_RESET_DEV },
                    device.Writes.Select(w => w.Address).Distinct());
                // Each flash frame starts with its address, high word first, 0xF0 = 240 bytes
                // apart; 500 bytes need three frames, padded to 720.
                Assert.Equal(new uint[] { 0x8000000, 0x80000F0, 0x80001E0 },
                    device.Writes.Where(w => w.Address == CS_Modbus.MOD_ADR_Write_FLASH).Select(Address));
                Assert.Equal(Padded(bytes, 720), Sent(device, CS_Modbus.MOD_ADR_Write_FLASH, 2));
            }
        }

        [Fact]
        public void L151_upload_writes_the_file_sector_by_sector()
        {
            // 4396 bytes span two 4096-byte sectors: the erase value is 32, sectors 2 and 3 are
            // written, and the data is padded to 8192.
            var (path, bytes) = Program(4096 + 300);
            var (result, error, device) = RunSerial((m, p) => new FirmwareUploadSerialL151(m, p, Settings()), path);

            Assert.Null(error);
            Assert.True(result);
            Assert.Equal(new ushort[] { 32 }, device.Writes.First(w => w.Address == 0xEE48).Values);
            Assert.Equal(new ushort[] { 2, 3 }, device.Writes.Where(w => w.Address == 0xEE66).Select(w => w.Values[0]));
            Assert.Equal(Padded(bytes, 8192), Sent(device, 0xEE5C));

            // A file shorter than one sector is checked too.
            (result, error, device) = RunSerial((m, p) => new FirmwareUploadSerialL151(m, p, Settings()), Program(1000, Signature + 1).path);
            Assert.False(result);
            Assert.IsType<InvalidFlashFileException>(error);
            Assert.DoesNotContain(device.Writes, w => w.Address == 0xEE5C);
        }

        [Fact]
        public void Ethernet_upload_erases_writes_and_waits_for_the_restart()
        {
            // 1100 bytes cover two 1024-byte blocks, erased at 0 and 1024, and go out in 240-byte
            // frames padded to 1200.
            var (path, bytes) = Program(1100);
            var (device, master) = Connect.Tcp();
            using (device)
            {
                // longer than the 3 s the reset to boot sleeps, so that the wait sees the device gone,
                // and than 50 polls without a pause
                device.ResetSilenceMs = 9000;
                master.Transport.ReadTimeout = 100;
                // The application signature is preset high word first, as VA500_Modbus in ABCD
                // reads it.
                device.SetRegisters(1, CS_Modbus.MOD_ADR_CODESIG_APP, SensorSignatureWords);
                var (result, error) = Run(new FirmwareUploadEthernet(Sensor(master), Settings()), path);

                Assert.Null(error);
                Assert.True(result);
                Assert.Equal(new uint[] { 0, 1024 }, device.Writes.Where(w => w.Address == CS_Modbus.MOD_ADR_ERASEExtFLASH).Select(Address));
                Assert.Equal(Padded(bytes, 1200), Sent(device, CS_Modbus.MOD_ADR_WriteExtFLASH, 2));
                Assert.Contains(device.Writes, w => w.Address == CS_Modbus.MOD_ADR_RESET_DEV_TO_BOOT);
                // back after the restart
                Assert.Equal(0, Sensor(master).GetStatusConn());
            }
        }

        [Fact]
        public void TryToConnect_returns_the_whole_time_until_the_device_answers()
        {
            int ms = 0;
            WithRtu((modbus, port) =>
            {
                modbus.resetDevice();
                ms = new FirmwareUploadSerial(modbus, port, Settings()).TryToConnect(20, 100);
            }, 1200);

            // The returned time covers the whole silence, so it must be at least 1000 ms.
            Assert.True(ms >= 1000, ms + " ms");
        }

        [Theory]
        [InlineData(HeaderOffset + 116, 0, "file is too small")]
        [InlineData(1000, HeaderOffset + 1, "header length does not match file length")]
        [InlineData(1000, 900, "crc not correct")]
        public void ProgramFile_rejects_corrupt_files(int size, int spoiled, string message)
        {
            // Flips bit 0x10 of one byte. In the first case, a 368-byte file is too small whatever
            // is flipped. In the second, the length's second byte changes, turning 1000 (0x3E8)
            // into 0x13E8 = 5096. In the third, byte 900 breaks only the CRC.
            var (path, _) = Program(size, spoil: b => b[spoiled] ^= 0x10);

            var ex = Assert.Throws<InvalidFlashFileException>(() => new ProgramFile().Read(path, HeaderOffset));
            Assert.Contains(message, ex.Message);
        }

        [Fact]
        public void ProgramFile_reads_the_header()
        {
            ProgramFile file = new ProgramFile();
            file.Read(Program(1000).path, HeaderOffset);

            Assert.Equal(Signature, file.Header.CodeSignature);
            Assert.Equal("2.10", file.Header.CodeVersionString);
            Assert.Equal(new DateTime(1970, 1, 2), file.Header.PackDateW);
            Assert.Equal("VA500", file.Header.ProjectName);
            Assert.Equal("Dec 14 2026", file.Header.CompileDate);
        }
    }

    /// <summary>The device stand-in serving RTU on one end of a pty pair, and the other end opened as the master's port.</summary>
    static class Rtu
    {
        public static SerialPort Open(PtyPair pty, Device device, int baud = 19200, Parity parity = Parity.None)
        {
            device.StartRtu(pty.B);
            SerialPort port = new SerialPort(pty.A, baud, parity);
            port.Open();
            return port;
        }
    }
}
