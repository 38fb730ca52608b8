/*
 * Runs a power-transfer test on a half-bridge BSUT and then grades the captured traffic.
 * ExecuteTestcase starts the tester service, guides the user through placing and adjusting the
 * coil, waits for the status messages built by AddStatusMsgs_2 and stores the capture as one
 * QIvalidationhelper. ValidateTest passes that helper to ValidateSubtestEPP3. That method works
 * out a first load resistance from the calibration phase, finds the switch to that load and then
 * the switch to 2400 ohm, and adds subtests for control-error activity, rectified-voltage limits
 * and switch timing. FirstLoad_Status_Msg is shared by the status-message builder and the
 * validator, so the order of calls decides which load value the status text shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using System.Windows.Forms;
using AppFrameWork;
using System.Threading;

namespace QiDataModel.QITestCases      
{
    /// <summary>
    /// An instance keeps the capture in qIvalidationhelpers between ExecuteTestcase and
    /// ValidateTest, so both must be called on the same object, execute first.
    /// </summary>
    public class TD_5_4_11_Test_PTX_POW_OVP_EPP3 : iTestCase
    {

        
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public  TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public  QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// Load in ohms that AddStatusMsgs_2 expects and prints. It starts as
        /// QIHelper.PotentialPowerValue and is overwritten by the load computed in
        /// ValidateSubtestEPP3. A status message built before validation on this instance therefore
        /// carries the initial value.
        /// </summary>
        private double FirstLoad_Status_Msg = QIHelper.PotentialPowerValue;
        public  TD_5_4_11_Test_PTX_POW_OVP_EPP3() 
        {
            // The helper list must exist before ExecuteTestcase appends to it and before
            // ValidateTest reads its Count.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
            
        }
        /// <summary>
        /// Always returns false. The outcome is carried by testCase.TestResultObject and by whether
        /// a helper was added.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // Only half-bridge BSUTs run the sequence. Any other profile is marked TestComplete
            // with a not-applicable note and adds no helper, so ValidateTest leaves that result as
            // it is.
            if(QIHelper._dutProfile == DutProfile.HalfBridgeMode)
            {
               
                
                // The service is started before the selection check and stopped at the end of this
                // branch, so it is opened and closed even when the case is not selected.
                ObjComm.Start_Service(testCase.TestId, null, false, 95);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase(41, 2, CoilType.QiNBPTX, true, true,true);

                    ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.CFICP1011, true, true);                 
                 
                    ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.QiNBPTX, true, true);
                    // Waits, bounded by the five-minute timing parameter, for the three expected
                    // elements from AddStatusMsgs_2. Getupdatedmsgs then returns what was
                    // captured.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_2());


                    // Exactly one helper is stored, and ValidateTest only reads index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.QiNBPTX));
                   
                }
                ObjComm.Stop_Service(testCase.TestId, null, false);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.TestComplete);
                testObj.TestResultObject.UpdateTestDesc("Test Case is not applicable to Base Power Profile BSUT.", -1);
            }
                return bRet;
        }

        /// <summary>
        /// An aborted run becomes INCOMPLETE without being graded. With no capture, the case fails
        /// unless ExecuteTestcase already marked it TestComplete as not applicable. Exceptions are
        /// logged with the test id and not rethrown, so an error inside ValidateSubtestEPP3 keeps
        /// only the subtests added before it.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qtest = testCase.TestResultObject;
                    if (qtest.TestResult == TestResult.ABORT)
                        qtest.TestResult = TestResult.INCOMPLETE;
                    else
                        ValidateSubtestEPP3(qtest, qIvalidationhelpers[0]);
                }
                else
                {
                    if (testCase.TestResultObject.TestResult != TestResult.TestComplete)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Stack, testCase.TestId + " -> ValidateTest()" + ex); 
            }
            return bRet;

        }

        /// <summary>
        /// Subtest numbers are those passed to QITestResult. They are added to testobj in the order
        /// 1, 3, 5, 2, 4, 6, 7, 8. Each missing step ends the chain: without the phase only 1 is
        /// added, without the first load only 1 and 3, and without the 2400 ohm switch only 1, 3
        /// and 5.
        /// </summary>
        public bool ValidateSubtestEPP3(QITestResult testobj, QIvalidationhelper QiPktData)
        {
                bool bRet = false;
                QITestResult qSubtest0 = new QITestResult("TD_5_4_11 : Verify Power Transfer Phase", 1);
                QITestResult qSubtest1 = new QITestResult("TD_5_4_11 : Verify control error packets ", 2);
                QITestResult qSubtest2 = new QITestResult("TD_5_4_11 : set TPR to 20 ohm load", 3);
                QITestResult qSubtest3 = new QITestResult("TD_5_4_11 : Monitor Rectfied Voltage through out the execution", 4);
                QITestResult qSubtest4 = new QITestResult("TD_5_4_11 : set TPR to 2.4K ohm Load", 5);
                QITestResult qSubtest5 = new QITestResult("TD_5_4_11 : Monitor Rectfied Voltage After switching load", 6);
                QITestResult qSubtest6 = new QITestResult("TD_5_4_11 : Measure timing between the Loads", 7);
                QITestResult qSubtest7 = new QITestResult("TD_5_4_11 : Measure Rectified voltage before and after the 2.4K ohm load", 8);
                
               // Finds the power transfer phase that carries an EPP voltage and power limit values
               // packet. Its index is needed to look up the calibration phase that comes before
               // it.
               QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase,0,10,MsgType.PROPRIETARY_EPP_VOLTAGE_AND_POWER_LIMIT_VALUES);
                if (phase != null)
                {
                    qSubtest0.UpdateTestResult(TestResult.TestComplete);
                    testobj.AddTest(qSubtest0);

                    double Value = QIHelper.PotentialPowerValue;// default initial load value
                    // The first load comes from the EPP over-voltage message in the preceding
                    // calibration phase, with its decoded Potentialpower halved. If the phase or
                    // the message is missing, the QIHelper.PotentialPowerValue default is kept.
                    QIPhaseControl phasecaldata = m_ObjComm.objhelper.GetPreviousQIPhase(QiPktData.QIPhaseControl, Phase_Type.CALIBRATION_PHASE, phase.index);

                    if (phasecaldata != null)
                    {
                        QIMsg msg = phasecaldata.qIMsgs.Find(x => x.msgType == MsgType.PROPRIETARY_EPP_OVER_VOLTAGE);
                        if (msg != null)
                        {
                            Value = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.Potentialpower).DecodedVal/2;                            
                        }
                    }
                    // 100/Value turns the halved value into ohms. A decoded 12 gives Value 6 and
                    // 100/6 = 16.67, which is below 20, so 20 ohm is used. A decoded 8 gives 4 and
                    // 25, which goes to getUptoNvaluesInDouble with 3.
                    if(100/Value < 20)// if the value is <20 ohm we need to apply greater than 20 ohm load
                        Value = 20;
                    else //Test Now uses the Potencial load value in Potencial power phase
                        Value = m_ObjComm.objhelper.getUptoNvaluesInDouble(100/Value, 3);

                    // Stored so that a later AddStatusMsgs_2 call on this instance reports the
                    // load actually used.
                    FirstLoad_Status_Msg = Value;
                    // The assertion for the first load switch supplies the lower time bound of the
                    // control-error window and the index and timing mapped to subtest 3.
                    AssersionMsg asrohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Value, EloadMode.ResistorThresHoldMode,-1);
                    if (asrohms != null)
                    {
                        qSubtest2.UpdateTestDesc("TPR_MP1A switched its load to " + Value +" ohm.",-1);

                        qSubtest2.UpdateTestResult(TestResult.TestComplete);
                        ModuleHelper.Map_TestResult_Index_Timing(qSubtest2, asrohms.GlobalPktIndex, asrohms.dStartTime, asrohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asrohms.dStartTime.ToString(), Value.ToString(), Measurement_Unit.OHM));
                        testobj.AddTest(qSubtest2); 
                        // The 2400 ohm switch is searched with the first load value as the last
                        // argument, where the first search used -1.
                        AssersionMsg asr2400ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 2400,EloadMode.ResistorThresHoldMode, Value);
                        if (asr2400ohms != null)
                        {
                            qSubtest4.UpdateTestDesc("TPR_MP1A switched its load to 2.4K ohm, Observed at " + ModuleHelper.FormatTime(asr2400ohms.dStartTime, Units.SEC), -1);


                            qSubtest4.UpdateTestResult(TestResult.TestComplete);
                            ModuleHelper.Map_TestResult_Index_Timing(qSubtest4, asr2400ohms.GlobalPktIndex, asr2400ohms.dStartTime, asr2400ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr2400ohms.dStartTime.ToString(), "2400", Measurement_Unit.OHM));
                            testobj.AddTest(qSubtest4);
                            double vrval = 0;


                            // Keeps power-transfer control-error packets that start strictly
                            // between the two load switches. This list feeds both the
                            // control-error count and the 20 V scan.
                            List<QIMsg> lst_qi = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QiPktData.qIMsgs, MsgType.ControlError).FindAll(x => x.dStartTime < asr2400ohms.dStartTime);
                            lst_qi = lst_qi.FindAll(x => x.dStartTime > asrohms.dStartTime);
                            lst_qi = lst_qi.FindAll(x => x.phaseType == Phase_Type.Power_Transfer_Phase);
                            int count = 0;
                            foreach (var item in lst_qi)
                            {
                                if (item.dStartTime > asrohms.dStartTime && item.dStartTime < asr2400ohms.dStartTime)
                                {
                                    QIMsgElement el = m_ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.BitStreamCE);
                                    // Only decoded control-error values of -1, 0 and +1 are
                                    // counted. At least 10 such packets complete subtest 2, so 9
                                    // fails it, and the description reports the count either way.
                                    if ((el.DecodedVal == +1 || el.DecodedVal == 0) || el.DecodedVal == -1)
                                        count++;
                                }
                            }
                            if (count >= 10)
                                qSubtest1.UpdateTestResult(TestResult.TestComplete);
                            else
                                qSubtest1.UpdateTestResult(TestResult.FAIL);
                            qSubtest1.UpdateTestDesc("Tester sent " + count + " CE's with -1,0 and 1 CE values before applying 2.4K ohm.", -1);
                            // Index and timing are mapped only when at least one packet was found.
                            if (lst_qi.Count > 0)
                                ModuleHelper.Map_TestResult_Index_Timing(qSubtest1, lst_qi.First().GlobalPktIndex, lst_qi.First().dStartTime, lst_qi.First().dStopTime);
                            testobj.AddTest(qSubtest1);

                            if (asrohms != null)
                            {
                                // Scans only the packets between the two switches and averages
                                // Vrect from 0.01 s after each packet start. The first reading
                                // above 20 V adds subtest 4 as a WARNING and stops the scan.
                                // Otherwise subtest 4 is added as TestComplete after the loop, so
                                // it is added exactly once.
                                foreach (var item in lst_qi)
                                {
                                    if (item.dStartTime > asrohms.dStartTime)
                                    {
                                        vrval = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QIDataIndex.Vrect, item.dStartTime + 0.01, 0.1);
                                        if (vrval > 20)
                                        {
                                            qSubtest3.UpdateTestDesc("Load voltage exceeded 20V measured Vr is " + ModuleHelper.FormatVolt(vrval, Units.SEC) + " at " + ModuleHelper.FormatTime(item.dStartTime+0.01,Units.SEC), -1);
                                            qSubtest3.UpdateTestResult(TestResult.WARNING);
                                            ModuleHelper.Map_TestResult_Index_Timing(qSubtest3, item.GlobalPktIndex, item.dStartTime + 0.01, item.dStartTime + 0.01);
                                            testobj.AddTest(qSubtest3);
                                            break;
                                        }
                                    }
                                }
                                if (qSubtest3.TestResult != TestResult.WARNING)
                                {
                                    qSubtest3.UpdateTestResult(TestResult.TestComplete);
                                    qSubtest3.UpdateTestDesc("Load voltage does not exceed 20V through out the test.", -1);
                                    testobj.AddTest(qSubtest3);
                                }
                            }
                            vrval = 0;
                            if (asr2400ohms != null)
                            {
                                // Unlike the 20 V scan, this one takes every power-transfer
                                // control-error packet in the capture, with no upper time bound.
                                // Subtest 6 is added once after the loop, as WARNING or
                                // TestComplete.
                                foreach (var item in ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QiPktData.qIMsgs, MsgType.ControlError).FindAll(x => x.phaseType == Phase_Type.Power_Transfer_Phase))
                                {
                                    // The 16 V check only looks at power-transfer control error
                                    // packets more than 0.5 s after the 2400 ohm switch.
                                    if (item.dStartTime > (asr2400ohms.dStartTime + 0.5))
                                    {
                                        vrval = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QIDataIndex.Vrect, item.dStartTime + 0.01, 0.1);
                                        if (vrval > 16)
                                        {
                                            qSubtest5.UpdateTestDesc("Load voltage exceeded 16V measured Vr is " + ModuleHelper.FormatVolt(vrval, Units.SEC) + " at " + ModuleHelper.FormatTime(item.dStartTime + 0.01, Units.SEC), -1);
                                            ModuleHelper.Map_TestResult_Index_Timing(qSubtest5, item.GlobalPktIndex, item.dStartTime + 0.01, item.dStartTime + 0.01);
                                            qSubtest5.UpdateTestResult(TestResult.WARNING);
                                            break;
                                        }

                                    }
                                }
                                if (qSubtest5.TestResult != TestResult.WARNING)
                                {
                                    qSubtest5.UpdateTestResult(TestResult.TestComplete);
                                    qSubtest5.UpdateTestDesc("Load voltage does not exceed 16V in between packets after switching load to 2.4K ohm.", -1);
                                }
                                
                                testobj.AddTest(qSubtest5);

                            }
                            double clock = asr2400ohms.dStartTime - asrohms.dStopTime;
                            // Switch time is read from Vout. The tick that GetClockTickForValue
                            // finds from the switch start is converted back to seconds, and the
                            // switch start is subtracted. For example, 0.0008 s passes the 1 ms
                            // limit and 0.0015 s fails it.
                            long ticks = FWAppObj.FWHost.RTDataManager.GetClockTickForValue((int)QIDataIndex.Vout, asr2400ohms.dStartTime, 0.100, 0.02);
                            double time = FWAppObj.FWHost.RTDataManager.GetTimeForTicks(ticks);
                            clock = time - asr2400ohms.dStartTime;
                            if (clock <= 0.001)
                                qSubtest6.UpdateTestResult(TestResult.TestComplete);
                            else
                                qSubtest6.UpdateTestResult(TestResult.FAIL);
                            qSubtest6.UpdateTestDesc("Tester Took " + ModuleHelper.FormatTime(clock,Units.SEC) + " to switch from "+Value+" ohm to 2.4K ohm. Limit [ < 1ms ]", -1);
                            // The mapped timing runs from the detected Vout time to the switch
                            // start, in that argument order.
                            ModuleHelper.Map_TestResult_Index_Timing(qSubtest6, asr2400ohms.GlobalPktIndex, time, asr2400ohms.dStartTime);
                            testobj.AddTest(qSubtest6);


                            double vrbefore= 0;
                            double vrafter = 0;
                            // V1 and V2 are Vrect averages taken 1 s before and 1 s after the 2400
                            // ohm switch. Subtest 8 only reports them and is always TestComplete.
                            vrbefore = FWAppObj.FWHost.RTDataManager.GetAverageValue(((int)QIDataIndex.Vrect), asr2400ohms.dStartTime - 1, 0.100);
                            vrafter = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QIDataIndex.Vrect, asr2400ohms.dStartTime + 1, 0.100);

                            qSubtest7.UpdateTestResult(TestResult.TestComplete);
                            qSubtest7.UpdateTestDesc("Measured V1 and V2 are " + ModuleHelper.FormatVolt(vrbefore,Units.SEC) + " and " + ModuleHelper.FormatVolt(vrafter, Units.SEC) + " 1Sec before and after switching to 2.4K ohm", -1);
                            ModuleHelper.Map_TestResult_Index_Timing(qSubtest7, asr2400ohms.GlobalPktIndex, asr2400ohms.dStartTime - 1, asr2400ohms.dStartTime + 1);
                            testobj.AddTest(qSubtest7);

                        }
                        else
                        {
                            qSubtest4.UpdateTestResult(TestResult.FAIL);
                            qSubtest4.UpdateTestDesc("Tester failed to apply 2.4K ohm.verify setup and re-run.", -1);
                            testobj.AddTest(qSubtest4);
                        }
                    }
                    else
                    {
                        qSubtest2.UpdateTestResult(TestResult.FAIL);
                        qSubtest2.UpdateTestDesc("Tester failed to apply " + Value + " ohm.verify setup and re-run.", -1);
                        testobj.AddTest(qSubtest2);
                    }

                }
                else
                {                   
                   qSubtest0.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with expected messages, Verify the setup and re-run again", -1);
                   qSubtest0.UpdateTestResult(TestResult.FAIL);
                    testobj.AddTest(qSubtest0);
                }
            return bRet;
        }
        /// <summary>
        /// Builds three expected status elements: a control-error packet for communication, then
        /// two EPP received-power packets tied to the first load and to 2400 ohm. The count of 3
        /// given to StatusMessage matches the list.
        /// </summary>
        public StatusMessage AddStatusMsgs_2()
        {
            List<StatusMessageElement> lst = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ReceivedPowerOffset, null);
            element.strReceivedExpData = "Tester established Communication with BSUT.";
            element.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lst.Add(element);
            StatusMessageElement element2 = new StatusMessageElement(MsgType.PROPRIETARY_EPP_RECEIVED_POWER, true, 2, MsgDecodedEnum.ReceivedPowerOffset, null);
            element2.EloadinOhms = FirstLoad_Status_Msg;
            // "##.#" prints at most one decimal and no padding zeros, so 16.667 shows as 16.7 and
            // 20 shows as 20.
            element2.strReceivedExpData = "Tester draws Load of " + FirstLoad_Status_Msg.ToString("##.#") + " ohm.";
            lst.Add(element2);
            StatusMessageElement element3 = new StatusMessageElement(MsgType.PROPRIETARY_EPP_RECEIVED_POWER, true, 2, MsgDecodedEnum.ReceivedPowerOffset, null);
            element3.EloadinOhms = 2400;
            element3.strReceivedExpData = "Tester draws Load of 2400 ohm.";
            lst.Add(element3);



            return new StatusMessage(lst, 3);
        }
    }
}
