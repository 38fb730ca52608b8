/*
 * Runs a load-response check in which the tester steps its load through 16, 8 and 5 ohms, then
 * judges the captured traffic. ExecuteTestcase negotiates and waits for the sequence from
 * AddStatusMsgs_E. It appends the capture as a QIvalidationhelper tagged Test_23e, and
 * ValidateTest hands the first helper to ValidateSubtest5. That method picks the window with
 * GetAppropiatePhasepackets and checks each load step. With Getindexofmsgaftertime and
 * GetGarenteedpowerCEpakets it then finds a control error packet more than 119.5 s in where the
 * rectified voltage reads 4.9 V to 5.1 V. Results land in the case's TestResultObject and
 * measurements in m_ObjComm.m_MeasurementObj, so execution must come before validation.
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
    /// This class implements TD - 5.4.1 Test case no.23 Load Response sub part 23 (e)
    /// </summary>
    public class TD_5_4_1_Test_23e : iTestCase
    {
        #region Members

        // Data memebers
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Assigned through testCase before ExecuteTestcase runs; TestId and TestResultObject are
        /// read from it without a null check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one capture per selected run; validation only looks at the entry at index 0.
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
        /// Gets the communication object from GetTesterCommCfgObject(false) and starts with an
        /// empty capture list, so ValidateTest can check Count directly.
        /// </summary>
        public TD_5_4_1_Test_23e()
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
            // No power profile check is made, so the sequence runs for every BSUT; the service is
            // stopped after the selected block whether or not that block ran.
            ObjComm.Start_Service(testObj.TestId);
            CoilType nCoilID = CoilType.NEGOTIATION_COIL;
            // An unselected case captures nothing, which ValidateTest later reports as
            // Unable_To_Measure.
            if (testCase.TestResultObject.m_IsSelected)
            {
                string strMsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                //Do negotaition
                ObjComm.StartTestCase((byte)AppMsgs.Load_Response, (byte)SubtestCases.Sub_Case5, CoilType.TEST_COIL_Case2);
                //wait for Phase is switched to Power Transfer Phase
                ObjComm.Pol_UserInteractions(TestAction.Place_On_Charger, CoilType.NEGOTIATION_COIL);
                ObjComm.WaitFor(500);
                // Manual mode asks the operator to confirm the power transfer phase in a dialog;
                // otherwise Color_Red is sent for TEST_COIL_Case2.
                if (ModuleHelper.IsManualMode)
                    AppFrameWork.FWAppObj.FWHost.ShowMessage(strMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                else
                    ObjComm.Pol_UserInteractions(TestAction.Color_Red, CoilType.TEST_COIL_Case2);

                // The expected sequence from AddStatusMsgs_E and the five-minute delay from
                // QITimingParameters are passed to waitforvalidMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_E());
                // A skipped run still stores its helper below, so ValidateTest sees an entry and
                // turns SKIPPED into NA.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }
                // The helper carries the messages from Getupdatedmsgs, the Test_23e tag and the
                // coil used for the run.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_23e, CoilType.TEST_COIL_Case2));

            }
            ObjComm.Stop_Service(testObj.TestId);
            return bStatus;
        }


        public bool ValidateTest()
        {
            bool bStatus = false;
            // Any exception raised during validation is swallowed, leaving whatever results were
            // already added.
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject;
                    // A skipped run is reported as NA and not validated.
                    if (testobj.TestResult == TestResult.SKIPPED)
                        testobj.TestResult = TestResult.NA;
                    else
                        ValidateSubtest5(testobj, qIvalidationhelpers[0]);
                }
                else
                {
                    // Reached when ExecuteTestcase captured nothing, for example when the case was
                    // not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Unable_To_Measure);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception)
            {
            }
            return bStatus;
        }

        /// <summary>
        /// This method validates that the BSUT regulates the rectified voltage while the tester load is switched from 16 ohms to 8 ohms to 5 ohms.
        /// </summary>
        /// <returns></returns>
        public bool ValidateSubtest5(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bStatus = false;
            //1. First chk all potential Phases status
            QITestResult testRes1 = new QITestResult("TD 5_4_1_#23(e) : Establish_Communication_with_BSUT_and_Regulate_Vr(5V) ", 1);
            QITestResult testRes2 = new QITestResult("TD 5_4_1_#23(e) : Set_TPR_to_16ohms_Load ", 2);
            QITestResult testRes3 = new QITestResult("TD 5_4_1_#23(e) : Set_TPR_to 8ohms_Load", 3);
            QITestResult testRes4 = new QITestResult("TD 5_4_1_#23(e) : Set_TPR_to 5ohms_Load", 4);


            QITestResult testRes5 = new QITestResult("TD 5_4_1_#23(e) : Measure rectified voltage Vr(5V) after 2 minutes of placing the coil ", 5);
            // Step 1 needs communication and a regulated 5 V in the phase-control data; otherwise
            // step 1 and an Unable_To_Measure step 5 are recorded and the method returns false
            // without checking any load.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(testRes1, QiPktData.QIPhaseControl, 5))
            {
                testobj.AddTest(testRes1);
                // The window is the power transfer phase covering the 5 ohm load that spans at
                // least 108 s (120 less 10%); an empty result means the BSUT was lost before that.
                List<iMsg> msgList1 = GetAppropiatePhasepackets(QiPktData, 5, 120);
                if (msgList1.Count > 0)
                {
                    // Each load step passes its own load and the one that follows: 16 then 8, 8
                    // then 5, and 5 then -1 as the last step. A load-resistance measurement is
                    // logged only when the step passed and an assertion message came back.
                    AssersionMsg assrMsg1 = ObjComm.objhelper.ValidateLoad(testRes2, msgList1, 16, 8, CoilType.TEST_COIL_Case2);
                    if (testRes2.TestResult == TestResult.PASS)
                    {
                        if (assrMsg1 != null)
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assrMsg1.dStartTime.ToString(), "16", Measurement_Unit.Ohms, "None"));
                    }
                    testobj.AddTest(testRes2);

                    assrMsg1 = ObjComm.objhelper.ValidateLoad(testRes3, msgList1, 8, 5, CoilType.TEST_COIL_Case2);
                    if (testRes3.TestResult == TestResult.PASS)
                    {
                        if (assrMsg1 != null)
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assrMsg1.dStartTime.ToString(), "8", Measurement_Unit.Ohms, "None"));
                    }
                    testobj.AddTest(testRes3);

                    assrMsg1 = ObjComm.objhelper.ValidateLoad(testRes4, msgList1, 5, -1, CoilType.TEST_COIL_Case2);
                    if (testRes4.TestResult == TestResult.PASS)
                    {
                        if (assrMsg1 != null)
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", assrMsg1.dStartTime.ToString(), "5", Measurement_Unit.Ohms, "None"));
                    }
                    testobj.AddTest(testRes4);

                    // The 5 ohm assertion anchors the voltage check; the packet search starts at
                    // the first message beginning at least 10 s after that assertion started.
                    AssersionMsg assrMsg = ObjComm.objhelper.GetloadMessage(msgList1, 5, EloadMode.Verifyload, -1);
                    double dRegulatedVolt = 0;
                    if (assrMsg != null)
                    {
                        //load has been applied
                        List<QIMsg> gpwrCEpkts = GetGarenteedpowerCEpakets(msgList1, Getindexofmsgaftertime(msgList1, assrMsg.dStartTime + 10));
                        QIMsg markedQimsg = null;

                        // Marks the first packet starting more than 119.5 s after the window's
                        // first message whose reading at 0.1 s past its stop time lies within 4.9
                        // V to 5.1 V (5 V plus or minus 2%). Example: 4.8 V at a 121 s packet is
                        // passed over, and 5.02 V at a 124 s packet is marked.
                        for (int j = 0; j < gpwrCEpkts.Count; j++)
                        {
                            if ((gpwrCEpkts[j].dStartTime - msgList1.First().dStartTime) > 119.5)
                            {
                                dRegulatedVolt = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Units.VOLT, gpwrCEpkts[j].dStopTime + 0.1, 0.02);
                                //Check regulated Voltage
                                if (dRegulatedVolt >= 4.9 && dRegulatedVolt <= 5.1)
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
                                // The last reading taken is kept, so nonzero means late packets
                                // were read but none were in range (FAIL with that value), and
                                // zero means no packet was late enough to be read.
                                if (dRegulatedVolt != 0)
                                {
                                    testRes5.UpdateTestResult(TestResult.FAIL);
                                    testRes5.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(dRegulatedVolt, Units.SECONDS) + " Limits [4.9V ~5.1V]", -1);
                                }
                                else
                                {
                                    testRes5.UpdateTestResult(TestResult.Unable_To_Measure);
                                    testRes5.UpdateTestDesc("Tester unable to measure rectified voltage after 2 minutes", -1);
                                }
                                // On any outcome other than a pass the voltage is still logged,
                                // with an empty time stamp.
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", "", dRegulatedVolt.ToString(), Measurement_Unit.Volt, ""));
                            }
                            else
                            {
                                testRes5.UpdateTestResult(TestResult.PASS);
                                testRes5.UpdateTestDesc("TPR regulated Rectified voltage Vr to 5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(dRegulatedVolt, Units.SECONDS) + " Limits [4.9V ~ 5.1V], Measured at: " + ModuleHelper.FormatTime(markedQimsg.dStopTime + 0.01, Units.SECONDS), -1);
                                // A pass is tied to the marked packet's index and to its stop time
                                // plus 0.01 s, which is also the logged measurement time.
                                ModuleHelper.Map_TestResult_Index_Timing(testRes5, markedQimsg.GlobalPktIndex, markedQimsg.dStopTime + 0.01, markedQimsg.dStopTime + 0.01);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (markedQimsg.dStopTime + 0.01).ToString(), dRegulatedVolt.ToString(), Measurement_Unit.Volt, ""));
                            }
                        }
                        else
                        {
                            // An empty packet list means no control error of -1, 0 or 1 appeared
                            // after the 10 s point, which is a FAIL.
                            testRes5.UpdateTestDesc("BSUT could not regulate voltage and control error value were not in limits", -1);
                            testRes5.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    // When no 5 ohm assertion was found, step 5 is added here without a result
                    // being set on it in this method.
                    testobj.AddTest(testRes5);

                }
                else
                {
                    testRes5.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    testRes5.UpdateTestResult(TestResult.Unable_To_Measure);
                    testobj.AddTest(testRes5);
                }
            }
            else
            {
                testobj.AddTest(testRes1);
                testRes5.UpdateTestResult(TestResult.Unable_To_Measure);
                testRes5.UpdateTestDesc("Tester Could not establish Communication at full load.verify setup and re-run.", -1);
                testobj.AddTest(testRes5);
                return false;
            }
            return bStatus;
        }

        /// <summary>
        /// Scans msgs from istartind to the end and keeps QI control error packets whose decoded
        /// Control_Error element converts to -1, 0 or 1. Other categories, other types and packets
        /// with no decoded element are passed over. A start index equal to msgs.Count yields an
        /// empty list, and an exception stops the scan, returning what was already collected.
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
        /// Linear scan for the first message whose start time is not before dtime. Example: start
        /// times 2, 8 and 15 with dtime 12 give index 2; with dtime 30 the result is 3, the count,
        /// so the following packet scan finds nothing. An empty list gives 0.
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
        /// Looks up the Endload assertion, then takes the first power transfer phase that has any
        /// packet after it and spans at least dmonitortime less 10%, measured from the phase's
        /// first start to its last stop; with 120 that is 108 s. Returns all of allmgs from that
        /// phase's first GlobalPktIndex on. No assertion, or no such phase, gives an empty list.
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
                            // Find having matched guarantees qIMsgs is not empty before First and
                            // Last are called.
                            var dtime = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;
                            if (dtime >= dmonitortime - (dmonitortime * .1))
                            {
                                istartindex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                break;
                            }

                        }
                    }
                }

                // A phase starting at GlobalPktIndex 0 cannot be told apart from no match, so it
                // also gives an empty list.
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
        public StatusMessage AddStatusMsgs_E()
        {
            // Builds the sequence handed to waitforvalidMsgs: a control error element (flag false)
            // numbered 1, then assertion elements numbered 2 to 4 for 16, 8 and 5 ohms, each with
            // the text to show once it is received.
            List<StatusMessageElement> statusMessages = new List<StatusMessageElement>();
            StatusMessageElement statusMessage1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            statusMessage1.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMessage1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessages.Add(statusMessage1);
            StatusMessageElement statusMessage2 = new StatusMessageElement(MsgType.AssersionMsg, true, 2);
            statusMessage2.EloadinOhms = 16;
            statusMessage2.strReceivedExpData = "Tester draws Load of 16 ohms.";
            statusMessages.Add(statusMessage2);

            StatusMessageElement statusMessage3 = new StatusMessageElement(MsgType.AssersionMsg, true, 3);
            statusMessage3.EloadinOhms = 8;
            statusMessage3.strReceivedExpData = "Tester draws Load of 8 ohms.";
            statusMessages.Add(statusMessage3);

            StatusMessageElement statusMessage4 = new StatusMessageElement(MsgType.AssersionMsg, true, 4);
            statusMessage4.EloadinOhms = 5;
            statusMessage4.strReceivedExpData = "Tester draws Load of 5 ohms, Monitor power signal for 120S.";
            statusMessages.Add(statusMessage4);


            // The count 4 matches the number of elements built above.
            StatusMessage statusMessage = new StatusMessage(statusMessages, 4);
            return statusMessage;
        }

        #endregion
    }
}
