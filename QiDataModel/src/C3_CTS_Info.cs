/*
 * Holds a CTS name and version for a given app mode. The constructor stores the mode and then
 * fills both strings with the fixed values from UpdateCTSDetails.
 */
using AppFrameWork;
using System;


namespace QiDataModel
{
    public class C3_CTS_Info
    {
        public string strCTS_Version = "";
        public string strCTS_Name = "";
        private QIAppMode m_pdAppMode = QIAppMode.QIModePD3_0;
        public C3_CTS_Info(QIAppMode pdAppMode)
        {
            m_pdAppMode = pdAppMode;
            UpdateCTSDetails();
        }

        /// <summary>
        /// Overwrites both fields with fixed text on each call. m_pdAppMode is not read here.
        /// </summary>
        public void UpdateCTSDetails()
        {
            try
            {
                strCTS_Version = "X.X.X.X";
                strCTS_Name = "NOT AVAILABLE";
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB-PD : C2_XML_Report_Generation : GetTestsFromGroup() -> ", ex);
            }
        }
    }
}
