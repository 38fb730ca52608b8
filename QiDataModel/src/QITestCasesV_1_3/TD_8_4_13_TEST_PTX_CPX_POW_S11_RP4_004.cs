/*
 * Runs one test case on the tester hardware and then judges the captured traffic. ExecuteTestcase
 * opens the service and has the operator place coils. It then waits up to two minutes for the
 * status messages built by AddStatusMsgs and appends the capture to the helper list. ValidateTest
 * reads only the first stored capture, finds the power-transfer sub-phase, and adds child results:
 * a phase check, a check that RP packets carry decoded EPPControlSupport 4 and not 0, and one
 * timing check per pair of consecutive RP/4 packets. ExecuteTestcase must run before ValidateTest,
 * or the list is empty and the case fails.
 */
#define Schema_AbstractTestCaseWrapper_V_1_3
using System;
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;


//Test Case Description: :TD_8_4_13_TEST_PTX_CPX_POW_S11_RP4_004 : Power Transfer Phase, POW sub-phase




namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_13_TEST_PTX_CPX_POW_S11_RP4_004 : iTestCase
    {
        #region Variable_Definition

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Constructors
        #endregion
        #region Property_Implementation   
        public TestCaseDetails testCase
        { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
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
        #endregion


        /// <summary>
        /// Gets the tester communication object and starts the capture list empty, so ValidateTest
        /// can test Count without a null check; each ExecuteTestcase run appends one entry.
        /// </summary>
        public TD_8_4_13_TEST_PTX_CPX_POW_S11_RP4_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>(); // Creating instance

        }

        #region Executing_Testcase

        public bool ExecuteTestcase()
        {
            bool boolReturnVal = false;

            // Start_Service is paired with the Stop_Service call below, which is reached whether
            // or not the case is selected.
            ObjComm.Start_Service(testCase.TestId, null, false);

            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // 24th Aug 2021 : v_1.3 comp changes
                ObjComm.StartTestCase_V_1_3(13, CoilType.MPP_Mid_Power_EPP2, SetPotentialPowerVal: false);
                // User action is to place appropriate coil on Cradle.
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilOnCradle, CoilType.MPP1);

                // Give 500ms time so Cradle detects coil and sets the Flag, then send Request
                ObjComm.WaitFor(500);

                //YATG always starts with MPP1 coil!
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilOnBsut, CoilType.MPP_Mid_Power_EPP2, true);

                // The result of waitforvalidMsgs is not checked, so whatever Getupdatedmsgs
                // returns afterwards is stored, complete or not.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, 
                                            ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), 
                        ComplianceSubtestEnum.NONE, CoilType.MPP_Mid_Power_EPP2));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);

            return boolReturnVal;

        }
        /// <summary>
        /// Does nothing in manual mode. Otherwise it validates only the first captured helper, so
        /// captures appended by repeated ExecuteTestcase runs are ignored; with no capture at all
        /// the whole case is marked FAIL with a setup hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool boolReturnVal = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    boolReturnVal = this.ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result left on the test result object once the inner
                    // ValidateTest has added its child tests.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return boolReturnVal;
        }
        /// <summary>
        /// Builds the child results under qITest. An exception from any step is logged with the
        /// test id and swallowed, so children added before it stay on qITest and later ones are
        /// missing.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool boolReturnVal = false;
            try
            {
                QITestResult qITest_2 = new QITestResult("TD_8_4_13 : Verify Power Transfer Phase", 1);
                QITestResult qITest_4 = new QITestResult("TD_8_4_13 : Verify RP/4 packet", 2);
                QITestResult qITest_4_1 = new QITestResult("TD_8_4_13 : Verify T received for RP/4 packets", 3);
                // Looks up the POW sub-phase in the captured phase list; a null result means power
                // transfer was not reached, and only a FAIL phase check is recorded.
                QIPhaseControl QIPhase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                                   Phase_Type.POW_Subphase, 0, 0, MsgType.RPState);
                if (QIPhase2 != null)
                {
                    qITest_2.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest_2);
                    // Each RP packet in the phase is sorted by its decoded EPPControlSupport
                    // value: 0 marks the RP/4 check FAIL with that packet's time and index, 4 is
                    // kept for timing, and any other value is skipped.
                    List<QIMsg> qIMsgs_RP4 = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QIPhase2.qIMsgs, MsgType.RP4);
                    List<QIMsg> iList_4 = new List<QIMsg>();
                    foreach (QIMsg qIMsg in qIMsgs_RP4)
                    {
                        QIMsgElement decodeelement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.EPPControlSupport);
                        if (decodeelement.DecodedVal == 0)
                        {
                            qITest_4.UpdateTestResult(TestResult.FAIL);
                            qITest_4.UpdateTestDesc("RP/0 packet is observed at" + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MSEC) );
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_4, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                        }
                        else if (decodeelement.DecodedVal == 4)
                        {
                            iList_4.Add(qIMsg);
                        }
                    }
                    // The verdicts below are set after the loop, so they follow any FAIL it
                    // recorded. Two or more RP/4 packets make the RP/4 check INCONCLUSIVE and add
                    // one timing child per consecutive pair.
                    if (iList_4.Count > 1)
                    {
                        qITest_4.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qITest_4.UpdateTestDesc("tester sent " + iList_4.Count.ToString() + " RP/4 packets");
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_4, iList_4.First().GlobalPktIndex,
                                iList_4.First().dStartTime, iList_4.First().dStopTime);
                        double t_Reveived = 0;
                        int i = 1;
                        QITestResult qITest_T = null;
                        for (int j = 0; j < iList_4.Count - 1; j++)
                        {
                            // Interval between the start times of consecutive packets, so n
                            // packets give n-1 timing checks.
                            t_Reveived = iList_4[j + 1].dStartTime - iList_4[j].dStartTime;
                            // The label numbers come from i being incremented inside the string:
                            // the first pass reads "1 & 2" and leaves i at 2, the second reads "2
                            // & 3".
                            qITest_T = new QITestResult($"TD_8_4_13 : Verify T received for RP/4 packets between {i} & {++i}"
                               , 3);

                            // Both bounds are exclusive: an interval of 24.006 passes, while
                            // exactly 23.996 or 24.016 fails.
                            if (t_Reveived > 23.996 && t_Reveived < 24.016)
                            {
                                qITest_T.UpdateTestResult(TestResult.PASS);
                                qITest_T.UpdateTestDesc("Measured T_received at "
                                       + ModuleHelper.FormatTime(iList_4[j].dStartTime, Units.MSEC) + " is " + ModuleHelper.FormatTime(t_Reveived, Units.MSEC));
                            }
                            else
                            {
                                qITest_T.UpdateTestResult(TestResult.FAIL);
                                qITest_T.UpdateTestDesc("Measured T_received at "
                                   + ModuleHelper.FormatTime(iList_4[j].dStartTime, Units.MSEC) + " is " + ModuleHelper.FormatTime(t_Reveived, Units.MSEC));
                            }

                            // The timing child is mapped from the earlier packet's stop time to
                            // the later packet's start time.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_T, iList_4[j].GlobalPktIndex,
                                iList_4[j].dStopTime, iList_4[j + 1].dStartTime);
                            qITest.AddTest(qITest_T);
                        }
                    }
                    else if (iList_4.Count == 1)
                    {
                        // A single RP/4 packet passes the packet check, and the timing check also
                        // passes, with a note that no interval can be measured.
                        qITest_4.UpdateTestResult(TestResult.PASS);
                        qITest_4_1.UpdateTestResult(TestResult.PASS);
                        qITest_4_1.UpdateTestDesc("Unable to measure T received since only one RP packet is present");
                        qITest_4.UpdateTestDesc("Tester sent one RP4 data packet");
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_4_1, iList_4.First().GlobalPktIndex,
                            iList_4.First().dStopTime, iList_4.First().dStartTime);
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_4, iList_4.First().GlobalPktIndex,
                            iList_4.First().dStopTime, iList_4.First().dStartTime);                        
                        qITest.AddTest(qITest_4_1);
                    }
                    else
                    {
                        // With no packet decoding to 4, both the packet check and the timing check
                        // are INCONCLUSIVE.
                        qITest_4.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qITest_4_1.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qITest_4_1.UpdateTestDesc("Unable to measure T received since no RP packet is present");
                        qITest_4.UpdateTestDesc("Tester unable to send RP4 data packets.");
                        qITest.AddTest(qITest_4_1);
                    }
                    // The RP/4 check is added last, after any timing children, in every branch of
                    // the found-phase path.
                    qITest.AddTest(qITest_4);
                    
                }
                else
                {
                    qITest_2.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase..");
                    qITest_2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qITest_2);
                }
            }
            catch (Exception exp)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString()
                    + "--> ValidateTest()" + exp?.ToString());
            }
            return boolReturnVal;
        }

        /// <summary>
        /// Lists the messages waitforvalidMsgs watches for, each with operator texts for seen and
        /// not yet seen. The first is a PowerControlHoldOff message and the second an RP/4 packet.
        /// The second also passes 4, the EPPControlSupport value that ValidateTest keeps for
        /// timing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1,
                MsgDecodedEnum.PowerClassSupport);
            statusMessageElement1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement1);

            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.RP4, false, 2,
                MsgDecodedEnum.EPPControlSupport, 4);
            statusMessageElement2.strReceivedExpData = "Tester sent RP/4 data packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send RP/4 data packet, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement2);

            return new StatusMessage(statusMessageElements);
        }
        #endregion
    }
}
