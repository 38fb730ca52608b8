/*
 * Runs and grades a test that checks a transmitter's operating frequency and the receiver's
 * rectified voltage after a Digital Ping with a full-size coil. ExecuteTestcase drives the tester
 * through the shared comm config object, waits for firmware assertion messages, and stores a
 * snapshot of the captured messages as a QIvalidationhelper in a list that validation later reads.
 * ValidateTest passes the first snapshot to ValidateSubtest, which works out the frequency and
 * voltage readings, judges them against limits and attaches two child results to the test case
 * result. ExecuteTestcase must run before ValidateTest; otherwise the list is empty and the test
 * is marked incomplete.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using System.Windows.Forms;
namespace QiDataModel.QITestCases
{
    public class TD_6_1_1_Test_3a_Power_Signal_Characteristics : iTestCase
    {
        /// <summary>
        /// Comm config obtained in the constructor; every tester call, message list and measurement
        /// list in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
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

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gets one entry per successful capture in ExecuteTestcase; ValidateTest only reads index
        /// 0, so later captures added without clearing are never validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_6_1_1_Test_3a_Power_Signal_Characteristics()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Sequence: start the service, start the test case on section S2, wait for the user
        /// interaction to finish, and in automatic mode wait for valid messages. If no frequency
        /// message shows up, prompt for the coil to be re-placed and wait once more. Then snapshot
        /// the messages and stop the service. Exceptions are logged under the test ID and not
        /// rethrown.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;

            try
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                if (testCase.TestResultObject.m_IsSelected == true)
                {

                    string strmsg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.," + Environment.NewLine + "Update Measured values.";
                    string strValueMsg = "Update Measured Rectified Voltage values ";
                    double dpowertransmitted = 0;
                    double doperFreq = 0;
                    double dreferneceFreq = -1;
                    if (testCase.TestResultObject.m_IsSelected == true)
                    {
                        // Sets up the tester for a full-size coil before the user-interaction
                        // start and finish calls that follow.
                        ObjComm.StartTestCase_V_1_3(1, CoilType.FULL_SIZE_COIL, SectionID.S2);
                        ObjComm.Pol_UserInteractions(TestAction.Started, CoilType.FULL_SIZE_COIL);
                        ObjComm.WaitFor(500, null, false, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // Only a true result from the finished interaction leads to a capture;
                        // otherwise nothing is added and validation reports INCOMPLETE.
                        bool bPolUsrInt = ObjComm.Pol_UserInteractions(TestAction.Finished, CoilType.FULL_SIZE_COIL);
                        if (bPolUsrInt == true)
                        {
                            if (ModuleHelper.IsManualMode == false)
                            {
                                
                                // Waits using the status message from AddStatusMsgs, so progress
                                // is reported on rectified-voltage measurement messages.
                                ObjComm.waitforvalidMsgs(10,60,ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                // Index 0 checks the whole firmware assertion list for a frequency
                                // message; a null result means none was captured, so the user
                                // re-seats the coil and the wait runs a second time.
                                if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0,out dreferneceFreq) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly,true);
                                    ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }
                            // Keeps the updated messages with the subtest enum and coil type so
                            // that ValidateTest can use them after the run.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), testCase.TestResultObject.m_SubtestEnum, CoilType.FULL_SIZE_COIL));
                        }
                    }
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            catch(Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Printf, testCase.TestId.ToString() + ex?.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// In manual mode nothing is evaluated here. The outcome is written to
        /// testCase.TestResultObject, and the returned flag is not set by this method.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            if (ModuleHelper.IsManualMode==false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // This is the same object as testCase.TestResultObject, so the child results
                    // that ValidateSubtest adds land on the test case directly.
                    QITestResult qITestResult = testCase.TestResultObject;
                    // Only the first snapshot is checked; dRefVolt and doperFreq keep their
                    // defaults of -1 here, so both readings come from the captured data.
                    ValidateSubtest(qITestResult, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR);
                    testCase.TestResultObject.UpdateTestResult(qITestResult.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRet;
        }

        /// <summary>
        /// Builds two child results, operating frequency (index 1) and rectified voltage (index 2),
        /// and adds them to qITestResult. With no Digital Ping packet, only an INCOMPLETE frequency
        /// result is added. If no frequency can be found, the method returns after adding only the
        /// frequency result.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector, CoilType coilType, double dRefVolt = -1, double doperFreq = -1)
        {
            bool bRet = false;
            try
            {
                QITestResult qitestOPfreq = new QITestResult("TD_6_1_1 : Measure F(op) of AC signal ", 1);
                QITestResult qitestRecVal = new QITestResult("TD_6_1_1 : Measure V(r) of DC signal #" + coilType.ToString(), 2);
                List<QIMsg> qIMsgs = QIpacketcollector.qIMsgs;
                List<AssersionMsg> FWAssersion = QIpacketcollector.FWassersionMsgs;
                // The Digital Ping packet from the RX side anchors the search; its message index
                // is passed to the frequency lookup below.
                QIMsg lastdigPingPkt = m_ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.Configuration_Power_Digital_Ping_QOI, MsgCategory.RX, 0, 0);
                if (lastdigPingPkt != null)
                {
                    double iOPf = -1;
                    AssersionMsg fwOPf = null;
                    double dValRecVal = -1;
                    if (ModuleHelper.IsManualMode == true)
                        iOPf = doperFreq;
                    fwOPf = m_ObjComm.objhelper.GetFrequencymsg(FWAssersion, lastdigPingPkt.iMsgInd, out dValRecVal);

                    // Each rectified-voltage assertion is paired with the real-time average taken
                    // at its start time, giving (average, start time, assertion).
                    var rectifiedVolts = FWAssersion.FindAll(x => x.msgType == MsgType.Rectified_voltage_measurement);
                    List<Tuple<double, double, AssersionMsg>> measuredREctifiedVolts = new List<Tuple<double, double, AssersionMsg>>();
                    for (int iRv = 0; iRv < rectifiedVolts.Count; iRv++)
                    {
                        if (rectifiedVolts[iRv].msgType == MsgType.Rectified_voltage_measurement)
                        {
                            var avgmeasuredvalue = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, rectifiedVolts[iRv].dStartTime, 0.0001);
                            measuredREctifiedVolts.Add(new Tuple<double, double, AssersionMsg>(avgmeasuredvalue, rectifiedVolts[iRv].dStartTime, rectifiedVolts[iRv]));
                        }
                    }

                    Tuple<double, double, AssersionMsg> measuredobj = null;
                    double endtime = 0;
                    // Picks the assertion with the highest average; because the running maximum
                    // starts at 0, only positive averages qualify. For averages 4.2, 5.1 and 4.8,
                    // the 5.1 entry wins. fwOPf is replaced by the winning assertion, so the
                    // frequency and the timing both come from that message.
                    for (int iRv = 0; iRv < measuredREctifiedVolts.Count; iRv++)
                    {
                        if (measuredREctifiedVolts[iRv].Item1 > endtime)
                        {
                            measuredobj = measuredREctifiedVolts[iRv];
                            endtime = measuredREctifiedVolts[iRv].Item1;
                            fwOPf = measuredREctifiedVolts[iRv].Item3;
                        }
                    }

                    // If no positive average was found but a frequency message exists, the voltage
                    // is averaged at the frequency message's start time instead.
                    if (measuredobj == null && fwOPf != null)
                    {
                        var avgmeasuredvalue = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, fwOPf.dStartTime, 0.0001);
                        measuredobj = new Tuple<double, double, AssersionMsg>(avgmeasuredvalue, fwOPf.dStartTime, fwOPf);
                    }
                    if (fwOPf == null)
                    {
                        qitestOPfreq.UpdateTestResult(TestResult.INCOMPLETE);
                        qitestOPfreq.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required");
                        qITestResult.AddTest(qitestOPfreq);
                        return bRet;
                    }
                    else
                    {
                        // Automatic mode always uses the firmware's kHz frequency; manual mode
                        // uses it only when no frequency was supplied.
                        if (ModuleHelper.IsManualMode == false || doperFreq == -1)
                            iOPf = fwOPf.F_operatingFreq_KHz ;
                        ModuleHelper.Map_TestResult_Index_Timing(qitestOPfreq, fwOPf.GlobalPktIndex, fwOPf.dStartTime, fwOPf.dStartTime);
                    }
                    if (iOPf == -1)
                    {
                        qitestOPfreq.UpdateTestResult(TestResult.INCOMPLETE);
                        qitestOPfreq.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required");
                        qITestResult.AddTest(qitestOPfreq);
                        return bRet;
                    }
                    // Both limits are strict and looked up by the current transmitter type, so a
                    // reading equal to either limit fails.
                    if (iOPf > m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && iOPf < m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                        qitestOPfreq.UpdateTestResult(TestResult.PASS);
                    else
                        qitestOPfreq.UpdateTestResult(TestResult.FAIL);
                    qitestOPfreq.UpdateTestDesc("Transmitter Operating Frequency is : " + (iOPf).ToString("###.##") + "KHz, Limit[" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(fwOPf.dStartTime, Units._Second));
                    // The frequency is recorded in the shared measurement list under the message's
                    // start time as well as in the child result.
                    ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency",fwOPf.dStartTime.ToString(), iOPf.ToString(), Measurement_Unit.di_DOUBLE, "K"));
                    qITestResult.AddTest(qitestOPfreq);

                    if (measuredobj != null)
                    {
                        double dread = -1;
                        if (ModuleHelper.IsManualMode == true)
                            dread = dRefVolt;
                        else
                            dread = measuredobj.Item1;

                        // 3 V and 9 V both pass; 2.99 V or 9.01 V fails. In manual mode the
                        // caller's voltage replaces the measured average.
                        if (dread < 3 || dread > 9)
                        {
                            qitestRecVal.UpdateTestResult(TestResult.FAIL);
                            qitestRecVal.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is "+ModuleHelper.FormatVolt(dread, Units._Second) + "Measured at " + ModuleHelper.FormatTime(fwOPf.dStartTime, Units._Second));
                        }
                        else
                        {
                            qitestRecVal.UpdateTestResult(TestResult.PASS);
                            qitestRecVal.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dread,Units._Second) + "Measured at " + ModuleHelper.FormatTime(fwOPf.dStartTime, Units._Second));
                        }
                        ModuleHelper.Map_TestResult_Index_Timing(qitestRecVal, fwOPf.GlobalPktIndex, fwOPf.dStartTime, fwOPf.dStartTime);
                        ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage",fwOPf.dStartTime.ToString(), dread.ToString(), Measurement_Unit.dv_DOUBLE, "None"));
                    }
                    // Added even when measuredobj is null, in which case no result or description
                    // has been set on it here.
                    qITestResult.AddTest(qitestRecVal);
                }
                else
                {
                    qitestOPfreq.UpdateTestResult(TestResult.INCOMPLETE);
                    qitestOPfreq.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.");
                    qITestResult.AddTest(qitestOPfreq);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Printf, testCase.TestId.ToString() + coilType.ToString() +" _ "+ ex?.ToString());
            }

            return bRet;
        }

        private double dValidateRectifiedVoltage(List<QIMsg> qIMsgs, out double dmeasuredTime)
        {
            double dRet = -1;
            dmeasuredTime = 0;
            
            for (int iMsg = 0; iMsg < qIMsgs.Count - 1; iMsg++)
            {
                if (qIMsgs[iMsg].msgType == MsgType.Configuration_Power_Digital_Ping_QOI)
                {
                    if ((iMsg + 1) < qIMsgs.Count)
                    {
                        //Search for End of power tranfer
                        if (qIMsgs[iMsg + 1].msgType == MsgType.EndPowerTransfer)
                        {
                            double span = qIMsgs[iMsg + 1].dStopTime - qIMsgs[iMsg].dStartTime;
                            if (span >= .042)
                            {
                                dRet = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, (qIMsgs[iMsg].dStopTime + .040), 0.001);
                                dmeasuredTime = (qIMsgs[iMsg].dStopTime + .040);
                                break;
                            }
                        }
                    }
                }
            }
            return dRet;
        }

        /// <summary>
        /// Builds a status message with one element that tracks rectified-voltage measurement
        /// messages, with texts for the received and not-yet-received states; it is passed to both
        /// waits in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement_5;
            statusMessageElement_5 = new StatusMessageElement(MsgType.Rectified_voltage_measurement, true, 1);
            statusMessageElement_5.strReceivedExpData = "Tester measured Operating Frequency.";
            statusMessageElement_5.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            statusMessageElements.Add(statusMessageElement_5);
            StatusMessage statusMessage = new StatusMessage(statusMessageElements,1);
            return  statusMessage;
        }
    }
}
