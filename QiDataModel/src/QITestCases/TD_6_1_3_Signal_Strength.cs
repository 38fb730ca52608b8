/*
 * Runs a signal strength timing check on the device and grades what was captured. ExecuteTestcase
 * starts the tester service and power-cycles the coil. It then waits on the status list from
 * AddStatusMsgs and stores the captured messages as one validation helper. The parameterless
 * ValidateTest passes the first stored helper to the detailed overload. That overload finds the
 * identification phase, the received phase before it and the signal strength packet inside that
 * phase. It then grades start timing, frequency packet delay, operating frequency and rectified
 * voltage as numbered sub-tests in the test result.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using QiDataModel;
using TeldeVio;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_6_1_3_Signal_Strength : iTestCase
    {
        #region Local Variables
        /// <summary>
        /// Filled from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor. ObjComm returns
        /// this same reference, so calls through either name reach one object unless the setter
        /// replaces it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set through testCase before either public method runs, because both read TestId
        /// and TestResultObject from it without checking for null.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run that reaches capture appends one helper. ValidateTest grades
        /// only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Public Variables
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        /// <summary>
        /// The list starts empty, so calling ValidateTest before any capture sees Count 0 and marks
        /// Review, unless the result is already NA.
        /// </summary>
        public TD_6_1_3_Signal_Strength()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region Interface Implementation
        /// <summary>
        /// Runs only for EPP_BPP or EPP_Legacy_Coils profiles whose potential power, cast to int,
        /// is 2 or less; any other profile is marked NA, with no capture.
        /// Always returns false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blRes = false;
            try
            {
                // Worked example: a potentialPower of 2.9 casts to 2 and runs the test, while 3.0
                // casts to 3 and takes the NA branch.
                if ((QIHelper._dutProfile == DutProfile.EPP_BPP || QIHelper._dutProfile == DutProfile.EPP_Legacy_Coils) && !((int)ModuleHelper.potentialPower > 2))
                {

                    // The service starts before the selection check, so it starts even for an
                    // unselected case. Stop_Service below runs on both paths.
                    ObjComm.Start_Service(testCase.TestId.ToString(), null);

                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        string strOperation = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 10ms of Signal Strength Packet.," + Environment.NewLine +
                        "Update Measured values.";

                        string strMeasuredValue = "Update Measured Rectified Voltage values ";

                        double _Freq = 0.0, volatge = 0.0, time_start = 0.0;

                        CoilType coilType = CoilType.TPR_6;

                        if (testCase.TestResultObject.m_IsSelected)
                        {

                            // TPR_6 is used both to start the test case and for the power cycle
                            // that follows.
                            ObjComm.StartTestCase_V_1_3(3, coilType, SectionID.Section_5, false, true, null, false, -1, true, 0);

                            // The device is powered off, then after the 500 wait powered on again,
                            // so the messages captured next begin from a fresh power-up.
                            ObjComm.Pol_UserInteractions(TestAction.PowerOff, coilType, true, true);
                            ObjComm.WaitFor(500);
                            ObjComm.Pol_UserInteractions(TestAction.PowerOn, coilType, true, true);
                            // Waits on the two status entries built by AddStatusMsgs before any
                            // messages are read.
                            ObjComm.waitforvalidMsgs(10, 30, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                            // Wraps the current message set with no compliance subtest and the
                            // coil used. This is the object ValidateTest later reads as index 0.
                            qIvalidationhelpers.Add((new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType)));

                        }

                    }
                    // Closes the service opened above. An exception thrown between the two calls
                    // is logged by the catch and skips this call.
                    ObjComm.Stop_Service(testCase.TestId.ToString());
                }
                else
                {
                    // Setting NA here is what lets ValidateTest leave the result untouched when
                    // nothing was captured.
                    testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                    testObj.TestResultObject.UpdateTestDesc("Test case is applicable only to PTx supports EPP & EPP5 with potential load power < 8W.");
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "-> ExecuteTestcase()" + ex); }
            return blRes;
        }

        /// <summary>
        /// Validates only in automatic mode and only the first captured set. With nothing captured,
        /// a result already set to NA (the not-applicable branch) is left alone; any other result
        /// becomes Review.
        /// </summary>
        public bool ValidateTest()
        {
            bool blRes = false;
            // In manual mode nothing is graded and false is returned. Manual readings reach
            // grading only through the overload's dOpepFeq and dRectVolt parameters.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    blRes = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the overload has added its sub-tests, the current overall result is
                    // passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else if (!(testCase.TestResultObject.TestResult == TestResult.NA))
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Review);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return blRes;
        }
        /// <summary>
        /// Writes up to four sub-tests into qITest and returns false on every path, including the
        /// early returns, so the outcome is read from qITest only. In manual mode the default of -1
        /// for dOpepFeq reaches the operFreq == -1 check and sends the frequency sub-test to
        /// Review.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper, double dOpepFeq = -1, double dRectVolt = -1)
        {
            bool blRes = false;

            //Verify Vr regulated to [3V ~ 9V]

            //Verify Operating frequency in range
            //then measure

            try
            {

                // The numbers 1 to 4 are sub-test indices. The sub-tests are added to qITest in
                // the order Ts, frequency packet, operating frequency, voltage, not in index
                // order.
                QITestResult objTestResult_Ts = new QITestResult("TD 6_1_3 : Verify T_start ", 1);
                QITestResult objTestResult_OperatingFreq = new QITestResult("TD 6_1_3 : Measure F(op) of AC signal ", 2);
                QITestResult objTestResult_RectifiedVolt = new QITestResult("TD 6_1_3 : Measure V(r) of DC signal ", 3);
                QITestResult objTestResult_FreqPacket = new QITestResult("TD 6_1_3 : Measurement of Frequency packet", 4);

                QIMsg signalStrengthmsg = null;

                // A null result means the identification and configuration phase was not found.
                // Only Ts is then added, as Review.
                QIPhaseControl Qi_Id_Cfg_Start = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Expected, 0, 2, MsgType.NONE);

                if (Qi_Id_Cfg_Start != null)
                {

                    // The received phase that comes before the identification phase, looked up by
                    // that phase's index. The signal strength packet is taken from it.
                    QIPhaseControl objPrevQIPhase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Received, Qi_Id_Cfg_Start.index);

                    if (objPrevQIPhase != null)
                    {
                        AssersionMsg PT_Assersionmsg = null;

                        // If no SignalStrength packet is found, this is null and reading iMsgInd
                        // below throws at the latest. The catch then only logs the error.
                        signalStrengthmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(objPrevQIPhase, MsgType.SignalStrength, 1);

                        QIMsg Id_Cfg_Start = ObjComm.objhelper.GetExpectedPacketfromPhase(Qi_Id_Cfg_Start, MsgType.Identification, 1);

                        // The timing check and the phase check below both receive
                        // objTestResult_Ts, and Ts is added to qITest only after both have run.
                        m_ObjComm.objhelper.validateTimingbetweenMsgs(objTestResult_Ts, signalStrengthmsg, Id_Cfg_Start, 0.018, true, 0.001);


                        m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(objTestResult_Ts, Qi_Id_Cfg_Start, new List<MsgType>() { MsgType.Identification, MsgType.Configuration }, 18);
                        qITest.AddTest(objTestResult_Ts);
                        double operFreq = -1;

                        double _181 = -1;
                        // _181 comes back from the frequency lookup and is used later as the
                        // point at which the rectified voltage is averaged, so this lookup must
                        // run before the voltage read. It runs in both modes: the message's times
                        // place the frequency packet, frequency and voltage sub-tests.
                        PT_Assersionmsg = m_ObjComm.objhelper.GetFrequencymsg(qIvalidationhelper.FWassersionMsgs, signalStrengthmsg.iMsgInd, out _181);

                        // With no frequency message for that packet index, the frequency sub-test
                        // goes to Review and the method returns, so the packet delay and voltage
                        // sub-tests are never added.
                        if (PT_Assersionmsg == null)
                        {
                            objTestResult_OperatingFreq.UpdateTestResult(TestResult.Review);
                            objTestResult_OperatingFreq.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.");
                            qITest.AddTest(objTestResult_OperatingFreq);
                            return false;
                        }
                        if (ModuleHelper.IsManualMode)
                            operFreq = dOpepFeq;
                        else
                            operFreq = PT_Assersionmsg.F_operatingFreq_KHz;

                        // Verify Operating Freq
                        if (operFreq == -1)
                        {
                            objTestResult_OperatingFreq.UpdateTestResult(TestResult.Review);
                            objTestResult_OperatingFreq.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.");
                            qITest.AddTest(objTestResult_OperatingFreq);
                            return false;
                        }
                        double volatge;
                        // The same lookup as signalStrengthmsg. Its stop time is the reference
                        // point for the frequency packet delay.
                        QIMsg st36 = ObjComm.objhelper.GetExpectedPacketfromPhase(objPrevQIPhase, MsgType.SignalStrength, 1);

                        // Worked example: a stop time of 1.2000 and a start time of 1.2104 give
                        // 0.0104, which is inside the inclusive [0.009, 0.011] window and passes.
                        // A delay of 0.0115 fails.
                        double timedif = PT_Assersionmsg.dStartTime - st36.dStopTime;

                        if (timedif >= 0.009 && timedif <= 0.011)
                            objTestResult_FreqPacket.UpdateTestResult(TestResult.PASS);
                        else
                            objTestResult_FreqPacket.UpdateTestResult(TestResult.FAIL);

                        objTestResult_FreqPacket.UpdateTestDesc("Tester sent Freq packet at " + ModuleHelper.FormatTime(timedif) + " after stop bit of SS packet at " + ModuleHelper.FormatTime(st36.dStopTime));
                        qITest.AddTest(objTestResult_FreqPacket);

                        // Both bounds are strict, so a frequency exactly equal to dMinvalue or
                        // dmaxvalue of the current transmitter type's entry fails.
                        if (operFreq > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && operFreq < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                            objTestResult_OperatingFreq.UpdateTestResult(TestResult.PASS);
                        else
                            objTestResult_OperatingFreq.UpdateTestResult(TestResult.FAIL);

                        // The "###.##" format prints at most two decimals, so 127.456 is shown as
                        // 127.46.
                        objTestResult_OperatingFreq.UpdateTestDesc("Transmitter Operating Frequency is : "
                            + operFreq.ToString("###.##") + "KHz, Limit [" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~ " + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]." +
                            " Measured at " + ModuleHelper.FormatTime(PT_Assersionmsg.dStartTime));

                        // Recorded against the frequency packet's start time in both modes, so a
                        // manual reading is logged at the captured packet's time.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency", PT_Assersionmsg.dStartTime.ToString(), operFreq.ToString(), Measurement_Unit.kHz, AppFrameWork.Units.K.ToString()));
                        qITest.AddTest(objTestResult_OperatingFreq);

                        volatge = -1;

                        // get dc signal of tester
                        if (ModuleHelper.IsManualMode)
                            volatge = dRectVolt;
                        else
                            volatge = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _181);

                        // The range is inclusive: 3.0 and 9.0 pass, 2.99 fails. A manual run that
                        // keeps the default dRectVolt of -1 fails here.
                        if (volatge < 3 || volatge > 9)
                        {
                            objTestResult_RectifiedVolt.UpdateTestResult(TestResult.FAIL);
                            objTestResult_RectifiedVolt.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(volatge) +
                            "Measured at " + ModuleHelper.FormatTime(PT_Assersionmsg.dStartTime));
                        }
                        else
                        {
                            objTestResult_RectifiedVolt.UpdateTestResult(TestResult.PASS);
                            objTestResult_RectifiedVolt.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(volatge)
                            + "Measured at " + ModuleHelper.FormatTime(PT_Assersionmsg.dStartTime));

                        }
                        // Links the voltage sub-test to the frequency packet's global index and
                        // its start and stop times.
                        ModuleHelper.Map_TestResult_Index_Timing(objTestResult_RectifiedVolt, PT_Assersionmsg.GlobalPktIndex,
                            PT_Assersionmsg.dStartTime, PT_Assersionmsg.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", PT_Assersionmsg.dStartTime.ToString(), volatge.ToString(), Measurement_Unit.V, "None"));

                        qITest.AddTest(objTestResult_RectifiedVolt);
                    }
                    else
                    {
                        // The identification phase was found but no earlier received phase was.
                        // Only this frequency sub-test is added, as FAIL, and Ts is not added.
                        objTestResult_OperatingFreq.UpdateTestResult(TestResult.FAIL);
                        objTestResult_OperatingFreq.UpdateTestDesc("BSUT not entered into Ping phase, verify setup and re-run");
                        qITest.AddTest(objTestResult_OperatingFreq);
                    }
                }
                else
                {
                    objTestResult_Ts.UpdateTestResult(TestResult.Review);
                    objTestResult_Ts.UpdateTestDesc("BSUT not entered into Identification and Configuration phase, verify setup and re-run");
                    qITest.AddTest(objTestResult_Ts);

                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "-> ValidateTest() " + ex); }


            return blRes;
        }
        #endregion

        /// <summary>
        /// Builds the status list that waitforvalidMsgs watches. It has one Identification entry
        /// and one OperatingFrequency entry, each with text for received and for still-missing. The
        /// 2 passed to StatusMessage equals the number of entries.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ss = new List<StatusMessageElement>();
            StatusMessageElement stm1 = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.UnWanted_Value);
            stm1.strReceivedExpData = "Tester entered Identification and Configuration phase.";
            stm1.strNotreceivedExpData = "Tester yet to enter Identification and Configuration phase, please adjust the coil !";
            ss.Add(stm1);


            StatusMessageElement stm2 = new StatusMessageElement(MsgType.OperatingFrequency, true, 1, MsgDecodedEnum.UnWanted_Value);
            stm2.strReceivedExpData = "Tester measured Operating Frequency.";
            stm2.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            ss.Add(stm2);
            StatusMessage QRcdmsgs = new StatusMessage(ss, 2);
            return QRcdmsgs;
        }
    }
}
