using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_1_Test3d : iTestCase
    {

        #region "Class Variables"
        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one entry per run, holding its messages and coil;
        /// ValidateTest and ValidateSubtest read only index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region "Class Properties"
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion

        #region "Class Constructor"
        public TD_5_3_2_1_Test3d()
        {            
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();                      
        }
        #endregion

        #region "Public Methods"
        /// <summary>
        /// Always returns false. Start_Service is inside the try but Stop_Service follows the
        /// catch, so the service is stopped even when a later step throws.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool brtn = false;
            try
            {
                ObjComm.Start_Service(testObj.TestId, null, false, 95);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Prompt shown in manual mode, where the operator reads the voltage from the
                    // scope and types it into the message box.
                    string strmsg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.,"+Environment.NewLine+
                                    "Update Measured values."+Environment.NewLine;
                    string strdAppNoteHeadMsg = "Update Measured Rectified Voltage values ";                                                          
                    // In manual mode dReqv is the rectified voltage the operator types in the
                    // prompt (0 if left empty). dReqc stays 0: the frequency is read from the
                    // capture.
                    double dReqv = 0;
                    double dReqc = 0;                    
                    // Receives the frequency from GetFrequencymsg; only whether that call returns
                    // null is used here, not the value itself.
                    double doperaFreq = -1;
                    if(testCase.TestResultObject.m_IsSelected) { 
                            ObjComm.StartTestCase(6, 1, CoilType.EPT3, false,true,true);
                            ObjComm.Pol_UserInteractions(TestAction.scopeActivate, CoilType.NONE);
                            ObjComm.WaitFor(500, null, false, ObjComm.iFWmsupdateCount);
                            // Everything below depends on the move-object interaction returning
                            // true; otherwise this run stores no capture, and if no earlier run
                            // stored one, ValidateTest reports ERROR.
                            if(ObjComm.Pol_UserInteractions(TestAction.moveObject,CoilType.EPT3))
                            {                        
                                if (ModuleHelper.IsManualMode)
                                {
                                    FWAppObj.FWHost.ShowMessage(strmsg, testObj.TestCaseEnum.ToString(),MessageBoxButtons.OK,MessageBoxIcon.Information, Istextboxrequired: true);
                                    // A non-numeric entry makes TryParse fail and leaves dReqv at
                                    // 0, which would fail the 3 V to 9 V check.
                                    double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out dReqv);
                                }
                                else
                                {
                                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, this.AddStatusMsgs());
                                    // A null frequency packet after the first wait prompts the
                                    // operator to re-place the coil and waits once more; there is
                                    // no third attempt, and whether the retry worked is only
                                    // judged during grading.
                                    if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out doperaFreq) == null)//indicates the tester not yet ready to measure operating frequency
                                    {
                                        FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then click OK.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, this.AddStatusMsgs());
                                    }
                                }                                             
                                // A skip sets NA, which ValidateTest turns into UNCERTAIN without
                                // grading; the capture is still stored below.
                                if (ModuleHelper.IsSkip_testCase)
                                {
                                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped",1);                                
                                }
                                // Stored in both modes, since manual grading below and
                                // ValidateTest both read index 0 of this list.
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.EPT3));
                                if (ModuleHelper.IsManualMode)
                                {                                
                                    // qITestResult is the same object as
                                    // testCase.TestResultObject, so the result ValidateSubtest
                                    // leaves on it is written back through UpdateTestResult. The
                                    // operator's voltage and a frequency of 0 are passed in.
                                    QITestResult qITestResult = testCase.TestResultObject;
                                    ValidateSubtest(qITestResult, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR, dReqv, dReqc);                              
                                    testCase.TestResultObject.UpdateTestResult(qITestResult.TestResult);
                                }                                                         
                        }
                    }
                    ObjComm.WaitFor(500);
                }                           
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ExecuteTestcase () :  _ "+ ex?.ToString());
            }
            ObjComm.Stop_Service(testObj.TestId);
             return brtn;
        }
        /// <summary>
        /// Grades only in automated mode, since manual mode already graded inside ExecuteTestcase.
        /// An NA (skipped) result becomes UNCERTAIN by direct assignment, and an empty capture list
        /// gives ERROR.
        /// </summary>
        public bool ValidateTest()
        {
            bool brtn = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestResult = testCase.TestResultObject;
                    if (qITestResult.TestResult == TestResult.NA)
                    {
                        qITestResult.TestResult = TestResult.UNCERTAIN;

                    }
                    else
                    {
                        ValidateSubtest(qITestResult, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR);
                        testCase.TestResultObject.UpdateTestResult(qITestResult.TestResult);                   
                    }                    
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return brtn;
        }

        /// <summary>
        /// Appends the frequency sub-result and, unless that errors out, the rectified-voltage
        /// sub-result to qITestResult. dRefVolt and doperFreq are read only in manual mode. Returns
        /// false on every path; exceptions are logged with the coil type.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector, CoilType coilType, double dRefVolt = -1, double doperFreq = -1)
        {
            bool brtn = false;
            try
            {
                //TD_5_3_2_1 Subtest for range of Operating Frequency fop
                QITestResult QILowerRange = new QITestResult("5.3.2.1_Test3d : Measure F(op) of AC signal ", 1);
                //TD_5_3_2_1 Subtest for Measure V(r) of DC signal (TPR only)
                QITestResult QIRatedRange = new QITestResult("5.3.2.1_Test3d : Measure V(r) of DC signal #" + coilType.ToString(), 2);
                List<QIMsg> packets = QIpacketcollector.qIMsgs;
                List<AssersionMsg> Messages = QIpacketcollector.FWassersionMsgs;

                // Without this Regulation-category A01B message no checks run, and only an ERROR
                // frequency row is added in the final else.
                QIMsg QImsg = m_ObjComm.objhelper.GetQImessage(packets, true, MsgType.A01B, MsgCategory.Regulation);
                if (QImsg != null)
                {
                    double doperationFreq = -1;
                    AssersionMsg pktDetails = null;
                    double dnegP = -1;
                    //computing Frequency
                    if (ModuleHelper.IsManualMode)
                    {
                        // This manual value is replaced from pktDetails further down whenever
                        // grading continues, so the reported frequency comes from a packet in both
                        // modes.
                        doperationFreq = doperFreq;
                    }
                    else
                    {
                        // dnegP is later passed to GetAverageValue in the position where the A00D
                        // readings pass a start time; in manual mode it stays -1 and is not used.
                        pktDetails = m_ObjComm.objhelper.GetFrequencymsg(Messages, QImsg.iMsgInd, out dnegP);
                    }
                    
                    // Reads the A00D messages from the first stored capture, the same object both
                    // callers pass as QIpacketcollector.
                    var packetwithtime = qIvalidationhelpers[0].FWassersionMsgs.FindAll(x => x.msgType == MsgType.A00D);
                    List<Tuple<double, double, AssersionMsg>> PowerMsginTime = new List<Tuple<double, double, AssersionMsg>>();



                    for (int i = 0; i < packetwithtime.Count; i++)
                    {
                        if (packetwithtime[i].msgType == MsgType.A00D)
                        {
                            // Pairs each A00D message with the average VOUT around its start time,
                            // using a window argument of 0.0001.
                            double value = FWAppObj.FWHost.RTDataManager.GetAverageValue((byte)RTDataID.VOUT, packetwithtime[i].dStartTime, 0.0001);

                            PowerMsginTime.Add(new Tuple<double, double, AssersionMsg>(value, packetwithtime[i].dStartTime, packetwithtime[i]));
                        }

                    }

                    Tuple<double, double, AssersionMsg> FinalpacketwithtimeVout = null;
                    double Vout = 0;
                    // Keeps the A00D message with the highest VOUT. The comparison is strict and
                    // starts at 0, so ties keep the earlier message and readings of 0 or below are
                    // never chosen. Example: VOUT 2.1, 5.4, 5.4 selects the second message, which
                    // then replaces pktDetails.
                    for (int i = 0; i < PowerMsginTime.Count; i++)
                    {
                        if (PowerMsginTime[i].Item1 > Vout)
                        {
                            FinalpacketwithtimeVout = PowerMsginTime[i];
                            Vout = PowerMsginTime[i].Item1;
                            pktDetails = PowerMsginTime[i].Item3;
                        }

                    }

                    // When no A00D reading was above 0, the packet from GetFrequencymsg (automated
                    // mode only) is used instead, with its own VOUT average.
                    if (FinalpacketwithtimeVout == null && pktDetails != null)
                    {
                        double LVA = FWAppObj.FWHost.RTDataManager.GetAverageValue((byte)RTDataID.VOUT, pktDetails.dStartTime, 0.0001);
                        FinalpacketwithtimeVout = new Tuple<double, double, AssersionMsg>(LVA, pktDetails.dStartTime, pktDetails);
                    }






                    // With no packet from either source the frequency row is ERROR and the voltage
                    // row is never added.
                    if (pktDetails == null)
                    { 
                        QILowerRange.UpdateTestResult(TestResult.ERROR);
                        QILowerRange.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                        qITestResult.AddTest(QILowerRange);
                        return false;

                    }
                    else
                    {
                        doperationFreq = pktDetails.F_operatingFreq_KHz;
                        
              
                        // A frequency of -1 is treated as a failed measurement and gives the same
                        // ERROR as a missing packet.
                        if (doperationFreq == -1)
                        {
                            QILowerRange.UpdateTestResult(TestResult.ERROR);
                            QILowerRange.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", -1);
                            qITestResult.AddTest(QILowerRange);
                            return false;
                        }
                    }
                    
                    // Both limits from the transmitter-type entry are exclusive: with limits of,
                    // say, 100 and 150, a reading of 150 fails and 149.99 passes. The description
                    // prints the value with "###.##".
                    if (doperationFreq > m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && doperationFreq < m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                    {
                        QILowerRange.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        QILowerRange.UpdateTestResult(TestResult.FAIL);
                        
                    }

                    QILowerRange.UpdateTestDesc("Transmitter Operating Frequency is : " + doperationFreq.ToString("###.##")
                      + "KHz, Limit[" + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~"
                    + m_ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at "
                    + ModuleHelper.FormatTime(pktDetails.dStartTime), -1);
                    // Records the frequency with its packet start time in the measurement list of
                    // m_ObjComm; the timing map then links this row to the packet's index and
                    // start and stop times.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency", pktDetails.dStartTime.ToString(),
                        doperationFreq.ToString(), Measurement_Unit.MegaHz, "K"));

                    ModuleHelper.Map_TestResult_Index_Timing(QILowerRange, pktDetails.GlobalPktIndex, pktDetails.dStartTime, pktDetails.dStopTime);


                    qITestResult.AddTest(QILowerRange);

                    
                        // FinalpacketwithtimeVout is always set once pktDetails is non-null, so
                        // this block runs whenever grading gets this far.
                        if (FinalpacketwithtimeVout != null)
                        {
                        double dmeastimeV = -1;


                        // Manual mode uses the operator's voltage. Automated mode averages VOUT at
                        // dnegP with a 0.01 window, not at the packet chosen above, whose start
                        // time only appears in the description.
                        if (ModuleHelper.IsManualMode)
                            dmeastimeV = dRefVolt;
                        else
                            dmeastimeV = FWAppObj.FWHost.RTDataManager.GetAverageValue((byte)RTDataID.VOUT, dnegP, 0.01);

                        // Graded only for EPT3; for any other coil the voltage row is still added
                        // below, with no result set by this method.
                        if (coilType == CoilType.EPT3)
                        {
                            // The range is inclusive: 3.0 and 9.0 pass, while 2.99 or 9.01 fail.
                            if (dmeastimeV < 3 || dmeastimeV > 9)
                            {
                                QIRatedRange.UpdateTestResult(TestResult.FAIL);
                                QIRatedRange.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dmeastimeV) + "Measured at " + ModuleHelper.FormatTime(pktDetails.dStartTime), -1);
                            }
                            else
                            {
                                QIRatedRange.UpdateTestResult(TestResult.PASS);
                                QIRatedRange.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dmeastimeV) + "Measured at " + ModuleHelper.FormatTime(pktDetails.dStartTime), -1);
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", pktDetails.dStartTime.ToString(),
                          dmeastimeV.ToString(), Measurement_Unit.Volt, "None"));
                            ModuleHelper.Map_TestResult_Index_Timing(QIRatedRange, pktDetails.GlobalPktIndex, pktDetails.dStartTime, pktDetails.dStopTime);
                        }

                        

                    }
                    qITestResult.AddTest(QIRatedRange);


                }
                else
                {
                    QILowerRange.UpdateTestResult(TestResult.ERROR);
                    QILowerRange.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.", -1);
                    qITestResult.AddTest(QILowerRange);
                }
                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateSubtest () : " + coilType.ToString() + " _ " + ex?.ToString());
            }
            return brtn;



        }

        /// <summary>
        /// Builds a fresh status definition for the waits in ExecuteTestcase: one A00D element
        /// whose texts report whether the tester has measured the operating frequency.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.A00D, true, 3, MsgDecodedEnum.QiWithPower);
            statusMessageElement.strReceivedExpData = "Tester measured Operating Frequency.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";

            statusMessageElements.Add(statusMessageElement);
            return new StatusMessage(statusMessageElements, 3);

        }
        #endregion
    }
}
