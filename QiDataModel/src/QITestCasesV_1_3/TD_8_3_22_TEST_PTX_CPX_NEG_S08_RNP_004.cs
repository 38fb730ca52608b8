/*
 * Makes the tester send one randomly chosen reserved packet type from section 9 on the NOM_A coil,
 * and then judges the device's reaction to it. ExecuteTestcase stores the chosen type in reserved,
 * sends it in the payload, runs placement and removal, and saves the captured messages. Both
 * ValidateTest overloads and AddStatusMsgs rely on that field and that capture, so ExecuteTestcase
 * must run first. The result is one or two subtests: whether the packet came after a SHORT_RPT
 * with the expected power class, and which reply followed it.
 */
using AppFrameWork;
using TeldeVio;
using Newtonsoft.Json;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_004 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one packet type; First() on it throws until then.
        /// </summary>
        List<MsgType> reserved = new List<MsgType>();

        public TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // An empty list lets ValidateTest tell when no capture was stored.
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool returnValue = false;
            // The service is started and stopped around the run whether or not the test is
            // selected.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                reserved = ObjComm.objhelper.getRandomReservedPacket(1);
                List<byte> payload = new List<byte>();
                payload.Add((byte)reserved.First());
                // The payload is the reserved type byte followed by whatever UpdatePayload returns
                // for it.
                payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)reserved.First()));
                ObjComm.StartTestCase_V_1_3((byte)NegativeTestPktID.PTx_CPx_RNP_NEG_S08_NP, CoilType.NOM_A, SectionID.SECTION_9, false, true, payload);
                // Placement, removal and capture all use NOM_A.
                ObjComm.Pol_UserInteractions(TestAction.DevicePresent, CoilType.NOM_A);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.DeviceRemove, CoilType.NOM_A);
                // Waits until the expected reserved packet described by AddStatusMsgs is seen,
                // using the one-minute timing parameter; reserved must already be set for that
                // call.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only this first helper is graded later, by index 0 in ValidateTest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NOM_A));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return returnValue;
        }
        public bool ValidateTest()
        {
            bool returnValue = false;
            // Manual mode skips grading entirely and returns false.
            if (!IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    returnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes back the overall result that the subtests produced on the same
                    // object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }

                else
                {
                    // No stored capture, as when the test was not selected, gives NA with a rerun
                    // hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns false on every path; the outcome is carried by the subtests added to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool returnValue = false;
            try
            {
                QITestResult QI_Res1 = new QITestResult("TD_8_3_22 : Verify Reserved packet", (int)SubtestEnum.one);
                QITestResult QI_Res2 = new QITestResult("TD_8_3_22 : Verify Response of Reserved packet", (int)SubtestEnum.two);

                QIMsg SrqtMsg = null;

                // The search keeps the first reserved packet whose preceding
                // EXTERNAL_POWER_AVAILABLE SHORT_RPT reports class NOT_GREATER_THAN_1_TO_6W. For
                // example, with candidates at indices 3 and 9, where only the SHORT_RPT before 9
                // has that class, the packet at 9 is used.
                List<QIMsg> msgList = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == reserved.First());

                foreach (QIMsg msg in msgList)
                {
                    QIMsg prevMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SHORT_RPT, MsgCategory.EXTERNAL_POWER_AVAILABLE, 0, msg.iMsgInd);
                    if (prevMsg.msgType == MsgType.SHORT_RPT)
                    {
                        QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(prevMsg.iMsgElements, MsgDecodedEnum.receivedPowerClass);
                        // With a missing element, the null-conditional gives null, which does not
                        // equal the class value, so the loop moves on.
                        if (ele?.DecodedVal == (int)ReceivedPwrClassBitField2_0.NOT_GREATER_THAN_1_TO_6W)
                        {
                            SrqtMsg = msg;
                            break;
                        }
                    }
                }

                if (SrqtMsg != null)
                {
                    QI_Res1.UpdateTestResult(TestResult.PASS);
                    QI_Res1.UpdateTestDesc("Tester sent Reserved data packet at " + FormatTime(SrqtMsg.dStartTime, Units.MS), -1);

                    // The description text follows the type of this second lookup before the same
                    // packet.
                    QIMsg prevMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SHORT_RPT, MsgCategory.EXTERNAL_POWER_AVAILABLE, 0, SrqtMsg.iMsgInd);

                    if (prevMsg.msgType == MsgType.SHORT_RPT)
                        QI_Res1.UpdateTestDesc("Reserved data packet is sent next immediate to SRQ/rpr packet", -1);
                    else QI_Res1.UpdateTestDesc("Reserved data packet is not sent next immediate to SRQ/rpr packet", -1);
                    // Ties the subtest to the packet's global index and timing in the capture.
                    ModuleHelper.Map_TestResult_Index_Timing(QI_Res1, SrqtMsg.GlobalPktIndex, SrqtMsg.dStartTime, SrqtMsg.dStopTime);
                    qITest.AddTest(QI_Res1);

                    // A null result means no reply was found, and subtest two is set to NA instead
                    // of being graded.
                    QIMsg Resp11 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SrqtMsg, MsgDecodedEnum.PayloadTransmitted);
                    if (Resp11 != null)
                    {
                        // ND is the only passing reply; the three listed alert types give a
                        // warning; anything else fails.
                        if (Resp11.msgType == MsgType.ND)//65513
                            QI_Res2.UpdateTestResult(TestResult.PASS);
                        else if (Resp11.msgType == MsgType.SILENT || Resp11.msgType == MsgType.PRU_ALERT || Resp11.msgType == MsgType.WPT_MALFUNCTION)
                            QI_Res2.UpdateTestResult(TestResult.WARNING);
                        else QI_Res2.UpdateTestResult(TestResult.FAIL);
                        QI_Res2.UpdateTestDesc("Response for Reserved packet is " + Resp11.msgType, -1);
                        ModuleHelper.Map_TestResult_Index_Timing(QI_Res2, Resp11.GlobalPktIndex, Resp11.dStartTime, Resp11.dStopTime);
                    }
                    else
                    {
                        QI_Res2.UpdateTestResult(TestResult.NA);
                        QI_Res2.UpdateTestDesc("No response was generated for Reserved packet, verify the setup and rerun", -1);
                    }
                    qITest.AddTest(QI_Res2);


                }
                else
                {
                    // When no packet qualifies, subtest one alone is added as NA, and no response
                    // subtest appears.
                    QI_Res1.UpdateTestDesc("Could not find send Reserved data packet next immediate to SRQ/rpr packet", -1);
                    QI_Res1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(QI_Res1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged with the test id; any subtest added before the throw
                // remains on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns one expected-data entry for the chosen reserved type in category
        /// EXTERNAL_POWER_AVAILABLE, keyed on PayloadTransmitted, with operator texts for sent and
        /// not sent. Needs reserved to be filled.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgEle = new List<StatusMessageElement>();

            StatusMessageElement ele = new StatusMessageElement(reserved.First(), false, (int)MsgCategory.EXTERNAL_POWER_AVAILABLE, MsgDecodedEnum.PayloadTransmitted);
            ele.strReceivedExpData = string.Format("Tester sent {0} data packet.", (MsgType)reserved.First());
            ele.strNotreceivedExpData = string.Format("Tester yet to send {0} data packet, please adjust the coil!", (MsgType)reserved.First());
            lstStatusMsgEle.Add(ele);
            return new StatusMessage(lstStatusMsgEle, (int)StatusMessageMode.EXPECTED_DATA_ONLY);
        }
    }
}
