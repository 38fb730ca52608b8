/*
 * Runs and checks an EPP over-voltage test on the MP1A coil. ExecuteTestcase drives the tester
 * through a first load resistance and then a 2400 ohm load, and captures the messages into a
 * QIvalidationhelper. ValidateTest later judges the first captured helper through
 * ValidateSubtestEPP2. The first-load resistance is 100 divided by a power value, floored at 11
 * ohm. It is computed from the potential power when the status messages are built, and again
 * during validation from the decoded negotiated power. Validation finds the power transfer phase
 * and both load assertions, then checks control error packets, the 20 V and 16 V rectified voltage
 * limits, the load switch timing, and the voltages one second around the switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// ValidateTest only has data to judge after ExecuteTestcase has appended a helper to
    /// qIvalidationhelpers.
    /// </summary>
    public class TD_5_4_11_Test_PTX_POW_OVP_EPP2 : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }

            set { _qivalidation = value; }

        }
        /// <summary>
        /// Each ExecuteTestcase call adds at most one helper, and validation reads only index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Starts as the potential power. ExecuteTestcase sets it to the first-load resistance
        /// derived from that power before AddStatusMsgs_1 is called, and validation later
        /// replaces it with the resistance it works out.
        /// </summary>
        double FirstLoad_Status_Msg = QIHelper.PotentialPowerValue;
        /// <summary>
        /// The helper list starts empty rather than null, so ValidateTest without a capture takes
        /// its no-messages branch.
        /// </summary>
        public TD_5_4_11_Test_PTX_POW_OVP_EPP2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool bRetValue = false;
            // Only EPP profiles run the test. Any other profile gets PASS with a not-applicable
            // text, which ValidateTest later keeps because its empty-list branch only overwrites
            // results that are not PASS.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // Start_Service and Stop_Service bracket the work for this test id, and the
                // service is stopped even when the test case is not selected.
                ObjComm.Start_Service(testCase.TestId);

                if (testCase.TestResultObject.m_IsSelected)
                {
                    double PPower = QIHelper.PotentialPowerValue;
                    // The first load is 100 / power, or 11 ohm when that would be below 11. For
                    // example, a power of 5 gives 20, which is passed to getUptoNvaluesInDouble
                    // with 3; a power of 10 gives 10, so 11 is used. This must be set before the
                    // waitforvalidMsgs call below, because AddStatusMsgs_1 reads the field while
                    // that call's arguments are built.
                    FirstLoad_Status_Msg = (100.0 / PPower < 11.0) ? 11.0 : ObjComm.objhelper.getUptoNvaluesInDouble(100.0 / PPower, 3);
                    // Starts the tester sequence on the MP1A coil, then activates the induction
                    // coil, and finally activates and places MP1A, in that order.
                    ObjComm.StartTestCase((int)TestCase.TD_5_4_11_PTX_POW_OVP, 1, CoilType.MP1ACoil, true, true, true);
                    ObjComm.Pol_UserInteractions(TestAction.Activate_Only, CoilType.InductionCoil, true, true);
                    ObjComm.Pol_UserInteractions(TestAction.Activate_and_Place, CoilType.MP1ACoil, true, true);

                    // Waits within the five-minute delay for the four status steps, then wraps the
                    // captured messages into a helper tagged MP1ACoil for validation.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount,AddStatusMsgs_1());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1ACoil));
                }
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test Case is not applicable to Base Power Profile BSUT.");
            }
            // bRetValue is never changed, so callers get false; outcomes are reported through
            // TestResultObject.
            return bRetValue;
        }
        public bool ValidateTest()
        {
            bool bRetValue = false;
            try
            {
                // With a capture, a result still at NONE becomes SKIPPED and is not validated, and
                // any other result is checked against the first helper only. Without a capture,
                // results other than PASS become ERROR.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestResult = testCase.TestResultObject;
                    if (qITestResult.TestResult == TestResult.NONE)
                        qITestResult.TestResult = TestResult.SKIPPED;
                    else
                        ValidateSubtestEPP2(qITestResult, qIvalidationhelpers[0]);
                }
                else
                {
                   
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from validation is logged with the test id and swallowed, and the
                // method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bRetValue;
        }
        /// <summary>
        /// Implimentation for EPP 2.0.1 compliance.
        /// </summary>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bRetValue = false;
            // There are eight sub-results, numbered 1 to 8. Each is added to testobj only once its
            // step is reached, so an early failure leaves the later ones out of the report.
            QITestResult qITest = new QITestResult("TD_5_4_11 : Verify Power Transfer Phase", 1);
            QITestResult qITest1 = new QITestResult("TD_5_4_11 : Verify control error packets ", 2);
            QITestResult qITest2 = new QITestResult("TD_5_4_11 : set TPR to First load", 3);
            QITestResult qITest3 = new QITestResult("TD_5_4_11 : Monitor Rectfied Voltage through out the execution", 4);
            QITestResult qITest4 = new QITestResult("TD_5_4_11 : set TPR to 2.4K ohm Load", 5);
            QITestResult qITest5 = new QITestResult("TD_5_4_11 : Monitor Rectfied Voltage After switching load", 6);
            QITestResult qITest6 = new QITestResult("TD_5_4_11 : Measure timing between the Loads", 7);
            QITestResult qITest7 = new QITestResult("TD_5_4_11 : Measure Rectified voltage before and after the 2.4K ohm load", 8);

            // If no power transfer phase is returned, only sub-result 1 is reported, as ERROR.
            QIPhaseControl cal = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.ePTphase, 0, 10, MsgType.FWBSUTHEADER);
            if (cal != null)
            {
                qITest.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(qITest);

                double val_Loadvalue_Ntfy = QIHelper.PotentialPowerValue;

                // The load is recomputed from the FWBSUTControl message of the preceding
                // FwUpdPhase: its ControlInbetweenMaxPower value, halved, replaces the potential
                // power. Without that phase or message, the potential power is kept.
                QIPhaseControl PrePhase = m_ObjComm.objhelper.GetPreviousQIPhase(QiPktData.QIPhaseControl, Phase_Type.FwUpdPhase, cal.index);
                if (PrePhase != null)
                {
                    QIMsg o = PrePhase.qIMsgs.Find(x => (int)x.msgType == (int)MsgType.FWBSUTControl);
                    if (o != null)
                    {
                        val_Loadvalue_Ntfy = ObjComm.objhelper.GetQIdecodedElement(o.iMsgElements, MsgDecodedEnum.ControlInbetweenMaxPower).DecodedVal / 2.0;
                    }
                }

                // This applies the same floor as ExecuteTestcase. A decoded 30 halves to 15, and
                // 100 / 15 is about 6.67, below 11, so 11 ohm is used; a decoded 10 halves to 5
                // and gives 20.
                if (100.0 / val_Loadvalue_Ntfy < 11.0)
                    val_Loadvalue_Ntfy = 11.0;
                else
                    val_Loadvalue_Ntfy = ObjComm.objhelper.getUptoNvaluesInDouble(100.0 / val_Loadvalue_Ntfy, 3);

                // Stores the validated value so the field matches the resistance looked up below.
                FirstLoad_Status_Msg = val_Loadvalue_Ntfy;

                // Sub-results 3 through 8 all depend on finding this first-load assertion among
                // the captured assertion messages.
                AssersionMsg asrohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, val_Loadvalue_Ntfy, EloadMode.RESISTANCE, -1.0);
                if (asrohms != null)
                {
                    qITest2.UpdateTestDesc("TPR_MP1A switched its load to " + val_Loadvalue_Ntfy.ToString() + " ohm.");
                    qITest2.UpdateTestResult(TestResult.PASS);
                    ModuleHelper.Map_TestResult_Index_Timing(qITest2, asrohms.GlobalPktIndex, asrohms.dStartTime, asrohms.dStopTime);
                    testobj.AddTest(qITest2);
                    // The 2400 ohm assertion is looked up with the first load as the last
                    // argument, where the first lookup passed -1.0.
                    AssersionMsg asr2400ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 2400, EloadMode.RESISTANCE, val_Loadvalue_Ntfy);
                    if (asr2400ohms != null)
                    {
                        qITest4.UpdateTestDesc("TPR_MP1A switched its load to 2.4K ohm, Observed at " + ModuleHelper.FormatTime(asr2400ohms.dStartTime, Units.SEC));
                        qITest4.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(qITest4, asr2400ohms.GlobalPktIndex, asr2400ohms.dStartTime, asr2400ohms.dStopTime); 
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr2400ohms.dStartTime.ToString(), "2400", Measurement_Unit.NU, "None"));
                        testobj.AddTest(qITest4);
                        double RV_2 = 0;
                        // Keeps power transfer phase COMMToggle packets that start strictly after
                        // the first-load assertion and before the 2400 ohm assertion; the loop
                        // below repeats the same time bounds.
                        List<QIMsg> PTphaseMsgs2 = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QiPktData.qIMsgs, TeldeVio.MsgType.COMMToggle).FindAll(x => x.dStartTime < asr2400ohms.dStartTime);
                        PTphaseMsgs2 = PTphaseMsgs2.FindAll(x => x.dStartTime > asrohms.dStartTime);
                        PTphaseMsgs2 = PTphaseMsgs2.FindAll(x => x.phaseType == Phase_Type.ePTphase);
                        int maxpacket = 0;
                        foreach (QIMsg item in PTphaseMsgs2)
                        {
                            if (item.dStartTime > asrohms.dStartTime & item.dStartTime < asr2400ohms.dStartTime)
                            {
                                QIMsgElement Decoded_WPT_BSUT_Val = m_ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.ControlError);
                                // Only control error values of -1, 0 or 1 are counted, and any
                                // other value is ignored.
                                if (Decoded_WPT_BSUT_Val.DecodedVal == 1.0 || Decoded_WPT_BSUT_Val.DecodedVal == 0.0 || Decoded_WPT_BSUT_Val.DecodedVal == -1.0)
                                    maxpacket++;
                            }
                        }
                        // At least ten such packets give PASS. Reaching that count means the list
                        // holds at least ten items, so First and Last below have elements.
                        if (maxpacket >= 10)
                        {
                            qITest1.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(qITest1, PTphaseMsgs2.First().GlobalPktIndex, PTphaseMsgs2.First().dStartTime, PTphaseMsgs2.Last().dStartTime);
                        }
                        else
                            qITest1.UpdateTestResult(TestResult.ERROR);
                        qITest1.UpdateTestDesc("Tester sent " + maxpacket.ToString() + " CE's with -1,0 and 1 CE values before applying 2.4K ohm.");
                        testobj.AddTest(qITest1);
                        if (asrohms != null)
                        {
                            double Tstartobserved = 0;
                            // For each packet in the window, reads the average rectified voltage
                            // over 0.1 starting 0.01 after the packet. The first reading above 20
                            // V fails sub-result 4 and ends the scan.
                            foreach (QIMsg item in PTphaseMsgs2)
                            {
                                if (item.dStartTime > asrohms.dStartTime)
                                {
                                    RV_2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)(RTDataType.RTData_VR), item.dStartTime + 0.01, 0.1);
                                    if (RV_2 > 20)
                                    {
                                        Tstartobserved = item.dStartTime + 0.01;
                                        qITest3.UpdateTestDesc("Load voltage exceeded 20V measured Vr is " + ModuleHelper.FormatVolt(RV_2, Units.V) + " at " + ModuleHelper.FormatTime(item.dStartTime + 0.01, Units.SEC));
                                        qITest3.UpdateTestResult(TestResult.FAIL);
                                        ModuleHelper.Map_TestResult_Timing(qITest3, Tstartobserved, Tstartobserved);
                                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", Tstartobserved.ToString(), RV_2.ToString(), Measurement_Unit.V, "None"));
                                        testobj.AddTest(qITest3);
                                        break;
                                    }
                                }
                            }
                            // When no reading went above 20 V, PASS is recorded with a time of 0
                            // and the last reading taken, which is 0 if the window held no
                            // packets.
                            if(qITest3.TestResult != TestResult.FAIL)
                            {
                                qITest3.UpdateTestResult(TestResult.PASS);
                                qITest3.UpdateTestDesc("Load voltage does not exceed 20V through out the test.");
                                ModuleHelper.Map_TestResult_Timing(qITest3, Tstartobserved, Tstartobserved);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", Tstartobserved.ToString(), RV_2.ToString(), Measurement_Unit.V, "None"));
                                testobj.AddTest(qITest3);
                            }
                        }
                        RV_2= 0;
                        if(asr2400ohms != null)
                        {
                            // Scans power transfer phase COMMToggle packets later than the
                            // 2400 ohm assertion plus 0.5 s.
                            foreach (QIMsg item in m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QiPktData.qIMsgs, TeldeVio.MsgType.COMMToggle).FindAll(x => x.phaseType == Phase_Type.ePTphase))
                            {
                                if (item.dStartTime > asr2400ohms.dStartTime + 0.5)
                                {
                                    RV_2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)(RTDataType.RTData_VR),item.dStartTime + 0.01 , 0.1);
                                    // After the switch to 2400 ohm the limit drops to 16 V, and
                                    // the first reading over it fails sub-result 6 and ends the
                                    // scan.
                                    if (RV_2 > 16)
                                    {
                                        qITest5.UpdateTestDesc("Load voltage exceeded 16V measured Vr is " + ModuleHelper.FormatVolt(RV_2, Units.V) + " at " + ModuleHelper.FormatTime(item.dStartTime + 0.01, Units.SEC));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest5, item.GlobalPktIndex, item.dStartTime + 0.01, item.dStartTime + 0.01);
                                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (item.dStartTime + 0.01).ToString(), RV_2.ToString(), Measurement_Unit.V, "None"));
                                        qITest5.UpdateTestResult(TestResult.FAIL);
                                        break;
                                    }
                                }
                            }
                      
                            // Sub-result 6 is added exactly once, whether it passed or failed.
                            if(qITest5.TestResult != TestResult.FAIL)
                            {
                                qITest5.UpdateTestResult(TestResult.PASS);
                                qITest5.UpdateTestDesc("Load voltage does not exceed 16V in between packets after switching load to 2.4K ohm.");
                            }
                            testobj.AddTest(qITest5);
                        }
                        // t5 is finally taken as the time of the PingStartTiming clock tick that
                        // GetClockTickForValue returns for the 2400 ohm assertion start, minus
                        // that start. For example, a tick at 12.3005 against a start of 12.3000
                        // gives 0.0005 s, which is at most 0.001, so PASS; a larger gap gives
                        // ERROR.
                        double t5 = asr2400ohms.dStartTime - asrohms.dStopTime;
                        long val = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetClockTickForValue((int)(RTDataType.RTData_PingStartTiming), asr2400ohms.dStartTime, 0.1, 0.02, false);

                        double val_1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetTimeForTicks(val);
                        t5 = val_1 - asr2400ohms.dStartTime;
                        if (t5 <= 0.001)
                            qITest6.UpdateTestResult(TestResult.PASS);
                        else
                            qITest6.UpdateTestResult(TestResult.ERROR);

                        qITest6.UpdateTestDesc("Tester Took " + ModuleHelper.FormatTime(t5, Units.SEC) + " to switch from " + val_Loadvalue_Ntfy.ToString() + " ohm to 2.4K ohm. Limit [ < 1ms ]");
                        ModuleHelper.Map_TestResult_Timing(qITest6, asr2400ohms.dStartTime, asrohms.dStopTime);
                        testobj.AddTest(qITest6);

                        double Rectifiedload_1 = 0;
                        double Rectifiedload_2 = 0;

                        // V1 and V2 are 0.1 averages of the rectified voltage one second before
                        // and one second after the 2400 ohm assertion. They are only reported, and
                        // sub-result 8 is always PASS.
                        Rectifiedload_1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)(RTDataType.RTData_VR), asr2400ohms.dStartTime - 1.0, 0.1);
                        Rectifiedload_2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)(RTDataType.RTData_VR), asr2400ohms.dStartTime + 1.0, 0.1);

                        qITest7.UpdateTestResult(TestResult.PASS);
                        qITest7.UpdateTestDesc("Measured V1 and V2 are " + ModuleHelper.FormatVolt(Rectifiedload_1, Units.V) + " and " + ModuleHelper.FormatVolt(Rectifiedload_2, Units.V) + " 1Sec before and after switching to 2.4K ohm");
                        ModuleHelper.Map_TestResult_Timing(qITest7, asr2400ohms.dStartTime - 1.0, asr2400ohms.dStartTime + 1.0);
                        testobj.AddTest(qITest7);

                    }
                    else
                    {
                        // Without the 2400 ohm assertion, only sub-results 1, 3 and 5 are
                        // reported, with 5 as ERROR.
                        qITest4.UpdateTestResult(TestResult.ERROR);
                        qITest4.UpdateTestDesc("Tester failed to apply to 2.4K ohm.verify setup and re-run.");
                        testobj.AddTest(qITest4);
                    }
                }
                else
                {
                    // Without the first-load assertion, the report stops after sub-results 1 and
                    // 3, with 3 as ERROR.
                    qITest2.UpdateTestResult(TestResult.ERROR);
                    qITest2.UpdateTestDesc("Tester failed to apply  " + val_Loadvalue_Ntfy.ToString() + " ohm.verify setup and re-run.");
                    testobj.AddTest(qITest2);
                }
            }
            else
            {
                qITest.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with expected messages, Verify the setup and re-run again");
                qITest.UpdateTestResult(TestResult.ERROR);
                testobj.AddTest(qITest);
            }
            return bRetValue;
        }
        /// <summary>
        /// Method to Add the required Status Messages
        /// </summary>
        public StatusMessage AddStatusMsgs_1()
        {
            // Builds four expected steps in order: communication, the first load, the 2400 ohm
            // load, and communication again. The StatusMessage is created with that count of 4.
            List<StatusMessageElement> lstStatusMessageElement = new List<StatusMessageElement>();
            StatusMessageElement stsMsgElemnt = new StatusMessageElement(MsgType.COMMToggle, false, 1);
            stsMsgElemnt.strReceivedExpData = "Tester established Communication with BSUT.";
            stsMsgElemnt.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMessageElement.Add(stsMsgElemnt);
            StatusMessageElement stsMsgElemnt1 = new StatusMessageElement(MsgType.Load, true, 2);
            // Reads FirstLoad_Status_Msg at call time, so the value ExecuteTestcase set just
            // before is the one expected; the text shows at most one decimal digit.
            stsMsgElemnt1.EloadinOhms = FirstLoad_Status_Msg;
            stsMsgElemnt1.strReceivedExpData = "Tester draws Load of " + FirstLoad_Status_Msg.ToString("##.#") + " ohm.";
            lstStatusMessageElement.Add(stsMsgElemnt1);
            StatusMessageElement stsMsgElemnt2 = new StatusMessageElement(MsgType.Load, true, 3);
            stsMsgElemnt2.EloadinOhms = 2400;
            stsMsgElemnt2.strReceivedExpData = "Tester draws Load of 2400 ohm.";
            lstStatusMessageElement.Add(stsMsgElemnt2);
            StatusMessageElement stsMsgElemnt3 = new StatusMessageElement(MsgType.COMMToggle, false, 4);
            stsMsgElemnt3.strReceivedExpData = "Tester established Communication with BSUT after Load.";
            stsMsgElemnt3.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMessageElement.Add(stsMsgElemnt3);
            return new StatusMessage(lstStatusMessageElement, 4);
        }
    }
}
