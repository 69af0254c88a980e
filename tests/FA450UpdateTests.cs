using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using DeviceStandIn;
using FA450_ModBusLib;
using ModbusLib;
using NModbus;
using Tests.Support;
using Xunit;
using static FA450_ModBusLib.FA450_ModBus;

namespace Tests
{
    public class FA450UpdateTests
    {
        /// <summary>
        /// Preset as a low-word-first u32 at register 65000 and copied into each image header, so a
        /// matching file passes the signature check.
        /// </summary>
        private const uint Sig = 0x71482155;

        /// <summary>The sensor on an RTU link over a pty pair, rebooting at once, and a file for the test to fill.</summary>
        private static void WithSensor(Action<Device, FA450_ModBus, SerialPort, string> test)
        {
            // Deleted in the finally block, even when the test throws.
            string file = Path.GetTempFileName();
            using (PtyPair pty = new PtyPair())
            using (Device device = new Device { ResetSilenceMs = 0 })
            using (SerialPort port = new SerialPort(pty.A, 19200))
            {
                device.StartRtu(pty.B);
                device.SetRegisters(1, 65000, FA450Tests.Regs(Sig));
                port.Open();
                IModbusMaster master = new ModbusFactory().CreateRtuMaster(port);
                master.Transport.ReadTimeout = 1000;
                try
                {
                    test(device, new FA450_ModBus { MBMaster = master }, port, file);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Gathers results and exceptions into lists, so a test can count every report rather than
        /// just the last.
        /// </summary>
        private static (List<bool> results, List<Exception> errors) Watch(SensorUpdate update)
        {
            List<bool> results = new List<bool>();
            List<Exception> errors = new List<Exception>();
            update.ReportUpdateException += errors.Add;
            update.ReportUpdateResult += results.Add;
            return (results, errors);
        }

        private static byte[] Bytes(IEnumerable<ushort> registers)
        {
            // Puts the high byte of each register first, the order in which the data registers
            // carry file bytes.
            return registers.SelectMany(r => new[] { (byte)(r >> 8), (byte)r }).ToArray();
        }

        private static byte[] Padded(byte[] data, int length)
        {
            // Zero-fills up to length, which is how the last partial page is expected to be
            // filled; data longer than length throws.
            byte[] padded = new byte[length];
            data.CopyTo(padded, 0);
            return padded;
        }

        [Theory]
        [InlineData(false, 0xFC, 4096, 2)]
        [InlineData(true, 312, 2048, 4)]
        public void UpdateSensor_WritesAMatchingFilePageByPage_RefusesAFileForAnotherDevice(bool fa500, int header, int pageSize, ushort firstPage)
        {
            WithSensor((device, sens, port, file) =>
            {
                // One full page plus 1001 bytes, so the image spans two pages. The first 512 bytes
                // stay zero, leaving zeros around the header fields written below.
                byte[] image = new byte[pageSize + 1001];
                for (int i = 512; i < image.Length; i++)
                    image[i] = (byte)(i * 7);
                // The length goes at the header start, the signature 8 bytes in and the project
                // name 20 bytes in. The compile date area stays zero and reads as "".
                BitConverter.GetBytes((uint)image.Length).CopyTo(image, header);
                BitConverter.GetBytes(Sig).CopyTo(image, header + 8);
                Encoding.ASCII.GetBytes("FA5").CopyTo(image, header + 20);
                File.WriteAllBytes(file, image);
                SensorUpdate update = fa500 ? new FA500Update(sens, port) : (SensorUpdate)new FA5xxUpdate(sens, port);
                // The FA500 update talks to the boot loader in its own word order, whatever the sensor's.
                eMbWordOrder order = fa500 ? eMbWordOrder.ABCD : eMbWordOrder.CDAB;
                sens.WordOrder = order;
                var (results, errors) = Watch(update);

                // The file may be open elsewhere for reading.
                using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    BootHeader hdr = update.getBootHdr(file);
                    Assert.Equal(((uint)image.Length, Sig, "FA5", ""), (hdr.Length, hdr.CodeSig, hdr.ProjectName, hdr.CompileDate));
                    update.UpdateSensor(file);
                }
                Assert.Empty(errors);
                Assert.Equal(new[] { true }, results);
                List<RegisterWrite> writes = device.Writes;
                // Two pages from firstPage, for example pages 2 and 3 with 4096-byte pages.
                ushort[] pages = { firstPage, (ushort)(firstPage + 1) };
                Assert.Equal(pages, writes.Where(w => w.Address == 0xEE52).Select(w => w.Values[0]));
                Assert.Equal(pages, writes.Where(w => w.Address == 0xEE66).Select(w => w.Values[0]));
                // All data written to 0xEE5C, high byte first, must equal the image zero-padded to
                // two pages, which is 8192 bytes with 4096-byte pages.
                Assert.Equal(Padded(image, 2 * pageSize), Bytes(writes.Where(w => w.Address == 0xEE5C).SelectMany(w => w.Values)));
                Assert.Equal(0xFBC4, writes.Last().Address);

                // Sig + 1 makes the file belong to another device.
                BitConverter.GetBytes(Sig + 1).CopyTo(image, header + 8);
                File.WriteAllBytes(file, image);
                results.Clear();
                update.UpdateSensor(file);
                Assert.IsType<InvalidFlashFileException>(Assert.Single(errors));
                Assert.Equal(new[] { false }, results);
                Assert.DoesNotContain(device.Writes.Skip(writes.Count), w => w.Address == 0xEE5C);
                // The port is back at its baud rate and the sensor at its word order.
                Assert.Equal((19200, order), (port.BaudRate, sens.WordOrder));

                // A file shorter than one page is checked too.
                File.WriteAllBytes(file, image.Take(pageSize - 100).ToArray());
                // The truncated image still carries Sig + 1 and a length field for the full image.
                errors.Clear();
                update.UpdateSensor(file);
                Assert.IsType<InvalidFlashFileException>(Assert.Single(errors));
                Assert.DoesNotContain(device.Writes.Skip(writes.Count), w => w.Address == 0xEE5C);
            });
        }

        [Fact]
        public void FontUpdate_SendsTheFramesAfterTheHeader_AndReportsOnceEvenOnFailure()
        {
            WithSensor((device, sens, port, file) =>
            {
                byte[] font = new byte[500];
                for (int i = 16; i < font.Length; i++)
                    font[i] = (byte)(i * 3);
                // The font header holds the total length at 0, the ASCII tag at 8 and the version
                // at 12; font data starts at byte 16.
                BitConverter.GetBytes(500u).CopyTo(font, 0);
                Encoding.ASCII.GetBytes("FNTS").CopyTo(font, 8);
                BitConverter.GetBytes(0x10002u).CopyTo(font, 12);
                File.WriteAllBytes(file, font);
                FA500Update update = new FA500Update(sens, port);

                FontHeader hdr = update.getFontHdr(file);
                // The signature is the four tag bytes read as a little-endian u32.
                Assert.Equal((500u, BitConverter.ToUInt32(Encoding.ASCII.GetBytes("FNTS"), 0), 0x10002u), (hdr.Length, hdr.Signature, hdr.Version));
                var (results, errors) = Watch(update);
                update.UpdateFont(file);
                Assert.Equal(new[] { true }, results);
                List<RegisterWrite> writes = device.Writes;
                Assert.Equal(FA450Tests.Regs(0x08060000, 1), writes.Single(w => w.Address == MOD_ADR_ERASE_FLASH).Values);
                List<RegisterWrite> frames = writes.Where(w => w.Address == 0xF48A).ToList();
                // Each frame carries its flash address as a u32, then 240 data bytes. 500 bytes
                // need three frames at +0, +240 and +480, the last zero-padded to 720.
                Assert.Equal(FA450Tests.Regs(0x08060000, 0x08060000 + 240, 0x08060000 + 480), frames.SelectMany(f => f.Values.Take(2)));
                Assert.Equal(Padded(font, 720), Bytes(frames.SelectMany(f => f.Values.Skip(2))));
                // The last two writes go to MOD_ADR_LANGUAGE and then to 64448.
                Assert.Equal(new ushort[] { MOD_ADR_LANGUAGE, 64448 }, writes.Skip(writes.Count - 2).Select(w => w.Address));
                // UpdateFont leaves the port closed, so it is reopened before the next run.
                Assert.False(port.IsOpen);

                port.Open();
                results.Clear();
                // A missing file reports false once, and the final write to 64448 still happens.
                update.UpdateFont(file + ".missing");
                Assert.Equal(new[] { false }, results);
                Assert.Equal(64448, device.Writes.Last().Address);
            });
        }
    }
}
