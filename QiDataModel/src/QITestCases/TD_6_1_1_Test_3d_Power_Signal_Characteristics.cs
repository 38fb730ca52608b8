/*
 * Runs and judges a test of a transmitter's operating frequency and rectified voltage once power
 * transfer starts on the primary coil. ExecuteTestcase moves the tester through digital ping into
 * the power transfer phase, captures firmware and packet messages, and stores them as a
 * QIvalidationhelper in qIvalidationhelpers. ValidateTest passes the first stored helper to
 * ValidateSubtest. ValidateSubtest adds a frequency sub-result and a voltage sub-result to the
 * result object and appends both readings to the shared measurement list. ExecuteTestcase has to
 * run before ValidateTest, and both work through the QI_TesterCommCfg object fetched in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{

    /// <summary>
    /// The properties pass straight through to the private fields. ExecuteTestcase and ValidateTest
    /// read testCase without a null check, so it has to be set before either one runs.
    /// </summary>
    public class TD_6_1_1_Test_3d_Power_Signal_Characteristics : iTestCase
    {
        /// <summary>
        /// Tests the case.
        /// </summary>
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
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }


        #region private variables

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one entry per capture that reached the power transfer phase. ValidateTest reads
        /// only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="TD_6_1_1_Test_3d_Power_Signal_Characteristics"/> class.
        /// </summary>
        public TD_6_1_1_Test_3d_Power_Signal_Characteristics()
        {
            // Gets the tester configuration object from the GetTesterCommCfgObject factory.
            // ObjComm and m_ObjComm refer to this same field in every method below.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            // The list starts empty. In automatic mode, ValidateTest reports an empty list as
            // Inconclusive.
            _qivalidation = new List<QIvalidationhelper>();


        }



        /// <summary>
        /// Start the Message monitoring and updates.
        /// Executes the testcase of Power signal charactristics.
        /// Start Case Activites
        /// 1. Initial Ping Phase
        /// 2. comunication is established.
        /// 3. Send the Power.
        /// 4. Entered into Power Transfer phase.
        /// 5. Capture at regular intervals
        /// 6. (Test case specific) Message specific.
        /// 7. Stop the monitoring.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // This flag is never set to true here. The outcome is carried by qIvalidationhelpers
            // and the test result object, not by the return value.
            bool bReturn = false;
            try
            {
                //Set the console message and start the service.
                ObjComm.Start_Service(testCase.TestId.ToString());
                //Start for the Operating frequency, Rectied voltage.
                if (testCase.TestResultObject.m_IsSelected)
                {

                    string strMsg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.," + Environment.NewLine +
                       "Update Measured values.";
                    string strMsg2 = "Update Measured Rectified Voltage values ";
                    double iTransmitterType = 0, iMeasuredVoltage = 0, empC = -1;

                    if (testCase.TestResultObject.m_IsSelected)
                    {


                        // Starts test case 1 on the primary coil. The wait that follows comes
                        // before the tester is polled for the digital ping.
                        ObjComm.StartTestCase_V_1_3(1, CoilType.PRIMARY);
                        ObjComm.WaitFor(500);
                        //wait for the bsut to detect the pwm signal     
                        ObjComm.Pol_UserInteractions(TestAction.DIGITALPING_ACTION, CoilType.CHARGING_ELEMENT, true, true);
                        // This wait takes the status from AddStatusMsgs, so its progress reports
                        // whether a GET_VREC_MSG firmware message has arrived.
                        ObjComm.WaitFor(500, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        //poll again after some gap and verify the PWM enter into digital ping.
                        var bretry = ObjComm.Pol_UserInteractions(TestAction.ENTERED_INTO_POWER_TRNFR_PHASE, CoilType.PRIMARY, true, true);
                        //check for the expcted messages if not patch by PT monitring application. Then move on with FW measurements.
                        if (bretry)
                        {
                            // Only automatic mode waits for firmware data and checks for a
                            // frequency message. In manual mode the helper is stored right after
                            // the phase poll. When bretry is false no helper is stored, and in
                            // automatic mode ValidateTest then reports Inconclusive.
                            if (!ModuleHelper.IsManualMode)
                            {
                                //capture the 10 sec of FW monitor data

                                ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                                // Searches the live firmware list from index 0. A null result
                                // means the first capture held no frequency message, so the
                                // operator is asked to re-seat the coil and the capture runs once
                                // more. The second capture is not checked again before the helper
                                // is stored.
                                AssersionMsg _ifreqMsg = m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out empC);

                                if (_ifreqMsg == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.",
                                                   ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information,
                                                   System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                                    //capture the 10 sec of FW monitor data
                                    ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }

                            //collect the packet info from the FW for validation

                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), testCase.TestResultObject.m_SubtestEnum, CoilType.PRIMARY));
                        }
                    }

                }
                // Stop the service
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            catch (Exception Ex)
            {
                // Any exception in the sequence is only written to the debug log with the test id,
                // and the method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ADHOC, testCase.TestId.ToString() + " :  _ " + Ex);
            }
            return bReturn;
        }



        /// <summary>
        /// Validates the test_3d_power_ signal_ characteristics. start case activites
        /// 1. Case directed interactions with TPR.
        /// 2. Validate the measured parameters.
        /// 
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bReturn = false;

            // Validation runs only in automatic mode. In manual mode the result object is left as
            // it is and false is returned.
            if (!ModuleHelper.IsManualMode)
            {

                if (qIvalidationhelpers.Count > 0)
                {

                    QITestResult qiTest = testCase.TestResultObject;
                    // Only the first helper is judged, using the coil type recorded in that
                    // helper. ValidateSubtest adds its sub-results to qiTest.
                    ValidateSubtest(qiTest, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR);

                    testCase.TestResultObject.UpdateTestResult(qiTest.TestResult);

                }
                else
                {
                    // Reached when ExecuteTestcase stored no helper, for example because the power
                    // transfer poll returned false.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }




            }

            return bReturn;

        }



        /// <summary>
        /// Finds the transmitter's PTU status packet and picks a firmware message to time the
        /// readings. It then checks the frequency against the transmitter lookup table and the
        /// voltage against 3 to 9, adding each sub-result to qITestResult. doperFreq and dRefVolt
        /// are used only in manual mode. If doperFreq is left at -1 the frequency is Inconclusive;
        /// if dRefVolt is left at -1 the voltage check fails.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector, CoilType coilType, double dRefVolt = -1, double doperFreq = -1)
        {
            bool bReturn = false;
            try
            {
                QITestResult qi_QITestResult_freq = new QITestResult("TD_6_1_1 : Measure F(op) of AC signal ", 1);
                QITestResult qi_QITestResult_volt = new QITestResult("TD_6_1_1 : Measure V(r) of DC signal #" + coilType.ToString(), 2);
                var qIMsgObj = QIpacketcollector.qIMsgs;

                var FWmsgscol = QIpacketcollector.FWassersionMsgs;


                // The PTU status packet in the power control category gives the message index from
                // which the frequency search starts. Without that packet no firmware data is
                // examined, and only an Inconclusive frequency sub-result is added.
                QIMsg qImsg = m_ObjComm.objhelper.GetQImessage(qIMsgObj, true, MsgType.PTU_STATUS_PKT, MsgCategory.CAT3_POWER_CONTROL_PACKETS);        //TX

                if (qImsg != null)
                {

                    double drefVal = -1;
                    AssersionMsg assersionMsg = null;
                    double measuredTime = -1;
                    // In manual mode drefVal is taken from the argument here, and the frequency
                    // message looked up in both modes only places it.
                    if (ModuleHelper.IsManualMode)
                        drefVal = doperFreq;
                    // The frequency message found here is only a fallback. The loop below replaces
                    // it with the highest-reading VREC message whenever any reading is above zero.
                    assersionMsg = m_ObjComm.objhelper.GetFrequencymsg(FWmsgscol, qImsg.iMsgInd, out measuredTime);   //FW  
                    var vmsgs = FWmsgscol.FindAll(x => x.msgType == MsgType_FW.GET_VREC_MSG);
                    List<Tuple<double, double, AssersionMsg>> lst = new List<Tuple<double, double, AssersionMsg>>();

                    for (int j = 0; j < vmsgs.Count; j++)
                    {
                        if (vmsgs[j].msgType == MsgType_FW.GET_VREC_MSG)
                        {
                            // Reads an averaged real-time value at the start time of each VREC
                            // message. Each reading is kept together with its time and its
                            // message.
                            double voltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, vmsgs[j].dStartTime, 0.0001);

                            lst.Add(new Tuple<double, double, AssersionMsg>(voltage, vmsgs[j].dStartTime, vmsgs[j]));
                        }

                    }

                    Tuple<double, double, AssersionMsg> tuple = null;

                    // The search starts at 0 and uses a strict greater-than, so only readings
                    // above zero can win, and the first of equal maxima is kept. For example,
                    // readings 4.8, 5.2 and 5.2 select the second message, while readings 0 and
                    // -0.1 select none.
                    double dgivenvalue = 0;

                    for (int i = 0; i < lst.Count; i++)
                    {
                        if (lst[i].Item1 > dgivenvalue)
                        {
                            tuple = lst[i];
                            dgivenvalue = lst[i].Item1;
                            // The chosen VREC message also replaces the frequency message. From
                            // here on, the frequency value, the reported time and the result
                            // mapping all come from it.
                            assersionMsg = lst[i].Item3;
                        }

                    }

                    // When no reading was above zero, the voltage is read instead at the start
                    // time of the frequency message found earlier.
                    if (tuple == null && assersionMsg != null)
                    {
                        var voltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, assersionMsg.dStartTime, 0.0001);

                        tuple = new Tuple<double, double, AssersionMsg>(voltage, assersionMsg.dStartTime, assersionMsg);
                    }

                    // Reached only when there was neither a frequency message nor a positive VREC
                    // reading. In that case no voltage sub-result is added.
                    if (assersionMsg == null)
                    {
                        qi_QITestResult_freq.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qi_QITestResult_freq.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required");
                        qITestResult.AddTest(qi_QITestResult_freq);
                        return bReturn;
                    }
                    // In automatic mode the frequency comes from the chosen firmware message, and
                    // a value of -1 there is reported as Inconclusive.
                    if (!ModuleHelper.IsManualMode)
                        drefVal = assersionMsg.F_operatingFreq_KHz;
                    if (drefVal == -1)
                    {
                        qi_QITestResult_freq.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qi_QITestResult_freq.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required");
                        qITestResult.AddTest(qi_QITestResult_freq);
                        return bReturn;
                    }
                    // Both limits are exclusive and come from the lookup table row for
                    // ModuleHelper.transmitterType. With limits of 100 and 200, readings of
                    // exactly 100 or 200 fail, while 150.5 passes.
                    if (drefVal > m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && drefVal < m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)

                        qi_QITestResult_freq.UpdateTestResult(TestResult.PASS);
                    else
                        qi_QITestResult_freq.UpdateTestResult(TestResult.FAIL);

                    // The ###.## format drops trailing zeros and the leading zero. For example,
                    // 127.456 prints as 127.46 and 0.5 prints as .5.
                    qi_QITestResult_freq.UpdateTestDesc("Transmitter Operating Frequency is : " + drefVal.ToString("###.##") + "KHz, Limit[" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(assersionMsg.dStartTime));
                    ModuleHelper.Map_TestResult_Index_Timing(qi_QITestResult_freq, assersionMsg.GlobalPktIndex, assersionMsg.dStartTime, assersionMsg.dStopTime);

                    //update measurement for measured value
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency",
                                                                                    assersionMsg.dStartTime.ToString(), drefVal.ToString(),
                                                                                    Measurement_Unit.KHz,
                                                                                    "K"));
                    qITestResult.AddTest(qi_QITestResult_freq);

                    if (tuple != null)
                    {
                        double vrVal = -1;
                        if (ModuleHelper.IsManualMode)
                            vrVal = dRefVolt;
                        else
                            vrVal = tuple.Item1;

                        // Both ends of the range are inclusive: 3 and 9 pass, while 2.99 and 9.01
                        // fail.
                        if (vrVal < 3 || vrVal > 9)
                        {
                            qi_QITestResult_volt.UpdateTestResult(TestResult.FAIL);
                            qi_QITestResult_volt.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(vrVal) + "Measured at " + ModuleHelper.FormatTime(assersionMsg.dStartTime));
                        }
                        else
                        {

                            qi_QITestResult_volt.UpdateTestResult(TestResult.PASS);
                            qi_QITestResult_volt.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(vrVal) + "Measured at " + ModuleHelper.FormatTime(assersionMsg.dStartTime));
                        }

                        ModuleHelper.Map_TestResult_Index_Timing(qi_QITestResult_volt, assersionMsg.GlobalPktIndex, assersionMsg.dStartTime, assersionMsg.dStopTime);
                        //update measurement for measured value
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage",
                                                                                    assersionMsg.dStartTime.ToString(), vrVal.ToString(),
                                                                                    Measurement_Unit.V,
                                                                                    "None"));


                    }

                    qITestResult.AddTest(qi_QITestResult_volt);

                }
                else
                {
                    qi_QITestResult_freq.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qi_QITestResult_freq.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.");
                    qITestResult.AddTest(qi_QITestResult_freq);
                }

            }
            catch (Exception Ex)
            {
                // The log entry carries the test id and the coil type. Sub-results added before
                // the exception stay in qITestResult.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ADHOC, testCase.TestId.ToString() + coilType.ToString() + " _ " + Ex);
            }

            return bReturn;
        }

        /// <summary>
        /// Finds the first PTU status packet that is directly followed by a power transfer status
        /// packet whose stop is at least 0.042 after the status packet's start. It then reads the
        /// averaged value 0.04 after the status packet's stop. For example, a start of 1.000 and a
        /// next stop of 1.050 give a gap of 0.050, so the value is read at the first packet's stop
        /// plus 0.04. Returns -1 with a time of 0 when no pair qualifies.
        /// </summary>
        private double dValidateRectifiedVoltage(List<TeldeVio.QIMsg> qIMsgs, out double dmeasuredTime)
        {
            double dReturn = -1.0;
            dmeasuredTime = 0;
            for (int i = 0; i < qIMsgs.Count - 1; i++)
            {
                if (qIMsgs[i].msgType == MsgType.PTU_STATUS_PKT)
                {
                    if (i + 1 < qIMsgs.Count)
                    {
                        if (qIMsgs[i + 1].msgType == MsgType.POWER_TRANSFER_STATUS_PKT)
                        {
                            double time = qIMsgs[i + 1].dStopTime - qIMsgs[i].dStartTime;
                            if (time >= 0.042)
                            {
                                dReturn = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qIMsgs[i].dStopTime + 0.04, 0.0010);
                                dmeasuredTime = qIMsgs[i].dStopTime + 0.04;
                                break;
                            }
                        }
                    }
                }

            }
            return dReturn;
        }


        /// <summary>
        /// Builds the progress check used during ExecuteTestcase's waits. It holds one element for
        /// the GET_VREC_MSG firmware message, with the texts shown when that message has or has not
        /// been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType_FW.GET_VREC_MSG, true, 1, MsgDecodedEnum.None);
            statusMessageElement.strReceivedExpData = "Tester measured Operating Frequency.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            statusMessageElements.Add(statusMessageElement);

            return new StatusMessage(statusMessageElements, 1);

        }
    }
}
