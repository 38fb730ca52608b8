/*
 * Runs and validates the end-power-transfer test configured with the EPT_REP option.
 * ExecuteTestcase starts the BSS transmission, then EPT data transmission on the nominal coil,
 * waits for a PROP message and keeps the captured messages as one QIvalidationhelper.
 * ValidateTest() skips manual mode and validates only the first stored helper through the
 * two-argument overload. That overload finds the phase holding the EPT packet, checks its reason
 * value, the timing of repeated PROP packets and the termination time, and adds the subresults to
 * the test's result object. Execution must run before validation, or the case becomes NOT_TESTED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using QiDataModel.QITestCases;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_011 : iTestCase
    {
        /// <summary>
        /// Tester communication object, set from GetTesterCommCfgObject in the constructor and used
        /// by both execution and validation.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase appends one helper per selected run; ValidateTest reads only index 0, so
        /// later captures are ignored unless the list is cleared.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The service is started and stopped around the run even when the case is not selected;
        /// the returned flag is never set and stays false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> enc_enum = new List<byte>();
                // The EPT_REP option bytes replace the empty list created above and go unchanged
                // to StartTestCase_V_1_3.
                enc_enum = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_REP);
                ObjComm.StartTestCase_V_1_3(3, AppFrameWork.CoilType.Nominal, TeldeVio.SectionID.Communication_Phase, false, true, enc_enum, false);
                // BSS transmission with no coil comes first, then WaitFor(500), then EPT data
                // transmission on the nominal coil.
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.MSGACTION_START_BSS_TX, AppFrameWork.CoilType.NONE);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.MSGACTION_START_EPT_DATA_TX, AppFrameWork.CoilType.Nominal);
                // Waits up to the one-minute timing parameter for the PROP message described by
                // AddStatusMsgs, then wraps the updated messages as this run's single helper.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.Nominal));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bResult;
        }
        public Boolean ValidateTest()
        {
            bool bResult = false;
            // Manual mode leaves the result object untouched and returns false.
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
                    // An empty list means nothing was captured, for example because the case was
                    // not selected, so the case is NOT_TESTED rather than failed.
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bResult;
        }
        /// <summary>
        /// Test Case : TD 08.3.3 Test-PTx-CPx-NEG-S07-EPT-011 Version 1.3 V_1_3
        /// </summary>
        public Boolean ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Adds one subresult to qITest when the phase or packet is missing, or three when both
            // are found; failures inside are logged and the flag stays false.
            Boolean bResult = false;
            try
            {
                QITestResult rep_test = new QITestResult("TD_8_3_3 : Verify EPT/rep packet", 1);
                QITestResult T_terminate = new QITestResult("TD_8_3_3 : Verify T-terminate", 2);
                QITestResult Consecutive_EPT = new QITestResult("TD_8_3_3 : Verify consecutive EPT packets", 3);
                // If a Negotiation_Phase holding EndPowerTransfer exists, the Power_Transfer_Phase
                // lookup before its index is used instead; otherwise a Power_Transfer_Phase
                // holding EndPowerTransfer is searched for with the extra argument 1.
                QIPhaseControl Negotiation_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, ExpectedmsginPhase: MsgType.EndPowerTransfer);
                if (Negotiation_phase == null)
                    Negotiation_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 1, ExpectedmsginPhase: MsgType.EndPowerTransfer);
                else
                    Negotiation_phase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, Negotiation_phase.index);
                if (Negotiation_phase != null)
                {
                    // The EPT_Reason of this PROP packet decides the first subresult.
                    QIMsg packet = ObjComm.objhelper.GetExpectedPacketfromPhase(Negotiation_phase, MsgType.PROP);
                    if (packet != null)
                    {
                        QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(packet.iMsgElements, MsgDecodedEnum.EPT_Reason);
                        // Only an EPT_Reason of 12 passes; any other value gives NOT_TESTED, not
                        // FAIL.
                        if (element.ParamValue == 12)
                        {
                            rep_test.UpdateTestResult(AppFrameWork.TestResult.PASS);
                            rep_test.UpdateTestDesc("Tester sent EPT/rep data packet at " + ModuleHelper.FormatTime(packet.dStartTime));
                        }
                        else
                        {
                            rep_test.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                            rep_test.UpdateTestDesc("Tester unable to send EPT/rep data packet.");
                        }
                        // Packet index and timing are attached after the verdict but before the
                        // subresult is added, so both branches carry them.
                        ModuleHelper.Map_TestResult_Index_Timing(rep_test, packet.GlobalPktIndex, packet.dStartTime, packet.dStopTime);
                        qITest.AddTest(rep_test);

                        // The last PROP message in the phase becomes the end point passed to
                        // GetT_terminate; null is passed when there are none.
                        List<QIMsg> msgs = Negotiation_phase.qIMsgs.FindAll(x => x.msgType == MsgType.PROP);
                        if (msgs.Count > 0)
                        {
                            packet = msgs.Last();
                        }
                        else
                            packet = null;

                        // The description is set before the spacing check, which uses the
                        // arguments 60 and 20 on the same subresult.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(Consecutive_EPT, msgs);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(Consecutive_EPT, msgs, 60, 20);
                        qITest.AddTest(Consecutive_EPT);

                        // The Selection_Phase looked up relative to the found phase's index
                        // supplies the BSD packet that starts the T-terminate measurement.
                        QIPhaseControl Previous_Negotiation = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Selection_Phase, Negotiation_phase.index, 1, MsgType.EndPowerTransfer);
                        if (Previous_Negotiation != null)
                        {
                            QIMsg T_Terminate_Packet = ObjComm.objhelper.GetExpectedPacketfromPhase(Previous_Negotiation, MsgType.BSD, 1);
                            ObjComm.objhelper.GetT_terminate(T_terminate, T_Terminate_Packet, packet);
                            qITest.AddTest(T_terminate);
                        }
                        else
                        {
                            // Without that selection phase no start point exists, so T-terminate
                            // is recorded as FAIL.
                            T_terminate.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");// Tterminate
                            T_terminate.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            qITest.AddTest(T_terminate);
                        }
                    }
                    else
                    {
                        // A phase without a PROP packet adds only the first subresult, as
                        // NOT_TESTED.
                        rep_test.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                        rep_test.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                        qITest.AddTest(rep_test);
                    }
                }
                else
                {
                    // No phase found: only the first subresult is added, as NOT_TESTED.
                    rep_test.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                    rep_test.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                    qITest.AddTest(rep_test);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id; subresults already added stay in qITest.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.FWCoreObjects, testCase.TestId.ToString() + " --> ValidateTest()" + ex);
            }
            return bResult;
        }
        // Test case : TD_8_3_3_Test_PTX_CPX_NEG_S07_EPT_011 version 1.3
        public StatusMessage AddStatusMsgs()
        {
            // Defines the one message the execution wait looks for: a PROP message matched on
            // PROP_Type_Identifier, with operator texts for the received and not-yet-received
            // states.
            List<StatusMessageElement> msgElements = new List<StatusMessageElement>();
            StatusMessageElement msgElement1 = new StatusMessageElement(MsgType.PROP, false, 1, MsgDecodedEnum.PROP_Type_Identifier);
            msgElement1.strReceivedExpData = "Tester sent EPT data packet.";
            msgElement1.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            msgElements.Add(msgElement1);
            return new StatusMessage(msgElements);
        }
    }
}
