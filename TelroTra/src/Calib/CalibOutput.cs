/*
 * Fills entries from an input list into a '|'-separated calibration sheet and saves the result as
 * a timestamped CSV file. Write splits the sheet into rows and looks for a header row whose fourth
 * field equals an input entry. It then overwrites the fourth field of the value rows after that
 * header with the next input entries. All rows are appended to a file in a fixed folder, the path
 * is shown to the user, and the folder is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using TelroTra.SysData;

namespace TelroTra.Calib
{
    public class CalibOutput
    {
        private DateTime dateTime;
        private CalibrationBlockSheet calibSheet;

        public CalibOutput()
        {
            calibSheet = new CalibrationBlockSheet();
        }

        public void Write(List<string> input, string SerialNumber, string calibSheet)
        {
            string sPath = "C:\\BRIVATRA\\Calibration\\";
            dateTime = DateTime.Now;
            // Month, day, hour, minute and second are padded to two digits, so 5 becomes "05".
            string timeNow = 
                string.Format("_{0}_{1}_{2}_{3}_{4}_{5}", dateTime.Year, dateTime.Month.ToString("D2"), dateTime.Day.ToString("D2"),
                dateTime.Hour.ToString("D2"), dateTime.Minute.ToString("D2"), dateTime.Second.ToString("D2"));

            if (!Directory.Exists(sPath))
                Directory.CreateDirectory(sPath);
            // timeNow already starts with "_", so two underscores follow the serial number.
            var filePath = sPath + "Calibration_" + SerialNumber + "_" + timeNow + ".csv";

            // The calibSheet parameter, not the field, is split here, and each piece is one
            // comma-separated row.
            string[] dataArray = calibSheet.Split('|');

            // Write the calibration table
            for (int ii = 0; ii < input.Count; ii++)
            {
                int jj = 0;
                while (jj < dataArray.Length)
                {
                    string[] tmpS = dataArray[jj].Split(',');
                    // Only rows with exactly six fields are examined; the rest are written out
                    // unchanged.
                    if (tmpS.Length != 6)
                    { jj++; continue; }

                    // With input ["3","1.2","4.5"], the row "CHANNEL_NO,a,b,3,c,d" matches, and
                    // after skipping the column-name row, the next two rows receive "1.2" and
                    // "4.5".
                    if (tmpS[0] == "CHANNEL_NO" && tmpS[3] == input[ii])
                    {
                        ii++; // Skip this Header and start reading Column names
                        jj += 2; // Skip this Column name Header and start reading the following value Headers
                        try
                        {
                            while (true)
                            {
                                string[] hSub1 = dataArray[jj].Split(',');
                                string[] hSub2 = dataArray[jj + 1].Split(',');
                                // The row is rebuilt with a comma after every field, including the
                                // last.
                                hSub1[3] = input[ii];
                                dataArray[jj] = "";
                                foreach (var entry in hSub1)
                                    dataArray[jj] += entry + ",";
                                jj++; ii++;
                                // A next row whose fourth field is ";" ends the block, and reading
                                // past the array is caught and logged below.
                                if (hSub2[3] == ";")
                                    break;
                                if (ii >= input.Count)
                                    break;
                            }
                        } catch (Exception e) { HelperModule.Debug("CalibOutput.Write() :", e); }
                    }

                    if (ii >= input.Count)
                        break;

                    jj++;
                }

            }


            // Appends if the file already exists.
            using (var output = File.AppendText(filePath))
            {
                foreach (var entry in dataArray)
                    output.WriteLine(entry);
                output.Close();
            }
           

            MessageBox.Show("Calibration done \nFile located at : \n" + filePath);
            System.Diagnostics.Process.Start(sPath);
        }
    }
}
