/*
 * Runs one tester session that places the part on a reference coil during negotiation and then on
 * a test coil, waits for the tester to send an End Power Transfer packet, and stores the captured
 * message trace so a later pass can grade it. ExecuteTestcase must run before ValidateTest,
 * because validation reads only the first trace that ExecuteTestcase appends to
 * qIvalidationhelpers. Grading finds the real power transfer phase and its EPT, times the EPT
 * against the last message of the ping phase before it, and checks the EPT code. It then measures
 * Tterminate, the gap from the end of the EPT to the start of a Control Error in the discharging
 * phase, and passes values under 28 ms. All outcomes are written as sub-results on the test case's
 * result object, and the boolean returns carry none of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
   public class TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds the traces captured by ExecuteTestcase. An empty list means nothing was captured,
        /// and only index 0 is ever graded.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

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

        public TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC2()
        {
            // The tester configuration comes from a static factory. The list starts empty so that
            // ValidateTest can tell whether a capture happened.
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retValue = false;


            // Only base-profile devices run the session. Any other profile gets NA without
            // Start_Service or Stop_Service, and ValidateTest later keeps that NA because no trace
            // was stored.
            if (QIHelper._dutProfile == DutProfile.WPC_BaseProfile) //Verify response to EPT packet and terminate the power for Baseprofile BSUT
            {
                CoilType coilType = CoilType.TestCoil_63;
                // Coil choice example: a potential power of 5 or 6 selects TestCoil_10, while 15
                // keeps the default TestCoil_63.
                if ((int)ModuleHelper.potentialPower <= 6)
                    coilType = CoilType.TestCoil_10;

                ObjComm.Start_Service(testObj.TestId);

                // An unselected case captures nothing, so the helper list stays empty and
                // ValidateTest will mark it NOT_TESTED. Stop_Service still runs below.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase(18, 1, coilType, true);
                    // The part goes first onto reference coil A11 in the negotiation phase and
                    // only then onto the chosen test coil. The two interaction calls run in this
                    // order.
                    ObjComm.Pol_UserInteractions(TestAction.PlacePartOnCoil_InNegotiationPhase, CoilType.ReferenceCoil_A11,
                        true, true);

                    ObjComm.Pol_UserInteractions(TestAction.PlacePartOnCoil_InGEDphase, coilType);

                    // Waits using the five-minute delay from the timing parameters, watching for
                    // the single EPT expectation built by AddStatusMsgs.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // A skip flag raised during the wait marks the case SKIPPED, but the trace is
                    // still stored below. ValidateTest therefore finds a trace and turns SKIPPED
                    // into TEST_NOT_CHECKED instead of grading it.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", (int)testresultdescStatus.TESTCASE_DESC_INFO);
                    }

                    // Stores this session's captured messages together with the coil used. This is
                    // the only place the list grows.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
                        ComplianceSubtestEnum.NONE, coilType));
                }

                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.",
                        (int)testresultdescStatus.TESTCASE_DESC_ERROR);
            }

            // The run's outcome is carried by TestResultObject, not by this return value.
            return retValue;

        }
        public bool ValidateTest()
        {
            bool retValue = false;

            try
            {
                bool bStatus = false;
                // Cases in order: a stored trace with a SKIPPED result becomes TEST_NOT_CHECKED
                // without grading, and any other stored trace is graded from index 0. With no
                // trace, an NA result is kept and any other result becomes NOT_TESTED.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject;
                    if (testobj.TestResult == TestResult.SKIPPED)
                        testobj.TestResult = TestResult.TEST_NOT_CHECKED;
                    else
                        ValidateSubtest1(testobj, qIvalidationhelpers[0]);
                }
                else
                {
                    if (testCase.TestResultObject.TestResult != TestResult.NA)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.NOT_TESTED);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                    }
                }

                return bStatus;
            }
            catch (Exception ex)
            {
                // An exception is only logged to the debug file with the test id. Any sub-results
                // added before the throw stay on the result object.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILE,
                  testCase.TestId + " -> ValidateTest()" + ex);
            }

            return retValue;
        }


        /// <summary>
        /// Adds up to four sub-results, depending on how far the trace gets. With no power transfer
        /// phase only subtest 1 is added, with no EPT subtests 1 and 2 are added, and otherwise all
        /// four are added.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            Boolean bRetValue = false;

            #region "Subtest1"

            QITestResult Subtestobj1 = new QITestResult("5.3.4.3: Verify BSUT entered into Power transfer phase", 1);
            QITestResult Subtestobj2 = new QITestResult("5.3.4.3: Verify End power transfer code field", 2);
            QITestResult Subtestobj3 = new QITestResult("5.3.4.3: Verify Timing between response to EPT", 3);
            QITestResult Subtestobj4 = new QITestResult("5.3.4.3: Verify Tterminate", 4);

            // Every later lookup depends on this phase's index. Without the phase the method
            // records subtest 1 and returns early.
            QIPhaseControl phaseObject = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.REAL);

            if (phaseObject != null)
            {
                // Finding the phase is recorded as NA rather than PASS, so subtest 1 is reported
                // but not graded.
                Subtestobj1.UpdateTestResult(TestResult.NA);
                testobj.AddTest(Subtestobj1);

                QIMsg qiPacketobj = ObjComm.objhelper.GetExpectedPacketfromPhase(phaseObject, MsgType.EndPowerTransfer, 1);
                if (qiPacketobj != null)
                {
                    // The ping phase is looked up relative to the power transfer phase's index,
                    // and the timing check runs from its last message to the EPT. If no ping phase
                    // is found, subtest 3 is still added below without this check.
                    QIPhaseControl phaseobj = ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.Ping_Phase, phaseObject.index);
                    if (phaseobj != null)
                    {
                        ObjComm.objhelper.validateTimingbetweenMsgs(Subtestobj3, phaseobj.qIMsgs.Last(), qiPacketobj, .015, false);
                    }

                    //5.3.4.3: End power transfer code
                    ObjComm.objhelper.VerifyEndPowerTransferPacket(Subtestobj2, qiPacketobj, 10);
                    testobj.AddTest(Subtestobj2);
                    testobj.AddTest(Subtestobj3);

                    // Tterminate is only read in the branch that finds a Control Error. The
                    // discharging-phase lookup passes the power transfer phase's index where the
                    // first lookup passed 0.
                    double Tterminate = 0;
                    //5.3.4.3: power signal removed after EPT
                    QIPhaseControl phaseobj1 = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Discharging_phase, phaseObject.index, 0, MsgType.REAL);
                    // A discharging phase without a CE packet is reported as no discharging phase.
                    QIMsg qiPacketobj1 = ObjComm.objhelper.GetExpectedPacketfromPhase(phaseobj1, MsgType.ControlError, 1);
                    // Tterminate is the CE start time minus the EPT stop time, so the measurement
                    // is taken from the end of the EPT, not from its start.
                    if (qiPacketobj1 != null)
                    {
                        // Times are in seconds. For example, a CE starting at 1.050 s after an EPT
                        // ending at 1.020 s gives 0.030 s, which is at least 0.028 and so fails.
                        Tterminate = qiPacketobj1.dStartTime - qiPacketobj.dStopTime;
                        if (Tterminate < 0.028)
                            Subtestobj4.UpdateTestResult(TestResult.PASS);
                        else
                            Subtestobj4.UpdateTestResult(TestResult.FAIL);
                        // Attaches the EPT's global packet index and stop time and the CE's start
                        // time to subtest 4. The measurement entry added next carries the same
                        // stop time.
                        ModuleHelper.Map_TestResult_Index_Timing(Subtestobj4, qiPacketobj.GlobalPktIndex, qiPacketobj.dStopTime, qiPacketobj1.dStartTime);

                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tterminate", qiPacketobj.dStopTime.ToString(),
                         Tterminate.ToString(), Measurement_Unit.ms, "None"));
                        Subtestobj4.UpdateTestDesc("Measured BSUT Tterminate time interval is " + ModuleHelper.FormatTime(Tterminate, Units.Milli_Seconds)+ ", Limits : < 28ms .", (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                    }
                    else
                    {
                        // A missing Control Error is reported as NOT_TESTED rather than FAIL.
                        Subtestobj4.UpdateTestDesc("BSUT could not remove power signal after End power transfer packet", (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                        Subtestobj4.UpdateTestResult(TestResult.NOT_TESTED);
                    }
                    testobj.AddTest(Subtestobj4);                   

                }
                else
                {
                    // With no EPT in the power transfer phase, subtest 2 becomes NOT_TESTED and
                    // subtests 3 and 4 are never added.
                    Subtestobj2.UpdateTestDesc("Tester could not sent End power Transfer packet, Verify the setup and rerun.",
                            (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                    Subtestobj2.UpdateTestResult(TestResult.NOT_TESTED);
                    testobj.AddTest(Subtestobj2);
                }
            }
            else
            {
                Subtestobj1.UpdateTestDesc("Tester unable to send End Power Transfer packet, Verify the setup and rerun.",
                        (int)testresultdescStatus.TESTCASE_DESC_ERROR);
                Subtestobj1.UpdateTestResult(TestResult.NOT_TESTED);
                testobj.AddTest(Subtestobj1);
                return bRetValue;
            }

            #endregion

            // Both exits return false, so callers must read the sub-results added to testobj.
            return bRetValue;
        }

        /// <summary>
        /// Builds the one expectation the wait in ExecuteTestcase watches: an End Power Transfer
        /// message, with the texts for while it is received or still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgElements = new List<StatusMessageElement>();

            StatusMessageElement msgelement1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.None);
            msgelement1.strReceivedExpData = "Tester sent End Power Transfer data packet.";
            msgelement1.strNotreceivedExpData = "Tester yet to sent End Power Transfer data packet, please adjust the coil!";
            msgElements.Add(msgelement1);

            // The count 1 matches the single element in the list.
            StatusMessage stsMsg1 = new StatusMessage(msgElements, 1);
            return stsMsg1;
        }
    }
    }
