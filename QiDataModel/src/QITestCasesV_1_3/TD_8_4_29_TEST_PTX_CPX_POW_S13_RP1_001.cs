/*
 * Runs a Qi compliance check on the tester's adaptive power coil and grades the captured packet
 * exchange for RP/1 Received Power packets. ExecuteTestcase brackets the run with Start_Service
 * and Stop_Service and, only when the case is selected, starts capture, prompts the operator and
 * waits on the condition built by AddStatusMsgs. It then appends the captured messages to
 * qIvalidationhelpers. ValidateTest() later reads the first entry of that list and hands it to the
 * two-argument overload. The overload adds up to three kinds of step results: a power transfer
 * phase was found, the count of RP/1 packets, and one response step for each RP/1 packet.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case TD_8_4_29: checks that the tester sent RP/1 packets in power transfer and that the
    /// charger answered each one.
    /// </summary>
    class TD_8_4_29_TEST_PTX_CPX_POW_S13_RP1_001 : iTestCase
    {
        /// <summary>
        /// Filled in the constructor from GetTesterCommCfgObject; the ObjComm property can replace
        /// it, and every hardware and helper call goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run, and ValidateTest() reads only
        /// index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_29_TEST_PTX_CPX_POW_S13_RP1_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest is called, since both read TestId and
        /// TestResultObject from it without a null check.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public bool ExecuteTestcase()
        {
            // Never reassigned, so ExecuteTestcase always returns false and the outcome is read
            // from the result object instead.
            bool testCaseExecutionstatus = false;

            // Service start and stop run even when the case is not selected, so they stay paired.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Unlike TD_8_4_34, this passes SetPotentialPowerVal as true.
                ObjComm.StartTestCase_V_1_3(52, CoilType.WPC_Adaptive_Power_Coil,  SetPotentialPowerVal: true);
                ObjComm.Pol_UserInteractions(TestAction.Place_Coil, CoilType.WPC_NormalFilling);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Press_ButtonA_Pulsate_TLED, CoilType.WPC_Adaptive_Power_Coil, true);
                // Unlike the other cases, the wait limit comes from the shared timing parameters
                // rather than a fixed number.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // A second selected run appends a new capture after the first, so validation would
                // still read the older one at index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return testCaseExecutionstatus;
        }

        public bool ValidateTest()
        {
            bool bvalidationstatus = false;

            // In manual mode nothing is written and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bvalidationstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes back the result the step checks left on the object so the overall
                    // status is refreshed from them.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when the case was not selected or ExecuteTestcase was never run, so
                    // the case fails instead of validating nothing.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bvalidationstatus;

        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool testcaseexecutionstatus = false;
            try
            {
                // The step 3 object made here is replaced for each packet further down, so this
                // first instance never reaches the report.
                QITestResult QITest_QI_Power_Transfer = new QITestResult("TD_8_4_29 : Verify Power Transfer Phase", 1);
                QITestResult QITest_QI_RP1_00d = new QITestResult("TD_8_4_29 : Verify RP/1 packets", 2);
                QITestResult QITest_QI_RP1_00d_Responses = new QITestResult("TD_8_4_29 : Verify Responses of RP/1 packets", 3);
                // Power transfer is located as a phase containing a control error packet, with
                // search arguments 0 and 4 passed to the helper.
                QIPhaseControl Powertransferphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 4, MsgType.ControlError);

                if (Powertransferphase != null)
                {
                    QITest_QI_Power_Transfer.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QITest_QI_Power_Transfer);

                    List<QIMsg> listofexpectedpackets = new List<QIMsg>();
                    // RP packets are taken only from the power transfer phase's messages, while
                    // responses are later searched for in the whole capture.
                    List<QIMsg> ListOfRPPackects = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(Powertransferphase.qIMsgs, MsgType.ReceivedPower);
                    foreach (QIMsg qIMsg in ListOfRPPackects)
                    {
                        QIMsgElement expectedelement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.enuRPPacketValue);
                        // Only RP packets with decoded value 1 are counted; RP/2 or other values
                        // are skipped.
                        if (expectedelement.DecodedVal == 1)
                        {
                            listofexpectedpackets.Add(qIMsg);
                        }

                    }
                    // For example, RP packets decoding to 1, 2 and 1 give a count of 2, a pass,
                    // and the description "Tester sent 2 RP/1 packets"; no RP/1 packets give a
                    // count of 0 and a fail.
                    if (listofexpectedpackets.Count >= 1)
                        QITest_QI_RP1_00d.UpdateTestResult(TestResult.PASS);
                    else
                        QITest_QI_RP1_00d.UpdateTestResult(TestResult.FAIL);
                    QITest_QI_RP1_00d.UpdateTestDesc("Tester sent " + listofexpectedpackets.Count.ToString() + " RP/1 packets");

                    // Timing is mapped to the first RP/1 packet whenever one exists.
                    if (listofexpectedpackets.Count >= 1)
                        ModuleHelper.Map_TestResult_Index_Timing(QITest_QI_RP1_00d, listofexpectedpackets.First().GlobalPktIndex, listofexpectedpackets.First().dStartTime, listofexpectedpackets.First().dStopTime);
                    qITest.AddTest(QITest_QI_RP1_00d);

                    // Response steps are produced only when at least one RP/1 packet was found.
                    if (QITest_QI_RP1_00d.TestResult == TestResult.PASS)
                    {


                        foreach (QIMsg qIMsg in listofexpectedpackets)
                        {
                            QIMsg Qi_response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg, MsgDecodedEnum.enuErrorCodes);
                            // A fresh result is made per packet, so every RP/1 packet gets its own
                            // response step in the report, unlike the shared step in TD_8_4_30.
                            QITest_QI_RP1_00d_Responses = new QITestResult("TD_8_4_29 : Verify Responses of RP/1 packets", 3);
                            if (Qi_response != null)
                            {
                                // ACK or a negotiation packet is a pass, NACK or a PT packet a
                                // warning; other reply types leave the step without a verdict.
                                if (Qi_response.msgType == MsgType.ACK || Qi_response.msgType == MsgType.QI_Negoitation)
                                    QITest_QI_RP1_00d_Responses.UpdateTestResult(TestResult.PASS);
                                else if (Qi_response.msgType == MsgType.NAK || Qi_response.msgType == MsgType.QI_PT)
                                    QITest_QI_RP1_00d_Responses.UpdateTestResult(TestResult.WARNING);

                                // The description and timing are written for every reply type,
                                // including one that set no verdict.
                                QITest_QI_RP1_00d_Responses.UpdateTestDesc("Response observed for RP/1 packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime) + " is " + Qi_response.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(QITest_QI_RP1_00d_Responses, Qi_response.GlobalPktIndex, Qi_response.dStartTime, Qi_response.dStopTime);

                            }
                            else
                            {
                                // A missing response fails only this packet's step, not the
                                // earlier steps.
                                QITest_QI_RP1_00d_Responses.UpdateTestResult(TestResult.FAIL);
                                QITest_QI_RP1_00d_Responses.UpdateTestDesc("No response observed for RP/1 packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime));

                            }

                            // Each packet's response step is added separately, so a capture with
                            // three RP/1 packets reports three response steps.
                            qITest.AddTest(QITest_QI_RP1_00d_Responses);
                        }
                    }

                }
                else
                {
                    // When no power transfer phase is found, only this failed step is reported and
                    // the RP/1 steps are never added.
                    QITest_QI_Power_Transfer.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase..");
                    QITest_QI_Power_Transfer.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QITest_QI_Power_Transfer);
                }


            }
            catch (Exception exception)
            {
                // The exception is only logged; steps already added to qITest stay in the report,
                // and later ones are skipped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + exception);
            }


            // Always false; the verdict lives in the steps added to qITest.
            return testcaseexecutionstatus;


        }
        /// <summary>
        /// Builds the completion condition that ExecuteTestcase passes to waitforvalidMsgs: a ping,
        /// then an RP packet that decodes to 1. Each element carries one text for when its packet
        /// has arrived and one for when it has not yet arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement QiMsgd = new StatusMessageElement(MsgType.QI_Ping, false, 1);
            QiMsgd.strReceivedExpData = "Tester establishes Communication with BSUT.";
            QiMsgd.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(QiMsgd);
            // Waiting completes after a ping and then an RP packet whose decoded value is 1.
            StatusMessageElement QiMsgd1 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.enuRPPacketValue, 1);
            QiMsgd1.strReceivedExpData = "Tester sent RP/1 data packet.";
            QiMsgd1.strNotreceivedExpData = "Tester yet to send RP/1 data packet, please adjust the coil!";
            statusMessageElements.Add(QiMsgd1);
            // The count of 2 given here matches the two elements in the list.
            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
