/*
 * Performs a tester session that sends a specific request built from the SRQ additional-data
 * bytes, then grades the captured messages in three dependent sections. ExecuteTestcase starts the
 * service, starts the test, issues a coupling change and a motion stop separated by a pause, waits
 * on AddStatusMsgs' status message and stores the capture in qIvalidationhelpers. ValidateTest
 * grades the first stored capture and writes sections into testCase.TestResultObject. testCase
 * must be assigned beforehand, and ExecuteTestcase must run with the test selected or validation
 * reports INVALID. The boolean returns are false whenever the methods return; results are read
 * from the result object.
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
    class TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_007 : iTestCase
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
        /// Each selected ExecuteTestcase run appends one capture here; ValidateTest looks only at
        /// index 0.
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
        /// Initializes a new instance of the <see cref="TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_007" /> class.
        /// </summary>
        public TD_8_3_7_TEST_PTX_CPX_NEG_S07_RES_007()
        {
            // Because the list is created here, qIvalidationhelpers is non-null unless set to null
            // through its setter.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region "ExecuteTestcase()"

        /// <summary>
        /// It will execute the Test case and return Status
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Stays false through the method; the run's outcome is carried by the stored capture.
            bool functionReturnValue = false;
            // The service starts before selection is checked, so an unselected test still starts
            // and stops it without capturing.
            m_ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            // If not selected, nothing is stored and automatic-mode validation later marks the
            // result INVALID with the incomplete-capture message.
            if ((testCase.TestResultObject.m_IsSelected))
            {
                List<byte> l_additionalData = new List<byte>();
                // EnumDecodeV_1_3's list replaces the empty one; bytes 4 and 202 are then appended
                // in that order.
                l_additionalData = this.ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                l_additionalData.Add(4); 
                l_additionalData.Add(202); 
                // The additional data is the sixth argument; the rest are fixed values for this
                // case.
                m_ObjComm.StartTestCase_V_1_3(7, CoilType.RXcoil, SectionID.TransferPhase_PointToPoint_Negotiation, false, true, l_additionalData, false, -1, true, 0, false, false, -1);
                
                // Keep this before the WaitFor(500) pause and the Stop_CoilMotion request, which
                // depend on this order.
                m_ObjComm.Pol_UserInteractions(TestAction.Decrease_CoilCouplingStrength, CoilType.PRIMARY_COIL, true, true);

                m_ObjComm.WaitFor(500);
                
                m_ObjComm.Pol_UserInteractions(TestAction.Stop_CoilMotion, CoilType.RXcoil, true, true);

                // Waits through waitforvalidMsgs for the element from AddStatusMsgs, which expects
                // a SpecificRequest decoded as SRQ_RP and holds operator prompts for the received
                // and not-yet-received states.
                m_ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Getupdatedmsgs is called after the wait, and the capture is tagged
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
            // Nothing is graded or written in manual mode; false is returned.
            if (((ModuleHelper.IsManualMode == false)))
            {
                if ((qIvalidationhelpers.Count > 0))
                {
                    // Grades only the first capture into TestResultObject via the overload.
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's own TestResult back to UpdateTestResult after
                    // grading, not the overload's return value, which is false.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached with an empty list, when no selected run has been executed.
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
        /// Section 2:  Verify SRQ Data Packet for rp 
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
                // Each section is added to qITest only when its branch is reached: phase failure
                // adds section 1, a missing TargetIdentifi request adds 1 and 2, and the full path
                // adds all three.
                QITestResult objSection1 = new QITestResult("TD_8_3_7 : Verify Negotiation Phase", 1);
                QITestResult objSection2 = new QITestResult("TD_8_3_7 : Verify SRQ packet", 2);
                QITestResult objSection3 = new QITestResult("TD_8_3_7 : Verify the Response of SRQ packet", 3);

                QIPhaseControl objtemp = null;
                // Step 1 Verify transition of Test Bench into Negotiation Phase
                objtemp = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl,Phase_Type.Negotiation_Phase, MsgType.SpecificRequest, 5, MsgDecodedEnum.SRQ_RP, false);
                if (objtemp != null)
                {
                    objSection1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(objSection1);


                    // Step 2 Verify Format SRQ Request rp 
                    QIMsg i_Expectedmsg_Negotiation = null;
                    QIMsg objLast_Item = null;
                    // Only messages inside the found phase are searched for a SpecificRequest with
                    // a TargetIdentifi element, last argument 2.
                    i_Expectedmsg_Negotiation = ObjComm.objhelper.GetExpectedQIMessage(objtemp.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.TargetIdentifi, 2);

                    if ((i_Expectedmsg_Negotiation != null))
                    {
                        // GetImmediateQImsg yields the candidate relative to the message from step
                        // 2; it counts only if non-null and its msgType matches
                        // MsgType.SpecificRequest as an integer.
                        QIMsg objdp = ObjComm.objhelper.GetImmediateQImsg(objtemp.qIMsgs, i_Expectedmsg_Negotiation, true, MsgDecodedEnum.TargetIdentifi);

                        if (((objdp != null) && (Convert.ToInt32(objdp.msgType) == (int)MsgType.SpecificRequest)))
                        {
                            QIMsgElement objqi = ObjComm.objhelper.GetQIdecodedElement(objdp.iMsgElements, MsgDecodedEnum.TargetIdentifi);
                            // A decoded target value of 4 accepts the packet; anything else leaves
                            // objLast_Item null. If GetQIdecodedElement returns null this read
                            // throws into the catch, leaving only section 1 added.
                            if ((objqi.DecodedVal == 4))

                            {
                                objLast_Item = objdp;

                                // Target value 4 with 3, 10 and -1 go to VerifySpecificRequest;
                                // UpdateTestResult(PASS) follows on the same section.
                                ObjComm.objhelper.VerifySpecificRequest(objSection2, objLast_Item, 4, 3, 10, -1);
                                objSection2.UpdateTestResult(TestResult.PASS);
                                objSection2.UpdateTestDesc("Tester sent SRQ/rp data packet at " + ModuleHelper.FormatTime(objLast_Item.dStartTime, Units.MS), -1);
                                objSection2.UpdateTestDesc("SRQ/rp is sent next immediate to SRQ/rpr packet", -1);

                                // The same start time is used as both timing bounds, tying section
                                // 2 to one instant at GlobalPktIndex.
                                ModuleHelper.Map_TestResult_Index_Timing(objSection2, objLast_Item.GlobalPktIndex, objLast_Item.dStartTime, objLast_Item.dStartTime);
                            }
                            else
                            {
                                // objLast_Item stays null here, so section 3 becomes INVALID as
                                // unable to send.
                                objSection2.UpdateTestResult(TestResult.INVALID);
                                objSection2.UpdateTestDesc("SRQ/rp is not sent next immediate to SRQ/rpr packet", -1);
                            }


                        }
                        else
                        {
                            objSection2.UpdateTestResult(TestResult.INVALID);
                            objSection2.UpdateTestDesc("SRQ/rp is not sent next immediate to SRQ/rpr packet", -1);
                        }
                        qITest.AddTest(objSection2);
                        // Whether section 3 is evaluated depends only on step 2 having accepted a
                        // packet.
                        if ((objLast_Item != null))
                        {
                            // The reply is sought in the full capture after the accepted packet,
                            // matching SRQ_Ack_Null_Nack_0x5x.
                            QIMsg objfinal = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objLast_Item, MsgDecodedEnum.SRQ_Ack_Null_Nack_0x5x);
                            if ((objfinal != null))
                            {
                                // As integers, 65511 gives PASS and 65535, 65513 or 65512 give
                                // FAIL; other values set no result while description and timing
                                // are still recorded.
                                if ((int)objfinal.msgType == 65511)
                                    
                                    objSection3.UpdateTestResult(TestResult.PASS);
                                
                                else if (((int)objfinal.msgType == 65535) || ((int)objfinal.msgType == 65513) || ((int)objfinal.msgType == 65512))
                                    
                                    objSection3.UpdateTestResult(TestResult.FAIL);
                                objSection3.UpdateTestDesc("Response for SRQ/rp packet is " + objfinal.msgType.ToString(), -1);


                                ModuleHelper.Map_TestResult_Index_Timing(objSection3, objfinal.GlobalPktIndex, objfinal.dStartTime, objfinal.dStartTime);


                            }
                            else
                            {
                                // Absence of a matching reply is graded INVALID rather than FAIL.
                                objSection3.UpdateTestResult(TestResult.INVALID);
                                objSection3.UpdateTestDesc("No response was generated for SRQ/rp packet, verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            objSection3.UpdateTestDesc("Tester unable to send SRQ/rp packet ,Verify the setup and rerun", -1);
                            objSection3.UpdateTestResult(TestResult.INVALID);

                        }
                        qITest.AddTest(objSection3);
                       
                    }
                    else
                    {
                        // No TargetIdentifi request: section 2 is INVALID and section 3 is skipped
                        // entirely.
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
                // Logs any exception with the test case enum and swallows it; already-added
                // sections remain and false is returned.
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
            // The only expected element: a SpecificRequest decoded as SRQ_RP, with false and 1
            // passed as given.
            StatusMessageElement newStatusMsg = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.SRQ_RP);
            newStatusMsg.strReceivedExpData = "Tester sent SRQ/RP data packet.";
            newStatusMsg.strNotreceivedExpData = "Tester yet to send SRQ/RP data packet, please adjust the coil!";
            ListstatusMsgs.Add(newStatusMsg);
            
            // This one-element StatusMessage, with the value 1, is what ExecuteTestcase passes to
            // waitforvalidMsgs.
            return (new StatusMessage(ListstatusMsgs, 1));
        }
        #endregion

    }
}
