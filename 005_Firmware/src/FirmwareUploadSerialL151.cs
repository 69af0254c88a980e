/*
 * Uploads firmware over a serial Modbus link to a device written in whole 4096-byte sectors
 * numbered from 2. After a reset to boot, the signature the device returns is compared with four
 * bytes at offset 0x104 of the first sector. The number of 256-byte pages to program is written
 * before any data. Each sector then goes out as an address write, chunks of up to 246 bytes, and a
 * finish write, and a trailing partial sector is zero-padded. Port, baud rate and word order stay
 * as they are.
 */
using ModbusLib;
using System;
using System.IO;

namespace Firmware
{
    public class FirmwareUploadSerialL151 : FirmwareUpload
    {
        private const int SECTOR_BYTE_SIZE = 4096;
        private const int PAGE_BYTE_SIZE = 256;
        /// <summary>
        /// Sector numbers sent to the device start at 2, so file sector j goes out as j + 2.
        /// </summary>
        private const Byte SECTOR_OFFSET = 2;

        private System.IO.Ports.SerialPort _serialPort;

        public FirmwareUploadSerialL151() { }
        public FirmwareUploadSerialL151(ModbusLib.CS_Modbus modbus, System.IO.Ports.SerialPort serialPort, FirmwareUploadSettings settings) : base(modbus, settings)
        {
            _serialPort = serialPort;
        }
                
        public override void Upload(string filePath, int ReadTOut = 0, int WriteTOut = 0)
        {
            bool res = true;
            Byte[] signatureBytes;
            uint codeSignature;
            int cntSector = 0;
            int leftBytes = 0;
            byte[] firmwareSector = new byte[SECTOR_BYTE_SIZE];
            int j = 0;
            bool firstFlag = true;
            ushort[] data;

            ushort[] address = new ushort[1];
            ushort[] FlashSize = new ushort[1];
            NumTxBytes = 0;

            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    double proz = (double)100 / fs.Length;

                    cntSector = (int)fs.Length / SECTOR_BYTE_SIZE;
                    leftBytes = (int)fs.Length % SECTOR_BYTE_SIZE;
                    // A file shorter than one sector goes out as one zero-padded sector, so that
                    // its signature is checked and the flash size written like any other.
                    if (cntSector == 0) { cntSector = 1; leftBytes = 0; }
                    resetDeviceToBoot();
                    // The signature is read before any data is sent; an exception here goes to the
                    // catch below.
                    codeSignature = _modbus.GetCodeSignature();
                    for (; j < cntSector; j++)
                    {
                        address[0] = (ushort)(j + SECTOR_OFFSET);
                        OnUpdateSectorPos((address[0] - 1));
                        fs.Read(firmwareSector, 0, SECTOR_BYTE_SIZE);

                        if (firstFlag)
                        {
                            int offs = 0x104; // P-Block beginnt bei 0x100
                            firstFlag = false;
                            // BitConverter gives the bytes in host order, little-endian on common
                            // hosts, so the file must hold the signature's lowest byte at 0x104.
                            signatureBytes = BitConverter.GetBytes(codeSignature);
                            for (int t = 0; t < signatureBytes.Length; t++)
                            {
                                if (signatureBytes[t] != firmwareSector[offs])
                                {
                                    resetDeviceToBoot();
                                    throw new InvalidFlashFileException("Chosen file does not fit to device...");
                                }
                                offs++;
                            }
                            
                            // The page count covers the whole sectors, 16 pages each, plus one
                            // more sector for any remainder. A 10000-byte file has 2 full sectors
                            // and 1808 bytes left, so it gives 48 pages.
                            FlashSize[0] = (ushort)((cntSector * SECTOR_BYTE_SIZE) / PAGE_BYTE_SIZE);

                            if (leftBytes != 0)
                            {
                                FlashSize[0] = (ushort)(FlashSize[0] + 16);
                            }

                            WriteSectorAddress((ushort)MBRegisterAddresses.firmwareAdjustments, FlashSize);
                            System.Threading.Thread.Sleep(5);
                        }

                        int dataBytePos = 0; // Startadresse in Byte im Array

                        WriteSectorAddress((ushort)MBRegisterAddresses.firmwareUproadAddr, address);
                        // A sector takes 16 chunks of 246 bytes and one of 160, so 17 data writes.
                        // Progress is capped at the file length, because a short file sent as one
                        // padded sector packs more bytes than it holds.
                        while (dataBytePos < firmwareSector.Length)
                        {
                            OnUpdateDataBytePos(dataBytePos);
                            data = cpBytetoUInt16(firmwareSector, ref dataBytePos);
                            OnUpdateProgress((int)(proz * Math.Min(NumTxBytes, fs.Length)));
                            _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareUploadData, data);
                        }
                        //Write Sector
                        WriteSectorAddress((ushort)MBRegisterAddresses.firmwareUploadFinsh, address);
                    }
                    // The remainder goes out as sector cntSector + 2, zero-filled past leftBytes.
                    if (leftBytes > 0)
                    {
                        OnUpdateSectorPos(address[0]);
                        address[0] = (ushort)(cntSector + SECTOR_OFFSET);
                        for (int i = 0; i < SECTOR_BYTE_SIZE; i++)
                            firmwareSector[i] = 0x00;

                        fs.Read(firmwareSector, 0, leftBytes);
                        int dataBytePos = 0; // Startadresse in Byte im Array

                        WriteSectorAddress((ushort)MBRegisterAddresses.firmwareUproadAddr, address); //Startadresse
                        while (dataBytePos < firmwareSector.Length)
                        {
                            OnUpdateDataBytePos(dataBytePos);
                            data = cpBytetoUInt16(firmwareSector, ref dataBytePos);
                            _modbus.WriteMultipleRegisters((ushort)MBRegisterAddresses.firmwareUploadData, data);
                            OnUpdateProgress((int)(proz * Math.Min(NumTxBytes, fs.Length)));
                        }
                        WriteSectorAddress((ushort)MBRegisterAddresses.firmwareUploadFinsh, address);
                    }
                    // A final reset to boot follows the last finish write. Any earlier exception
                    // skips it and is reported instead, and the result event fires in both cases.
                    this.resetDeviceToBoot();
                }
            }
            catch (Exception ex)
            {
                res = false;
                OnUpdateException(ex);
            }
            OnUpdateResult(res);
        }

        /// <summary>
        /// Writes a control register with the read timeout raised to 5 s and restores the previous
        /// timeout whether the write succeeds or throws.
        /// </summary>
        void WriteSectorAddress(ushort address, ushort[] SectorAddress)
        {
            int timeout0 = _modbus.MBMaster.Transport.ReadTimeout;
            _modbus.MBMaster.Transport.ReadTimeout = 5000;
            try
            {
                _modbus.WriteMultipleRegisters(address, SectorAddress);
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
