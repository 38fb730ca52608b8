/*
 * Runs one over-voltage protection test and grades its recording. ExecuteTestcase opens the tester
 * service, starts the run with a WPC6765 coil, prompts the user, waits for the status messages
 * built by AddStatusMsgs and stores the captured packets as a QIvalidationhelper. ValidateTest
 * then takes the first stored helper and hands it to the two-argument overload, which adds graded
 * sub-results to testCase.TestResultObject in order: power transfer reached, load switched to 820
 * ohms, averaged rectified voltage around the switch below 20 V, and no reading above 16 V from
 * 0.5 s to 1 s after the switch. ExecuteTestcase must run before ValidateTest, because the helper
 * list is the only data passed between them.
 */
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using TelroTra;

namespace QiDataModel.QITestCases
{
    class TD_6_2_20_PTX_POW_OVP_BPP_2_OverVoltage_Protection : iTestCase
    {
        #region Variable declaration

        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject(false). The ObjComm property reads
        /// and writes this same field, so the validation code sees any replacement made through the
        /// property.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one entry per selected run. ValidateTest reads only index 0, so
        /// entries from later runs on the same instance are never graded.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region  Constructors

        public TD_6_2_20_PTX_POW_OVP_BPP_2_OverVoltage_Protection()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Implementation of iTestCase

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
        /// Results are reported through testCase.TestResultObject, not through the return value,
        /// which stays false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // The service is started and stopped whether or not the test is selected, so each
            // Start_Service call is paired with the Stop_Service call below.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(20,
                  CoilType.WPC6765Coil,
                    SectionID.eZ,
                    false);

                // The voltage clamp prompt uses the default coil. The prompt for the WPC6765 coil
                // follows after a 500 ms wait, and this order matches the coil passed to
                // StartTestCase_V_1_3.
                ObjComm.Pol_UserInteractions(TestAction.VoltageCLamp, CoilType.DefaultCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(CoilType.WPC6765Coil);

                double iWaitTimeInMilliSeconds = 60;

                /*
                 * Load Voltage > 16 V for more than 1ms : can occur when the BSUT is operating in Power Transfer phase 
                 * and attempts to maintain Communication with the Power Receiver following an overvoltage condition 
                 * other than as described above.
                 */
                ObjComm.waitforvalidMsgs(iWaitTimeInMilliSeconds, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Takes the messages collected after the wait as a single capture, tagged with the
                // same coil and with no compliance subtest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC6765Coil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retVal;
        }

        /// <summary>
        /// In manual mode nothing is graded and the test result is left as it was. With no capture
        /// the result becomes Null rather than FAIL, which marks a setup problem.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies whatever TestResult the object holds after the overload has added
                    // its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Null);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retVal;
        }

        #endregion


        /// <summary>
        /// Each check runs only when the one before it found its event. A missing event adds a Null
        /// sub-result and stops, and only the voltage checks can produce FAIL.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool retVal = false;

              QITestResult pinglassTR = new QITestResult("TD 6_2_20 : Verify Power Transfer Phase", 1);
            QITestResult TR_SetTPRto820Load = new QITestResult("TD 6_2_20 : Set TPR to 820Ohm Load", 2);
            QITestResult TR_MeasurevrThroughOutRecording = new QITestResult("TD 6_2_20 : Measured Load Voltage through out the recording", 3);
            QITestResult TR_Measurevrat820ohmsLoad = new QITestResult("TD 6_2_20 : Verify Load Voltage after switching to 820Ohm", 4);

