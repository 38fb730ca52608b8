/*
 * Runs one negotiation test in two stages that must happen in order. ExecuteTestcase builds an SRQ
 * payload, starts test 8 on the tester, has the user move the coil, waits for the status condition
 * from AddStatusMsgs, and appends the capture to qIvalidationhelpers. ValidateTest() then checks
 * only the first capture. It finds the negotiation phase, then the GRQ with request code 49, then
 * the SRQ that directly follows it, and finally that SRQ's response, recording each step as a
 * numbered sub-result. The outcome is written into testCase.TestResultObject rather than the
 * returned bool.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that injects an SRQ with request code 2 after GRQ/cap and expects a
    /// request-not-supported response.
    /// </summary>
    class TD_8_3_8_TEST_PTX_CPX_NEG_S07_RPR_001:iTestCase
    {
        /// <summary>
        /// Shared tester link obtained in the constructor. Sending, waiting, capture retrieval and
        /// all packet searches in validation go through it.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase, one per selected run; validation reads only index
        /// 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_8_3_8_TEST_PTX_CPX_NEG_S07_RPR_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starting with an empty list lets ValidateTest test Count without a null check.
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retVal = false;

            // Start_Service runs before the selection check and Stop_Service after it, so the
            // service is started and stopped even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test sends nothing and adds no capture, so validation later reports it
            // as not started.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> MsgArray = new List<byte>();
                MsgArray = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                // The payload after the SRQ header is request code 0x02 followed by a 0x39 data
                // byte.
                MsgArray.Add(0x02);
                MsgArray.Add(0x39);

                // Starts test number 8 on the primary coil in section S9 with the SRQ payload
                // built above.
                ObjComm.StartTestCase_V_1_3(8, CoilType.PRIMARY, SectionID.S9, false, true, MsgArray);

                // The coil goes to the secondary, pauses 500 ms, then returns to the primary, so
                // the transmitter begins a fresh session the tester can inject into.
                ObjComm.Pol_UserInteractions(TestAction.Coil_Inter_1, CoilType.SECONDARY, true, true);
                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Coil_Inter_2, CoilType.PRIMARY, true, true);
                // The result of the wait is not checked, so the capture below is stored whether or
                // not the expected SRQ arrived.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // A second run on the same instance appends another capture, but validation still
                // judges the first one.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return retVal;
        }

        public bool ValidateTest()
        {
            bool retVal = false;

            if (ModuleHelper.IsManualMode == false)
            {
                // No capture means the test was not selected or execution did not reach the
                // capture step, so the setup is blamed with not started.
                if (qIvalidationhelpers.Count > 0)
            {
                    // The inner overload adds its sub-results to TestResultObject; the next line
                    // re-applies the resulting overall result.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retVal;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;

            try
            {
                QITestResult q338_1 = new QITestResult("TD_8_3_8 : Verify Negotiation Phase", 1);
                QITestResult q338_2 = new QITestResult("TD_8_3_8 : Verify SRQ packet", 2);
                QITestResult q338_3 = new QITestResult("TD_8_3_8 : Verify the Response of SRQ packet", 3);

                // Looks for a Phase_2 phase (arguments 0 and 2, which relate to the failure text
                // about at least 2 CE packets). The negotiation phase that precedes it is where
                // the injected packets are searched.
                var QiNegotiationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_2, 0, 2, MsgType.TP_S9_PROP_MSGS);
                if (QiNegotiationPhase != null)
                {
                    // Searches backwards from the Phase_2 phase's index for the negotiation phase,
                    // and all packet searches up to the response use this phase's messages.
                    QIPhaseControl Qiproppacketphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, QiNegotiationPhase.index);
                    if (Qiproppacketphase != null)
                    {
                        // Step 1 passes only when both the Phase_2 phase and the negotiation phase
                        // before it are found.
                        q338_1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(q338_1);
                        // Despite its name, srqCap is the GRQ with request code 49, the packet the
                        // injected SRQ must directly follow.
                        QIMsg srqCap = ObjComm.objhelper.GetExpectedQIMessage(Qiproppacketphase.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.REQ_CODE, 49);
                        QIMsg srqRpReCode = null;

                        if (srqCap != null)
                        {
                            // Takes the message directly after the GRQ; step 2 can pass only if
                            // that message is itself an SRQ.
                            var SRQ = ObjComm.objhelper.GetImmediateQImsg(Qiproppacketphase.qIMsgs, srqCap, true, MsgDecodedEnum.REQ_CODE);
                            if (SRQ !=null && SRQ.msgType == MsgType.SpecificRequest)
                            {
                                QIMsgElement reqCode = ObjComm.objhelper.GetQIdecodedElement(SRQ.iMsgElements, MsgDecodedEnum.REQ_CODE);
                                // Request code 2 is expected. reqCode is not null-checked, so a
                                // missing element throws and validation ends in the catch.
                                if (reqCode.DecodedVal == (int)ReqCode.SRQ_RP_REQUEST_SUSPEND_2)
                                {
                                    // srqRpReCode is set only on this path, and it alone decides
                                    // whether step 3 judges a response.
                                    srqRpReCode = SRQ;
                                    q338_2.UpdateTestResult(TestResult.PASS);
                                    q338_2.UpdateTestDesc("Tester sent SRQ/rpr data packet at " + ModuleHelper.FormatTime(srqRpReCode.dStartTime, Units.MICRO_S));
                                    q338_2.UpdateTestDesc("SRQ/rpr is sent next immediate to GRQ/cap packet");
                                    // Links step 2 to the SRQ's packet index and start and stop
                                    // times for the report.
                                    ModuleHelper.Map_TestResult_Index_Timing(q338_2, srqRpReCode.GlobalPktIndex, srqRpReCode.dStartTime, srqRpReCode.dStopTime);
                                }
                                else
                                {
                                    q338_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                                    q338_2.UpdateTestDesc("SRQ/rpr is not sent next immediate to GRQ/cap packet");
                                }
                            }
                            else
                            {
                                q338_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                                q338_2.UpdateTestDesc("SRQ/rpr is not sent next immediate to GRQ/cap packet");
                            }


                            // Step 2 is recorded whether it passed or not, before step 3 is
                            // evaluated.
                            qITest.AddTest(q338_2);

                            if (srqRpReCode != null)
                            {
                                // The response is looked up in the whole capture, not only in the
                                // negotiation phase's messages.
                                var GeneralResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srqRpReCode);
                                if (GeneralResponse != null)
                                {
                                    // REQ_NOT_SUPPORTED is the pass. Only the three listed
                                    // responses fail, and any other response leaves the step
                                    // result unchanged.
                                    if (GeneralResponse.msgType == MsgType.QI_REQ_NOT_SUPPORTED)

                                        q338_3.UpdateTestResult(TestResult.PASS);
                                    else if (GeneralResponse.msgType == MsgType.QI_EXCEEDED_POWERTX_CAP || GeneralResponse.msgType == MsgType.QI_SRQ_RP_AFTER_NCAP || GeneralResponse.msgType == MsgType.PRX_END_SESSION)
                                        q338_3.UpdateTestResult(TestResult.FAIL);

                                    // The description and timing are recorded for every response
                                    // type, including one that left the result unchanged.
                                    q338_3.UpdateTestDesc("Response for SRQ/rpr packet is " + GeneralResponse.msgType.ToString());
                                    ModuleHelper.Map_TestResult_Index_Timing(q338_3, GeneralResponse.GlobalPktIndex, GeneralResponse.dStartTime, GeneralResponse.dStopTime);
                                }
                                else
                                {
                                    q338_3.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                                    q338_3.UpdateTestDesc("No response was generated for SRQ/rpr packet, verify the setup and rerun");
                                }
                            }
                            else
                            {
                                // When no code-2 SRQ followed the GRQ, step 3 is not started
                                // rather than judged, since there is no response to assess.
                                q338_3.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                                q338_3.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                            }
                            qITest.AddTest(q338_3);
                        }

                        else
                        {
                            // Without the GRQ, only step 2 is recorded and step 3 is never added.
                            q338_2.UpdateTestDesc("Tester unable to send General request packet,Verify the set up and rerun");
                            q338_2.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                            qITest.AddTest(q338_2);
                        }

                    }
                    else
                    {
                        // A Phase_2 phase with no negotiation phase before it is reported as not
                        // started.
                        q338_1.UpdateTestDesc("BSUT could not enter into negotiation Phase,Verify the setup and rerun");
                        q338_1.UpdateTestResult(TestResult.TESTCASE_NOT_STARTED);
                        qITest.AddTest(q338_1);
                    }

                }
                else
                {
                    q338_1.UpdateTestDesc("Tester failed to send atleat 2 CE packets,Verify the setup and rerun");
                    // Unlike the other missing-packet cases, a missing Phase_2 is reported as FAIL
                    // rather than not started.
                    q338_1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(q338_1);

                }
            }
            catch (Exception ex)
            {
                // The exception is logged under TestCaseEnum; sub-results added before it remain
                // in the result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestCaseEnum + " --> ValidateTest()" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// Builds the condition that waitforvalidMsgs waits on; the two strings are shown while the
        /// SRQ has not yet arrived and once it has.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statElem = new List<StatusMessageElement>();

            // The wait keys on an SRQ with a specific-request code element, not on any SRQ.
            StatusMessageElement expected0 = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum._SPC_REQ_CODE);

            expected0.strReceivedExpData = "Tester sent SRQ/RPR data packet.";
            expected0.strNotreceivedExpData = "Tester yet to send SRQ/RPR data packet, please adjust the coil!";

            statElem.Add(expected0);

            return new StatusMessage(statElem, 1);
        }
    }
}
