/*
 * Uploads firmware over a serial Modbus link and picks the path by file name: paths containing
 * "BOOT" go to the base UpdateBootloader, and all others are sent page by page. For an application
 * image the device is put in factory mode and reset to boot, and the port is reopened with the
 * baud rate and word order from the settings. The image is then checked against the signature read
 * back, and the pages it needs are erased. Each page goes out as an address write, data chunks of
 * up to 246 bytes, and a finish write with the same page number. In finally the earlier baud rate
 * and word order are put back and the port reopened, after success or failure.
 */
using ModbusLib;
using System;
using System.IO;
using System.Threading;

namespace Firmware
{
    public class FirmwareUploadSerial : FirmwareUpload
    {
        private System.IO.Ports.SerialPort _serialPort;

        public FirmwareUploadSerial() { }
        public FirmwareUploadSerial(ModbusLib.CS_Modbus modbus, System.IO.Ports.SerialPort serialPort, FirmwareUploadSettings settings) : base(modbus, settings)
        {
            _serialPort = serialPort;
        }

        /// <summary>
        /// nTries is not used; the method makes up to 100 attempts, 100 ms apart, and never reports
        /// a failure.
        /// </summary>
        void ReOpenSerialPort(System.IO.Ports.SerialPort serialPort, UInt16 nTries)
        {
            Int16 nTry = 100;
            while (nTry > 0)
            {
                nTry--;
                try
                {
                    serialPort.Open();
                    nTry = 0;
                }
                catch (Exception)
                {
                }
                // The sleep also follows a successful open, so each call waits at least 100 ms.
                Thread.Sleep(100);
            }
        }

        
        public override void Upload(string filePath, int ReadTOut = 0, int WriteTOut = 0)
        {
            bool res = true;

            // filePath must not be null, since Contains runs before any try; the match is
            // case-sensitive.
            if (!filePath.Contains("BOOT"))
            {
                int j = 0;
                int cntPages;
                int lftBytes;
                ushort[] address = new ushort[1];
                byte[] firmwarePage = new byte[_settings.Pagesize];
                NumTxBytes = 0;
                ushort[] data;
                // The baud rate and word order in use now; finally puts both back after the
                // settings' values have been applied.
                int baudrate = _serialPort.BaudRate;                               
                double proz;
                eMbWordOrder wordOrder = _modbus.WordOrder;
                int readTOut0 = 0, writeTOut0 = 0;

                // The timeouts are saved and applied only when both are given; otherwise the read
                // timeout is later forced to 1000 ms.
                if (ReadTOut > 0 && WriteTOut > 0)
                {
                    readTOut0 = _modbus.MBMaster.Transport.ReadTimeout;
                    writeTOut0 = _modbus.MBMaster.Transport.WriteTimeout;
                    _modbus.MBMaster.Transport.ReadTimeout = ReadTOut;
                    _modbus.MBMaster.Transport.WriteTimeout = WriteTOut;
                }

                try
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Progress is 100 × bytes packed / file length. For example, a 4096-byte
                        // file with 2048-byte pages gives 2 pages and no remainder.
                        proz = (double)100 / fs.Length;
                        cntPages = (int)fs.Length / _settings.Pagesize;
                        lftBytes = (int)fs.Length % _settings.Pagesize;

                        // Failures of the factory-mode or reset request are ignored; the signature
                        // check that follows is what shows the device answers at the new settings.
                        try
                        {
                            _modbus.setFactoryMode();
                            resetDeviceToBoot();
                        }
                        catch
                        {
                        }
                        if (_serialPort.IsOpen)
                        {
                            try
                            {
                                _serialPort.Close();
                            }
                            catch
                            {
                            }
                        }
                        _modbus.WordOrder = _settings.WordOrder;
                        _serialPort.BaudRate = _settings.Baudrate;

                        ReOpenSerialPort(_serialPort, 100);
                        // Up to 10 signature polls, 500 ms apart. Its result is not checked, and
                        // any exception other than a timeout goes to the outer catch.
                        TryToConnect(10, 500);

                        CheckFirmware(filePath, _modbus.GetCodeSignature());

                        // A trailing partial page is erased too, so 5000 bytes with 2048-byte
                        // pages erase 3 pages.
                        ushort erasePages = (ushort)cntPages;
                        if (lftBytes > 0)
                            erasePages++;
                        ErasePages((ushort)_settings.StartPage, erasePages);

                        // With 2048-byte pages, each page takes 8 chunks of 246 bytes and one of
                        // 80, between the address and finish writes.
                        for (; j < cntPages; j++)
                        {
                            address[0] = (ushort)(j + _settings.StartPage);
                            OnUpdateSectorPos(address[0] - 1);
                            fs.Read(firmwarePage, 0, _settings.Pagesize);

                            _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareUproadAddr, address); //Startadresse

                            int dataBytePos = 0; // Startadresse in Byte im Array
                            while (dataBytePos < firmwarePage.Length)
                            {
                                OnUpdateDataBytePos(dataBytePos);
                                data = cpBytetoUInt16(firmwarePage, ref dataBytePos);
                                OnUpdateProgress((int)(proz * NumTxBytes));
                                _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareUploadData, data);
                            }
                            //Write page
                            _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareUploadFinsh, address);
                        }
                        // The partial last page is sent whole. The buffer is zeroed first, so
                        // bytes after lftBytes go out as 0. Progress is capped at the file length
                        // because NumTxBytes includes that padding.
                        if (lftBytes > 0)
                        {
                            OnUpdateSectorPos(address[0]);
                            address[0] = (ushort)(cntPages + _settings.StartPage);
                            for (int i = 0; i < _settings.Pagesize; i++)
                                firmwarePage[i] = 0x00;

                            fs.Read(firmwarePage, 0, lftBytes);

                            _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareUproadAddr, address); //Startadresse

