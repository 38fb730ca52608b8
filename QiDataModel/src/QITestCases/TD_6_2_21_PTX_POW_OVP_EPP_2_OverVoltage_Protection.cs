/*
 * Runs and grades an over-voltage protection test that uses a BSS coil and two load steps.
 * ExecuteTestcase starts the tester, prompts the user, waits for the status messages from
 * AddStatusMsgs and stores one capture. ValidateTest grades the first capture through the
 * two-argument overload. That overload checks for a power transfer phase with a 2400 ohm load,
 * then derives the first load from the potential power that the select phase reports. It then
 * checks that the tester applied the first load and then 2400 ohms, that the averaged rectified
 * voltage stayed below 20 V, and that at least ten control errors from -1 to 1 were sent between
 * the two loads. Finally it checks that no reading exceeded 16 V from 0.5 s to 1 s after the 2400
 * ohm switch. The first-load field links validation to AddStatusMsgs, so call order matters for
 * it.
 */
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using TelroTra;

namespace QiDataModel.QITestCases
{
    class TD_6_2_21_PTX_POW_OVP_EPP_2_OverVoltage_Protection : iTestCase
    {
        #region Variable declaration

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase, one entry per selected run. Only entry 0 is ever validated.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// AddStatusMsgs reads this field while ExecuteTestcase runs, but only the two-argument
        /// ValidateTest overwrites it. A computed first load therefore reaches the status messages
        /// only when a validation has already run on the same instance, and the default is used
        /// otherwise.
        /// </summary>
        double FirstLoad_Status_Msg = QIHelper.PotentialPowerValue;

        #endregion

        #region  Constructors

        public TD_6_2_21_PTX_POW_OVP_EPP_2_OverVoltage_Protection()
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
        /// Every path returns false. The outcome is carried in testCase.TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // The service is opened and closed on both the selected and the unselected path.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Starts with the BSS coil and two true flags. The prompts that follow first ask
                // for the voltage clamp on the default coil, then wait 500 ms, then ask for the
                // BSS coil.
                ObjComm.StartTestCase_V_1_3(21,
                   CoilType.BSSCoil,
                    SectionID.eZ,
                    true,
                    true);

