/*
 * Runs and judges the signal strength test on the secondary coil for devices that pass a profile
 * and potential power check. ExecuteTestcase decides whether the test applies, moves the tester
 * from digital ping into power transfer, waits for firmware data and stores one
 * QIvalidationhelper. The parameterless ValidateTest passes the first helper to the overload,
 * which adds up to four sub-results. These cover the timing from the Signal Strength packet into
 * the identification and configuration phase, the delay from that packet to the frequency message,
 * the operating frequency, and the rectified voltage. Readings are appended to the measurement
 * list held by the shared QI_TesterCommCfg object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;
using System.Linq;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// The properties pass straight through to the fields below. ExecuteTestcase and ValidateTest
    /// read testCase without a null check, so it has to be set first.
    /// </summary>
    public class TD_6_1_4_Signal_Strength : iTestCase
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

        #region Private Variables

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase only when the test applies and is selected. ValidateTest reads
        /// only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TD_6_1_4_Signal_Strength"/> class.
        /// </summary>
        public TD_6_1_4_Signal_Strength()
        {
            // The tester configuration fetched here is used by the validation code through
            // m_ObjComm, which is the same field that ObjComm returns.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            _qivalidation = new List<QIvalidationhelper>();

        }


        /// <summary>
        /// Start the Message monitoring and updates.
        /// Executes the testcase of SignalStrength.
        /// Start Case Activites
        /// 1. Initial Ping Phase
        /// 2. comunication is established.
        /// 3. Send the SignalStrength.
        /// 4. Entered into SignalStrength phase.
        /// 5. Capture at regular intervals
        /// 6. (Test case specific) Message specific.
        /// 7. Stop the monitoring.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // This flag is never set to true here. The outcome goes to the result object or to
            // qIvalidationhelpers instead.
            bool bReturn = false;
            try
            {
                // Runs only for profile P1 or P2 with a potential power of at least 8 W. For any
                // other device the case is marked NA, and no capture is made.
                if ((QIHelper._dutProfile == DutProfile.P2 || QIHelper._dutProfile == DutProfile.P1) && ModuleHelper.potentialPower >= QI_potentialPower_Ch67.PPC_8W)
                {
                    // Service start and stop sit inside the applicability branch, so a device that
                    // does not apply never starts the service.
                    ObjComm.Start_Service(testCase.TestId.ToString());
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        string strMsg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 10ms of Signal Strength Packet.," + Environment.NewLine +
                            "Update Measured values.";
                        string strMsg2 = "Update Measured Rectified Voltage values ";
                        double empC = 0, empOperatingFeq = 0, empmeasuredTime = 0;
                        CoilType cTestcoilType = CoilType.SECONDARY;
                        if (testCase.TestResultObject.m_IsSelected)
                        {
                            // Starts test case 4 on the secondary coil. The results of the two
                            // polls are not checked, so a helper is stored whenever the test is
                            // selected, including in manual mode.
                            ObjComm.StartTestCase_V_1_3(4, cTestcoilType);

                            ObjComm.Pol_UserInteractions(TestAction.DIGITALPING_ACTION, cTestcoilType, true, true);
                            ObjComm.WaitFor(500);
                            ObjComm.Pol_UserInteractions(TestAction.ENTERED_INTO_POWER_TRNFR_PHASE, cTestcoilType, true, true);
                            // Waits for firmware data using the two-element status from
                            // AddStatusMsgs, so the progress shows both entry into the
                            // identification phase and the frequency reading.
                            ObjComm.waitforvalidMsgs(10, 30, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                            //collect the packet info from the FW for validation
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, cTestcoilType));

                        }
                    }
                    ObjComm.Stop_Service(testCase.TestId.ToString());
                }
                else
                {
                    // A not-applicable device is recorded as NA. The ValidateTest overload
                    // without parameters relies on this, so that an empty capture does not
                    // override that NA with Inconclusive.
                    testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                    testObj.TestResultObject.UpdateTestDesc("Test case is applicable only to PTx supports EPP with potential load power >= 8W.");

                }

            }
            catch (Exception Ex)
            {
                // Only logged. If the exception came before the helper was stored, ValidateTest
                // later finds an empty list.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ADHOC, testCase.TestId.ToString() + "-> ExecuteTestcase()" + Ex);
            }

            return bReturn;
        }



        /// <summary>
        /// Validates the SignalStrength.
        /// Validate the SignalStrength. start case activites
        /// 1. Case directed interactions with TPR.
        /// 2. Validate the measured parameters.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bReturn = false;
            // In manual mode nothing is validated here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {

                    // The overload adds its sub-results to the same result object, and its return
                    // flag is passed on unchanged.
                    bReturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Applies the object's TestResult again after the overload has added its
                    // sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);


                }
                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }

            return bReturn;

        }


        /// <summary>
        /// Validates the test.
        /// </summary>
        /// <param name="qITest">The qi test.</param>
        /// <param name="qIvalidationhelper">The qi validationhelper.</param>
        /// <param name="dOpepFeq">The d operatieng feq.</param>
        /// <param name="dRectVolt">The d rectifier voltage.</param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper, double dOpepFeq = -1, double dRectVolt = -1)
        {
            bool bReturn = false;
            try
            {
                // The constructor numbers the sub-results 1 to 4, but they are added to qITest in
                // the order T_start, frequency packet timing, frequency, voltage. Each early
                // return leaves only the sub-results added up to that point.
                QITestResult qi_QITestResult_Start = new QITestResult("TD 6_1_4 : Verify T_start ", 1);
                QITestResult qi_QITestResult_freq = new QITestResult("TD 6_1_4 : Measure F(op) of AC signal ", 2);
                QITestResult qi_QITestResult_volt = new QITestResult("TD 6_1_4 : Measure V(r) of DC signal ", 3);
                QITestResult qi_QITestResult_Freqtime = new QITestResult("TD 6_1_4 : Measurement of Frequency packet", 4);

                QIMsg SS_Start = null;
                //validate id and configuration base phase.
                var qiIdcbaseTimingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                                                                         Phase_Type.Id_Config, 0, 2, MsgType.REAPPLIED_PING_PKT);
                // When no identification and configuration phase is found with the reapplied ping
                // type, only an Inconclusive T_start is added.
                if (qiIdcbaseTimingPhase != null)
                {
                    {
                        // Takes the ping phase that comes before the identification phase's index.
                        // The Signal Strength packet from this phase anchors the first timing
                        // check and the frequency search.
                        QIPhaseControl qi_signalstrengthbasePhase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl,
                                                                         Phase_Type.Ping_Phase, qiIdcbaseTimingPhase.index);
                        if (qi_signalstrengthbasePhase != null)
                        {

                            AssersionMsg FreqPkt = null;
                            // If this phase holds no Signal Strength packet, SS_Start stays null.
                            // The frequency lookup below then throws, the catch logs it, and no
                            // later sub-result is added.
                            SS_Start = ObjComm.objhelper.GetExpectedPacketfromPhase(qi_signalstrengthbasePhase, MsgType.SignalStrength);
                            QIMsg IdPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qiIdcbaseTimingPhase, MsgType.Identification);

                            // Writes the gap check from the Signal Strength packet to the
                            // Identification packet into the T_start sub-result. The next call
                            // adds the phase packet checks to that same sub-result.
                            ObjComm.objhelper.validateTimingbetweenMsgs(qi_QITestResult_Start, SS_Start, IdPkt,
                                                            0.018, true,
                                                            0.001, false);

                            ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(qi_QITestResult_Start, qiIdcbaseTimingPhase,
                                                        new List<MsgType> { MsgType.Identification, MsgType.Configuration }, 18, false, 1);

                            qITest.AddTest(qi_QITestResult_Start);
                            //validate for the frequency and regulated voltage.
                            double drefVal = -1;
                            double measuredTime = -1;
                            // The frequency message is looked up in both modes: its times place the
                            // frequency packet timing and the frequency and voltage verdicts.
                            FreqPkt = m_ObjComm.objhelper.GetFrequencymsg(qIvalidationhelper.FWassersionMsgs, SS_Start.iMsgInd, out measuredTime);   //FW  
                            // Without a frequency message after the Signal Strength packet,
                            // validation ends with an Inconclusive frequency. The timing and
                            // voltage sub-results are then absent.
                            if (FreqPkt == null)
                            {
                                qi_QITestResult_freq.UpdateTestResult(TestResult.INCONCLUSIVE);
                                qi_QITestResult_freq.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.");
                                qITest.AddTest(qi_QITestResult_freq);
                                return bReturn;
                            }
                            // Manual mode takes the frequency from dOpepFeq, so leaving it at its
                            // default of -1 gives Inconclusive below.
                            if (ModuleHelper.IsManualMode)
                                drefVal = dOpepFeq;
                            else
                                drefVal = FreqPkt.F_operatingFreq_KHz;

                            if (drefVal == -1)
                            {
                                qi_QITestResult_freq.UpdateTestResult(TestResult.INCONCLUSIVE);
                                qi_QITestResult_freq.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.");
                                qITest.AddTest(qi_QITestResult_freq);
                                return bReturn;
                            }

                            //check frequency with time to recieve frequency packet.
                            var qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qi_signalstrengthbasePhase, MsgType.SignalStrength);
                            // SS_Start is chosen again as the last Signal Strength packet that
                            // starts at or before the frequency message, which can differ from the
                            // ping phase's packet. If no packet qualifies, Last throws and the
                            // catch ends validation.
                            SS_Start = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.SignalStrength && x.dStartTime <= FreqPkt.dStartTime).Last();
                            double dresults = FreqPkt.dStartTime - SS_Start.dStopTime;
                            // The window is inclusive. With an SS stop of 2.500 and a frequency
                            // start of 2.5105, the gap is 0.0105 and passes; a start of 2.512
                            // gives 0.012 and fails.
                            if (dresults >= 0.009 && dresults <= 0.011)
                                qi_QITestResult_Freqtime.UpdateTestResult(TestResult.PASS);
                            else
                                qi_QITestResult_Freqtime.UpdateTestResult(TestResult.FAIL);
                            qi_QITestResult_Freqtime.UpdateTestDesc("Tester sent Freq packet at " + ModuleHelper.FormatTime(dresults) + " after stop bit of SS packet at " + ModuleHelper.FormatTime(SS_Start.dStopTime));

                            qITest.AddTest(qi_QITestResult_Freqtime);
                            //if operating FreQ falls in between the range then Pass else Fail

                            if (drefVal > m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && drefVal < m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                                qi_QITestResult_freq.UpdateTestResult(TestResult.PASS);
                            else
                                qi_QITestResult_freq.UpdateTestResult(TestResult.FAIL);

                            // The frequency limits are exclusive and come from the lookup table
                            // row for ModuleHelper.transmitterType. The ###.## format prints
                            // 127.456 as 127.46 and 0.5 as .5.
                            qi_QITestResult_freq.UpdateTestDesc("Transmitter Operating Frequency is : " + drefVal.ToString("###.##") + "KHz, Limit [" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~ " + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(FreqPkt.dStartTime));
                            //update measurement for measured value
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency",
                                                                                                FreqPkt.dStartTime.ToString(), drefVal.ToString(),
                                                                                                Measurement_Unit.KHz,
                                                                                                "K"));

                            qITest.AddTest(qi_QITestResult_freq);
                            // Automatic mode reads the averaged value at measuredTime, the time
                            // returned by GetFrequencymsg. The descriptions and the result mapping
                            // below quote FreqPkt's start time instead.
                            double rectvolt = -1;
                            if (ModuleHelper.IsManualMode)
                                rectvolt = dRectVolt;
                            else
                                rectvolt = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, measuredTime, 0.0001);
                            // Both ends are inclusive, so 3 and 9 pass. A manual dRectVolt left at
                            // -1 fails.
                            if (rectvolt < 3 || rectvolt > 9)
                            {
                                qi_QITestResult_volt.UpdateTestResult(TestResult.FAIL);
                                qi_QITestResult_volt.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(rectvolt) + "Measured at " + ModuleHelper.FormatTime(FreqPkt.dStartTime));
                            }
                            else
                            {

                                qi_QITestResult_volt.UpdateTestResult(TestResult.PASS);
                                qi_QITestResult_volt.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(rectvolt) + "Measured at " + ModuleHelper.FormatTime(FreqPkt.dStartTime));
                            }


                            // Ties the voltage sub-result to the frequency message's global packet
                            // index and its start and stop times.
                            ModuleHelper.Map_TestResult_Index_Timing(qi_QITestResult_volt, FreqPkt.GlobalPktIndex, FreqPkt.dStartTime, FreqPkt.dStopTime);
                            //update measurement for measured value
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage",
                                                                                                FreqPkt.dStartTime.ToString(), rectvolt.ToString(),
                                                                                                Measurement_Unit.V,
                                                                                                "None"));
                            qITest.AddTest(qi_QITestResult_volt);
                        }
                        else
                        {
                            // Reached when no ping phase comes before the identification phase.
                            // T_start is not added on this path.
                            qi_QITestResult_freq.UpdateTestResult(TestResult.INCONCLUSIVE);
                            qi_QITestResult_freq.UpdateTestDesc("BSUT not entered into Ping phase, verify setup and re-run");
                            qITest.AddTest(qi_QITestResult_freq);
                        }


                    }
                }
                else
                {
                    qi_QITestResult_Start.UpdateTestResult((TestResult.INCONCLUSIVE));
                    qi_QITestResult_Start.UpdateTestDesc("BSUT not entered into Identification and Configuration phase, verify setup and re-run");
                    qITest.AddTest(qi_QITestResult_Start);
                }
            }
            catch (Exception Ex)
            {
                // Exceptions, including the null and no-match cases noted above, are logged with
                // the test id. Sub-results added before the exception stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ADHOC, testCase.TestId.ToString() + "-> ValidateTest() " + Ex);
            }
            return bReturn;

        }

        /// <summary>
        /// Builds the progress check for the firmware wait. It has an Identification packet element
        /// and a GET_VREC_MSG firmware element, each with its own received and not-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.None);
            statusMessageElement.strReceivedExpData = "Tester entered Identification and Configuration phase.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to enter Identification and Configuration phase, please adjust the coil !";
            statusMessageElements.Add(statusMessageElement);

            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType_FW.GET_VREC_MSG, true, 1, MsgDecodedEnum.None);
            statusMessageElement1.strReceivedExpData = "Tester measured Operating Frequency.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            statusMessageElements.Add(statusMessageElement1);

            return new StatusMessage(statusMessageElements, 2);

        }


    }
}
