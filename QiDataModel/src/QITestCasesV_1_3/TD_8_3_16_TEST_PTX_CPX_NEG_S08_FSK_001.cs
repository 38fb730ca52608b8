/*
 * Runs one tester test case and then judges its captured traffic. ExecuteTestcase starts the
 * service and configures the run with the SRQ bytes plus two appended values. It then prompts the
 * operator to place and remove an NCGT4 coil and waits for the status messages built by
 * AddStatusMsgs. The captured messages are stored as a validation helper. ValidateTest later reads
 * the first helper to check the negotiation phase, the SRQ/fsk packet sent right after the flagged
 * SRQ packet, and the BSUT's response to it. ExecuteTestcase must run first, because validation
 * only reads what execution stored.
 */
using System;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using System.Collections.Generic;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The comm object and the helpers list are the only state carried from ExecuteTestcase to
    /// ValidateTest; testCase must be assigned before either method runs, because both dereference
    /// it.
    /// </summary>
    class TD_8_3_16_TEST_PTX_CPX_NEG_S08_FSK_001 : iTestCase
    {
        /// <summary>
        /// Every tester action and every message lookup goes through this object, including its
        /// objhelper and its message counters.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase appends at most one helper per call, and ValidateTest reads only element
        /// 0, so helpers from any later runs are ignored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_8_3_16_TEST_PTX_CPX_NEG_S08_FSK_001()
        {
            // The setters can replace this object and the list after construction; the methods use
            // whatever is assigned when they run.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty rather than null, so ValidateTest's Count check can report a failed
            // capture instead of throwing.
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// This method will do following:
        ///             1) start service.
        ///             3) Start testcase.
        ///             5) pol user interactions.
        ///             6) wait for with time delay
        ///             7) remove coil.
        ///             8) wait for valid messages with updated message count.
        ///             9) add new validation helper with updated messages.
        ///             11) stop service.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Never assigned again, so the method returns false on every path; the outcome travels
            // through the helpers list instead.
            bool bExitFlag = false;
            // start service.
            ObjComm.Start_Service(testCase.TestId);
            // Start_Service and Stop_Service run even when the case is not selected; the list then
            // stays empty, and an automatic validation marks the case FAIL.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> m_bytes = new List<byte>();
                // Overwrites the empty list from the line above with the SRQ bytes; 3 and then 1
                // are appended to them before they are passed as the configuration.
                m_bytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ, -1);
                m_bytes.Add(3);
                m_bytes.Add(1);
                // The first argument, 16, matches the TD_8_3_16 labels that ValidateTest writes.
                ObjComm.StartTestCase_V_1_3(16, CoilType.NCGT4, SectionID.SEC_15, false, true, m_bytes);
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.NCGT4);
                // Gives the tester time to act between the place and remove prompts.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.NCGT4);
                // The waiting uses the two ordered expectations from AddStatusMsgs and the current
                // firmware update count; the snapshot below is taken only after this returns.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NCGT4));
            }
            // stop service.
            ObjComm.Stop_Service(testCase.TestId);
            // Stop_Service runs after the snapshot, so stopping does not affect the stored
            // messages.
            return bExitFlag;
        }
        /// <summary>
        /// This method will do following:
        ///     1) Check whether validation is from auto or manual mode.
        ///     2) If validation is from auto mode and no of validation helper is more than 0 then proceed.
        ///     3) check whether validation required for this testcase and validate.
        ///     4) update compliance and test result.
        ///     5) Add runtime information About setup
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bExitFlag = false;
            // In manual mode nothing is validated or written, and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Fills TestResultObject with sub-results; its bool return is always false.
                    bExitFlag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result accumulated from the added sub-results back through
                    // UpdateTestResult, so the whole case is updated from them.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bExitFlag;
        }
        //Below method will do the validation of messages
        /// <summary>
        /// This method will do following things:
        ///     1) validate wheather valid messages are transmitted or not and display the results
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never set to true; callers must read qITest for the outcome.
            bool btemp = false;
            try
            {
                // The three sub-results are added to qITest only along the branches that reach
                // them; for example, when no matching phase exists, only qIphase (FAIL) is added.
                QITestResult qIphase = new QITestResult("TD_8_3_16 : Verify Negotiation Phase", 1);        //testResult to varify negotiatio Phase
                QITestResult QIreply = new QITestResult("TD_8_3_16 : Verify inserted SRQ/FSK packet", 2); //Test result to validate whether tester sent SRQ/fsk immediately after SRQ/rpr
                QITestResult QIreplyRes = new QITestResult("TD_8_3_16 : Verify the Response of SRQ/FSK packet", 3);  //TestResult to show the response for SRQ/FSK from bsut

                //Get negotiation phase containing SRQ/fsk packet.
                QIPhaseControl objphctrl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.SRQ_Data_Data, 1, MsgDecodedEnum.FSK_Depth);
                // A null result means that no negotiation phase held an SRQ packet with an FSK
                // depth element.
                if (objphctrl != null)
                {
                    qIphase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIphase);
                    QIMsg qImsg_srq = null;
                    //Get flagged SRQ/rpr from that phase.
                    QIMsg qImsg = ObjComm.objhelper.GetExpectedQIMessage(objphctrl.qIMsgs, MsgType.SRQ_Data_Data, MsgDecodedEnum.GP_Requested, 2D);
                    if (qImsg != null)
                    {
                        // Get Immediate SRQ/fsk after SRQ/rpt
                        QIMsg Qimsg = ObjComm.objhelper.GetImmediateQImsg(objphctrl.qIMsgs, qImsg, true, MsgDecodedEnum.GP_Requested);
                        // Both a missing next packet and a next packet of another type fail here,
                        // and the description names the type or says "no packet".
                        if (Qimsg != null && Qimsg.msgType == MsgType.SRQ_Data_Data)
                        {
                            QIMsgElement qim = ObjComm.objhelper.GetQIdecodedElement(Qimsg.iMsgElements, MsgDecodedEnum.GP_Requested);
                            // A next SRQ packet with a different GP_Requested value fails on the
                            // branch below and leaves qImsg_srq null.
                            if (qim.DecodedVal == 3)
                            {
                                QIMsgElement qimPolarity = ObjComm.objhelper.GetQIdecodedElement(Qimsg.iMsgElements, MsgDecodedEnum.FSK_Polarity);
                                QIMsgElement qimDepth = ObjComm.objhelper.GetQIdecodedElement(Qimsg.iMsgElements, MsgDecodedEnum.FSK_Depth);
                                // Both fields must match: polarity 0 and depth 1. For example,
                                // polarity 1 with depth 1 sets no result here, leaves qImsg_srq
                                // null, and the check after this block then marks QIreply FAIL.
                                if (qimPolarity.ParamValue == 0 && qimDepth.ParamValue == 1)
                                {
                                    qImsg_srq = Qimsg;
                                    QIreply.UpdateTestResult(TestResult.PASS);
                                    QIreply.UpdateTestDesc("Tester sent SRQ/fsk data packet with polarity field is " + qimPolarity.ParamValue.ToString()
                                        + " observed at " + ModuleHelper.FormatTime(qImsg_srq.dStartTime));
                                    QIreply.UpdateTestDesc("Tester sent SRQ/fsk data packet with depth field is " + qimDepth.ParamValue.ToString()
                                        + " observed at " + ModuleHelper.FormatTime(qImsg_srq.dStartTime));
                                    QIreply.UpdateTestDesc("Tester sent SRQ/FSK data packet is " + qim.ParamValue.ToString() + " observed at " +
                                        ModuleHelper.FormatTime(qImsg_srq.dStartTime));
                                    QIreply.UpdateTestDesc("SRQ/fsk is sent next immediate to SRQ/rpr packet");
                                    //Map the Testresult with SRQ/fsk packet to log file
                                    ModuleHelper.Map_TestResult_Index_Timing(QIreply, qImsg_srq.GlobalPktIndex, qImsg_srq.dStartTime, qImsg_srq.dStopTime);
                                }
                            }
                            else
                            {
                                QIreply.UpdateTestResult(TestResult.FAIL);
                                QIreply.UpdateTestDesc("SRQ/fsk is not sent next immediate to SRQ/rpr packet");
                            }
                        }
                        else
                        {
                            QIreply.UpdateTestResult(TestResult.FAIL);
                            QIreply.UpdateTestDesc("Tester sent " + (Qimsg != null ? Qimsg.msgType.ToString() : "no packet") + " as next immediate packet to SRQ/rpr packet");
                        }
                        // The response is checked only when an SRQ/fsk packet passed every field
                        // check; otherwise QIreplyRes is added with no result set.
                        if (qImsg_srq != null)
                        {
                            //Display SRQ/fsk response
                            QIMsg qimsgresponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qImsg_srq, MsgDecodedEnum.Coil_Type_Detected);
                            if (qimsgresponse != null)
                            {
                                //Is I2AB
                                if ((MsgType)qimsgresponse.msgType == MsgType.I2AB_Data_Packet)
                                    QIreplyRes.UpdateTestResult(TestResult.PASS);
                                //Timeouts
                                else if ((MsgType)qimsgresponse.msgType == MsgType.Tester_Response_Timeout ||
                                    (MsgType)qimsgresponse.msgType == MsgType.Tester_Response_Timeout_Prev ||
                                    (MsgType)qimsgresponse.msgType == MsgType.BSUT_Response_Timeout)
                                    QIreplyRes.UpdateTestResult(TestResult.WARNING);
                                QIreplyRes.UpdateTestDesc("Response for SRQ/FSK packet is " + qimsgresponse.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(QIreplyRes, qimsgresponse.GlobalPktIndex, qimsgresponse.dStartTime, qimsgresponse.dStopTime);
                            }
                            else
                            {
                                QIreplyRes.UpdateTestResult(TestResult.FAIL);
                                QIreplyRes.UpdateTestDesc("No response was generated for SRQ/FSK packet, verify the setup and rerun");
                            }
                        }
                        else
                        {
                            // This also overwrites nothing already set on QIreply, because QIreply
                            // gets a result before this point only in the PASS or FAIL branches
                            // above.
                            QIreply.UpdateTestDesc("Tester unable to send SRQ/FSK packet ,Verify the setup and rerun");
                            QIreply.UpdateTestResult(TestResult.FAIL);
                        }
                        // Both sub-results are added whenever the anchor packet was found, even if
                        // only one of them was given a result.
                        qITest.AddTest(QIreply);
                        qITest.AddTest(QIreplyRes);
                    }
                    else
                    {
                        // On this path QIreplyRes is never added, so only two sub-results appear.
                        QIreply.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        QIreply.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(QIreply);
                    }
                }
                else
                {
                    qIphase.UpdateTestDesc("Tester unable to send SRQ/FSK data packet, Verify the setup and rerun");
                    qIphase.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qIphase);
                }

            }
            catch (Exception ex)
            {
                // Sub-results added before an exception stay in qITest; the exception is logged,
                // and false is still returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION_LOG, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return btemp;
        }

        /// <summary>
        /// This method will do following:
        ///     1) Add Status messages and returns the object.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            //First set of msEssages are should be validated after negotiation phase then second set messages are should be validated after SRQ packets
            List<StatusMessageElement> lStatusMessages = new List<StatusMessageElement>();
            // The order values 1 and 2 set the sequence: the GRQ packet must be seen before the
            // SRQ packet, and each string is the progress text shown when that packet is seen or
            // still missing.
            StatusMessageElement SME1 = new StatusMessageElement(MsgType.GRQ_Data_Data, false, 1, MsgDecodedEnum.Coil_Type_Detected, null);
            SME1.strReceivedExpData = "BSUT entered into Negotiation Phase.";
            SME1.strNotreceivedExpData = "BSUT yet to enter into Negotiation Phase, please adjust the coil!";
            lStatusMessages.Add(SME1);

            StatusMessageElement SME2 = new StatusMessageElement(MsgType.SRQ_Data_Data, false, 2, MsgDecodedEnum.Coil_Type_Detected, null);
            SME2.strReceivedExpData = "Tester sent SRQ data packet.";
            SME2.strNotreceivedExpData = "Tester yet to send SRQ data packet, please adjust the coil!";
            lStatusMessages.Add(SME2);
            // The 2 matches the number of elements added above; a change to the list needs this
            // count changed too.
            return new StatusMessage(lStatusMessages, 2);
        }
    }
}
