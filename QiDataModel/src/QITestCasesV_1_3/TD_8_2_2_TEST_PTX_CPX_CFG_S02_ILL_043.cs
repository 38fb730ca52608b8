/*
 * Runs one compliance test in which the tester sends a Prop/16 packet over the BPP coil and then
 * grades the base station's response. ExecuteTestcase opens the service, builds the payload from
 * the decoded PROP_16 bytes plus padding bytes, prompts the operator to place and remove the
 * object, waits for traffic and stores the capture as one QIvalidationhelper. ValidateTest()
 * grades the first stored helper through its overload, which adds a Prop/16 packet check and a
 * T_terminate check to TestResultObject. The capture must exist before validation, or the result
 * is set to INVALID. Both methods return false on every path, so the verdict is read from the
 * result object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_043 : iTestCase
    {
        #region "Variables"
        //Communication object
        private QI_TesterCommCfg m_ObjComm = null;
        //testcase object
        private TestCaseDetails testObj = null;
        // Validatation helper reference 
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region "Properties"
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        #endregion

        //Default Contructor
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_043()
        {
            // The helper list starts empty; ValidateTest() uses its count to tell whether a
            // capture was stored.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public Boolean ExecuteTestcase()
        {
            bool functionReturnValue = false;

            // Paired with Stop_Service at the end; both run even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            // Nothing is sent and no helper is stored for an unselected test.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // The frame is the bytes decoded for PROP_16 followed by UpdatePayload(196): if
                // the decode gives [p] and the padding call gives [a, b], the list sent is [p, a,
                // b].
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_16);
                payload.AddRange(ObjComm.objhelper.UpdatePayload(196));
                ObjComm.StartTestCase_V_1_3(2, CoilType.BPP, SectionID.DEFAULT, false, true, payload, false, -1, true, 0, false, false, -1);
                //adding option for user interaction responses if manual mode is selected.
                ObjComm.Pol_UserInteractions(TestAction.INDUCE_BPP, CoilType.BPP, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.REMOVE_OBJ_FROM_BPP, CoilType.BPP, true, true);
                // Waits for the capture with the single expected Prop/16 entry from AddStatusMsgs;
                // the messages are read only afterwards through Getupdatedmsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Each run appends another helper, but grading reads only index 0, so a rerun on
                // the same instance is judged on its first capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BPP));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return functionReturnValue;
        }

        public Boolean ValidateTest()
        {
            bool functionReturnValue = false;
            // Manual mode skips grading entirely and leaves the result object untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result's current TestResult back through UpdateTestResult after
                    // the overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            return functionReturnValue;
        }

        public Boolean ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            try
            {

                QITestResult m_BPP_Informational_H = new QITestResult("TD_8_2_2 : Verify Proprietary 16 packet", 1);
                QITestResult m_L_terminate_Value = new QITestResult("TD_8_2_2 : Measure T_terminate");

                // An informational phase leads to the normal check; its absence leads to the
                // illegal-packet path at the end.
                QIPhaseControl m_info_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.INFORMATIONAL);
                if (m_info_phase != null)
                {
                    QIMsg m_bpp_inform_h = ObjComm.objhelper.GetExpectedPacketfromPhase(m_info_phase, MsgType.QI_PROP_16);
                    if (m_bpp_inform_h != null)
                    {
                        // The packet's global index and timing are mapped onto the sub-result
                        // before it is marked PASS.
                        ModuleHelper.Map_TestResult_Index_Timing(m_BPP_Informational_H, m_bpp_inform_h.GlobalPktIndex, m_bpp_inform_h.dStartTime, m_bpp_inform_h.dStopTime);
                        m_BPP_Informational_H.UpdateTestResult(TestResult.PASS);
                        m_BPP_Informational_H.UpdateTestDesc("Tester sent Prop/16 packet at " + ModuleHelper.FormatTime(m_bpp_inform_h.dStartTime));
                        qITest.AddTest(m_BPP_Informational_H);


                        // The presence-list phase is searched with the informational phase's index
                        // and 1 as extra arguments.
                        QIPhaseControl m_presence_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PRESENCE_LIST, m_info_phase.index, 1);
                        if (m_presence_phase != null)
                        {
                            QIMsg m_pres_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(m_presence_phase, MsgType.QI_POL, 1);
                            // GetT_terminate measures from the Prop/16 message to the ping message
                            // and sets the sub-result itself.
                            ObjComm.objhelper.GetT_terminate(m_L_terminate_Value, m_pres_msg, m_bpp_inform_h);
                            qITest.AddTest(m_L_terminate_Value);
                        }
                        else
                        {
                            // With no presence-list phase found, T_terminate is recorded as FAIL
                            // with the 28 ms text.
                            m_L_terminate_Value.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            m_L_terminate_Value.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(m_L_terminate_Value);
                        }

                    }
                    else
                    {
                        // A missing Prop/16 packet is treated as a setup problem: INVALID, not
                        // FAIL.
                        m_BPP_Informational_H.UpdateTestResult(TestResult.INVALID);
                        m_BPP_Informational_H.UpdateTestDesc("Tester unable to send Proprietary packet,Verify the setup and rerun");
                        qITest.AddTest(m_BPP_Informational_H);
                    }
                }
                else
                {
                    // Without an informational phase, ValidateIllegalPacketsTermination_ID decides
                    // the packet sub-result using the Prop/16 message length, and no T_terminate
                    // entry is added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(m_BPP_Informational_H, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.QI_PROP_16));
                    qITest.AddTest(m_BPP_Informational_H);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and not rethrown; sub-results already
                // added stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MES, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Builds the one expected entry for PROP_16 with the texts for its received and
        /// not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.QI_PROP_16, false, 1);
            statusMessageElement.strReceivedExpData = "Tester sent Prop/16 data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send Prop/16 data packet, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement);

            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
