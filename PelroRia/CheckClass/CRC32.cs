/*
 * Computes a table-driven checksum over a stream. The constructor fills a 256-entry lookup table
 * once, and GetCrc32 then reads the stream in 1024-byte chunks and folds each byte through that
 * table.
 */
using System.IO;

namespace PelroRia.CheckClass
{
    /// <summary>
    /// crc校验值
    /// </summary>
    public class CRC32
    {
        private const int BUFFER_SIZE = 1024;

        private uint[] tables;
        /// <summary>
        /// 创建一个crc的校验类
        /// </summary>
        /// <param name="stream">stream流</param>
        /// <returns>返回校验值</returns>
        public uint GetCrc32(Stream stream)
        {
            // The value starts with all bits set and is inverted on return, so an empty stream
            // yields 0.
            uint value = 0xffffffff;

            byte[] buffer;

            int size;

            int readSize;

            buffer = new byte[BUFFER_SIZE];
            while (true)
            {
                // Reading starts at the stream's current position and runs to its end; the stream
                // is neither rewound nor closed here.
                size = stream.Read(buffer, 0, BUFFER_SIZE);

                if (size <= 0)
                {
                    break;
                }

                readSize = 0;

                while (readSize < size)
                {
                    // The byte is XORed with the low byte of the running value to pick a table
                    // entry, and that entry is XORed into the value shifted right by 8.
                    value = (value >> 8) ^ tables[buffer[readSize++] ^ (value & 0xff)];
                }
            }

            return (~value);
        }

        /// <summary>
        /// public Crc32校验值
        /// </summary>
        public CRC32()

        {

            uint poly = 0xedb88320;

            uint i, j, value;



            tables = new uint[256];



            // Each entry is byte i pushed through eight bit-steps: shift right, and XOR in poly
            // whenever the bit shifted out was 1.
            for (i = 0; i < 0x100; i++)

            {

                value = i;

                j = 8;

                while (j > 0)

                {

                    if ((value & 1) == 1)

                        value = (value >> 1) ^ poly;

                    else

                        value >>= 1;

                    j--;

                }

                tables[i] = value;

            }

        }
    }
}
