using AppFrameWork;
using C3WebApp.Helpers;
using C3WebApp.Models;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace C3WebApp.Controllers
{
    /// <summary>
    /// Tester connection: API mode, the history of tester addresses and connecting to a tester.
    /// </summary>
    [EnableCors("MyPolicy")]
    [Route("api/[controller]")]
    [ApiController]
    public class ConnectionSetupController : ControllerBase
    {
        /// <summary>
        /// Turns API mode on or off (Host.Host_APIState).
        /// </summary>
        [HttpPut("PutSelectedApiMode/{enable}")]
        public void PutSelectedApiMode(bool enable)
        {
            FWAppObj.FWHost.Host_APIState = enable;
        }

        /// <summary>
        /// Whether API mode is on.
        /// </summary>
        [HttpGet("GetAPIMode")]
        public bool GetAPIMode()
        {
            return FWAppObj.FWHost.Host_APIState;
        }

        /// <summary>
        /// The tester addresses connected to so far, the latest last; the active one is the
        /// tester the last connect reached.
        /// </summary>
        [HttpGet("GetIPAddressHistory")]
        public List<C3AddressModel> GetIPAddressHistory()
        {
            return GetIPAddressHistoryProperty();
        }

        /// <summary>
        /// Connects to the tester at the given address and returns what the tester reported;
        /// a tester that cannot be reached is reported "Disconnected" with "NA" details.
        /// </summary>
        [HttpGet("{ipaddress}")]
        public ConnectionSetupInfo Get(string ipaddress)
        {
            var controllerHelper = ControllerHelper.GetControllerHelper;
            ConnectionSetupInfo connectionSetupInfo = new ConnectionSetupInfo();
            // The model's initial address is the default tester address.
            connectionSetupInfo.DefaultIpConfig = ipaddress == connectionSetupInfo.TesterIpAddress;
            connectionSetupInfo.TesterIpAddress = ipaddress;

            ControllerHelper.C2Engine.InitializeC2HWComm(ipaddress, false);

            PropertyBag propertyBag = FWAppObj.FWHost.PropertyBag;
            bool connected = (C2HWConnStatus)propertyBag.GetPropertyValue(PropertyItem.C2_HWStatus) == C2HWConnStatus.Connected;
            if (connected)
            {
                connectionSetupInfo.TesterStatus = "Connected";
                connectionSetupInfo.FirmwareVersion = (string)propertyBag.GetPropertyValue(PropertyItem.C2_FWVersion);
                connectionSetupInfo.SerialNumber = (string)propertyBag.GetPropertyValue(PropertyItem.C2_Serial);
                connectionSetupInfo.PortInfo = (string)propertyBag.GetPropertyValue(PropertyItem.C2_HWPort);
                connectionSetupInfo.CalibrationStartDate = (string)propertyBag.GetPropertyValue(PropertyItem.C2_Calibrationdate);
                connectionSetupInfo.CalibrationEndDate = (string)propertyBag.GetPropertyValue(PropertyItem.C2_NextCalibrationDate);
                Dictionary<C3_hardwareLicense, LicenseType> licenses = propertyBag.GetPropertyValue(PropertyItem.C2_HWLicense);
                foreach (var license in licenses)
                    connectionSetupInfo.LicenseInfo.Add(new LicenseInfo(license.Key.ToString(), license.Value));
            }

            // A tester that answered makes the host ready to run tests (PostTestListToExecute
            // requires INITIALIZED); one that did not takes that back.
            if (connected)
                FWAppObj.FWHost.HostState = HostState.INITIALIZED;
            else if (FWAppObj.FWHost.HostState == HostState.INITIALIZED)
                FWAppObj.FWHost.HostState = HostState.READY;

            // The address moves to the end of the history; when the tester answered it becomes
            // the only active entry.
            List<C3AddressModel> history = GetIPAddressHistoryProperty();
            history.RemoveAll(x => x.IPAddress == ipaddress);
            if (connected)
                history.ForEach(x => x.IsActive = false);
            history.Add(new C3AddressModel(ipaddress, connected));
            propertyBag.UpdateProperty(PropertyItem.CS_IPAddressHistory, history);

            return connectionSetupInfo;
        }

        /// <summary>
        /// The history kept in the property bag; it is added there, empty, on first use.
        /// </summary>
        private static List<C3AddressModel> GetIPAddressHistoryProperty()
        {
            PropertyBag propertyBag = FWAppObj.FWHost.PropertyBag;
            try
            {
                return (List<C3AddressModel>)propertyBag.GetPropertyValue(PropertyItem.CS_IPAddressHistory);
            }
            catch (Exception)
            {
                // GetPropertyValue throws for a property that was never added.
                propertyBag.AddProperty(new Property(PropertyItem.CS_IPAddressHistory, typeof(List<C3AddressModel>),
                                                     new List<C3AddressModel>(), new List<C3AddressModel>()));
                return new List<C3AddressModel>();
            }
        }
    }
}
