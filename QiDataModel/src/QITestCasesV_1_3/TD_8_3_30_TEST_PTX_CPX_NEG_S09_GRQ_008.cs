/*
 * Runs a negative test in which the tester sends a General Request for a proprietary packet the
 * BSUT does not support, then checks the BSUT's reply. ExecuteTestcase picks the unsupported
 * packet and fails the case early if none is available or its transmitter byte is 0x00. Otherwise
 * it starts the 1.3 sequence with the GRQ configuration bytes plus that byte, guides coil
 * adjustment, waits up to two minutes, and stores the captured messages. In automatic mode,
 * ValidateTest looks for a GRQ carrying that byte that qualifies through an RPR lookup, then
 * expects an RPR response to it.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_008 : QITestCases.iTestCase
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
        /// PropRsvd13 is both the starting value and the "nothing found" marker. ExecuteTestcase
        /// must set this field before ValidateTest and AddStatusMsgs can use the chosen packet.
        /// </summary>
        private MsgType unSupportedProp = MsgType.PropRsvd13;
        public TD_8_3_30_TEST_PTX_CPX_NEG_S09_GRQ_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            var result = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Must run before AddStatusMsgs is called further down, because the status element
                // watches for this packet type.
                unSupportedProp = ObjComm.objhelper.getUnsupportedPropPacket(QIHelper.supportedProps);
                if (unSupportedProp != MsgType.PropRsvd13)
                {
                    List<byte> configData = new List<byte>();
                    // The GRQ configuration bytes come from the enum decode, and the transmitter
                    // byte of the chosen packet is appended as the last byte.
                    configData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.GRQ);
                    // A transmitter byte of 0x00 is treated as "no packet available", and the case
                    // fails the same way as when no unsupported packet is found.
                    if (ObjComm.objhelper.getTransmitterPropByte(unSupportedProp) != 0x00)
                    {
                        configData.Add(ObjComm.objhelper.getTransmitterPropByte(unSupportedProp));
                        ObjComm.StartTestCase_V_1_3(30, CoilType.LOAD_EPP_FAR, SectionID.QI_1_3, false, true, configData, false, -1, true);

                        ObjComm.Pol_UserInteractions(TestAction.MonitorLoad, CoilType.LOAD_NEAR);
                        //add 500ms delay before magnet 1 to adjust the beacon signal level
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions(TestAction.AdjustCoil, CoilType.LOAD_EPP_FAR);
                        // Waits up to the two-minute timing parameter, which is shorter than the
                        // power-transfer test's ten minutes.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.LOAD_EPP_FAR));
                    }
                    else
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.VerificationFailed);
                        testCase.TestResultObject.UpdateTestDesc("BSUT Supports all Proprietary Packets");
                        // The shared Stop_Service at the end is bypassed by this early return, so
                        // the service is stopped here.
                        ObjComm.Stop_Service(testCase.TestId);
                        return false;
                    }
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.VerificationFailed);
                    testCase.TestResultObject.UpdateTestDesc("BSUT Supports all Proprietary Packets");
                    ObjComm.Stop_Service(testCase.TestId);
                    return false;
                }               
            }
            ObjComm.Stop_Service(testCase.TestId);
            return result;
        }
        public bool ValidateTest()
        {
            var result = false;
            if (!ModuleHelper.IsManualMode)
            {
                // A VerificationFailed set by ExecuteTestcase's early exits skips validation,
                // which keeps its "supports all" description.
                if (testCase.TestResultObject.TestResult != TestResult.VerificationFailed)
                {
                    if (qIvalidationhelpers.Count > 0)
                    {
                        // The overload always returns false, so this method returns false in every
                        // path.
                        result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
                    else
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.VerificationFailed);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
            }
            return result;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            var result = false;
            try
            {
                QITestResult verifyTest = new QITestResult("TD_8_3_30 : Verify GRQ/Prop packet", 1);
                QITestResult verifyCommpletionRespTest = new QITestResult("TD_8_3_30 : Verify Response of GRQ/Prop packet", 2);
                QIMsg grq_PropMessage = null;
                // Matches GRQs on the first element's ParamValue. A GRQ with no elements makes the
                // indexer throw, which the catch logs.
                var grqPropMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.GeneralRequest && x.iMsgElements[0].ParamValue == ObjComm.objhelper.getTransmitterPropByte(unSupportedProp));
                foreach (var grqmsg in grqPropMsgs)
                {
                    var msg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs,false, MsgType.RPR, MsgCategory.AckNack, 0, grqmsg.iMsgInd);
                    if (msg?.msgType == MsgType.RPR)
                    {
                        var rprmsg = ObjComm.objhelper.GetQIdecodedElement((msg as QIMsg).iMsgElements, MsgDecodedEnum.RequestedMessage);
                        // A null decoded element compares false. The loop keeps the first
                        // qualifying GRQ in capture order.
                        if (rprmsg?.DecodedVal == 0x02)
                        {
                            grq_PropMessage = grqmsg;
                            break;
                        }
                    }
                }

                if (grq_PropMessage != null)
                {
                    verifyTest.UpdateTestResult(TestResult.PASS);
                    verifyTest.UpdateTestDesc("Tester sent GRQ/Prop data packet at " + ModuleHelper.FormatTime(grq_PropMessage.dStartTime, Units._Second));

                    // Repeats the same RPR lookup that the loop used, and picks the description
                    // from its result.
                    var prevmsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs,false, MsgType.RPR, MsgCategory.AckNack, 0, grq_PropMessage.iMsgInd);

                    if (prevmsg.msgType == MsgType.RPR) verifyTest.UpdateTestDesc("GRQ/Prop data packet is sent next immediate to SRQ/rpr packet");
                    else verifyTest.UpdateTestDesc("GRQ/Prop data packet is not sent next immediate to SRQ/rpr packet");
                    ModuleHelper.Map_TestResult_Index_Timing(verifyTest, grq_PropMessage.GlobalPktIndex, grq_PropMessage.dStartTime, grq_PropMessage.dStopTime);
                    qITest.AddTest(verifyTest);
                    if (grq_PropMessage != null)
                    {
                        // The response to the GRQ is looked up by the SAID element.
                        var srq_rprResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, grq_PropMessage, MsgDecodedEnum.SAID);

                        if (srq_rprResponse != null)
                        {
                            //[Issue Description] -> For GRQ/prop pkt BSUT should send RPR(0xFF - SAID INVALID) response (Till QI 1.3).
                            //[Comments] -In the NEG cases, even though this validation gets failed, understand it as a BSUT issue as the app understanding is GRQ/prop cmd not supported until QI1.3. 

                            if ((int)srq_rprResponse.msgType == (int)MsgType.RPR) verifyCommpletionRespTest.UpdateTestResult(TestResult.PASS);
                            else verifyCommpletionRespTest.UpdateTestResult(TestResult.FAIL);
                            // PASS only when the response is an RPR; any other type is FAIL. In
                            // both cases the description records the actual type.
                            verifyCommpletionRespTest.UpdateTestDesc("Response for GRQ/Prop packet is " + srq_rprResponse.msgType);

                            ModuleHelper.Map_TestResult_Index_Timing(verifyCommpletionRespTest, srq_rprResponse.GlobalPktIndex, srq_rprResponse.dStartTime, srq_rprResponse.dStopTime);
                        }
                        else
                        {
                            verifyCommpletionRespTest.UpdateTestResult(TestResult.VerificationFailed);
                            verifyCommpletionRespTest.UpdateTestDesc("No response was generated for GRQ/Prop packet");
                        }
                    }
                    else
                    {
                        verifyCommpletionRespTest.UpdateTestDesc("Tester unable to send GRQ/Prop packet ,Verify the setup and rerun");
                        verifyCommpletionRespTest.UpdateTestResult(TestResult.VerificationFailed);
                    }

                    qITest.AddTest(verifyCommpletionRespTest);
                }
                else
                {
                    // No GRQ both carried the transmitter byte and passed the RPR check, so the
                    // response check is never added.
                    verifyTest.UpdateTestDesc("Tester unable to send GRQ/Prop data packet next immediate to SRQ/rpr packet, Verfy the setup and rerun.");
                    verifyTest.UpdateTestResult(TestResult.VerificationFailed);
                    qITest.AddTest(verifyTest);
                }
            }
            catch (Exception e)
            {
                // Logs with TestCaseEnum rather than TestId. Sub-results added before the
                // exception remain on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + e);
            }
            return result;
        }

        /// <summary>
        /// The element tracks unSupportedProp, so both operator texts name the packet that was
        /// chosen in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement stsmsg = new StatusMessageElement(unSupportedProp, false, 1, MsgDecodedEnum.SAID);
            stsmsg.strReceivedExpData = "Tester sent " + unSupportedProp.ToString() + " data packet.";
            stsmsg.strNotreceivedExpData = "Tester yet to send " + unSupportedProp.ToString() + " data packet, please adjust the coil!";
            status.Add(stsmsg);
            StatusMessage msg = new StatusMessage(status, 1);
            return msg;
        }
    }
}
