/*
 * Runs a reference-positioning test in which the tester is told to send Received Power packets in
 * mode 7, then judges the captured traffic. ExecuteTestcase starts the service and sends the start
 * command with an RP payload. It then does the place and remove steps, waits for the conditions
 * from AddStatusMsgs and stores the captured messages. ValidateTest reads the first stored capture
 * and confirms a Power Transfer phase that holds an RP/7 packet. It then checks mode 0 to 7
 * transitions through ReplacementOfRPPacket and checks the replies to the last five RP/7 packets,
 * so ExecuteTestcase must run first.
 */
using System;
using System.Collections.Generic;
using QiDataModel;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCasesV_1_3;
namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_31_TEST_PTX_CPX_POW_S13_RPX_004 : iTestCase
    {
        /// <summary>
        /// Filled in the constructor from GetTesterCommCfgObject; every tester command and
        /// objhelper lookup in this class goes through it.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Null until set through testCase. Its TestId brackets the service calls and its
        /// TestResultObject collects every result, so it must be assigned before either entry point
        /// runs.
        /// </summary>
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// One capture is appended per selected ExecuteTestcase run; ValidateTest reads only the
        /// first entry and aborts when the list is empty.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_8_4_31_TEST_PTX_CPX_POW_S13_RPX_004()
        {

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;

            ObjComm.Start_Service(testCase.TestId);

            // An unselected case only starts and stops the service, so outside manual mode a later
            // ValidateTest finds no capture and aborts.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> enumList = new List<byte>();
                // Start-command payload is the bytes EnumDecodeV_1_3 returns for RP, then mode 7,
                // then two bytes from getrandomData; if the RP bytes were [a, b], the list ends as
                // [a, b, 7, x, y].
                enumList = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP, -1);
                enumList.Add(7);
                enumList.AddRange(ObjComm.objhelper.getrandomData(2));
                // Used for the start command, the remove step and the stored capture; the place
                // step uses Baseline instead.
                AppFrameWork.CoilType coilType = AppFrameWork.CoilType.Distance_Customer;
                //******************************Test Starts*******************
                ObjComm.StartTestCase_V_1_3((int)ProtocolDefaultCMD.CMD_TYPE_GPP, coilType, SectionID._13_Reference_Positioning_Test_Commands, false, true, enumList);
                // Act as per spec
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.Baseline, true);
                ObjComm.WaitFor(500);
                // Act as per spec
                ObjComm.Pol_UserInteractions(TestAction.Remove, coilType, true);
                // Waits on the two conditions from AddStatusMsgs, passing the _2_MinutesDelay
                // timing parameter; whatever Getupdatedmsgs then holds is stored with the coil
                // type for ValidateTest.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(testCase.TestId);

            return functionReturnValue;
        }
        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ABORT);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);

                }

            }


            return functionReturnValue;

        }

        /// <summary>
        /// Adds numbered sub-results to qITest as each stage finishes: 1 for the phase, one 2 per
        /// packet pair from ReplacementOfRPPacket, and 3 for the replies. If the phase check fails,
        /// only sub-result 1 is added, as ABORT.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            try
            {

                QITestResult testobj1 = new QITestResult("TD_8_4_31 : Verify Power Transfer Phase", 1);

                QITestResult testobj2 = new QITestResult("TD_8_4_31 : Verify RP/7 packet", 2);

                QITestResult testobj3 = new QITestResult("TD_8_4_31 : Verify Response of RP/7 packets", 3);






                // This call only confirms that some Power Transfer phase holds a ReceivedPower
                // packet with RP_MODE 7; every later check uses the phase that GetMaxPhaseMsgs
                // returns instead.
                QIPhaseControl qIPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ReceivedPower, 7, MsgDecodedEnum.RP_MODE);
                if (qIPhase != null)
                {
                    qIPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ReceivedPower);
                    testobj1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testobj1);
                    ReplacementOfRPPacket(testobj2, qIPhase, 0, 7, qITest);
                    List<QIMsg> lstmsg = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhase.qIMsgs, MsgType.ReceivedPower);
                    // Filled below with only the ReceivedPower packets whose RP_MODE decodes to 7,
                    // kept in the order the helper returned them.
                    List<QIMsg> lstmsg1 = new List<QIMsg>();
                    foreach (var item in lstmsg)
                    {
                        var decodedmsg = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.RP_MODE);
                        if (decodedmsg.DecodedVal == 7)
                            lstmsg1.Add(item);
                    }

                    if (lstmsg1.Count >= 5)
                    {
                        // Walks the last five RP/7 packets backwards: with exactly 5 packets, i
                        // runs 5, 4, 3, 2, 1 and lstmsg1[i - 1] reads indices 4 down to 0.
                        for (int i = lstmsg1.Count; i > lstmsg1.Count - 5; i--)
                        {
                            QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(qIPhase.qIMsgs, lstmsg1[i - 1], MsgDecodedEnum.CFM_POLLING_RESPONSE);
                            if (qIMsg != null)
                            {
                                // A GP or SignalStrength reply passes and any other type fails.
                                // Each of the five packets updates the same sub-result 3,
                                // including its description and packet index mapping, and a
                                // missing reply marks it ABORT.
                                if (qIMsg != null && qIMsg.msgType == MsgType.GP
                                                    || qIMsg?.msgType == MsgType.SignalStrength)
                                {
                                    testobj3.UpdateTestResult(TestResult.PASS);
                                }
                                else
                                {
                                    testobj3.UpdateTestResult(TestResult.FAIL);
                                }
                                testobj3.UpdateTestDesc("Response observed for RP/7 packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime) + " is " + qIMsg.msgType.ToString(), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(testobj3, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                            }
                            else
                            {
                                testobj3.UpdateTestResult(TestResult.ABORT);
                                testobj3.UpdateTestDesc("BSUT failed to send response for RP/7 packet at " + ModuleHelper.FormatTime(lstmsg1[i - 1].dStartTime), -1);
                            }

                        }
                    }
                    else
                    {
                        testobj3.UpdateTestResult(TestResult.ABORT);
                        testobj3.UpdateTestDesc("Tester failed to send atleast 5 RP/7 data packets.", -1);
                    }
                    qITest.AddTest(testobj3);
                }
                else
                {
                    testobj1.UpdateTestResult(TestResult.ABORT);
                    testobj1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase  with atleast one RP/7 packet.", -1);
                    qITest.AddTest(testobj1);
                }
            }

            catch (Exception ex)
            {

                // The exception goes to the debug log with the test id; sub-results already added
                // to qITest stay and later stages are skipped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);

            }
            return functionReturnValue;
        }

        /// <summary>
        /// Adds one new sub-result 2 to mainObj for each pair start it examines, replacing the
        /// passed testobj. A pair gives PASS when a First_Mode packet is directly followed by
        /// Second_Mode, otherwise ABORT naming the missing mode. With modes [7, 0, 7], i = 0 gives
        /// ABORT for RP/0 and i = 1 gives PASS.
        /// </summary>
        public bool ReplacementOfRPPacket(QITestResult testobj, QIPhaseControl qIPhase, int First_Mode, int Second_Mode, QITestResult mainObj)
        {
            bool functionReturnValue = false;

            List<QIMsg> expectedMessages = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhase.qIMsgs, MsgType.ReceivedPower);
            // Ends one short so expectedMessages[i + 1] stays in range; with fewer than two
            // packets the loop does not run.
            for (int i = 0; i < (expectedMessages.Count - 1); i++)
            {
                var decodedMode = ObjComm.objhelper.GetQIdecodedElement(expectedMessages[i].iMsgElements, MsgDecodedEnum.RP_MODE);
                testobj = new QITestResult("TD_8_4_31 : Verify RP/7 packet", 2);
                // A packet without an RP_MODE element counts as a mismatch.
                if (decodedMode?.DecodedVal == First_Mode)
                {
                    var decodedMode1 = ObjComm.objhelper.GetQIdecodedElement(expectedMessages[i + 1].iMsgElements, MsgDecodedEnum.RP_MODE);

                    if (decodedMode1?.DecodedVal == Second_Mode)
                    {
                        testobj.UpdateTestResult(TestResult.PASS);
                        testobj.UpdateTestDesc("Tester sent RP/" + Second_Mode + " at " + ModuleHelper.FormatTime(expectedMessages[i + 1].dStartTime), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, expectedMessages[i + 1].GlobalPktIndex, expectedMessages[i + 1].dStartTime, expectedMessages[i + 1].dStopTime);
                        // Skips the matched packet so it cannot start a new pair; modes [0, 7, 0,
                        // 7] give two PASS entries, at i = 0 and i = 2.
                        i++;
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.ABORT);
                        testobj.UpdateTestDesc("Tester failed to send RP/" + Second_Mode + " packet, Verfiy the set up and rerun.", -1);
                    }
                }
                else
                {
                    testobj.UpdateTestResult(TestResult.ABORT);
                    testobj.UpdateTestDesc("Tester failed to send RP/" + First_Mode + " packet, Verfiy the set up and rerun.", -1);
                }
                mainObj.AddTest(testobj);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Builds the two conditions the wait in ExecuteTestcase looks for, each with a text for
        /// received and one for not received. The first is a CHARGE_STATUS message decoded as
        /// CFM_POLLING_RESPONSE, and the second is a ReceivedPower packet tied to RP_MODE value 7.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stslst = new List<StatusMessageElement>();
            StatusMessageElement stsmsgelement = new StatusMessageElement(MsgType.CHARGE_STATUS, false, 1, MsgDecodedEnum.CFM_POLLING_RESPONSE);
            stsmsgelement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            stsmsgelement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stslst.Add(stsmsgelement);

            StatusMessageElement stsmsgelement1 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.RP_MODE,7);
            stsmsgelement1.strReceivedExpData = "Tester sent RP/7 data packet.";
            stsmsgelement1.strNotreceivedExpData = "Tester yet to send RP/7 data packet, please adjust the coil!";
            stslst.Add(stsmsgelement1);

            return new StatusMessage(stslst, 2);
        }

    }
}
