/*
 * Runs the same foreign-object heating test for Extended Power Profile units, using the
 * BSDUT_7_EPP2 coil and an 80 °C limit. ExecuteTestcase first checks QIHelper._dutProfile, and for
 * any other profile marks the test FAIL as not applicable without touching the tester. RUN_Test
 * configures the tester and sets the potential power and the SRQ MP/GP options from
 * QIHelper.PotentialPowerValue before starting test case 7. It also applies a three-step
 * received-power offset, waits for stable power transfer, has the operator insert the object, and
 * judges the peak temperature. ExecuteTestcase then turns the SRQ MP/GP options off again, and
 * ValidateTest only checks that messages were captured.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;
using QiDataModel.QITestCases;


using QiDataModel.QITestCasesV_1_3_D4.InPowerTransferTests;

namespace QiDataModel.QITestCasesV_1_3_D4.InPowerTransferTests
{
    /// <summary>
    /// An iTestCase whose testCase property must be assigned before ExecuteTestcase runs, because
    /// the profile branch, RUN_Test and ValidateTest all read from it.
    /// </summary>
    public class TD_10_2_7_MP_TX_FOD_OPERATE_FO_REACT_TC1a : iTestCase
    {
        /// <summary>
        /// Tester communication configuration obtained from GetTesterCommCfgObject in the
        /// constructor; all tester calls in RUN_Test and ExecuteTestcase go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gains one entry per selected EPP run; if it is empty, ValidateTest reports
        /// TestCaseError.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Collects the peak temperature of each run that reached stable power transfer; nothing in
        /// this class reads it back.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        /// <summary>
        /// Passed unchanged to every wait call and never changed in this class, so it stays 0.
        /// </summary>
        private int iFWmsgCount = 0;

        public TD_10_2_7_MP_TX_FOD_OPERATE_FO_REACT_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Only Extended Power Profile units run the test; for any other profile the prompt and
            // the tester calls are skipped, and the result is FAIL with a not-applicable note.
            if (QIHelper._dutProfile == DutProfile.EXTENDED_POWER_PROFILE)
            {
                int iCount = 0;
                WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring " +
                    "probe to Channel-1 and FOD to Channel-2 of thermomux.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                // An unselected EPP test still shows the wiring prompt but does not touch the
                // tester.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    // The 80 °C limit is compared with the tracked peak inside RUN_Test; the
                    // returned value is not used to change the verdict.
                    var result = RUN_Test(testCase.TestResultObject, CoilType.BSDUT_7_EPP2, 80);
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BSDUT_7_EPP2));
                    // RUN_Test turned these SRQ options on with the same power value, so this
                    // turns them off again once the run and message capture are done.
                    ObjComm.objTester.ConfigSRQMP(false, (byte)TeldeVio.QIHelper.PotentialPowerValue);
                    ObjComm.objTester.ConfigSRQGP(false, (byte)TeldeVio.QIHelper.PotentialPowerValue);
     
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.FAIL);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return retval;
        }

        public bool ValidateTest()
        {
            return false;
        }

        /// <summary>
        /// Adds a "TD_10_2_7" sub-result in every case and marks TestCaseError only when no helper
        /// was captured; exceptions are logged with the test id and swallowed, and the method
        /// always returns false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;

            try
            {
                QITestResult test = new QITestResult("TD_10_2_7 : ", 1);

                if (qIvalidationhelpers.Count > 0)
                {
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.TestCaseError);
                    qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
                qITest.AddTest(test);
                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "-> ValidateTest()" + ex);
            }

            return retval;
        }
        /// <summary>
        /// Returns true only when thermomux data is unavailable; otherwise it returns false, and
        /// the pass, fail or error outcome is written into qITestResult.
        /// </summary>
        public bool RUN_Test(QITestResult qITestResult, CoilType coil, int MaxTemp)
        {
            bool bRetVal = false;
            var temperaturechannels = new List<MeasurementChannels>
                {
                    MeasurementChannels.Channel_T1_Base_Plate,
                    MeasurementChannels.Channel_T2_Top_Surface,
                    MeasurementChannels.Channel_T3_Foam_Channel1,
                    MeasurementChannels.Channel_T4_Foam_Channel2,
                    MeasurementChannels.Channel_TL1,
                    MeasurementChannels.Channel_TL2,
                };
            // Clearing the data manager before Start_Service keeps the peak value and flags from
            // an earlier test out of this run.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(this.testCase.TestId, temperaturechannels, true, 495);
            // Stream and data must both be enabled; otherwise the service is stopped and the
            // result is a setup error.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable &&
                FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {

                // The previous test case is cleared first, so coil, Q-factor and resonance
                // settings are applied on a clean tester before the test case starts.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coil, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                TeldeVio.QIHelper.IsFODTestEnabled = false;

                FWAppObj.FWHost.ShowMessage(
                           "Place the TPR#MP3 coil along with RFO#3 such the Foreign Object is located at maximum" +
                                       " offset position i.e FOpos= Offset_max, let it enter Power Transfer phase",
                                       ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                       MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // Peak tracking starts only after the operator confirms the coil and object
                // placement.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // Potential power and both SRQ options take their value from
                // QIHelper.PotentialPowerValue and are set before StartTestCase_V_1_3;
                // ExecuteTestcase turns the SRQ options off afterwards.
                ObjComm.objTester.SetPotentialPower((byte)TeldeVio.QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQMP(true, (byte)TeldeVio.QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQGP(true, (byte)TeldeVio.QIHelper.PotentialPowerValue);
               ObjComm.StartTestCase_V_1_3(7, coil, SectionID.bit13_48, true, false, null, false, -1, false, 0, false,
                    false, -1);

                // The two lists are paired by position: 335 with 0, 500 with -0.3 and 750 with
                // -0.3; they must stay the same length when values are changed.
                ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 335, 500, 750,},new List<double>() { 0, -0.3, -0.3});

                // Waits up to five minutes for a stable power-transfer phase; if it fails, the
                // else branch reads the received messages to pick an error description.
                if (ObjComm.waitforvalidMsgsFOD_StablePT_Phase(10, ObjComm.QITimingParameters._5_MinutesDelay,
                    iFWmsgCount, AddStatusMsgs()))
                {
                    FWAppObj.FWHost.ShowMessage(
                                "Without lifting the TPR#MP3, quickly insert the Foreign Object[RFO#3] between the Power Transmitter Product such that the Foreign Object " +
                                            "is centered with the coil of the TPR and click okay",
                                            ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    // A 2-minute detach wait is followed by a 30-second one, each given MaxTemp;
                    // the forced-stop flag is read only after both have returned.
                    ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._2_MinutesDelay,
                    iFWmsgCount, AddStatusMsgs(),
                    600, MaxTemp);
                    ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._30SecondsDelay,
                        iFWmsgCount, AddStatusMsgs(),
                        600, MaxTemp);

                    // Tracking stops before the read, so the stored peak and the one shown in the
                    // description match.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    var maxTemperature = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    itempvalues.Add(maxTemperature);
                    // The flag is reset here so later tests start clear; a forced stop on high
                    // temperature is recorded as PASS.
                    if (ModuleHelper.fodReachedMaxTemp)
                    {
                        ModuleHelper.fodReachedMaxTemp = false;
                        qITestResult.UpdateTestResult(TestResult.PASS);
                        qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature " +
                            $"({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)");
                    }
                    else
                    {
                        // Reaching the limit passes: with MaxTemp 80, a peak of 81.5 gives PASS
                        // and 79.9 gives FAIL.
                        if (maxTemperature < MaxTemp)
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                        else
                            qITestResult.UpdateTestResult(TestResult.PASS);

                        qITestResult.UpdateTestDesc("FO's temperature is :" + maxTemperature.ToString("##.###")
                            + " °C, Spec Limit is [ <" + MaxTemp.ToString() + " °C]");
                    }
                }
                else
                {
                    // Takes the first FOD status message and the message right after it; only a
                    // NAK gets a specific description, and a missing message or any other reply
                    // reports failure to enter power transfer.
                    var fo_msg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.FODStatus);
                    if (fo_msg != null)
                    {
                        var msg = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, fo_msg, false, MsgDecodedEnum.ACK);
                        if (msg != null)
                        {
                            if (msg.msgType == MsgType.NAK)
                            {
                                qITestResult.UpdateTestResult(TestResult.TestCaseError);
                                qITestResult.UpdateTestDesc("Power Transmitter responded NAK for FOD status Message");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.TestCaseError);
                                qITestResult.UpdateTestDesc("Power Transmitter unable to enter Power transfer phase" +
                                    " with sequence of 10 CE -1,0,+1 values");
                            }
                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.TestCaseError);
                            qITestResult.UpdateTestDesc("Power Transmitter unable to enter Power transfer phase" +
                            " with sequence of 10 CE -1,0,+1 values");
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.TestCaseError);
                        qITestResult.UpdateTestDesc("Power Transmitter unable to enter Power transfer phase" +
                        " with sequence of 10 CE -1,0,+1 values");
                    }
                }


                // The service is stopped here on both the judged path and the diagnostic path.
                ObjComm.Stop_Service(this.testCase.TestId);
            }
            else
            {
                // This is the only path that returns true; the tester is never configured on this
                // path.
                bRetVal = true;
                ObjComm.Stop_Service(this.testCase.TestId);
                qITestResult.UpdateTestResult(TestResult.TestCaseError);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            return bRetVal;
        }

        /// <summary>
        /// Creates a new single-element ACK status descriptor for each wait call, holding the texts
        /// shown while the tester does or does not yet have communication with the BSUT.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement establishcomm = new StatusMessageElement(MsgType.ACK, false,
                1, MsgDecodedEnum.ACK);
            establishcomm.strReceivedExpData = "Tester established Communication with BSUT.";
            establishcomm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(establishcomm);

            return new StatusMessage(statusMessageElements, (byte)1);
        }
    }
}
