/*
 * Raised when a flash or font file is too short for its header or its signature does not fit the
 * device.
 */
using System;

namespace FA450_ModBusLib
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
