/*
 * Runs a load-response check for a basic power profile BSUT and then judges the captured traffic.
 * ExecuteTestcase takes the tester through negotiation, the 127 ohm and 75 ohm load steps and a
 * wait for status messages. It then stores the capture as a QIvalidationhelper in
 * qIvalidationhelpers. ValidateTest later passes the first stored helper to ValidateSubtest4. That
 * method narrows the capture with GetAppropiatePhasepackets and checks each load step. It then
 * looks for a control error packet more than 119.5 s into the window where the rectified voltage
 * reads 7.35 V to 7.65 V. Results go into the case's TestResultObject, so ExecuteTestcase must run
 * before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// This class implements TD - 5.4.1 Test case no.23 Load Response sub part 23 (d)
    /// </summary>
    public class TD_5_4_1_Test_23d : iTestCase
    {
        #region Members

        // Data memebers
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase runs, since TestId and
        /// TestResultObject are read from it without a null check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One helper is appended per selected run of ExecuteTestcase; ValidateTest only ever reads
        /// the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;


        #endregion

        #region Properties
        /// <summary>
        /// Test Case Details
        /// </summary>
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

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The capture list starts empty rather than null so ValidateTest can test Count directly.
        /// </summary>
        public TD_5_4_1_Test_23d()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        #endregion

        #region Methods

        /// <summary>
        /// This method runs the load response sub case and collects the messages for validation.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            // Only the basic power profile runs the sequence; any other profile is recorded as
            // PASS with a not-applicable description and nothing is captured, so ValidateTest
            // finds an empty list and leaves that result as it is.
            if (TeldeVio.QIHelper._dutProfile == DutProfile.Basic_Power_Profile)
            {
                // Start_Service here and Stop_Service after the selected block bracket the run;
                // the service is stopped even when the case is not selected and nothing was
                // captured.
                ObjComm.Start_Service(testObj.TestId);
                CoilType nCoilID = CoilType.NEGOTIATION_COIL;
                if (testCase.TestResultObject.m_IsSelected)
                {
                    string strMsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                    //Do negotaition
                    ObjComm.StartTestCase((byte)AppMsgs.Load_Response, (byte)SubtestCases.Sub_Case4, CoilType.TEST_COIL_Case1ab);
                    //wait for Phase is switched to Power Transfer Phase
                    ObjComm.Pol_UserInteractions(TestAction.Place_On_Charger, CoilType.NEGOTIATION_COIL);
                    ObjComm.WaitFor(500);
                    // In manual mode the operator confirms the power transfer phase in a dialog;
                    // otherwise the Color_Red action is sent for the test coil instead.
                    if (ModuleHelper.IsManualMode)
                        AppFrameWork.FWAppObj.FWHost.ShowMessage(strMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    else
                        ObjComm.Pol_UserInteractions(TestAction.Color_Red, CoilType.TEST_COIL_Case1ab);

                    // Hands the expected sequence built by AddStatusMsgs_D to waitforvalidMsgs,
                    // together with the five-minute delay from QITimingParameters and the tester's
                    // update count.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_D());
                    // A skip still falls through to store the helper below, so ValidateTest has an
                    // entry to look at and can turn SKIPPED into NA.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The captured messages come from Getupdatedmsgs; the helper is tagged
                    // ComplianceSubtestEnum.NONE and the same test coil used for the run.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TEST_COIL_Case1ab));
                }
                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Extended Power Profile BSUT's.", -1);
            }

            return bStatus;
        }


        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {
                // With no stored helper the result stays as ExecuteTestcase left it, for example
                // the not-applicable PASS for other profiles; any exception below is swallowed
                // with whatever results were already added.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject;
                    // A run skipped during execution is reported as NA instead of being validated.
                    if (testobj.TestResult == TestResult.SKIPPED)
                        testobj.TestResult = TestResult.NA;
                    else
                        ValidateSubtest4(testobj, qIvalidationhelpers[0]);
                }
            }
            catch (Exception)
            {
            }
            return bStatus;
        }

        /// <summary>
        /// This method validates that the BSUT regulates the rectified voltage while the tester load is switched from 127 ohms to 75 ohms.
        /// </summary>
        /// <returns></returns>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bStatus = false;
            //1. First chk all potential Phases status
            QITestResult testRes1 = new QITestResult("TD 5_4_1_#23(d) : Establish_Communication_with_BSUT_and_Regulate_Vr(7.5V) ", 1);
            QITestResult testRes2 = new QITestResult("TD 5_4_1_#23(d) : Set_TPR_to_127ohms_Load ", 2);
            QITestResult testRes3 = new QITestResult("TD 5_4_1_#23(d) : Set_TPR_to 75ohms_Load", 3);
            QITestResult testRes4 = new QITestResult("TD 5_4_1_#23(d) : Measure rectified voltage Vr(7.5v) after 2 minutes of placing the coil ", 4);
            // Step 1 needs communication and a regulated 7.5 V in the phase-control data; if it
            // fails, only step 1 and an Unable_To_Measure step 4 are recorded and the load steps
            // are never checked.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(testRes1, QiPktData.QIPhaseControl, 7.5))
            {
                testobj.AddTest(testRes1);
                // Picks the power transfer phase that covers the 75 ohm load and spans at least
                // 108 s (120 less 10%); an empty list means the BSUT was lost before that.
                List<iMsg> msgList1 = GetAppropiatePhasepackets(QiPktData, 75, 120);
                if (msgList1.Count > 0)
                {
                    // The 127 ohm step is checked with 75 as the following load; a load-resistance
                    // measurement is logged only when the step passed and an assertion message
                    // came back, stamped with its start time.
                    AssersionMsg assrMsg1 = ObjComm.objhelper.ValidateLoad(testRes2, msgList1, 127, 75, CoilType.TEST_COIL_Case1ab);
                    if (testRes2.TestResult == TestResult.PASS)
                    {
                        if (assrMsg1 != null)
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assrMsg1.dStartTime.ToString(), "127", Measurement_Unit.Ohms, "None"));
                    }
                    testobj.AddTest(testRes2);

                    // The 75 ohm step is the last one, so -1 takes the place of the following
                    // load.
                    assrMsg1 = ObjComm.objhelper.ValidateLoad(testRes3, msgList1, 75, -1, CoilType.TEST_COIL_Case1ab);
                    if (testRes3.TestResult == TestResult.PASS)
                    {
                        if (assrMsg1 != null)
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assrMsg1.dStartTime.ToString(), "75", Measurement_Unit.Ohms, "None"));
                    }
                    testobj.AddTest(testRes3);

                    // The 75 ohm assertion anchors the voltage check; without it step 4 is
                    // Unable_To_Measure and the method returns false at once.
                    AssersionMsg assrMsg = ObjComm.objhelper.GetloadMessage(msgList1, 75, EloadMode.Verifyload, -1);
                    double dRegulatedVolt = 0;
                    if (assrMsg != null)
                    {
                        //load has been applied
                        List<QIMsg> gpwrCEpkts = GetGarenteedpowerCEpakets(msgList1, Getindexofmsgaftertime(msgList1, assrMsg.dStartTime + 10));
                        QIMsg markedQimsg = null;

                        // Marks the first packet that starts more than 119.5 s after the window's
                        // first message and whose voltage, read from RTDataManager at 0.1 s past
                        // its stop time, lies within 7.35 V to 7.65 V (7.5 V plus or minus 2%).
                        // Example: packets at 118 s, 121 s and 125 s; 118 s is too early, 121 s
                        // reads 7.2 V and is passed over, 125 s reads 7.5 V and is marked.
                        for (int j = 0; j < gpwrCEpkts.Count; j++)
                        {
                            if ((gpwrCEpkts[j].dStartTime - msgList1.First().dStartTime) > 119.5)
                            {
                                dRegulatedVolt = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Units.VOLT, gpwrCEpkts[j].dStopTime + 0.1, 0.02);
                                //Check regulated Voltage
                                if (dRegulatedVolt >= 7.35 && dRegulatedVolt <= 7.65)
                                {
                                    markedQimsg = gpwrCEpkts[j];
                                    break;
                                }
                            }
                        }

                        if (gpwrCEpkts?.Count > 0)
                        {
                            if (markedQimsg == null)
                            {
                                // dRegulatedVolt keeps the last reading taken, so nonzero means
                                // late packets were read but none were in range (FAIL with that
                                // value), while zero means no packet was late enough to be read.
                                if (dRegulatedVolt != 0)
                                {
                                    testRes4.UpdateTestResult(TestResult.FAIL);
                                    testRes4.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 7.5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(dRegulatedVolt, Units.SECONDS) + " Limits [7.35V ~7.65V]", -1);

                                }
                                else
                                {
                                    testRes4.UpdateTestResult(TestResult.Unable_To_Measure);
                                    testRes4.UpdateTestDesc("Tester unable to measure rectified voltage after 2 minutes", -1);
                                }
                            }
                            else
                            {
                                // A pass is tied to the marked packet's index and to its stop time
                                // plus 0.01 s, and the voltage is logged as a measurement at that
                                // time.
                                testRes4.UpdateTestResult(TestResult.PASS);
                                testRes4.UpdateTestDesc("TPR regulated Rectified voltage Vr to 7.5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(dRegulatedVolt, Units.SECONDS) + " Limits [7.35V ~ 7.65V], Measured at: " + ModuleHelper.FormatTime(markedQimsg.dStopTime + 0.01, Units.SECONDS), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(testRes4, markedQimsg.GlobalPktIndex, markedQimsg.dStopTime + 0.01, markedQimsg.dStopTime + 0.01);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (markedQimsg.dStopTime + 0.01).ToString(), dRegulatedVolt.ToString(), Measurement_Unit.Volt, ""));
                            }
                        }
                        else
                        {
                            // An empty packet list means no control error of -1, 0 or 1 appeared
                            // after the 10 s point, which counts as a FAIL.
                            testRes4.UpdateTestDesc("BSUT could not regulate voltage and control error value were not in limits", -1);
                            testRes4.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        testRes4.UpdateTestResult(TestResult.Unable_To_Measure);
                        testRes4.UpdateTestDesc("Tester Could not establish Communication.verify setup and re-run.", -1);
                        testobj.AddTest(testRes4);
                        return false;
                    }

                    testobj.AddTest(testRes4);
                }
                else
                {
                    testRes4.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    testRes4.UpdateTestResult(TestResult.Unable_To_Measure);
                    testobj.AddTest(testRes4);
                }
            }
            else
            {
                // Step 1 is still added so that its failure detail shows in the report.
                testobj.AddTest(testRes1);
                testRes4.UpdateTestResult(TestResult.Unable_To_Measure);
                testRes4.UpdateTestDesc("Tester Could not establish Communication after applying full load.verify setup and re-run.", -1);
                testobj.AddTest(testRes4);
            }
            return bStatus;
        }

        /// <summary>
        /// Scans msgs from istartind to the end and keeps QI control error packets whose decoded
        /// Control_Error value, after ConvertTwosComplementByteToInteger, is -1, 0 or 1. Non-QI
        /// messages, other packet types and packets without a decoded element are passed over. A
        /// start index equal to msgs.Count gives an empty list, and an exception ends the scan and
        /// returns the packets gathered so far.
        /// </summary>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            List<QIMsg> gpwrCEpkts = new List<QIMsg>();
            try
            {
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg qIMsg = null;
                    if (msgs[i].msgCategory == MsgCategory.QI)
                    {
                        qIMsg = (QIMsg)msgs[i];

                        if (qIMsg.msgType == MsgType.ControlError)
                        {
                            QIMsgElement ceparam = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.Control_Error);
                            if (ceparam != null)
                            {
                                int cetype = QIHelper.ConvertTwosComplementByteToInteger((byte)ceparam.ParamValue);
                                if (cetype == 0 || cetype == 1 || cetype == -1)
                                {
                                    gpwrCEpkts.Add(qIMsg);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return gpwrCEpkts;

        }

        /// <summary>
        /// Returns the index of the first message, scanning from the front, whose start time is at
        /// or after dtime. Example: start times 0, 5 and 12 with dtime 10 give 2; with dtime 20
        /// nothing matches, so msgs.Count (3) is returned and GetGarenteedpowerCEpakets then
        /// returns an empty list. An empty list gives 0.
        /// </summary>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            int iindex = 0;
            if (msgs.Count > 0)
            {
                bool bfound = false;
                for (int i = 0; i < msgs.Count; i++)
                {
                    if (msgs[i].dStartTime >= dtime)
                    {
                        iindex = i;
                        bfound = true;
                        break;
                    }
                }

                if (!bfound)
                    iindex = msgs.Count;
            }
            return iindex;
        }

        /// <summary>
        /// Finds the Endload assertion in FWassersionMsgs, then the first power transfer phase that
        /// has a packet after that assertion by GlobalPktIndex and spans at least 90% of
        /// dmonitortime, measured from its first start to its last stop. It returns every message
        /// in allmgs from that phase's first GlobalPktIndex onward, up to the end of the capture.
        /// With dmonitortime 120 the phase must span 108 s or more. No assertion, or no such phase,
        /// gives an empty list.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> msgs = new List<iMsg>();

            int istartindex = 0;
            var assStartmsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.Verifyload, -1);
            if (assStartmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        var lDetachmsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => (x.GlobalPktIndex) > assStartmsg.GlobalPktIndex);
                        if (lDetachmsg != null)
                        {
                            // Find having matched means qIMsgs is not empty, so First and Last
                            // have an element to return.
                            var dtime = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;
                            if (dtime >= dmonitortime - (dmonitortime * .1))
                            {
                                istartindex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                break;
                            }

                        }
                    }
                }

                // A start index of 0 counts as no match, so a qualifying phase whose first packet
                // has index 0 still gives an empty list.
                if (istartindex > 0)
                {
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= istartindex)
                            msgs.Add(QiPktData.allmgs[i]);
                    }
                }
            }
            return msgs;
        }
        /// <summary>
        /// Method to construct if - msg structure
        /// </summary>
        public StatusMessage AddStatusMsgs_D()
        {
            // Builds the sequence handed to waitforvalidMsgs: a control error element (flag false)
            // numbered 1, then assertion elements numbered 2 and 3 for 127 and 75 ohms, each
            // carrying the text shown once it is received.
            List<StatusMessageElement> statusMessages = new List<StatusMessageElement>();
            StatusMessageElement statusMessage1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            statusMessage1.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMessage1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessages.Add(statusMessage1);
            StatusMessageElement statusMessage2 = new StatusMessageElement(MsgType.AssersionMsg, true, 2);
            statusMessage2.EloadinOhms = 127;
            statusMessage2.strReceivedExpData = "Tester draws Load of 127 ohms.";
            statusMessages.Add(statusMessage2);
            StatusMessageElement statusMessage3 = new StatusMessageElement(MsgType.AssersionMsg, true, 3);
            statusMessage3.EloadinOhms = 75;
            statusMessage3.strReceivedExpData = "Tester draws Load of 75 ohms, Monitor power signal for 120S.";
            statusMessages.Add(statusMessage3);

            // The count 3 matches the number of elements built above.
            StatusMessage statusMessage = new StatusMessage(statusMessages, 3);
            return statusMessage;
        }

        #endregion
    }
}
