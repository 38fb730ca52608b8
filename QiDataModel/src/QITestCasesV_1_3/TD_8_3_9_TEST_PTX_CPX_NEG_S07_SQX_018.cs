/*
 * Runs a negative test in which the tester sends an SRQ/Prop packet whose request field is 0xF9,
 * then checks what the device returns. ExecuteTestcase brackets its work with Start_Service and
 * Stop_Service and builds the request from the encoded SRQ bytes, 0xF9 and a random byte. It then
 * moves the coil from the simulator to BPP, waits for capture and stores the messages in a
 * QIvalidationhelper. ValidateTest depends on that stored helper and uses only the first one. It
 * selects the earliest 0xF9 SRQ/Prop packet preceded by a CFG/EP packet, then grades the response
 * to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;
using QiDataModel.QITestCasesV_1_3;
using QiDataModel;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_018 : iTestCase
    {
        #region Properties

        /// <summary>
        /// Provides the TestId for service control and logging, and the TestResultObject for
        /// selection and verdicts; it must be set before either test method runs.
        /// </summary>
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
        /// <summary>
        /// ExecuteTestcase appends to this list and ValidateTest reads from it; when it is empty,
        /// the test is marked for review.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion Properties

        #region Variabls

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion Variabls

        #region Constructor

        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_018()
        {
            // The communication object used for service control, request building, coil switching
            // and capture throughout this class.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // An empty list rather than null, so a run that captured nothing is seen as Count 0.
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion Constructor

        #region Methods
        /// <summary>
        /// This function executes the test case
        /// </summary>
        /// <returns>Returns true on succeas,false otherwise</returns>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Paired with the Stop_Service call at the end; both run even when the test is not
            // selected.
            ObjComm.Start_Service((testCase.TestId).ToString(), null, false, 95);
            // Unselected tests skip sending and capture, leaving the helper list unchanged.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> enumData = new List<byte>();
                // Begins with the encoded SRQ bytes; if the random byte is 0x3C, the two bytes
                // appended next end the request with F9 3C.
                enumData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                //Request field followed by a random data byte
                enumData.Add((byte)0xF9);
                enumData.Add(ObjComm.objhelper.getrandomData(1)[0]);

                //Enabling 95mW to start the charging 
                ObjComm.StartTestCase_V_1_3(9, CoilType.BPP, (SectionID)9, false, true, enumData);
                // Switches to the simulator, pauses, then switches to BPP, so capture happens with
                // BPP selected.
                ObjComm.Pol_UserInteractions(TestAction.DontCareCoilAction, CoilType.Simulator, true, true);
                ObjComm.WaitFor(500);

                //Change it to CPP to get proper responses from DUT.
                ObjComm.Pol_UserInteractions(TestAction.DontCareSimulatorAction, CoilType.BPP, true, true);

                //Wait upto 1 minutes to capture the messages
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Saves the captured messages, tagged with no compliance subtest and the BPP coil,
                // as the helper that ValidateTest grades at index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BPP));
            }
            ObjComm.Stop_Service((testCase.TestId).ToString(), null, false);
            return bRetVal;
        }
        /// <summary>
        ///This Function Verify the Test Case
        /// </summary>
        /// <returns>Returns true on succeas,false otherwise</returns>  
        public bool ValidateTest()
        {
            bool retVal = false;

            // No grading happens in manual mode; the stored result is left alone, and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Grades only the first stored helper and attaches the subtests to the test's
                    // own result object.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when no helper exists, for example because the test was not selected
                    // when executed.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Review);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retVal;
        }
        /// <summary>
        /// Builds two subtests in qITest: subtest 1 for the 0xF9 SRQ/Prop packet and the CFG/EP
        /// packet before it, and subtest 2 for the device's response.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                QITestResult qITest2 = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult qITest3 = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);
                QIMsg srqMsg = null;
                //Filtering the SRQ/prop packets
                List<QIMsg> srqmsg = qIvalidationhelper.qIMsgs.FindAll(p => p.msgType == MsgType.SRQPropPkt);

                // Iterates in capture order, so the first qualifying packet wins.
                foreach (QIMsg item in srqmsg)
                {
                    QIMsgElement reqval = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.SRQPROPDesValue);
                    if (reqval.DecodedVal == (byte)0xF9)
                    {
                        // The packet is accepted only if searching back from its index returns a
                        // CFG/EP message; otherwise the loop continues to later packets.
                        var prvValidMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFGEPMSG, MsgCategory.Packet, 0, item.iMsgInd);
                        if (prvValidMsg != null && prvValidMsg.msgType == MsgType.CFGEPMSG)
                        {
                            srqMsg = item;
                            break;
                        }
                    }
                }
                if (srqMsg != null)
                {
                    // Re-reads the request field to show it in hex, together with the packet's
                    // start time.
                    QIMsgElement reqval = ObjComm.objhelper.GetQIdecodedElement(srqMsg.iMsgElements, MsgDecodedEnum.SRQPROPDesValue);
                    if (reqval.DecodedVal == (byte)0xF9)
                    {
                        qITest2.UpdateTestResult(TestResult.PASS);
                        qITest2.UpdateTestDesc("Tester sent SRQ/prop data packet with request field as 0x" + reqval.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(srqMsg.dStartTime));
                    }
                    else
					{
                        qITest2.UpdateTestResult(TestResult.Review);
                        qITest2.UpdateTestDesc("Tester unable to send SRQ/prop data packet");
                    }
                    // Associates subtest 1 with the SRQ packet's global index and its start and
                    // stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(qITest2, srqMsg.GlobalPktIndex, srqMsg.dStartTime, srqMsg.dStopTime);
                    //Verifying Previouse packet is  CFG/EP
                    var prvValidMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFGEPMSG, MsgCategory.Packet, 0, srqMsg.iMsgInd);
                    if (prvValidMsg.msgType == MsgType.CFGEPMSG)
                        qITest2.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else
                        qITest2.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");

                    // Subtest 1 is recorded before the response step, so it remains even if that
                    // step throws.
                    qITest.AddTest(qITest2);

                    //Verifing DUT response for SRQ
                    if (srqMsg != null)
                    {
                        // Gets the message that the helper pairs with this SRQ as its response,
                        // keyed on the SELECTCHARGINGSERVICES element.
                        QIMsg Msg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srqMsg, MsgDecodedEnum.SELECTCHARGINGSERVICES);
                        if (Msg != null)
                        {
                            //UnSupported Request, Request Failed
                            if (Msg.msgType == MsgType.RESUNSUPP)
                                qITest3.UpdateTestResult(TestResult.PASS);
                            //Invalid and ignored
                            else if (Msg.msgType == MsgType.INV || Msg.msgType == MsgType.NR || Msg.msgType == MsgType.RESSERVICE)
                                qITest3.UpdateTestResult(TestResult.FAIL);
                            else
                                qITest3.UpdateTestResult(TestResult.Review);

                            qITest3.UpdateTestDesc("Response for SRQ/prop packet is " + Msg.msgType.ToString());
                            // Subtest 2 is tied to the response packet's index and timing.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest3, Msg.GlobalPktIndex, Msg.dStartTime, Msg.dStopTime);
                        }
                        else
                        {
                            // A missing response leads to Review, not FAIL.
                            qITest3.UpdateTestResult(TestResult.Review);
                            qITest3.UpdateTestDesc("No response was generated for SRQ/prop packet, verify the setup and rerun");
                        }
                    }
                    else
                    {
                        qITest3.UpdateTestDesc("Tester unable to send SRQ/prop packet ,Verify the setup and rerun");
                        qITest3.UpdateTestResult(TestResult.Review);
                    }
                    qITest.AddTest(qITest3);
                }
                else
                {
                    // If no packet qualified, subtest 1 alone is recorded, as Review, and no
                    // response is checked.
                    qITest2.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    qITest2.UpdateTestResult(TestResult.Review);
                    qITest.AddTest(qITest2);
                }

            }
            catch (Exception ex)
            {
                // Logs the exception with the test id; earlier subtests stay in qITest, and the
                // method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "  --> ValidateTest()" + ex);
            }
            return retVal;
        }
        /// <summary>
        /// Adding status message for this test
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the status prompt used by waitforvalidMsgs, with one element that waits for
            // an SRQ/Prop packet.
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement statusmsg = new StatusMessageElement(MsgType.SRQPropPkt, false, 1, MsgDecodedEnum.SRQPROPPkt);
            // Displayed once the packet is received; the not-received text asks the operator to
            // adjust the coil.
            statusmsg.strReceivedExpData = "Tester sent SRQ/Prop data packet.";
            statusmsg.strNotreceivedExpData = "Tester yet to send SRQ/Prop data packet, please adjust the coil!";
            statusMsgElements.Add(statusmsg);

            StatusMessage sMsg = new StatusMessage(statusMsgElements, 1);
            return sMsg;
        }

        #endregion Methods
    }
}
