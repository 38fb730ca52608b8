/*
 * Runs a tester session that sends a specific request carrying the SRQ additional-data bytes,
 * captures the resulting traffic and grades it in three dependent sections. ExecuteTestcase starts
 * the service, starts the test, performs two coil interactions separated by a pause, waits on the
 * status message built by AddStatusMsgs and appends the captured messages to qIvalidationhelpers.
 * ValidateTest grades only the first stored capture and writes sections into
 * testCase.TestResultObject. testCase must be set before either method is called, and validation
 * without a prior selected run yields INVALID. Both boolean methods return false whenever they
 * return, so results live in the result object.
 */
using System;

namespace QiDataModel.QITestCasesV_1_3
{
    using AppFrameWork;
    using System.Collections.Generic;
    using TeldeVio;
    using QiDataModel.QITestCases;

    /// <summary>
    /// Test Case Class to verify
    /// SRQ Request Communication Support
    /// </summary>
    class TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_006 : iTestCase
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
        /// Filled by ExecuteTestcase, one entry per selected run; only the entry at index 0 is ever
        /// validated.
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
        /// Initializes a new instance of the <see cref="TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_006" /> class.
        /// </summary>
        public TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_006()
        {
            // Creating the list here keeps qIvalidationhelpers non-null unless a caller replaces
            // it through the setter with null.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region "ExecuteTestcase()"

        /// <summary>
        /// It will execute the Test case and return Status
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Not changed later, so the method returns false; outcome data goes into
            // qIvalidationhelpers instead.
            bool functionReturnValue = false;
            // Started ahead of the selection check, so an unselected test opens and closes the
            // service with no capture.
            m_ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            // Skipping this block leaves the list empty, which later makes automatic-mode
            // validation report INVALID with the incomplete-capture text.
            if ((testCase.TestResultObject.m_IsSelected))
            {
                List<byte> l_additionalData = new List<byte>();
                // The enum bytes from EnumDecodeV_1_3 replace the empty list above, and the bytes
                // 1 then 202 are appended after them.
                l_additionalData = this.ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                l_additionalData.Add(1);
                l_additionalData.Add(202);
                // Starts the test with the assembled additional data as the sixth argument; all
                // other arguments are constants for this case.
                m_ObjComm.StartTestCase_V_1_3(7, CoilType.RXcoil, SectionID.TransferPhase_PointToPoint_Negotiation, false, true, l_additionalData, false, -1, true, 0, false, false, -1);

                // This coupling request must precede the WaitFor(500) pause and the
                // Stop_CoilMotion call on the RX coil that follow.
                m_ObjComm.Pol_UserInteractions(TestAction.Decrease_CoilCouplingStrength, CoilType.PRIMARY_COIL, true, true);
                
                m_ObjComm.WaitFor(500);
                
                m_ObjComm.Pol_UserInteractions(TestAction.Stop_CoilMotion, CoilType.RXcoil, true, true);

                // Waits via waitforvalidMsgs on the status element from AddStatusMsgs, which
                // expects a SpecificRequest decoded as SRQ_GP and carries the operator prompts for
                // both states.
                m_ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The capture is taken only after the wait returns and is stored with
                // ComplianceSubtestEnum.NONE and the RX coil.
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
            // Manual mode skips all result updates and returns false.
            if (((ModuleHelper.IsManualMode == false)))
            {
                if ((qIvalidationhelpers.Count > 0))
                {
                    // Grades only the first capture; the overload adds between one and three
                    // sections to TestResultObject.
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current TestResult after sections are added,
                    // ignoring the overload's boolean, which is false.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Empty list: ExecuteTestcase did not run or the test was not selected.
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
        /// Section 2:  Verify SRQ Data Packet for gp 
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
                // Sections are created together but added to qITest only along their branch: phase
                // missing adds section 1, no TargetIdentifi request adds 1 and 2, otherwise 1, 2
                // and 3.
                QITestResult objSection1 = new QITestResult("TD_8_3_7 : Verify Negotiation Phase", 1);
                QITestResult objSection2 = new QITestResult("TD_8_3_7 : Verify SRQ packet", 2);
                QITestResult objSection3 = new QITestResult("TD_8_3_7 : Verify the Response of SRQ packet", 3);

                QIPhaseControl objtemp = null;
                // Step 1 Verify transition of Test Bench into Negotiation Phase
                objtemp = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl,Phase_Type.Negotiation_Phase, MsgType.SpecificRequest, 5, MsgDecodedEnum.SRQ_GP, false);
                if (objtemp != null)
                {
                    objSection1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(objSection1);

                    // Step 2 Verify Format SRQ Request gp 
                    QIMsg i_Expectedmsg_Negotiation = null;
                    QIMsg objLast_Item = null;
                    // Searches only the found phase's messages for a SpecificRequest with a
                    // TargetIdentifi element, last argument 2.
                    i_Expectedmsg_Negotiation = ObjComm.objhelper.GetExpectedQIMessage(objtemp.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.TargetIdentifi, 2);

                    if ((i_Expectedmsg_Negotiation != null))
                    {
                        // The candidate comes from GetImmediateQImsg relative to the message found
                        // in step 2 and is kept only if non-null with msgType equal, as an
                        // integer, to MsgType.SpecificRequest.
                        QIMsg objdp = ObjComm.objhelper.GetImmediateQImsg(objtemp.qIMsgs, i_Expectedmsg_Negotiation, true, MsgDecodedEnum.TargetIdentifi);

                        if (((objdp != null) && (Convert.ToInt32(objdp.msgType) == (int)MsgType.SpecificRequest)))
                        {
                            QIMsgElement objqi = ObjComm.objhelper.GetQIdecodedElement(objdp.iMsgElements, MsgDecodedEnum.TargetIdentifi);
                            // Only a decoded target value of 1 accepts the packet; otherwise
                            // objLast_Item stays null. A null element from GetQIdecodedElement
                            // makes this read throw, which the catch logs, leaving only section 1
                            // in qITest.
                            if ((objqi.DecodedVal == 1))

                            {
                                objLast_Item = objdp;

                                // Here PASS is set before VerifySpecificRequest runs on the same
                                // section, so the helper's updates come after it.
                                objSection2.UpdateTestResult(TestResult.PASS);
                                // Passes target value 1 with 3, 10 and -1 to VerifySpecificRequest
                                // for the accepted packet.
                                ObjComm.objhelper.VerifySpecificRequest(objSection2, objLast_Item, 1, 3, 10, -1);
                                objSection2.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(objLast_Item.dStartTime, Units.MS), -1);
                                objSection2.UpdateTestDesc("SRQ/gp is sent next immediate to SRQ/rpr packet", -1);

                                // Start time is supplied as both timing bounds, so section 2 maps
                                // to one instant at GlobalPktIndex.
                                ModuleHelper.Map_TestResult_Index_Timing(objSection2, objLast_Item.GlobalPktIndex, objLast_Item.dStartTime, objLast_Item.dStartTime);
                            }
                            else
                            {
                                // Leaves objLast_Item null, so section 3 is later reported as
                                // unable to send.
                                objSection2.UpdateTestResult(TestResult.INVALID);
                                objSection2.UpdateTestDesc("SRQ/gp is not sent next immediate to SRQ/rpr packet", -1);
                            }


                        }
                        else
                        {
                            objSection2.UpdateTestResult(TestResult.INVALID);
                            objSection2.UpdateTestDesc("SRQ/gp is not sent next immediate to SRQ/rpr packet", -1);
                        }
                        qITest.AddTest(objSection2);
                        // Section 3 runs only when step 2 accepted a packet, regardless of the
                        // result stored for section 2.
                        if ((objLast_Item != null))
                        {
                            // Searches the whole capture, not just the negotiation phase, for a
                            // reply after the accepted packet matching SRQ_Ack_Null_Nack_0x5x.
                            QIMsg objfinal = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objLast_Item, MsgDecodedEnum.SRQ_Ack_Null_Nack_0x5x);
                            if ((objfinal != null))
                            {
                                // Integer msgType 65511 gives PASS; 65535, 65513 or 65512 give
                                // FAIL; any other value sets no result but still records the
                                // description and timing.
                                if ((int)objfinal.msgType == 65511)
                                    objSection3.UpdateTestResult(TestResult.PASS);
                                else if (((int)objfinal.msgType == 65535) || ((int)objfinal.msgType == 65513) || ((int)objfinal.msgType == 65512))
                                    objSection3.UpdateTestResult(TestResult.FAIL);
                                objSection3.UpdateTestDesc("Response for SRQ/gp packet is " + objfinal.msgType.ToString(), -1);

                                ModuleHelper.Map_TestResult_Index_Timing(objSection3, objfinal.GlobalPktIndex, objfinal.dStartTime, objfinal.dStartTime);
                            }
                            else
                            {
                                // A missing reply is graded INVALID, not FAIL.
                                objSection3.UpdateTestResult(TestResult.INVALID);
                                objSection3.UpdateTestDesc("No response was generated for SRQ/gp packet, verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            objSection3.UpdateTestDesc("Tester unable to send SRQ/gp packet ,Verify the setup and rerun", -1);
                            objSection3.UpdateTestResult(TestResult.INVALID);

                        }
                        qITest.AddTest(objSection3);
                       
                    }
                    else
                    {
                        // With no TargetIdentifi request, section 2 is INVALID and section 3 is
                        // never evaluated or added.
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
                // Exceptions are logged with the test case enum and not rethrown; sections added
                // before the throw remain and false is returned.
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
            // One expected element: a SpecificRequest decoded as SRQ_GP, with false and 1 passed
            // as given.
            StatusMessageElement newStatusMsg = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.SRQ_GP);
            newStatusMsg.strReceivedExpData = "Tester sent SRQ/GP data packet.";
            newStatusMsg.strNotreceivedExpData = "Tester yet to send SRQ/GP data packet, please adjust the coil!";
            ListstatusMsgs.Add(newStatusMsg);

            // Wraps the single element with the value 1 into the StatusMessage that
            // ExecuteTestcase waits on.
            return (new StatusMessage(ListstatusMsgs, 1));
        }
        #endregion
    }
}
