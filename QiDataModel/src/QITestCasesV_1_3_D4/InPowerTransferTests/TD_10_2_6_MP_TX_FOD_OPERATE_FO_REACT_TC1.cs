/*
 * Runs a foreign-object heating test against a transmitter under test and records the outcome in
 * the test case's result object. ExecuteTestcase asks the operator to wire the thermomux, then, if
 * the test is selected, calls RUN_Test with the FOD coil type and an 80 °C limit, and stores the
 * captured messages as a validation helper. RUN_Test starts the temperature stream, configures the
 * tester and waits for a stable power-transfer phase. The operator then inserts the object, and
 * the method waits through two detach windows while RTDataManager tracks the peak temperature. The
 * result is PASS or FAIL from that peak, or TestCaseError with a reason. ValidateTest only checks
 * that at least one helper was captured.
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
    /// both ExecuteTestcase and RUN_Test read its TestResultObject and TestId.
    /// </summary>
    public class TD_10_2_6_MP_TX_FOD_OPERATE_FO_REACT_TC1 : iTestCase
    {
        /// <summary>
        /// Tester communication configuration used by every step; the constructor fills it from
        /// GetTesterCommCfgObject, and the ObjComm setter can replace it.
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
        /// Receives one entry per selected run of ExecuteTestcase; ValidateTest reports
        /// TestCaseError when it is still empty.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Peak temperature of each run that reached stable power transfer; RUN_Test appends to it
        /// and nothing here reads it back.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        /// <summary>
        /// Passed unchanged to every wait call and never changed in this class, so it stays 0.
        /// </summary>
        private int iFWmsgCount = 0;

        public TD_10_2_6_MP_TX_FOD_OPERATE_FO_REACT_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retval = false;
            int iCount = 0;
            // The wiring prompt is shown before the selection check, so the operator sees it even
            // when the test is not selected.
            WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring " +
                "probe to Channel-1 and FOD to Channel-2 of thermomux.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);

            if (testCase.TestResultObject.m_IsSelected)
            {
                ModuleHelper.IsSkip_testCase = false;
                // 80 is the MaxTemp limit in °C; the verdict is written straight into
                // TestResultObject, not returned.
                var result = RUN_Test(testCase.TestResultObject, CoilType.BSDUT_FOD_EPP2, 80);
                // Taken after RUN_Test so the helper holds the messages of this run, whatever its
                // verdict.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BSDUT_FOD_EPP2));

            }
            return retval;
        }

        public bool ValidateTest()
        {
            return false;
        }

        /// <summary>
        /// Adds a "TD_10_2_6" sub-result whether or not messages were captured, but marks
        /// TestCaseError only when the helper list is empty; any exception is logged with the test
        /// id and swallowed, and the method returns false in every case.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;

            try
            {
                QITestResult test = new QITestResult("TD_10_2_6 : ", 1);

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
        /// Returns true only when thermomux data is unavailable; every verdict, including errors,
        /// goes into qITestResult.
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
            // Reset before starting the service so that the peak value and flags from an earlier
            // test are not read by this one.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(this.testCase.TestId, temperaturechannels, true, 495);
            // Both the stream and data flags must be set after Start_Service; otherwise the test
            // is stopped and reported as a setup error.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable &&
                FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                // Clears the previous test case before selecting the coil and setting the Q-factor
                // and resonance options, so these are in place before StartTestCase_V_1_3.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coil, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                TeldeVio.QIHelper.IsFODTestEnabled = false;

                FWAppObj.FWHost.ShowMessage(
                           "Place the TPR#7 coil along with FO#3 such the Foreign Object is located at maximum" +
                                       " offset position i.e FOpos= Offset_max, let it enter Power Transfer phase",
                                       ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                       MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // Peak tracking is switched on only after the placement prompt is confirmed, so
                // readings taken during setup are not counted.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.StartTestCase_V_1_3(6, coil, SectionID.bit13_48, true, false, null, false, -1, false, 0, false,
                    false, -1);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true, 0);

                // Waits up to five minutes for a stable power-transfer phase; if it is not
                // reached, the else branch inspects the received messages to choose an error
                // description.
                if (ObjComm.waitforvalidMsgsFOD_StablePT_Phase(10, ObjComm.QITimingParameters._5_MinutesDelay,
                    iFWmsgCount, AddStatusMsgs()))
                {
                    FWAppObj.FWHost.ShowMessage(
                                "Without lifting the TPR, quickly insert the Foreign Object between the Power Transmitter Product such that the Foreign Object " +
                                            "is centered with the coil of the TPR and click okay",
                                            ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    // Two detach waits follow, first 2 minutes and then 30 seconds, each given
                    // MaxTemp; the forced-stop flag checked below is read only after both have
                    // returned.
                    ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._2_MinutesDelay,
                    iFWmsgCount, AddStatusMsgs(),
                    600, MaxTemp);
                    ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._30SecondsDelay,
                        iFWmsgCount, AddStatusMsgs(),
                        600, MaxTemp);

                    // Tracking is switched off before reading, so the peak does not change between
                    // this read and the later description text.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    var maxTemperature = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    itempvalues.Add(maxTemperature);
                    // The flag is cleared here so a later test does not see it; a forced stop on
                    // high temperature counts as PASS.
                    if (ModuleHelper.fodReachedMaxTemp)
                    {
                        ModuleHelper.fodReachedMaxTemp = false;
                        qITestResult.UpdateTestResult(TestResult.PASS);
                        qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature " +
                            $"({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)");
                    }
                    else
                    {
                        // The FO must heat to the limit to pass: with MaxTemp 80, a peak of 85.25
                        // gives PASS and 72.4 gives FAIL, and "##.###" prints these as "85.25" and
                        // "72.4".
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
                    // Looks for the first FOD status message, then checks the message right after
                    // it; only a NAK there gets its own description, and every other case reports
                    // failure to enter power transfer.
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


                // The service is stopped on both the pass/fail and the diagnostic paths before
                // returning.
                ObjComm.Stop_Service(this.testCase.TestId);
            }
            else
            {
                // This is the only path that sets the return value to true.
                bRetVal = true;
                ObjComm.Stop_Service(this.testCase.TestId);
                 qITestResult.UpdateTestResult(TestResult.TestCaseError);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            return bRetVal;
        }

        /// <summary>
        /// Builds a new status descriptor with a single ACK element, carrying the texts shown to
        /// the operator while the waits run; RUN_Test creates a fresh one for each wait call.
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
