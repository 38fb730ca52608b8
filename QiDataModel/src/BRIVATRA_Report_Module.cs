/*
 * Holds the settings and header text for a report: device, lab and contact strings, result table
 * names, content and output-format switches, and the output folder. The constructor takes the
 * application host and derives the report folder from its data folder. UpdateInputProperties then
 * reloads the header strings from the host property bag and clears the packet selection, returning
 * a success flag after logging any error.
 */
using System;
using System.Windows.Forms;
using AppFrameWork;
using AppFrameWork.C3MoiConfigurations;
namespace QiDataModel
{
    public partial class BRIVATRA_Report_Module
    {
        private string _base64String;

        private IResultsTable propTable = null;
        private Host HostRef = null;

        /// <summary>
        /// Header values start as "X" and keep it until UpdateInputProperties overwrites them; the
        /// three spl-prefixed fields are not assigned by that method.
        /// </summary>
        public string StrManufactureTxt = "X";
        public string StrModalNoTxt = "X";
        public string StrSerialNoTxt = "X";
        public string splStrManufactureTxt = "X";
        public string splStrModalNoTxt = "X";
        public string splStrSerialNoTxt = "X";
        public string StrTestLabTxt = "X";
        public string StrRemarksTxt = "X";
        public string StrTestEngTxt = "X";
        public string StrTestLabManager = "X";
        public string StrTestLabLocation = "X";
        public string StrEmail = "X";
        public string StrphoneNumber = "X";
        public string StrTrasnmitterType = "X";

        /// <summary>
        /// Names of the result tables the report reads, one each for test results, the packet list
        /// and eye diagram images.
        /// </summary>
        public string m_TestResultTable = "TestResults";

        public string m_PacketListTable = "PacketList";

        public string m_EyeDiagramFilesTable = "EyeDiagramImageTable";

        public bool m_SelectSaveedImages = false;

        public bool m_SelectPacketList = false;

        public bool m_SelectTestResults = false;

        public bool m_IsPacketSelected = false;

        public int m_iSelectedPktIndex = 0;

        /// <summary>
        /// Output format switches, with PDF and HTML on by default and CSV and XML off.
        /// </summary>
        public bool m_SelectCSV = false;

        public bool m_SelectPDF = true;

        public bool m_SelectHTML = true;

        public bool m_SelectXML = false;

        public bool m_SelectCopyWfmFiles = false;

        public string mFileName = "";
        public string mFileNameCSVSummary = "";

        public bool m_SelectProperty = false;

        public string m_TableScreen = "ScreenShot";

        public string m_ReportLocation = "";

        int _mIPrimTestPrefix = 1;
        int _mISecTestPrefix = 1;
        int m_TestResultSlNo = 1;

        public BRIVATRA_Report_Module()
        {
            try
            {
                HostRef = AppFrameWork.FWAppObj.FWHost;
                // The path is built by plain concatenation, so "Report\" becomes a subfolder only
                // if AppDataFolder already ends with a separator. Any exception here is swallowed,
                // leaving HostRef null and m_ReportLocation empty.
                m_ReportLocation = HostRef.AppDataFolder + "Report\\";
            }
            catch (Exception)
            {
            }
        }

        public bool Geneate_Report()
        {
            bool bSuccess = false;

            try
            {
            }
            catch (Exception)
            {
                bSuccess = false;

            }
            return bSuccess;

        }

        public bool UpdateInputProperties()
        {
            try
            {
                // Resets to the first packet with nothing selected, so each refresh starts without
                // a stale packet choice.
                m_iSelectedPktIndex = 0;
                m_IsPacketSelected = false;

                StrManufactureTxt = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.MANUFACTURE_NAME);
                StrModalNoTxt = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.DUTModelNo);
                StrRemarksTxt = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.Remarks);
                StrSerialNoTxt = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.DUT_SerialNumber);
                StrTestEngTxt = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TESTENGINEER_NAME);
                StrTestLabTxt = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.Testlaboratory);
                StrTestLabManager = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TestLabManager);
                StrTestLabLocation = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.Location);
                StrEmail = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.Email);
                StrphoneNumber = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.PhoneNumber);
                QIConfiguration transmiterTypeObj = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);
                // When the configuration object is missing, the transmitter type becomes null
                // rather than keeping its "X" default.
                StrTrasnmitterType = transmiterTypeObj?.TransmitterType ?? null;
                return true;
            }
            catch (Exception ex)
            {
                // A failure in any read lands here, so header fields read before the failing one
                // keep their new values while later ones keep their old values.
                HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : UpdateInputProperties() - ", ex);
            }

            return false;
        }
    }

}
