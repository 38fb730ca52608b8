/*
 * Runs and validates one end-power-transfer negotiation test. ExecuteTestcase configures the
 * tester with the EPT_IF option, starts the BSS and EPT data transmissions, waits for a PROP
 * message, and stores the captured messages as one QIvalidationhelper. ValidateTest() runs only
 * outside manual mode and passes the first stored helper to the two-argument overload. That
 * overload finds the relevant phase, checks the EPT reason value, the spacing of repeated PROP
 * packets and the termination timing, and adds up to three subresults to the test's result object.
 * ExecuteTestcase must fill qIvalidationhelpers before ValidateTest reads it; otherwise the result
 * becomes NOT_TESTED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using QiDataModel.QITestCases;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_003 : iTestCase
    {
        /// <summary>
        /// Tester communication object taken from GetTesterCommCfgObject in the constructor; both
        /// execution and validation go through it and its objhelper.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Capture buffer: ExecuteTestcase appends one helper per selected run, and ValidateTest
        /// reads only index 0, so after a second run without clearing, the first capture is still
        /// the one validated.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Start_Service and Stop_Service bracket the run even when the case is not selected; the
        /// returned flag stays false, and outcomes are recorded only through ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> enc_enum = new List<byte>();
                // The empty list created above is replaced by the encoded EPT_IF option bytes,
                // which go unchanged to StartTestCase_V_1_3 as its sixth argument.
                enc_enum = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_IF);
                ObjComm.StartTestCase_V_1_3(3, AppFrameWork.CoilType.Nominal, TeldeVio.SectionID.Communication_Phase, false, true, enc_enum, false);
                // BSS transmission starts first with no coil; after WaitFor(500), EPT data
                // transmission starts on the nominal coil.
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.MSGACTION_START_BSS_TX, AppFrameWork.CoilType.NONE);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.MSGACTION_START_EPT_DATA_TX, AppFrameWork.CoilType.Nominal);
                // Waits up to the one-minute timing parameter for the PROP message described by
                // AddStatusMsgs; whatever Getupdatedmsgs then returns becomes this run's helper.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.Nominal));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bResult;
        }
        public Boolean ValidateTest()
        {
            bool bResult = false;
            // In manual mode nothing is validated, the result object is left untouched and false
            // is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result the overload left on the result object back through
                    // UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture exists, for example because the case was not selected during
                    // execution, so the case is marked NOT_TESTED rather than failed.
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bResult;
        }
        /// <summary>
        /// Test Case : TD 08.3.3 Test-PTx-CPx-NEG-S07-EPT-003 Version 1.3 V_1_3
        /// </summary>
        public Boolean ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Builds three numbered subresults and adds to qITest only those the checks reach: one
            // when no phase or packet is found, all three otherwise; the returned flag stays
            // false.
            Boolean bResult = false;
            try
            {
                QITestResult EPT_if_test = new QITestResult("TD_8_3_3 : Verify EPT/if packet", 1);
                QITestResult T_terminate = new QITestResult("TD_8_3_3 : Verify T-terminate", 2);
                QITestResult Consecutive_EPT = new QITestResult("TD_8_3_3 : Verify consecutive EPT packets", 3);
                // Phase search: if a Negotiation_Phase holding EndPowerTransfer is found, the
                // Power_Transfer_Phase lookup before its index replaces it; if none is found, a
                // Power_Transfer_Phase holding EndPowerTransfer is searched for with the extra
                // argument 1. A null result from either path skips to the NOT_TESTED branch.
                QIPhaseControl Negotiation_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, ExpectedmsginPhase: MsgType.EndPowerTransfer);
                if (Negotiation_phase == null)
                    Negotiation_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 1, ExpectedmsginPhase: MsgType.EndPowerTransfer);
                else
                    Negotiation_phase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, Negotiation_phase.index);
                if (Negotiation_phase != null)
                {
                    // The PROP packet returned for the phase is the one whose EPT_Reason is
                    // checked.
                    QIMsg packet = ObjComm.objhelper.GetExpectedPacketfromPhase(Negotiation_phase, MsgType.PROP);
                    if (packet != null)
                    {
                        QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(packet.iMsgElements, MsgDecodedEnum.EPT_Reason);
                        // Index and timing of the checked packet are attached before the verdict,
                        // so they are kept whichever branch follows.
                        ModuleHelper.Map_TestResult_Index_Timing(EPT_if_test, packet.GlobalPktIndex, packet.dStartTime, packet.dStopTime);
                        // Only an EPT_Reason value of 2 passes; any other value gives NOT_TESTED,
                        // not FAIL.
                        if (element.ParamValue == 2)
                        {
                            EPT_if_test.UpdateTestResult(AppFrameWork.TestResult.PASS);
                            EPT_if_test.UpdateTestDesc("Tester sent EPT/if data packet at "+ ModuleHelper.FormatTime(packet.dStartTime));
                        }
                        else
                        {
                            EPT_if_test.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                            EPT_if_test.UpdateTestDesc("Tester unable to send EPT/if data packet.");
                        }
                        
                        qITest.AddTest(EPT_if_test);

                        // All PROP messages of the phase are collected; the last one becomes the
                        // end point handed to GetT_terminate, and null is handed over when the
                        // list is empty.
                        List<QIMsg> msgs = Negotiation_phase.qIMsgs.FindAll(x => x.msgType == MsgType.PROP);
                        if (msgs.Count > 0)
                        {
                            packet = msgs.Last();
                        }
                        else
                            packet = null;

                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(Consecutive_EPT, msgs);
                        // The description of the consecutive packets is written first, then their
                        // spacing is checked on the same subresult with the arguments 60 and 20.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(Consecutive_EPT, msgs, 60, 20);
                        qITest.AddTest(Consecutive_EPT);

                        // Looks up a Selection_Phase relative to the found phase's index, with the
                        // extra argument 1 and EndPowerTransfer; its BSD packet is the start point
                        // of the T-terminate measurement.
                        QIPhaseControl Previous_Negotiation = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Selection_Phase, Negotiation_phase.index, 1, MsgType.EndPowerTransfer);
                        if (Previous_Negotiation != null)
                        {
                            QIMsg T_Terminate_Packet = ObjComm.objhelper.GetExpectedPacketfromPhase(Previous_Negotiation, MsgType.BSD, 1);
                            ObjComm.objhelper.GetT_terminate(T_terminate, T_Terminate_Packet, packet);
                            qITest.AddTest(T_terminate);
                        }
                        else
                        {
                            // Without that selection phase there is no start point, so T-terminate
                            // is recorded as FAIL, not NOT_TESTED.
                            T_terminate.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");// Tterminate
                            T_terminate.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            qITest.AddTest(T_terminate);
                        }
                    }
                    else
                    {
                        // Phase found but no PROP packet in it: only the first subresult is added,
                        // as NOT_TESTED.
                        EPT_if_test.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                        EPT_if_test.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                        qITest.AddTest(EPT_if_test);
                    }
                }
                else
                {
                    // No phase found: same outcome as a missing packet, with the description set
                    // before the result here.
                    EPT_if_test.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                    EPT_if_test.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                    qITest.AddTest(EPT_if_test);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id; subresults already added stay in
                // qITest and false is returned.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.FWCoreObjects, testCase.TestId.ToString() + " --> ValidateTest()" + ex);
            }
            return bResult;
        }
        // Test case : TD_8_3_3_Test_PTX_CPX_NEG_S07_EPT_003 version 1.3
        public StatusMessage AddStatusMsgs()
        {
            // Describes the single message ExecuteTestcase waits for: a PROP message matched on
            // PROP_Type_Identifier, with the texts shown once it has arrived and while it has not.
            List<StatusMessageElement> msgElements = new List<StatusMessageElement>();
            StatusMessageElement msgElement1 = new StatusMessageElement(MsgType.PROP, false, 1, MsgDecodedEnum.PROP_Type_Identifier);
            msgElement1.strReceivedExpData = "Tester sent EPT data packet.";
            msgElement1.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            msgElements.Add(msgElement1);
            return new StatusMessage(msgElements);
        }
    }
}