                ObjComm.Pol_UserInteractions(TestAction.VoltageCLamp, CoilType.DefaultCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(CoilType.BSSCoil);

                double iWaitTimeInMilliSeconds = 60;
                /*
                 * Load Voltage > 16 V for more than 1ms : can occur when the BSUT is operating in Power Transfer phase 
                 * and attempts to maintain Communication with the Power Receiver following an overvoltage condition 
                 * other than as described above.
                 * 
                 * Continue monitoring sink reflected power data packets and identify the instance when load
                 * changed to 2.4K ohms. Any instance where the Load Voltage exceeds 16 V for more than 1 ms 
                 * in between these packets, should be identified from RTD.
                 */
                ObjComm.waitforvalidMsgs(iWaitTimeInMilliSeconds, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Takes the messages gathered by the wait as the single capture for this coil,
                // with no compliance subtest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BSSCoil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retVal;
        }

        /// <summary>
        /// Skipped entirely in manual mode. An empty capture list gives Null with a re-run message
        /// rather than FAIL.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if(qIvalidationhelpers.Count > 0)
                {
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result the object holds after the overload has added its
                    // sub-results.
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
        /// Sub-results are added in the order the checks run, not in their numbered order. A
        /// missing phase or load switch adds a Null sub-result and skips everything after it.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool retVal = false;

            QITestResult pinglassTR = new QITestResult("TD 6_2_21 : Verify Power Transfer Phase", 1);
            QITestResult TR_FirstForeignLoadMsgRecd = new QITestResult("TD 6_2_21 : Verify control error packets ", 2);
            QITestResult TR_SetTPRtoFirstLoad = new QITestResult("TD 6_2_21 : Set TPR to First load", 3);
            QITestResult TR_MeasurevrThroughOutRecording = new QITestResult("TD 6_2_21 : Monitor Rectfied Voltage through out the recording", 4);
            QITestResult TR_SetTPRto2400ohms = new QITestResult("TD 6_2_21 : Set TPR to 2.4K ohm Load", 5);
            QITestResult TR_Measurevr2400ohmsLoad = new QITestResult("TD 6_2_21 : Monitor Rectfied Voltage After switching load", 6);
            QITestResult TR_Switchto2400ohmsin1ms = new QITestResult("TD 6_2_21 : Switch 2.4K ohm within 1ms", 7);
            QITestResult TR_Overshoot = new QITestResult("TD 6_2_21 : Measure Rectified voltage before and after the 2.4K ohm load", 8);

            // The power transfer phase is matched on the 2400 ohm load. Its index is used below to
            // find the select phase that came before it.
            QIPhaseControl objQIphaseControl = m_ObjComm.objhelper.GetExpectedQIphaseWithLoad(QiPktData, Phase_Type.Power_Transfer_Phase, 2400.0);
            if (objQIphaseControl != null)
            {
                pinglassTR.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(pinglassTR);

                // This local shadows the field and starts from the same default. It is written
                // back to the field once it has been computed.
                double FirstLoad_Status_Msg = QIHelper.PotentialPowerValue;
                // Looks back from the power transfer phase for the select phase whose
                // TX_PowPrch_Cnfg packet holds the potential power. If that phase or packet is
                // missing, the default value is kept.
                QIPhaseControl objPTX_phase2 = m_ObjComm.objhelper.GetPreviousQIPhase(QiPktData.QIPhaseControl, Phase_Type.SelectPhase, objQIphaseControl.index);
                if (objPTX_phase2 != null)
                {
                    {
                        QIMsg _msg = objPTX_phase2.qIMsgs.Find(x => x.msgType == MsgType.TX_PowPrch_Cnfg);
                        if (_msg != null)
                        {
                            // The decoded potential power is halved before it is used as a divisor
                            // below.
                            FirstLoad_Status_Msg = (
                                m_ObjComm.objhelper.GetQIdecodedElement(_msg.iMsgElements, MsgDecodedEnum.TX_POTETIAL_POWER)).DecodedVal/2;
                        }
                    }
                }

                // The first load in ohms is 100 divided by the halved power, with a floor of 11
                // ohms. For example, a decoded value of 30 gives 15, 100/15 is about 6.67, and so
                // 11 is used. A decoded value of 8 gives 4, so 25 goes through
                // getUptoNvaluesInDouble with 3. A zero divisor gives positive infinity, which is
                // not below 11.
                if ((100.0 / FirstLoad_Status_Msg) < 11.00)
                    FirstLoad_Status_Msg = 11.00;
                else
                    FirstLoad_Status_Msg = m_ObjComm.objhelper.getUptoNvaluesInDouble((100.0 / FirstLoad_Status_Msg), 3);

                // Copies the computed load to the field so that AddStatusMsgs uses it on later
                // builds.
                this.FirstLoad_Status_Msg = FirstLoad_Status_Msg;

                // Finds the assertion where the tester switched to the first load. Its time is the
                // lower bound of the control error window.
                AssersionMsg asrohms = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, FirstLoad_Status_Msg);
                if (asrohms != null)
                {
                    TR_SetTPRtoFirstLoad.UpdateTestResult(TestResult.PASS);
                    TR_SetTPRtoFirstLoad.UpdateTestDesc("TPR_MP1A Switched its load to " + FirstLoad_Status_Msg + " ohms. observed at " + ModuleHelper.FormatTime(asrohms.dStartTime, Units.SEC));
                    ModuleHelper.Map_TestResult_Index_Timing(TR_SetTPRtoFirstLoad, asrohms.GlobalPktIndex, asrohms.dStartTime, asrohms.dStartTime);

                    m_ObjComm.m_MeasurementObj.Add(
                        ModuleHelper.UpdateMeasurementObj("Load Resistance", asrohms.dStartTime.ToString(), FirstLoad_Status_Msg.ToString(),Measurement_Unit.Ohms));

                    testobj.AddTest(TR_SetTPRtoFirstLoad);

                    // Looks up the 2400 ohm switch with the first load as an extra argument. Its
                    // time is both the upper bound of the control error window and the anchor for
                    // the voltage checks.
                    AssersionMsg asr2400ohms = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 2400.0, FirstLoad_Status_Msg);
                    if (asr2400ohms != null)
                    {
                        TR_SetTPRto2400ohms.UpdateTestResult(TestResult.PASS);
                        TR_SetTPRto2400ohms.UpdateTestDesc("TPR_MP1A Switched its load to 2.4Kohms. Observed at " + ModuleHelper.FormatTime(asr2400ohms.dStartTime, Units.SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(TR_SetTPRto2400ohms, asr2400ohms.GlobalPktIndex, asr2400ohms.dStartTime, asr2400ohms.dStartTime);
                        m_ObjComm.m_MeasurementObj.Add(
                            ModuleHelper.UpdateMeasurementObj("Load Resistance", asr2400ohms.dStartTime.ToString(), "2400", Measurement_Unit.Ohms));

                        testobj.AddTest(TR_SetTPRto2400ohms);

                        double count, average;
                        // Averages source 2 starting one second before the 2400 ohm switch, with a
                        // further argument of 2. For example, a switch at 30.0 s gives a start of
                        // 29.0 s.
                        FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr2400ohms.dStartTime - 1, 2, out count, out average);

                        // An average of 20.0 V or more fails.
                        if (average >= 20.0)
                        {
                            TR_MeasurevrThroughOutRecording.UpdateTestResult(TestResult.FAIL);
                            TR_MeasurevrThroughOutRecording.UpdateTestDesc("TPR regulated Rectified voltage Vr to [20V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(average));
                        }
                        else
                        {
                            TR_MeasurevrThroughOutRecording.UpdateTestResult(TestResult.PASS);
                            TR_MeasurevrThroughOutRecording.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [20V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(average));
                        }

                        // Unlike the failure-only record in the 820 ohm test, this measurement is
                        // recorded for both outcomes.
                        m_ObjComm.m_MeasurementObj.Add(
                            ModuleHelper.UpdateMeasurementObj("Rectified voltage", (asr2400ohms.dStartTime - 1).ToString(), average.ToString(), Measurement_Unit.Volts));

                        testobj.AddTest(TR_MeasurevrThroughOutRecording);

                        


                        #region verify Switchto2400ohmsin1ms
                        double ts = 0.0;
                        {
                            // Keeps only ReftPowCtrl packets that are strictly between the two
                            // load switches and are tagged as power transfer phase packets.
                            List<QIMsg> dataMsgs = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QiPktData.qIMsgs, MsgType.ReftPowCtrl);
                            dataMsgs = dataMsgs.FindAll(x => x.dStartTime < asr2400ohms.dStartTime);
                            dataMsgs = dataMsgs.FindAll(x => x.dStartTime > asrohms.dStartTime);
                            dataMsgs = dataMsgs.FindAll(x => x.phaseType == Phase_Type.Power_Transfer_Phase);
                            
                            int check = 0;
                            foreach (QIMsg qIMsg in dataMsgs)
                            {
                                if (qIMsg.dStartTime > asrohms.dStartTime &
                                    qIMsg.dStartTime < asr2400ohms.dStartTime)
                                {
                                    // Counts packets whose decoded control error is exactly -1, 0
                                    // or 1.
                                    QIMsgElement Tempvalele = m_ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RX_ControlError);

                                    if (Tempvalele.DecodedVal == 1 ||
                                        Tempvalele.DecodedVal == 0 ||
                                        Tempvalele.DecodedVal == -1)
                                    {
                                        check++;
                                    }
                                }
                            }
                            // Ten or more such packets pass. Fewer gives Null rather than FAIL.
                            // For example, 12 packets pass, while 7 give Null and the description
                            // reports the count.
                            if (check >= 10)
                                TR_FirstForeignLoadMsgRecd.UpdateTestResult(TestResult.PASS);
                            else
                                TR_FirstForeignLoadMsgRecd.UpdateTestResult(TestResult.Null);

                            TR_FirstForeignLoadMsgRecd.UpdateTestDesc("Tester sent " + check + " CE's with -1,0 and 1 CE values before applying 2.4K ohm.");

                            testobj.AddTest(TR_FirstForeignLoadMsgRecd);


                            #region checkif loadvoltage exceded 1ms

                            ts = 0.0;
                            // If no message follows the 2400 ohm switch, or the next one is not a
                            // ReftPowCtrl packet, the transmitter is treated as detached and the
                            // check passes.
                            QIMsg ascmsg2400 = QiPktData.qIMsgs.Find(x => x.dStartTime > asr2400ohms.dStartTime);

                            if (ascmsg2400 != null && ascmsg2400.msgType == MsgType.ReftPowCtrl)
                            {
                                // Scans the capture in order. It stops at the first packet at
                                // least 1 s after the switch and checks only packets more than 0.5
                                // s after it. For a switch at 30.0 s that is packets between 30.5
                                // s and 31.0 s.
                                foreach (QIMsg pktData in QiPktData.qIMsgs)
                                {
                                    if (pktData.dStartTime >= (asr2400ohms.dStartTime + 1))
                                    {
                                        break;
                                    }
                                    else if (pktData.dStartTime > (asr2400ohms.dStartTime + 0.5))
                                    {
                                        // Reads source 2 at 30 ms after each packet's start, with
                                        // a further argument of 0.1.
                                        ts = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, pktData.dStartTime + 0.03, 0.1);
                                        if (ts > 16)
                                        {
                                            TR_Measurevr2400ohmsLoad.UpdateTestDesc("Load voltage exceeded 16V measured Vr is " + ModuleHelper.FormatVolt(ts) + " at " + ModuleHelper.FormatTime(pktData.dStartTime + 0.01, Units.SEC));
                                            TR_Measurevr2400ohmsLoad.UpdateTestResult(TestResult.FAIL);
                                            ModuleHelper.Map_TestResult_Index_Timing(TR_Measurevr2400ohmsLoad, pktData.GlobalPktIndex, pktData.dStartTime, pktData.dStartTime);
                                            m_ObjComm.m_MeasurementObj.Add(
                                                    ModuleHelper.UpdateMeasurementObj("Rectified voltage", pktData.dStartTime.ToString(), ts.ToString(), Measurement_Unit.Volts));

                                            // The first reading above 16 V records one
                                            // measurement, fails the check and ends the scan.
                                            break;
                                        }
                                    }
                                }
                                // If the scan set no FAIL, including when the window held no
                                // packets, the check passes.
                                if (TR_Measurevr2400ohmsLoad.TestResult != TestResult.FAIL)
                                {
                                    TR_Measurevr2400ohmsLoad.UpdateTestResult(TestResult.PASS);
                                    TR_Measurevr2400ohmsLoad.UpdateTestDesc("Load voltage doesnot exceed 16V at any time in between data packets from 500 ms after switching to 2.4Kohms");
                                }
                            }
                            else
                            {
                                TR_Measurevr2400ohmsLoad.UpdateTestResult(TestResult.PASS);
                                TR_Measurevr2400ohmsLoad.UpdateTestDesc("BSUT detached after applying 2.4K ohm.");
                            }
                            testobj.AddTest(TR_Measurevr2400ohmsLoad);

                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        // When no 2400 ohm switch is found, the Null result is reported on the
                        // rectified-voltage sub-result.
                        TR_MeasurevrThroughOutRecording.UpdateTestResult(TestResult.Null);
                        TR_MeasurevrThroughOutRecording.UpdateTestDesc("TPR_MP1A could not switched its load to 2400 ohms.verify setup and re-run.");
                        testobj.AddTest(TR_MeasurevrThroughOutRecording);
                    }
                }
                else
                {
                    TR_SetTPRtoFirstLoad.UpdateTestResult(TestResult.Null);
                    TR_SetTPRtoFirstLoad.UpdateTestDesc("Tester failed to apply  " + FirstLoad_Status_Msg + " ohm.verify setup and re-run.");
                    testobj.AddTest(TR_SetTPRtoFirstLoad);
                }
            }
            else
            {
                pinglassTR.UpdateTestDesc("Power Transmitter not entered into power transfer phase.");
                pinglassTR.UpdateTestResult(TestResult.Null);
                testobj.AddTest(pinglassTR);
            }

