/*
 * Reads the raw FRAM contents of the C3BaseBoard or C3Eload through CalibHelper, checks for the
 * 0x0A0A marker, and decodes the bytes into a timestamped CSV file. The field layout comes from a
 * default sheet held by FramSheet. That sheet is a '|'-separated list of comma-separated rows, and
 * each row's length, data type and mandatory flag decide how many bytes are consumed and how they
 * are rendered. Rows are consumed in sheet order from one shared CalibHelper read position, so the
 * sheet order must follow the FRAM byte order.
 */
using System;
using System.Text;
using System.Diagnostics;

using System.IO;

using System.Windows;


using TelroTra.SysData.Data;

using TelroTra.SysData.SysRead;
using AppFrameWork;

namespace TelroTra.SysData.SysRead
{
    public class FramReadDecoder
    {
        private DateTime mDateTime;

        private StreamWriter mFile;

        /// <summary>
        /// Length value that marks a reserved row: such a row writes "0" and skips this many bytes
        /// without reading them.
        /// </summary>
        private int RESERVED = 10;

        /// <summary>
        /// Holds the raw FRAM bytes and the shared ReadOffset that every decode step below reads
        /// from.
        /// </summary>
        private CalibHelper mFramData;

        /// <summary>
        /// Source of the default sheet layouts for each FRAM kind.
        /// </summary>
        private FramSheet mFramSheet;

        public FramReadDecoder()
        {
            mFramData = new CalibHelper();
            mFramSheet = new FramSheet();

        }

