/*
 * Runs a negative test in which the tester, started on section 9, sends one proprietary packet
 * type that the device under test does not support, then grades the device's reply.
 * ExecuteTestcase asks for the unsupported types and picks one at random into RandomProp. When
 * there is none, it marks the test NA and captures nothing, and ValidateTest then leaves that
 * result alone. Otherwise it sends the payload, runs placement and removal, and stores the
 * capture. The capture and RandomProp are then read by the grading overload and AddStatusMsgs.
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
    class TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_006 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Proprietary packet bytes that getUnsupportedPropPacketList returns when given
        /// QIHelper.supportedProps.
        /// </summary>
        List<byte> unSupportedProp = new List<byte>();
        /// <summary>
        /// The single byte picked from unSupportedProp; ValidateTest and AddStatusMsgs read its
        /// first entry, and First() throws while it is empty.
        /// </summary>
        List<byte> RandomProp = new List<byte>();

        public TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_006()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty so ValidateTest can detect that no capture was stored.
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool returnValue = false;
            // The service runs around the test whether it is selected or not.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                unSupportedProp = ObjComm.objhelper.getUnsupportedPropPacketList(QIHelper.supportedProps);
                // An empty list means there is no unsupported type to send, so nothing is sent or
                // captured.
                if (unSupportedProp.Count > 0)
                {
                    // Picks one entry at random from the unsupported list.
                    RandomProp = ObjComm.objhelper.getrandomFromListOfBytes(1, unSupportedProp);

                    List<byte> payload = new List<byte>();
                    payload.Add(RandomProp.First());
                    // Payload layout: the chosen proprietary byte first, then the bytes
                    // UpdatePayload returns for it.
                    payload.AddRange(ObjComm.objhelper.UpdatePayload(RandomProp.First()));
                    ObjComm.StartTestCase_V_1_3((byte)NegativeTestPktID.PTx_CPx_RNP_NEG_S08_NP, CoilType.NOM_A, SectionID.SECTION_9, false, true,payload);
                    ObjComm.Pol_UserInteractions(TestAction.DevicePresent, CoilType.MIN_A);

                    ObjComm.WaitFor(500);

                    ObjComm.Pol_UserInteractions(TestAction.DeviceRemove, CoilType.NOM_A);
                    // Waits on the status message from AddStatusMsgs, which names the chosen
                    // proprietary packet, using the one-minute timing parameter.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // The whole capture becomes one helper tagged NONE and NOM_A; only index 0 is
                    // graded later.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NOM_A));
                }

                else
                {
                    // This NA is what ValidateTest checks before grading, so this description is
                    // kept.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("BSUT Supports all Proprietary Packets", -1);
                }
            }
            ObjComm.Stop_Service(testCase.TestId);
            return returnValue;
        }
        public bool ValidateTest()
        {
            bool returnValue = false;
            // Manual mode returns false without touching the result.
            if (!IsManualMode)
            {
                // Skips grading when ExecuteTestcase already found no unsupported type to send.
                if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    if (qIvalidationhelpers.Count > 0)
                    {
                        returnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        // Re-applies the overall result that the subtests left on the result
                        // object.
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }

                    else
                    {
                        // A selected run with no stored capture is reported as NA with a rerun
                        // hint.
                        testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Returns false on every path; pass, warning, fail or NA is recorded in the subtests added
        /// to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool returnValue = false;
            try
            {
                QITestResult QI_Res1 = new QITestResult("TD_8_3_22 : Verify Proprietary packet", (int)SubtestEnum.one);
                QITestResult QI_Res2 = new QITestResult("TD_8_3_22 : Verify Response of Proprietary packet", (int)SubtestEnum.two);

                QIMsg SrqtMsg = null;

                // msgType is compared as an int with the chosen byte. The loop keeps the first
                // match whose preceding EXTERNAL_POWER_AVAILABLE SHORT_RPT reports class
                // NOT_GREATER_THAN_1_TO_6W. Example: given matches at indices 5 and 11, with only
                // the SHORT_RPT before 11 carrying that class, SrqtMsg is the packet at 11.
                List<QIMsg> msgList = qIvalidationhelper.qIMsgs.FindAll(x => (int)x.msgType == RandomProp.First());

                foreach (QIMsg msg in msgList)
                {
                    QIMsg prevMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SHORT_RPT, MsgCategory.EXTERNAL_POWER_AVAILABLE, 0, msg.iMsgInd);
                    if (prevMsg.msgType == MsgType.SHORT_RPT)
                    {
                        QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(prevMsg.iMsgElements, MsgDecodedEnum.receivedPowerClass);
                        // A missing power class element makes the null-conditional yield null, so
                        // the comparison fails and the candidate is skipped.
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
                    QI_Res1.UpdateTestDesc("Tester sent Proprietary data packet at " + FormatTime(SrqtMsg.dStartTime, Units.MS), -1);

                    QIMsg prevMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SHORT_RPT, MsgCategory.EXTERNAL_POWER_AVAILABLE, 0, SrqtMsg.iMsgInd);

                    if (prevMsg.msgType == MsgType.SHORT_RPT)
                        QI_Res1.UpdateTestDesc("Proprietary data packet is sent next immediate to SRQ/rpr packet", -1);
                    else QI_Res1.UpdateTestDesc("Proprietary data packet is not sent next immediate to SRQ/rpr packet", -1);
                    // Links the subtest to the packet's global index and start and stop times in
                    // the capture.
                    ModuleHelper.Map_TestResult_Index_Timing(QI_Res1, SrqtMsg.GlobalPktIndex, SrqtMsg.dStartTime, SrqtMsg.dStopTime);
                    qITest.AddTest(QI_Res1);

                    if (SrqtMsg != null)
                    {
                        // Finds the reply to the chosen packet by its PayloadTransmitted element;
                        // null gives NA for subtest two.
                        QIMsg Resp11 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SrqtMsg, MsgDecodedEnum.PayloadTransmitted);
                        if (Resp11 != null)
                        {
                            // ND passes; SILENT, PRU_ALERT and WPT_MALFUNCTION only warn; any
                            // other reply fails.
                            if (Resp11.msgType == MsgType.ND)//65513
                                QI_Res2.UpdateTestResult(TestResult.PASS);
                            else if (Resp11.msgType == MsgType.SILENT || Resp11.msgType == MsgType.PRU_ALERT || Resp11.msgType == MsgType.WPT_MALFUNCTION)
                                QI_Res2.UpdateTestResult(TestResult.WARNING);
                            else QI_Res2.UpdateTestResult(TestResult.FAIL);
                            QI_Res2.UpdateTestDesc("Response for Proprietary packet is " + Resp11.msgType, -1);
                            ModuleHelper.Map_TestResult_Index_Timing(QI_Res2, Resp11.GlobalPktIndex, Resp11.dStartTime, Resp11.dStopTime);
                        }
                        else
                        {
                            QI_Res2.UpdateTestResult(TestResult.NA);
                            QI_Res2.UpdateTestDesc("No response was generated for Proprietary packet, verify the setup and rerun", -1);
                        }
                    }
                    else
                    {
                        QI_Res2.UpdateTestDesc("Tester unable to send Proprietary packet ,Verify the setup and rerun", -1);
                        QI_Res2.UpdateTestResult(TestResult.NA);
                    }
                    qITest.AddTest(QI_Res2);

                }
                else
                {
                    // Without a qualifying packet, only subtest one is added, as NA.
                    QI_Res1.UpdateTestDesc("Could not find Proprietary data packet next immediate to SRQ/rpr packet", -1);
                    QI_Res1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(QI_Res1);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed; subtests added before it
                // stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the one expected-data entry watched by waitforvalidMsgs. The chosen byte is cast
        /// to MsgType, set in category EXTERNAL_POWER_AVAILABLE and keyed on PayloadTransmitted,
        /// with operator texts for sent and not yet sent. Needs RandomProp filled.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgEle = new List<StatusMessageElement>();

            StatusMessageElement ele = new StatusMessageElement((MsgType)RandomProp.First(), false, (int)MsgCategory.EXTERNAL_POWER_AVAILABLE, MsgDecodedEnum.PayloadTransmitted);
            ele.strReceivedExpData = string.Format("Tester sent {0} data packet.", (MsgType)RandomProp.First());
            ele.strNotreceivedExpData = string.Format("Tester yet to send {0} data packet, please adjust the coil!", (MsgType)RandomProp.First());
            lstStatusMsgEle.Add(ele);
            return new StatusMessage(lstStatusMsgEle, (int)StatusMessageMode.EXPECTED_DATA_ONLY);
        }
    }
}
