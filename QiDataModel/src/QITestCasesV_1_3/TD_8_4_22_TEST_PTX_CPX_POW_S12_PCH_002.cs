/*
 * Drives the tester through test case 22 on the lower PTX coil, captures the exchanged packets,
 * then grades them into a set of subtest results. ExecuteTestcase brackets the capture between
 * Start_Service and Stop_Service, switches the resistive load on, issues START then STOP, and
 * waits for the three status messages defined by AddStatusMsgs. Each capture is wrapped in a
 * QIvalidationhelper and appended to qIvalidationhelpers, the state shared with validation.
 * ExecuteTestcase must therefore run before ValidateTest. ValidateTest passes the first helper to
 * its overload, which checks power transfer entry with CE -60, CE timing and count, Uro/Vro
 * voltages, and the PCH and configuration packets.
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
    /// Implements iTestCase; the three public properties expose the fields below, so whatever the
    /// caller assigns replaces them.
    /// </summary>
    class TD_8_4_22_TEST_PTX_CPX_POW_S12_PCH_002 : iTestCase
    {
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
        /// <summary>
        /// Taken from the shared GetTesterCommCfgObject accessor in the constructor, not created
        /// per instance.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase and read by ValidateTest; starts empty, so an unselected or
        /// failed capture leaves nothing to validate.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_22_TEST_PTX_CPX_POW_S12_PCH_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// The returned flag stays false; the captured data reaches ValidateTest only through
        /// qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blnResult = false;
            CoilType m_PTX_F_Type = CoilType.PTX_Lower;
            // Started even when the test is not selected, and always paired with Stop_Service at
            // the end of the method.
            ObjComm.Start_Service(testCase.TestId);
            // Unselected tests skip the whole capture but still get the load-off and service stop
            // below.
            if (testCase.TestResultObject.m_IsSelected)
            {
                m_PTX_F_Type = CoilType.PTX_Lower;
                // The 22 here matches the TD_8_4_22 prefix used in every result name.
                ObjComm.StartTestCase_V_1_3(22, m_PTX_F_Type, SectionID.Section_10, false);
                // Switched back off after the if block, on both paths.
                ObjComm.objTester.ResistiveLoadSwitching(true);
                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.PTX_Lower, true);

                ObjComm.WaitFor(500);
                // START and STOP are issued with the same coil type, separated only by the fixed
                // wait above.
                ObjComm.Pol_UserInteractions(TestAction.STOP, m_PTX_F_Type, true);
                // Blocks until the status messages built by AddStatusMsgs are seen or the wait
                // ends, using the current firmware message update count as a reference.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // ComplianceSubtestEnum.NONE is used because this case runs a single capture;
                // ValidateTest reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, m_PTX_F_Type));
            }

            // Runs whether or not the capture happened, so the load is never left on after this
            // method.
            ObjComm.objTester.ResistiveLoadSwitching(false);
            ObjComm.Stop_Service(testCase.TestId);
            return blnResult;
        }

        public bool ValidateTest()
        {
            bool blnResult = false;
            // In manual mode no result is touched and false is returned.
            if (!ModuleHelper.IsManualMode)
            {


                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is graded even if several were added.
                    blnResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the TestResult currently held by the object back through
                    // UpdateTestResult, after the overload has added its subtests.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means no capture was stored, which is reported as WARN instead
                    // of FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }

            }

            return blnResult;
        }

        /// <summary>
        /// Builds subtests and adds them to qITest; the returned flag is never set, so callers get
        /// false and must read qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnResult = false;

            try
            {
                // The second constructor argument numbers each subtest: 1 TPR, 2 CE count, 3 Uro,
                // 4 difference, 5 PCH, 6 configuration, 7 T_interval, 8 Vro.
                QITestResult qITest_Result_TPR = new QITestResult("TD_8_4_22 : Verify Power Transfer Phase", 1);
                QITestResult qITest_Result_CE_validation_Ipps = new QITestResult("TD_8_4_22 : Verify CE/-60 Packets", 2);
                // Created fresh inside the loop for each matching CE packet.
                QITestResult qITest_Result_RecUro = null;
                QITestResult qITest_Result_RectVro = null, qITest_Result_UvroVroDiff = null;
                QITestResult qITest_Result_PCH = new QITestResult("TD_8_4_22 : Verify PCH packet", 5);
                QITestResult qITest_Result_Config = new QITestResult("TD_8_4_22 : Verify Configuration packet", 6);
                QITestResult qITest_Result_T_Interval = new QITestResult("TD_8_4_22 : Measure T_interval ", 7);


                // Finds the power transfer phase that contains a Control Error of -60; if none is
                // found, only a TPR WARN is reported.
                QIPhaseControl Phase_1_3_1 = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, -60, MsgDecodedEnum.Control_Error);
                if (Phase_1_3_1 != null)
                {

                    // Both arguments are passed as given; when no assertion is returned the TPR
                    // subtest is WARN and the voltage checks are skipped.
                    AssersionMsg asr35R = ObjComm.objhelper.getEloadValue(qIvalidationhelper.FWassersionMsgs, 3.5, 2);
                    // Defaults to the whole phase, then is narrowed once a later voltage
                    // regulation point is known.
                    List<QIMsg> qIMsgs_35R = Phase_1_3_1.qIMsgs;
                    if (asr35R !=null)
                    {
                        // Find returns the first VoltageRegulation assertion that starts strictly
                        // after the load assertion.
                        AssersionMsg VoltageRegulationAfter35R = (qIvalidationhelper.FWassersionMsgs).Find(x => x.msgType == MsgType.VoltageRegulation && x.dStartTime > asr35R.dStartTime);
                        if (VoltageRegulationAfter35R!=null)
                        {
                            // From here on, the CE -60 count and the voltage loop use only packets
                            // that start strictly after the regulation point.
                            qIMsgs_35R = Phase_1_3_1.qIMsgs.FindAll(x => x.dStartTime > VoltageRegulationAfter35R.dStartTime);
                            qITest_Result_TPR.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(qITest_Result_TPR);

                            List<MsgType> CEMsgsequence = new List<MsgType>();
                            // Works on the full phase list, not the narrowed one, to find two CE
                            // packets in sequence.
                            List<QIMsg> counttwoCEmsgs = ObjComm.objhelper.GetQImsgSequencefromList(Phase_1_3_1.qIMsgs, new List<MsgType>() { MsgType.ControlError, MsgType.ControlError }, out CEMsgsequence);
                            if (counttwoCEmsgs.Count > 1)
                            {
                                // Times the gap between the first two CE packets found; the
                                // thresholds are passed through to the helper unchanged.
                                ObjComm.objhelper.validateTimingbetweenMsgs(qITest_Result_T_Interval, counttwoCEmsgs[0], counttwoCEmsgs[1], 0.35, true, 0.001, true);
                            }
                            else
                            {
                                qITest_Result_T_Interval.UpdateTestResult(TestResult.WARN);
                                qITest_Result_T_Interval.UpdateTestDesc("TPR unable to send atleast 2 CE packets");
                            }

                            qITest.AddTest(qITest_Result_T_Interval);

                            // Asks for CE packets carrying -60 from the narrowed list, starting at
                            // the first phase message index, with a wanted count of 5.
                            List<QIMsg> qICE_minus60 = ObjComm.objhelper.GetCEMsgswithExpectedValues(qIMsgs_35R, Phase_1_3_1.qIMsgs[0].iMsgInd, new List<int>() { -60 }, 5);
                            // Fewer than five gives WARN, not FAIL; the description records the
                            // actual count on both paths.
                            if (qICE_minus60.Count >= 5)
                            {
                                qITest_Result_CE_validation_Ipps.UpdateTestResult(TestResult.PASS);
                                // The result is tied to the span from the first to the last
                                // matching packet.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest_Result_CE_validation_Ipps, qICE_minus60.First().GlobalPktIndex, qICE_minus60.First().dStartTime, qICE_minus60.Last().dStartTime);
                            }
                            else
                                qITest_Result_CE_validation_Ipps.UpdateTestResult(TestResult.WARN);
                            qITest_Result_CE_validation_Ipps.UpdateTestDesc("Tester sent " + qICE_minus60.Count + " CE packets with -60 value");
                            qITest.AddTest(qITest_Result_CE_validation_Ipps);
                            int iCount = 0;
                            // Stops after the fifth packet decoded as -60, so at most five
                            // Uro/Vro/difference triples are produced.
                            for (int i = 0; i < qIMsgs_35R.Count; i++)
                            {
                                if (iCount == 5)
                                    break;
                                QIMsgElement qiniv_elmt = ObjComm.objhelper.GetQIdecodedElement(qIMsgs_35R[i].iMsgElements, MsgDecodedEnum.Control_Error);
                                if (qiniv_elmt != null && qiniv_elmt.DecodedVal == -60)
                                {
                                    iCount++;

                                    qITest_Result_RecUro = new QITestResult($"TD_8_4_22 : Measure Voltage Uro{iCount}", 3);
                                    qITest_Result_UvroVroDiff = new QITestResult($"TD_8_4_22 : Verify the Voltage difference Uro{iCount} - Vro{iCount}", 4);
                                    qITest_Result_RectVro = new QITestResult($"TD_8_4_22 : Measure Voltage Vro{iCount}", 8);
                                    // Both voltages are averages of channel 2: Uro is taken 0.01
                                    // before the packet starts, and Vro 0.0995 after it stops.
                                    double dSecondCEVoltage_Avg = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgs_35R[i].dStartTime - 0.01, 0.0001);
                                    double dThreCEVoltage_5ms_Avg = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgs_35R[i].dStopTime + 0.0995, 0.0001);
                                    qITest_Result_RecUro.UpdateTestResult(TestResult.PASS);
                                    qITest_Result_RecUro.UpdateTestDesc($"Measured Uro{iCount} is " + ModuleHelper.FormatVolt(dSecondCEVoltage_Avg) + " at " + ModuleHelper.FormatTime(qIMsgs_35R[i].dStartTime - 0.01));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_Result_RecUro, qIMsgs_35R[i].GlobalPktIndex, qIMsgs_35R[i].dStartTime - 0.01, qIMsgs_35R[i].dStartTime - 0.01);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Uro", (qIMsgs_35R[i].dStartTime - 0.01).ToString(), dSecondCEVoltage_Avg.ToString(), Measurement_Unit.Volt));
                                    qITest_Result_RectVro.UpdateTestResult(TestResult.PASS);
                                    qITest_Result_RectVro.UpdateTestDesc($"Measured Vro{iCount} is " + ModuleHelper.FormatVolt(dThreCEVoltage_5ms_Avg) + " at " + ModuleHelper.FormatTime(qIMsgs_35R[i].dStopTime + 0.0995));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_Result_RectVro, qIMsgs_35R[i].GlobalPktIndex, qIMsgs_35R[i].dStartTime + 0.099, qIMsgs_35R[i].dStartTime + 0.0995);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Vro", (qIMsgs_35R[i].dStartTime + 0.0995).ToString(), dThreCEVoltage_5ms_Avg.ToString(), Measurement_Unit.Volt));

                                    // Rounding to three decimals happens before subtracting. For
                                    // example, 5.1234 and 5.0006 become 5.123 and 5.001, giving
                                    // 0.122, which is FAIL and shown as 122 mV.
                                    double dDiff = Math.Abs(Math.Round(dSecondCEVoltage_Avg, 3) - Math.Round(dThreCEVoltage_5ms_Avg, 3));
                                    if (dDiff > 0.1)
                                        qITest_Result_UvroVroDiff.UpdateTestResult(TestResult.FAIL);
                                    else
                                        qITest_Result_UvroVroDiff.UpdateTestResult(TestResult.PASS);
                                    qITest_Result_UvroVroDiff.UpdateTestDesc($"Measured Voltage difference Uro{iCount} - Vro{iCount} is " + ModuleHelper.FormatVolt(dDiff * 1000, Units.mV));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_Result_UvroVroDiff, qIMsgs_35R[i].GlobalPktIndex, qIMsgs_35R[i].dStartTime + 0.0995, qIMsgs_35R[i].dStartTime - 0.01);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("|Uro - Vro|", (qIMsgs_35R[i].dStartTime + 0.0995).ToString(), dDiff.ToString(), Measurement_Unit.Volt));


                                    // Three results per matching packet, so a full run adds
                                    // fifteen here.
                                    qITest.AddTest(qITest_Result_RecUro);
                                    qITest.AddTest(qITest_Result_RectVro);
                                    qITest.AddTest(qITest_Result_UvroVroDiff);
                                }
                            }


                        }
                        else
                        {
                            qITest_Result_TPR.UpdateTestResult(TestResult.WARN);
                            qITest_Result_TPR.UpdateTestDesc("TPR unable to regulate the power level to its target operating point.");
                            qITest.AddTest(qITest_Result_TPR);
                        }
                    }
                    else
                    {
                        qITest_Result_TPR.UpdateTestResult(TestResult.WARN);
                        qITest_Result_TPR.UpdateTestDesc("TPR unable to regulate the power level to its target operating point.");
                        qITest.AddTest(qITest_Result_TPR);
                    }

                    // Looks back from the power transfer phase's index for the preceding
                    // negotiation phase, where PCH and configuration are expected.
                    QIPhaseControl Phase_1_1_10_0 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.NEG, Phase_1_3_1.index);
                    if (Phase_1_1_10_0 != null)
                    {
                        // Takes the first PCH packet and the first configuration packet in that
                        // phase.
                        QIMsg qIMsg_pch = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase_1_1_10_0, MsgType.PowerControlHoldOff, 1);
                        QIMsg qIMsg_Cfg = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase_1_1_10_0, MsgType.Configuration, 1);
                        // A missing packet skips verification, but its result object is still
                        // added below without any update.
                        if (qIMsg_pch != null)
                            ObjComm.objhelper.VerifyPowerControlHoldOffPacket(qITest_Result_PCH, qIMsg_pch, 100);
                        if (qIMsg_Cfg != null)
                            ObjComm.objhelper.VerifyConfigurationPacket(qITest_Result_Config, qIMsg_Cfg, 1);
                        qITest.AddTest(qITest_Result_PCH);
                        qITest.AddTest(qITest_Result_Config);
                    }
                    else
                    {
                        // On this path only the PCH result gets WARN; the configuration result is
                        // not added at all.
                        qITest_Result_PCH.UpdateTestResult(TestResult.WARN);
                        qITest_Result_PCH.UpdateTestDesc("Tester failed to send PCH packet.");
                        qITest.AddTest(qITest_Result_PCH);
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
                // Any exception ends grading. Subtests added before it stay in qITest, and the
                // method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FRAMEWORKUI, testCase.TestId + "--> ValidateTest()" + ex);

            }

            return blnResult;
        }

        /// <summary>
        /// Defines the three ordered milestones ExecuteTestcase waits for: a CE header showing
        /// communication, a PCH packet carrying 100, and a CE packet carrying -60. Each element has
        /// a received and a not-received text for the operator, and the StatusMessage is built with
        /// a count of 3 to match.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> elments = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement_CfgRecieved = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.PWrControl_Header);
            statusMessageElement_CfgRecieved.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement_CfgRecieved.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            elments.Add(statusMessageElement_CfgRecieved);

            StatusMessageElement statusMessageElement_PCH = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 2, MsgDecodedEnum.PCH_Data, 100);
            statusMessageElement_PCH.strReceivedExpData = "Tester sent PCH data packet.";
            statusMessageElement_PCH.strNotreceivedExpData = "Tester yet to send PCH data packet, please adjust the coil!";
            elments.Add(statusMessageElement_PCH);

            StatusMessageElement statusMessageElement_initliaze = new StatusMessageElement(MsgType.ControlError, false, 3, MsgDecodedEnum.Control_Error, -60);
            statusMessageElement_initliaze.strReceivedExpData = "Tester sent CE/-60 data packet.";
            statusMessageElement_initliaze.strNotreceivedExpData = "Tester yet to send CE/-60 data packet, please adjust the coil!";
            elments.Add(statusMessageElement_initliaze);

            return new StatusMessage(elments, 3);

        }
    }


}
