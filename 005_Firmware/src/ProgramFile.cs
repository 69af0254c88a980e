/*
 * Parses and checks a firmware image. A 116-byte header is read into Header at an offset the
 * caller gives, and then the whole file is verified against the header's length and a 32-bit word
 * sum. Read fills Header, and it parses the header before Verify because the length check uses
 * Header.Length. Failures throw InvalidFlashFileException, and ReadCodeSigBoot reads one 32-bit
 * value at byte 304 by itself.
 */
using System;
using System.IO;

namespace Firmware
{
    public class ProgramFile
    {
        public class HeaderInfomation
        {
            public uint Length;					/* 0-3   length of the linked binary in bytes (excl. header)			    */
            public uint Crc;						/* 4-7   checksum of linked binary and header							*/
            public uint CodeSignature;			    /* 8-11  unique code signature														*/
            public uint CodeVersion;				/* 12-15 code version																*/
            public String CodeVersionString;
            public uint PackDate;				    /* 16-19 UNIX time of code packing timestamp in seconds since 1.1.1970	*/
            public DateTime PackDateW;
            public String ProjectName;			    /* 20-35 projectname																*/
            public String CompileDate;			    /* 36-51 compile date																*/
            public String CompileTime;			    /* 52-67 compile time																*/
            public String CopyRight;				/* 68-115 copyright																	*/
        }

        public HeaderInfomation Header = new HeaderInfomation();

        private const int HEADER_SIZE = 116;

        /// <summary>
        /// The file must be longer than headerOffset + 116 bytes. Numbers are taken in host byte
        /// order by BitConverter, and strings are single bytes widened to char, in the order of the
        /// layout above.
        /// </summary>
        private void ReadHeader(string filePath, int headerOffset)
        {
            byte[] headerarray = new byte[headerOffset + HEADER_SIZE];
            int idx = 0;
            // open and read start of file
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (fs.Length <= headerOffset + HEADER_SIZE)
                    throw new InvalidFlashFileException("corrupt flash file.... (file is too small)");

                fs.Position = headerOffset;
                fs.Read(headerarray, 0, HEADER_SIZE);
            }
            // convert into structure
            Header.Length = ReadU32(headerarray, ref idx);
            Header.Crc = ReadU32(headerarray, ref idx);

            Header.CodeSignature = ReadU32(headerarray, ref idx);
            Header.CodeVersion = ReadU32(headerarray, ref idx);
            Header.CodeVersionString = ToVersionString(Header.CodeVersion);
            Header.PackDate = ReadU32(headerarray, ref idx);
            Header.PackDateW = ToCSharpTime(Header.PackDate);

            Header.ProjectName = ReadString(headerarray, ref idx, 16);
            Header.CompileDate = ReadString(headerarray, ref idx, 16);
            Header.CompileTime = ReadString(headerarray, ref idx, 16);
            Header.CopyRight = ReadString(headerarray, ref idx, 48);
        }

        public void Read(string filePath, int headerOffset)
        {
            // read header
            ReadHeader(filePath, headerOffset);
            Verify(filePath);
        }

        /// <summary>
        /// Reads the first 308 bytes and returns the 32-bit value at bytes 304–307, with no header
        /// offset applied.
        /// </summary>
        public uint ReadCodeSigBoot(string filePath)
        {
            byte[] data = new byte[308];
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.Read(data, 0, 308);
            }
            int idx = 304;
            return ReadU32(data, ref idx);
        }

        /// <summary>
        /// The sum starts at position 0, so the check covers the whole file, including anything
        /// before the header offset; a file passes only if its sum wraps to exactly 0.
        /// </summary>
        private void Verify(string filePath)
        {
            // open and read start of file
            using (FileStream fs = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // incomplete file
                if (fs.Length < Header.Length)
                    throw new InvalidFlashFileException("corrupt flash file.... (header length does not match file length)");

                // calc crc
                if (CalcCrc(fs) != 0)
                    throw new InvalidFlashFileException("corrupt flash file.... (crc not correct)");
            }
        }

        /// <summary>
        /// Adds each 4-byte word, and the sum wraps on overflow; 1 to 3 trailing bytes count as one
        /// word padded with zeros. A 10-byte file adds bytes 0–3, then bytes 4–7, then bytes 8 and
        /// 9 as the low half of a third word.
        /// </summary>
        private UInt32 CalcCrc(FileStream fs)
        {
            byte[] data = new byte[4];
            int remaining = (int)(fs.Length % 4);
            long end = fs.Length - remaining;
            UInt32 sum = 0;

            while (end != fs.Position)
            {
                fs.Read(data, 0, 4);
                sum += BitConverter.ToUInt32(data, 0);
            }

            if (remaining > 0)
            {
                Array.Clear(data, 0, data.Length);
                fs.Read(data, 0, remaining);

                UInt32 mask = 0;

                switch (remaining)
                {
                    case 1: mask = 0xFF; break;
                    case 2: mask = 0xFFFF; break;
                    case 3: mask = 0xFFFFFF; break;
                }

                sum += BitConverter.ToUInt32(data, 0) & mask;
            }

            return sum;
        }

        protected UInt32 ReadU32(byte[] data, ref int idx)
        {
            UInt32 ret = BitConverter.ToUInt32(data, idx);
            idx += 4;

            return ret;
        }

        /// <summary>
        /// Takes exactly size bytes and cuts at the first NUL: "ABC" followed by zeros in 16 bytes
        /// gives "ABC", while 16 non-NUL bytes are kept whole. idx always moves by size.
        /// </summary>
        private static string ReadString(byte[] data, ref int idx, int size)
        {
            char[] name = new char[size];
            for (int i = 0; i < size; i++)
            {
                name[i] = (char)data[idx++];
            }

            var str = new string(name);
            int end = str.IndexOf('\0');
            return end < 0 ? str : str.Substring(0, end);
        }

        /// <summary>
        /// Same format as Codeversion2String: 0x0002000C gives "2.12".
        /// </summary>
        protected static String ToVersionString(UInt32 version)
        {
            return (version >> 16).ToString() + "." + (version & 0xffff).ToString("D2");
        }

        /// <summary>
        /// Adds unixTime seconds to the Unix epoch with DateTimeKind Unspecified; 86400 gives one
        /// day after the epoch.
        /// </summary>
        protected static DateTime ToCSharpTime(UInt64 unixTime)
        {
            return (new DateTime(1970, 1, 1)).AddSeconds(unixTime);
        }
    }
}
