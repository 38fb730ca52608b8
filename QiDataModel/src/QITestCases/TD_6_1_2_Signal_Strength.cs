/*
 * Runs the signal-strength compliance test on a full-size coil and grades it from the captured
 * traffic. ExecuteTestcase starts the service and the test section, then polls the operator
 * interaction. In automatic mode it waits for the messages described by AddStatusMsgs, and it
 * stores the capture as a QIvalidationhelper. The parameterless ValidateTest later passes the
 * first stored helper to the overloaded ValidateTest. That overload finds the identification phase
 * and the ping phase before it. It then grades T_start, packet timing, operating frequency and
 * rectified voltage into subtests and appends readings to ObjComm.m_MeasurementObj. In manual mode
 * the overload is called directly from ExecuteTestcase instead.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test case for TD_6_1_2: checks the timing after the signal strength packet, the operating
    /// frequency and the rectified voltage.
    /// </summary>
    public class TD_6_1_2_Signal_Strength : iTestCase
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
        /// <summary>
        /// Shared tester link used by every method here, through both the field and the ObjComm
        /// property. It holds the helper object, the live message stream and the measurement list.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled only by ExecuteTestcase and read only at index 0 by both ValidateTest overloads,
        /// so ExecuteTestcase must run first. Nothing in this class removes entries.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_6_1_2_Signal_Strength()
        {
            // Assigned at construction so ObjComm is usable before the first ExecuteTestcase call.
            // The public setter can swap it later.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// bRet is never changed, so this always returns false. The outcome lives only in
        /// testCase.TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            try
            {
                // This one coil type is used throughout: for the test start, for both interaction
                // polls and in the stored helper.
                CoilType coilType = CoilType.FULL_SIZE_COIL;
                // Paired with Stop_Service at the end of the try block. An exception in between
                // jumps to the catch, and the stop call is not made.
                ObjComm.Start_Service(testCase.TestId.ToString());
                if (testCase.TestResultObject.m_IsSelected == true)
                {
                    string strmsg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 10ms of Signal Strength Packet.,"+ Environment.NewLine+ "Update Measured values.";
                    string strValueMsg = "Update Measured Rectified Voltage values ";

                    // Measured values from Picoscope User interactions * ManualMode
                    double doperFreq = 0;
                    double drecVolt = 0;
                    // Receives the out value of the frequency lookup below. Only the null check on
                    // that lookup's return value decides anything.
                    double dreferneceFreq = 0;
                    if (testCase.TestResultObject.m_IsSelected == true)
                    {
                        ObjComm.StartTestCase_V_1_3(2, coilType, SectionID.S2);
                        ObjComm.Pol_UserInteractions(TestAction.Started, coilType);
                        // Unlike TD_6_1_1, this wait passes no status message.
                        ObjComm.WaitFor(500);
                        // Capture and validation continue only when the Finished poll returns
                        // true. Otherwise no helper is stored, and the later ValidateTest records
                        // INCOMPLETE.
                        bool bPolUsrInt = ObjComm.Pol_UserInteractions(TestAction.Finished, coilType);
                        if (bPolUsrInt == true)
                        {
                            if (ModuleHelper.IsManualMode == false)
                            {
                                ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                // Searches the live stream list from index 0, not the stored
                                // helper. A null result leads to one operator prompt and one more
                                // wait before the capture is taken anyway.
                                if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dreferneceFreq) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                                    ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }
                            // Stored with ComplianceSubtestEnum.NONE, whereas TD_6_1_1 stores the
                            // selected subtest.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                              // Manual mode validates straight away using doperFreq and drecVolt,
                              // which are still 0 at this point. Both values are below the limits,
                              // so the frequency and voltage subtests fail.
                              if(ModuleHelper.IsManualMode==true)
                            {
                                // Grades into the first entry of TestList rather than into the
                                // top-level result object that the automatic path uses.
                                ValidateTest(testCase.TestResultObject.TestList[0], qIvalidationhelpers[0], doperFreq, drecVolt);
                                // Lifts that first entry's verdict to the whole test case.
                                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestList[0].TestResult);
                            }

                        }
                    }
                    else
                    {
                        // This branch can never be reached, because the outer check already
                        // requires m_IsSelected to be true.
                        testObj.TestResultObject.TestList[1].UpdateTestResult(TestResult.PASS);
                        testObj.TestResultObject.TestList[1].UpdateTestDesc("Test case is Applicable to All Power Profile BSUT's.");
                    }
                }
                // Also runs when the test is not selected, since it sits outside the selection
                // check.
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            catch (Exception ex)
            {
                // The log line carries the test id and the method name ahead of the exception
                // text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Printf, testCase.TestId.ToString() +" -> ExecuteTestcase()"+ ex?.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// Does nothing in manual mode, because ExecuteTestcase has already graded the test there.
        /// It returns the overload's value, which is always false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Sends the object's own TestResult back through UpdateTestResult after the
                    // overload has added its subtests.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bRet;
        }
        /// <summary>
        /// Subtests: 1 is T_start, 2 is frequency, 3 is rectified voltage, 4 is the frequency
        /// packet delay. On an early return, only the subtests added so far are recorded.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper,double dOpepFeq=-1, double dRectVolt=-1)
        {
            bool bRet = false;
            try
            {
                QITestResult qiT_SigStrtTime = new QITestResult("TD 6_1_2 : Verify T_start ", 1);
                QITestResult qitestOPfreq = new QITestResult("TD 6_1_2 : Measure F(op) of AC signal ", 2);
                QITestResult qitestRecVal = new QITestResult("TD 6_1_2 : Measure V(r) of DC signal ", 3);
                QITestResult qitestTimeTo = new QITestResult("TD 6_1_2 : Measurement of Frequency packet", 4);
                // Holds the signal strength packet taken from the ping phase. Its stop time and
                // message index anchor both the timing checks and the frequency search.
                QIMsg dsPacket = null;


                // Finds the identification phase that contains an SS_New_Parameter_SS_xtime
                // message. The ping phase searched is the one just before it.
                QIPhaseControl idphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification, 0, 2, MsgType.SS_New_Parameter_SS_xtime);

                // With no matching identification phase, only the T_start subtest is recorded, as
                // INCOMPLETE.
                if (idphase != null)
                {
                    // Searches backwards from the identification phase's index for the ping phase
                    // that carries the signal strength packet.
                    QIPhaseControl dspPhase= m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, idphase.index);
                    if (dspPhase != null)
                    {
                        AssersionMsg freqMsg = null;
                        dsPacket= ObjComm.objhelper.GetExpectedPacketfromPhase(dspPhase, MsgType.SignalStrength);
                        // The DDD packet is taken from the identification phase, so the 0.018 s
                        // check below spans two phases.
                        QIMsg qIMsgsent_freq= ObjComm.objhelper.GetExpectedPacketfromPhase(idphase, MsgType.Data_EPT_for_Configuration_QOI_Auth_levels_DDD);
                        // The signal strength packet must be followed by the DDD packet within
                        // 0.018 s. The result of this check is written into the T_start subtest.
                        m_ObjComm.objhelper.validateTimingbetweenMsgs(qiT_SigStrtTime, dsPacket, qIMsgsent_freq, 0.018, true);
                        // Up to 18 unknown messages are tolerated in the identification and
                        // configuration phase.
                        m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(qiT_SigStrtTime, idphase, new List<MsgType>() { MsgType.Data_EPT_for_Configuration_QOI_Auth_levels_DDD, MsgType.Configuration }, 18);
                        // T_start is added before any frequency work. An early return below
                        // therefore still keeps this subtest.
                        qITest.AddTest(qiT_SigStrtTime);
                        // -1 is the "not measured" marker and stays in place if manual mode
                        // supplies no frequency.
                        double iOPf =- 1 ;
                        double dt = -1;
                        // Searches for the frequency message from the signal strength packet's
                        // index onward, in both modes: its times place the frequency packet and
                        // voltage steps. dt receives the time used later to sample the voltage.
                        freqMsg = m_ObjComm.objhelper.GetFrequencymsg(qIvalidationhelper.FWassersionMsgs, dsPacket.iMsgInd, out dt);
                        // A missing frequency message records only the frequency subtest as
                        // INCOMPLETE. The timing and voltage subtests are never added.
                        if (freqMsg == null)
                        {
                            qitestOPfreq.UpdateTestResult(TestResult.INCOMPLETE);
                            qitestOPfreq.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.");
                            qITest.AddTest(qitestOPfreq);
                            return bRet;
                        }
                        // The message must still exist in manual mode, because its times feed the
                        // timing and voltage subtests. Only the frequency value comes from the
                        // argument.
                        if (ModuleHelper.IsManualMode == true)
                            iOPf = dOpepFeq;
                        else
                            iOPf = freqMsg.F_operatingFreq_KHz;

                        // In manual mode the default dOpepFeq of -1 lands here. In automatic mode
                        // this branch is taken only if the message's frequency field is -1.
                        if (iOPf == -1)
                        {
                            qitestOPfreq.UpdateTestResult(TestResult.INCOMPLETE);
                            qitestOPfreq.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.");
                            qITest.AddTest(qitestOPfreq);
                            return bRet;
                        }

                        QIMsg IdenPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(dspPhase, MsgType.SignalStrength);
                        // The gap is measured from the stop of the SS packet to the start of the
                        // frequency message. It is negative if the message starts before the
                        // packet ends, which fails the window below.
                        double dfreqpackTime = freqMsg.dStartTime - dsPacket.dStopTime;
                        // The frequency packet must start 9 to 11 ms, inclusive, after the stop
                        // bit of the signal strength packet. For example, a 10.5 ms gap passes and
                        // 11.2 ms fails.
                        if (dfreqpackTime >= 0.009 && dfreqpackTime <= 0.011)
                            qitestTimeTo.UpdateTestResult(TestResult.PASS);
                        else
                            qitestTimeTo.UpdateTestResult(TestResult.FAIL);
                        // The description reports both the gap and the absolute stop time of the
                        // SS packet.
                        qitestTimeTo.UpdateTestDesc("Tester sent Freq packet at " + ModuleHelper.FormatTime(dfreqpackTime, Units._Second) + " after stop bit of SS packet at " + ModuleHelper.FormatTime(dsPacket.dStopTime, Units._Second));
                        qITest.AddTest(qitestTimeTo);
                        // Both limits are exclusive, as in TD_6_1_1.
                        if (iOPf > m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && iOPf < m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                            qitestOPfreq.UpdateTestResult(TestResult.PASS);
                        else
                            qitestOPfreq.UpdateTestResult(TestResult.FAIL);
                        // The "###.##" format rounds to two decimals and drops trailing zeros. For
                        // example, 127.456 prints as "127.46" and 127.5 as "127.5".
                        qitestOPfreq.UpdateTestDesc("Transmitter Operating Frequency is : " + (iOPf).ToString("###.##") + "KHz, Limit [" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~ " + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(freqMsg.dStartTime, Units._Second));
                        // The measurement is keyed by the frequency message's start time as text,
                        // with the frequency in kHz as text.
                        ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency", freqMsg.dStartTime.ToString(), iOPf.ToString(), Measurement_Unit.di_DOUBLE, "K"));
                        qITest.AddTest(qitestOPfreq);

                        double dread = -1;


                        // Automatic mode averages channel 2 over 0.0001 s at dt, the time returned
                        // by GetFrequencymsg. No other sample is tried, unlike the highest-voltage
                        // pick in TD_6_1_1. Manual mode uses dRectVolt, whose default of -1 fails
                        // the check below.
                        if (ModuleHelper.IsManualMode == true)
                            dread = dRectVolt;
                        else
                            dread = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, dt, 0.0001);

                        // Vr must lie in 3 V to 9 V inclusive. The -1 "not measured" value fails.
                        if (dread < 3 || dread > 9)
                        {
                            qitestRecVal.UpdateTestResult(TestResult.FAIL);
                            qitestRecVal.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dread, Units._Second) + "Measured at " + ModuleHelper.FormatTime(freqMsg.dStartTime, Units._Second));
                        }
                        else
                        {
                            qitestRecVal.UpdateTestResult(TestResult.PASS);
                            qitestRecVal.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dread, Units._Second) + "Measured at " + ModuleHelper.FormatTime(freqMsg.dStartTime, Units._Second));
                        }
                        // Maps the voltage subtest to the frequency message's start and stop
                        // times. The voltage sample itself was taken at dt.
                        ModuleHelper.Map_TestResult_Index_Timing(qitestRecVal, freqMsg.GlobalPktIndex, freqMsg.dStartTime, freqMsg.dStopTime);
                        ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", freqMsg.dStartTime.ToString(), dread.ToString(), Measurement_Unit.dv_DOUBLE, "None"));
                        qITest.AddTest(qitestRecVal);
                    }
                    else
                    {
                        // Reached when the identification phase exists but no earlier ping phase
                        // does. The T_start subtest is not added in this case.
                        qitestOPfreq.UpdateTestResult(TestResult.INCOMPLETE);
                        qitestOPfreq.UpdateTestDesc("BSUT not entered into Ping phase, verify setup and re-run");
                        qITest.AddTest(qitestOPfreq);
                    }
                }

                else
                {
                    qiT_SigStrtTime.UpdateTestResult(TestResult.INCOMPLETE);
                    qiT_SigStrtTime.UpdateTestDesc("BSUT not entered into Identification and Configuration phase, verify setup and re-run");
                    qITest.AddTest(qiT_SigStrtTime);
                }



            }
            catch (Exception ex)
            {
                // Any exception leaves the subtests added so far in place. Nothing more is
                // recorded beyond this log line.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Printf, testCase.TestId.ToString() + " -> ValidateTest() " + ex?.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Builds a new StatusMessage on each call, and ExecuteTestcase calls it for every wait.
        /// Changes to the elements here change what the capture waits for and what the operator is
        /// told.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement_0;
            StatusMessageElement statusMessageElement_5;

            // The capture waits for one DDD packet, with the flag false, and one rectified voltage
            // measurement, with the flag true. The 2 passed to StatusMessage matches the number of
            // elements.
            statusMessageElement_0 = new StatusMessageElement(MsgType.Data_EPT_for_Configuration_QOI_Auth_levels_DDD, false, 1);
            statusMessageElement_0.strReceivedExpData = "Tester entered Identification and Configuration phase.";
            statusMessageElement_0.strNotreceivedExpData = "Tester yet to enter Identification and Configuration phase, please adjust the coil !";
            statusMessageElements.Add(statusMessageElement_0);

            statusMessageElement_5 = new StatusMessageElement(MsgType.Rectified_voltage_measurement, true, 1);
            statusMessageElement_5.strReceivedExpData = "Tester measured Operating Frequency.";
            statusMessageElement_5.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            statusMessageElements.Add(statusMessageElement_5);

            // The count must be updated together with the elements above if one is added or
            // removed.
            StatusMessage statusMessage = new StatusMessage(statusMessageElements, 2);
            return statusMessage;
        }
    }
}
