using System;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using System.Collections.Generic;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Compliance case TD_8_3_17: the tester inserts an SRQ/gp request during negotiation and the
    /// captured packets are checked for that request and for the BSUT response to it.
    /// </summary>
    class TD_8_3_17_TEST_PTX_CPX_NEG_S08_GPX_001 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_8_3_17_TEST_PTX_CPX_NEG_S08_GPX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// This method will do following:
        ///             1) start service.
        ///             2) list of bytes conatining srq flip flop configuration.
        ///             3) Start testcase
        ///             4)Negotiate guaranteed mode to potential mode
        ///             5) pol user interactions.
        ///             6) wait for with time delay
        ///             7) remove coil.
        ///             8) wait for valid messages with updated message count.
        ///             9) add new validation helper with updated messages.
        ///             10) negotiate back to guraranteed power mode.
        ///             11) stop service.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Never set true, so ExecuteTestcase always returns false whether or not the capture
            // succeeded.
            bool bExitFlag = false;
            // start service.
            ObjComm.Start_Service(testCase.TestId);
            // When the case is not selected, only the service start and stop run and no validation
            // helper is added, so ValidateTest later reports a capture failure.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> m_bytes = new List<byte>();
                // The SRQ prefix is followed by two parameter bytes, 1 and 28; 28 is binary 11100,
                // which the existing comment reads as RG1=1 with gpx enabled.
                m_bytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ, -1);
                m_bytes.Add(1);
                m_bytes.Add(28);
                //RG1=1 and enable gpx = 11100
                ObjComm.StartTestCase_V_1_3(17, CoilType.NCGT4, SectionID.SEC_15, false, true, m_bytes);
                // Negotiation is switched before the test starts talking to the coil and switched
                // back at the end, so both calls must stay around the capture.
                ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.NCGT4);
                // The coil is placed, given 500 before removal is polled, and only then are
                // messages awaited; reordering these changes what the capture window sees.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.NCGT4);
                // Blocks until the three status messages from AddStatusMsgs are seen or the wait
                // runs out, counting from the current update count so older packets are not taken.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only the first helper is read by ValidateTest, so one run is expected to add
                // exactly one.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NCGT4));
                // Restores the negotiation setting changed at the start of the run.
                ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(false);

            }
            // stop service.
            ObjComm.Stop_Service(testCase.TestId);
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
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overall result is whatever the three sub-results added inside the
                    // overload rolled up to; the returned flag is always false.
                    bExitFlag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result it already holds, presumably so the update path runs
                    // after the sub-tests were added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture at all counts as a failure rather than being skipped.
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
            // Never changed, so this overload always returns false and only the results added to
            // qITest carry the outcome.
            bool btemp = false;
            try
            {
                // Three sub-results are numbered 1 to 3; each branch below adds only those it
                // reached, so an early failure leaves later ones unreported.
                QITestResult qIphase = new QITestResult("TD_8_3_17 : Verify Negotiation Phase", 1);          //Testresult for verifying negotiation phase
                QITestResult QIreply = new QITestResult("TD_8_3_17 : Verify inserted SRQ/GP packet", 2);      //TestResult for verifying whether tester transmitted SRQ/GP immediately after GRQ/cap
                QITestResult QIreplyRes = new QITestResult("TD_8_3_17 : Verify the Response of SRQ/GP packet", 3);//TestResult For verifying SRQ/GP response from BSUT

                //Get negotiation phase containing SRQ/gp packet.
                QIPhaseControl objphctrl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.SRQ_Data_Data, 1, MsgDecodedEnum.GP_Requested);
                if (objphctrl != null)
                {
                    qIphase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIphase);
                    QIMsg qImsg_srqgp = null;
                    //Get flagged GRQ/cap from that phase.
                    QIMsg qImsg = ObjComm.objhelper.GetExpectedQIMessage(objphctrl.qIMsgs, MsgType.GRQ_cap_Data_Data, MsgDecodedEnum.GP_Requested, 49);
                    if (qImsg != null)
                    {
                        // Get Immediate SRQ/gp Message next to gRQ/cap
                        QIMsg Qimsg = ObjComm.objhelper.GetImmediateQImsg(objphctrl.qIMsgs, qImsg, true, MsgDecodedEnum.GP_Requested);
                        // A packet that follows but is not an SRQ fails sub-result 2 and names the
                        // packet type seen, or "no packet" when nothing followed.
                        if (Qimsg != null && Qimsg.msgType == MsgType.SRQ_Data_Data)
                        {
                            QIMsgElement qim = ObjComm.objhelper.GetQIdecodedElement(Qimsg.iMsgElements, MsgDecodedEnum.GP_Requested);
                            // A decoded GP_Requested of 1 marks the SRQ as the gp variant; any
                            // other value leaves qImsg_srqgp null, so sub-result 3 also fails
                            // below.
                            if (qim.DecodedVal == 1)
                            {
                                qImsg_srqgp = Qimsg;
                                QIMsgElement qimReceivedVal = ObjComm.objhelper.GetQIdecodedElement(qImsg_srqgp.iMsgElements, MsgDecodedEnum.GP_Received_Power_Value);
                                // Three descriptions are appended in turn, so the report shows the
                                // received power value, the time and the ordering note together.
                                QIreply.UpdateTestDesc("Tester sent SRQ/gp data packet with Received power value is " + qimReceivedVal.ParamValue.ToString()
                                    + " observed at " + ModuleHelper.FormatTime(qImsg_srqgp.dStartTime));
                                QIreply.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(qImsg_srqgp.dStartTime));
                                QIreply.UpdateTestResult(TestResult.PASS);
                                QIreply.UpdateTestDesc("SRQ/gp is sent next immediate to GRQ/cap packet");
                                //Negotiation guarenteed power
                                ObjComm.objhelper.ValidateGuarenteedPowerNegotiatedtoPotentialPower(QIreply, objphctrl);

                            }
                            else
                            {
                                QIreply.UpdateTestResult(TestResult.FAIL);
                                QIreply.UpdateTestDesc("SRQ/gp is not sent next immediate to GRQ/cap packet");
                            }
                            qITest.AddTest(QIreply);
                        }
                        else
                        {
                            QIreply.UpdateTestResult(TestResult.FAIL);
                            QIreply.UpdateTestDesc("Tester sent " + (Qimsg != null ? Qimsg.msgType.ToString() : "no packet") + " as next immediate to GRQ/cap packet");
                            qITest.AddTest(QIreply);
                        }
                        // The response is only looked up when a matching SRQ/gp was found;
                        // otherwise sub-result 3 fails with a setup hint.
                        if (qImsg_srqgp != null)
                        {
                            //Display SRQ/gp response
                            QIMsg qimsgresponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qImsg_srqgp, MsgDecodedEnum.Coil_Type_Detected);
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

                                QIreplyRes.UpdateTestDesc("Response for SRQ/GP packet is " + qimsgresponse.msgType.ToString());
                               
                                //Map the Testresult with response packet to log file
                                ModuleHelper.Map_TestResult_Index_Timing(QIreplyRes, qimsgresponse.GlobalPktIndex, qimsgresponse.dStartTime, qimsgresponse.dStopTime);
                            }
                            else
                            {
                                QIreplyRes.UpdateTestResult(TestResult.FAIL);
                                QIreplyRes.UpdateTestDesc("No response was generated for SRQ/GP packet, verify the setup and rerun");
                            }
                        }
                        else
                        {
                            QIreplyRes.UpdateTestDesc("Tester unable to send SRQ/GP packet ,Verify the setup and rerun");
                            QIreplyRes.UpdateTestResult(TestResult.FAIL);
                        }
                 
                        qITest.AddTest(QIreplyRes);
                    }
                    else
                    {
                        QIreply.UpdateTestDesc("Tester unable to send General request packet,Verify the set up and rerun");
                        QIreply.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(QIreply);
                    }
                }
                else
                {
                    qIphase.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packets,Verify the setup and rerun");
                    qIphase.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qIphase);
                }

            }
            catch (Exception ex)
            {
                // Any exception is only logged; results added before it stay, and the method still
                // returns false.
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
            StatusMessageElement SME1 = new StatusMessageElement(MsgType.GRQ_Data_Data, false, 1, MsgDecodedEnum.Coil_Type_Detected, null);
            SME1.strReceivedExpData = "BSUT entered into Negotiation Phase.";
            SME1.strNotreceivedExpData = "BSUT yet to enter into Negotiation Phase, please adjust the coil!";
            lStatusMessages.Add(SME1);

            StatusMessageElement SME2 = new StatusMessageElement(MsgType.GRQ_cap_Data_Data, false, 2, MsgDecodedEnum.Coil_Type_Detected, null);
            SME2.strReceivedExpData = "Tester sent GRQ data packet.";
            SME2.strNotreceivedExpData = "Tester yet to send GRQ data packet, please adjust the coil!";
            lStatusMessages.Add(SME2);

            StatusMessageElement SME3 = new StatusMessageElement(MsgType.SRQ_Data_Data, false, 3, MsgDecodedEnum.Coil_Type_Detected, null);
            SME3.strReceivedExpData = "Tester sent SRQ data packet.";
            SME3.strNotreceivedExpData = "Tester yet to send SRQ data packet, please adjust the coil!";
            lStatusMessages.Add(SME3);

            return new StatusMessage(lStatusMessages, 3);
        }
    }
}
