/*
 * Helpers for hex and byte data, host status and JSON report folders, plus a generic deep-copy
 * extension. Hex text is parsed into bytes, bytes are printed back as spaced hex, and a SHA-256
 * digest is written as a comma-separated 0x list. allJsonPaths_Generic walks a report folder
 * recursively, using precheckJson to decide which subfolders to enter, and builds a tree of JSON
 * file paths, names and sizes. passJsonContent then reads the chosen files and keeps only text
 * that has every expected section key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace C3WebApp.Helpers
{
    public partial class ControllerHelper
    {

        /// <summary>
        /// The digest is always 32 bytes, so the result holds 32 uppercase entries like "0xAB,
        /// 0x01, ...". BitConverter joins bytes with "-", and each dash becomes ", 0x".
        /// </summary>
        public static string GetComputedHash(List<byte> Rawdata)
        {
            var hasher = System.Security.Cryptography.SHA256.Create();

            return "0x"+BitConverter.ToString(hasher.ComputeHash(Rawdata.ToArray())).ToUpper().Replace("-", ", 0x");
        }
        /// <summary>
        /// Builds one byte from each run of two hex digits; any other character drops a pending
        /// half-pair. Example: "0x1A, 0x2b" becomes "1A, 2b", giving 0x1A and 0x2B. "1,2" gives
        /// nothing, and in "ABC" the trailing C is dropped. Null input gives an empty list.
        /// </summary>
        public static List<byte> GetbytesFromString(String Rawdata)
        {
            List<byte> strDatastore = new List<byte>();
            try
            {
                if (Rawdata != null)
                {
                    // Prefixes are stripped first so the 0 of "0x" is not taken as a digit.
                    Rawdata = Rawdata.Replace("0x", "");
                    Rawdata = Rawdata.Replace("0X", "");

                    var asciiBytes = System.Text.Encoding.ASCII.GetBytes(Rawdata);
                    String strData = "";
                    for (int i = 0; i < asciiBytes.Length; i++)
                    {
                        // ASCII ranges for 0-9, A-F and a-f.
                        if ((asciiBytes[i] >= 48 && asciiBytes[i] <= 57) || (asciiBytes[i] >= 65 && asciiBytes[i] <= 70) || (asciiBytes[i] >= 97 && asciiBytes[i] <= 102))
                        {
                            strData += Convert.ToChar(asciiBytes[i]);
                        }
                        else
                        {
                            // A non-hex character resets the pair, so digits split by a separator
                            // never join.
                            strData = "";
                        }
                        if (strData.Length == 2)
                        {
                            strDatastore.Add(Convert.ToByte(strData, 16));
                            strData = "";
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            // If parsing throws, the bytes added so far are still returned.
            return strDatastore;
        }

        /// <summary>
        /// Example: {0x1A, 0x2B} gives "1A 2B". Any exception, as from a null list, is caught and
        /// an empty string is returned.
        /// </summary>
        public static string GetStringFromBytes(List<byte> Bytelist)
        {
            string str = "";
            try
            {
                str = BitConverter.ToString(Bytelist.ToArray(), 0).Replace("-", " ");
            }
            catch (Exception e)
            {
            }
            return str;
        }

        /// <summary>
        /// Always reports false; it reads no state.
        /// </summary>
        public static bool GetAddfileNotifier()
        {
            return false;
        }
        /// <summary>
        /// Rpp value and coil type are filled only while the host is connected. ethernetStatus is
        /// set true only for a connected Ethernet link; otherwise the model's default stays.
        /// </summary>
        public static C3BrowserApp.Models.AdditionalInformation GetAdditionalInformation()
        {
            C3BrowserApp.Models.AdditionalInformation additionalInformation = new C3BrowserApp.Models.AdditionalInformation();
            if (AppFrameWork.FWAppObj.FWHost.HostState == AppFrameWork.HostState.Connected)
            {
                additionalInformation.rppVal = TeldeVio.QIHelper.additionalInfoRpp;
                additionalInformation.coilType = AppFrameWork.EnumHelper.GetEnumDescription(TeldeVio.QIHelper.SelectedcoilTypeinFW);
            }
            if (AppFrameWork.FWAppObj.FWHost.EthernetConnectionStatus == AppFrameWork.EthernetConnectionState.CONNECTED) additionalInformation.ethernetStatus = true;
            return additionalInformation;
        }

        /// <summary>
        /// level goes up on entry, so the top call works at level 1 and each recursion one deeper.
        /// Files are ordered newest creation time first. Any exception is caught and the node built
        /// so far is returned.
        /// </summary>
        public static C3BrowserApp.Models.JsonReportViewer allJsonPaths_Generic(string mainPath,int level=0)
        {
            var basePath = new C3BrowserApp.Models.JsonReportViewer();
            level++;
            try
            {
                basePath.reportRootFolderName = mainPath.Split('\\').Last();
                basePath.reportRootFolderPath = mainPath;
                var paths= new List<string>();
                
                if (System.IO.Directory.Exists(mainPath))
                {
                    //get the directories
                    var dirInPath = System.IO.Directory.GetDirectories(mainPath)?.OrderByDescending(d => new System.IO.FileInfo(d).CreationTime)?.ToArray();
                    // A folder with subfolders lists its own JSON files and recurses. One without
                    // subfolders is a leaf whose JSON files are listed in the else branch.
                    if (dirInPath.Count() > 0)
                    {
                        var parentNodeReportsPathFiles= System.IO.Directory.GetFiles(mainPath, "*.json")?.OrderByDescending(d => new System.IO.FileInfo(d).CreationTime)?.ToArray();
                        basePath.parentNodeReportsPath.AddRange(parentNodeReportsPathFiles);
                        
                        foreach (var exp in parentNodeReportsPathFiles)
                        {
                            basePath.parentNodeReportsNames.Add(exp.Split('\\').Last(),QiDataModel.ModuleHelper.GetFileSize(exp));
                        }
                        foreach (var exp in dirInPath)
                        {
                            // Subfolders whose path contains one of these markers are skipped only
                            // at the top level. Deeper down they are examined like any other
                            // folder.
                            if (System.IO.Directory.Exists(exp) && level == 1 && (exp.ToString().Contains("V_1_2_4") || exp.ToString().Contains("V_1_3") || exp.ToString().Contains("V_1_3_3") || exp.ToString().Contains("PPDE")))
                            {
                                continue;
                            }
                            
                            var t = new C3BrowserApp.Models.JsonReportViewer();
                            // A subfolder is entered only when precheckJson succeeds. Otherwise t
                            // stays empty and is dropped by the next check.
                            if(precheckJson(exp))
                            t = allJsonPaths_Generic(exp,level);
                            // Only children holding reports or child nodes are kept, so empty
                            // branches vanish from the tree.
                            if (t.parentNodeReportsNames.Count > 0 || t.parentNode.Count>0) basePath.parentNode.Add(t);
                        }
                    }
                    else // at end of the recursion add JSON in current file
                    {
                        var searchStructureJson = System.IO.Directory.GetFiles(mainPath, "*.json")?.OrderByDescending(d => new System.IO.FileInfo(d).CreationTime)?.ToArray();
                        if (searchStructureJson.Length > 0)
                        {
                            basePath.parentNodeReportsPath.AddRange(searchStructureJson);


                            foreach (var exp in searchStructureJson)
                            {
                                basePath.parentNodeReportsNames.Add(exp.Split('\\').Last(), QiDataModel.ModuleHelper.GetFileSize(exp));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
            return basePath;
        }
        /// <summary>
        /// Returns true when some direct subfolder's full path contains a marker. Because the whole
        /// path is tested, this holds for any subfolder once an ancestor's name has a marker. A
        /// missing folder, or one without subfolders, gives false.
        /// </summary>
        public static bool precheckJson(string path)
        {
            bool bstatus = false;
            if (System.IO.Directory.Exists(path))
            {
                var dirInPath = System.IO.Directory.GetDirectories(path);
                if (dirInPath.Count() > 0)
                {
                    foreach (var exp in dirInPath)
                    {
                        if (System.IO.Directory.Exists(exp) && (exp.ToString().Contains("V_1_2_4") || exp.ToString().Contains("V_1_3") || exp.ToString().Contains("V_1_3_3") || exp.ToString().Contains("PPDE")))
                        {
                            return true;

                        }
                    }
                }
            }
            return bstatus;
        }
     
        /// <summary>
        /// Paths to missing files are skipped, so the result can be shorter than the input and need
        /// not line up with it by index.
        /// </summary>
        public static List<string> passJsonContent(List<string> jsonPaths)
        {
            var jsonP = new  List<string>();
            foreach (var path in jsonPaths)
            {
                if (System.IO.File.Exists(path))
                {
                    var jsonContent = System.IO.File.ReadAllText(path);
                    // A plain substring test: every one of the seven keys must appear somewhere in
                    // the text, and the JSON is not parsed.
                    if (jsonContent.Contains("testLabInformation") && jsonContent.Contains("testExecutionInformation") && jsonContent.Contains("reportRemark") && jsonContent.Contains("dutInformation") && jsonContent.Contains("testingScope") && jsonContent.Contains("digitalSignatureInformation") && jsonContent.Contains("testToolInformation"))
                    {
                        jsonP.Add(jsonContent);
                    }
                    else
                    {
                        jsonP.Add("Please Upload WPC Standard Json");
                    }
                }
            }
            return jsonP;
        }

    }
    

    public static class ExtensionMethods
    {
        /// <summary>
        /// Copies through a round trip of binary serialization. Every object reachable from self
        /// must be serializable, or Serialize throws.
        /// </summary>
        public static T DeepCopy<T>(this T self)
        {
            var memoryStream = new System.IO.MemoryStream();
            var binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            binaryFormatter.Serialize(memoryStream, self);
            // The stream is rewound so Deserialize reads from the first byte written.
            memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
            var copiedObject = binaryFormatter.Deserialize(memoryStream);
            memoryStream.Close();
            return (T)copiedObject;
        }
    }
}
