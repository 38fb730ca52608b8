using System;
using System.Collections.Generic;
using System.Text;

namespace TelroTra
{
    /// <summary>
    /// Reads a FRAM image from the controller (READ_FRAM through Qi_Controller) and walks it
    /// with a cursor that points at the last byte consumed (-1 before the first byte). Values
    /// are little-endian.
    /// </summary>
    public class CalibHelper
    {
        public List<byte> RawData = new List<byte>();
        public int ReadOffset = -1;

        public CalibHelper()
        {
        }

        /// <summary>
        /// Reads the image of the given FRAM into RawData and returns it; empty when the
        /// controller cannot be reached.
        /// </summary>
        public List<byte> GetFRAMdata(FRAM fram)
        {
            RawData = new Qi_Controller().ReadFRAM(fram);
            ReadOffset = -1;
            return RawData;
        }

        /// <summary>The next byte; 0 past the end.</summary>
        public int Get1ByteInt()
        {
            ReadOffset++;
            if (ReadOffset < 0 || ReadOffset >= RawData.Count)
                return 0;
            return RawData[ReadOffset];
        }

        /// <summary>The next two bytes, low byte first; 0 past the end.</summary>
        public int Get2ByteInt()
        {
            ReadOffset++;
            if (ReadOffset < 0 || ReadOffset + 1 >= RawData.Count)
                return 0;
            int value = RawData[ReadOffset] | (RawData[ReadOffset + 1] << 8);
            ReadOffset++;
            return value;
        }

        /// <summary>The next length bytes as text, NUL padding removed.</summary>
        public string GetString(int length)
        {
            byte[] buffer = new byte[length];
            for (int i = 0; i < length; i++)
            {
                ReadOffset++;
                if (ReadOffset >= 0 && ReadOffset < RawData.Count)
                    buffer[i] = RawData[ReadOffset];
            }
            return Encoding.UTF8.GetString(buffer).Replace("\0", "");
        }
    }
}
