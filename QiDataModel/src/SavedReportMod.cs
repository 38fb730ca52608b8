using System.Linq;

using System.Windows.Forms;
using System.IO;
using System.Management;

namespace QiDataModel
{
    /// <summary>
    /// Holds one saved report's locations and its run-summary folder size in MB.
    /// </summary>
    public class SavedReportMod
    {
        #region Fields n Variables
        // folder loc of reports
        public string strReportParentLoc = "";

        // folder loc of run summaries
        public string strReportRunsLoc = "";

        //size
        public double dSize = 0;
        #endregion

        #region Class Constructors
        /// <summary>
        /// @goal(name="QDM_SVRPT_G004", version="4.0.8", reqName="TP MODEL") Model
        /// Constructor
        /// @assigns(name="QDM_SVRPT_A05", version="4.0.8", reqName="TP MODEL")
        /// Save report path and run folder path to object and get and save directory size
        /// </summary>
        /// <param name="parent">Parent Report Directory</param>
        /// <param name="runfolderLoc">Parent Run Summary Directory</param>
        public SavedReportMod(string parent, string runfolderLoc)
        {
            strReportRunsLoc = runfolderLoc;
            strReportParentLoc = parent;
            dSize = 0;

            // Size is computed only when both paths are set; otherwise dSize stays 0. The parent
            // path is only checked here, the size comes from the runs folder alone.
            if ((strReportParentLoc != "") && (strReportRunsLoc != ""))
            {
                DirectoryInfo info = new DirectoryInfo(strReportRunsLoc);
                dSize = DirSize(info);
                // Converts bytes to megabytes, e.g. 5,242,880 bytes gives 5.0.
                dSize = dSize / (1024.0 * 1024.0);
            }
        }
        #endregion

        #region Class Methods
        /// @goal(name = "QDM_SVRPT_G004", version = "4.0.8", reqName = "TP MODEL") Model
        /// @assigns(name = "QDM_SVRPT_A10", version = "4.0.8", reqName = "TP MODEL")
        /// <summary>
        /// Loop through directory and compute size
        /// </summary>
        /// <param name="dir">Directory Info</param>
        /// <returns>Long</returns>
        public long DirSize(DirectoryInfo dir)
        {
            // Recursive sum of every file length in the tree, in bytes. Throws if the directory is
            // missing or a subfolder can't be read, so one bad folder fails the whole count.
            return dir.GetFiles().Sum(fi => fi.Length) +
                   dir.GetDirectories().Sum(di => DirSize(di));
        }
        #endregion
    }
}
