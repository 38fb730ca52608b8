/*
 * Runs tester sequence 21 under a resistive load and grades the captured messages. ExecuteTestcase
 * starts the service and, if the test is selected, runs a START, 500 ms, STOP interaction on the
 * lower coil. It then waits for the prompts built by AddStatusMsgs and stores one capture in
 * qIvalidationhelpers. ValidateTest() passes the first stored capture to the two-argument
 * overload, which appends sub-results to the test's result object. ExecuteTestcase must run first;
 * otherwise the list is empty and the result becomes Warn.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case 21: same load session as test 22 but without a PCH stage; it checks the power
    /// transfer phase, CE/-60 packets and Uro/Vro voltage pairs.
    /// </summary>
    class TD_8_4_21_TEST_PTX_CPX_POW_S12_PCH_001 : iTestCase
    {
        /// <summary>
        /// ExecuteTestcase and ValidateTest both read testCase without a null check, so it must be
        /// set before either is called.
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
        /// The constructor fills this; replacing it through the setter changes the tester used by
        /// every later call.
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
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run and ValidateTest reads only index
        /// 0, so a second run without clearing the list leaves the first capture being graded.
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
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// The list starts empty rather than null, so calling ValidateTest before any run reaches
        /// the Warn branch instead of throwing.
        /// </summary>
        public TD_8_4_21_TEST_PTX_CPX_POW_S12_PCH_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Always returns false; the outcome is carried only by the stored capture and the later
        /// validation.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blnResult = false;
            // Start_Service is always paired with Stop_Service below, whether or not the test is
            // selected.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // This coil value goes to the tester and is stored with the capture; the START
                // call below passes the same value directly.
                CoilType m_PTX_F_Type = CoilType.PTX_Lower;
                // The number 21 picks this test's sequence on the tester and must match the test
                // case number.
                ObjComm.StartTestCase_V_1_3(21, m_PTX_F_Type, SectionID.Section_10, false);
                // The load is switched on before START, so the whole session from START to STOP
                // runs under the resistive load.
                ObjComm.objTester.ResistiveLoadSwitching(true);
                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.PTX_Lower, true);

                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOP, m_PTX_F_Type, true);
                // Waits for the two status elements built by AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The messages are collected only after the wait returns, and the capture is
                // tagged with no compliance subtest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, m_PTX_F_Type));
            }

            // The load is always released before the service stops.
            ObjComm.objTester.ResistiveLoadSwitching(false);
            ObjComm.Stop_Service(testCase.TestId);
            // blnResult is never assigned after initialisation, so the caller always gets false.
            return blnResult;
        }

        /// <summary>
        /// Returns the overload's value, which is always false; the real verdict is left in
        /// TestResultObject.
        /// </summary>
        public bool ValidateTest()
        {
            bool blnResult = false;
            // In manual mode no automatic result is written.
            if (!ModuleHelper.IsManualMode)
            {
                // The list is empty when the test was not selected or ExecuteTestcase never ran;
                // that case gives Warn with a re-run hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    blnResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The sub-tests have already set TestResult on this same object, and this call
                    // writes that value back.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }

            return blnResult;
        }

        /// <summary>
        /// Same flow as test 22 minus the interval and PCH checks. It always returns false, and an
        /// exception logs and keeps the sub-results added so far.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnResult = false;

            try
            {
                // The second argument orders the report: TPR 1, CE 2, then Uro 3, difference 4 and
                // Vro 5 for each matched packet.
                QITestResult qITest_Result_TPR = new QITestResult("TD_8_4_21 : Verify Power Transfer Phase", 1);
                QITestResult qITest_Result_CE_validation_Ipps = new QITestResult("TD_8_4_21 : Verify CE/-60 Packets", 2);

                // A null result means no power transfer phase carried CE -60; only a Warn TPR row
                // is reported then.
                QIPhaseControl Phase_1_3_1 = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, -60, MsgDecodedEnum.Control_Error);
                if (Phase_1_3_1 != null)
                {
                    // Regulation is taken from the first voltage-regulation event after the 3.5
                    // load step; without it, the TPR row gives Warn and nothing else is checked.
                    AssersionMsg asr35R = ObjComm.objhelper.getEloadValue(qIvalidationhelper.FWassersionMsgs, 3.5, 2);
                    // This starts as the whole phase but is read only after being narrowed below;
                    // on the Warn paths it is unused.
                    List<QIMsg> qIMsgs_35R = Phase_1_3_1.qIMsgs;
                    if (asr35R != null)
                    {
                        // List.Find returns the earliest match in list order, and the strict
                        // comparison skips an event that starts at the same time as the load step.
                        AssersionMsg VoltageRegulationAfter35R = (qIvalidationhelper.FWassersionMsgs).Find(x => x.msgType == MsgType.VoltageRegulation && x.dStartTime > asr35R.dStartTime);
                        if (VoltageRegulationAfter35R != null)
                        {
                            // The voltage checks use only CE packets sent after that regulation
                            // event.
                            qIMsgs_35R = Phase_1_3_1.qIMsgs.FindAll(x => x.dStartTime > VoltageRegulationAfter35R.dStartTime);
                            qITest_Result_TPR.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(qITest_Result_TPR);

                            // Fewer than five -60 packets gives Warn; at least one is needed to
                            // map the timing range, which covers only the first packet.
                            List<QIMsg> qICE_minus60 = ObjComm.objhelper.GetCEMsgswithExpectedValues(qIMsgs_35R, Phase_1_3_1.qIMsgs[0].iMsgInd, new List<int>() { -60 }, 5);
                            if (qICE_minus60.Count >= 5)
                                qITest_Result_CE_validation_Ipps.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_Result_CE_validation_Ipps.UpdateTestResult(TestResult.WARN);
                            // This guard prevents First() from throwing when no -60 packet was
                            // found.
                            if (qICE_minus60.Count > 0)
                                ModuleHelper.Map_TestResult_Index_Timing(qITest_Result_CE_validation_Ipps, qICE_minus60.First().GlobalPktIndex, qICE_minus60.First().dStartTime, qICE_minus60.First().dStopTime);
                            // The count goes into the description on both the Pass and the Warn
                            // path.
                            qITest_Result_CE_validation_Ipps.UpdateTestDesc("Tester sent " + qICE_minus60.Count + " CE packets with -60 value");
                            qITest.AddTest(qITest_Result_CE_validation_Ipps);

                            // These are recreated for every matched packet, so each -60 packet
                            // adds three new rows numbered by iCount.
                            QITestResult qITest_Result_RecUro = null;
                            QITestResult qITest_Result_RectVro = null;
                            QITestResult qITest_Result_UvroVroDiff = null;
                            // Stops after five matched -60 packets.
                            int iCount = 0;
                            // The loop walks the post-regulation packets in order. It can stop
                            // before five matches if the list runs out, leaving fewer voltage
                            // rows.
                            for (int i = 0; i < qIMsgs_35R.Count; i++)
                            {
                                if (iCount == 5)
                                    break;
                                // Packets without a decoded CE element, or with a value other than
                                // -60, are skipped and not counted.
                                QIMsgElement qiniv_elmt = ObjComm.objhelper.GetQIdecodedElement(qIMsgs_35R[i].iMsgElements, MsgDecodedEnum.Control_Error);
                                if (qiniv_elmt != null && qiniv_elmt.DecodedVal == -60)
                                {
                                    iCount++;

                                    qITest_Result_RecUro = new QITestResult($"TD_8_4_21 : Measure Voltage Uro{iCount}", 3);
                                    qITest_Result_RectVro = new QITestResult($"TD_8_4_21 : Measure Voltage Vro{iCount}", 5);
                                    qITest_Result_UvroVroDiff = new QITestResult($"TD_8_4_21 : Verify the Voltage difference Uro{iCount} - Vro{iCount}", 4);
                                    // Uro is read 10 ms before the packet start, e.g. 8.200 s
                                    // gives 8.190 s.
                                    double dUroVoltage_Avg = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgs_35R[i].dStartTime - 0.01, 0.0001);
                                    // Vro is read 4.5 ms after the packet stop, much sooner than
                                    // test 22's 99.5 ms; e.g. stop 8.220 s gives 8.2245 s.
                                    double dVroVoltage_5ms_Avg = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgs_35R[i].dStopTime + 0.0045, 0.0001);
                                    // The Uro and Vro rows always pass because they only report
                                    // readings; the pass or fail verdict sits on the difference
                                    // row.
                                    qITest_Result_RecUro.UpdateTestResult(TestResult.PASS);
                                    qITest_Result_RectVro.UpdateTestResult(TestResult.PASS);
                                    qITest_Result_RecUro.UpdateTestDesc($"Measured Uro{iCount} is " + ModuleHelper.FormatVolt(dUroVoltage_Avg) + " at " + ModuleHelper.FormatTime(qIMsgs_35R[i].dStartTime - 0.01));
                                    qITest_Result_RectVro.UpdateTestDesc($"Measured Vro{iCount} is " + ModuleHelper.FormatVolt(dVroVoltage_5ms_Avg) + " at " + ModuleHelper.FormatTime(qIMsgs_35R[i].dStopTime + 0.0045));
                                    // Both rows are mapped to the packet's own start and stop
                                    // times, not to the moments the voltages were read.
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_Result_RectVro, qIMsgs_35R[i].GlobalPktIndex, qIMsgs_35R[i].dStartTime, qIMsgs_35R[i].dStopTime);
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_Result_RecUro, qIMsgs_35R[i].GlobalPktIndex, qIMsgs_35R[i].dStartTime, qIMsgs_35R[i].dStopTime);

                                    // Values rounded to mV; an absolute difference over 0.1 V
                                    // fails.
                                    double dDiff = Math.Abs(Math.Round(dUroVoltage_Avg, 3) - Math.Round(dVroVoltage_5ms_Avg, 3));
                                    // Example: Uro 5.1234 and Vro 5.0121 round to 5.123 and 5.012,
                                    // giving a difference of 0.111, which fails.
                                    if (dDiff > 0.1)
                                        qITest_Result_UvroVroDiff.UpdateTestResult(TestResult.FAIL);
                                    else
                                        qITest_Result_UvroVroDiff.UpdateTestResult(TestResult.PASS);
                                    // The difference is scaled to millivolts for display, so 0.111
                                    // is shown as 111 mV.
                                    qITest_Result_UvroVroDiff.UpdateTestDesc($"Measured Voltage difference Uro{iCount} - Vro{iCount} is " + ModuleHelper.FormatVolt(dDiff * 1000, Units.mV));

                                    // Rows are appended in the order Uro, Vro, difference for each
                                    // packet.
                                    qITest.AddTest(qITest_Result_RecUro);
                                    qITest.AddTest(qITest_Result_RectVro);
                                    qITest.AddTest(qITest_Result_UvroVroDiff);
                                }
                            }
                        }
                        else
                        {
                            // The load step was found but no regulation event followed it, so no
                            // CE or voltage rows are produced.
                            qITest_Result_TPR.UpdateTestResult(TestResult.WARN);
                            qITest_Result_TPR.UpdateTestDesc("TPR unable to regulate the power level to its target operating point.");
                            qITest.AddTest(qITest_Result_TPR);
                        }
                    }
                    else
                    {
                        // Without the 3.5 load step, only the TPR Warn row is reported.
                        qITest_Result_TPR.UpdateTestResult(TestResult.WARN);
                        qITest_Result_TPR.UpdateTestDesc("TPR unable to regulate the power level to its target operating point.");
                        qITest.AddTest(qITest_Result_TPR);
                    }
                }
                else
                {
                    qITest_Result_TPR.UpdateTestResult(TestResult.WARN);
                    qITest_Result_TPR.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with CE -60.");
                    qITest.AddTest(qITest_Result_TPR);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged with the test id; rows added before it remain, and
                // false is still returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FRAMEWORKUI, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return blnResult;
        }

        /// <summary>
        /// Two prompts in order, CE header then CE/-60; the count passed is 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> elments = new List<StatusMessageElement>();
            // The first prompt watches for a CE packet whose decoded header element is present.
            StatusMessageElement statusMessageElement_CfgRecieved = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.PWrControl_Header);
            statusMessageElement_CfgRecieved.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement_CfgRecieved.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            elments.Add(statusMessageElement_CfgRecieved);

            // The second prompt expects the same CE value of -60 that ValidateTest later searches
            // for.
            StatusMessageElement statusMessageElement_initliaze = new StatusMessageElement(MsgType.ControlError, false, 2, MsgDecodedEnum.Control_Error, -60);
            statusMessageElement_initliaze.strReceivedExpData = "Tester sent CE/-60 data packet.";
            statusMessageElement_initliaze.strNotreceivedExpData = "Tester yet to send CE/-60 data packet, please adjust the coil!";
            elments.Add(statusMessageElement_initliaze);

            // The count 2 matches the number of elements added above; it must change whenever a
            // prompt is added or removed.
            return new StatusMessage(elments, 2);
        }
    }
}