        /// <summary>
        /// Returns true only after the CSV is fully written. It returns false if the marker check
        /// fails, a row has an unknown data type, or anything throws. For a fRAM value other than
        /// the two handled ones, filePath stays "", so the StreamWriter constructor throws and the
        /// catch returns false.
        /// </summary>
        public Boolean Decode(FRAM fRAM)
        {
            Boolean isFirstBlock = true;

            int blockCnt = 0;

            string[] Sheet = new string[1];

            try
            {

                string directoryDrive = @"C:\BRIVATRA\USBPD-C2-Calibration\Fram Sheet\";
                mDateTime = DateTime.Now;
                // Builds a suffix in the form _yyyy_MM_dd_HH_mm_ss with zero-padded parts. Because
                // it already starts with "_", the file names below get two underscores before the
                // year.
                string mTimeString = string.Format("_{0}_{1}_{2}_{3}_{4}_{5}", mDateTime.Year, mDateTime.Month.ToString("D2"), mDateTime.Day.ToString("D2"), mDateTime.Hour.ToString("D2"), mDateTime.Minute.ToString("D2"), mDateTime.Second.ToString("D2"));

                string filePath = "";
                if (fRAM == FRAM.C3BaseBoard)
                {

                    // Check the folder
                    directoryDrive = directoryDrive + @"Base Board\";
                    if (!Directory.Exists(directoryDrive))
                        Directory.CreateDirectory(directoryDrive);

                    filePath = directoryDrive + @"Qi Base Board FramSheet" + "_" + mTimeString + ".csv";


                    // Clears the buffer first so bytes from an earlier decode cannot mix with this
                    // read.
                    mFramData.RawData.Clear();

                    mFramData.GetFRAMdata(FRAM.C3BaseBoard);

                    // The offset is set to -1 both before and after the marker check. This way the
                    // tag loop starts from the same position the check read from, and the marker
                    // is decoded again as the "0A0A" row.
                    mFramData.ReadOffset = -1 ;
                    int ChkRom = mFramData.Get2ByteInt();

                    // FRAM Rom CHeck
                    if (ChkRom != 0x0A0A)
                        return false;

                    mFramData.ReadOffset = -1;

                }
                else if (fRAM == FRAM.C3Eload)
                {

                    // Check the folder
                    directoryDrive = directoryDrive + @"Eload\";
                    if (!Directory.Exists(directoryDrive))
                        Directory.CreateDirectory(directoryDrive);

                    filePath = directoryDrive + @"Qi Eload FramSheet" + "_" + mTimeString + ".csv";

                    mFramData.RawData.Clear();

                    mFramData.GetFRAMdata(FRAM.C3Eload);


                    mFramData.ReadOffset = -1;
                    int ChkRom = mFramData.Get2ByteInt();

                    // FRAM Rom CHeck
                    if (ChkRom != 0x0A0A)
                        return false;

                    mFramData.ReadOffset = -1;
                }


                // The CSV is only created after the marker check passes, so a failed check leaves
                // no file.
                mFile = new System.IO.StreamWriter(filePath);

                String[] orgHdrLine = new String[0];

                // Load Default Cal Sheet
                if (fRAM == FRAM.C3BaseBoard)
                {
                    // Each '|'-separated part is one sheet row; Sheet gets one slot per row.
                    var mRev3DefaultFram = mFramSheet.C3Rev1Baseboard.Split('|');
                    Sheet = new string[mRev3DefaultFram.Length];
                    // Temp init
                    orgHdrLine = new String[mRev3DefaultFram.Length];
                    orgHdrLine = mRev3DefaultFram;
                }
                else if (fRAM == FRAM.C3Eload)
                {
                    var mRev3DefaultFram = mFramSheet.C3Re1EloadTemp.Split('|');
                    Sheet = new string[mRev3DefaultFram.Length];
                    // Temp init
                    orgHdrLine = new String[mRev3DefaultFram.Length];
                    orgHdrLine = mRev3DefaultFram;
                }


                else
                    System.Windows.MessageBox.Show("Default FRAM sheet was not found");

                // Read And Validate Tag Name
                for (int n = 1; n < orgHdrLine.Length; n++)
                {

                    string value = "";

                    // Row fields are tag, hex address, decimal length, data type, a text column
                    // copied through, and the mandatory flag.
                    string[] mTemp = orgHdrLine[n].Split(',');
                    // Rows with fewer than five fields, such as blank lines, are skipped without
                    // consuming any bytes.
                    if (mTemp.Length < 5)
                        continue;


                    FRAM_ID mParseTag_Old = FRAM_ID.NONE;
                    Enum.TryParse(mTemp[0], out mParseTag_Old);


                    // The first BLOCK_START leaves blockCnt at 0 and each later one adds one, so
                    // three BLOCK_START rows give 2.
                    if (mParseTag_Old == FRAM_ID.BLOCK_START)
                    {
                        if (!isFirstBlock)
                            blockCnt++;
                        else
                            isFirstBlock = false;
                    }


                    // Address Converting
                    UInt32 initial = Convert.ToUInt32(mTemp[1], 16);
                    // Length Converting
                    int length = Convert.ToInt32(mTemp[2], 10);
                    // Data Type Converting
                    string data_type = mTemp[3];
                    // Original Raw data Parsing
                    var inBuffer = new byte[length];
                    // Mandatory Converting
                    int mandatory = Convert.ToInt32(mTemp[5], 10);

                    // Example: the row "TAG,0010,2,W,note,0" is not mandatory, has length 2 and a
                    // type other than "0A0A", so its value comes from Get2ByteInt.
                    if (mandatory == 1)
                    {
                        data_type = data_type.ToUpper();
                        // Single-character types ";", "A", "V" and "C" read one byte and show it
                        // as a character. Longer type names read length characters, and any other
                        // type, including an empty one, aborts the decode.
                        if (data_type == ";" || data_type == "A" || data_type == "V" || data_type == "C")
                        {
                            value = ((char)mFramData.Get1ByteInt()).ToString();
                        }
                        else if (data_type.Length > 1)
                        {
                            value = mFramData.GetString(length);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Fram Data currupted : Line " + n.ToString() + ", Value : " + data_type);
                            return false;
                        }
                    }
                    else
                    {
                        // An empty type consumes no bytes and leaves the value column empty.
                        if (data_type == "")
                        {
                            data_type = "0";
                        }
                        else if(data_type == "0A0A")
                        {
                            // The marker row shows its literal text and steps past its two bytes.
                            value = data_type;
                            mFramData.ReadOffset += 2;
                        }
                        else if (length == 2 && data_type != "0A0A")
                        {              
                            value = mFramData.Get2ByteInt().ToString();
                        }
                        else if (length == 1)
                        {
                            value = mFramData.Get1ByteInt().ToString();
                        }
                        else if (length == RESERVED)
                        {
                            value = "0";
                            mFramData.ReadOffset += RESERVED;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Fram Data currupted : Line " + n.ToString() + ", Value : " + data_type);
                            return false;
                        }
                    }

                    //------------------------------------------- End 

                    // Display Temp
                    Sheet[n-1] = mTemp[0] + "," + mTemp[1] + "," + mTemp[2] + "," +  value+ ","  + mTemp[4] + "," + mTemp[5];
                    // The decoded value replaces the data-type column in the output row; the other
                    // columns are copied from the sheet row.
                    mFile.WriteLine(Sheet[n - 1]);
                }

                mFile.Close();

                // Resets the read position after a successful decode.
                mFramData.ReadOffset = 0;
                System.Windows.MessageBox.Show("Excel file is Genetrated - " + filePath);
                // Opens the output folder after the user has been told the file path.
                Process.Start(directoryDrive);
            }
            catch (Exception el)
            {
                // Any exception, such as a malformed hex address or an unwritable path, is logged
                // and turned into a false result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TelroTra : ExcelWrite() " + el);
                System.Windows.MessageBox.Show("Default Caibration File is Missing");
                return false;
            }

            return true;
        }

    }
}
