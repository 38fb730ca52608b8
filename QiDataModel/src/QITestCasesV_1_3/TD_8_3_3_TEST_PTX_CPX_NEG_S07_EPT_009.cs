/*
 * Runs one tester-driven test scenario and grades the captured trace. ExecuteTestcase starts the
 * tester service, sends a payload built from EPT_AN when the test is selected, has the operator
 * apply and remove the load on the A11 coil, then waits for the status message defined in
 * AddStatusMsgs. It stores the collected messages in the helper list. ValidateTest() hands the
 * first helper to the overload, which checks the EPT code of the first data packet, the spacing of
 * consecutive data packets, and T-terminate against the power-removal phase. Because only
 * ExecuteTestcase fills the helper list, it has to run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase is not set by the constructor but is dereferenced by both ExecuteTestcase and
    /// ValidateTest, so it must be assigned first.
    /// </summary>
    class TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_009 : QiDataModel.QITestCases.iTestCase
    {
        /// <summary>
        /// Defines iTestCase interface TestCaseDetails property
        /// </summary>
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        /// <summary>
        /// Defines iTestCase interface QI_TesterCommCfg property
        /// </summary>
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        /// <summary>
        /// One helper is appended per selected run; only the first is ever graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // An empty list is how ValidateTest detects that no capture happened.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Implementation of ExecuteTestcase()
        /// Defines the TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_009 test TestRun implementation.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bExceptionOccurred = false;
            // Start_Service runs even for a deselected test and is matched by the Stop_Service
            // call below.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // When the test is not selected, no helper is added, and validation later marks the
            // test Action_Needed.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> sEPD = new List<byte>();
                // The EPT_AN payload replaces the empty list and is passed to StartTestCase_V_1_3
                // as its last argument.
                sEPD = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_AN);
                ObjComm.StartTestCase_V_1_3(3, CoilType.Type_A11, SectionID.Section_9, false, true, sEPD);
                // The apply, wait and remove sequence gives the trace both the selection phase and
                // the power-removal phase that validation looks for.
                ObjComm.Pol_UserInteractions(TestAction.ApplyLoad);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveLoad, CoilType.Type_A11);
                // Waits with the one-minute timing parameter for the expected data packet
                // described by AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The only place the helper list grows.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Type_A11));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bExceptionOccurred;
        }

        public bool ValidateTest()
        {
            bool bExceptionOccurred = false;
            // Manual mode skips all grading and leaves the result object unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only helper 0 is graded, and the overload adds its sub-results directly to
                    // the test's result object.
                    bExceptionOccurred = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No captured helper means the test was deselected or never executed.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Action_Needed);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);

                }
            }

            return bExceptionOccurred;
        }

        /// <summary>
        /// Adds sub-results in order: EPT code, consecutive timing, then T-terminate. Exceptions
        /// are logged and swallowed.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bExceptionOccurred = false;

            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_3_3 : Verify EPT/an packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_3_3 : Verify T-terminate", 2);
                QITestResult qITest3 = new QITestResult("TD_8_3_3 : Verify consecutive EPT packets", 3);

                // The selection phase comes from GetPreviousQIPhase relative to the power-transfer
                // phase when one exists, or from a direct lookup with arguments 1, 0 when it does
                // not.
                QIPhaseControl qIPhase0 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_transfer_phase, 0, 0);
                if (qIPhase0 == null)
                    qIPhase0 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Selection_phase, 1, 0);
                else
                    qIPhase0 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Selection_phase, qIPhase0.index);
                if (qIPhase0 != null)
                {
                    QIMsg msg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase0, MsgType.DataPacket, 0);
                    if (msg != null)
                    {
                        QIMsgElement param = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.EPTCODE);
                        // A decoded EPTCODE of 10 passes; any other value is Action_Needed.
                        if (param.ParamValue == 10)
                        {
                            qITest1.UpdateTestResult(TestResult.PASS);
                            qITest1.UpdateTestDesc("Tester sent EPT/an data packet at " + ModuleHelper.FormatTime(msg.dStartTime, Units.SECONDS), -1);
                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.Action_Needed);
                            qITest1.UpdateTestDesc("Tester unable to send EPT/an data packet.", -1);
                        }
                        // Records the packet's global index and timing for sub-result 1 whichever
                        // branch ran.
                        ModuleHelper.Map_TestResult_Index_Timing(qITest1, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                        qITest.AddTest(qITest1);

                        // Collects the phase's data packets in order for the timing check; the
                        // last one becomes the T-terminate reference below.
                        List<QIMsg> qIMsgs = qIPhase0.qIMsgs.FindAll(x => x.msgType == MsgType.DataPacket);
                        // Validate first and last consecutive timings
                        if (qIMsgs.Count > 0)
                        {
                            // msg is reused as the last data packet; an empty list leaves it null.
                            msg = qIMsgs.Last();
                        }
                        else
                            msg = null;
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(qITest3, qIMsgs);//update description for consecutive packets
                        //Testlimits 60ms and tolerance is 20ms
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest3, qIMsgs, 60, 20);
                        qITest.AddTest(qITest3);

                        // The removal phase is looked up from the selection phase's index onward.
                        QIPhaseControl Phase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_removal_phase, qIPhase0.index, 1);
                        if (Phase2 != null)
                        {

                            QIMsg tterminatemsg = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase2, MsgType.MSG_PRU_ENABLE, 1);
                            // Measures T-terminate between the last data packet and the
                            // MSG_PRU_ENABLE message taken from the removal phase.
                            ObjComm.objhelper.GetT_terminate(qITest2, tterminatemsg, msg);
                            qITest.AddTest(qITest2);
                        }
                        else
                        {
                            // A missing removal phase is a hard FAIL rather than Action_Needed.
                            qITest2.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms", -1);
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITest2);
                        }

                    }
                    else
                    {
                        // Without a data packet, only sub-result 1 is recorded and the later
                        // checks never run.
                        qITest1.UpdateTestResult(TestResult.Action_Needed);
                        qITest1.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run", -1);
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // No selection phase was found, so only the first sub-result is recorded.
                    qITest1.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run", -1);
                    qITest1.UpdateTestResult(TestResult.Action_Needed);
                    qITest.AddTest(qITest1);
                }

            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the caller receives the flag unchanged.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + " --> ValidateTest()" + ex?.ToString());
            }
            return bExceptionOccurred;
        }

        /// <summary>
        /// Defines the single expected data-packet element, keyed on ACHEADER, that the wait in
        /// ExecuteTestcase looks for, plus the texts shown while waiting and once it is received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.DataPacket, false, 1, MsgDecodedEnum.ACHEADER);
            statusMessageElement.strReceivedExpData = "Tester sent EPT data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            lstStatusMessageElements.Add(statusMessageElement);



            return new StatusMessage(lstStatusMessageElements, 1);
        }
    }
}
