/*
 * Groups QiPacketInfoModel entries into five separate lists, four named after phases plus RunTime.
 */
using System.Collections.Generic;

namespace C3BrowserApp.Models
{
    public class QiControllerInfoModel
    {
        public List<QiPacketInfoModel> ConfigPhase;
        public List<QiPacketInfoModel> PowerTxPhase;
        public List<QiPacketInfoModel> NegotiationPhase;
        public List<QiPacketInfoModel> CalibrationPhase;
        public List<QiPacketInfoModel> RunTime;

        /// <summary>
        /// Every list is created empty, so callers can add to or iterate any phase without a null
        /// check.
        /// </summary>
        public QiControllerInfoModel()
        {
            this.ConfigPhase = new List<QiPacketInfoModel>();
            this.PowerTxPhase = new List<QiPacketInfoModel>();
            this.NegotiationPhase = new List<QiPacketInfoModel>();
            this.CalibrationPhase = new List<QiPacketInfoModel>();
            this.RunTime = new List<QiPacketInfoModel>();
        }
    }
}
