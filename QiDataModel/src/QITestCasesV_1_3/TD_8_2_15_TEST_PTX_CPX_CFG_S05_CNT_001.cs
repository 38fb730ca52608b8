/*
 * Runs one compliance test case on the primary coil for section S05 and then judges the captured
 * traffic. ExecuteTestcase starts the service. Only when the case is selected does it start the
 * case, have the operator remove the coil and place it again 500 ms later, wait for the
 * configuration packet listed by AddStatusMsgs, and store the captured messages as a
 * QIvalidationhelper. ValidateTest reads the first stored helper, so it must run after
 * ExecuteTestcase. It verifies the configuration packet, then measures T_terminate from that
 * packet's end to the start of the extended identification packet in the following teardown phase,
 * against a 28 ms limit.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_15_TEST_PTX_CPX_CFG_S05_CNT_001 : QITestCases.iTestCase
    {
        /// <summary>
        /// Tester communication object obtained in the constructor; every tester call and helper
        /// lookup in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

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

        /// <summary>
        /// Filled by ExecuteTestcase with one capture per selected run; ValidateTest reads only
        /// index 0, and an empty list yields an UNDEFINED result.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        public TD_8_2_15_TEST_PTX_CPX_CFG_S05_CNT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The returned flag stays false; outcomes are recorded only by ValidateTest. Stop_Service
        /// runs whether or not the case is selected, so the start is always paired with a stop.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bstatus = false;
            ObjComm.Start_Service(Convert.ToString(testCase.TestId), null, false, 95);
            // When the case is not selected nothing is captured and the helper list stays empty,
            // which ValidateTest then reports as UNDEFINED.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(15, AppFrameWork.CoilType.PRIMARY, TeldeVio.SectionID.S05, false, true, null, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Remove, AppFrameWork.CoilType.PRIMARY, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Place, AppFrameWork.CoilType.PRIMARY, true, true);
                // Waits with the status list from AddStatusMsgs and the current update count; the
                // snapshot taken by Getupdatedmsgs right after is what ValidateTest examines.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.PRIMARY));
            }
            ObjComm.Stop_Service(Convert.ToString(testCase.TestId), null, false);
            return bstatus;
        }

        /// <summary>
        /// In manual mode nothing is written and false is returned. Otherwise only the first
        /// capture is validated, and the top-level result is then applied again from its own
        /// TestResult.
        /// </summary>
        public bool ValidateTest()
        {
            bool bstatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.UNDEFINED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return bstatus;
        }

        /// <summary>
        /// Builds sub-results on qITest step by step. A missing attached phase or configuration
        /// packet marks SubTest1 UNDEFINED and stops there; otherwise SubTest1 is verified and
        /// SubTest3 judges T_terminate. Exceptions are logged with the test id and swallowed, so
        /// sub-results added before the throw remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bstatus = false;
            try
            {
                QITestResult SubTest1 = new QITestResult("TD_8_2_15 : Verify configuration packet", 1);
                QITestResult SubTest3 = new QITestResult("TD_8_2_15 : Measure T_terminate", 3);
                double totalTterminate = 0;
                TeldeVio.QIPhaseControl objITPphase = ObjComm.objhelper.GetExpectedQIphase(
                        qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.TransmitterAttached, 0, 2, TeldeVio.MsgType.NEG);

                if (objITPphase != null)
                {

                    TeldeVio.QIMsg searchobj = ObjComm.objhelper.GetExpectedPacketfromPhase(objITPphase, TeldeVio.MsgType.Configuration, 1);
                    if (searchobj != null)
                    {
                        ObjComm.objhelper.VerifyConfigurationPacket(SubTest1, searchobj, 1);

                        qITest.AddTest(SubTest1);

                        //Measure tterminate
                        TeldeVio.QIPhaseControl objDtPphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.TransmitterTeardown, objITPphase.index, 1, TeldeVio.MsgType.NEG);
                        // No teardown phase, or no XID in it, is taken to mean the transmitter
                        // never detached within the limit, as in TD_8_2_16.
                        TeldeVio.QIMsg searchobj2 = ObjComm.objhelper.GetExpectedPacketfromPhase(objDtPphase, TeldeVio.MsgType.ExtendedIdentificationPacket, 1);
                        if (searchobj2 != null)
                        {
                            // Times are in seconds, hence 0.028 for the 28 ms limit. Example:
                            // configuration stop at 1.500 and XID start at 1.520 give 0.020, a
                            // PASS with a T_terminate measurement stamped at the XID start.
                            totalTterminate = searchobj2.dStartTime - searchobj.dStopTime;
                            if (totalTterminate <= 0.028)
                            {
                                SubTest3.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(totalTterminate, AppFrameWork.Units.US) + " Limit is <=28 mS");
                                ModuleHelper.Map_TestResult_Index_Timing(SubTest3, searchobj2.GlobalPktIndex, searchobj2.dStartTime, searchobj.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_terminate", searchobj2.dStartTime.ToString(), totalTterminate.ToString(), TeldeVio.Measurement_Unit.TIME, "None"));
                                SubTest3.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                qITest.AddTest(SubTest3);
                            }
                            else
                            {
                                #region Update for SW Channel
                                // Reached when the XID came more than 28 ms after the
                                // configuration packet; the value is measured again from real-time
                                // data starting at the configuration packet's stop time.
                                double avgPowerTter = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, searchobj.dStopTime);
                                double avgWinPeakTime = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetpeaktoPeakCrossoverTime(2, searchobj.dStopTime);
                                // With a positive average, T_terminate becomes the peak-to-peak
                                // crossover time minus the configuration stop time and is logged
                                // before the limit check. Example: crossover 2.030 and stop 2.000
                                // give 0.030, a FAIL.
                                if (avgPowerTter > 0)
                                {
                                    totalTterminate = avgWinPeakTime - searchobj.dStopTime;
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_terminate", searchobj.dStopTime.ToString(), totalTterminate.ToString(), TeldeVio.Measurement_Unit.TIME, "None"));
                                    if (totalTterminate > 0.028)
                                    {
                                        SubTest3.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(totalTterminate, AppFrameWork.Units.US) + " Limit is <=28 mS");
                                        SubTest3.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                    }
                                    else
                                    {
                                        SubTest3.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(totalTterminate, AppFrameWork.Units.US) + " Limit is <=28 mS");
                                        SubTest3.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                    }
                                    ModuleHelper.Map_TestResult_Index_Timing(SubTest3, searchobj.GlobalPktIndex, avgWinPeakTime, searchobj.dStopTime);
                                    qITest.AddTest(SubTest3);
                                }
                                else
                                {
                                    // A zero or negative average counts as a PASS with T_terminate
                                    // reset to 0 and no measurement entry.
                                    totalTterminate = 0;
                                    SubTest3.UpdateTestDesc("Coil Voltage dropped < 200mW before transmitting illegal packet");
                                    SubTest3.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                    qITest.AddTest(SubTest3);
                                }
                                #endregion
                            }
                        }
                        else
                        {
                            // Not finding the XID counts as a FAIL here, not as UNDEFINED.
                            SubTest3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            SubTest3.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            qITest.AddTest(SubTest3);
                        }
                    }
                    else
                    {
                        SubTest1.UpdateTestResult(AppFrameWork.TestResult.UNDEFINED);
                        SubTest1.UpdateTestDesc("Tester unable to send configuration packet ,Verify the setup and re run");
                        qITest.AddTest(SubTest1);
                    }
                }
                else
                {
                    SubTest1.UpdateTestResult(AppFrameWork.TestResult.UNDEFINED);
                    SubTest1.UpdateTestDesc("BSUT unable to enter into configuration phase,verify the set up and rerun");
                    qITest.AddTest(SubTest1);
                }
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bstatus;
        }


        /// <summary>
        /// Lists the single packet the capture waits for, a Configuration packet at position 1,
        /// with text for the received and not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Msgs = new List<StatusMessageElement>();
            StatusMessageElement sMsg1 = new StatusMessageElement(TeldeVio.MsgType.Configuration, false, 1);
            sMsg1.strReceivedExpData = "Tester sent Configuration packet."; sMsg1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            Msgs.Add(sMsg1);

            return new StatusMessage(Msgs, 1);
        }

    }
}
