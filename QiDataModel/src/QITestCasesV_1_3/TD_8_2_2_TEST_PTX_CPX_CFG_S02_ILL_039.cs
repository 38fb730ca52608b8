/*
 * Runs one compliance test in which the tester sends a Prop/7 packet over the BPP coil and then
 * judges how the base station under test reacts. ExecuteTestcase opens the service, sends the
 * payload, walks the operator through placing and removing the object, waits for traffic and
 * stores the capture as one QIvalidationhelper. ValidateTest() later grades the first stored
 * helper through its overload, which adds a packet check and a T_terminate check to the test's
 * result object. ExecuteTestcase must run first, or the empty helper list leads to an INVALID
 * result. Both methods return false on every path, so the verdict is read from TestResultObject.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_039 : iTestCase
    {
        #region "Variables"
        //Communication object
        private QI_TesterCommCfg m_ObjComm = null;

        //testcase object
        private TestCaseDetails testObj = null;

        // Validatation helper reference 
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the bytes from UpdatePayload(120); it is overwritten on each run and read only
        /// inside ExecuteTestcase.
        /// </summary>
        List<byte> payload = new List<byte>();
        #endregion

        #region "Properties"
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        #endregion

        //Default Contructor
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_039()
        {
            // The list starts empty so that ValidateTest can tell whether any capture was stored.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public Boolean ExecuteTestcase()
        {
            bool functionReturnValue = false;
            // Start_Service and the Stop_Service call at the end run whether or not the test is
            // selected, so they always stay paired.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            // An unselected test sends nothing and stores no helper, so a later ValidateTest() in
            // automatic mode marks it INVALID.
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload(120);
                // The frame starts with the byte 120 followed by what UpdatePayload(120) returned:
                // if that call returns [a, b], the list sent is [120, a, b].
                List<byte> payloadbuilder = new List<byte> { 120 };
                payloadbuilder.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(2, CoilType.BPP, SectionID.DEFAULT, false, true, payloadbuilder, false, -1, true, 0, false, false, -1);
                //adding option for user interaction responses if manual mode is selected.
                ObjComm.Pol_UserInteractions(TestAction.INDUCE_BPP, CoilType.BPP, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.REMOVE_OBJ_FROM_BPP, CoilType.BPP, true, true);
                // Waits for the capture with the single expected Prop/7 entry from AddStatusMsgs;
                // the messages are read back only afterwards through Getupdatedmsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Each run appends a new helper, but ValidateTest() reads only index 0, so a
                // repeated run on the same instance is graded on its first capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BPP));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return functionReturnValue;
        }

        public Boolean ValidateTest()
        {
            bool functionReturnValue = false;
            // In manual mode nothing is graded here: the result object is left as it is and false
            // is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result's current TestResult back through UpdateTestResult once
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

                QITestResult m_BPP_Informational_H = new QITestResult("TD_8_2_2 : Verify Proprietary/7 packet", 1);
                QITestResult m_L_terminate_Value = new QITestResult("TD_8_2_2 : Measure T_terminate");

                // Whether an informational phase exists decides between the normal packet check
                // and the illegal-packet path further down.
                QIPhaseControl m_info_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.INFORMATIONAL);
                if (m_info_phase != null)
                {
                    QIMsg m_bpp_inform_h = ObjComm.objhelper.GetExpectedPacketfromPhase(m_info_phase, MsgType.QI_PROP_7);
                    if (m_bpp_inform_h != null)
                    {
                        // Ties the sub-result to the packet's global index and start and stop
                        // times before it is marked PASS.
                        ModuleHelper.Map_TestResult_Index_Timing(m_BPP_Informational_H, m_bpp_inform_h.GlobalPktIndex, m_bpp_inform_h.dStartTime, m_bpp_inform_h.dStopTime);
                        m_BPP_Informational_H.UpdateTestResult(TestResult.PASS);
                        m_BPP_Informational_H.UpdateTestDesc("Tester sent Prop/7 packet at " + ModuleHelper.FormatTime(m_bpp_inform_h.dStartTime));
                        qITest.AddTest(m_BPP_Informational_H);


                        // The presence-list search is given the informational phase's index and 1
                        // as extra arguments.
                        QIPhaseControl m_presence_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PRESENCE_LIST, m_info_phase.index, 1);
                        if (m_presence_phase != null)
                        {
                            QIMsg m_pres_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(m_presence_phase, MsgType.QI_POL, 1);
                            // GetT_terminate fills m_L_terminate_Value from the ping message and
                            // the Prop/7 message; PASS or FAIL is decided there, not here.
                            ObjComm.objhelper.GetT_terminate(m_L_terminate_Value, m_pres_msg, m_bpp_inform_h);
                            qITest.AddTest(m_L_terminate_Value);
                        }
                        else
                        {
                            // No presence-list phase after the packet: T_terminate is recorded as
                            // FAIL with the 28 ms text.
                            m_L_terminate_Value.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            m_L_terminate_Value.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(m_L_terminate_Value);
                        }

                    }
                    else
                    {
                        // The phase exists but holds no Prop/7 packet, so the setup is blamed and
                        // the result is INVALID rather than FAIL.
                        m_BPP_Informational_H.UpdateTestResult(TestResult.INVALID);
                        m_BPP_Informational_H.UpdateTestDesc("Tester failed to send Proprietary packet,Verify the setup and rerun");
                        qITest.AddTest(m_BPP_Informational_H);
                    }
                }
                else
                {
                    // Without an informational phase the verdict is delegated to
                    // ValidateIllegalPacketsTermination_ID with the Prop/7 message length; no
                    // T_terminate entry is added on this path.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(m_BPP_Informational_H, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.QI_PROP_7));
                    qITest.AddTest(m_BPP_Informational_H);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed; sub-results added before
                // the throw stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MES, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Builds the one expected entry for PROP_7 with the texts for its received and
        /// not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.QI_PROP_7, false, 1);
            statusMessageElement.strReceivedExpData = "Tester sent Prop/7 data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send Prop/7 data packet, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement);

            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
