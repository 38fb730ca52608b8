/*
 * Runs one test case and checks the spacing of RP8 packets in the power-transfer sub-phase.
 * ExecuteTestcase opens the service and has the operator place MPP1 coils. It then waits up to one
 * minute for the status messages from AddStatusMsgs and appends the capture to the helper list.
 * ValidateTest takes the first capture, confirms the phase, rates the RP8 packet count, and adds
 * one timing check per pair of consecutive packets. ExecuteTestcase must run before ValidateTest,
 * or the case is marked FAIL for lack of a capture.
 */
#define Schema_Abstract_TestCaseWrapper_V_1_3
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;


//Test Case Description: :TD_8_4_15_TEST_PTX_CPX_POW_S11_RP8_002 : Power Transfer Phase, POW subphase



namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_15_TEST_PTX_CPX_POW_S11_RP8_002 : iTestCase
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
        /// Starts the capture list empty so ValidateTest can check Count; each ExecuteTestcase run
        /// appends one entry.
        /// </summary>
        public TD_8_4_15_TEST_PTX_CPX_POW_S11_RP8_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>(); // Creating instance

        }

        #region Executing_Testcase

        public bool ExecuteTestcase()
        {
            bool boolReturnVal = false;

            // Paired with Stop_Service below, which runs whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId, null, false);

            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // 24th Aug 2021 : v_1.3 comp changes
                ObjComm.StartTestCase_V_1_3(15, CoilType.MPP1, SetPotentialPowerVal: false);
                // User action is to place appropriate coil on Cradle.
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilOnCradle, CoilType.MPP1);

                // Give 500ms time so Cradle detects coil and sets the Flag, then send Request
                ObjComm.WaitFor(500);

                //YATG always starts with MPP1 coil!
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilOnBsut, CoilType.MPP1, true);

                // The wait's outcome is not checked, so the stored capture may be incomplete if
                // the expected messages never arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MPP1));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);

            return boolReturnVal;

        }
        /// <summary>
        /// Skipped in manual mode. Otherwise it validates only the first helper and re-applies the
        /// verdict afterwards; an empty list marks the case FAIL.
        /// </summary>
        public bool ValidateTest()
        {
            bool boolReturnVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    boolReturnVal = this.ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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
        /// Any exception is logged with the test id and swallowed, leaving earlier child results on
        /// qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool boolReturnVal = false;

            try
            {
                QITestResult qITest_2 = new QITestResult("TD_8_4_15 : Verify Power Transfer Phase", 1);
                QITestResult qITest_8 = new QITestResult("TD_8_4_15 : Verify RP8 packet", 2);
                // The phase lookup here is keyed on the 8-bit received power packet type; a null
                // result records a FAIL phase check and nothing else.
                QIPhaseControl QIPhase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POW_Subphase, 0, 0, MsgType.RECEIVED_POWER_PKT_8BIT);
                if (QIPhase2 != null)
                {
                    qITest_2.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest_2);
                    List<QIMsg> qIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QIPhase2.qIMsgs, MsgType.RECEIVED_POWER_PKT_8BIT);
                    // Sets a count-based description first; for a count of one, the Count == 1
                    // branch below sets a second description.
                    if (qIMsgs?.Count == 0)
                        qITest_8.UpdateTestDesc("Tester unable to send atleast 2 RP8 packet");
                    else if (qIMsgs?.Count == 1)
                        qITest_8.UpdateTestDesc("Tester sent " + qIMsgs.Count.ToString() + " RP8 packet");
                    else
                        qITest_8.UpdateTestDesc("Tester sent " + qIMsgs.Count.ToString() + " RP8 packets");

                    // Two or more packets pass the RP8 check, which is added before the timing
                    // children so it appears ahead of them.
                    if (!(qIMsgs.Count < 2))
                    {
                        qITest_8.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_8, qIMsgs.First().GlobalPktIndex,
                            qIMsgs.First().dStartTime, qIMsgs.First().dStopTime);
                        qITest.AddTest(qITest_8);

                        double t_Reveived = 0;
                        int i = 1;
                        QITestResult qITest_T = null;
                        for (int j = 0; j < qIMsgs.Count - 1; j++)
                        {
                            // Start-to-start interval of neighbouring packets; five packets give
                            // four timing checks.
                            t_Reveived = qIMsgs[j + 1].dStartTime - qIMsgs[j].dStartTime;
                            // Labels number the pair through i incremented inside the string: "1 &
                            // 2" first, then "2 & 3".
                            qITest_T = new QITestResult($"TD_8_4_15 : Verify T received for RP8 packets {i} & {++i}"
                               , 3);

                            // Exclusive window: 7.967 passes, while exactly 7.957 or 7.977 fails;
                            // the limits are repeated in the description.
                            if (t_Reveived > 7.957 && t_Reveived < 7.977)
                            {
                                qITest_T.UpdateTestResult(TestResult.PASS);
                                qITest_T.UpdateTestDesc("Measured T_received at "
                                       + ModuleHelper.FormatTime(qIMsgs[j].dStartTime, Units.MSEC)
                                       + " is " + ModuleHelper.FormatTime(t_Reveived, Units.MSEC) + "Limits[7.957S ~ 7.977S]");
                            }
                            else
                            {
                                qITest_T.UpdateTestResult(TestResult.FAIL);
                                qITest_T.UpdateTestDesc("Measured T_received at "
                                   + ModuleHelper.FormatTime(qIMsgs[j].dStartTime, Units.MSEC) + " is " + ModuleHelper.FormatTime(t_Reveived, Units.MSEC) + "Limits[7.957S ~ 7.977S]");
                            }


                            // The timing child is mapped from the earlier packet's start to the
                            // later packet's stop, covering both packets.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_T, qIMsgs[j].GlobalPktIndex,
                                qIMsgs[j].dStartTime, qIMsgs[j + 1].dStopTime);
                            qITest.AddTest(qITest_T);
                        }
                    }
                    else if (qIMsgs.Count == 1)
                    {
                        // A single packet cannot give an interval, so the RP8 check is
                        // INCONCLUSIVE.
                        qITest_8.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qITest_8.UpdateTestDesc("Tester failed to send second RP/8 packet.");
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_8, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStopTime);
                        qITest.AddTest(qITest_8);
                    }
                    else
                    {
                        // With no RP8 packet in the phase, the RP8 check is FAIL.
                        qITest_8.UpdateTestResult(TestResult.FAIL);
                        qITest_8.UpdateTestDesc("Unable to measure Treceived between consecutive RP8 packets.");
                        qITest.AddTest(qITest_8);
                    }

                }
                else
                {
                    qITest_2.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase with atleast two RP8 data packets..");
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
        /// Lists the messages waitforvalidMsgs watches for: a PowerControlHoldOff message, then an
        /// RP8 packet, both decoded as PowerClassSupport, each with the operator text shown while
        /// seen and while still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1,
                MsgDecodedEnum.PowerClassSupport);
            statusMessageElement1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement1);

            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.RECEIVED_POWER_PKT_8BIT, false, 2,
                MsgDecodedEnum.PowerClassSupport);
            statusMessageElement2.strReceivedExpData = "Tester sent RP8 data packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send RP8 data packet, please adjust the coil!";            
            statusMessageElements.Add(statusMessageElement2);

            return new StatusMessage(statusMessageElements);
        }
        #endregion
    }
}
