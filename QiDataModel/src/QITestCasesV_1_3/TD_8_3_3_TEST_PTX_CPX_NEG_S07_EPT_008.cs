/*
 * Runs one tester-driven test scenario, then grades the captured message trace. ExecuteTestcase
 * starts the tester service. If the test is selected, it starts a tester case with a payload built
 * from EPT_NR, prompts the operator to apply and then remove the load, and waits for the status
 * message from AddStatusMsgs. It then stores the captured messages as a validation helper.
 * ValidateTest() passes the first stored helper to the overloaded ValidateTest, which adds up to
 * three sub-results to the test's result object: the EPT code, consecutive data-packet timing and
 * T-terminate. ExecuteTestcase must run first, because it is the only place the helper list gets
 * filled.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both ExecuteTestcase and ValidateTest dereference testCase, so it must be assigned through
    /// its setter before either is called; the two methods share state only through the helper
    /// list.
    /// </summary>
    class TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_008 : QiDataModel.QITestCases.iTestCase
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
        /// Each ExecuteTestcase run on a selected test appends one helper, but validation reads
        /// only index 0, so a repeated run adds entries without changing what is graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // The list starts empty so ValidateTest can tell from Count == 0 that nothing was
            // captured.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Implementation of ExecuteTestcase()
        /// Defines the TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_008 test TestRun implementation.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bExceptionOccurred = false;
            // The service is started and stopped with the test id whether or not the test is
            // selected; the Stop_Service call at the end pairs with this one.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // A deselected test skips the whole sequence and leaves the helper list empty, which
            // ValidateTest reports as Action_Needed.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> sEPD = new List<byte>();
                // The byte payload selects the EPT_NR case and goes to StartTestCase_V_1_3 as its
                // last argument; the empty list created above is replaced here.
                sEPD = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NR);
                ObjComm.StartTestCase_V_1_3(3, CoilType.Type_A11, SectionID.Section_9, false, true, sEPD);
                // Load is applied, WaitFor(500) pauses, then the load is removed from the A11
                // coil, so the trace can reach the power-removal phase that validation later
                // searches for.
                ObjComm.Pol_UserInteractions(TestAction.ApplyLoad);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveLoad, CoilType.Type_A11);
                // Waits using the one-minute timing parameter and the expected-message list from
                // AddStatusMsgs before the messages are collected.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the collected messages, tagged with no compliance subtest and the A11
                // coil, for the overload to grade.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Type_A11));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bExceptionOccurred;
        }

        public bool ValidateTest()
        {
            bool bExceptionOccurred = false;
            // In manual mode nothing is graded and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload writes its sub-results into the test's own result object; only
                    // the first helper is examined.
                    bExceptionOccurred = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result object's current TestResult back through UpdateTestResult
                    // after the sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Action_Needed);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);

                }
            }

            return bExceptionOccurred;
        }

        /// <summary>
        /// Sub-results are added in a fixed order: EPT code, consecutive timing, then T-terminate.
        /// A missing selection phase or data packet stops after the first one. Any exception is
        /// logged and swallowed, and sub-results already added stay in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            bool bExceptionOccurred = false;

            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_3_3 : Verify EPT/nr packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_3_3 : Verify T-terminate", 2);
                QITestResult qITest3 = new QITestResult("TD_8_3_3 : Verify consecutive EPT packets", 3);


                // If a power-transfer phase exists, the selection phase used is the one
                // GetPreviousQIPhase returns for that phase's index. Otherwise the selection phase
                // is looked up directly with arguments 1, 0.
                QIPhaseControl qIPhase0 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_transfer_phase, 0, 0);
                if (qIPhase0 == null)
                    qIPhase0 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Selection_phase, 1, 0);
                else
                    qIPhase0 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Selection_phase, qIPhase0.index);
                if (qIPhase0 != null)
                {
                    // The first data packet of the chosen phase is the one whose EPT code is
                    // checked.
                    QIMsg msg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase0, MsgType.DataPacket, 0);
                    if (msg != null)
                    {
                        QIMsgElement param = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.EPTCODE);
                        // Only a decoded EPTCODE of 8 passes. Any other value gives Action_Needed
                        // rather than FAIL, so it is reported as a tester-side problem.
                        if (param.ParamValue == 8)
                        {
                            qITest1.UpdateTestResult(TestResult.PASS);
                            qITest1.UpdateTestDesc("Tester sent EPT/nr data packet at " + ModuleHelper.FormatTime(msg.dStartTime, Units.SECONDS), -1);
                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.Action_Needed);
                            qITest1.UpdateTestDesc("Tester unable to send EPT/nr data packet.", -1);
                        }
                        // Runs in both branches, tying sub-result 1 to the packet's global index
                        // and its start and stop times.
                        ModuleHelper.Map_TestResult_Index_Timing(qITest1, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                        qITest.AddTest(qITest1);

                        // Every data packet in the selection phase, in phase order; the timing
                        // check uses the whole list and T-terminate uses its last entry.
                        List<QIMsg> qIMsgs = qIPhase0.qIMsgs.FindAll(x => x.msgType == MsgType.DataPacket);
                        // Validate first and last consecutive timings
                        if (qIMsgs.Count > 0)
                        {
                            // msg now means the last data packet, the reference point for
                            // T-terminate; with an empty list it becomes null.
                            msg = qIMsgs.Last();
                        }
                        else
                            msg = null;
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(qITest3, qIMsgs);//update description for consecutive packets
                        //Testlimits 60ms and tolerance is 20ms
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest3, qIMsgs, 60, 20);
                        qITest.AddTest(qITest3);

                        // The power-removal phase is searched for starting from the selection
                        // phase's index.
                        QIPhaseControl Phase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_removal_phase, qIPhase0.index, 1);
                        if (Phase2 != null)
                        {
                            
                            QIMsg tterminatemsg = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase2, MsgType.MSG_PRU_ENABLE, 1);
                            // T-terminate is measured between the last data packet and the
                            // MSG_PRU_ENABLE message taken from the removal phase.
                            ObjComm.objhelper.GetT_terminate(qITest2, tterminatemsg, msg);
                            qITest.AddTest(qITest2);
                        }
                        else
                        {
                            // A missing removal phase is graded FAIL, unlike the Action_Needed
                            // results used when the tester's own packet is missing.
                            qITest2.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms", -1);
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITest2);
                        }
                        
                    }
                    else
                    {
                        // A phase was found but had no data packet, so the timing and T-terminate
                        // checks are skipped and only sub-result 1 is added.
                        qITest1.UpdateTestResult(TestResult.Action_Needed);
                        qITest1.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run", -1);
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // No usable selection phase was found, giving the same outcome as a missing
                    // data packet.
                    qITest1.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run", -1);
                    qITest1.UpdateTestResult(TestResult.Action_Needed);
                    qITest.AddTest(qITest1);
                }

            }
            catch (Exception ex)
            {
                // The exception text is logged with the test id and not rethrown, so the caller
                // still gets the flag's current value.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + " --> ValidateTest()" + ex?.ToString());
            }
            return bExceptionOccurred;
        }

        /// <summary>
        /// Builds what waitforvalidMsgs waits for: one expected data-packet element keyed on
        /// ACHEADER, with texts for the received and not-yet-received states.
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
