/*
 * Exception thrown when a flash file's size, length or checksum is wrong, or its signature does
 * not fit the device.
 */
using System;

namespace Firmware
{
    public class InvalidFlashFileException : Exception
    {
        public InvalidFlashFileException()
        {
        }

        public InvalidFlashFileException(string message) : base(message)
        {
        }

        public InvalidFlashFileException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
