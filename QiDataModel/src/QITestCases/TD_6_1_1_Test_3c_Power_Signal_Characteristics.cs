/*
 * Runs a power-signal check on TPRCoil2 in two phases that share the qIvalidationhelpers list and
 * the tester object from GetTesterCommCfgObject. ExecuteTestcase must run first: it opens the
 * capture service, does the setup, Est action and digital ping, waits for an operating-frequency
 * message, and stores the captured messages as one helper. ValidateTest then passes the first
 * helper to ValidateSubtest. ValidateSubtest finds the ping request, pairs each
 * operating-frequency message with a channel 2 voltage and keeps the highest reading. It checks
 * the frequency against the transmitter-type limits and the voltage against 3 V to 15 V, adding
 * two subtests and two measurements to the result.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using System;
using System.Collections.Generic;
using Tuple = System.Tuple;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Same flow as the right-coil variant, but on TPRCoil2 and accepting a rectified voltage from
    /// 3 V to 15 V.
    /// </summary>
    public class TD_6_1_1_Test_3c_Power_Signal_Characteristics : iTestCase
    {
        #region "Private/Public declaration"

        /// <summary>
        /// Both ExecuteTestcase and ValidateTest read TestId and TestResultObject through this
        /// property, so it must be set before either runs; if it is null, ExecuteTestcase's catch
        /// logs the failure but ValidateTest has no catch.
        /// </summary>
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        /// <summary>
        /// ExecuteTestcase appends to this list and ValidateTest reads it; because the constructor
        /// starts it empty, a run that adds nothing ends in SYS_ERR.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// ObjComm and m_ObjComm reach the same field, so the code below uses the two names
        /// interchangeably.
        /// </summary>
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// With no access modifier, this field is private in C#.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        public TD_6_1_1_Test_3c_Power_Signal_Characteristics()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Always returns false; results reach ValidateTest only through qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            try
            {
                // Stop_Service at the end is reached only if nothing throws in between; on an
                // exception the catch logs it and the service is not stopped.
                ObjComm.Start_Service(testCase.TestId.ToString());
                // If m_IsSelected is false, only the service start and stop run and no helper is
                // added, so ValidateTest later reports SYS_ERR; the inner check below repeats this
                // test on the same unchanged value.
                if (testCase.TestResultObject.m_IsSelected)//TD_6_1_1
                {
                    string m_UserInter = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.," + Environment.NewLine + "Update Measured values.";
                    string tprUserInt = "Update Measured Rectified Voltage values ";
                    double dOpFrequency = 0;
                    double dRectVoltage = 0;

                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        // The setup must come before the Est action and the ping, which assume it
                        // has run on the same coil.
                        ObjComm.StartTestCase_V_1_3(1, CoilType.TPRCoil2, SectionID.Se4);

                        // An extra 500 wait with no status display runs before the Est action
                        // here.
                        ObjComm.WaitFor(500, null, false, 0, null, false);
                        // Est, setup and the ping all use TPRCoil2.
                        ObjComm.Pol_UserInteractions(TestAction.Est, CoilType.TPRCoil2);
                        // AddStatusMsgs builds a new StatusMessage on every call, so this wait and
                        // each waitforvalidMsgs below get separate instances.
                        ObjComm.WaitFor(500, null, false, this.ObjComm.iFWmsupdateCount, AddStatusMsgs(), false);
                        // A false result skips the helper entirely, so ValidateTest reports "Could
                        // not capture complete messages".
                        bool bResult = ObjComm.Pol_UserInteractions(TestAction.DigitalPing, CoilType.TPRCoil2);
                        if (bResult)
                        {
                            // In manual mode there is no wait, and the helper is added straight
                            // after the ping; ValidateTest does nothing in manual mode, so the
                            // helper is not read.
                            if (ModuleHelper.IsManualMode)
                            {
                                //For Manual Mode
                            }
                            else
                            {
                                // With no operating-frequency message, the operator reseats the
                                // coil and the wait repeats only once.
                                ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                // Only whether a message is returned matters here; the frequency
                                // written to dFrequency is not used.
                                double dFrequency = -1;
                                // This searches the live stream list m_StrmSrv.FWAserMsgList from
                                // its start, not the messages later stored in the helper.
                                if (this.m_ObjComm.objhelper.GetFrequencymsg(this.m_ObjComm.m_StrmSrv.FWAserMsgList, 
                                    0, out dFrequency) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.", 
                                        ModuleHelper.AppName);
                                    // The outcome of this second wait is not checked, so the
                                    // helper is added whether or not the message arrived.
                                    ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }
                            // Only the first helper is read by ValidateTest.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), testCase.TestResultObject.m_SubtestEnum, CoilType.TPRCoil2));
                        }
                    }
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            catch (Exception ex)
            {
                // The log line holds only the test id and the exception text, and no helper is
                // added if the throw came before the Add.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, testCase.TestId.ToString() + " :  _ " + ex);
            }
            return bRet;
        }

        /// <summary>
        /// Manual mode leaves the test result as it is; always returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRes = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    var result = testCase.TestResultObject;
                    // result is the same object as testCase.TestResultObject, so the subtests
                    // added inside ValidateSubtest go straight into the test's own result; the
                    // next line writes its TestResult back through UpdateTestResult.
                    ValidateSubtest(result, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR);
                    testCase.TestResultObject.UpdateTestResult(result.TestResult);
                }
                else
                {
                    // The same SYS_ERR is set when the ping failed or the test was not selected,
                    // since both leave the list empty.
                    testCase.TestResultObject.UpdateTestResult(TestResult.SYS_ERR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bRes;
        }

        /// <summary>
        /// dRefVolt and doperFreq matter only in manual mode.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector, CoilType coilType, double dRefVolt = -1, double doperFreq = -1)
        {
            // bRes never changes and the early returns also give false, so callers learn the
            // outcome only from qITestResult.
            bool bRes = false;
            try
            {
                QITestResult QI_6_1_1 = new QITestResult("TD_6_1_1 : Measure F(op) of AC signal ", 1);
                // The voltage subtest name ends with the coil, for example "#TPRCoil2", while the
                // frequency subtest has none.
                QITestResult QI_6_1_1_Subtest = new QITestResult("TD_6_1_1 : Measure V(r) of DC signal #" + coilType.ToString(), 2);

                var qIMsgs = QIpacketcollector.qIMsgs;
                List<AssersionMsg> FWassersionMsgs = QIpacketcollector.FWassersionMsgs;
                // The iMsgInd of this request is the index from which GetFrequencymsg searches the
                // assertion messages below.
                QIMsg digitalpng_Packet = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.BSUT_DIGITAL_PING, MsgCategory.CATG_REQUEST);

                // Without a digital ping request only a SYS_ERR frequency subtest is recorded.
                if (digitalpng_Packet != null)
                {
                    // -1 marks "no frequency"; in manual mode it stays -1 when doperFreq is left
                    // at its default, and the -1 check below then reports SYS_ERR.
                    double dOperFreq = -1;
                    
                    AssersionMsg objAssersionMsg = null;
                    double dFrequency = -1;
                    // The frequency message is looked up in both modes; in manual mode it only
                    // places the operator's values.
                    if (ModuleHelper.IsManualMode)
                        dOperFreq = doperFreq;
                    objAssersionMsg = this.m_ObjComm.objhelper.GetFrequencymsg(FWassersionMsgs,
                        digitalpng_Packet.iMsgInd, out dFrequency);

                    // Each operating-frequency message is paired with the channel 2 average at its
                    // start over 0.0001.
                    List<AssersionMsg> measureASKPackets =
                        FWassersionMsgs.FindAll(x => x.msgType == MsgType.BSUT_OP_FREQ);
                    // Item1 is the channel 2 voltage, Item2 the message start time and Item3 the
                    // message.
                    List<Tuple<double, double, AssersionMsg>> allmeasurements = new List<Tuple<double, double, AssersionMsg>>();
                    for (int i = 0; i < measureASKPackets.Count; i++)
                    {
                        if (measureASKPackets[i].msgType == MsgType.BSUT_OP_FREQ)
                        {
                            double dRectVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(
                                                2,
                                                measureASKPackets[i].dStartTime, 0.0001);
                            allmeasurements.Add(new Tuple<double, double, AssersionMsg>(dRectVoltage,
                                measureASKPackets[i].dStartTime, measureASKPackets[i]));
                        }
                    }
                    Tuple<double, double, AssersionMsg> vrectmeasurement = null;
                    // Only readings above 0 count; the highest reading's message replaces the one
                    // found after the ping, for example 12.1 chosen over 11.8 and 12.0.
                    double dGreatest = 0;
                    // The strict comparison keeps the first of equal readings: with 12.0 then
                    // 12.0, the first message is kept.
                    for (int i = 0; i < allmeasurements.Count; i++)
                    {
                        if (allmeasurements[i].Item1 > dGreatest)
                        {
                            vrectmeasurement = allmeasurements[i];
                            dGreatest = allmeasurements[i].Item1;
                            objAssersionMsg = allmeasurements[i].Item3;
                        }
                    }
                    // With no positive reading, the voltage is taken at the message found after
                    // the ping and may be 0 or negative.
                    if (vrectmeasurement == null && objAssersionMsg != null)
                    {
                        double dRectVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(
                                           2,
                                           objAssersionMsg.dStartTime, 0.0001);
                        vrectmeasurement = new Tuple<double, double, AssersionMsg>(dRectVoltage,
                            objAssersionMsg.dStartTime, objAssersionMsg);
                    }

                    // SYS_ERR returns here, so no voltage subtest is added.
                    if (objAssersionMsg == null)
                    {
                        // Returning here leaves qITestResult with only the frequency subtest.
                        QI_6_1_1.UpdateTestResult(TestResult.SYS_ERR);
                        QI_6_1_1.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(QI_6_1_1);
                        return false;
                    }
                    else if (!ModuleHelper.IsManualMode)
                        dOperFreq = objAssersionMsg.F_operatingFreq_KHz;

                    // In automatic mode this catches a message whose F_operatingFreq_KHz is -1; in
                    // manual mode it catches doperFreq left at its default.
                    if (dOperFreq == -1)
                    {
                        QI_6_1_1.UpdateTestResult(TestResult.SYS_ERR);
                        QI_6_1_1.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(QI_6_1_1);
                        return false;
                    }
                    // Exclusive limits: a frequency exactly at a bound fails.
                    if (dOperFreq > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && dOperFreq < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                        QI_6_1_1.UpdateTestResult(TestResult.PASS);
                    else
                        QI_6_1_1.UpdateTestResult(TestResult.FAIL);

                    // With "###.##", 127.456 shows as "127.46" and 0.5 as ".5", while the limits
                    // use default ToString.
                    QI_6_1_1.UpdateTestDesc("Transmitter Operating Frequency is : " + dOperFreq.ToString("###.##")
                        + "KHz, Limit[" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() +
                        " KHz ~" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() +
                        " KHz]. Measured at " + ModuleHelper.FormatTime(objAssersionMsg.dStartTime , Units.GetOptimumUnits), -1);

                    // The frequency subtest is mapped over the whole message, from its start time
                    // to its stop time.
                    ModuleHelper.Map_TestResult_Index_Timing(QI_6_1_1, objAssersionMsg.GlobalPktIndex, objAssersionMsg.dStartTime, objAssersionMsg.dStopTime);
                    // The stored value is the unrounded dOperFreq from default ToString, tagged
                    // Measurement_Unit.hz with "K", and it is timestamped with the message start
                    // time.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency", objAssersionMsg.dStartTime.ToString(), dOperFreq.ToString(), Measurement_Unit.hz,"K"));

                    // The frequency subtest is always added before the voltage subtest, so the
                    // frequency subtest comes first in the result.
                    qITestResult.AddTest(QI_6_1_1);
                    if (vrectmeasurement != null)
                    {
                        // In manual mode dRefVolt is used; left at its default of -1, it falls
                        // below 3 and fails the range check.
                        double dRecvVolt = -1;
                        if (ModuleHelper.IsManualMode)
                            dRecvVolt = dRefVolt;
                        else
                            dRecvVolt = vrectmeasurement.Item1;
                        // Inclusive limits: 3.0 V and 15.0 V pass, 15.01 V fails.
                        if (dRecvVolt < 3 || dRecvVolt > 15)
                        {
                            // Any value below 3 fails, including a 0 or negative reading taken at
                            // the fallback message.
                            QI_6_1_1_Subtest.UpdateTestResult(TestResult.FAIL);
                            QI_6_1_1_Subtest.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 15V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dRecvVolt, Units.GetOptimumUnits) + "Measured at " + ModuleHelper.FormatTime(objAssersionMsg.dStartTime, Units.GetOptimumUnits), -1);
                        }
                        else
                        {
                            QI_6_1_1_Subtest.UpdateTestResult(TestResult.PASS);
                            QI_6_1_1_Subtest.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 15V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dRecvVolt, Units.GetOptimumUnits) + "Measured at " + ModuleHelper.FormatTime(objAssersionMsg.dStartTime, Units.GetOptimumUnits), -1);
                        }
                        // Unlike the right-coil variant, the voltage mapping spans the message
                        // start to stop time.
                        ModuleHelper.Map_TestResult_Index_Timing(QI_6_1_1_Subtest, objAssersionMsg.GlobalPktIndex, objAssersionMsg.dStartTime, objAssersionMsg.dStopTime);
                        // The voltage measurement uses the start time of the chosen message as its
                        // timestamp, the same message the frequency came from.
                        m_ObjComm.m_MeasurementObj.Add(
                            ModuleHelper.UpdateMeasurementObj
                            ("Rectified voltage", objAssersionMsg.dStartTime.ToString(), dRecvVolt.ToString(), Measurement_Unit.V,
                            "None"));
                    }
                    // Added even when vrectmeasurement is null and no verdict was set.
                    qITestResult.AddTest(QI_6_1_1_Subtest);
                }
                else
                {
                    // Neither measurement is recorded on this path, only the SYS_ERR frequency
                    // subtest.
                    QI_6_1_1.UpdateTestResult(TestResult.SYS_ERR);
                    QI_6_1_1.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.", -1);
                    qITestResult.AddTest(QI_6_1_1);
                }

            }
            catch (Exception ex)
            {
                // Subtests and measurements added before the throw stay in place; the log joins
                // the test id and the coil name with no separator.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, testCase.TestId.ToString() + coilType.ToString() + " _ " + ex);
            }
            return bRes;
        }

        /// <summary>
        /// Channel 2 average 40 ms after the first qualifying ping ends; a qualifying ping is
        /// followed by a signal strength message ending at least 42 ms after the ping starts.
        /// Returns -1 with time 0 otherwise; not called here.
        /// </summary>
        private double dValidateRectifiedVoltage(List<QIMsg> qIMsgs, out double dmeasuredTime)
        {
            double dRecvVoltage = -1;
            dmeasuredTime = 0;
            // The loop stops one short of the end because element i + 1 is read, so a ping in the
            // last position is never checked.
            for (int i = 0; i < qIMsgs.Count - 1; i++)
            {
                if (qIMsgs[i].msgType == MsgType.BSUT_DIGITAL_PING)
                {
                    if (i + 1 < qIMsgs.Count)
                    {
                        if (qIMsgs[i + 1].msgType == MsgType.BSUT_SIG_STRENGTH)
                        {
                            // Example: a ping starting at 1.000 s followed by a signal strength
                            // message that stops at 1.050 s gives a delta of 0.050 and qualifies,
                            // while one that stops at 1.030 s does not.
                            double delta = qIMsgs[i + 1].dStopTime - qIMsgs[i].dStartTime;
                            if (delta >= 0.042)
                            {
                                // The reading is taken 0.04 after the ping's stop time, not its
                                // start time; a ping ending at 1.010 s is read at 1.050 s over a
                                // 0.001 window.
                                dRecvVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgs[i].dStopTime + 0.04, 0.001);
                                dmeasuredTime = qIMsgs[i].dStopTime + 0.04;
                                // The break keeps the first qualifying ping, so any later ping is
                                // ignored.
                                break;
                            }
                        }
                    }
                }
            }
            return dRecvVoltage;
        }
        /// <summary>
        /// Status shown while waiting: one operating-frequency message expected.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            // Only BSUT_OP_FREQ is tracked, so the waits that take this status do not report
            // signal strength or ping messages.
            StatusMessageElement statusfreqmsg = new StatusMessageElement(MsgType.BSUT_OP_FREQ, true, 1, MsgDecodedEnum.NONE);
            statusfreqmsg.strReceivedExpData = "Tester measured Operating Frequency.";
            statusfreqmsg.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            statusMessageElements.Add(statusfreqmsg);
            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
