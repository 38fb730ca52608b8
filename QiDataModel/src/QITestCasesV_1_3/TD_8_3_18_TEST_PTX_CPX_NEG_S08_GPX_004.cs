/*
 * Runs and judges a negotiation test in which the BSUT answers a GRQ with a CAP packet and the
 * tester then sends an SRQ/gp load power request. ExecuteTestcase starts the tester service and
 * asks the user to place the PRU and then add the PTC coil. It waits until the packets listed by
 * AddStatusMsgs are seen and stores the captured messages as one QIvalidationhelper. ValidateTest
 * reads the first stored helper and walks the negotiation phase in order: the GRQ, its CAP reply,
 * the packet right after the GRQ, the reply to that packet, and the requested against negotiable
 * load power. Each step adds a numbered sub-result to the test's result object, and a missing
 * packet ends the chain with an undetermined sub-result.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// One instance holds the captures of its runs. ExecuteTestcase must run before ValidateTest,
    /// because validation reads only what ExecuteTestcase added to qIvalidationhelpers.
    /// </summary>
    class TD_8_3_18_TEST_PTX_CPX_NEG_S08_GPX_004 : iTestCase
    {
        #region Properties

        /// <summary>
        /// Set in the constructor and used by both execution and validation; validation also
        /// reaches its objhelper for every message search.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }

            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }

            set
            {
                m_ObjComm = value;
            }
        }

        /// <summary>
        /// Supplied through testCase; gives the test id and the result object that receives every
        /// sub-result.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// One captured message set is added per selected run; validation reads only the first
        /// entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }

            set
            {
                _qivalidation = value;
            }
        }
        #endregion

        #region Constructor
        public TD_8_3_18_TEST_PTX_CPX_NEG_S08_GPX_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Testcase Execution

        public bool ExecuteTestcase()
        {
            bool bRetval = false;

            // The service is started and stopped around the run even when the test is not
            // selected, so Stop_Service is reached on both paths.
            ObjComm.Start_Service(testCase.TestId);

            // An unselected test skips the coil steps and adds no helper, so ValidateTest later
            // reports that messages could not be captured.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                ObjComm.StartTestCase_V_1_3(18, CoilType.PTC, SectionID.SECTION_S08, false, true, null, false);

                // The PRU is placed first, and WaitFor(500) runs before the PTC coil is added.
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.PRU, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Add, CoilType.PTC, true, true);

                // Blocks until the two packets described by AddStatusMsgs are seen, counting from
                // the tester's current update count, and only then are the messages collected.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Getupdatedmsgs is read after the wait, so the helper holds the messages captured
                // during this run.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTC));
             
            }

            ObjComm.Stop_Service(testCase.TestId);

            return bRetval;
        }



        /// <summary>
        /// In manual mode validation is skipped entirely and the result object is left as it was.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetval = false;

            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is checked, and the sub-results go straight into the
                    // test's own result object.
                    bRetval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list, as after an unselected run, marks the whole test
                    // undetermined and adds a rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }

            }

            return bRetval;
        }

        /// <summary>
        /// Each check uses the packet found by the one before it, so an early miss stops the chain.
        /// Any exception is logged, and sub-results already added to qITest stay there.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetval = false;
            try
            {

                QITestResult qITest1 = new QITestResult("TD_8_3_18 : Verify Negotiation Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_3_18 : Verify inserted SRQ/GP packet", 2);
                QITestResult qITest3 = new QITestResult("TD_8_3_18 : Verify the Response of SRQ/GP packet", 3);
                QITestResult qITest4 = new QITestResult("TD_8_3_18 : Verify the Negotiable Load power value", 4);

                //Verify the  NegotiationPhase
                QIPhaseControl qIphaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.SpecificRequest,
                    1,
                    MsgDecodedEnum.Power_Transmitter_Capability_MD, false);

                // Null means no negotiation phase held an SRQ whose capability element has the
                // value 1. In that case only sub-result 1 is added, as undetermined.
                if (qIphaseControl != null)
                {
                    qITest1.UpdateTestResult(TestResult.PASS);

                    qITest.AddTest(qITest1);
                    
                    QIMsg srq_qIMsg = null;

                    // Searches only the messages of that phase for the GRQ whose capability
                    // element carries the value 49.
                    QIMsg temp_qIMsg = ObjComm.objhelper.GetExpectedQIMessage(qIphaseControl.qIMsgs, MsgType.GeneralRequest,
                        MsgDecodedEnum.Power_Transmitter_Capability_MD, 49);

                    if (temp_qIMsg != null)
                    {
                        // The reply to that GRQ must be a CAP packet. Its load power element
                        // supplies the negotiable value used in step 4.
                        QIMsg temp_qIMsg1 = ObjComm.objhelper.GetQImessageResponse(qIphaseControl.qIMsgs, temp_qIMsg, MsgDecodedEnum.IdentificationBlockSize_5_MD);

                        if (temp_qIMsg1 != null && temp_qIMsg1.msgType == MsgType.CAP)
                        {
                            // The packet directly after the GRQ must be an SRQ with capability
                            // value 1 for step 2 to pass. Otherwise srq_qIMsg stays null, and
                            // steps 3 and 4 are skipped.
                            QIMsg temp_qIMsg2 = ObjComm.objhelper.GetImmediateQImsg(qIphaseControl.qIMsgs, temp_qIMsg, true, MsgDecodedEnum.Power_Transmitter_Capability_MD);

                            if (temp_qIMsg2 != null && temp_qIMsg2.msgType == MsgType.SpecificRequest)
                            {
                                QIMsgElement srq_val = ObjComm.objhelper.GetQIdecodedElement(temp_qIMsg2.iMsgElements, MsgDecodedEnum.Power_Transmitter_Capability_MD);

                                if (srq_val.DecodedVal == 1)
                                {
                                    srq_qIMsg = temp_qIMsg2;

                                    QIMsgElement loadPower_val = ObjComm.objhelper.GetQIdecodedElement(srq_qIMsg.iMsgElements, MsgDecodedEnum.GP_RequestedLoadPower_MD);
                                    // Step 2 gets two descriptions: the requested load power with
                                    // its send time, and a note that the SRQ came right after the
                                    // GRQ/cap.
                                    qITest2.UpdateTestResult(TestResult.PASS);
                                  
                                    qITest2.UpdateTestDesc("Tester sent SRQ/gp data packet with Received power value is " + loadPower_val.ParamValue.ToString() + " at " + ModuleHelper.FormatTime(srq_qIMsg.dStartTime));

                                    qITest2.UpdateTestDesc("SRQ/gp is sent next immediate to GRQ/cap packet");

                                    ModuleHelper.Map_TestResult_Index_Timing(qITest2, srq_qIMsg.GlobalPktIndex, srq_qIMsg.dStartTime, srq_qIMsg.dStopTime);
                                }
                                else
                                {
                                    qITest2.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);
                                    qITest2.UpdateTestDesc("SRQ/gp is not sent next immediate to GRQ/cap packet");
                                }

                            }
                            else
                            {
                                qITest2.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                                // This branch is also reached when temp_qIMsg2 is null, which is
                                // reported as no packet.
                                qITest2.UpdateTestDesc("Tester sent " + (temp_qIMsg2 != null ? temp_qIMsg2.msgType.ToString() : "no packet") + " as next immediate to GRQ/cap packet");

                            }

                            qITest.AddTest(qITest2);
                            // Steps 3 and 4 run only when step 2 found the SRQ/gp with value 1.
                            if (srq_qIMsg != null)
                            {
                                // The reply is looked up in the whole capture rather than only in
                                // the negotiation phase's messages.
                                QIMsg qImessageResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srq_qIMsg, MsgDecodedEnum.IdentificationBlockSize_5_MD);

                                if (qImessageResponse != null)
                                {
                                    // ACK passes. ExpectedIdentificationBlockSize_5, NAK and
                                    // InvalidResponse fail. Any other type leaves the result as
                                    // the sub-result was created, although the description still
                                    // names that type.
                                    if (qImessageResponse.msgType == MsgType.ACK)
                                        qITest3.UpdateTestResult(TestResult.PASS);
                                    else if (qImessageResponse.msgType == MsgType.ExpectedIdentificationBlockSize_5 || qImessageResponse.msgType == MsgType.NAK ||
                                        qImessageResponse.msgType == MsgType.InvalidResponse)
                                        qITest3.UpdateTestResult(TestResult.FAIL);

                                    qITest3.UpdateTestDesc("Response for SRQ/GP packet is " + qImessageResponse.msgType.ToString());

                                }
                                else
                                {
                                    qITest3.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                                    qITest3.UpdateTestDesc("No response was generated for SRQ/GP packet, verify the setup and rerun");
                                }

                                qITest.AddTest(qITest3);

                                // Both values come from the same element kind: the request from
                                // the SRQ/gp, and the negotiable value from the CAP reply found in
                                // step 2.
                                QIMsgElement srq_load_power_req = ObjComm.objhelper.GetQIdecodedElement(srq_qIMsg.iMsgElements, MsgDecodedEnum.GP_RequestedLoadPower_MD);
                                QIMsgElement ptc_Negotiable_load_power = ObjComm.objhelper.GetQIdecodedElement(temp_qIMsg1.iMsgElements, MsgDecodedEnum.GP_RequestedLoadPower_MD);


                                // The request passes when it equals (negotiable + 1) / 2; for
                                // example, a negotiable value of 9 needs a request of 5. A
                                // mismatch gives an undetermined result, not a failure.
                                if (srq_load_power_req.DecodedVal == ((ptc_Negotiable_load_power.DecodedVal + 1) / 2)) //calculation of srq for ptc  
                                    qITest4.UpdateTestResult(TestResult.PASS);
                                else
                                    qITest4.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                                // The description shows the negotiable value times 0.5, so a
                                // negotiable value of 9 is printed as 4.5 next to a request of 5.
                                qITest4.UpdateTestDesc("SRQ/gp Requested load power set to " + srq_load_power_req.DecodedVal.ToString() +
                                    ", PTC Negotiable load power value is " + (ptc_Negotiable_load_power.DecodedVal * 0.5));

                                // Step 4's timing points at the SRQ/gp packet, the same packet
                                // step 2 mapped.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest4, srq_qIMsg.GlobalPktIndex, srq_qIMsg.dStartTime, srq_qIMsg.dStopTime);

                                qITest.AddTest(qITest4);
                            }
                            else
                            {
                                // Reached when no SRQ/gp with value 1 followed the GRQ; step 2 is
                                // recorded as undetermined with a rerun hint, and steps 3 and 4
                                // are never added.
                                qITest2.UpdateTestDesc("Tester unable to send SRQ/GP packet ,Verify the setup and rerun");

                                qITest2.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                                qITest.AddTest(qITest2);
                            }
                              

                        }
                        else
                        {
                            // Reached when the GRQ got no reply, or got a reply that is not CAP.
                            qITest2.UpdateTestDesc("BSUT failed to send Power transmitter capability packet,Verify the set up and rerun");
                            qITest2.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);
                            qITest.AddTest(qITest2);
                        }

                  
                    }
                    else
                    {
                        // Reached when the phase exists but contains no GRQ with capability value
                        // 49.
                        qITest2.UpdateTestDesc("Tester unable to send General request packet,Verify the set up and rerun");
                        qITest2.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);
                        qITest.AddTest(qITest2);
                    }
                   
                }
                else
                {
                    qITest1.UpdateTestDesc("Could not find SRQ/gp packet");
                    qITest1.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);
                    qITest.AddTest(qITest1);
                }

            }
            catch (Exception ex)
            {
                // The log entry carries the test id so the error can be tied to this case.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return bRetval;

        }


        /// <summary>
        /// Builds the wait condition used by ExecuteTestcase. It lists the BSUT's CAP packet first
        /// and the tester's SRQ/gp second, each with the text to show while the packet is missing
        /// and once it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement ptc_data_pkt = new StatusMessageElement(MsgType.CAP, false, 1, MsgDecodedEnum.IdentificationBlockSize_5_MD);

            ptc_data_pkt.strReceivedExpData = "BSUT sent PTC data packet.";
            ptc_data_pkt.strNotreceivedExpData = "BSUT yet to send PTC data packet, please adjust the coil!";

            StatusMessageElements.Add(ptc_data_pkt);

            StatusMessageElement srq_gp_pkt = new StatusMessageElement(MsgType.SpecificRequest, false, 2, MsgDecodedEnum.IdentificationBlockSize_5_MD);

            srq_gp_pkt.strReceivedExpData = "Tester sent packet SRQ/gp data packet.";
            srq_gp_pkt.strNotreceivedExpData = "Tester yet to send SRQ/gp data packet, please adjust the coil!";

            StatusMessageElements.Add(srq_gp_pkt);

            // The count passed here equals the two elements added above.
            return new StatusMessage(StatusMessageElements, 2);
        }
        #endregion
    }
}
