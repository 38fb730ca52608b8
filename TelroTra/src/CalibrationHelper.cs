using AppFrameWork;
using TeldeVio;
using System.Collections.Generic;

namespace TelroTra
{
    /// <summary>
    /// Class that contains the default calibration values. 
    /// </summary>
    public class CalibrationHelper
    {
        /// <summary>
        /// Constructor. 
        /// </summary>
        public CalibrationHelper()
        {

        }
        /// <summary>
        /// Holds default calibration values. Should be updated along with the firmware calibration values
        /// </summary>
        public static SystemData BoardCaliData = new SystemData();
        /// <summary>
        /// Dictionary that holds default values of Tx Loss Tables for various coils
        /// </summary>
        public static Dictionary<CoilType, RPPOffsettable> LossTableDefaultVals = new Dictionary<CoilType, RPPOffsettable>();
    }
}