            return retVal;
        }

        /// <summary>
        /// Lists three expectations for the wait in ExecuteTestcase. The first is a ReftPowCtrl
        /// packet, with received and not-received texts. The next two are
        /// TX_StatementOfQualification elements for the first load, read from the field at build
        /// time, and for 2400 ohms. They are wrapped in a StatusMessage with the value 3.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> retVal = new List<StatusMessageElement>();
            StatusMessageElement pingMsg = new StatusMessageElement(MsgType.ReftPowCtrl, false, 1);
            pingMsg.strReceivedExpData = "Tester established Communication with BSUT.";
            pingMsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            retVal.Add(pingMsg);

            StatusMessageElement FirstLoadmsg = new StatusMessageElement(MsgType.TX_StatementOfQualification, true, 2);
            FirstLoadmsg.EloadinOhms = FirstLoad_Status_Msg;
            FirstLoadmsg.strReceivedExpData = "Tester draws Load of " + FirstLoad_Status_Msg + " ohms.";
            retVal.Add(FirstLoadmsg);

            StatusMessageElement SecondLoad_Msg = new StatusMessageElement(MsgType.TX_StatementOfQualification, true, 3);
            SecondLoad_Msg.EloadinOhms = 2400;
            SecondLoad_Msg.strReceivedExpData = "Tester draws Load of 2400 ohms.";
            retVal.Add(SecondLoad_Msg);

            StatusMessage retVal1 = new StatusMessage(retVal, 3);
            return retVal1;
        }
    }
}
