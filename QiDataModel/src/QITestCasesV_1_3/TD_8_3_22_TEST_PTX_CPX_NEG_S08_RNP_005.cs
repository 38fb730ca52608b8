/*
 * Runs one negotiation-phase test on the HCP coil. The test sends a single packet whose type is
 * picked at random from what getUnsupportedPropPacketList returns for QIHelper.supportedProps,
 * then grades the capture. ExecuteTestcase picks the type into RandomProp, builds and sends the
 * packet, drives ping and remove, and stores the capture as the first QIvalidationhelper.
 * AddStatusMsgs reads RandomProp to build the live prompt. ValidateTest() passes the stored
 * capture to ValidateTest(qITest, helper), which looks for the packet after an SRQ_rpr with
 * request value 2 and grades the reply. RandomProp must be filled by ExecuteTestcase before the
 * other methods read it.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_005 : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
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
        /// <summary>
        /// Holds the types returned for QIHelper.supportedProps. If the list is empty, the run ends
        /// with TEST_ERROR and nothing is sent.
        /// </summary>
        List<byte> unSupportedProp = new List<byte>();
        /// <summary>
        /// Holds the single type picked in ExecuteTestcase. ValidateTest and AddStatusMsgs read its
        /// first byte, so both depend on ExecuteTestcase having filled it; on an empty list First()
        /// throws InvalidOperationException.
        /// </summary>
        List<byte> RandomProp = new List<byte>();
        /// <summary>
        /// Takes the shared tester object from GetTesterCommCfgObject and starts an empty capture
        /// list that ExecuteTestcase appends to.
        /// </summary>
        public TD_8_3_22_TEST_PTX_CPX_NEG_S08_RNP_005()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bIsPassed = false;
            ObjComm.Start_Service(testCase.TestId);
            // An unselected case only starts and stops the service, so no capture is stored and
            // ValidateTest() reports TEST_ERROR.
            if (testCase.TestResultObject.m_IsSelected)
            {
                unSupportedProp = ObjComm.objhelper.getUnsupportedPropPacketList(QIHelper.supportedProps);
                if (unSupportedProp.Count > 0)
                {
                    // Asks for one random entry; only its first byte is used from here on.
                    RandomProp = ObjComm.objhelper.getrandomFromListOfBytes(1, unSupportedProp);
                    List<byte> arbitraryRNPpacket = new List<byte>();
                    // The packet is the type byte followed by the bytes UpdatePayload returns for
                    // that same type.
                    arbitraryRNPpacket.Add(RandomProp.First());
                    arbitraryRNPpacket.AddRange(ObjComm.objhelper.UpdatePayload(RandomProp.First()));
                    // Passes test number 22 and the built packet to the tester for the negotiation
                    // section on the HCP coil.
                    ObjComm.StartTestCase_V_1_3(22, CoilType.HCP_Coil,
                        SectionID.Negotiation, false,
                        true, arbitraryRNPpacket,
                        false, -1, true);
                    // Ping, then WaitFor(500), then remove run in this order before the code waits
                    // for the capture.
                    ObjComm.Pol_UserInteractions(TestAction.UserAction_Ping, CoilType.HCP_Coil, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.UserAction_Remove, CoilType.HCP_Coil, true);
                    // AddStatusMsgs is evaluated here, after RandomProp is set, so the prompt
                    // names the chosen type.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The capture is stored as the first helper, which ValidateTest() reads at
                    // index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                }
                else
                {
                    // With no candidate type the case ends as TEST_ERROR, and ValidateTest() later
                    // skips grading because of that result.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                    testCase.TestResultObject.UpdateTestDesc("BSUT Supports all Proprietary Packets", -1);
                }
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bIsPassed;
        }
        public bool ValidateTest()
        {
            bool bIsPassed = false;
            if (!ModuleHelper.IsManualMode)
            {
                #region Validation
                // A TEST_ERROR set by ExecuteTestcase keeps its description instead of being
                // overwritten here.
                if (testCase.TestResultObject.TestResult != TestResult.TEST_ERROR)
                {
                    if (qIvalidationhelpers.Count > 0)
                    {
                        bIsPassed = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        // Runs after the detailed check has added its rows, re-applying the case's
                        // own result.
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
                    else
                    {
                        // Reached when a selected case stored no capture, and also when the case
                        // was not selected.
                        testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
                #endregion Validation
            }
            return bIsPassed;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bIsPassed = false;
            try
            {
                #region Logic
                QITestResult qITestPkt = new QITestResult("TD_8_3_22 : Verify Proprietary packet", 1);
                QITestResult qITestResPkt = new QITestResult("TD_8_3_22 : Verify Response of Proprietary packet", 2);

                QIMsg qiCaliBrationMsg = null;
                // Keeps, in capture order, the messages whose type value equals the chosen byte.
                List<QIMsg> propMsgs = qIvalidationhelper.qIMsgs.FindAll(x => (int)x.msgType == RandomProp.First());

                // Picks the first of these whose preceding SRQ_rpr has Byte_4 request value 2.
                // Example: a chosen-type packet right after an SRQ_rpr with value 2 is picked,
                // while one after an SRQ_rpr with value 1 is skipped.
                foreach (QIMsg plumsg in propMsgs)
                {
                    QIMsg prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SRQ_rpr, MsgCategory.Null, 0, plumsg.iMsgInd);
                    if (prevmsg.msgType == MsgType.SRQ_rpr)
                    {
                        QIMsgElement reqFieldVal = ObjComm.objhelper.GetQIdecodedElement(prevmsg.iMsgElements, MsgDecodedEnum.Byte_4_Request_Field_Value);
                        if (reqFieldVal != null && reqFieldVal.DecodedVal == 2)
                        {
                            qiCaliBrationMsg = plumsg;
                            break;
                        }
                    }
                }
                if (qiCaliBrationMsg != null)
                {
                    qITestPkt.UpdateTestResult(TestResult.PASS);
                    qITestPkt.UpdateTestDesc("Tester sent Proprietary data packet at " + ModuleHelper.FormatTime(qiCaliBrationMsg.dStartTime, Units.MILLI_SEC));
                    // Repeats the lookup used during selection, here only to word the description.
                    QIMsg prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SRQ_rpr, MsgCategory.Null, 0, qiCaliBrationMsg.iMsgInd);
                    if (prevmsg.msgType == MsgType.SRQ_rpr)
                        qITestPkt.UpdateTestDesc("Proprietary data packet is sent next immediate to SRQ/rpr packet");
                    else
                        qITestPkt.UpdateTestDesc("Proprietary data packet is not sent next immediate to SRQ/rpr packet");
                    ModuleHelper.Map_TestResult_Index_Timing(qITestPkt, qiCaliBrationMsg.GlobalPktIndex, qiCaliBrationMsg.dStartTime, qiCaliBrationMsg.dStopTime);
                    qITest.AddTest(qITestPkt);
                    if (qiCaliBrationMsg != null)
                    {
                        // Finds the reply by Byte_3_Request_Field_Value. NAK passes; ACK,
                        // ACK_Complete or EPP_ATN fail; any other type is TEST_ERROR.
                        QIMsg qiCaliBResMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qiCaliBrationMsg, MsgDecodedEnum.Byte_3_Request_Field_Value);
                        if (qiCaliBResMsg != null)
                        {
                            if (qiCaliBResMsg.msgType == MsgType.NAK)
                                qITestResPkt.UpdateTestResult(TestResult.PASS);
                            else if (qiCaliBResMsg.msgType == MsgType.ACK || qiCaliBResMsg.msgType == MsgType.ACK_Complete || qiCaliBResMsg.msgType == MsgType.EPP_ATN)
                                qITestResPkt.UpdateTestResult(TestResult.FAIL);
                            else
                                qITestResPkt.UpdateTestResult(TestResult.TEST_ERROR);

                            qITestResPkt.UpdateTestDesc("Response for Proprietary packet is " + qiCaliBResMsg.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResPkt, qiCaliBResMsg.GlobalPktIndex, qiCaliBResMsg.dStartTime, qiCaliBResMsg.dStopTime);
                            
                        }
                        else
                        {
                            qITestResPkt.UpdateTestResult(TestResult.TEST_ERROR);
                            qITestResPkt.UpdateTestDesc("No response was generated for Proprietary packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qITestResPkt.UpdateTestDesc("Tester unable to send Proprietary packet ,Verify the setup and rerun");
                        qITestResPkt.UpdateTestResult(TestResult.TEST_ERROR);
                    }
                    qITest.AddTest(qITestResPkt);
                }
                else
                {
                    // When no matching packet is found, only the first row is reported and the
                    // response row is never added.
                    qITestPkt.UpdateTestDesc("Could not find Proprietary data packet next immediate to SRQ/rpr packet");
                    qITestPkt.UpdateTestResult(TestResult.TEST_ERROR);
                    qITest.AddTest(qITestPkt);
                }
                #endregion Logic
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id, for example First() on an empty
                // RandomProp. Rows not yet added to qITest are lost, and the method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ShowInMessageBox, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bIsPassed;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();

            // Casting the byte to MsgType prints the member name when the enum defines one, and
            // the number otherwise.
            StatusMessageElement statusMsg = new StatusMessageElement((MsgType)RandomProp.First(),
                                                                      false,
                                                                      1,
                                                                      MsgDecodedEnum.Byte_4_Request_Field_Value);
            statusMsg.strReceivedExpData = $"Tester sent {(MsgType)RandomProp.First()} data packet.";
            statusMsg.strNotreceivedExpData = $"Tester yet to send {(MsgType)RandomProp.First()} data packet, please adjust the coil!";
            statusMsgElements.Add(statusMsg);
            return (new StatusMessage(statusMsgElements, 1));
        }
    }
}
