/*
 * Runs a load-modulation check in four identical rounds on coil MPT1_CoilA11, then grades each
 * round on how long the device stayed in the power transfer phase. ExecuteTestcase starts the
 * service. Each round sets up the tester, prompts for coil placement, waits 500 ms and turns the
 * field on. Outside manual mode it then waits for identification messages, and each round stores
 * its captured messages in qIvalidationhelpers. ValidateTest() reads the first four stored
 * captures in order, turns each into a sub-result through ptPhaseCheckFor30sec, and rolls those up
 * into the overall result, so it must run after ExecuteTestcase on the same instance.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_7_1_1_Load_Modulation : iTestCase
    {
        /// <summary>
        /// Obtained from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor; every tester,
        /// message and timing step in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry per executed round, appended in execution order; ValidateTest reads entries 0
        /// to 3 by position, so their order is what ties a capture to its numbered sub-result.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #region Properties Section

        //variables to get the test case ID and value using getter and setter function
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion
        /// <summary>
        /// Constructor: does the required intializations for the private variables
        /// </summary>
        public TD_7_1_1_Load_Modulation()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Public method to excute the test case: runs four coil placements and collects the messages of each
        /// </summary>

        public Boolean ExecuteTestcase()
        {
            Boolean bResult = false;

            // Opens the service under the load-modulation subtest id; the matching Stop_Service
            // runs after the rounds whether or not the test was selected or any field-on
            // succeeded.
            m_ObjComm.Start_Service(testCase.TestId.ToString(),null,false,(int)ComplianceSubtestEnum.TC1_LoadModulation);


            // When the test is not selected no round runs and the list stays empty, so outside
            // manual mode ValidateTest marks the test UNKNOWN.
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    string Againmessage = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase ot not," + Environment.NewLine + "Update PASS if enters. else FAIL";
                    string messageFail = "Pass if enteres into Power Transfer Phase as FAIL ";
                    // Round 1 of 4: every round repeats StartTestCase_V_1_3 for coil MPT1_CoilA11
                    // in the power-control section, the coil-placement prompt, a 500 ms wait and
                    // field-on.
                    m_ObjComm.StartTestCase_V_1_3(0, CoilType.MPT1_CoilA11, SectionID.PWR_Control, false, true, null, false, -1, true, 0, false);
                    m_ObjComm.Pol_UserInteractions(TestAction.CoilPlacement, CoilType.NONE, true, true);
                    m_ObjComm.WaitFor(500, null, false, 0, null, false);
                    // This first field-on result gates all four rounds: if it is false nothing is
                    // stored, and validation later finds fewer than four captures.
                    bool bresult = m_ObjComm.Pol_UserInteractions(TestAction.FieldON, CoilType.MPT1_CoilA11, true, true);
                    if (bresult)
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                        }
                        else
                            m_ObjComm.waitforvalidMsgs(30, m_ObjComm.QITimingParameters._3_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // The snapshot is taken right after the wait. All rounds use the same
                        // subtest tag and coil, so only list position distinguishes them.
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.MPT1_CoilA11));

                        // Round 2; from here a failed field-on skips only that round's message
                        // wait.
                        m_ObjComm.StartTestCase_V_1_3(0, CoilType.MPT1_CoilA11, SectionID.PWR_Control, false, true, null, false, -1, true, 0, false);
                        m_ObjComm.Pol_UserInteractions(TestAction.CoilPlacement, CoilType.NONE, true, true);
                        m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        bresult = m_ObjComm.Pol_UserInteractions(TestAction.FieldON, CoilType.MPT1_CoilA11, true, true);
                        if (bresult)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                            }
                            else
                                m_ObjComm.waitforvalidMsgs(30, m_ObjComm.QITimingParameters._3_MinutesDelay, m_ObjComm.iFWmsupdateCount,AddStatusMsgs());
                        }
                        // Stored even when this round's field-on returned false, keeping the list
                        // at four entries so the positional indexing in ValidateTest still lines
                        // up.
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.MPT1_CoilA11));


                        // Round 3, identical to round 2.
                        m_ObjComm.StartTestCase_V_1_3(0, CoilType.MPT1_CoilA11, SectionID.PWR_Control, false, true, null, false, -1, true, 0, false);
                        m_ObjComm.Pol_UserInteractions(TestAction.CoilPlacement, CoilType.NONE, true, true);
                        m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        bresult = m_ObjComm.Pol_UserInteractions(TestAction.FieldON, CoilType.MPT1_CoilA11, true, true);
                        if (bresult)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                            }
                            else
                                m_ObjComm.waitforvalidMsgs(30, m_ObjComm.QITimingParameters._3_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        }
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.MPT1_CoilA11));
                        // Round 4; its WaitFor passes true as the third argument, where the
                        // earlier rounds pass false.
                        m_ObjComm.StartTestCase_V_1_3(0, CoilType.MPT1_CoilA11, SectionID.PWR_Control, false, true, null, false, -1, true, 0, false);
                        m_ObjComm.Pol_UserInteractions(TestAction.CoilPlacement, CoilType.NONE, true, true);
                        m_ObjComm.WaitFor(500, null, true, 0, null, false);
                        bresult = m_ObjComm.Pol_UserInteractions(TestAction.FieldON, CoilType.MPT1_CoilA11, true, true);
                        if (bresult)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                            }
                            else
                                m_ObjComm.waitforvalidMsgs(30, m_ObjComm.QITimingParameters._3_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        }
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.MPT1_CoilA11));
                    }

                }
            }
           
            // Closes the service opened at the start of this method under the same test id.
            m_ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // Returns the initial false on every path; the pass/fail outcome is recorded on
            // testCase.TestResultObject by ValidateTest.
            return bResult;
        }

        /// <summary>
        /// Validation of the Test 
        /// </summary>

        public Boolean ValidateTest()
        {
            Boolean bResult = false;
            // In manual mode nothing is evaluated or rolled up here, and the result object keeps
            // whatever was set elsewhere.
            if (!ModuleHelper.IsManualMode)
            {
                // Appends the four numbered sub-results, or marks the test UNKNOWN when fewer than
                // four captures exist.
                bResult = ValidateTest(testCase.TestResultObject);
                // The overall result is FAIL if any sub-result failed, else the first non-PASS
                // sub-result, else PASS; with no sub-results it is left as already set.
                var subResults = testCase.TestResultObject.TestList;
                if (subResults.Any())
                {
                    // Example: sub-results PASS, UNKNOWN, PASS, FAIL give FAIL; PASS, UNKNOWN,
                    // PASS, PASS give UNKNOWN, the first non-PASS entry.
                    var notPassed = subResults.Where(t => t.TestResult != TestResult.PASS);
                    if (notPassed.Any(t => t.TestResult == TestResult.FAIL))
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    else if (notPassed.Any())
                        testCase.TestResultObject.UpdateTestResult(notPassed.First().TestResult);
                    else
                        testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Validation of the Test 
        /// </summary>
        /// <param name="qITest"></param>
        /// <returns></returns>
        public Boolean ValidateTest(QITestResult qITest)
        {
            Boolean bResult = false;
            try
            {
               
            // At least four captures are needed; with three or fewer no sub-result is added, and
            // any entries past the fourth are ignored.
            if (qIvalidationhelpers.Count>3)
            {
                // Sub-result n is graded from capture n-1 and numbered n, so the order of entries
                // in the list decides which round each line reports.
                QITestResult ptPhase = new QITestResult("TD_7_1_1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                ptPhaseCheckFor30sec(qIvalidationhelpers[0], ptPhase);
                qITest.AddTest(ptPhase);

                QITestResult ptPhase1 = new QITestResult("TD_7_1_1(2): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 2);
                ptPhaseCheckFor30sec(qIvalidationhelpers[1], ptPhase1);
                qITest.AddTest(ptPhase1);

                QITestResult ptPhase2 = new QITestResult("TD_7_1_1(3): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 3);
                ptPhaseCheckFor30sec(qIvalidationhelpers[2], ptPhase2);
                qITest.AddTest(ptPhase2);

                QITestResult ptPhase3 = new QITestResult("TD_7_1_1(4): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 4);
                ptPhaseCheckFor30sec(qIvalidationhelpers[3], ptPhase3);
                qITest.AddTest(ptPhase3);
            }
            else
            {
                qITest.UpdateTestResult(TestResult.UNKNOWN);
                qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
                
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id and swallowed; any sub-results already
                // added to qITest before it stay there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId.ToString() + "-> ValidateTest()" + ex);
            }

            return bResult;
            
        }

        /// <summary>
        /// checks whether the BSUT maintained the Power Transfer Phase for at least 30 sec
        /// </summary>
        /// <param name="qIvalidationhelper"></param>
        /// <param name="itest"></param>
        /// <returns></returns>
        public bool ptPhaseCheckFor30sec(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            Boolean bresult = false;

            // Looks up the power transfer phase in this capture's phase list, keyed to
            // identification messages; null means no such phase was found.
            QIPhaseControl PtPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.pt_Phase_type, 0, 0, MsgType.Identification);
            if (PtPhase != null)
            {
                double PhaseTime = 0;
                // Duration runs from the start time of the phase's first message to the stop time
                // of its last. Example: start 2.0 and stop 31.6 give 29.6, a PASS; stop 31.4 gives
                // 29.4, a FAIL. An empty message list would make First throw, and ValidateTest's
                // catch would log it.
                PhaseTime = PtPhase.qIMsgs.Last().dStopTime - PtPhase.qIMsgs.First().dStartTime;
                if (PhaseTime > 29.5)
                {
                    itest.UpdateTestResult(TestResult.PASS);
                    itest.UpdateTestDesc("BSUT maintained Power Transfer Phase for 30sec");
                }
                else
                {
                    itest.UpdateTestResult(TestResult.FAIL);
                    itest.UpdateTestDesc("BSUT failed to maintain Power Transfer Phase for atleast 30sec");
                }
            }
            else
            {
                // A missing phase is UNKNOWN rather than FAIL, so in the roll-up it decides the
                // overall result only when no other round failed.
                itest.UpdateTestResult(TestResult.UNKNOWN);
                itest.UpdateTestDesc("BSUT failed to enter into Power Transfer Phase");
            }

            // Returns the initial false; callers read the outcome from itest.
            return bresult;
        }


        /// <summary>
        /// for validity this function collect the status messages and sent to the waitforvalidMsgs in the configuration class
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusMsg = new List<StatusMessageElement>();
            // A single expected element: an identification message with all values validated; the
            // two strings are the prompts shown while it is received or still missing.
            StatusMessageElement _StatusMessageElement = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.AllValuesValidated);
            _StatusMessageElement.strReceivedExpData = "Tester establishes Communication with BSUT, keep coil atleast 30 Secs";
            _StatusMessageElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil";
            _StatusMsg.Add(_StatusMessageElement);
            // A new object is built on each call, so each round's wait gets its own status list.
            return new StatusMessage(_StatusMsg, 4);
        }
    }
}
