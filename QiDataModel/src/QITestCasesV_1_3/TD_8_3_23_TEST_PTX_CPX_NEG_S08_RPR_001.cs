/*
 * Runs and judges a negotiation test in which the tester sends an SRQ/rpr packet and a NAK reply
 * is the passing outcome. ExecuteTestcase starts the service, asks the user to place the PRU and
 * add the PTC coil, waits for the SRQ/rpr listed in AddStatusMsgs, and stores the capture as a
 * QIvalidationhelper. ValidateTest reads the first stored helper, finds the negotiation phase and
 * the SRQ/rpr within it, and judges the reply. Up to three numbered sub-results are added to the
 * test's result object. ExecuteTestcase must run first, since validation only sees the captures it
 * stored.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_23_TEST_PTX_CPX_NEG_S08_RPR_001 : iTestCase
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
        /// One capture is added per selected run; validation uses only the first.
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
        public TD_8_3_23_TEST_PTX_CPX_NEG_S08_RPR_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Testcase Execution

        public bool ExecuteTestcase()
        {
            bool bRetval = false;

            // The service is started and stopped on every call, whether or not the test is
            // selected.
            ObjComm.Start_Service(testCase.TestId);

            // Unselected runs store no capture, so ValidateTest later reports that messages were
            // not captured.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
               

                ObjComm.StartTestCase_V_1_3(23, CoilType.PTC, SectionID.SECTION_S08, false, true, null, false);

                // The PRU is placed before the PTC coil is added, with WaitFor(500) between the
                // two steps.
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.PRU, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Add, CoilType.PTC, true, true);

                // Waits for the single SRQ/rpr packet from AddStatusMsgs before collecting the
                // messages.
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
                    // An empty capture list marks the whole test undetermined and adds a rerun
                    // hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }

            }

            return bRetval;
        }

        /// <summary>
        /// Each step needs the packet found by the step before it. Exceptions are logged, and
        /// sub-results added earlier stay on qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetval = false;
            try
            {

                QITestResult qITest1 = new QITestResult("TD_8_3_23 : Verify Negotiation Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_3_23 : Verify SRQ/RPR packet", 2);
                QITestResult qITest3 = new QITestResult("TD_8_3_23 : Verify the Response of SRQ/RPR packet", 3);

                //Verify the  NegotiationPhase
                QIPhaseControl qIphaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.SpecificRequest,
                    2,
                    MsgDecodedEnum.ReferencePowerNumerator_RPR_MD, false);

                // Null means no negotiation phase held an SRQ whose RPR element has value 2. Only
                // sub-result 1 is then recorded, as undetermined.
                if (qIphaseControl != null)
                {
                    qITest1.UpdateTestResult(TestResult.PASS);

                    qITest.AddTest(qITest1);

                    // Looks only inside that phase for the SRQ whose RPR element has value 2.
                    QIMsg temp_qIMsg = ObjComm.objhelper.GetExpectedQIMessage(qIphaseControl.qIMsgs, MsgType.SpecificRequest,
                        MsgDecodedEnum.ReferencePowerNumerator_RPR_MD, 2);

                    if (temp_qIMsg != null)
                    {
                        qITest2.UpdateTestResult(TestResult.PASS);

                        qITest2.UpdateTestDesc("Tester sent SRQ/rpr at " + ModuleHelper.FormatTime(temp_qIMsg.dStartTime));

                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, temp_qIMsg.GlobalPktIndex, temp_qIMsg.dStartTime, temp_qIMsg.dStopTime);

                        qITest.AddTest(qITest2);

                        // The reply is searched for in the whole capture, not only in the phase.
                        QIMsg qImessageResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, temp_qIMsg, MsgDecodedEnum.IdentificationBlockSize_5_MD);

                        if (qImessageResponse != null)
                        {
                            // NAK passes, while ACK, ExpectedIdentificationBlockSize_5 and
                            // InvalidResponse fail. Other types keep the sub-result as created but
                            // are still named in the description.
                            if (qImessageResponse.msgType == MsgType.NAK)
                                qITest3.UpdateTestResult(TestResult.PASS);
                            else if (qImessageResponse.msgType == MsgType.ACK || qImessageResponse.msgType == MsgType.ExpectedIdentificationBlockSize_5 ||
                                qImessageResponse.msgType == MsgType.InvalidResponse)
                                qITest3.UpdateTestResult(TestResult.FAIL);

                            qITest3.UpdateTestDesc("Response for SRQ/RPR packet is " + qImessageResponse.msgType.ToString());

                            // Step 3's timing points at the reply packet, whereas step 2 points at
                            // the SRQ itself.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest3, qImessageResponse.GlobalPktIndex, qImessageResponse.dStartTime, qImessageResponse.dStopTime);
                        }
                        else
                        {
                            qITest3.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);

                            qITest3.UpdateTestDesc("No response was generated for SRQ/RPR packet, verify the setup and rerun");
                        }

                        qITest.AddTest(qITest3);

                    }
                    else
                    {
                        // Reached when the phase was found but the SRQ lookup inside it returned
                        // nothing.
                        qITest2.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        qITest2.UpdateTestResult(TestResult.TEST_RESULT_UNDETERMINED);
                        qITest.AddTest(qITest2);
                    }
                }
                else
                {

                    qITest1.UpdateTestDesc("Could not find SRQ/rpr packet");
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
        /// Builds the wait condition for ExecuteTestcase: a single SRQ keyed on the RPR element,
        /// with texts for received and still missing. The count of 1 matches that one element.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement srq_rpr_pkt = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.ReferencePowerNumerator_RPR_MD);

            srq_rpr_pkt.strReceivedExpData = "Tester sent SRQ/rpr data packet.";
            srq_rpr_pkt.strNotreceivedExpData = "Tester yet to send SRQ/rpr data packet, please adjust the coil!";

            StatusMessageElements.Add(srq_rpr_pkt);

            return new StatusMessage(StatusMessageElements, 1);
        }
        #endregion
    }
}
