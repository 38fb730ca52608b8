/*
 * Runs one tester session that waits for RP/2 packets and then grades the captured traffic in
 * three sub-results: the tester reaching a power transfer phase with an RP/2 packet, how many RP/2
 * packets were sent, and what the BSUT answered to each. ExecuteTestcase must run first, because
 * it stores the captured messages as a QIvalidationhelper in qIvalidationhelpers, and ValidateTest
 * reads only the first entry of that list. If no capture was stored, ValidateTest marks the whole
 * test FAIL and asks for a re-run. The status message built by AddStatusMsgs tells the capture
 * wait which packets to look for and which prompts to show the operator.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_30_TEST_PTX_CPX_POW_S13_RP2_001 : iTestCase
    {
        /// <summary>
        /// Comes from QI_TesterCommCfg.GetTesterCommCfgObject, and every tester call in this class
        /// goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one helper per selected run, and ValidateTest uses only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_30_TEST_PTX_CPX_POW_S13_RP2_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public bool ExecuteTestcase()
        {
            bool testCaseExecutionstatus = false;

            ObjComm.Start_Service(testCase.TestId);
            // If the test is not selected, the service is still started and stopped but no helper
            // is added, so an automatic ValidateTest later takes its FAIL branch.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(52, CoilType.WPC_Adaptive_Power_Coil, SetPotentialPowerVal: true);
                ObjComm.Pol_UserInteractions(TestAction.Place_Coil, CoilType.WPC_NormalFilling);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Press_ButtonA_Pulsate_TLED, CoilType.WPC_Adaptive_Power_Coil, true);
                // Waits for the ping and RP/2 packets listed by AddStatusMsgs before the messages
                // are collected on the next line.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return testCaseExecutionstatus;
        }

        public bool ValidateTest()
        {
            bool bvalidationstatus = false;
            // In manual mode no sub-results are built and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bvalidationstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Sets the overall result again through UpdateTestResult once the sub-results
                    // have been added by the overload.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bvalidationstatus;

        }


        /// <summary>
        /// Builds sub-results numbered 1 to 3 and adds each to qITest. Any exception is only
        /// logged, and sub-results added before it stay in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool testcaseexecutionstatus = false;
            try
            {
                QITestResult QITest_QI_Power_Transfer = new QITestResult("TD_8_4_30 : Verify Calbration Phase", 1);
                QITestResult QITest_QI_RP2_00d = new QITestResult("TD_8_4_30 : Verify RP/2 packets", 2);
                QITestResult QITest_QI_RP2_00d_Responses = new QITestResult("TD_8_4_30 : Verify Response of RP/2 packets", 3);
                // Looks for a power transfer phase that holds a ReceivedPower message whose RP
                // packet value decodes to 2. If no such phase is found, only sub-result 1 is
                // added, as FAIL.
                QIPhaseControl Calbrationphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ReceivedPower, 2, MsgDecodedEnum.enuRPPacketValue);
                if (Calbrationphase != null)
                {
                    QITest_QI_Power_Transfer.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QITest_QI_Power_Transfer);
                    List<QIMsg> listofexpectedpackets = new List<QIMsg>();
                    // Collects every ReceivedPower packet in that phase and keeps those whose
                    // decoded RP value is 2. For example, RP/1, RP/2, RP/2 leaves two packets.
                    List<QIMsg> ListOfRPPackects = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(Calbrationphase.qIMsgs, MsgType.ReceivedPower);
                    foreach (QIMsg qIMsg in ListOfRPPackects)
                    {
                        QIMsgElement expectedelement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.enuRPPacketValue);
                        if (expectedelement.DecodedVal == 2)
                        {
                            listofexpectedpackets.Add(qIMsg);
                        }

                    }
                    // One RP/2 packet is enough for PASS. The count is reported in the description
                    // either way.
                    if (listofexpectedpackets.Count >= 1)
                        QITest_QI_RP2_00d.UpdateTestResult(TestResult.PASS);
                    else
                        QITest_QI_RP2_00d.UpdateTestResult(TestResult.FAIL);
                    QITest_QI_RP2_00d.UpdateTestDesc("Tester sent " + listofexpectedpackets.Count.ToString() + " RP/2 packets");
                    // Timing is mapped to the first RP/2 packet only when two or more were found.
                    // With exactly one, this sub-result gets no index or timing.
                    if (listofexpectedpackets.Count >= 2)
                        ModuleHelper.Map_TestResult_Index_Timing(QITest_QI_RP2_00d, listofexpectedpackets.First().GlobalPktIndex, listofexpectedpackets.First().dStartTime, listofexpectedpackets.First().dStopTime);



                    qITest.AddTest(QITest_QI_RP2_00d);

                    // Responses are checked only when at least one RP/2 packet was found.
                    // Otherwise sub-result 3 is never added.
                    if (QITest_QI_RP2_00d.TestResult == TestResult.PASS)
                    {
                        QITest_QI_RP2_00d_Responses = new QITestResult("TD_8_4_30 : Verify Response of RP/2 packets", 3);
                        foreach (QIMsg qIMsg in listofexpectedpackets)
                        {
                            // Searches the whole capture, not just the phase, for the message
                            // answering this RP/2 packet. Packets without an answer are skipped
                            // without changing the result.
                            QIMsg Qi_response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg, MsgDecodedEnum.enuErrorCodes);
                            if (Qi_response != null)
                            {
                                // ACK or QI_Negoitation gives PASS and NAK or QI_PT gives WARNING.
                                // Any other type still gets a description and timing but no result
                                // update.
                                if (Qi_response.msgType == MsgType.ACK || Qi_response.msgType == MsgType.QI_Negoitation)
                                    QITest_QI_RP2_00d_Responses.UpdateTestResult(TestResult.PASS);
                                else if (Qi_response.msgType == MsgType.NAK || Qi_response.msgType == MsgType.QI_PT)
                                    QITest_QI_RP2_00d_Responses.UpdateTestResult(TestResult.WARNING);


                                QITest_QI_RP2_00d_Responses.UpdateTestDesc("Response observed for RP/2 packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime) + " is " + Qi_response.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(QITest_QI_RP2_00d_Responses, Qi_response.GlobalPktIndex, Qi_response.dStartTime, Qi_response.dStopTime);
                            }



                        }

                        qITest.AddTest(QITest_QI_RP2_00d_Responses);


                    }

                }
                else
                {
                    QITest_QI_Power_Transfer.UpdateTestDesc("BSUT could not enter into Calibration phase with atleast one RP/2 packet..");
                    QITest_QI_Power_Transfer.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QITest_QI_Power_Transfer);
                }


            }
            catch (Exception exception)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + exception);
            }


            return testcaseexecutionstatus;


        }
        /// <summary>
        /// Expects two items: a QI ping, then a ReceivedPower packet whose RP value decodes to 2.
        /// Each item carries the text shown when it is received or still missing, and the final 2
        /// equals the number of elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement QiMsgd = new StatusMessageElement(MsgType.QI_Ping, false, 1);
            QiMsgd.strReceivedExpData = "Tester establishes Communication with BSUT.";
            QiMsgd.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(QiMsgd);
            StatusMessageElement QiMsgd1 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.enuRPPacketValue, 2);
            QiMsgd1.strReceivedExpData = "Tester sent RP/2 data packet.";
            QiMsgd1.strNotreceivedExpData = "Tester yet to send RP/2 data packet, please adjust the coil!";
            statusMessageElements.Add(QiMsgd1);
            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