                            int dataBytePos = 0; // Startadresse in Byte im Array
                            while (dataBytePos < firmwarePage.Length)
                            {
                                data = cpBytetoUInt16(firmwarePage, ref dataBytePos);
                                _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareUploadData, data);
                                OnUpdateProgress((int)(proz * Math.Min(NumTxBytes, fs.Length)));
                            }
                            _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareUploadFinsh, address);
                        }

                        // Timeouts are restored before the final reset; finally applies the same
                        // rule again on every path.
                        if ((ReadTOut > 0) && (WriteTOut > 0))
                        {
                            _modbus.MBMaster.Transport.ReadTimeout = readTOut0;
                            _modbus.MBMaster.Transport.WriteTimeout = writeTOut0;
                        }
                        else
                        {
                            _modbus.MBMaster.Transport.ReadTimeout = 1000;
                        }
                        this.resetDeviceToBoot();
                    }
                }
                catch (Exception ex)
                {
                    res = false;
                    OnUpdateException(ex);
                }
                finally
                {
                    // Runs after success or failure: a 500 ms pause, then the port is closed, word
                    // order and baud rate are put back, the port is reopened and the timeouts are
                    // restored.
                    Thread.Sleep(500);
                    if (_serialPort.IsOpen)
                        _serialPort.Close();
                    _modbus.WordOrder = wordOrder;
                    _serialPort.BaudRate = baudrate;
                    ReOpenSerialPort(_serialPort, 100);
                    if ((ReadTOut > 0) && (WriteTOut > 0))
                    {
                        _modbus.MBMaster.Transport.ReadTimeout = readTOut0;
                        _modbus.MBMaster.Transport.WriteTimeout = writeTOut0;
                    }
                    else
                    {
                        _modbus.MBMaster.Transport.ReadTimeout = 1000;
                    }
                }
            }
            else
            {
                res = UpdateBootloader(filePath);

            }
            OnUpdateResult(res);
        }

        /// <summary>
        /// The first register is the start page times Pagesize, cast to ushort, so it stays whole
        /// only up to 65535; the second is the page count. StartPage 4 with 2048-byte pages sends
        /// 8192. The read timeout is 7 s for the erase and is restored whether the write fails or
        /// not.
        /// </summary>
        void ErasePages(ushort startAddress, ushort number)
        {
            int timeout0 = _modbus.MBMaster.Transport.ReadTimeout;
            _modbus.MBMaster.Transport.ReadTimeout = 7000;
            ushort[] data = new ushort[2];
            data[0] = (ushort)(startAddress * _settings.Pagesize);
            data[1] = number;
            try
            {
                _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareAdjustments, data);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _modbus.MBMaster.Transport.ReadTimeout = timeout0;
            }
        }
    }
}
