/*
 * HTTP endpoints that let the browser front end read and drive host state kept on FWAppObj.FWHost
 * and ModuleHelper. Host dialogs are answered through PutMessageBoxResponse, which copies the
 * browser's reply into UIMessageResponse. The firmware endpoints ask for confirmation with
 * ShowMessage and then hand work to ControllerHelper.FirmwareUpdateManager. The remaining actions
 * report version strings and state, toggle shared debug-logging switches, download the debug log
 * and create project folders.
 */
using AppFrameWork;
using C3BrowserApp.Models;
using C3WebApp.Helpers;
using C3WebApp.Models;
using TelroTra;
using TeldeVio;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using QiDataModel;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace C3WebApp.Controllers
{
    /// <summary>
    /// Every action is reached under api/App plus the path in its own attribute, with the named
    /// CORS policy applied to all of them.
    /// </summary>
    [EnableCors("MyPolicy")]
    [Route("api/[controller]")]
    [ApiController]
    public class AppController : ControllerBase
    {
        [HttpGet("GetAppState")]
        public StatusModel GetAppState()
        {
            // Builds a new snapshot of the host state and Ethernet status each time it is called.
            return new StatusModel(FWAppObj.FWHost.HostState, FWAppObj.FWHost.EthernetConnectionStatus);
        }
        [HttpGet("GetMessageBox")]
        public WebUIMessage GetMessageBox()
        {


            
                return ControllerHelper.GetMessageBox();
           
        }
        [HttpGet("GetUpdateEloadFirmware")]
        public void GetUpdateEloadFirmware()
        {
            WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Make sure the C3 is connected to the PC running the " +
           "application server using the Ethernet cable provided. Please refer to the above image for details.", "EloadFWUpdate.png", "Update Eload Firmware", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);

            // Only an OK reply starts the update. The Boolean from UpdateEloadFw is not used here,
            // and no reboot is requested afterwards.
            if (reply.ResponseButton == ResponseButton.OK)
            {
                ControllerHelper.FirmwareUpdateManager.UpdateEloadFw();

            }
        }
        [HttpGet("GetCalibrate")]
        public void GetCalibrate()
        {


        }
        [HttpGet("GetUpdateFirmware")]
        public void GetUpdateFirmware()
        {
            WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Make sure the C3 is connected to the PC running the " +
                "application server using the Ethernet cable provided. Please refer to the above image for details.","C3FWUpdate.png", "Update C3 Firmware/ELoad Firmware", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);

            if (reply.ResponseButton == ResponseButton.OK)
            {
              // The main firmware is copied to the SD card first; the Eload step below runs
              // whatever this returns.
              bool isC3FwUpdated=  ControllerHelper.FirmwareUpdateManager.UpdatedFWtoSDcard();
                bool isEloadFwUpdated = false;

                // The Eload firmware is flashed only when the controller reports an older version.
                // For example, 1.2 reported against a bundled 1.3 updates; 1.3 against 1.3 shows
                // the "already available" message formatted as "1.3".
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.C2_EloadFWVersion) < ModuleHelper.EloadVersion)
                    isEloadFwUpdated = ControllerHelper.FirmwareUpdateManager.UpdateEloadFw();
                else
                    FWAppObj.FWHost.ShowMessage("Latest Eload Firmware version " + string.Format("{0:0.0}", ModuleHelper.EloadVersion) + " is already available in controller.",
                        FWAppObj.FWHost.AppDisplayName,
                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);


                // Both results are already computed, so a single reboot follows if either update
                // reported success.
                if(isC3FwUpdated|isEloadFwUpdated)
                    ControllerHelper.FirmwareUpdateManager.RebootController();
            }
        }
        [HttpPut("PutMessageBoxResponse")]
        public void PutMessageBoxResponse(WebUIMessageReply reply)
        {
            // The answer fields are filled before HasResponse is set to true, so code watching
            // that flag sees a complete response.
            FWAppObj.FWHost.UIMessage.IsValid = false;
            FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput = reply.UserTextBoxInput;
            FWAppObj.FWHost.UIMessageResponse.SelectedComboBoxValue = reply.SelectedComboBoxValue;
            // The button is converted by name between the two enum types. If the name does not
            // parse, TryParse leaves the field at its default value.
            Enum.TryParse(reply.ResponseButton.ToString(), out FWAppObj.FWHost.UIMessageResponse.ResponseButton);
            FWAppObj.FWHost.UIMessageResponse.HasResponse = true;
             // Removes this app's toasts, such as the pop-up reminder from sendToastNotificaitons,
             // once the dialog has been answered.
             ToastNotificationclass tnoti = new ToastNotificationclass();
            tnoti.clearHistory();
        }
        [HttpGet("GetSoftwareVersion")]
        public string GetSwVersion()
        {
            string displaySWText;
            // For example, version "2.1.0" is shown as "2.1.0_Debug" in a debug build.
            if (ModuleHelper.EnableDebugBuild)
                displaySWText = ModuleHelper.SWVersion + "_Debug";
            else
            {
                displaySWText = ModuleHelper.SWVersion;
            }
            return displaySWText;
           
        }

        [HttpPut("PutProjectFolderName/{PutProjectFolderName}")]
        public void PutProjectFolderName(string PutProjectFolderName)
        {
            // Rejected names are ignored silently, and the caller gets no error.
            if (!IsPlainFolderName(PutProjectFolderName))
                return;
            ModuleHelper.CreateNewProjectFolder(PutProjectFolderName);
        }

        private static bool IsPlainFolderName(string name)
        {
            // Trim also rejects "." and ".." padded with spaces.
            if (string.IsNullOrEmpty(name) || name.Trim() == "." || name.Trim() == "..")
                return false;
            // The folder path is a Windows path; Mono's invalid file name characters are only '/'
            // and NUL, so the Windows ones (with the separator '\') are checked as well and an
            // accepted name cannot reach outside the folder it is created in.
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.IndexOfAny(WindowsInvalidNameChars) < 0;
        }

        private static readonly char[] WindowsInvalidNameChars = "<>:\"/\\|?*".ToCharArray();

        [HttpGet("GetDebugLogs")]
        public async Task<ActionResult> GetDebugLogs()
        {
            // check if the file exists before downloading
            if (System.IO.File.Exists(FWAppObj.FWHost.DebugFileName))
            {
                MemoryStream memStream = new MemoryStream();

                // The file is copied into memory and closed before the response is sent, so it is
                // not held open while the download streams.
                using (FileStream stream = new FileStream(FWAppObj.FWHost.DebugFileName, FileMode.Open))
                {
                    await stream.CopyToAsync(memStream);
                }

                // CopyToAsync leaves the position at the end; without rewinding, the download
                // would be empty.
                memStream.Seek(0, SeekOrigin.Begin);
                return File(memStream, "application/octet-stream",
                    Path.GetFileName(FWAppObj.FWHost.DebugFileName));
            }
            // When the log file does not exist, the action returns null instead of a file result.
            return null;
        }

        [HttpPut("PutUpdateDebugValue")]
        public void PutUpdateDebugValue(UpdateDebugData Debugvalue)
        {
            // Every switch is overwritten on each call, so the request must carry the full set of
            // debug flags.
            QImessageDecodeEngine.m_LogBMCDecoded = Debugvalue.packetDecodeRawdata;
            Qi_Controller.EthernetCommunication.m_DebugRead = Debugvalue.ReadFromFw;
            Qi_Controller.EthernetCommunication.m_DebugWrite = Debugvalue.WritetoFW;
            Qi_Controller.EthernetCommunication.m_DebugRead_Lsadc = Debugvalue.ReadADCDatafromFW;
            Qi_Controller.EthernetCommunication.m_DebugRead_QIPkts = Debugvalue.ReadQIpacketsDatafromFW;

            FWAppObj.FWHost.RTDataManager.m_LogEnabled_Coil = Debugvalue.CoilChunkingRawData;
            FWAppObj.FWHost.RTDataManager.m_LogEnabled_Rect = Debugvalue.RectifiedChuckingRawData;
            Qi_Controller.mDebugSSvalue = Debugvalue.DebugSignalStrength;
        }

        [HttpGet("GetURLVersionExtension")]
        public string GetURLVersionExtension()
        {
            
            // Records the caller's User-Agent as a side effect. The return value drops the dots,
            // so "1.2.3" becomes "v123".
            FWAppObj.FWHost.ActiveBroswer = HttpContext.Request.Headers["User-Agent"].ToString();

            return "v" + ModuleHelper.SWVersion.Replace(".", "");
            
        }

        [HttpPut("PutApplicationActiveStatus/{IsAPPActive}")]
        public void PutApplicationActiveStatus(bool IsAPPActive)
        {
            
            FWAppObj.FWHost.IsApplicationActive = IsAPPActive;
            
        }
    }
}
