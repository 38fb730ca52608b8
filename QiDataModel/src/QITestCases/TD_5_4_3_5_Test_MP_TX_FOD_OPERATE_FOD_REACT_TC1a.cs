/*
 * Repeats the EPP-only reactive FOD temperature test for an MP3 coil with an 80 °C limit, and adds
 * received-power offsets and guaranteed-power negotiation after the test case starts.
 * ExecuteTestcase prompts for the thermomux probes and, if the test is selected, calls
 * Run_5_4_3_5_REACT. That method resets the data manager, starts a capture under the test id, and
 * measures only when temperature streaming and data are enabled. It records the peak temperature
 * over the FOD wait and grades it against the limit. Start_Service and Stop_Service bracket every
 * run on the shared communication object.
 */
using System;
using System.Collections.Generic;
using TelroTra;
using TeldeVio;
using AppFrameWork;


namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_REACT_TC1a : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        /// <summary>
        /// Never assigned in this class, so the wait call always receives 0 here.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Gets one peak per run and keeps them for the life of the instance.
        /// </summary>
        List<Double> itempvalues = new List<Double>();
        public TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_REACT_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool status = false;
            // Devices that are not EPP are marked PASS with an explanation, and no hardware is
            // touched.
            if (QIHelper._dutProfile == AppFrameWork.DutProfile.EPP)
            {
                int messageCount = 0;
                WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                // The probe prompt is shown before this check, whether or not the test is
                // selected.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    CoilType coilType = CoilType.TPR_MP3;
                    Run_5_4_3_5_REACT(testCase.TestResultObject, coilType, 80);
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return status;
        }

        public bool ValidateTest()
        {
            bool status = false;
            try
            {

            }
            catch (Exception xc) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessage, testCase.TestId + " -> ValidateTest()" + xc); }
            return status;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> tempList = new List<StatusMessageElement>{ };
            StatusMessageElement msgElement;
            // One expected control message, decoded by ID, with the texts shown when it is
            // received and when it is not.
            msgElement = new StatusMessageElement(MsgType.ControlErrorMessages, false, 1, MsgDecodedEnum.ID, null);
            msgElement.strReceivedExpData = "Tester established Communication with BSUT.";
            msgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            tempList.Add(msgElement);

            return new StatusMessage(tempList, 1);
        }

        public bool Run_5_4_3_5_REACT(QITestResult qITestResult, CoilType coilType, int MaxTemp)
        {
            bool failTestcase = false;
            List<MeasurementChannels> ITCSignalParams = new List<MeasurementChannels>(){
            MeasurementChannels.BSU_V, MeasurementChannels.BSU_I, MeasurementChannels.PowerTransfer, MeasurementChannels.BSUT_Internal_Temperature, MeasurementChannels.FODChannel1,MeasurementChannels.FODChannel2};
            // Resets before Start_Service, so the flags and MaxTemperatureValue read later belong
            // to this capture.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId, ITCSignalParams, true, 495);
            // With either temperature flag false, the run stops the service, sets NA and returns
            // true.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coilType, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                FWAppObj.FWHost.ShowMessage("Place the TPR#MP3 coil with FO#3pos = Offsetmax to know the critical positon at whcih BSUT enters Power transfer phase, Once it is stabilized move the FOD to center.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                // The peak is tracked from before StartTestCase until after the wait returns.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = false;
                QIHelper.isFODWithNoLoadRamp = true;
                ObjComm.StartTestCase(31, 6, coilType, true);
                // A PotentialPowerValue above 10 selects offset 705 for all three ranges,
                // otherwise 470; a value of exactly 10 takes 470. The second list sets 0 for each
                // range.
                if (ModuleHelper.PotentialPowerValue > 10)
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double>() { 0, 0, 0 });
                else
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double>() { 0, 0, 0 });
                // Negotiation is enabled after the offsets are set and before the wait begins.
                ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                // The returned bool is not used; PASS or FAIL depends only on the peak read below.
                if (ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._3_MinutesDelay, iFWmsgCount, AddStatusMsgs(), 120, MaxTemp))
                {
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double Max_temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;

                itempvalues.Add(Max_temp);


                // Strict less-than: 80.0 with MaxTemp 80 is FAIL.
                if (Max_temp < MaxTemp)
                    qITestResult.UpdateTestResult(TestResult.PASS);
                else
                    qITestResult.UpdateTestResult(TestResult.FAIL);

                // Shows up to three decimals, e.g. 71.25 prints as "71.25".
                qITestResult.UpdateTestDesc("FO's temperature is :" + Max_temp.ToString("##.###") + " °C, Spec Limit is [ <" + MaxTemp + " °C]");

                // Stores the unrounded peak as the measurement.
                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", Max_temp.ToString(), Measurement_Unit.Degree_Celsius, "None"));
                // Closes the capture opened under the same test id.
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                failTestcase = true;
                ObjComm.Stop_Service(testCase.TestId);
                qITestResult.UpdateTestResult(TestResult.NA);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            return failTestcase;
        }
    }
}
