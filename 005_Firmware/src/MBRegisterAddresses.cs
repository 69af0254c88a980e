namespace Firmware
{
    /// <summary>
    /// Boot loader registers for page-wise flash uploads (the same addresses FA500Update uses).
    /// </summary>
    public enum MBRegisterAddresses : ushort
    {
        firmwareAdjustments = 0xEE48,
        firmwareUproadAddr = 0xEE52,
        firmwareUploadData = 0xEE5C,
        firmwareUploadFinsh = 0xEE66
    }
}
