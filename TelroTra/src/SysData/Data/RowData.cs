/*
 * Holds one row describing an FRAM region: the FRAM ID, start address, byte count, and the value
 * as text and as raw bytes.
 */
namespace TelroTra.SysData.Data
{
    public class RowData
    {
        public FRAM_ID FramID { get; set; } = FRAM_ID.NONE;

        public FRAM_Blocks FramBlock { get; set; } = FRAM_Blocks.NONE;

        public uint StartAddress { get; set; } = 0;

        public int NumberOfBytes { get; set; } = 0;

        public string StringValue { get; set; } = "";

        /// <summary>
        /// The constructor stores the reference to the array it is given, so later changes to that
        /// array show up here.
        /// </summary>
        public byte[] ByteValue { get; set; } = null;

        public string Description { get; set; } = "";

        /// <summary>
        /// FramBlock and Description are not set here, so they keep their initializer defaults
        /// until assigned.
        /// </summary>
        public RowData(FRAM_ID framID, uint startAddress, int noOfBytes, string stringValue, byte[] byteValue)
        {

            this.FramID = framID;
            this.StartAddress = startAddress;
            this.NumberOfBytes = noOfBytes;
            this.StringValue = stringValue;
            this.ByteValue = byteValue;
        }
    }
}
