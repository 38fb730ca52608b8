/*
 * Runs a four-part message-sequence compliance test (subtests 8a to 8d) and grades the captured
 * traffic. ExecuteTestcase drives each selected subtest through the shared comm object: start the
 * subtest, collect, validate, then wait for the operator (manual mode) or for expected status
 * messages (automatic mode). Each run appends one QIvalidationhelper snapshot to a list that lives
 * for the whole instance. In manual mode the matching ValidateSubtestN runs at once with
 * operator-entered values. In automatic mode grading is deferred to ValidateTest, which must be
 * called after ExecuteTestcase and walks the list in capture order, adding child QITestResult
 * records to each subtest's result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase. One instance keeps the comm object and the captured snapshots between
    /// ExecuteTestcase and ValidateTest, so both calls must go to the same instance.
    /// </summary>
    public class TD_5_3_3_1_Identification_and_configuration_Packet_sequence : iTestCase
    {
        #region *** Data members ***
        /// <summary>
        /// Serves two roles. It drives the tester hardware (StartTestCase, Pol_UserInteractions,
        /// WaitFor), and it exposes objhelper, whose phase and packet lookups every
        /// ValidateSubtestN relies on.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one entry per subtest that actually ran, in run order (8a, 8b, 8c, 8d with
        /// unselected ones missing). The manual path always grades the last entry. ValidateTest
        /// grades every entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region *** Property functions ***
        /// <summary>
        /// Property for accessing testCase details
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Property for accessing Serialcomm object
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Property for accessing QIvalidationhelpers detaisl
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            // Returns the live list rather than a copy, so additions by a caller reach
            // ValidateTest. Assigning a new list replaces all captures made so far.
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        #region *** Constructor ***
        /// <summary>
        /// Default Constructor
        /// </summary>
        public TD_5_3_3_1_Identification_and_configuration_Packet_sequence()
        {
            // The same comm object is used for every subtest of this instance. Replacing it
            // through ObjComm changes which object both execution and validation use.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty so that ValidateTest can treat a count of zero as "nothing was
            // captured" and mark the whole test ERROR.
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region *** Testcase functions ***

        /// <summary>
        /// Function to Execute Identification and configuration Packet sequence test
        /// </summary>
        /// <returns>Returns true or false.</returns>
        public bool ExecuteTestcase()
        {
            // The caller always receives this initial value. Pass, fail and error outcomes are
            // carried by the QITestResult objects, not by the return value.
            bool retVal = false;
            try
            {
                // Paired with Stop_Service below. That call sits after the try/catch, so the
                // service is stopped even when a subtest throws.
                ObjComm.Start_Service(testObj.TestId);
                // Subtests index TestList[0] to TestList[3] directly, so at least four entries are
                // required. With three or fewer entries nothing runs, but the service is still
                // started and stopped.
                if (testCase.TestResultObject.TestList.Count > 3)
                {//  This test case validates the defined message sequence used by the BSUT for the
                    // Identification and Configuration phase following a Power Transmitter Configuration response.
                    #region A11
                    #region subtest8a
                    string DisplayMsg = "Monitor Picoscope application and measure Rectified Voltages Vr1 and Vr2 after transmitting of stop bit of Signal strength and Configuration Packet respectively" + Environment.NewLine + "Updated Measured Values" + Environment.NewLine;
                    string DisplayMsgOnHost = "Updated measured Rectified Voltages Vr1 " + Environment.NewLine ;
                    string DisplayMsgOnHost2 = "Updated measured Rectified Voltages Vr2 " + Environment.NewLine;
                    // Neither value is changed in this method. In manual mode they reach
                    // ValidateSubtest1 as 0 and 0, so the voltage check there computes 0 - 0.
                    double Vr1 = 0, Vr2 = 0;
                    // Each subtest runs only when its entry is selected. List positions 0 to 3
                    // correspond to 8a to 8d, but results are looked up later by subtest enum, not
                    // by position.
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        // The second argument steps 1, 2, 3, 4 across subtests 8a to 8d. The first
                        // argument and the coil type are the same for all four.
                        ObjComm.StartTestCase(10, 1, CoilType.PRMC);
                        // Collect is issued first and its return value is ignored. Only the
                        // Validate call after the pause decides whether the operator or status
                        // wait and the manual grading happen.
                        ObjComm.Pol_UserInteractions(TestAction.Collect, CoilType.PRMC, true);
                        ObjComm.WaitFor(500);
                        // If this returns false, the operator prompt, the status wait and the skip
                        // check are all bypassed, but a snapshot is still appended below.
                        bool retVal1 = ObjComm.Pol_UserInteractions(TestAction.Validate, CoilType.PRMC, true);
                        if (retVal1)
                        {
                            // Manual mode blocks on an operator dialog. Automatic mode waits up to
                            // the two-minute delay parameter for the status message built by
                            // AddStatusMsgs8a, using the shared update count.
                            if (ModuleHelper.IsManualMode)
                                FWAppObj.FWHost.ShowMessage(DisplayMsg, testObj.TestCaseEnum.ToString());
                            else
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs8a());
                            // The skip flag is read only after the wait. A skipped subtest still
                            // records a snapshot, and in automatic mode ValidateTest turns its
                            // SKIPPED result into ERROR.
                            if (ModuleHelper.IsSkip_testCase == true)
                            {
                                testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }
                        // Appended whether or not Validate succeeded, so ValidateTest still finds
                        // an 8a entry to grade. Getupdatedmsgs supplies whatever messages the comm
                        // object collected for this run.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_8a, CoilType.PRMC));
                        if (ModuleHelper.IsManualMode && retVal1)
                        {
                            // Finds the result by subtest enum rather than by list position. Find
                            // returns null if no entry carries Test_8a.
                            QITestResult tobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_8a);
                            // The entry just appended is always the last one, so Count - 1 pairs
                            // this result with this run's capture.
                            ValidateSubtest1(tobj, qIvalidationhelpers[qIvalidationhelpers.Count - 1], Vr1, Vr2);
                        }
                    }
                    #endregion  // subtest8a
                    #region subtest8b
                    if (testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        // DisplayMsg and DisplayMsgOnHost are reassigned per subtest. Only
                        // DisplayMsg is shown to the operator.
                        DisplayMsg = "Monitor Picoscope application and measure Timpropersequence to 50% stable value of BSUT .," + Environment.NewLine + "Update Measured values.";
                        DisplayMsgOnHost = "Updated Measured Timpropersequence Time";
                        // Stays 0.0 here. In manual mode ValidateSubtest2 compares it against the
                        // 80 to 145 ms window, where 0.0 lies below the lower bound.
                        double Timpropersequence = 0.0;
                        // This extra pause before StartTestCase separates the new subtest from the
                        // previous one. Subtest 8a has no such leading pause.
                        ObjComm.WaitFor(500);
                        ObjComm.StartTestCase(10, 2, CoilType.PRMC);
                        ObjComm.Pol_UserInteractions(TestAction.Collect, CoilType.PRMC, true);
                        ObjComm.WaitFor(500);
                        bool RetVal = ObjComm.Pol_UserInteractions(TestAction.Validate, CoilType.PRMC, true);
                        if (RetVal)
                        {
                            if (ModuleHelper.IsManualMode)
                                FWAppObj.FWHost.ShowMessage(DisplayMsg, testObj.TestCaseEnum.ToString());
                            else
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs8b());
                            if (ModuleHelper.IsSkip_testCase == true)
                            {
                                testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }
                        // Same capture rule as 8a: the snapshot is tagged Test_8b and appended
                        // even when Validate failed.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_8b, CoilType.PRMC));
                        if (ModuleHelper.IsManualMode && RetVal)
                        {
                            QITestResult tobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_8b);
                            // Passes the operator-side Timpropersequence, which ValidateSubtest2
                            // uses in place of its own timing measurement in manual mode.
                            ValidateSubtest2(tobj, qIvalidationhelpers[qIvalidationhelpers.Count - 1], Timpropersequence);
                        }
                    } 
                    #endregion  // subtest8b
                    #region subtest8c
                    if (testCase.TestResultObject.TestList[2].m_IsSelected)
                    {
                        // The operator is asked to judge the power transfer phase by eye in manual
                        // mode. Automatic mode judges it from ControlError packets in
                        // ValidateSubtest3.
                        DisplayMsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase with Control Error Packets having value 0 ," + Environment.NewLine + "Update FAIL Either if not entered into Power Transfer Phase or Control Error Value's are 0's else PASS";
                        DisplayMsgOnHost = "FAIL if BSUT not entered into Power Transfer Phase with Atlest 3 Control Error Packets having value 0's else Pass";
                        ObjComm.WaitFor(500);
                        ObjComm.StartTestCase(10, 3, CoilType.PRMC);
                        ObjComm.Pol_UserInteractions(TestAction.Collect, CoilType.PRMC, true);
                        ObjComm.WaitFor(500);
                        bool retVal2 = ObjComm.Pol_UserInteractions(TestAction.Validate, CoilType.PRMC, true);
                        if (retVal2)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                FWAppObj.FWHost.ShowMessage(DisplayMsg, testObj.TestCaseEnum.ToString());
                                // In manual mode an extra child record for the power transfer
                                // phase is added directly, with the description set before the
                                // record is attached. This is separate from C8, which
                                // ValidateSubtest3 adds below.
                                QITestResult RestTest = new QITestResult("5.3.3.1_#8c(1.g) : Verify Power Transfer phase", 1);
                                RestTest.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                                testCase.TestResultObject.TestList[2].AddTest(RestTest);
                            }
                            else
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs8c());
                            if (ModuleHelper.IsSkip_testCase == true)
                            {
                                testCase.TestResultObject.TestList[2].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[2].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }
                        // Tagged Test_8c. ValidateSubtest3 needs a Power_Transfer_Phase in this
                        // snapshot, otherwise it fails C1.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_8c, CoilType.PRMC));
                        if (ModuleHelper.IsManualMode && retVal2)
                        {
                            QITestResult tobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_8c);
                            ValidateSubtest3(tobj, qIvalidationhelpers[qIvalidationhelpers.Count - 1]);
                        }
                    }
                    #endregion  // subtest8c
                    #region subtest8d
                    if (testCase.TestResultObject.TestList[3].m_IsSelected)
                    {

                        // Subtest 8d repeats 8c's prompts and flow. It differs in the
                        // StartTestCase step (4), the status message (AddStatusMsgs8d) and the
                        // grading method (ValidateSubtest4).
                        DisplayMsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase with Control Error Packets having value 0 ," + Environment.NewLine + "Update FAIL Either if not entered into Power Transfer Phase or Control Error Value's are 0's else PASS";
                        DisplayMsgOnHost = "FAIL if BSUT not entered into Power Transfer Phase with Atlest 3 Control Error Packets having value 0's else Pass";
                        ObjComm.WaitFor(500);
                        ObjComm.StartTestCase(10, 4, CoilType.PRMC);
                        ObjComm.Pol_UserInteractions(TestAction.Collect, CoilType.PRMC, true);
                        ObjComm.WaitFor(500);
                        bool retVal3 = ObjComm.Pol_UserInteractions(TestAction.Validate, CoilType.PRMC, true);
                        if (retVal3)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                FWAppObj.FWHost.ShowMessage(DisplayMsg, testObj.TestCaseEnum.ToString());
                                // Same manual power-transfer record as in 8c, attached to
                                // TestList[3].
                                QITestResult RestTest = new QITestResult("5.3.3.1_#8d(1.g) : Verify Power Transfer phase", 1);
                                RestTest.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                                testCase.TestResultObject.TestList[3].AddTest(RestTest);
                            }
                            else
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs8d());
                            if (ModuleHelper.IsSkip_testCase == true)
                            {
                                testCase.TestResultObject.TestList[3].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[3].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }
                        // Tagged Test_8d so ValidateTest routes it to ValidateSubtest4.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_8d, CoilType.PRMC));
                        if (ModuleHelper.IsManualMode && retVal3)
                        {
                            QITestResult tobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_8d);
                            ValidateSubtest4(tobj, qIvalidationhelpers[qIvalidationhelpers.Count - 1]);
                        }
                    }
                    #endregion subtest8d
                    #endregion  //A11
                }
            }
            catch (Exception e)
            {
                // Any exception ends the remaining subtests. Snapshots appended before the throw
                // stay in the list, so ValidateTest can still grade them.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "TD_5_3_3_1_Identification_and_configuration_Packet_sequence-> ExecutetestCase" + e?.ToString());
            }
            // Runs on both the normal and the exception path, because the catch block does not
            // rethrow.
            ObjComm.Stop_Service(testObj.TestId);
            return retVal;
        }
        /// <summary>
        /// Function to test case is validate
        /// </summary>
        /// <returns>Returns true or false.</returns>
        public bool ValidateTest()
        {
            bool retVal = false;
            // In manual mode this method does nothing, because each subtest was already graded
            // inside ExecuteTestcase.
            if (ModuleHelper.IsManualMode == false)
            {
                // An empty list means no subtest produced a capture. The top-level result is then
                // marked ERROR instead of grading individual subtests.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Walks captures in run order. The four enum checks are independent ifs, and
                    // each capture matches at most one of them.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_8a)
                        {
                            QITestResult tobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_8a);
                            // A subtest skipped during execution is reported as ERROR rather than
                            // graded, since its capture may be incomplete.
                            if (tobj.TestResult == TestResult.SKIPPED)
                                tobj.TestResult =  TestResult.ERROR;
                            else
                                ValidateSubtest1(tobj, qIvalidationhelpers[i], -1.0, -1.0);
                        }

                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_8b)
                        {
                            QITestResult tobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_8b);
                            if (tobj.TestResult == TestResult.SKIPPED)
                                tobj.TestResult =  TestResult.ERROR;
                            else
                                ValidateSubtest2(tobj, qIvalidationhelpers[i], -1.0);
                        }

                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_8c)
                        {
                            QITestResult tobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_8c);
                            if (tobj.TestResult == TestResult.SKIPPED)
                                tobj.TestResult =  TestResult.ERROR;
                            else
                                ValidateSubtest3(tobj, qIvalidationhelpers[i]);
                        }

                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_8d)
                        {
                            QITestResult tobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_8d);
                            if (tobj.TestResult == TestResult.SKIPPED)
                                tobj.TestResult =  TestResult.ERROR;
                            else
                                ValidateSubtest4(tobj, qIvalidationhelpers[i]);
                        }
                    }

                }
                else
                {
                    // Only reached when the list is empty. Individual subtest results are left
                    // untouched in that case.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return retVal;
        }
        /// <summary>
        /// To Validate Proprietary Packet 
        /// </summary>
        /// <param name="qIMsg">Pass Mesage as a parameter.</param>
        /// <param name="qITest">Pass Result as a parameter.</param>
        public void ValidateProprietaryPacket(QIMsg qIMsg, QITestResult qITest)
        {
            // Starts as passing and is cleared by any element with a nonzero ParamValue. An empty
            // element list therefore passes. Example: values {0, 0, 3} clear the flag at the third
            // element, giving ERROR.
            bool retvalue = true;
            for (int i = 0; i < qIMsg.iMsgElements.Count; i++)
            {
                if (qIMsg.iMsgElements[i].ParamValue != 0)
                {
                    retvalue = false;
                }

            }
            if (retvalue)
            {
                // PASS is written only when every element was 0. Otherwise the result is ERROR
                // with a fixed description, never FAIL.
                qITest.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                qITest.UpdateTestResult(TestResult.ERROR);
                qITest.UpdateTestDesc("Tester failed to set Proprietary Packets message bytes to 0x00.", -1);
            }
        }
        /// <summary>
        /// Function to Validate Subtest1
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="qiPktdata"></param>        
        /// <returns></returns>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata, double Vr1=-1, double Vr2=-1)
        {
            // Nine child results A1 to A9 are created up front. Only those reached on the taken
            // branch are added to testobj, and the order of AddTest calls sets their order in the
            // report.
            bool retVal = false;
            QITestResult A1 = new QITestResult("5.3.3.1_#8a(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult A2 = new QITestResult("5.3.3.1_#8a(1.b): 11 bit Preamble checking", 2);
            QITestResult A3 = new QITestResult("5.3.3.1_#8a(1.c): Signal strength packet as first packet", 3);
            QITestResult A4 = new QITestResult("5.3.3.1_#8a(1.d) : Verify identification packet", 4);
            QITestResult A5 = new QITestResult("5.3.3.1_#8a(1.e) : Verify Extended identification packet", 5);
            QITestResult A6 = new QITestResult("5.3.3.1_#8a(1.f) : Verify Power control hold off", 6);
            QITestResult A7 = new QITestResult("5.3.3.1_#8a(1.g) : Verify configuration packet", 7);
            QITestResult A8 = new QITestResult("5.3.3.1_#8a(1.h) : Verify Time Tstart", 8);
            QITestResult A9 = new QITestResult("5.3.3.1_#8a(3) : Measure rectified voltage of the DC signal ", 9);
            // First search over the snapshot's phases for an Identification_and_Configuration
            // phase, starting at index 0. Null means the tester never reached that phase, and only
            // A1 (ERROR) is reported.
            QIPhaseControl preambleindex7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 2);
            if (preambleindex7 != null)
            {
                // Second search over the same phases with a different last argument. Null here
                // reports A1 as ERROR with the sequence message and returns.
                QIPhaseControl Ppreambleindex8 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 4);
                QIMsg QIPmsg = null;
                QIMsg Qisgindex9 = null;
                if (Ppreambleindex8 != null)
                {
                    // Steps back from the found phase to the Ping_Phase before it. The ping timing
                    // (A1) and the first SignalStrength packet (A3) are read from that ping phase,
                    // not from the configuration phase.
                    Ppreambleindex8 = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.Ping_Phase, Ppreambleindex8.index);
                    QIPmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(
                            Ppreambleindex8, MsgType.SignalStrength, 1);
                    // The 40.00 passed here matches the 40mS named in A1's title. The helper
                    // writes its verdict into A1.
                    m_ObjComm.objhelper.ValidatepingPhase(A1, Ppreambleindex8, 40.00);
                    testobj.AddTest(A1);
                    // A3 is decided here but added to testobj after A2, so the report lists
                    // preamble before signal strength.
                    if (QIPmsg != null)
                        A3.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        A3.UpdateTestResult(TestResult.ERROR);
                        A3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                    }
                    // Searches forward again from the ping phase's index, with last argument 0.
                    // The resulting phase is used for the preamble check and every packet lookup
                    // below.
                    Ppreambleindex8 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Identification_and_Configuration, Ppreambleindex8.index, 0);
                    // The 11 matches the "11 bit Preamble" in A2's title.
                    m_ObjComm.objhelper.ValidatePreamble(A2, Ppreambleindex8, 11);
                    testobj.AddTest(A2);
                    testobj.AddTest(A3);
                    // Expected packet order for this subtest: identification, extended
                    // identification, power-control hold-off, then configuration.
                    List<MsgType> IDsequence = new List<MsgType>() { MsgType.Identification, MsgType.ExtendedIdentificationPacket, MsgType.PowerControlHoldOff, MsgType.Configuration };
                    // A8 receives the helper's verdict. On a false return the packet checks A4 to
                    // A7 and the voltage check A9 are skipped entirely.
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(A8, Ppreambleindex8, IDsequence, 19, false))
                    {
                        // Each Verify call gets the first packet of its type from the phase. The
                        // trailing numeric arguments are passed through to the helper unchanged.
                        m_ObjComm.objhelper.VerifyIdentificationPacket(A4, ObjComm.objhelper.GetExpectedPacketfromPhase(Ppreambleindex8, MsgType.Identification, 1), 1);
                        m_ObjComm.objhelper.VerifyExtendedIdentificationPacket(A5, ObjComm.objhelper.GetExpectedPacketfromPhase(Ppreambleindex8, MsgType.ExtendedIdentificationPacket, 1));
                        m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(A6, ObjComm.objhelper.GetExpectedPacketfromPhase(Ppreambleindex8, MsgType.PowerControlHoldOff, 1), 5);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(A7, ObjComm.objhelper.GetExpectedPacketfromPhase(Ppreambleindex8, MsgType.Configuration, 1), 1, 0);
                        testobj.AddTest(A4);
                        testobj.AddTest(A5);
                        testobj.AddTest(A6);
                        testobj.AddTest(A7);
                        testobj.AddTest(A8);
                        // Fetches the same first Configuration packet that was verified for A7.
                        // Its stop time anchors the second voltage sample.
                        Qisgindex9 = ObjComm.objhelper.GetExpectedPacketfromPhase(Ppreambleindex8, MsgType.Configuration, 1);
                        if (Qisgindex9 != null && QIPmsg != null)
                        {
                            double tohost = 0.0;
                            if (ModuleHelper.IsManualMode)
                            {
                                // Manual mode uses the operator-entered values, so Vr1 and Vr2
                                // appear unchanged in A9's description.
                                tohost = Vr1 - Vr2;
                            }
                            else
                            {
                                // The first average is sampled at the signal-strength packet's
                                // stop time, the second at 0.03 s after the configuration packet's
                                // stop time. Both are stored back into Vr1 and Vr2 so the
                                // description reports what was measured.
                                double Temphost = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, QIPmsg.dStopTime, 0.005);
                                double Temphost2 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Qisgindex9.dStopTime + 0.03, 0.005);
                                tohost = Temphost - Temphost2;
                                Vr1 = Temphost;
                                Vr2 = Temphost2;
                            }
                            // Passes when the absolute difference is at most 0.2, shown as 200mV.
                            // Example: 5.10 and 5.25 differ by 0.15 and pass; 5.10 and 5.35 differ
                            // by 0.25 and fail.
                            if (Math.Abs(tohost) <= 0.2)
                                A9.UpdateTestResult(TestResult.PASS);
                            else
                                A9.UpdateTestResult(TestResult.FAIL);
                            // All three voltages are shown as absolute values. The two sample
                            // times are printed in seconds, the second including the 0.03 offset.
                            A9.UpdateTestDesc("Measured Rectified voltage of DC signal is V1: " + ModuleHelper.FormatVolt(Math.Abs(Vr1), Units.MILLI) + ", V2 :" + ModuleHelper.FormatVolt(Math.Abs(Vr2), Units.MILLI) + ", Difference [V1~V2]:" + ModuleHelper.FormatVolt(Math.Abs(tohost), Units.MILLI) + "Limit: [200mV], Measured Timing at" + QIPmsg.dStopTime.ToString() + "S and " + (Qisgindex9.dStopTime + 0.03).ToString() + "S.", -1);
                        }
                        else
                        {
                            // Missing either packet gives ERROR rather than FAIL, because no
                            // measurement could be made.
                            A9.UpdateTestDesc("TPR unable to send Signal Strength or configuration packet", -1);
                            A9.UpdateTestResult(TestResult.ERROR);
                        }
                        testobj.AddTest(A9);
                    }
                    else
                    {
                        // On a sequence mismatch, A4 carries the error and A8 carries the helper's
                        // sequence verdict. A5 to A7 and A9 are never added.
                        A4.UpdateTestResult(TestResult.ERROR);
                        A4.UpdateTestDesc("TPR failed to initiate Identificaiton packet.", -1);
                        testobj.AddTest(A4);
                        testobj.AddTest(A8);
                    }
                }
                else
                {
                    A1.UpdateTestResult(TestResult.ERROR);
                    A1.UpdateTestDesc("Tester failed to initiate the group of Identification, Extended Identification, power control hold off and configuration packet Sequence, verify setup and re-run", -1);
                    testobj.AddTest(A1);
                    return retVal;
                }
            }
            else
            {
                A1.UpdateTestResult(TestResult.ERROR);
                A1.UpdateTestDesc("Tester Could not enter into Identificaiton and Configuration Phase, verify setup and re-run", -1);
                testobj.AddTest(A1);
                // Every path through this method returns retVal's initial false.
                return retVal;
            }
            return retVal;
        }
        /// <summary>
        /// Function to Validate Subtest2
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="qiPktdata"></param>        
        /// <returns></returns>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper qiPktdata, double Timpropersequence =-1)
        {
            // Six child results B1 to B6. This subtest expects a configuration packet and then
            // power removal, rather than the full identification sequence of 8a.
            bool retVal = false;
            QITestResult B1 = new QITestResult("5.3.3.1_#8b(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult B2 = new QITestResult("5.3.3.1_#8b(1.b): 11 bit Preamble checking", 2);
            QITestResult B3 = new QITestResult("5.3.3.1_#8b(1.c): Signal strength packet as first packet", 3);
            QITestResult B4 = new QITestResult("5.3.3.1_#8b(1.d) : Verifying Configuration Packet", 4);
            QITestResult B5 = new QITestResult("5.3.3.1_#8b(1.e) : Verify Time Tstart", 5);
            QITestResult B6 = new QITestResult("5.3.3.1_#8b(1.f) : Verify time T_impropersequence", 6);
            QIMsg ConfigMsg = null;
            QIMsg sigstrMsg = null;
            QIMsg PtxConfgPygind14 = null;
            QIMsg PtxConfgPygindex16 = null;
            // Null here means no Identification_and_Configuration phase was captured. The else
            // branch then reports B1 as ERROR and returns.
            QIPhaseControl index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 1);
            if (index7 != null)
            {
                // Moves to the preceding ping phase. Both ConfigMsg and the signal-strength packet
                // are taken from that ping phase.
                index7 = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.Ping_Phase, index7.index);
                m_ObjComm.objhelper.ValidatepingPhase(B1, index7, 40.00);
                testobj.AddTest(B1);
                // The first CONF_NEGO_RESPONSE in the ping phase. It becomes the start reference
                // for the timing measurement in automatic mode, and it may be null.
                ConfigMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(
                            index7, MsgType.CONF_NEGO_RESPONSE, 1);
                sigstrMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(
                            index7, MsgType.SignalStrength, 1);
                if (sigstrMsg != null)
                    B3.UpdateTestResult(TestResult.PASS);
                else
                {
                    B3.UpdateTestResult(TestResult.ERROR);
                    B3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                // Forward search from the ping phase for the phase used by the preamble and
                // configuration checks.
                index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Identification_and_Configuration, index7.index, 0);
                m_ObjComm.objhelper.ValidatePreamble(B2, index7, 11);
                testobj.AddTest(B2);
                testobj.AddTest(B3);
                PtxConfgPygind14 = ObjComm.objhelper.GetExpectedPacketfromPhase(
                            index7, MsgType.Configuration, 1);
                // Verifies the first Configuration packet of that phase. The result goes to B4
                // whether or not the packet was found.
                m_ObjComm.objhelper.VerifyConfigurationPacket(B4, PtxConfgPygind14);
                testobj.AddTest(B4);
                // B5 is added only when both packets exist. If either is missing, B5 is left out
                // of the report entirely.
                if (PtxConfgPygind14 != null && sigstrMsg != null)
                {
                    // T_start is the configuration packet's header start minus the signal-strength
                    // stop time. Example: 0.0190 s lies inside 0.01875 to 0.01925 and passes;
                    // 0.0195 s gives ERROR, not FAIL.
                    double protime = PtxConfgPygind14.dStartheaderTime - sigstrMsg.dStopTime;
                    if (protime < 0.01875 || protime > 0.01925)
                        B5.UpdateTestResult(TestResult.ERROR);
                    else
                        B5.UpdateTestResult(TestResult.PASS);
                    B5.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime((PtxConfgPygind14.dStartheaderTime - sigstrMsg.dStopTime), Units.MILLI) + " Limit [18.75ms ~ 19.25ms]", -1);
                    testobj.AddTest(B5);
                }
                // Looks for a Power_Removal phase after the configuration phase. If none is found,
                // B6 is FAIL with "could not terminate power".
                index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Removal, index7.index, 0);
                if (index7 != null)
                {
                    PtxConfgPygindex16 = ObjComm.objhelper.GetExpectedPacketfromPhase(
                            index7, MsgType.POWER_REMOVAL, 1);
                    double d;
                    // Manual mode uses the operator's value. Automatic mode asks the helper for
                    // the time from ConfigMsg to the first POWER_REMOVAL packet.
                    if (ModuleHelper.IsManualMode)
                        d = Timpropersequence;
                    else
                        d = ObjComm.objhelper.Get50perStabletime(ConfigMsg, PtxConfgPygindex16);
                    // The window is half-open: 0.080 passes but 0.145 fails. The manual default of
                    // -1 lands below the window and fails.
                    if (d >= 0.080 && d < 0.145)
                        B6.UpdateTestResult(TestResult.PASS);
                    else
                        B6.UpdateTestResult(TestResult.FAIL);
                    B6.UpdateTestDesc(" Time interval (Timpropersequence) of AC signal is " + ModuleHelper.FormatTime(d, Units.MILLI) + "Limit [80ms ~ 145ms]", -1);
                    testobj.AddTest(B6);
                }
                else
                {
                    B6.UpdateTestResult(TestResult.FAIL);
                    B6.UpdateTestDesc("BSUT could not terminate power.", -1);
                    testobj.AddTest(B6);
                }
            }
            else
            {
                B1.UpdateTestResult(TestResult.ERROR);
                B1.UpdateTestDesc("Tester Could not enter into Identificaiton and Configuration Phase, verify setup and re-run", -1);
                testobj.AddTest(B1);
                return retVal;
            }
            return retVal;
        }
        /// <summary>
        /// Function to Validate Subtest3
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="qiPktdata"></param>        
        /// <returns></returns>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            // Eight child results C1 to C8. The subtest requires a power transfer phase and checks
            // a longer identification sequence that ends in configuration.
            bool retVal = false;
            QITestResult C1 = new QITestResult("5.3.3.1_#8c(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult C2 = new QITestResult("5.3.3.1_#8c(1.b): 11 bit Preamble checking", 2);
            QITestResult C3 = new QITestResult("5.3.3.1_#8c(1.c): Signal strength packet as first packet", 3);
            QITestResult C4 = new QITestResult("5.3.3.1_#8c(1.d) : Verify identification packet", 4);
            QITestResult C5 = new QITestResult("5.3.3.1_#8c(1.e) : Verify Proprietary packets", 5);
            QITestResult C6 = new QITestResult("5.3.3.1_#8c(1.f) : Verify Configuration Packet", 6);
            QITestResult C7 = new QITestResult("5.3.3.1_#8c(1.g) : Verify Time Tstart", 7);
            QITestResult C8 = new QITestResult("5.3.3.1_#8c(1.h) : Verify Power Transfer phase", 8);
            QIMsg sigmsg = null;
            // Starts from a Power_Transfer_Phase found from index 0. Null fails C1 with FAIL
            // rather than ERROR, unlike subtests 8a and 8b.
            QIPhaseControl index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
            if (index7 != null)
            {
                // The ping phase before that power transfer phase supplies the ping timing (C1)
                // and the SignalStrength packet (C3).
                index7 = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.Ping_Phase, index7.index);
                m_ObjComm.objhelper.ValidatepingPhase(C1, index7, 40.00);
                testobj.AddTest(C1);
                sigmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(
                            index7, MsgType.SignalStrength, 1);
                if (sigmsg != null)
                    C3.UpdateTestResult(TestResult.PASS);
                else
                {
                    C3.UpdateTestResult(TestResult.ERROR);
                    C3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                // The last argument here is 9, and the IDsequence list below holds nine packet
                // types.
                index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Identification_and_Configuration, index7.index, 9);
                m_ObjComm.objhelper.ValidatePreamble(C2, index7, 11);
                testobj.AddTest(C2);
                testobj.AddTest(C3);
                List<MsgType> IDsequence = new List<MsgType>() { MsgType.Identification, MsgType.EPC_Chip_ID_NO_SIZE, MsgType.PST_TESTER_ID , MsgType.Manufacturer_ID, MsgType.Device_ID,
                        MsgType.Manufacturer_Information, MsgType.Device_Information, 
                        MsgType.Extended_Device_Information, MsgType.Configuration
                    };
                // On a false return only C7 is reported. C4 to C6 and C8 are never added.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(C7, index7, IDsequence, 19, false))
                {
                    // Uses 0 as the last argument, where subtest 8a passes 1.
                    m_ObjComm.objhelper.VerifyIdentificationPacket(C4, ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Identification, 1), 0);
                    QIMsg QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.EPC_Chip_ID_NO_SIZE, 1);
                    // All seven packet checks write into the single C5 record. Its final state
                    // depends on how VerifyProprietaryPacket combines repeated calls on the same
                    // result.
                    m_ObjComm.objhelper.VerifyProprietaryPacket(C5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.PST_TESTER_ID, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(C5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Manufacturer_ID, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(C5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Device_ID, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(C5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Manufacturer_Information, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(C5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Device_Information, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(C5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Extended_Device_Information, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(C5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Configuration, 1);
                    // The configuration packet is checked with arguments 7 and 0, where 8a uses 1
                    // and 0 and 8d uses 6 and 0.
                    m_ObjComm.objhelper.VerifyConfigurationPacket(C6, QIPOjMsg, 7, 0);
                    testobj.AddTest(C4);
                    testobj.AddTest(C5);
                    testobj.AddTest(C6);
                    testobj.AddTest(C7);
                    // Searches for the power transfer phase that follows the identification phase.
                    // This can be a different phase from the one found at the start of the method.
                    index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase, index7.index, 3);
                    if (index7 != null)
                    {
                        // Scans the phase's messages in order and stops at the first ControlError
                        // whose Element_1 value is 0. Example: values 5, 0, 0 pass at the second
                        // packet.
                        for (int j = 0; j < index7.qIMsgs.Count; j++)
                        {
                            QIMsg QIPOjMsg1 = index7.qIMsgs[j];
                            if (QIPOjMsg1.msgType == MsgType.ControlError)
                            {
                                QIMsgElement QIME = m_ObjComm.objhelper.GetQIdecodedElement(QIPOjMsg1.iMsgElements, MsgDecodedEnum.Element_1);
                                if (QIME != null && QIME.ParamValue == 0)
                                {
                                    C8.UpdateTestResult(TestResult.PASS);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        C8.UpdateTestResult(TestResult.FAIL);
                        C8.UpdateTestDesc("BSUT not allowed to power transfer phase with minimum control Error packets with Value 0.", -1);
                    }
                    // Any result other than PASS is forced to FAIL, including a phase where no
                    // ControlError packet had value 0.
                    if (C8.TestResult != TestResult.PASS)
                    {
                        C8.UpdateTestResult(TestResult.FAIL);
                        C8.UpdateTestDesc("BSUT not allowed to power transfer phase with control Error Value 0.", -1);
                    }
                    testobj.AddTest(C8);
                }
                else
                    testobj.AddTest(C7);
            }
            else
            {
                C1.UpdateTestResult(TestResult.FAIL);
                C1.UpdateTestDesc("Tester Could not enter into Power Transfer Phase with atleast 3 control error packets, verify setup and re-run", -1);
                testobj.AddTest(C1);
                return retVal;
            }
            return retVal;
        }
        /// <summary>
        /// Function to Validate Subtest4
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="qiPktdata"></param>        
        /// <returns></returns>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            // Mirrors ValidateSubtest3, with a different packet sequence, different search
            // arguments and one difference in structure: a missing power transfer phase has no
            // separate branch and falls into the FAIL at the end.
            bool retVal = false;
            QITestResult D1 = new QITestResult("5.3.3.1_#8d(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult D2 = new QITestResult("5.3.3.1_#8d(1.b): 11 bit Preamble checking", 2);
            QITestResult D3 = new QITestResult("5.3.3.1_#8d(1.c): Signal strength packet as first packet", 3);
            QITestResult D4 = new QITestResult("5.3.3.1_#8d(1.d) : Verify identification packet", 4);
            QITestResult D5 = new QITestResult("5.3.3.1_#8d(1.e) : Verify Proprietary packets", 5);
            QITestResult D6 = new QITestResult("5.3.3.1_#8d(1.f) : Verify Configuration Packet", 6);
            QITestResult D7 = new QITestResult("5.3.3.1_#8d(1.g) : Verify Time Tstart", 7);
            QITestResult D8 = new QITestResult("5.3.3.1_#8d(1.h) : Verify Power Transfer phase", 8);
            QIMsg sigmsg = null;
            // Looks for a Power_Transfer_Phase from index 0 with last argument 1, whereas
            // ValidateSubtest3 uses 3.
            QIPhaseControl index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1);
            if (index7 != null)
            {
                index7 = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.Ping_Phase, index7.index);
                m_ObjComm.objhelper.ValidatepingPhase(D1, index7, 40.00);
                testobj.AddTest(D1);
                sigmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(
                            index7, MsgType.SignalStrength, 1);
                if (sigmsg != null)
                    D3.UpdateTestResult(TestResult.PASS);
                else
                {
                    D3.UpdateTestResult(TestResult.ERROR);
                    D3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                // The last argument here is 8, and the IDsequence list below holds eight packet
                // types.
                index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Identification_and_Configuration, index7.index, 8);
                m_ObjComm.objhelper.ValidatePreamble(D2, index7, 11);
                testobj.AddTest(D2);
                testobj.AddTest(D3);
                List<MsgType> IDsequence = new List<MsgType>() { MsgType.Identification, MsgType.EXTENDED_REQUESTOR_IDENTIFICATION , MsgType.DYNAMIC_POWER_CONTROL_CAPABILITIES
                        , MsgType.Anamoly, MsgType.FODStatus, MsgType.Device_Capability ,  MsgType.WPCNG_CAPABILITY, MsgType.Configuration
                    };
                // A false return reports only D7. D4 to D6 and D8 are not added.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(D7, index7, IDsequence, 19, false))
                {
                    m_ObjComm.objhelper.VerifyIdentificationPacket(D4, ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Identification, 1), 0);
                    QIMsg QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.EXTENDED_REQUESTOR_IDENTIFICATION, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(D5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.DYNAMIC_POWER_CONTROL_CAPABILITIES, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(D5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Anamoly, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(D5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.FODStatus, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(D5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Device_Capability, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(D5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.WPCNG_CAPABILITY, 1);
                    m_ObjComm.objhelper.VerifyProprietaryPacket(D5, QIPOjMsg, 0);
                    QIPOjMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(index7, MsgType.Configuration, 1);
                    // Configuration is checked with arguments 6 and 0.
                    m_ObjComm.objhelper.VerifyConfigurationPacket(D6, QIPOjMsg, 6, 0);
                    testobj.AddTest(D4);
                    testobj.AddTest(D5);
                    testobj.AddTest(D6);
                    testobj.AddTest(D7);
                    // Searches the following power transfer phase with last argument 5. A null
                    // result skips the scan, so D8 becomes FAIL just below.
                    index7 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase, index7.index, 5);
                    if (index7 != null)
                    {
                        // Same first-match scan as subtest 8c: the first ControlError with
                        // Element_1 equal to 0 sets PASS and stops the loop.
                        for (int j = 0; j < index7.qIMsgs.Count; j++)
                        {
                            QIMsg QIPOjMsg1 = index7.qIMsgs[j];
                            if (QIPOjMsg1.msgType == MsgType.ControlError)
                            {
                                QIMsgElement QIME = m_ObjComm.objhelper.GetQIdecodedElement(QIPOjMsg1.iMsgElements, MsgDecodedEnum.Element_1);
                                if (QIME != null && QIME.ParamValue == 0)
                                {
                                    D8.UpdateTestResult(TestResult.PASS);
                                    break;
                                }
                            }
                        }
                    }
                    // Unlike 8c, this is the only failure path for D8, so exactly one FAIL
                    // description is written.
                    if (D8.TestResult != TestResult.PASS)
                    {
                        D8.UpdateTestResult(TestResult.FAIL);
                        D8.UpdateTestDesc("BSUT not allowed to power transfer phase with control Error Value 0.", -1);
                    }
                    testobj.AddTest(D8);
                }
                else
                    testobj.AddTest(D7);
            }
            else
            {
                D1.UpdateTestResult(TestResult.FAIL);
                D1.UpdateTestDesc("Tester Could not enter into Power Transfer Phase with atleast 3 control error packets, verify setup and re-run", -1);
                testobj.AddTest(D1);
                return retVal;
            }
            return retVal;
        }

        #region SubtestAddstatus
        /// <summary>
        /// Function to Add Status Msg 8a
        /// </summary>
        /// <returns>Returns Statusmesaage</returns>
        public StatusMessage AddStatusMsgs8a()
        {
            // Builds the status message that waitforvalidMsgs watches for in automatic 8a runs:
            // one expected Configuration packet, with a text for received and one for not yet
            // received.
            List<StatusMessageElement> smstatuslist = new List<StatusMessageElement>();
            smstatuslist.Add(new StatusMessageElement(MsgType.Configuration, false, 1)
            {
                strReceivedExpData = "Tester entered Identification and Configuration phase.",
                strNotreceivedExpData = "Tester yet to enter Identification and Configuration phase, please adjust the coil !"
            });
            return new StatusMessage(smstatuslist, 3);
        }
        /// <summary>
        /// Function to Add Status Msg 8b
        /// </summary>
        /// <returns>Returns Statusmesaage</returns>
        public StatusMessage AddStatusMsgs8b()
        {
            List<StatusMessageElement> smstatuslist = new List<StatusMessageElement>();
            // The expected packet type for 8b is SignalStrength. The texts are shown to the
            // operator while the tester waits.
            smstatuslist.Add(new StatusMessageElement(MsgType.SignalStrength, false, 1)
            {
                strReceivedExpData = "Tester sent Configuration Message.",
                strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !"
            });
            return new StatusMessage(smstatuslist, 3);
        }
        /// <summary>
        /// Function to Add Status Msg 8c
        /// </summary>
        /// <returns>Returns Statusmesaage</returns>
        public StatusMessage AddStatusMsgs8c()
        {
            List<StatusMessageElement> smstatuslist = new List<StatusMessageElement>();
            // Subtest 8c's wait is keyed on a ControlError packet.
            smstatuslist.Add(new StatusMessageElement(MsgType.ControlError, false, 1)
            {
                strReceivedExpData = "Tester entered Power transfer phase.",
                strNotreceivedExpData = "Tester yet to enter Power transfer phase, please adjust the coil !"
            });
            return new StatusMessage(smstatuslist, 3);
        }
        /// <summary>
        /// Function to Add Status Msg 8d
        /// </summary>
        /// <returns>Returns Statusmesaage</returns>
        public StatusMessage AddStatusMsgs8d()
        {
            List<StatusMessageElement> smstatuslist = new List<StatusMessageElement>();
            // Subtest 8d's wait is keyed on an EndPowerTransfer packet, unlike 8c's ControlError,
            // while the displayed texts are the same as 8c's.
            smstatuslist.Add(new StatusMessageElement(MsgType.EndPowerTransfer, false, 1)
            {
                strReceivedExpData = "Tester entered Power transfer phase.",
                strNotreceivedExpData = "Tester yet to enter Power transfer phase, please adjust the coil !"
            });
            return new StatusMessage(smstatuslist, 3);
        }
        #endregion
        #endregion
    }
}
