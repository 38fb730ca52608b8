/*
 * Drives one power-signal test in which a tester pings a receiver coil, then checks the
 * transmitter's operating frequency and the rectified voltage against limits. ExecuteTestcase runs
 * the capture and stores what it got as a QIvalidationhelper in qIvalidationhelpers. ValidateTest
 * must run after it, because it reads only the first stored helper and hands it to
 * ValidateSubtest, which writes two sub-results into the test's result object. AddStatusMsgs
 * supplies the status message that the capture's waits use, and the ValidateSubtest paths log
 * their exceptions instead of throwing them.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using System;
using System.Collections.Generic;
using Tuple = System.Tuple;

namespace QiDataModel.QITestCases
{
    public class TD_6_1_1_Test_3b_Power_Signal_Characteristics : iTestCase
    {
        #region "Private/Public declaration"

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// ObjComm is the shared channel for every tester command, message list, helper lookup and
        /// measurement list used below, so replacing it between execute and validate changes where
        /// validation reads from.
        /// </summary>
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        /// <summary>
        /// Gets the communication configuration from QI_TesterCommCfg.GetTesterCommCfgObject and
        /// starts with an empty helper list that ExecuteTestcase appends to and ValidateTest reads.
        /// </summary>
        public TD_6_1_1_Test_3b_Power_Signal_Characteristics()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// testCase must be set before this runs, since both the service start and the selection
        /// check read it. Its return value stays false; the outcome is carried by the helper it
        /// adds.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            try
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                if (testCase.TestResultObject.m_IsSelected)//TD_6_1_1
                {
                    string m_UserInter = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.," + Environment.NewLine + "Update Measured values.";
                    string tprUserInt = "Update Measured Rectified Voltage values ";
                    double dOpFrequency = 0;
                    double dRectVoltage = 0;

                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        // Starts the test on the right coil and section Se4; the next steps
                        // establish on the left coil, pause 500, then send the digital ping on the
                        // right coil, and only a true reply leads to capture.
                        ObjComm.StartTestCase_V_1_3(1, CoilType.RightCoil, SectionID.Se4);

                        ObjComm.Pol_UserInteractions(TestAction.Est, CoilType.LeftCoil);
                        ObjComm.WaitFor(500, null, false, this.ObjComm.iFWmsupdateCount, AddStatusMsgs(), false);
                        bool bResult = ObjComm.Pol_UserInteractions(TestAction.DigitalPing, CoilType.RightCoil);
                        if (bResult)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                //For Manual Mode
                            }
                            else
                            {
                                ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                double dFrequency = -1;
                                // Looks for a frequency message from index 0 of the stream's
                                // message list; a null result means none has arrived, so the
                                // operator is asked to reseat the coil and the wait runs once
                                // more, with no further check afterwards.
                                if (this.m_ObjComm.objhelper.GetFrequencymsg(this.m_ObjComm.m_StrmSrv.FWAserMsgList,
                                    0, out dFrequency) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.",
                                        ModuleHelper.AppName);
                                    ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }
                            // Stores the updated messages with the subtest enum and the right
                            // coil; ValidateTest later reads that coil back through coilType_TPR.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), testCase.TestResultObject.m_SubtestEnum, CoilType.RightCoil));
                        }
                    }
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, testCase.TestId.ToString() + " :  _ " + ex);
            }
            return bRet;
        }

        /// <summary>
        /// Works only outside manual mode; with no stored helper it marks the test SYS_ERR. Since
        /// result is the same object as testCase.TestResultObject, ValidateSubtest's sub-results
        /// feed the TestResult that is written back here.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRes = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    var result = testCase.TestResultObject;
                    ValidateSubtest(result, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR);
                    testCase.TestResultObject.UpdateTestResult(result.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SYS_ERR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bRes;
        }

        /// <summary>
        /// Builds a frequency sub-result and a voltage sub-result and adds them to qITestResult.
        /// dRefVolt and doperFreq are used only in manual mode, and their default of -1 makes the
        /// frequency check end in SYS_ERR.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector, CoilType coilType, double dRefVolt = -1, double doperFreq = -1)
        {
            bool bRes = false;
            try
            {
                QITestResult QI_6_1_1 = new QITestResult("TD_6_1_1 : Measure F(op) of AC signal ", 1);
                QITestResult QI_6_1_1_Subtest = new QITestResult("TD_6_1_1 : Measure V(r) of DC signal #" + coilType.ToString(), 2);

                var qIMsgs = QIpacketcollector.qIMsgs;
                List<AssersionMsg> FWassersionMsgs = QIpacketcollector.FWassersionMsgs;

                // Everything below depends on finding the digital ping request among the captured
                // packets; without it only a SYS_ERR frequency result is added.
                QIMsg digitalpng_Packet = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.BSUT_DIGITAL_PING, MsgCategory.CATG_REQUEST);

                if (digitalpng_Packet != null)
                {
                    double dOperFreq = -1;

                    AssersionMsg objAssersionMsg = null;
                    double dFrequency = -1;
                    // The frequency message is looked up in both modes; in manual mode it only
                    // places the operator's values.
                    if (ModuleHelper.IsManualMode)
                        dOperFreq = doperFreq;
                    // Searches the assertion messages from the ping's index onward; this message
                    // is the fallback used when no operating-frequency message yields a positive
                    // voltage.
                    objAssersionMsg = this.m_ObjComm.objhelper.GetFrequencymsg(FWassersionMsgs,
                        digitalpng_Packet.iMsgInd, out dFrequency);

                    List<AssersionMsg> measureASKPackets =
                        FWassersionMsgs.FindAll(x => x.msgType == MsgType.BSUT_OP_FREQ);
                    List<Tuple<double, double, AssersionMsg>> allmeasurements = new List<Tuple<double, double, AssersionMsg>>();
                    for (int i = 0; i < measureASKPackets.Count; i++)
                    {
                        if (measureASKPackets[i].msgType == MsgType.BSUT_OP_FREQ)
                        {
                            // Reads an averaged real-time value at each operating-frequency
                            // message's start time, keeping the value, the time and the message
                            // together.
                            double dRectVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(
                                                2,
                                                measureASKPackets[i].dStartTime, 0.0001);
                            allmeasurements.Add(new Tuple<double, double, AssersionMsg>(dRectVoltage,
                                measureASKPackets[i].dStartTime, measureASKPackets[i]));
                        }
                    }
                    Tuple<double, double, AssersionMsg> vrectmeasurement = null;
                    double dGreatest = 0;
                    // Keeps the message with the greatest value above zero and makes it
                    // objAssersionMsg, so the reported frequency then comes from that message. For
                    // values 2.5, 6.1 and 5.0 the second wins; if all are zero or below, none is
                    // chosen.
                    for (int i = 0; i < allmeasurements.Count; i++)
                    {
                        if (allmeasurements[i].Item1 > dGreatest)
                        {
                            vrectmeasurement = allmeasurements[i];
                            dGreatest = allmeasurements[i].Item1;
                            objAssersionMsg = allmeasurements[i].Item3;
                        }
                    }
                    // With no positive reading, the voltage is taken at the start time of the
                    // message found after the ping, if there is one.
                    if (vrectmeasurement == null && objAssersionMsg != null)
                    {
                        double dRectVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(
                                           2,
                                           objAssersionMsg.dStartTime, 0.0001);
                        vrectmeasurement = new Tuple<double, double, AssersionMsg>(dRectVoltage,
                            objAssersionMsg.dStartTime, objAssersionMsg);
                    }

                    if (objAssersionMsg == null)
                    {
                        QI_6_1_1.UpdateTestResult(TestResult.SYS_ERR);
                        QI_6_1_1.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(QI_6_1_1);
                        return false;
                    }
                    else if (!ModuleHelper.IsManualMode)
                        dOperFreq = objAssersionMsg.F_operatingFreq_KHz;

                    // Reached with -1 only in manual mode without a supplied frequency, because
                    // outside manual mode the value comes from the message.
                    if (dOperFreq == -1)
                    {
                        QI_6_1_1.UpdateTestResult(TestResult.SYS_ERR);
                        QI_6_1_1.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(QI_6_1_1);
                        return false;
                    }
                    // Both bounds are exclusive: with limits 100 and 200 from the transmitter
                    // type's row, readings of 100 or 200 fail and 150 passes.
                    if (dOperFreq > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && dOperFreq < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                        QI_6_1_1.UpdateTestResult(TestResult.PASS);
                    else
                        QI_6_1_1.UpdateTestResult(TestResult.FAIL);

                    // The format "###.##" rounds to two decimals, so 127.456 appears as 127.46.
                    QI_6_1_1.UpdateTestDesc("Transmitter Operating Frequency is : " + dOperFreq.ToString("###.##")
                        + "KHz, Limit[" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() +
                        " KHz ~" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() +
                        " KHz]. Measured at " + ModuleHelper.FormatTime(objAssersionMsg.dStartTime, Units.GetOptimumUnits), -1);

                    ModuleHelper.Map_TestResult_Index_Timing(QI_6_1_1, objAssersionMsg.GlobalPktIndex, objAssersionMsg.dStartTime, objAssersionMsg.dStopTime);
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency", objAssersionMsg.dStartTime.ToString(), dOperFreq.ToString(), Measurement_Unit.hz, "K"));

                    qITestResult.AddTest(QI_6_1_1);
                    if (vrectmeasurement != null)
                    {
                        double dRecvVolt = -1;
                        if (ModuleHelper.IsManualMode)
                            dRecvVolt = dRefVolt;
                        else
                            dRecvVolt = vrectmeasurement.Item1;
                        // Unlike the frequency check, 3 and 9 themselves pass; 2.99 or 9.01 fail.
                        if (dRecvVolt < 3 || dRecvVolt > 9)
                        {
                            QI_6_1_1_Subtest.UpdateTestResult(TestResult.FAIL);
                            QI_6_1_1_Subtest.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dRecvVolt, Units.GetOptimumUnits) + "Measured at " + ModuleHelper.FormatTime(objAssersionMsg.dStartTime, Units.GetOptimumUnits), -1);
                        }
                        else
                        {
                            QI_6_1_1_Subtest.UpdateTestResult(TestResult.PASS);
                            QI_6_1_1_Subtest.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dRecvVolt, Units.GetOptimumUnits) + "Measured at " + ModuleHelper.FormatTime(objAssersionMsg.dStartTime, Units.GetOptimumUnits), -1);
                        }
                        // The voltage is a reading at one instant, so the start time is mapped as
                        // both start and stop.
                        ModuleHelper.Map_TestResult_Index_Timing(QI_6_1_1_Subtest, objAssersionMsg.GlobalPktIndex, objAssersionMsg.dStartTime, objAssersionMsg.dStartTime);
                        m_ObjComm.m_MeasurementObj.Add(
                            ModuleHelper.UpdateMeasurementObj
                            ("Rectified voltage", objAssersionMsg.dStartTime.ToString(), dRecvVolt.ToString(), Measurement_Unit.V,
                            "None"));
                    }
                    // The voltage sub-result is added even when no voltage reading exists, and
                    // then no result has been set on it here.
                    qITestResult.AddTest(QI_6_1_1_Subtest);
                }
                else
                {
                    QI_6_1_1.UpdateTestResult(TestResult.SYS_ERR);
                    QI_6_1_1.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.", -1);
                    qITestResult.AddTest(QI_6_1_1);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends validation with only the sub-results added so far, logged
                // with the test id and coil name.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, testCase.TestId.ToString() + coilType.ToString() + " _ " + ex);
            }
            return bRes;
        }

        /// <summary>
        /// Finds the first digital ping followed directly by a signal strength message and samples
        /// the averaged value 0.04 after the ping's stop time. It returns -1 with a measured time
        /// of 0 when no pair qualifies.
        /// </summary>
        private double dValidateRectifiedVoltage(List<QIMsg> qIMsgs, out double dmeasuredTime)
        {
            double dRecvVoltage = -1;
            dmeasuredTime = 0;
            for (int i = 0; i < qIMsgs.Count - 1; i++)
            {
                if (qIMsgs[i].msgType == MsgType.BSUT_DIGITAL_PING)
                {
                    if (i + 1 < qIMsgs.Count)
                    {
                        if (qIMsgs[i + 1].msgType == MsgType.BSUT_SIG_STRENGTH)
                        {
                            // The pair counts only if the signal strength message stops at least
                            // 0.042 after the ping starts. For a ping starting at 1.000 and a
                            // signal message stopping at 1.050, the gap is 0.050, so the value at
                            // ping stop plus 0.04 is used.
                            double delta = qIMsgs[i + 1].dStopTime - qIMsgs[i].dStartTime;
                            if (delta >= 0.042)
                            {
                                dRecvVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgs[i].dStopTime + 0.04, 0.001);
                                dmeasuredTime = qIMsgs[i].dStopTime + 0.04;
                                break;
                            }
                        }
                    }
                }
            }
            return dRecvVoltage;
        }
        /// <summary>
        /// Builds the status message that ExecuteTestcase's waits receive: a single expected
        /// BSUT_OP_FREQ entry, with the text shown when it has arrived and when it has not yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusfreqmsg = new StatusMessageElement(MsgType.BSUT_OP_FREQ, true, 1, MsgDecodedEnum.NONE);
            statusfreqmsg.strReceivedExpData = "Tester measured Operating Frequency.";
            statusfreqmsg.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            statusMessageElements.Add(statusfreqmsg);
            return new StatusMessage(statusMessageElements,1);
        }
    }
}
