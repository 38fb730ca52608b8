/*
 * Runs and grades one test for the coil type TPR_15Watt_Coil_3. ExecuteTestcase sets up the shared
 * tester, waits for the operator's room-ready confirmation, captures messages and stores them as a
 * QIvalidationhelper. ValidateTest grades the first stored helper in automatic mode, while manual
 * mode grades inside ExecuteTestcase. ValidateSubtest picks the operating frequency and a
 * rectified voltage from the captured checkpoints, compares them with the transmitter's frequency
 * limits and a 3 V to 15 V band, and adds two sub-results. Because validation reads the helper
 * list filled during execution, ExecuteTestcase has to be called first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using static System.Net.Mime.MediaTypeNames;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_1_Test3c : iTestCase
    {
        /// <summary>
        /// Tester connection obtained in the constructor; prompts, waits, signal averages and the
        /// measurement list are all reached through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry is appended per ExecuteTestcase run that passes the prompt; grading reads only
        /// entry 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;


        public TestCaseDetails testCase
        {
            get { return testObj;}
            set { testObj = value;}
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; ; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// The helper list is created here so later Add and Count calls never meet null.
        /// </summary>
        public TD_5_3_2_1_Test3c()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started first and stopped after the try/catch, which runs both on normal
        /// completion and after a logged exception. Everything in between requires the test to be
        /// selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool IsSuccess = false;

            try
            {
                ObjComm.Start_Service(testObj.TestId, null);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Operator instructions, shown only in manual mode.
                    string strDAMsg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.," + Environment.NewLine +
                    "Update Measured values." + Environment.NewLine;

                    string userPrompt = "Update Measured Rectified Voltage values ";
                    double measuredRefVolt = 0;
                    double measuredopFreq = 0;

                    double mRecitfiedVoltage = -1;

                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        // Configure the Prmbl and send the Digital ping 
                        ObjComm.StartTestCase(TestProcedureEnum.BaseSystem_Requirements_Testing, 1, CoilType.TPR_15Watt_Coil_3);

                        // Sends the Set action with CoilType.Unknown and pauses 500 before
                        // prompting for the TPR_15Watt_Coil_3 setup.
                        ObjComm.Pol_UserInteractions(TestAction.Set, CoilType.Unknown, true, true);

                        ObjComm.WaitFor(500, null, false, ObjComm.iFWmsupdateCount);

                        // A false answer skips capture, so no helper is stored and ValidateTest
                        // will report FAIL.
                        bool bPromptStatus = ObjComm.Pol_UserInteractions(TestAction.TestRoomReadyMsg, CoilType.TPR_15Watt_Coil_3, true, true);

                        if (bPromptStatus)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                FWAppObj.FWHost.ShowMessage(strDAMsg, testObj.TestCaseEnum.ToString(), System.Windows.Forms.MessageBoxButtons.OK,
                                       System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                       System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                            }
                            else
                            {
                                // Automatic mode waits until the AddStatusMsgs status set is
                                // satisfied or the two-minute timing parameter elapses.
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                // No frequency checkpoint in the streamed list leads to one reseat
                                // prompt and one repeat of the same wait.
                                if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out mRecitfiedVoltage) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then click OK.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK,
                                      System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                      System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }

                            // The result is marked SKIPPED but the helper is still stored;
                            // ValidateTest turns SKIPPED into NYT without grading.
                            if (ModuleHelper.IsSkip_testCase == true)
                            {
                                testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                            }

                            // validate the messages
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_15Watt_Coil_3));
                            // Manual grading happens here, immediately after storing the helper,
                            // using the local measured values as the manual voltage and frequency.
                            if (ModuleHelper.IsManualMode)
                            {
                                QITestResult manualResultObj = testCase.TestResultObject;
                                ValidateSubtest(manualResultObj, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR, measuredRefVolt, measuredopFreq);
                                testCase.TestResultObject.UpdateTestResult(manualResultObj.TestResult);
                            }
                        } // if ( bPromptStatus )
                    }

                    // Runs for every selected test, confirmed or not.
                    ObjComm.WaitFor(500, null);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so Stop_Service still runs.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ExecuteTestcase () :  _ " + ex?.ToString()); ;

            }

            ObjComm.Stop_Service(testObj.TestId, null);

            return IsSuccess;
        }

        /// <summary>
        /// Automatic mode only. With a stored helper, a SKIPPED result becomes NYT and any other
        /// result is graded from helper 0. With no helper, the result is FAIL with a request to
        /// check the setup and re-run.
        /// </summary>
        public bool ValidateTest()
        {
            bool IsValidated = false;
            if(!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestResult = testCase.TestResultObject;
                    if (qITestResult.TestResult == TestResult.SKIPPED)
                        qITestResult.TestResult = TestResult.NYT;
                    else
                    {
                        ValidateSubtest(qITestResult, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR);
                        testCase.TestResultObject.UpdateTestResult(qITestResult.TestResult);

                    }

                } // fi(qIvalidationhelpers.Count > 0 )
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }

            return IsValidated;
        }

        

        /// <summary>
        /// Adds a frequency sub-result and, when a BSUT ping exists, a rectified-voltage sub-result
        /// to qITestResult. The manual values dRefVolt and doperFreq matter only in manual mode and
        /// default to -1. Exceptions are logged and swallowed, leaving any sub-results added before
        /// the failure.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector,CoilType coilType, double dRefVolt = -1, double doperFreq = -1 )
        {
            bool isValidated = false;
            try
            {
                // get the Operating Frequency
                QITestResult qITestResult_Test3c_Fop = new QITestResult("5.3.2.1_Test3c : Measure F(op) of AC signal ", (int)ResultTypeEnum.GeneralType);
                QITestResult qITestResult_Test3c_Vrec = new QITestResult("5.3.2.1_Test3c : Measure V(r) of DC signal #" + coilType.ToString(), (int)ResultTypeEnum.ComplianceType);


                List<QIMsg> qIMsgs = QIpacketcollector.qIMsgs;
                List<AssersionMsg> FWassersionMsgs = QIpacketcollector.FWassersionMsgs;

                // Without an ACSignalByBSUT message nothing is graded, and only a failing
                // frequency sub-result is added in the else branch.
                QIMsg FirstSignalByBSUT = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.ACSignalByBSUT);

                if (FirstSignalByBSUT != null)
                {
                    double Operating_F = -1;
                    AssersionMsg objfom = null;
                    double measuredFreqTime = -1;
                    // In automatic mode the frequency checkpoint lookup is given the BSUT
                    // message's index.
                    if (ModuleHelper.IsManualMode)
                        Operating_F = doperFreq;
                    else
                        objfom = m_ObjComm.objhelper.GetFrequencymsg(FWassersionMsgs, FirstSignalByBSUT.iMsgInd,out measuredFreqTime);

                    // validation part 
                    //get the  list of RectifiedVoltage out of the falling edge.

                    List<AssersionMsg> fallingassersionMsgs = qIvalidationhelpers[0].FWassersionMsgs.FindAll(x => x.msgType == MsgType.goodCheckPointWithReason);
                    // Tuples of averaged voltage, checkpoint start time and checkpoint message,
                    // built from helper 0, which is the same helper both callers pass in.
                    List<Tuple<double, double, AssersionMsg>> RectifiedVoltage = new List<Tuple<double, double, AssersionMsg>>();

                    for (int z = 0; z < fallingassersionMsgs.Count; z++)
                    {
                        if (fallingassersionMsgs[z].msgType == MsgType.goodCheckPointWithReason)
                        {
                            // Short-window average of ToPSU_VRec_CH_D, with a third argument of
                            // 0.0001, at each checkpoint's start.
                            double dRecVolt = FWAppObj.FWHost.RTDataManager.GetAverageValue(QISignalTypes.ToPSU_VRec_CH_D, fallingassersionMsgs[z].dStartTime, (double)0.0001d);
                            RectifiedVoltage.Add(new Tuple<double, double, AssersionMsg>(dRecVolt, fallingassersionMsgs[z].dStartTime, fallingassersionMsgs[z]));
                        }
                    }

                    // Picks the highest positive average; because vreval starts at 0, non-positive
                    // averages never win, and an equal later value does not replace an earlier
                    // one. The winner becomes objfom as well. Example: averages 0, 6.3 and 6.3
                    // select the second entry.
                    Tuple<double, double, AssersionMsg> vrectmeasured = null;
                    double vreval = 0;
                    for (int z = 0; z < RectifiedVoltage.Count; z++)
                    {
                        if (RectifiedVoltage[z].Item1 > vreval)
                        {
                            vrectmeasured = RectifiedVoltage[z];
                            vreval = RectifiedVoltage[z].Item1;
                            objfom = RectifiedVoltage[z].Item3;
                        }
                    }

                    // If no positive average exists but a frequency message does, the voltage
                    // sampling point falls back to that message's start time.
                    if (vrectmeasured == null && objfom != null)
                    {
                        // if there is no change in Rectified Votlage also update the valur based on frequency
                        double temprectaveltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(QISignalTypes.ToPSU_VRec_CH_D, objfom.dStartTime, (double)0.0001d);
                        vrectmeasured = new Tuple<double, double, AssersionMsg>(temprectaveltage, objfom.dStartTime, objfom);
                    }

                        // With no checkpoint from either source, a FAIL frequency sub-result is
                        // added and the method returns without a voltage sub-result. Otherwise the
                        // message's frequency overrides any manual doperFreq value.
                        if (objfom == null)
                        {
                            qITestResult_Test3c_Fop.UpdateTestResult(TestResult.FAIL);
                            qITestResult_Test3c_Fop.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                            qITestResult.AddTest(qITestResult_Test3c_Fop);
                            return false;
                        }
                        else
                            Operating_F = objfom.F_operatingFreq_KHz;

                        // -1 signals a frequency that was not measured.
                        if (Operating_F == -1)
                        {
                            qITestResult_Test3c_Fop.UpdateTestResult(TestResult.FAIL);
                            qITestResult_Test3c_Fop.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                            qITestResult.AddTest(qITestResult_Test3c_Fop);
                            return false;
                        }

                        // The test is exclusive at both ends of the lookup table entry for
                        // ModuleHelper.transmitterType, so a reading equal to a limit fails.
                        if (Operating_F > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue &&
                            Operating_F < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                            qITestResult_Test3c_Fop.UpdateTestResult(TestResult.PASS);
                        else
                            qITestResult_Test3c_Fop.UpdateTestResult(TestResult.FAIL);

                        // The frequency is printed with "###.##", for example 110.0 as "110" and
                        // 127.456 as "127.46".
                        qITestResult_Test3c_Fop.UpdateTestDesc("Transmitter Operating Frequency is : " + Operating_F.ToString("###.##") + "KHz, Limit["
                                                            + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~"
                                                            + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at "
                                                            + ModuleHelper.FormatTime(objfom.dStartTime), -1);

                        // Stores the frequency and the checkpoint's start time in the tester's
                        // measurement list.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency",
                             objfom.dStartTime.ToString(), Operating_F.ToString(), Measurement_Unit.ACFrequency, "K"));

                    // Ties the frequency sub-result to the checkpoint's packet index and timing.
                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_Test3c_Fop, objfom.GlobalPktIndex, objfom.dStartTime, objfom.dStopTime);
                    qITestResult.AddTest(qITestResult_Test3c_Fop);

                    // Automatic mode re-averages at the chosen time with 0.01 as the third
                    // argument, wider than the selection's 0.0001, so Vrec may differ from the
                    // winning value; manual mode uses dRefVolt.
                    if (vrectmeasured != null)
                    {
                        double Vrec = -1;
                        if (ModuleHelper.IsManualMode)
                            Vrec = dRefVolt;
                        else
                            Vrec = FWAppObj.FWHost.RTDataManager.GetAverageValue(QISignalTypes.ToPSU_VRec_CH_D, vrectmeasured.Item2, 0.01d);

                        // Pass/fail is set only for TPR_15Watt_Coil_3.
                        if (coilType == CoilType.TPR_15Watt_Coil_3)
                        {
                            // Inclusive band: 3.0 V and 15.0 V pass, while 2.99 V and 15.01 V
                            // fail.
                            if (Vrec < 3d || Vrec > 15d)
                            {
                                qITestResult_Test3c_Vrec.UpdateTestResult(TestResult.FAIL);
                                qITestResult_Test3c_Vrec.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 15V]," +
                                    " Measured regulated Voltage is " + ModuleHelper.FormatVolt(Vrec) + "Measured at " + ModuleHelper.FormatTime(objfom.dStartTime), -1);

                            }
                            else
                            {
                                qITestResult_Test3c_Vrec.UpdateTestResult(TestResult.PASS);
                                qITestResult_Test3c_Vrec.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 15V]," +
                                    " Measured regulated Voltage is " + ModuleHelper.FormatVolt(Vrec) + "Measured at " + ModuleHelper.FormatTime(objfom.dStartTime), -1);

                            }

                        }

                        // Unlike the grading above, the measurement and timing are recorded for
                        // any coil type once a voltage point exists.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage",
                                      objfom.dStartTime.ToString(), Vrec.ToString(), Measurement_Unit.DCVoltage, "None"));

                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult_Test3c_Vrec, objfom.GlobalPktIndex, objfom.dStartTime, objfom.dStopTime);
                    }

                    // Added whenever a BSUT ping was found, even when no voltage point existed and
                    // the sub-result was left ungraded.
                    qITestResult.AddTest(qITestResult_Test3c_Vrec);
                } // if(FirstSignalByBSUT != null)
                else
                {
                    // A missing BSUT ping is reported through the frequency sub-result only.
                    qITestResult_Test3c_Fop.UpdateTestResult(TestResult.FAIL);
                    qITestResult_Test3c_Fop.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.", -1);
       
                    qITestResult.AddTest(qITestResult_Test3c_Fop);
                }
            }
            catch(Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateSubtest () : "+coilType.ToString() + " _ " + ex?.ToString()); ;

            }
          return isValidated;
        }

        /// <summary>
        /// Walks adjacent pairs for an ACSignalByBSUT message followed by ACSignalByUSUT where the
        /// USUT stop minus the BSUT start is at least 42e-3. On the first such pair it averages
        /// ToPSU_VRec_CH_D at the BSUT stop plus 40e-3 and reports that time. Example: a BSUT stop
        /// at 2.010 gives a sample time of 2.050. With no such pair it returns -1 and a time of 0.
        /// </summary>
        private double dValidateRectifiedVoltage(List<QIMsg> qIMsgs, out double dmeasuredTime)
        {
            double dVrec = -1;
            dmeasuredTime = 0;
            // Stopping at Count - 1 keeps z + 1 in range; empty or single-message lists skip the
            // loop entirely.
            for (int z = 0; z < qIMsgs.Count - 1; z++)
            {
                if (qIMsgs[z].msgType == MsgType.ACSignalByBSUT)
                {
                    if (z + 1 < qIMsgs.Count)
                    {
                        if (qIMsgs[z + 1].msgType == MsgType.ACSignalByUSUT)
                        {
                            double fallingTime = qIMsgs[z + 1].dStopTime - (qIMsgs[z].dStartTime);
                            if (fallingTime >= (42e-3))
                            {
                                dVrec = FWAppObj.FWHost.RTDataManager.GetAverageValue(QISignalTypes.ToPSU_VRec_CH_D, qIMsgs[z].dStopTime + (40e-3), 1e-3);
                                dmeasuredTime = qIMsgs[z].dStopTime + (40e-3);
                                break;
                            }
                        }
                    }
                }
            }
            return dVrec;
        }

        /// <summary>
        /// Describes the one checkpoint automatic mode waits for: a goodCheckPointWithReason
        /// element for DemodulatedAnalogPing, with operator text for the received and
        /// not-yet-received states. The voltage selection in ValidateSubtest averages at these same
        /// checkpoints.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessageListELement = new List<StatusMessageElement>();

            StatusMessageElement elementmsgfom = new StatusMessageElement(MsgType.goodCheckPointWithReason, true, 3,
                                                              MsgDecodedEnum.DemodulatedAnalogPing);

            elementmsgfom.strReceivedExpData = "Tester measured Operating Frequency.";
            elementmsgfom.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            StatusMessageListELement.Add(elementmsgfom);
            return new StatusMessage(StatusMessageListELement, 3);
        }
    }

}