            // Looks for a power transfer phase with an 820 ohm load. Without one, nothing else is
            // checked.
            QIPhaseControl objQIphaseControl = m_ObjComm.objhelper.GetExpectedQIphaseWithLoad(QiPktData, Phase_Type.Power_Transfer_Phase, 820.0);
            if (objQIphaseControl != null)
            {
                pinglassTR.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(pinglassTR);
                
                // Finds the tester's assertion message for the switch to 820 ohms. Its dStartTime,
                // in seconds, anchors every later time window.
                AssersionMsg asr820ohms = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 820.0);
                if (asr820ohms != null)
                {
                    TR_SetTPRto820Load.UpdateTestResult(TestResult.PASS);
                    TR_SetTPRto820Load.UpdateTestDesc("TPR Switched its load to 820ohms. Observed at " + ModuleHelper.FormatTime(asr820ohms.dStartTime, Units.SEC));
                    testobj.AddTest(TR_SetTPRto820Load);
                    ModuleHelper.Map_TestResult_Index_Timing(TR_SetTPRto820Load, asr820ohms.GlobalPktIndex, asr820ohms.dStartTime, asr820ohms.dStartTime);

                    m_ObjComm.m_MeasurementObj.Add(
                        ModuleHelper.UpdateMeasurementObj("Load Resistance", asr820ohms.dStartTime.ToString(), "820",Measurement_Unit.Ohms));


                    double count, average;
                    // Averages real-time data source 2 from one second before the switch, with a
                    // further argument of 2. For example, a switch at 12.0 s gives a start of 11.0
                    // s.
                    FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr820ohms.dStartTime - 1, 2, out count, out average);

                    
                    // An average of exactly 20.0 V already fails. In this test the voltage
                    // measurement is recorded only on failure.
                    if (average >= 20.0)
                    {
                        TR_MeasurevrThroughOutRecording.UpdateTestResult(TestResult.FAIL);
                        TR_MeasurevrThroughOutRecording.UpdateTestDesc("TPR regulated Rectified voltage Vr to [20V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) );
                        m_ObjComm.m_MeasurementObj.Add(
                            ModuleHelper.UpdateMeasurementObj("Rectified voltage", (asr820ohms.dStartTime - 1).ToString(), average.ToString(), Measurement_Unit.Volts));

                    }
                    else
                    {
                        TR_MeasurevrThroughOutRecording.UpdateTestResult(TestResult.PASS);
                        TR_MeasurevrThroughOutRecording.UpdateTestDesc("Load voltage does not crossed 20V through out the recording");
                    }

                    testobj.AddTest(TR_MeasurevrThroughOutRecording);

                  
                        #region checkif loadvoltage exceded 1ms

                        double ts = 0.0;
                        {
                            // The first message after the switch decides the case. If no message
                            // follows, or the next one is not a ReftPowCtrl packet, the
                            // transmitter is treated as detached and the check passes.
                            QIMsg ascmsg820 = QiPktData.qIMsgs.Find(x => x.dStartTime > asr820ohms.dStartTime);

                            if (ascmsg820 != null && ascmsg820.msgType == MsgType.ReftPowCtrl)
                            {
                                foreach (QIMsg pktData in QiPktData.qIMsgs)
                                {
                                    // Only packets strictly later than 0.5 s after the switch and
                                    // earlier than 1 s after it are checked. For a switch at 12.0
                                    // s that means packets between 12.5 s and 13.0 s. The break
                                    // assumes qIMsgs is in ascending time order.
                                    if (pktData.dStartTime >= (asr820ohms.dStartTime + 1))
                                    {
                                        break;
                                    }
                                    else if (pktData.dStartTime > (asr820ohms.dStartTime + 0.5))
                                    {
                                        // Samples source 2 at 30 ms after each packet's start,
                                        // with a further argument of 0.1, to read the voltage
                                        // between packets.
                                        ts = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, pktData.dStartTime + 0.03, 0.1);
                                        if (ts > 16)
                                        {
                                            TR_Measurevrat820ohmsLoad.UpdateTestDesc("Load voltage exceeded 16V measured Vr is " + ModuleHelper.FormatVolt(ts) + " at " + ModuleHelper.FormatTime(pktData.dStartTime + 0.01, Units.SEC));
                                            TR_Measurevrat820ohmsLoad.UpdateTestResult(TestResult.FAIL);
                                            ModuleHelper.Map_TestResult_Index_Timing(TR_Measurevrat820ohmsLoad, pktData.GlobalPktIndex, pktData.dStartTime, pktData.dStartTime);
                                            m_ObjComm.m_MeasurementObj.Add(
                                                    ModuleHelper.UpdateMeasurementObj("Rectified voltage", pktData.dStartTime.ToString(), ts.ToString(), Measurement_Unit.Volts));

                                            // The first reading above 16 V fails the check and
                                            // ends the scan, so at most one measurement is
                                            // recorded.
                                            break;
                                        }
                                    }
                                }
                                // PASS is set only if the scan did not set FAIL, so a window with
                                // no packets passes.
                                if (TR_Measurevrat820ohmsLoad.TestResult != TestResult.FAIL)
                                {
                                    TR_Measurevrat820ohmsLoad.UpdateTestResult(TestResult.PASS);
                                    TR_Measurevrat820ohmsLoad.UpdateTestDesc("Load voltage doesnot exceed 16V at any time in between data packets from 500 ms after switching to 820ohms.");
                                }
                            }
                            else
                            {
                                TR_Measurevrat820ohmsLoad.UpdateTestResult(TestResult.PASS);
                                TR_Measurevrat820ohmsLoad.UpdateTestDesc("BSUT detached after applying 820 ohm.");
                            }
                            testobj.AddTest(TR_Measurevrat820ohmsLoad);
                        }
                    #endregion

                }
                else
                {
                    TR_SetTPRto820Load.UpdateTestResult(TestResult.Null);
                    TR_SetTPRto820Load.UpdateTestDesc("TPR could not switched its load to 820ohms.verify setup and re-run.");
                    testobj.AddTest(TR_SetTPRto820Load);
                }
            }
            else
            {
                pinglassTR.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with 820Ohm, Verify the setup and re-run again");
                pinglassTR.UpdateTestResult(TestResult.Null);
                testobj.AddTest(pinglassTR);
            }

            return retVal;
        }

        /// <summary>
        /// Builds the expectations ExecuteTestcase waits for. The first is a ReftPowCtrl packet,
        /// with text for when it is received and for when it is not. The second is a
        /// TX_StatementOfQualification element carrying the 820 ohm load. Both are wrapped in a
        /// StatusMessage with the value 3.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> retVal = new List<StatusMessageElement>();
            StatusMessageElement pingMsg = new StatusMessageElement(MsgType.ReftPowCtrl, false, 1);
            pingMsg.strReceivedExpData = "Tester established Communication with BSUT.";
            pingMsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            retVal.Add(pingMsg);

            StatusMessageElement SecondLoad_Msg = new StatusMessageElement(MsgType.TX_StatementOfQualification, true, 2);
            SecondLoad_Msg.EloadinOhms = 820;
            SecondLoad_Msg.strReceivedExpData = "Tester draws Load of 820 ohms.";
            retVal.Add(SecondLoad_Msg);

            StatusMessage retVal1 = new StatusMessage(retVal, 3);
            return retVal1;
        }

    }
}
