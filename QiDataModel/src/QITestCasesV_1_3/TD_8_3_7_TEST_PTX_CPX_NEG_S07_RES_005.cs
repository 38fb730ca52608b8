/*
 * Runs one tester session that sends a specific request built from the SRQ additional-data bytes,
 * then grades the captured traffic in three dependent sections. ExecuteTestcase starts the
 * service, starts the test, drives the coil interactions, waits on the status message from
 * AddStatusMsgs and stores the captured messages as a QIvalidationhelper. ValidateTest later reads
 * the first stored helper and writes section results into testCase.TestResultObject. testCase must
 * be assigned before either method runs, and ExecuteTestcase must come first or validation reports
 * INVALID. Both boolean methods return false whenever they return, so the outcome is read from the
 * result object.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using AppFrameWork;
    using System.Collections.Generic;
    using TeldeVio;
    using QiDataModel.QITestCases;
    /// <summary>
    /// Test Case Class to verify
    /// SRQ Request Communication Support
    /// </summary>
    class TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_005 : iTestCase
    {
        //---------------------------------------------------------------------
        // PROPERTIES
        //---------------------------------------------------------------------
        #region "PROPERTIES"
        /// <summary>
        /// Test Object
        /// </summary>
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

        /// <summary>
        /// Communication Object
        /// </summary>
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

        #endregion

        //---------------------------------------------------------------------
        // VARIABLES
        //---------------------------------------------------------------------
        #region "VARIABLES"
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase, one per selected run; ValidateTest reads only
        /// index 0, so a second run on the same instance is stored but never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        /// <summary>
        /// List of messages to be validated
        /// </summary>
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

        //---------------------------------------------------------------------
        // STANDARD METHODS
        //---------------------------------------------------------------------
        #region "STANDARD METHODS"

        /// <summary>
        /// Initializes a new instance of the <see cref="TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_005" /> class.
        /// </summary>
        public TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_005()
        {
            // The helper list starts empty here, so qIvalidationhelpers is non-null from
            // construction unless a caller assigns null through the setter.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region "ExecuteTestcase()"

        /// <summary>
        /// It will execute the Test case and return Status
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Never reassigned, so ExecuteTestcase returns false; the captured data, not this
            // value, carries the run's outcome.
            bool functionReturnValue = false;
            // The service is started before the selection check, so an unselected test still
            // starts and stops it without capturing anything.
            m_ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            // When m_IsSelected is false nothing is appended, and a later ValidateTest in
            // automatic mode marks the result INVALID with the "Could not capture complete
            // messages" text.
            if ((testCase.TestResultObject.m_IsSelected))
            {
                List<byte> l_additionalData = new List<byte>();
                // The list returned by EnumDecodeV_1_3 replaces the empty one created above; the
                // two bytes below are appended after the enum's bytes, in this order.
                l_additionalData = this.ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                l_additionalData.Add(03);
                l_additionalData.Add(0xF8);
                // The additional-data list goes in as the sixth argument; the other arguments are
                // fixed for this test case.
                m_ObjComm.StartTestCase_V_1_3(7, CoilType.RXcoil, SectionID.TransferPhase_PointToPoint_Negotiation, false, true, l_additionalData, false, -1, true, 0, false, false, -1);
                
                // The stop of coil motion is issued only after the WaitFor(500) pause that follows
                // this coupling request, so the two interactions must stay in this order.
                m_ObjComm.Pol_UserInteractions(TestAction.Decrease_CoilCouplingStrength, CoilType.PRIMARY_COIL, true, true);
                
                m_ObjComm.WaitFor(500);
                
                m_ObjComm.Pol_UserInteractions(TestAction.Stop_CoilMotion, CoilType.RXcoil, true, true);

                // Blocks on waitforvalidMsgs with the single status element from AddStatusMsgs,
                // which watches for a SpecificRequest decoded as SRQ_FSK and supplies operator
                // text for both the received and not-yet-received states.
                m_ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Getupdatedmsgs is read only after the wait returns, so the stored helper holds
                // the traffic captured up to that point, tagged ComplianceSubtestEnum.NONE and the
                // RX coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RXcoil));
            }
            m_ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return functionReturnValue;
        }
        #endregion

        #region "ValidateTestcase()"

        /// <summary>
        /// It will validate the captured data after testcase completion
        /// </summary>
        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            // In manual mode nothing is written to the result object and false is returned.
            if (((ModuleHelper.IsManualMode == false)))
            {
                if ((qIvalidationhelpers.Count > 0))
                {
                    // Only the first captured helper is graded; the overload adds up to three
                    // section results to TestResultObject.
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result object's own TestResult back into UpdateTestResult after
                    // the sections are added, rather than using the overload's boolean, which is
                    // false.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase never ran or the test was not selected, leaving
                    // the list empty.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// It will validate the test case
        /// Subparts of TD 8.3.7
        /// Section 1:  Determine if Negotiation Phase can be entered
        ///             If Negotiation Phase is not entered then invalid with warning message
        /// Section 2:  Verify SRQ Data Packet for fsk 
        ///         1.If SRQ data packet is not sent then display warning message
        /// Section 3: Verify the Response packet
        ///         1. A Nack response is pass, the other listed responses are fail
        ///         2. If there is no response packet then invalid with warning message
        /// </summary>
        /// <param name="qITest"> Test View </param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            try
            {
                // All three sections are built up front but each is added to qITest only when its
                // branch is reached: a failed phase check adds section 1 alone, a missing
                // TargetIdentifi request adds sections 1 and 2, otherwise all three are added.
                QITestResult objSection1 = new QITestResult("TD_8_3_7 : Verify Negotiation Phase", 1);
                QITestResult objSection2 = new QITestResult("TD_8_3_7 : Verify SRQ packet", 2);
                QITestResult objSection3 = new QITestResult("TD_8_3_7 : Verify the Response of SRQ packet", 3);

                QIPhaseControl objtemp = null;
                // Step 1 Verify transition of Test Bench into Negotiation Phase
                objtemp = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl,Phase_Type.Negotiation_Phase, MsgType.SpecificRequest, 0, MsgDecodedEnum.Tester_SRQ_Reply, false);
                if (objtemp != null)
                {
                    objSection1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(objSection1);

                    // Step 2 Verify Format SRQ Request fsk 
                    QIMsg i_Expectedmsg_Negotiation = null;
                    QIMsg objLast_Item = null;
                    // Searches only the messages of the phase found above, not the whole capture,
                    // for a SpecificRequest with a TargetIdentifi element, passing 2 as the last
                    // argument.
                    i_Expectedmsg_Negotiation = ObjComm.objhelper.GetExpectedQIMessage(objtemp.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.TargetIdentifi, 2);

                    if ((i_Expectedmsg_Negotiation != null))
                    {
                        // The candidate SRQ packet comes from GetImmediateQImsg relative to the
                        // message just found; it is used only if it exists and its msgType
                        // converts to the same integer as MsgType.SpecificRequest.
                        QIMsg objdp = ObjComm.objhelper.GetImmediateQImsg(objtemp.qIMsgs, i_Expectedmsg_Negotiation, true, MsgDecodedEnum.TargetIdentifi);

                        if (((objdp != null) && (Convert.ToInt32(objdp.msgType) == (int)MsgType.SpecificRequest)))
                        {
                            QIMsgElement objqi = ObjComm.objhelper.GetQIdecodedElement(objdp.iMsgElements, MsgDecodedEnum.TargetIdentifi);
                            // A decoded target value of 3 accepts this packet; any other value
                            // leaves objLast_Item null. If GetQIdecodedElement returns null,
                            // reading DecodedVal throws, the catch below logs it, and only section
                            // 1 remains in qITest.
                            if ((objqi.DecodedVal == 03))
                            {
                                objLast_Item = objdp;

                                // Forwards the target value 03 with 31 and two -1 values to
                                // VerifySpecificRequest; UpdateTestResult(PASS) is called on the
                                // same section after it returns.
                                ObjComm.objhelper.VerifySpecificRequest(objSection2, objLast_Item, 03, 31, -1, -1);
                                objSection2.UpdateTestResult(TestResult.PASS);
                                objSection2.UpdateTestDesc("Tester sent SRQ/fsk data packet at " + ModuleHelper.FormatTime(objLast_Item.dStartTime, Units.MS), -1);
                                objSection2.UpdateTestDesc("SRQ/fsk is sent next immediate to SRQ/rpr packet", -1);

                                // The packet's start time is passed as both timing bounds, pinning
                                // section 2 to a single instant at GlobalPktIndex.
                                ModuleHelper.Map_TestResult_Index_Timing(objSection2, objLast_Item.GlobalPktIndex, objLast_Item.dStartTime, objLast_Item.dStartTime);
                            }
                            else
                            {
                                // objLast_Item stays null on this path, so section 3 is later
                                // marked INVALID as unable to send.
                                objSection2.UpdateTestResult(TestResult.INVALID);
                                objSection2.UpdateTestDesc("SRQ/fsk is not sent next immediate to SRQ/rpr packet", -1);
                            }


                        }
                        else
                        {
                            objSection2.UpdateTestResult(TestResult.INVALID);
                            objSection2.UpdateTestDesc("SRQ/fsk is not sent next immediate to SRQ/rpr packet", -1);
                        }
                        qITest.AddTest(objSection2);
                        // Section 3 depends only on whether step 2 accepted a packet, not on the
                        // result recorded for section 2.
                        if ((objLast_Item != null))
                        {
                            // The reply search runs over the full capture in
                            // qIvalidationhelper.qIMsgs, starting from the accepted SRQ packet,
                            // and asks for a message matching SRQ_Ack_Null_Nack_0x5x.
                            QIMsg objfinal = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objLast_Item, MsgDecodedEnum.SRQ_Ack_Null_Nack_0x5x);
                            if ((objfinal != null))
                            {
                                // msgType is compared as an integer: 65511 sets PASS, 65535, 65513
                                // or 65512 set FAIL, and any other value leaves section 3 without
                                // an explicit result while the description and timing below are
                                // still recorded.
                                if ((int)objfinal.msgType == 65511)
                                    
                                    objSection3.UpdateTestResult(TestResult.PASS);
                                
                                else if (((int)objfinal.msgType == 65535) || ((int)objfinal.msgType == 65513) || ((int)objfinal.msgType == 65512))
                                    
                                    objSection3.UpdateTestResult(TestResult.FAIL);
                                objSection3.UpdateTestDesc("Response for SRQ/fsk packet is " + objfinal.msgType.ToString(), -1);

                                ModuleHelper.Map_TestResult_Index_Timing(objSection3, objfinal.GlobalPktIndex, objfinal.dStartTime, objfinal.dStartTime);
                            }
                            else
                            {
                                // No matching reply after the SRQ grades as INVALID rather than
                                // FAIL.
                                objSection3.UpdateTestResult(TestResult.INVALID);
                                objSection3.UpdateTestDesc("No response was generated for SRQ/fsk packet, verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            objSection3.UpdateTestDesc("Tester unable to send SRQ/fsk packet ,Verify the setup and rerun", -1);
                            objSection3.UpdateTestResult(TestResult.INVALID);

                        }
                        qITest.AddTest(objSection3);
                       
                    }
                    else
                    {
                        // Without a TargetIdentifi request in the negotiation phase, section 2 is
                        // INVALID and section 3 is neither evaluated nor added.
                        objSection2.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun", -1);
                        objSection2.UpdateTestResult(TestResult.INVALID);
                        qITest.AddTest(objSection2);
                        

                    }

                }
                else
                {
                    objSection1.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packet,Verify the setup and rerun", -1);
                    objSection1.UpdateTestResult(TestResult.INVALID);
                    qITest.AddTest(objSection1);

                }

            }
            catch (Exception ex)
            {
                // Any exception during grading is logged with the test case enum and swallowed;
                // sections already added to qITest stay, and false is still returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
            }

            return functionReturnValue;
        }

        #endregion

        /// <summary>
        /// add Status msgs before starting the service
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ListstatusMsgs = new List<StatusMessageElement>();
            // One expected element: a SpecificRequest decoded as SRQ_FSK, with false and 1 passed
            // as given.
            StatusMessageElement newStatusMsg = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.SRQ_FSK);
            newStatusMsg.strReceivedExpData = "Tester sent SRQ/FSK data packet.";
            newStatusMsg.strNotreceivedExpData = "Tester yet to send SRQ/FSK data packet, please adjust the coil!";
            ListstatusMsgs.Add(newStatusMsg);
            // The one-element list and the value 1 form the StatusMessage that ExecuteTestcase
            // passes to waitforvalidMsgs.
            return (new StatusMessage(ListstatusMsgs, 1));
        }
        #endregion
    }
}
