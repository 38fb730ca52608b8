/*
 * Loads per-coil grids of six-column numbers into the shared map
 * CalibrationHelper.LossTableDefaultVals, keyed by AppFrameWork.CoilType. GetOffsetValues reads
 * every .gbit file in the AppData\OffsetBitFiles folder. It takes the coil from the file name and
 * parses each comma-separated line into one row of an RPPOffsettable grid. A file that yields no
 * rows, or whose first cell is zero, is replaced by the built-in table that
 * UpdateCoilLossTableString parses from text held in code. When the folder holds no .gbit file at
 * all, UpdateDefaultData fills the map with built-in tables for 21 coil types, and because each
 * loader assigns a new dictionary, the one that runs last decides the map's contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace TelroTra
{
    /// <summary>
    /// Keeps no state of its own; both public methods write their results into the static
    /// CalibrationHelper.LossTableDefaultVals, so the map's readers see a finished load only after
    /// the call returns.
    /// </summary>
    public class LossTableOffset
    {
        public LossTableOffset()
        {
        }

        /// <summary>
        /// Rebuilds the map from disk, one entry per .gbit file. Directory.GetFiles throws
        /// DirectoryNotFoundException if the folder is missing. An exception part-way through, from
        /// a row with too many fields or a duplicate key, leaves the map holding only the coils
        /// added before it.
        /// </summary>
        public void GetOffsetValues()
        {
            // Assigning a new dictionary drops every entry from an earlier load, while code that
            // kept a reference to the old dictionary still sees the old entries.
            CalibrationHelper.LossTableDefaultVals = new Dictionary<AppFrameWork.CoilType, RPPOffsettable>();
            // The folder path is the AppDataFolder text followed directly by
            // "AppData\OffsetBitFiles\", so that text needs its own trailing separator for the
            // path to land inside it.
            string[] files = Directory.GetFiles(AppFrameWork.FWAppObj.FWHost.AppDataFolder + "AppData\\OffsetBitFiles\\", "*.gbit");
            // Files are handled in the order Directory.GetFiles returns, which is not guaranteed;
            // the order matters only for which of two clashing files reaches Add second and
            // throws.
            for (int i = 0; i < files.Length; i++)
            {
                // The file name without its extension is the coil name, e.g. "MPW_B4.gbit" gives
                // "MPW_B4".
                string strFilename = Path.GetFileNameWithoutExtension(files[i]);
                string strFileCsv = Path.GetDirectoryName(files[i]) + "\\" + strFilename + ".csv";
                AppFrameWork.CoilType curCoil;
                // The return value is not checked. A name that matches no CoilType member leaves
                // curCoil at the enum's default value, and the table is still added under that
                // key. The match is case-sensitive. Two files that resolve to the same coil make
                // the second Add throw ArgumentException.
                Enum.TryParse(strFilename, out curCoil);
                RPPOffsettable covlDefVals = new RPPOffsettable();
                using (StreamReader sr = new StreamReader(files[i]))
                {
                    // Reads the whole file at once; each '\n' ends a row, and the '\r' of a CRLF
                    // line ending stays on the row's last field until the inner loop strips it.
                    String line = sr.ReadToEnd();
                    string[] fileLines1dim = line.Split('\n');
                    // The row count is the number of pieces, less the empty piece left after a
                    // final newline. Example: "a\nb\n" splits into 3 pieces and gives 2 rows, and
                    // "a\nb" splits into 2 pieces and also gives 2 rows.
                    covlDefVals.doffvalues = new double[fileLines1dim[fileLines1dim.Length - 1] == "" ? fileLines1dim.Length - 1 : fileLines1dim.Length, 6];
                    // A blank line in the middle still takes a row of the grid and stays all
                    // zeros, whether it is empty or holds only '\r'.
                    for (int j = 0; j < fileLines1dim.Length; j++)
                    {
                        // The trailing empty piece after a final newline has an index equal to the
                        // row count, so skipping it keeps the write below inside the grid.
                        if (fileLines1dim[j] != "")
                        {
                            string[] vals = fileLines1dim[j].Split(',');
                            // Fields fill columns 0 to 5 by position; a line with fewer than six
                            // fields leaves the rest at 0, and a seventh field indexes past the
                            // six columns and throws IndexOutOfRangeException.
                            for (int k = 0; k < vals.Length; k++)
                            {
                                // A space keeps the value parseable because NumberStyles.Float
                                // allows trailing white space; e.g. "0.144\r" becomes "0.144 " and
                                // parses as 0.144.
                                if (vals[k].Contains('\r'))
                                    vals[k] = vals[k].Replace('\r', ' ');
                                // A blank or unparsable field, such as the empty fields at the end
                                // of a table's last row, is stored as 0. The parse uses the
                                // invariant culture, so a dot is always the decimal separator.
                                double.TryParse(vals[k], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double valuereslt);
                                covlDefVals.doffvalues[j, k] = valuereslt;
                            }
                        }
                    }
                }
                // Length counts every cell, rows times 6, so it exceeds 2 as soon as there is one
                // row. A one-line file gives 6, and an empty file gives 0 and takes the built-in
                // table.
                if (covlDefVals.doffvalues.Length > 2)
                {
                    // A first cell of 0 discards the whole file for the built-in table. That
                    // happens when the first line starts with 0, is blank, or holds a non-numeric
                    // header such as column titles, since a failed parse stores 0.
                    if (covlDefVals.doffvalues[0, 0] != 0)
                        CalibrationHelper.LossTableDefaultVals.Add(curCoil, covlDefVals);
                    else
                        CalibrationHelper.LossTableDefaultVals.Add(curCoil, UpdateCoilLossTableString(curCoil));
                }
                else
                    CalibrationHelper.LossTableDefaultVals.Add(curCoil, UpdateCoilLossTableString(curCoil));
            }
            // Built-in tables load only when the folder holds no .gbit file at all; if one or more
            // files exist, coils without a file get no entry in the map.
            if (files.Length == 0)
                UpdateDefaultData();
        }

        /// <summary>
        /// Replaces the map with built-in tables for 21 coil types, one Add per type, each grid
        /// parsed afresh by UpdateCoilLossTableString. Adding a key already in the map throws
        /// ArgumentException, so each coil name appears once in this list.
        /// </summary>
        public void UpdateDefaultData()
        {
            CalibrationHelper.LossTableDefaultVals = new Dictionary<AppFrameWork.CoilType, RPPOffsettable>();
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B2B10__30KHz100KHz, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B2B10__30KHz100KHz));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B3TX, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B3TX));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B3RX, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B3RX));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B2120__30KHz100KHz, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B2120__30KHz100KHz));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B2120__100KHz205KHz, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B2120__100KHz205KHz));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B4, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B4));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B8, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B8));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B9, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B9));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B10, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B10));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B11, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B11));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B12, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B12));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B13, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B13));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B14, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B14));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B15, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B15));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B17, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B17));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B20, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B20));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B19, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B19));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B18, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B18));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B21, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B21));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B22, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B22));
            CalibrationHelper.LossTableDefaultVals.Add(AppFrameWork.CoilType.MPW_B23, UpdateCoilLossTableString(AppFrameWork.CoilType.MPW_B23));
        }

        /// <summary>
        /// Turns the built-in text for one coil into a grid. An if-else chain picks a string of
        /// CRLF-ended lines, then the same split-and-parse steps as GetOffsetValues fill a new
        /// RPPOffsettable. A coil with no branch keeps the empty string and gets a grid with zero
        /// rows.
        /// </summary>
        private RPPOffsettable UpdateCoilLossTableString(AppFrameWork.CoilType coil)
        {
            string fileLines = "";
            RPPOffsettable covlDefVals = new RPPOffsettable();
            // Several coils carry the same numbers in separate branches: MPW_B2B10__30KHz100KHz,
            // MPW_B8 and MPW_B9; MPW_B3TX and MPW_B4; MPW_B10, MPW_B11 and MPW_B12; MPW_B14,
            // MPW_B19, MPW_B20 and MPW_B23; MPW_B13 and MPW_B21; MPW_B18 and MPW_B22. Editing one
            // branch leaves the others as they were. Tables run from 3 rows
            // (MPW_B2120__30KHz100KHz) to 16 rows (the MPW_B14 group).
            if (coil == AppFrameWork.CoilType.MPW_B2B10__30KHz100KHz)
                fileLines = "0.778,0.547,0.231,0.130,0.667,0.144\r\n1.399,1.082,0.317,0.259,1.690,-0.121\r\n" +
                    "2.933,2.175,0.758,0.520,1.783,-0.169\r\n3.429,2.528,0.901,0.600,1.009,0.295\r\n" +
                    "3.921,2.923,0.998,0.697,2.862,-0.996\r\n4.595,3.319,1.276,0.794,1.415,0.153\r\n" +
                    "5.227,3.800,1.427,0.901,3.196,-1.452\r\n5.894,4.166,1.728,0.995,1.874,-0.137\r\n" +
                    "6.548,4.623,1.925,1.100,3.679,-2.123\r\n7.309,5.027,2.282,1.197,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B3TX)
                fileLines = "1.797,1.497,0.3,0.215,2.953,-0.335\r\n2.591,2.054,0.537,0.295,0.478,0.396\r\n" +
                    "3.621,3.018,0.603,0.433,3.625,-0.967\r\n4.273,3.446,0.827,0.495,1.827,-0.077\r\n" +
                    "5.156,4.146,1.010,0.595,1.958,-0.155\r\n6.021,4.819,1.202,0.693,0.859,0.607\r\n" +
                    "6.847,5.555,1.292,0.798,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B3RX)
                fileLines = "0.267,0.129487,0.137513,0.031,0.60425,0.11878125\r\n0.420,0.263151,0.156849,0.063,0.842552239,0.103768209\r\n" +
                    "0.758,0.5447,0.2133,0.130,1.087620155,0.07190938\r\n" +
                    "1.437,1.083397,0.353603,0.259,1.715170886,-0.090626259\r\n2.376,1.7514,0.6246,0.417,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B2120__30KHz100KHz)
                fileLines = "0.387,0.208768,0.178232,0.0280,1.959931034,0.123353931\r\n0.662,0.42693,0.23507,0.057,1.974390244,0.122529756\r\n" +
                    "1.052,0.73598,0.316020,0.098,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B2120__100KHz205KHz)
                fileLines = "0.989,0.769692,0.219308,0.1540000,1.1393,0.0439\r\n1.234,0.96798,0.26602,0.195,1.1762,0.0367\r\n" +
                    "1.930,1.531068,0.398932,0.308,1.4757,-0.0556\r\n2.496,1.96868,0.52732,0.395,1.4950,-0.0632\r\n" +
                    "3.131,2.455674,0.675326,0.494,1.7666,-0.1974\r\n3.988,3.09008,0.89792,0.62,1.9304,-0.2990\r\n" +
                    "4.472,3.435088,1.036912,0.692,2.0760,-0.3997\r\n5.176,3.931488,1.244512,0.792,2.3017,-0.5784\r\n" +
                    "5.899,4.42432,1.47468,0.892,2.5959,-0.8409\r\n6.651,4.919324,1.731676,0.991,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B4)
                fileLines = "1.797,1.497,0.3,0.215,2.953,-0.335\r\n2.591,2.054,0.537,0.295,0.478,0.396\r\n" +
                    "3.621,3.018,0.603,0.433,3.625,-0.967\r\n4.273,3.446,0.827,0.495,1.827,-0.077\r\n" +
                    "5.156,4.146,1.010,0.595,1.958,-0.155\r\n6.021,4.819,1.202,0.693,0.859,0.607\r\n" +
                    "6.847,5.555,1.292,0.798,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B8)
                fileLines = "0.778,0.547,0.231,0.130,0.667,0.144\r\n1.399,1.082,0.317,0.259,1.690,-0.121\r\n" +
                    "2.933,2.175,0.758,0.520,1.783,-0.169\r\n3.429,2.528,0.901,0.600,1.009,0.295\r\n" +
                    "3.921,2.923,0.998,0.697,2.862,-0.996\r\n4.595,3.319,1.276,0.794,1.415,0.153\r\n" +
                    "5.227,3.800,1.427,0.901,3.196,-1.452\r\n5.894,4.166,1.728,0.995,1.874,-0.137\r\n" +
                    "6.548,4.623,1.925,1.100,3.679,-2.123\r\n7.309,5.027,2.282,1.197,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B9)
                fileLines = "0.778,0.547,0.231,0.130,0.667,0.144\r\n1.399,1.082,0.317,0.259,1.690,-0.121\r\n" +
                    "2.933,2.175,0.758,0.520,1.783,-0.169\r\n3.429,2.528,0.901,0.600,1.009,0.295\r\n" +
                    "3.921,2.923,0.998,0.697,2.862,-0.996\r\n4.595,3.319,1.276,0.794,1.415,0.153\r\n" +
                    "5.227,3.800,1.427,0.901,3.196,-1.452\r\n5.894,4.166,1.728,0.995,1.874,-0.137\r\n" +
                    "6.548,4.623,1.925,1.100,3.679,-2.123\r\n7.309,5.027,2.282,1.197,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B10)
                fileLines = "0.351,0.29,0.111,0.058,1.067,0.049\r\n0.580,0.485,0.153,0.097,1.214,0.035\r\n" +
                    "1.185,0.985,0.274,0.197,0.370,0.201\r\n1.809,1.491,0.312,0.298,1.672,-0.187\r\n" +
                    "2.447,1.992,0.479,0.398,1.808,-0.241\r\n3.092,2.491,0.660,0.498,1.539,-0.107\r\n" +
                    "3.760,2.991,0.814,0.598,1.737,-0.225\r\n4.441,3.491,0.987,0.698,2.326,-0.637\r\n" +
                    "5.137,3.997,1.222,0.799,1.673,-0.114\r\n5.843,4.487,1.386,0.897,2.492,-0.849\r\n" +
                    "6.564,4.990,1.635,0.997,1.640,0\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B11)
                fileLines = "0.351,0.29,0.111,0.058,1.067,0.049\r\n0.580,0.485,0.153,0.097,1.214,0.035\r\n" +
                    "1.185,0.985,0.274,0.197,0.370,0.201\r\n1.809,1.491,0.312,0.298,1.672,-0.187\r\n" +
                    "2.447,1.992,0.479,0.398,1.808,-0.241\r\n3.092,2.491,0.660,0.498,1.539,-0.107\r\n" +
                    "3.760,2.991,0.814,0.598,1.737,-0.225\r\n4.441,3.491,0.987,0.698,2.326,-0.637\r\n" +
                    "5.137,3.997,1.222,0.799,1.673,-0.114\r\n5.843,4.487,1.386,0.897,2.492,-0.849\r\n" +
                    "6.564,4.990,1.635,0.997,1.640,0\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B12)
                fileLines = "0.351,0.29,0.111,0.058,1.067,0.049\r\n0.580,0.485,0.153,0.097,1.214,0.035\r\n" +
                    "1.185,0.985,0.274,0.197,0.370,0.201\r\n1.809,1.491,0.312,0.298,1.672,-0.187\r\n" +
                    "2.447,1.992,0.479,0.398,1.808,-0.241\r\n3.092,2.491,0.660,0.498,1.539,-0.107\r\n" +
                    "3.760,2.991,0.814,0.598,1.737,-0.225\r\n4.441,3.491,0.987,0.698,2.326,-0.637\r\n" +
                    "5.137,3.997,1.222,0.799,1.673,-0.114\r\n5.843,4.487,1.386,0.897,2.492,-0.849\r\n" +
                    "6.564,4.990,1.635,0.997,1.640,0\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B13)
                fileLines = "0.905,0.802,0.103,0.138,2.616666667,-0.2581\r\n1.411,1.151,0.26,0.198,1.202020202,0.022\r\n" +
                    "2.102,1.723,0.379,0.297,1.267326733,0.00260396\r\n2.816,2.309,0.507,0.398,1.415841584,-0.05650495\r\n" +
                    "3.552,2.902,0.650,0.499,1.580,-0.13842\r\n4.289,3.481,0.808,0.599,1.780,-0.25822\r\n" +
                    "5.051,4.065,0.986,0.699,1.830,-0.29317\r\n5.81,4.641,1.169,0.799,1.912621359,-0.359184466\r\n" +
                    "6.618,5.252,1.366,0.902,2.18,-0.6003600\r\n7.414,5.83,1.584,1.002,2.225490196,-0.645941176\r\n" +
                    "8.239,6.428,1.811,1.104,2.489795918,-0.937734694\r\n9.045,6.99,2.055,1.202,2.618556701,-1.092505155\r\n" +
                    "9.845,7.536,2.309,1.299,2.583333333,-1.046750\r\n10.573,8.047,2.526,1.383,2.776859504,-1.314396694\r\n" +
                    "11.613,8.751,2.862,1.504,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B14)
                fileLines = "0.820,0.750,0.07,0.07,0.517241379,0.033793103\r\n1.700,1.488,0.1,0.128,0.909090909,-0.016363636\r\n" +
                    "2.020,1.756682976,0.12,0.150,3.826086957,-0.453913043\r\n2.780,2.349,0.296,0.196,1.38,0.02552\r\n" +
                    "4.122,3.552,0.434,0.296,1.386138614,0.02370297\r\n5.484,4.772,0.574,0.397,1.505050505,-0.023505051\r\n" +
                    "6.825,5.954,0.723,0.496,2.137254902,-0.337078431\r\n8.24,7.193,0.941,0.598,1.939393939,-0.218757576\r\n" +
                    "9.611,8.375,1.133,0.697,1.989583333,-0.253739583\r\n10.918,9.482,1.324,0.793,2.761904762,-0.866190476\r\n" +
                    "12.455,10.79,1.614,0.898,2.623655914,-0.742043011\r\n13.688,11.81,1.858,0.991,2.943925234,-1.059429907\r\n" +
                    "15.355,13.181,2.173,1.098,3,-1.121\r\n16.856,14.41,2.476,1.199,3.01754386,-1.142035088\r\n" +
                    "17.818,15.19,2.648,1.256,3.078431373,-1.218509804\r\n18.374,15.809,2.805,1.307,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B15)
                fileLines = "1.107,0.598001667,0.35,0.049916667,8.814691152,-0.09\r\n2.023,1.196003333,0.79,0.099833333,9.401574803,-0.148590551\r\n" +
                    "2.429,1.44,0.989,0.121,1.428571429,0.816142857\r\n2.703,1.684,1.019,0.142,2.014285714,0.732971429\r\n" +
                    "4.684,3.383,1.301,0.282,1.643478261,0.83753913\r\n6.255,4.765,1.490,0.397,1.390243902,0.938073171\r\n" +
                    "6.767,5.220,1.547,0.438,1.948387097,0.693606452\r\n8.914,7.065,1.849,0.593,2.333333333,0.465333333\r\n" +
                    "10.322,8.242,2.080,0.692,2.560,0.30848\r\n11.058,8.850,2.208,0.742,3.395061728,-0.311135802\r\n" +
                    "12.285,9.802,2.483,0.823,2.59375,0.34834375\r\n14.511,11.613,2.898,0.983,2.386363636,0.552204545\r\n" +
                    "15.641,12.533,3.108,1.071,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B17)
                fileLines = "1.040,0.7185,0.3215,0.06,1.619603175,0.22432381\r\n1.894,1.470465,0.423535,0.123,2.1735,0.1561945\r\n" +
                    "2.178,1.710995,0.467005,0.143,1.488722628,0.254117664\r\n4.008,3.33704,0.670960,0.28,1.646305085,0.209994576\r\n" +
                    "5.646,4.780776,0.865224,0.398,1.936195122,0.094618341\r\n6.181,5.236392,0.944608,0.439,2.224371795,-0.031891218\r\n" +
                    "8.409,7.117390,1.291610,0.595,2.519442308,-0.207458173\r\n9.964,8.410368,1.553632,0.699,2.584177778,-0.252708267\r\n" +
                    "10.557,8.887080,1.669920,0.744,2.879423729,-0.472371254\r\n13.215,11.035422,2.179578,0.921,2.885631579,-0.478088684\r\n" +
                    "14.325,11.926114,2.398886,0.997,3.678449438,-1.26852809\r\n15.717,12.990732,2.726268,1.086,3.571345455,-1.152213164\r\n" +
                    "17.446,14.326884,3.119116,1.196,4.1426,-1.8354336\r\n18.277,14.950754,3.326246,1.246,3.789588235,-1.395580941\r\n" +
                    "19.090,15.570485,3.519515,1.297,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B20)
                fileLines = "0.820,0.750,0.07,0.07,0.517241379,0.033793103\r\n1.700,1.488,0.1,0.128,0.909090909,-0.016363636\r\n" +
                    "2.020,1.756682976,0.12,0.150,3.826086957,-0.453913043\r\n2.780,2.349,0.296,0.196,1.38,0.02552\r\n" +
                    "4.122,3.552,0.434,0.296,1.386138614,0.02370297\r\n5.484,4.772,0.574,0.397,1.505050505,-0.023505051\r\n" +
                    "6.825,5.954,0.723,0.496,2.137254902,-0.337078431\r\n8.24,7.193,0.941,0.598,1.939393939,-0.218757576\r\n" +
                    "9.611,8.375,1.133,0.697,1.989583333,-0.253739583\r\n10.918,9.482,1.324,0.793,2.761904762,-0.866190476\r\n" +
                    "12.455,10.79,1.614,0.898,2.623655914,-0.742043011\r\n13.688,11.81,1.858,0.991,2.943925234,-1.059429907\r\n" +
                    "15.355,13.181,2.173,1.098,3,-1.121\r\n16.856,14.41,2.476,1.199,3.01754386,-1.142035088\r\n" +
                    "17.818,15.19,2.648,1.256,3.078431373,-1.218509804\r\n18.374,15.809,2.805,1.307,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B19)
                fileLines = "0.820,0.750,0.07,0.07,0.517241379,0.033793103\r\n1.700,1.488,0.1,0.128,0.909090909,-0.016363636\r\n" +
                    "2.020,1.756682976,0.12,0.150,3.826086957,-0.453913043\r\n2.780,2.349,0.296,0.196,1.38,0.02552\r\n" +
                    "4.122,3.552,0.434,0.296,1.386138614,0.02370297\r\n5.484,4.772,0.574,0.397,1.505050505,-0.023505051\r\n" +
                    "6.825,5.954,0.723,0.496,2.137254902,-0.337078431\r\n8.24,7.193,0.941,0.598,1.939393939,-0.218757576\r\n" +
                    "9.611,8.375,1.133,0.697,1.989583333,-0.253739583\r\n10.918,9.482,1.324,0.793,2.761904762,-0.866190476\r\n" +
                    "12.455,10.79,1.614,0.898,2.623655914,-0.742043011\r\n13.688,11.81,1.858,0.991,2.943925234,-1.059429907\r\n" +
                    "15.355,13.181,2.173,1.098,3,-1.121\r\n16.856,14.41,2.476,1.199,3.01754386,-1.142035088\r\n" +
                    "17.818,15.19,2.648,1.256,3.078431373,-1.218509804\r\n18.374,15.809,2.805,1.307,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B18)
                fileLines = "0.740,0.547,0.19218,0.13,0.9853125,0.064089375\r\n1.396,1.07766,0.31830,0.258,1.400277567,-0.042971612\r\n" +
                    "2.868,2.181427,0.686573,0.521,1.745432432,-0.222797297\r\n3.307,2.491265,0.815735,0.595,1.802292929,-0.256629293\r\n" +
                    "3.893,2.898838,0.994162,0.694,2.00790566,-0.399324528\r\n4.575,3.368,1.207,0.8,2.160916667,-0.521733333\r\n" +
                    "5.166,3.751552,1.414448,0.896,2.397247525,-0.733485782\r\n5.834,4.17743,1.65657,0.997,2.58709,-0.92275873\r\n" +
                    "6.515,4.599721,1.915279,1.097,2.754127451,-1.105998814\r\n7.232,5.0358,2.196200,1.199,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B21)
                fileLines = "0.905,0.802,0.103,0.138,2.616666667,-0.2581\r\n1.411,1.151,0.26,0.198,1.202020202,0.022\r\n" +
                    "2.102,1.723,0.379,0.297,1.267326733,0.00260396\r\n2.816,2.309,0.507,0.398,1.415841584,-0.05650495\r\n" +
                    "3.552,2.902,0.65,0.499,1.58,-0.13842\r\n4.289,3.481,0.808,0.599,1.78,-0.25822\r\n" +
                    "5.051,4.065,0.986,0.699,1.83,-0.29317\r\n5.81,4.641,1.169,0.799,1.912621359,-0.359184466\r\n" +
                    "6.618,5.252,1.366,0.902,2.18,-0.6003600\r\n7.414,5.83,1.584,1.002,2.225490196,-0.645941176\r\n" +
                    "8.239,6.428,1.811,1.104,2.489795918,-0.937734694\r\n9.045,6.99,2.055,1.202,2.618556701,-1.092505155\r\n" +
                    "9.845,7.536,2.309,1.299,2.583333333,-1.046750\r\n10.573,8.047,2.526,1.383,2.776859504,-1.314396694\r\n" +
                    "11.613,8.751,2.862,1.504,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B22)
                fileLines = "0.740,0.547,0.19218,0.13,0.9853125,0.064089375\r\n1.396,1.07766,0.3183,0.258,1.400277567,-0.042971612\r\n" +
                    "2.868,2.181427,0.686573,0.521,1.745432432,-0.222797297\r\n3.307,2.491265,0.815735,0.595,1.802292929,-0.256629293\r\n" +
                    "3.893,2.898838,0.994162,0.694,2.00790566,-0.399324528\r\n4.575,3.368,1.207,0.8,2.160916667,-0.521733333\r\n" +
                    "5.166,3.751552,1.414448,0.896,2.397247525,-0.733485782\r\n5.834,4.17743,1.65657,0.997,2.58709,-0.92275873\r\n" +
                    "6.515,4.599721,1.915279,1.097,2.754127451,-1.105998814\r\n7.232,5.0358,2.1962,1.199,,\r\n";
            else if (coil == AppFrameWork.CoilType.MPW_B23)
                fileLines = "0.820,0.750,0.07,0.07,0.517241379,0.033793103\r\n1.700,1.488,0.1,0.128,0.909090909,-0.016363636\r\n" +
                    "2.020,1.756682976,0.12,0.150,3.826086957,-0.453913043\r\n2.780,2.349,0.296,0.196,1.38,0.02552\r\n" +
                    "4.122,3.552,0.434,0.296,1.386138614,0.02370297\r\n5.484,4.772,0.574,0.397,1.505050505,-0.023505051\r\n" +
                    "6.825,5.954,0.723,0.496,2.137254902,-0.337078431\r\n8.24,7.193,0.941,0.598,1.939393939,-0.218757576\r\n" +
                    "9.611,8.375,1.133,0.697,1.989583333,-0.253739583\r\n10.918,9.482,1.324,0.793,2.761904762,-0.866190476\r\n" +
                    "12.455,10.79,1.614,0.898,2.623655914,-0.742043011\r\n13.688,11.81,1.858,0.991,2.943925234,-1.059429907\r\n" +
                    "15.355,13.181,2.173,1.098,3,-1.121\r\n16.856,14.41,2.476,1.199,3.01754386,-1.142035088\r\n" +
                    "17.818,15.19,2.648,1.256,3.078431373,-1.218509804\r\n18.374,15.809,2.805,1.307,,\r\n";
            // Every built-in string ends in "\r\n", so the last piece is always empty; e.g. the
            // MPW_B3RX text has 5 lines, splits into 6 pieces and gets a 5x6 grid.
            string[] fileLines1dim = fileLines.Split('\n');
            // The fixed "- 1" depends on that trailing newline. For a coil with no branch, ""
            // splits into one empty piece and the grid gets 0 rows, which the loop then leaves
            // untouched.
            covlDefVals.doffvalues = new double[fileLines1dim.Length - 1, 6];
            for (int j = 0; j < fileLines1dim.Length; j++)
            {
                // The skipped trailing piece has an index equal to the row count, so without this
                // check the write would fall outside the grid.
                if (fileLines1dim[j] != "")
                {
                    // Fields map to columns 0 to 5 by position, and every built-in line has
                    // exactly six fields, counting empty ones.
                    string[] vals = fileLines1dim[j].Split(',');
                    for (int k = 0; k < vals.Length; k++)
                    {
                        // In most tables the last row ends ",,\r"; the empty field and the " "
                        // left from "\r" both fail to parse and store 0. In MPW_B10 to MPW_B12 the
                        // last row is full and its final "0" parses normally.
                        if (vals[k].Contains('\r'))
                            vals[k] = vals[k].Replace('\r', ' ');
                        double.TryParse(vals[k], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double valuereslt);
                        covlDefVals.doffvalues[j, k] = valuereslt;
                    }
                }
            }
            // Each call builds a new grid, so coils with the same text still get separate arrays,
            // and a change to one does not reach another.
            return covlDefVals;
        }
    }

    /// <summary>
    /// Holds one coil's grid of numbers, six columns per row, as stored in
    /// CalibrationHelper.LossTableDefaultVals.
    /// </summary>
    public class RPPOffsettable
    {
        /// <summary>
        /// Both loaders in this file replace this 20-row starting grid with one sized to the lines
        /// read, so the row count of a loaded table is GetLength(0), not 20.
        /// </summary>
        public double[,] doffvalues = new double[20, 6];

        public RPPOffsettable()
        {
        }
    }
}
