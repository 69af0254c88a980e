/*
 * Uploads an application image over Ethernet Modbus through WriteExtFlash, then resets the device
 * to boot and polls GetStatusConn while it restarts. The image's signature must match the one from
 * GetCodeSignatureApp. The blocks the image covers are erased one at a time, and the image is
 * written in zero-padded 240-byte frames from address 0. The transfer fills roughly the first half
 * of the progress bar and the wait fills the second half; the result event fires after success or
 * any caught failure.
 */
using ModbusLib;
using System;
using System.IO;
using System.Threading;

namespace Firmware
{
    public class FirmwareUploadEthernet : FirmwareUpload
    {
        public FirmwareUploadEthernet(ModbusLib.CS_Modbus modbus, FirmwareUploadSettings settings) : base(modbus, settings)
        {
        }
                
        public override void Upload(string filePath, int ReadTOut = 0, int WriteTOut = 0)
        {
            bool res = true;
            int dataBytePos = 0;
            int cntBlock1k;
            uint address = 0;
            ushort[] data = new ushort[120];

            try
            {
                CheckFirmware(filePath, _modbus.GetCodeSignatureApp());

                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Half the bar for the transfer: progress is 50 × bytes written / file length.
                    double proz = (double)50 / fs.Length;
                    long cntFrames = fs.Length / 240;
                    if ((fs.Length % 240) > 0) cntFrames++;
                    byte[] fileData = new byte[cntFrames * 240];
                    fs.Read(fileData, 0, (int)fs.Length);
                    // The block count rounds up: a 2500-byte file with 1024-byte blocks erases 3
                    // blocks, at 0, 1024 and 2048.
                    cntBlock1k = (int)(fs.Length / _settings.ExternalFlashBlocksize);
                    if ((fs.Length % _settings.ExternalFlashBlocksize) != 0) cntBlock1k++;

                    DateTime waitStart;
                    int maxWaitSeconds;
                    int transferProgress;
                    double progressPerSecond;
                    uint nSeconds;

                    if (cntBlock1k > 0)
                    {
                        for (uint i = 0; i < cntBlock1k; i++)
                        {
                            address = i * (uint)_settings.ExternalFlashBlocksize;
                            _modbus.EraseExtFlash(address, 1);
                        }
                    }

                    address = 0;
                    while (dataBytePos < (cntFrames * 240))
                    {
                        MemCopyBytesToMB(ref data, 0, ref fileData, dataBytePos, 240);
                        _modbus.WriteExtFlash(address, data);
                        dataBytePos += 240;
                        address += 240;
                        OnUpdateDataBytePos(dataBytePos);
                        OnUpdateProgress((int)(proz * dataBytePos));
                    }

                    _modbus.setFactoryMode();

                    // Any exception from the reset is dropped; whether the device came back is
                    // judged only by the status loops below.
                    try
                    {
                        resetDeviceToBoot(); 
                    }
                    catch
                    { 
                    }

                    waitStart = DateTime.Now;
                    maxWaitSeconds = 30;
                    transferProgress = (int)(proz * dataBytePos);
                    // The 30-second wait adds 50/30 ≈ 1.67 points a second, so a full wait lands
                    // at the transfer figure plus 50.
                    progressPerSecond = (double)1 / maxWaitSeconds * 50;
                    nSeconds = 0;
                    // Waits up to 30 s while the status still reads 0. nSeconds carries over into
                    // the next loop, so that loop's limit of 50 counts this wait too.
                    while ((_modbus.GetStatusConn() == 0) && (nSeconds < maxWaitSeconds))
                    {
                        Thread.Sleep(1000);
                        nSeconds++;
                        OnUpdateProgress((int)(transferProgress + progressPerSecond * nSeconds));
                    }
                    waitStart = DateTime.Now;
                    // Polls once a second; it ends when the status reads 0, when nSeconds reaches 50,
                    // or after 20 s, which counts as failure.
                    while ((_modbus.GetStatusConn() != 0) && (nSeconds < 50))
                    {
                        if ((DateTime.Now - waitStart).TotalSeconds > 20)
                        {
                            res = false;
                            break;
                        }
                        Thread.Sleep(1000);
                        nSeconds++;
                        OnUpdateProgress((int)(transferProgress + progressPerSecond * nSeconds));
                    }
                    OnUpdateProgress(100);
                }
            }
            catch (Exception ex)
            {
                res = false;
                OnUpdateException(ex);
            }
            OnUpdateResult(res);
        }
    }
}
