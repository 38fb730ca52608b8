/// This file is part of Test Case Name ( TD_5_3_2_1_Test3a ) and related functionality to execute ( TestCase) 
/// This will communicate with QIControllerLayer and implement the TestCase specific functionality
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TeldeVio;



using Newtonsoft.Json;
using AppFrameWork;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_1_Test3a : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        public TD_5_3_2_1_Test3a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bResult = false;

            // Shown only in manual mode, so the operator reads the rectified voltage and operating
            // frequency on the scope at the point 40 ms after the digital ping.
            string strmsg = @"Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
            string strDecodeIdMsg = @"Update Measured Rectified Voltage values ";

            // dRefVolt and doperFreq stay 0 in this method. In manual mode they are passed to
            // ValidateSubtest as the operator readings.
            double dRefVolt = 0;
            double doperFreq = 0;
            // Receives the out value of GetFrequencymsg. Only that call's null or non-null return
            // decides whether the coil is reseated.
            double dMeasuredV_rect = -1;

            try
            {
                // The service starts before the selection check. Stop_Service below runs for every
                // test, whether or not it is selected, and also after a caught exception.
                ObjComm.Start_Service(testObj.TestId, null, false, 95);
                if (testCase.TestResultObject.m_IsSelected == true)
                {

                    // COIL_A11 matters here because ValidateSubtest grades the rectified voltage
                    // only for that coil type.
                    ObjComm.StartTestCase(6, 1, CoilType.COIL_A11, false);
                    // The receiver is powered for 500 ms. The TurnOFF interaction then reports
                    // whether the message is visible, and the capture and validation steps run
                    // only when it returns true.
                    ObjComm.Pol_UserInteractions(TestAction.TurnON);
                    ObjComm.WaitFor(500, null, false, ObjComm.iFWmsupdateCount);
                    bool msgvisible = ObjComm.Pol_UserInteractions(TestAction.TurnOFF);
                    if (msgvisible == true)
                    {
                        if (ModuleHelper.IsManualMode == true)
                        {
                            FWAppObj.FWHost.ShowMessage(strmsg, testObj.TestCaseEnum.ToString(),
                               MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                               MessageBoxDefaultButton.Button1,
                               MessageBoxOptions.DefaultDesktopOnly, true, null);
                        }
                        else
                        {
                            // In automatic mode this waits, up to the two-minute delay, for the
                            // power echo element described by AddStatusMsgs.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                            // If no frequency assertion is found from index 0, the operator
                            // reseats the coil once and a second wait runs. No third attempt is
                            // made.
                            if (ObjComm.objhelper.GetFrequencymsg(ObjComm.m_StrmSrv.FWAserMsgList, 0, out dMeasuredV_rect) == null)
                            {
                                FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then click OK.", ModuleHelper.AppName,
                                   MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                   MessageBoxDefaultButton.Button1,
                                   MessageBoxOptions.DefaultDesktopOnly, true, null);
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                            }
                        }
                        // The skip flag is reset by QiTestEngine before each test. In automatic
                        // mode ValidateTest turns this SKIPPED result into ABORTED.
                        if (ModuleHelper.IsSkip_testCase == true)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }

                        // A snapshot of the messages collected so far is stored. Both validation
                        // paths read only element 0 of this list.
                        qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));

                        // Manual mode is graded here because ValidateTest does nothing when
                        // IsManualMode is true.
                        if (ModuleHelper.IsManualMode == true)
                        {
                            // Validate Vrect 
                            QITestResult qITestResult = testCase.TestResultObject;
                            ValidateSubtest(qITestResult, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR, dRefVolt, doperFreq);
                            testCase.TestResultObject.UpdateTestResult(qITestResult.TestResult);
                        }
                    }
                    ObjComm.WaitFor(500);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so control still reaches Stop_Service.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ExecuteTestcase () :  _ " + ex);
            }
            ObjComm.Stop_Service(testObj.TestId);

            return bResult;
        }

        /// <summary>
        /// Runs after ExecuteTestcase and only in automatic mode. It returns false on every path;
        /// the outcome is written to testCase.TestResultObject.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            // Perform Auto Validation
            if (ModuleHelper.IsManualMode == false)
            {
                // An empty list means ExecuteTestcase never reached the snapshot step, for example
                // when the TurnOFF interaction returned false, so the result is INCOMPLETE.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestResult = testCase.TestResultObject;
                    if (qITestResult.TestResult == TestResult.SKIPPED)
                        qITestResult.TestResult = TestResult.ABORTED;
                    else
                    {
                        ValidateSubtest(qITestResult, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR);
                        testCase.TestResultObject.UpdateTestResult(qITestResult.TestResult);
                    }

                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }

            }
            return bResult;
        }


        /// <summary>
        /// Adds up to two child results to qITestResult: operating frequency first, then rectified
        /// voltage. When no frequency can be found, it returns early and only the frequency child
        /// is added. It returns false on every path.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector, CoilType coilType, double dRefVolt = -1, double doperFreq = -1)
        {
            bool bResult = false;
            try
            {

                QITestResult qITestResult_F_op_AC, qITestResult_Vr_DC;
                qITestResult_F_op_AC = new QITestResult("5.3.2.1_Test3a : Measure F(op) of AC signal ", 1);
                qITestResult_Vr_DC = new QITestResult("5.3.2.1_Test3a : Measure V(r) of DC signal #" + coilType.ToString(), 2);


                List<QIMsg> qIMsgs = QIpacketcollector.qIMsgs;
                List<AssersionMsg> FWassersionMsgs = QIpacketcollector.FWassersionMsgs;

                /////===============================///////
                //  Validate Operating frequency 
                ////  ================================////
                QIMsg qiMsg = this.ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.DIGITAL_PING, MsgCategory.NONE, 0, 0);
                // Grading depends on a digital ping being present in the captured messages.
                // Without one, only an INCOMPLETE frequency child is recorded.
                if (qiMsg != null)
                {
                    double dMeasuredFreq = -1;
                    AssersionMsg assersionMsg = null;
                    double dfreq = -1;
                    if (ModuleHelper.IsManualMode == true)
                        dMeasuredFreq = doperFreq;
                    else
                        assersionMsg = m_ObjComm.objhelper.GetFrequencymsg(FWassersionMsgs, qiMsg.iMsgInd, out dfreq);

                    /////===============================///////
                    //  Validate Rectified voltage 
                    ////  ================================////

                    List<AssersionMsg> FWassersionMsgsRectVol = qIvalidationhelpers[0].FWassersionMsgs.FindAll(x => x.msgType == MsgType.NEGOTIATION_N_POWER_ECHO_BCK);
                    // One tuple per power echo message: the average voltage at the message start
                    // time, that start time, and the message itself.
                    List<Tuple<double, double, AssersionMsg>> collectiontuple = new List<Tuple<double, double, AssersionMsg>>();
                    for (int ii = 0; ii < FWassersionMsgsRectVol.Count; ii++)
                    {
                        if (FWassersionMsgsRectVol[ii].msgType == MsgType.NEGOTIATION_N_POWER_ECHO_BCK)
                        {
                            double dRectVol = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, FWassersionMsgsRectVol[ii].dStartTime, 0.0001);
                            collectiontuple.Add(new Tuple<double, double, AssersionMsg>(dRectVol, FWassersionMsgsRectVol[ii].dStartTime, FWassersionMsgsRectVol[ii]));
                        }
                    }                     

                         
                    // Picks the echo message with the highest voltage. Because maxvalue starts at
                    // 0, only positive readings can win, and on a tie the earlier message is kept.
                    // For example, readings of 4.8, 6.1 and 5.9 choose 6.1. The chosen message
                    // also replaces assersionMsg, so the frequency below comes from it.
                    Tuple<double, double, AssersionMsg> maxvalued = null;
                    double maxvalue = 0;
                    for (int i = 0; i < collectiontuple.Count; i++)
                    {
                        if(collectiontuple[i].Item1 > maxvalue)
                        {
                            maxvalued = collectiontuple[i];
                            maxvalue = collectiontuple[i].Item1;
                            assersionMsg = collectiontuple[i].Item3;
                        }
                    }

                    // When no positive reading exists, the voltage is instead averaged at the
                    // start of the frequency assertion found by GetFrequencymsg. That fallback is
                    // only possible in automatic mode, because manual mode leaves assersionMsg
                    // null.
                    if(maxvalued == null && assersionMsg != null)
                    {
                     double dRect = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, assersionMsg.dStartTime, 0.0001);
                        maxvalued = new Tuple<double, double, AssersionMsg>(dRect, assersionMsg.dStartTime, assersionMsg);
                    }

                    if (assersionMsg == null)
                    {
                        qITestResult_F_op_AC.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult_F_op_AC.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(qITestResult_F_op_AC);
                        return false;
                    }
                    // A value of -1 in F_operatingFreq_KHz means the tester did not measure a
                    // frequency.
                    dMeasuredFreq = assersionMsg.F_operatingFreq_KHz;
                    if (dMeasuredFreq == -1)
                    {
                        qITestResult_F_op_AC.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult_F_op_AC.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(qITestResult_F_op_AC);
                        return false;
                    }
                    // Both limits are exclusive, so a frequency exactly equal to either table
                    // bound fails. The bounds come from the entry for the current transmitterType.
                    if (dMeasuredFreq > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue
                        && dMeasuredFreq < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                        qITestResult_F_op_AC.UpdateTestResult(TestResult.PASS);
                    else
                        qITestResult_F_op_AC.UpdateTestResult(TestResult.FAIL);

                    qITestResult_F_op_AC.UpdateTestDesc("Transmitter Operating Frequency is : " + dMeasuredFreq.ToString("###.##") + "KHz, Limit[" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(assersionMsg.dStartTime, Units.V), -1);
                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_F_op_AC, assersionMsg.GlobalPktIndex, assersionMsg.dStartTime, assersionMsg.dStopTime);

                    // Stores the frequency as a measurement, keyed by the start time of the
                    // message it came from.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency", assersionMsg.dStartTime.ToString(), dMeasuredFreq.ToString(), Measurement_Unit.Frequency, "K"));
                    qITestResult.AddTest(qITestResult_F_op_AC);

                    /////===============================///////
                    //  Validate Rectified voltage 
                    ////  ================================////
                    if (maxvalued != null)
                    {

                        double dMeasuredV_rect = -1;
                        if (ModuleHelper.IsManualMode == true)
                            dMeasuredV_rect = dRefVolt;
                        else
                            dMeasuredV_rect = maxvalued.Item1;

                        if (coilType == CoilType.COIL_A11)
                        {
                            // The range is inclusive: 3.0 V and 9.0 V pass, while 2.99 V or 9.01 V
                            // fail.
                            if (dMeasuredV_rect < 3 || dMeasuredV_rect > 9)
                            {
                                qITestResult_Vr_DC.UpdateTestResult(TestResult.FAIL);
                                qITestResult_Vr_DC.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dMeasuredV_rect, Units.V) + "Measured at " + ModuleHelper.FormatTime(maxvalued.Item2, Units.V), -1);
                            }
                            else
                            {
                                qITestResult_Vr_DC.UpdateTestResult(TestResult.PASS);
                                qITestResult_Vr_DC.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dMeasuredV_rect, Units.V) + "Measured at " + ModuleHelper.FormatTime(maxvalued.Item2, Units.V), -1);
                            }

                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", maxvalued.Item2.ToString(), dMeasuredV_rect.ToString(), Measurement_Unit.Voltage, "None"));
                            // Uses the same time as both start and stop, placing a single marker
                            // at the sample instant on the graph.
                            ModuleHelper.Map_TestResult_Timing(qITestResult_Vr_DC, maxvalued.Item2, maxvalued.Item2); // map rectified voltge time in graph
                        }

                    }

                    qITestResult.AddTest(qITestResult_Vr_DC);
                }
                else
                {
                    qITestResult_F_op_AC.UpdateTestResult(TestResult.INCOMPLETE);
                    qITestResult_F_op_AC.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.", -1);
                    qITestResult.AddTest(qITestResult_F_op_AC);
                }
            }
            catch (Exception ex)
            {

                // Exceptions are logged with the coil type. Any child results added before the
                // exception stay on qITestResult.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateSubtest () : " + coilType.ToString() + " _ " + ex);
            }
            return bResult;
        }

        /// <summary>
        /// Finds the first digital ping immediately followed by a Configuration message that ends
        /// at least 42 ms after the ping starts, then samples the voltage 40 ms after the ping
        /// ends. For example, a ping starting at 1.000 s with the Configuration ending at 1.050 s
        /// gives a difference of 0.050 and a sample at the ping stop plus 0.04. When no pair
        /// matches, it returns -1 with a time of 0.
        /// </summary>
        private double dValidateRectifiedVoltage(List<QIMsg> qIMsgs, out double dmeasuredTime)
        {
            double dmeasuredvalue = -1;
            dmeasuredTime = 0;
            // Stopping at Count - 1 keeps the i + 1 lookahead inside the list.
            for (int i = 0; i < qIMsgs.Count - 1; i++)
            {
                if (qIMsgs[i].msgType == MsgType.DIGITAL_PING)
                {
                    if (i + 1 < qIMsgs.Count)
                    {
                        if (qIMsgs[i + 1].msgType == MsgType.Configuration)
                        {
                            double dDiff = qIMsgs[i + 1].dStopTime - qIMsgs[i].dStartTime;
                            if (dDiff >= 0.042)
                            {
                                dmeasuredvalue = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgs[i].dStopTime + 0.04, 0.001); // even though we use message based startTime, we measure the voltage at every 40ms
                                dmeasuredTime = qIMsgs[i].dStopTime + 0.04;
                                break;
                            }
                        }
                    }
                }
            }

            return dmeasuredvalue;
        }
        /// <summary>
        /// Describes what the wait in ExecuteTestcase looks for: one power echo element, with the
        /// texts shown to the operator once it has or has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.NEGOTIATION_N_POWER_ECHO_BCK, true, 3, MsgDecodedEnum.ConfigCheck);
            statusMessageElement.strReceivedExpData = "Tester measured Operating Frequency.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            statusMessageElements.Add(statusMessageElement);

            return new StatusMessage(statusMessageElements, 3);
        }
    }
}
