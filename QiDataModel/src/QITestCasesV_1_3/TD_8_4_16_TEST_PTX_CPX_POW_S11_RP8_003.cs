/*
 * Runs and checks a test in which the tester is started with command 16 on an AC_Biased_0008 coil
 * and must send RP8 (SignalStrength) packets during power transfer at a steady interval.
 * ExecuteTestcase drives the session. It starts the service, prompts the operator to place the
 * coil and then move it away, waits on the status messages built by AddStatusMsgs, and stores the
 * captured messages as one QIvalidationhelper. ValidateTest() must run after ExecuteTestcase.
 * Outside manual mode it passes the first stored helper to the two-argument overload. That
 * overload adds sub-results to the case's result object: one for the power transfer phase, one for
 * the RP8 count, and one for each gap between consecutive RP8 start times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_16_TEST_PTX_CPX_POW_S11_RP8_003 : QITestCases.iTestCase
    {
        /// <summary>
        /// The tester communication object used by every step. The constructor fills it from
        /// QI_TesterCommCfg.GetTesterCommCfgObject, and the validation reaches its packet helpers
        /// through objhelper.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QiDataModel.QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// The constructor leaves this null. It must be assigned before ExecuteTestcase or
        /// ValidateTest is called, because both read TestId and TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        public QiDataModel.TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// ExecuteTestcase appends one entry per selected run. ValidateTest() reads only the entry
        /// at index 0, so any later entries are ignored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_8_4_16_TEST_PTX_CPX_POW_S11_RP8_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(); //Initialize communication object
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region ExecuteTestcase()
        /// <summary>
        /// Start_Service and Stop_Service bracket the call even when the case is not selected. In
        /// that case nothing is captured, and ValidateTest() later reports the whole case as NA.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bReturnVal = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                //Place the Tx AC Electrodes needed for this test case;
                //Start the test by sending command 16 - Send Additional RP8 packets
                ObjComm.StartTestCase_V_1_3(16, CoilType.AC_Biased_0008);
                // Adjust the coil to get proper detection.  
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.AC_Biased_0008);
                ObjComm.WaitFor(500);
                //Take out the BSUT from page - simulated message for missing BSUT
                ObjComm.Pol_UserInteractions(TestAction.MoveCoilAway, CoilType.AC_Biased_0008);
                //Collect all messages
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are wrapped with no compliance subtest and the same coil
                // type used for the prompts, and become ValidateTest()'s input.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.AC_Biased_0008));
            }

            ObjComm.Stop_Service(testCase.TestId);
            return bReturnVal;
        }
        #endregion

        #region ValidateTest(()
        /// <summary>
        /// In manual mode this leaves the case result untouched.
        /// </summary>
        public bool ValidateTest()
        {
            bool bReturnVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bReturnVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the overload has added its sub-tests, this writes the result object's
                    // current TestResult back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // No helper means the case was not selected or ExecuteTestcase never ran, so
                    // the whole case becomes NA with a re-run hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bReturnVal;
        }
        #endregion

        #region ValidateTest()
        /// <summary>
        /// The sub-tests are added in order: the phase check, then the RP8 count, then one gap
        /// check per adjacent RP8 pair. Each later step runs only when the one before it succeeded.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            Boolean bRetVal = false;
            try
            {
                // Step 1: Verify the Tester sent minimum 2 RP8 packets after Power transfer has started
                QITestResult iTest1 = new QITestResult("TD_8_4_16 : Verify Power Transfer Phase", QITestResult.Teststatus.Test1);
                QITestResult iTest2 = new QITestResult("TD_8_4_16 : Verify RP8 packet", QITestResult.Teststatus.Teste1);
                // Looks for the power transfer phase in the captured phase list. A null result
                // means only iTest1 is reported, as NA, and no RP8 checks run.
                QIPhaseControl objQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.EndPT_DATA);
                if(objQIPhase != null)
                {
                    iTest1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(iTest1);

                    // Gathers the SignalStrength packets, i.e. the RP8 packets, found inside that
                    // phase.
                    List<QIMsg> objqimsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objQIPhase.qIMsgs, MsgType.SignalStrength);

                    // This only picks the description text, singular or plural by count. Pass or
                    // NA is decided by the Count >= 2 check below.
                    if (objqimsgs?.Count == 0)
                        iTest2.UpdateTestDesc("Tester unable to send atleast 2 RP8 packet");
                    else if (objqimsgs?.Count == 1)
                        iTest2.UpdateTestDesc("Tester sent " + objqimsgs.Count.ToString() + " RP8 packet");
                    else
                        iTest2.UpdateTestDesc("Tester sent " + objqimsgs.Count.ToString() + " RP8 packets");

                    // At least two RP8 packets are needed to measure one gap. Fewer gives iTest2
                    // NA and no gap sub-tests.
                    if (objqimsgs.Count >= 2)
                    {
                        iTest2.UpdateTestResult(TestResult.PASS);
                        // The RP8 count sub-test is tied to the first RP8 packet's index and
                        // timing.
                        ModuleHelper.Map_TestResult_Index_Timing(iTest2, objqimsgs.First().GlobalPktIndex, objqimsgs.First().dStartTime, objqimsgs.First().dStopTime);
                        qITest.AddTest(iTest2);
                        // Check T_received between consecutive RP8 packets
                        double dtReceived = 0;
                        // stepNo labels each pair. The concatenation reads stepNo before the
                        // pre-increment, so the labels run "1 & 2", "2 & 3" and so on.
                        int stepNo = 1;
                        QITestResult iTest31 = null;
                        // Visits each adjacent pair, Count-1 in total. For example, three RP8
                        // packets give two gap sub-tests.
                        for (int index = 0; index < objqimsgs.Count-1; index++)
                        {
                            // The gap is measured from start time to start time.
                            dtReceived = objqimsgs[index + 1].dStartTime - objqimsgs[index].dStartTime;
                            iTest31 = new QITestResult("TD_8_4_16 : Verify T received for RP8 packets " + stepNo + " & " + (++(stepNo)), QITestResult.Teststatus.Teste2);
                            // Both bounds are exclusive. For example, starts at 10.000 and 34.006
                            // give 24.006, a PASS, while a gap of exactly 24.016 falls outside. An
                            // out-of-range gap is reported NA, not FAIL.
                            if (dtReceived > 23.996 && dtReceived < 24.016)
                            {
                                iTest31.UpdateTestResult(TestResult.PASS);
                                iTest31.UpdateTestDesc("Measured T_received at " + ModuleHelper.FormatTime(objqimsgs[index].dStartTime) + " is " + ModuleHelper.FormatTime(dtReceived));

                            }
                            else
                            {
                                iTest31.UpdateTestResult(TestResult.NA);
                                iTest31.UpdateTestDesc("Measured T_received at " + ModuleHelper.FormatTime(objqimsgs[index].dStartTime) + " is " + ModuleHelper.FormatTime(dtReceived));
                            }
                            // Each gap sub-test spans from the earlier packet's start to the later
                            // packet's stop.
                            ModuleHelper.Map_TestResult_Index_Timing(iTest31, objqimsgs[index].GlobalPktIndex, objqimsgs[index].dStartTime, objqimsgs[index+1].dStopTime);
                            qITest.AddTest(iTest31);
                        }
                    }
                    else
                    {
                        iTest2.UpdateTestResult(TestResult.NA);
                        iTest2.UpdateTestDesc("Unable to measure Treceived between consecutive RP8 packets.");
                        qITest.AddTest(iTest2);
                    }
                }    
                else
                {
                    iTest1.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase..");                    
                    iTest1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(iTest1);
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are only logged. Sub-tests already added to qITest stay in place, and
                // the method still returns.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex);
            }
            return bRetVal;
        }
        #endregion

        #region AddStatusMsg
        /// <summary>
        /// Describes the packets waitforvalidMsgs watches for during capture: Ping and
        /// SignalStrength (RP8). Each element carries one text for when the packet has been
        /// received and one for when it has not yet arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgsData = new List<StatusMessageElement>();
            StatusMessageElement Ping = new StatusMessageElement(MsgType.Ping, false, 1, MsgDecodedEnum.ALL);
            Ping.strReceivedExpData = "Tester establishes Communication with BSUT.";
            Ping.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMsgsData.Add(Ping);
            StatusMessageElement RP8 = new StatusMessageElement(MsgType.SignalStrength, false, 2, MsgDecodedEnum.ALL);
            RP8.strReceivedExpData = "Tester sent RP8 data packet.";
            RP8.strNotreceivedExpData = "Tester yet to send RP8 data packet, please adjust the coil!";
            StatusMsgsData.Add(RP8);
            StatusMessage validStatusMsgs = new StatusMessage(StatusMsgsData, 2);
            return validStatusMsgs;
        }
        #endregion
    }
}
