/*
 * Sends a configuration byte list through section 9 and checks that the tester sends a FOD packet
 * right after CFG/ep with the configured support value, and what response follows it.
 * ExecuteTestcase resets fodSupport, puts it into the start parameters, and waits up to the
 * one-minute limit for a FODStatus packet. It then stores the captured messages. ValidateTest
 * searches the first stored capture for the matching FOD packet, grades its content, then finds
 * and grades its response. The same fodSupport field links the value that is sent with the value
 * that is checked.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_001 : iTestCase
    {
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
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// This value is both sent to the tester and compared against the FOD Subtype during
        /// validation, so the two must stay in step.
        /// </summary>
        byte fodSupport = 0x9C;
        #region iTestCase Members

        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }
        public bool ExecuteTestcase()
        {
            bool b_RetVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The value is reset before every run, so the byte sent in templist equals the
                // value ValidateTest later compares against.
                fodSupport = 0x9C;
                List<byte> templist = new List<byte>();
                // The three bytes are forwarded in this order to StartTestCase_V_1_3, and
                // fodSupport is the last of them.
                templist.Add((byte)0x22);
                templist.Add((byte)00);
                templist.Add(fodSupport);
                ObjComm.StartTestCase_V_1_3(9, CoilType.Type1, SectionID.section9, false, true, templist);
                ObjComm.Pol_UserInteractions(TestAction.StartTimer, CoilType.Type1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopTimer, CoilType.Type1, true, true);
                // Waits until the FODStatus element from AddStatusMsgs arrives or
                // QITimingParameters._1_MinutesDelay passes, and then the captured messages are
                // stored.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Type1));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return b_RetVal;
        }

        /// <summary>
        /// In manual mode nothing is graded and false is returned. Otherwise only the first stored
        /// capture is validated.
        /// </summary>
        public bool ValidateTest()
        {
            bool b_RetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    b_RetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Information);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }

            }
            return b_RetVal;
        }
        /// <summary>
        /// Finds the first FOD packet that carries fodSupport and directly follows CFG/ep, grades
        /// its Type and Subtype, then grades the message returned as its response.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool b_RetVal = false; QITestResult r_test_mesIns, r_test_MesData;
            QIMsg fodmsg = null;
            try
            {
                r_test_mesIns = new QITestResult("TD_8_3_9 : Verify FOD packet", 1);
                r_test_MesData = new QITestResult("TD_8_3_9 : Verify the Response of FOD packet",2);
                // FindAll returns an empty list when nothing matches, so fodmsg stays null and the
                // final else branch records Information.
                List<QIMsg> fodPackets = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.FODStatus);
                foreach (QIMsg fod in fodPackets)
                {
                    QIMsgElement fodmsgelement = ObjComm.objhelper.GetQIdecodedElement(fod.iMsgElements, MsgDecodedEnum.Subtype);
                    if (fodmsgelement.DecodedVal == fodSupport)
                    {
                        // A candidate counts only if the message found before it, searched from
                        // its own index, is a CFG_EOP. The break keeps the earliest qualifying
                        // packet in capture order.
                        QIMsg ConfEOP = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_EOP, MsgCategory.RxEventInc, 0, fod.iMsgInd);
                        if (ConfEOP != null && ConfEOP.msgType == MsgType.CFG_EOP)
                        {
                            fodmsg = fod;
                            break;
                        }
                    }
                }
              
                if (fodmsg != null)
                {
                    // Packet Sent together with CFG/ep
                    ModuleHelper.Map_TestResult_Index_Timing(r_test_mesIns, fodmsg.GlobalPktIndex, fodmsg.dStartTime, fodmsg.dStopTime);
                    // The preceding message is looked up again for the chosen packet to pick the
                    // description text.
                    QIMsg ConfEOP = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_EOP, MsgCategory.RxEventInc, 0, fodmsg.iMsgInd);
                    if (ConfEOP.msgType == MsgType.CFG_EOP)
                        r_test_mesIns.UpdateTestDesc("FOD/qf is sent next immediate to CFG/ep packet", -1);
                    else
                        r_test_mesIns.UpdateTestDesc("FOD/qf is not sent next immediate to CFG/ep packet", -1);
                    
                    // status of FOD packet

                    if (fodmsg?.msgType == MsgType.FODStatus)
                    {
                        QIMsgElement fodmsgelement = ObjComm.objhelper.GetQIdecodedElement(fodmsg.iMsgElements, MsgDecodedEnum.Type);
                        QIMsgElement fodmsgelement1 = ObjComm.objhelper.GetQIdecodedElement(fodmsg.iMsgElements, MsgDecodedEnum.Subtype);
                        // PASS needs both a Type of zero and a Subtype equal to fodSupport.
                        // Anything else gives Information and reports fodSupport in hexadecimal.
                        if (fodmsgelement.DecodedVal == 0x00 && fodmsgelement1.DecodedVal == fodSupport)
                        {
                            r_test_mesIns.UpdateTestResult(TestResult.PASS);
                            r_test_mesIns.UpdateTestDesc("Tester sent FOD/qf data packet at " + ModuleHelper.FormatTime(fodmsg.dStartTime, Units.MS), -1);
                        }
                        else
                        {
                            r_test_mesIns.UpdateTestResult(TestResult.Information);
                            r_test_mesIns.UpdateTestDesc("Tester unable to send FOD/qf data packet with support data as 0x" + fodSupport.ToString("X"), -1);
                        }
                    }
                    qITest.AddTest(r_test_mesIns);
                    // The response is looked up relative to the chosen FOD packet using the Reason
                    // element. A null result records Information.
                    QIMsg responseMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, fodmsg, MsgDecodedEnum.Reason);
                    if (responseMsg != null)
                    {
                        // msgType is compared as an int. 0xFFE7 and 0xFFE8 map to PASS, 0xFFFF and
                        // 0xFFE9 map to FAIL, and any other type maps to Information.
                        if ((int)responseMsg.msgType == 0xFFE7 || (int)responseMsg.msgType == 0xFFE8)
                            r_test_MesData.UpdateTestResult(TestResult.PASS);
                        else if ((int)responseMsg.msgType == 0xFFFF || (int)responseMsg.msgType == 0xFFE9)
                            r_test_MesData.UpdateTestResult(TestResult.FAIL);
                        else
                            r_test_MesData.UpdateTestResult(TestResult.Information);
                        // The description prints the enum name of the response type, not its
                        // numeric code.
                        r_test_MesData.UpdateTestDesc("Response for FOD packet is " + responseMsg.msgType, -1);
                        ModuleHelper.Map_TestResult_Index_Timing(r_test_MesData, responseMsg.GlobalPktIndex, responseMsg.dStartTime, responseMsg.dStopTime);
                    }
                    else
                    {
                        r_test_MesData.UpdateTestResult(TestResult.Information);
                        r_test_MesData.UpdateTestDesc("No response was generated for FOD packet, verify the setup and rerun", -1);
                    }
                    qITest.AddTest(r_test_MesData);
                }
                else
                {
                    r_test_mesIns.UpdateTestDesc("Tester unable to send FOD data packet next immediate to CFG/ep, Verfy the setup and rerun.", -1);
                    r_test_mesIns.UpdateTestResult(TestResult.Information);
                    qITest.AddTest(r_test_mesIns);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test case enum name and swallowed, so the
                // sub-results already added stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MsgCategory, testCase.TestCaseEnum.ToString() + "-- > ValidateTest()" + ex);
            }
            return (b_RetVal);
        }
        /// <summary>
        /// Builds the wait condition: a single element that expects a FODStatus packet decoded by
        /// Subtype, with the prompt asking the user to adjust the coil while it is missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> objStatusMessageElementlist = new List<StatusMessageElement>();
            StatusMessageElement FODV_qf = new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.Subtype);
            FODV_qf.strReceivedExpData = "Tester sent FOD/QF data packet.";
            FODV_qf.strNotreceivedExpData = "Tester yet to send FOD/QF data packet, please adjust the coil!";
            objStatusMessageElementlist.Add(FODV_qf);

            return new StatusMessage(objStatusMessageElementlist, 1);
        }
        #endregion
    }
}
