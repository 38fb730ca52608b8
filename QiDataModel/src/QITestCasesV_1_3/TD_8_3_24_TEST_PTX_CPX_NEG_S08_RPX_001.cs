/*
 * Runs and judges a negotiation test in which the tester sends an SRQ/rp packet that sets a new
 * reference power, and a NAK reply is the passing outcome. ExecuteTestcase builds a list of
 * enabled values, starts the case with it, and walks the user through placing the PRU and adding
 * the PTC coil. It then waits for the SRQ listed by AddStatusMsgs and stores the capture.
 * ValidateTest uses the first stored capture to find the negotiation phase, check that the SRQ's
 * reference power element is 20, and judge the reply, adding up to three sub-results. Validation
 * depends on ExecuteTestcase having stored a capture first.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_24_TEST_PTX_CPX_NEG_S08_RPX_001 : iTestCase
    {
        #region Properties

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

        private TestCaseDetails testObj = null;

        /// <summary>
        /// One capture is added per selected run; validation reads only the first.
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
        public TD_8_3_24_TEST_PTX_CPX_NEG_S08_RPX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Testcase Execution

        public bool ExecuteTestcase()
        {
            bool bRetval = false;

            // Start_Service and Stop_Service run on every call, selected or not.
            ObjComm.Start_Service(testCase.TestId);

            // Unselected runs store nothing, which later makes ValidateTest mark the test
            // undetermined.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> enabled_enums = new List<byte>();

                enabled_enums = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);

                // The list returned by EnumDecodeV_1_3 for SRQ gets 4 and 20 appended before it
                // goes to StartTestCase_V_1_3. The same numbers reappear in validation: 20 is the
                // expected reference power value, and 4 is the RPR value used to find the SRQ.
                enabled_enums.Add((byte)4);

                enabled_enums.Add((byte)20);

                ObjComm.StartTestCase_V_1_3(24, CoilType.PTC, SectionID.SECTION_S08, false, true, enabled_enums, false);

                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.PRU, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Add, CoilType.PTC, true, true);

                // Waits for the SRQ described by AddStatusMsgs before the messages are collected.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

				qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTC));


            }

            ObjComm.Stop_Service(testCase.TestId);

            return bRetval;
        }



        public bool ValidateTest()
        {
            bool bRetval = false;

            // Manual mode skips validation and leaves the result object unchanged.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRetval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture marks the whole test undetermined with a rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }

            }

            return bRetval;
        }

        /// <summary>
        /// Each step depends on the packet found by the previous one. Exceptions are logged, and
        /// sub-results already added stay on qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetval = false;
            try
            {

                QITestResult qITest1 = new QITestResult("TD_8_3_24 : Verify Negotiation Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_3_24 : Verify SRQ/RP packet", 2);
                QITestResult qITest3 = new QITestResult("TD_8_3_24 : Verify the Response of SRQ/RP packet", 3);

                //Verify the  NegotiationPhase
                QIPhaseControl qIphaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.SpecificRequest,
                    20,
                    MsgDecodedEnum.ReferencePowerDenominator_RP_MD, false);

                // Null means no negotiation phase held an SRQ whose RP element is 20. Only
                // sub-result 1 is then added, as undetermined.
                if (qIphaseControl != null)
                {
                    qITest1.UpdateTestResult(TestResult.PASS);

                    qITest.AddTest(qITest1);

                    // Inside the phase, the SRQ is found by its RPR element having value 4, not by
                    // its RP value.
                    QIMsg temp_qIMsg = ObjComm.objhelper.GetExpectedQIMessage(qIphaseControl.qIMsgs, MsgType.SpecificRequest,
                        MsgDecodedEnum.ReferencePowerNumerator_RPR_MD, 4);

                    if (temp_qIMsg != null)
                    {
                        qITest2.UpdateTestResult(TestResult.PASS);

                        qITest2.UpdateTestDesc("Tester sent SRQ/rp at " + ModuleHelper.FormatTime(temp_qIMsg.dStartTime));

                        // The PASS set just above is provisional. The SRQ's RP element must also
                        // decode to 20, or step 2 becomes undetermined. A missing element also
                        // gives undetermined and adds no value description.
                        QIMsgElement srq_val = ObjComm.objhelper.GetQIdecodedElement(temp_qIMsg.iMsgElements, MsgDecodedEnum.ReferencePowerDenominator_RP_MD);
                        if (srq_val != null && srq_val.DecodedVal == 20)
                            qITest2.UpdateTestResult(TestResult.PASS);
                        else
                            qITest2.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                        if (srq_val != null)
                            qITest2.UpdateTestDesc("Tester set New reference power value to " + srq_val.DecodedVal.ToString("#0.##"));

                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, temp_qIMsg.GlobalPktIndex, temp_qIMsg.dStartTime, temp_qIMsg.dStopTime);

                        qITest.AddTest(qITest2);

                        // The reply is looked up across the whole capture rather than only within
                        // the phase.
                        QIMsg qImessageResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, temp_qIMsg, MsgDecodedEnum.IdentificationBlockSize_5_MD);

                        if (qImessageResponse != null)
                        {
                            // NAK passes, while ACK, ExpectedIdentificationBlockSize_5 and
                            // InvalidResponse fail. Any other type keeps the sub-result as created
                            // but is still named in the description.
                            if (qImessageResponse.msgType == MsgType.NAK)
                                qITest3.UpdateTestResult(TestResult.PASS);
                            else if (qImessageResponse.msgType == MsgType.ACK || qImessageResponse.msgType == MsgType.ExpectedIdentificationBlockSize_5 ||
                                qImessageResponse.msgType == MsgType.InvalidResponse)
                                qITest3.UpdateTestResult(TestResult.FAIL);

                            qITest3.UpdateTestDesc("Response for SRQ/RP packet is " + qImessageResponse.msgType.ToString());

                            // Step 3's timing points at the reply packet, not at the SRQ.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest3, qImessageResponse.GlobalPktIndex, qImessageResponse.dStartTime, qImessageResponse.dStopTime);
                        }
                        else
                        {
                            qITest3.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                            qITest3.UpdateTestDesc("No response was generated for SRQ/RP packet, verify the setup and rerun");
                        }

                        qITest.AddTest(qITest3);

                    }
                    else
                    {
                        // Reached when the phase exists but holds no SRQ with RPR value 4.
                        qITest2.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");

                        qITest2.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                        qITest.AddTest(qITest2);
                    }
                }
                else
                {    
                    qITest1.UpdateTestDesc("Could not find SRQ/rp with New Reference Power value set to 20W");
                    qITest1.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                    qITest.AddTest(qITest1);
                }
                   
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return bRetval;

        }

        /// <summary>
        /// Builds the wait condition for ExecuteTestcase: one SRQ keyed on the
        /// IdentificationBlockSize_5 element, with the texts shown while waiting and on arrival.
        /// The count of 1 matches that one element.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement srq_rp_pkt = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.IdentificationBlockSize_5_MD);

            srq_rp_pkt.strReceivedExpData = "Tester sent SRQ/Rp data packet.";
            srq_rp_pkt.strNotreceivedExpData = "Tester yet to send SRQ/Rp data packet, please adjust the coil!";

            StatusMessageElements.Add(srq_rp_pkt);
            
            return new StatusMessage(StatusMessageElements, 1);
        }
        #endregion
     
    }
}
