/*
 * Runs the signal strength part of Digital Ping in up to two runs. The first run uses a
 * LowCapacitance coil for Test_5. For MPP profiles a second run uses a coil picked by potential
 * power for Test_5a; for other profiles the second sub-test is marked NA. Each run stores its
 * captured messages as a QIvalidationhelper tagged with its sub-test enum. The parameterless
 * ValidateTest matches each helper to its TestList entry by that tag. ValidateTest(QITestResult,
 * QIvalidationhelper, ...) then grades five points: ping phase timing, an 11-bit preamble,
 * identification and configuration timing, operating frequency against transmitter limits, and
 * rectified voltage between 3 and 9 V. ValidateTest_old grades the same points by direct message
 * searches instead of phases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_3_Digital_Ping_Signal_Strength : iTestCase
    {
        #region Private class Members

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Helpers are told apart by CompSubtestEnum in automatic validation, while the manual path
        /// takes index 0, the Test_5 run.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region Public read only  parameters

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructor

        public TD_5_3_2_3_Digital_Ping_Signal_Strength()
        {
            
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

           
        }
        #endregion
        public bool ExecuteTestcase()
        {
            bool status = false;

            // The try covers the whole sequence. Stop_Service sits after the catch, so it runs
            // even when a step throws.
            try
            {
                
                CoilType coiltype = CoilType.LowCapacitance;
                ObjComm.Start_Service(testObj.TestId, null, false , 95);

              
                // An empty TestList skips both runs. The MPP branch below also indexes
                // TestList[1], so a list with one entry throws there; the exception is caught and
                // logged.
                if (testCase.TestResultObject.TestList.Count > 0)
                {
                    string strMessage1 = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 10ms of Signal Strength Packet.," + Environment.NewLine +
                                                "Update Measured values." + Environment.NewLine;
                    string strMsg1 = "Update Measured Rectified Voltage values ";
                    double dRectfiedVolt = 0;
                    double dOpeFrquency = 0;
                    double dOpeFrquencyTime = 0;




                    // Entry 0 is the Test_5 run with the LowCapacitance coil.
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {


                        ObjComm.StartTestCase(8, (int)TestType.COMP, coiltype, false, true);


                        // Send Tester Signal
                        ObjComm.Pol_UserInteractions(TestAction.CoilInitiateSignal, coiltype, true);


                        // Delay: 500 ms 
                        ObjComm.WaitFor(500);

                        bool bretStatu = ObjComm.Pol_UserInteractions(TestAction.CheckForBSUTInitiateSignal, coiltype, true);
                        // If the BSUT initiate check fails, no Test_5 helper is stored, and
                        // automatic validation has nothing to grade for this run.
                        if (bretStatu)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                FWAppObj.FWHost.ShowMessage(strMessage1, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }
                            else
                            {
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                                // Searches the live stream from index 0 for a frequency message.
                                // If none is found, the operator is asked to remove the coil, and
                                // the wait is repeated once.
                                if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dOpeFrquencyTime) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and click OK.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }

                            // Skipping marks the sub-test, but the capture below is still stored.
                            if(ModuleHelper.IsSkip_testCase)
                            {

                                testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped");
                            }

                            // Snapshot of the messages captured for this run, tagged Test_5 so
                            // that ValidateTest can route it.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_5 , coiltype));

                            if (ModuleHelper.IsManualMode)
                            {
                                // Manual mode grades now, with the frequency and voltage locals,
                                // and copies the sub-test result to the overall result.
                                ValidateTest(testCase.TestResultObject.TestList[0], qIvalidationhelpers[0], dOpeFrquency, dRectfiedVolt);
                                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestList[0].TestResult);

                            }
                        }
                    }

                    // Only the MPP profile gets the second run.
                    if(TeldeVio.QIHelper._dutProfile == DutProfile.MPP)
                    {
                        // Enum comparison by underlying value: a power at or above TwoToFiveWatts
                        // picks LargeCapacitance, and a lower power picks CLM_32mm.
                        if (!(ModuleHelper.potentialPower < PotentialPower.TwoToFiveWatts))
                            coiltype = CoilType.LargeCapacitance;
                        else
                            coiltype = CoilType.CLM_32mm;

                        // This run does not branch on manual mode, and it waits without a status
                        // message list. Its Test_5a helper is graded only by the parameterless
                        // ValidateTest, which acts in automatic mode only.
                        if (testCase.TestResultObject.TestList[1].m_IsSelected)
                        {
                            ObjComm.StartTestCase(8, (int)TestType.COMP, coiltype, false, true);


                            // Send Tester Signal
                            ObjComm.Pol_UserInteractions(TestAction.CoilInitiateSignal, coiltype, true);


                            // Delay: 500 ms 
                            ObjComm.WaitFor(500);

                            bool bretStatu = ObjComm.Pol_UserInteractions(TestAction.CheckForBSUTInitiateSignal, coiltype, true);

                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount);


                            if (ModuleHelper.IsSkip_testCase)
                            {

                                testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped");
                            }

                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_5a , coiltype));



                        }

                    }
                    else
                    {
                        // Profiles other than MPP mark entry 1 as NA.
                        testObj.TestResultObject.TestList[1].UpdateTestResult(TestResult.NA);

                        testObj.TestResultObject.TestList[1].UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_3_2_3_Digital_Ping_Signal_Strength-> ExecuteTestcase()" + ex);

            }

            // Stop Service
            ObjComm.Stop_Service(testObj.TestId, null, false);
            return status;
        }

        /// <summary>
        /// Grades the first helper by direct message searches and appends each sub-result to
        /// testCase.TestResultObject. It returns early when the signal strength, identification or
        /// configuration packet is missing, or when the frequency message is missing.
        /// </summary>
        public bool ValidateTest_old()
        {
            bool status = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    List<QIMsg> qIMsgs = qIvalidationhelpers[0].qIMsgs;

                    List<AssersionMsg> FWassersionMsgs = qIvalidationhelpers[0].FWassersionMsgs;


                    // Ttest  - 4 : Signal Strength packet
                    QITestResult qiTest = new QITestResult("5.3.2.3.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);

                    QIMsg srtmsg = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.CP_DIGITAL_PING_RESPONSE_DETECTED, MsgCategory.UnSpecified, 0, 0);
                    QIMsg StrngMsg = null;
                    if (srtmsg != null)
                    {
                        // The search starts at the ping's index, so it finds a signal strength
                        // packet after that ping. The next step then re-anchors srtmsg to the last
                        // ping before that packet.
                        StrngMsg = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.SignalStrength, MsgCategory.ProprietaryAnalog, 0, srtmsg.iSubtestmsgind);
                        if (StrngMsg != null)
                        {

                            srtmsg = ObjComm.objhelper.GetPrevQImessage(qIMsgs, true, MsgType.CP_DIGITAL_PING_RESPONSE_DETECTED, MsgCategory.UnSpecified, 0, StrngMsg.iSubtestmsgind);

                            double dSTrMsgtime = StrngMsg.dStartTime - srtmsg.dStartTime;
                            // Window is 39–41 ms inclusive: a ping at 1.000 s and a packet at
                            // 1.040 s give 0.040, which is a PASS. Outside the window the result
                            // is INCOMPLETE, not FAIL.
                            if (dSTrMsgtime >= 39 / 1000.0 && dSTrMsgtime <= 41 / 1000.0)
                            {
                                qiTest.UpdateTestResult(TestResult.PASS);
                                qiTest.UpdateTestDesc("Tester initiate messsages at " + ModuleHelper.FormatTime(dSTrMsgtime) + " after BSUT initiate Digital Ping.");
                            }
                            else
                            {
                                qiTest.UpdateTestResult(TestResult.INCOMPLETE);
                                qiTest.UpdateTestDesc("Tester initiate messsages at " + ModuleHelper.FormatTime(dSTrMsgtime) + " after BSUT initiate Digital Ping.");
                            }
                        }

                        else
                        {
                            qiTest.UpdateTestResult(TestResult.INCOMPLETE);
                            qiTest.UpdateTestDesc("Tester Could not initiated  signal Strength messsage, verify setup and re-run");
                        }

                    }
                    else
                    {
                        qiTest.UpdateTestResult(TestResult.FAIL);
                        qiTest.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.");
                    }


                    testCase.TestResultObject.AddTest(qiTest);


                   // Subtest b

                    QITestResult qiTest1 = new QITestResult("5.3.2.3.4(1.b): 11 bit Preamble checking", 2);
                    // Uses the packet found for sub-test a; if none was found there, the preamble
                    // check is INCOMPLETE.
                    if (StrngMsg != null)
                    {
                        if (StrngMsg.PreambleCount == 11)
                            qiTest1.UpdateTestResult(TestResult.PASS);
                        else
                            qiTest1.UpdateTestResult(TestResult.INCOMPLETE);

                        qiTest1.UpdateTestDesc("Tester set [" + StrngMsg.PreambleCount.ToString() + "] Preamble bits .");
                    }
                    else
                    {
                        qiTest1.UpdateTestResult(TestResult.INCOMPLETE);
                        qiTest1.UpdateTestDesc("Tester Could not initiated  signal Strength messsage, verify setup and re-run");
                    }

                    testCase.TestResultObject.AddTest(qiTest1);

                 // Subtest c
                   
                    QITestResult qiTest2 = new QITestResult("5.3.2.3_4(1.c): Verify Signal Strength packet", 3);

                    // Searches again from index 0, so this sub-test does not depend on a ping
                    // having been found.
                    StrngMsg = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.SignalStrength, MsgCategory.ProprietaryAnalog, 0, 0);
                    if (StrngMsg != null)
                    {
                        qiTest2.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        qiTest2.UpdateTestResult(TestResult.INCOMPLETE);
                        qiTest2.UpdateTestDesc("Tester Could not initiated signal Strength messsage, verify setup and re-run");
                        testCase.TestResultObject.AddTest(qiTest2);
                        return status;
                    }

                    testCase.TestResultObject.AddTest(qiTest2);



                    // Subtest d

                    QITestResult qiTestid = new QITestResult("5.3.2.3.4(1.d): Verify Identification packet", 4);
                    // The identification search begins at the signal strength packet, and
                    // GetPrevQImessage then picks the signal strength packet nearest before it.
                    var IdMsg = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.Identification, MsgCategory.ProprietaryAnalog, 0, StrngMsg.iSubtestmsgind);
                    if (IdMsg != null)
                    {

                        StrngMsg = ObjComm.objhelper.GetPrevQImessage(qIMsgs, true, MsgType.SignalStrength, MsgCategory.ProprietaryAnalog, 0, IdMsg.iSubtestmsgind);
                        qiTestid.UpdateTestResult(TestResult.PASS);
                        // Gap from the end of the signal strength packet to the identification
                        // header. The range is 14 ms inclusive up to 15.5 ms exclusive: 0.0148
                        // passes and 0.0155 is INCOMPLETE.
                        double dIsMTime = (IdMsg.dStartheaderTime - StrngMsg.dStopTime);
                        if (dIsMTime >= 14 / 1000.0 && dIsMTime < 15.5 / 1000.0)
                            qiTestid.UpdateTestResult(TestResult.PASS);
                        else
                            qiTestid.UpdateTestResult(TestResult.INCOMPLETE);

                        qiTestid.UpdateTestDesc("Tester initiate identification message at " + ModuleHelper.FormatTime(dIsMTime) + " after Signal Strength message.");
                    }
                    else
                    {
                        qiTestid.UpdateTestResult(TestResult.INCOMPLETE);
                        qiTestid.UpdateTestDesc("Tester Could not initiated Identification messsage, verify setup and re-run");
                        testCase.TestResultObject.AddTest(qiTestid);
                        return status;
                    }

                    testCase.TestResultObject.AddTest(qiTestid);



                    // Subtest e

                    QITestResult qiTestconfig = new QITestResult("5.3.2.3.4(1.e): Configuration packet", 4);
                    // The same 14–15.5 ms rule is applied from the end of identification to the
                    // configuration header.
                    var CgMsg = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.Configuration, MsgCategory.ProprietaryAnalog, 0, IdMsg.iSubtestmsgind);
                    if (CgMsg != null)
                    {

                        IdMsg = ObjComm.objhelper.GetPrevQImessage(qIMsgs, true, MsgType.Identification, MsgCategory.ProprietaryAnalog, 0, CgMsg.iSubtestmsgind);
                        double dIsMTime = (CgMsg.dStartheaderTime - IdMsg.dStopTime);
                        if (dIsMTime >= 14 / 1000.0 && dIsMTime < 15.5 / 1000.0)
                            qiTestconfig.UpdateTestResult(TestResult.PASS);
                        else
                            qiTestconfig.UpdateTestResult(TestResult.INCOMPLETE);

                        qiTestconfig.UpdateTestDesc("Tester initiate Configuration message at " + ModuleHelper.FormatTime(dIsMTime) + " after Identification message.");
                    }
                    else
                    {
                        qiTestconfig.UpdateTestResult(TestResult.INCOMPLETE);
                        qiTestconfig.UpdateTestDesc("Tester Could not initiated Configuration message, verify setup and re-run");
                        testCase.TestResultObject.AddTest(qiTestconfig);
                        return status;
                    }


                    testCase.TestResultObject.AddTest(qiTestconfig);



                    // Ttest 5 : Operating Frequency
                    QITestResult qiTest5 = new QITestResult("5.3.2.3.4(3.a) : Measure F(op) of AC signal ", 1);


                    // Frequency and voltage are graded only when a ping was found in sub-test a.
                    if (srtmsg != null)
                    {
                        double dSigstr = -1;
                        // The out value is the frequency message time, which anchors the voltage
                        // average.
                        AssersionMsg Freqmsg = m_ObjComm.objhelper.GetFrequencymsg(FWassersionMsgs, 0, out dSigstr);

                        if (Freqmsg == null)
                        {
                            qiTest5.UpdateTestResult(TestResult.INCOMPLETE);
                            qiTest5.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required");
                            testCase.TestResultObject.AddTest(qiTest5);
                            return false;
                        }
                        double dFreq = Freqmsg.F_operatingFreq_KHz;

                        // Both limits are strict and come from TrasnmitterLookupTable for the
                        // current transmitter type, so a reading equal to either limit is a FAIL.
                        if (dFreq > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue &&
                            dFreq < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                            qiTest5.UpdateTestResult(TestResult.PASS);
                        else
                            qiTest5.UpdateTestResult(TestResult.FAIL);

                        qiTest5.UpdateTestDesc("Transmitter Operating Frequency is : " + dFreq.ToString() + "KHz");
                        testCase.TestResultObject.AddTest(qiTest5);



                    // Ttest 6 : Rectified voltage

                        QITestResult qiTest6 = new QITestResult("5.3.2.3.4(3.b) : Measure V(r) of DC signal ", 2);

                        // Averages from the frequency message time with a 0.010 span, matching the
                        // 10 ms named in the operator prompt.
                        double dVoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, dSigstr, 0.010);

                        // 3 and 9 V themselves pass; for example 2.9 V is INCOMPLETE.
                        if (dVoltage < 3 ||
                            dVoltage > 9)
                        {
                            qiTest6.UpdateTestResult(TestResult.INCOMPLETE);
                            qiTest6.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " +
                                ModuleHelper.FormatVolt(dVoltage));
                        }
                        else
                        {
                            qiTest6.UpdateTestResult(TestResult.PASS);
                            qiTest6.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " +
                                ModuleHelper.FormatVolt(dVoltage));
                        }

                        testCase.TestResultObject.AddTest(qiTest6);

                    }
                    else
                    {
                        qiTest5.UpdateTestResult(TestResult.FAIL);
                        qiTest5.UpdateTestDesc("BSUT could not initiated Signal Strength Packet, verify capture and re-run if required.");
                        testCase.TestResultObject.AddTest(qiTest5);

                    }
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Tester unable to run the test case, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_3_2_3_Digital_Ping_Signal_Strength-> ValidateTest()" + ex);

            }
            return status;
        }
        /// <summary>
        /// Acts only in automatic mode. Each helper is matched to the TestList entry with the same
        /// m_SubtestEnum, and the overall result is updated after each one, so a matching entry
        /// must exist for every stored helper.
        /// </summary>
        public bool ValidateTest()
        {
            bool status = false;
            if(!ModuleHelper.IsManualMode)
            {
                for(int i = 0 ; i < qIvalidationhelpers.Count ; i++)
                {

                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_5)
                    {
                        QITestResult QI = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_5);
                        ValidateTest(QI, qIvalidationhelpers[i]);
                        testCase.TestResultObject.UpdateTestResult(QI.TestResult);
                    }
                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_5a)
                    {
                        QITestResult QIa = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_5a);
                        ValidateTest(QIa, qIvalidationhelpers[i]);
                        testCase.TestResultObject.UpdateTestResult(QIa.TestResult);

                    }


                }
     
            }

            return status;
        }


        /// <summary>
        /// dOpepFeq and dRectVolt are read only in manual mode; their -1 defaults let the frequency
        /// step detect that no value was given.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper , double dOpepFeq = -1 , double dRectVolt = -1)
        {
            bool status = false;
            try
            {
                    // Ping phase
                    QITestResult qiTestping = new QITestResult("5.3.2.3.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);

                    QITestResult qiTestPreamble = new QITestResult("5.3.2.3.4(1.b) : 11 bit Preamble checking", 2);

                    QITestResult qiTestIdAndConfg = new QITestResult("5.3.2.3.4(1.c) : Verify Identification and Configuration packet", 3);

                    QITestResult qiTest5 = new QITestResult("5.3.2.3.4(3.d) : Measure F(op) of AC signal ", 4);

                    QITestResult qiTest6 = new QITestResult("5.3.2.3.4(3.e) : Measure V(r) of DC signal ", 5);

                    QIMsg DigitalpingTermPkt = null;

                    // First finds an Identification_and_Configuration phase, then steps back from
                    // its index to the Ping_Phase before it. The ping phase graded is therefore
                    // the one that led into identification.
                    QIPhaseControl ExptPingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration,0,2);

                    if (ExptPingPhase != null)
                    {
                        // If no ping phase precedes it, only the identification and configuration
                        // sub-result is added, as a FAIL.
                        ExptPingPhase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase,ExptPingPhase.index);
                        if(ExptPingPhase != null)
                        {

                            AssersionMsg FWassersionMsgs = null;

                            // This signal strength packet anchors both the identification timing
                            // and the start index of the frequency search below.
                            DigitalpingTermPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(ExptPingPhase, MsgType.SignalStrength);

                            // Subtest - 5a : Initiate Tester Signal Strength packet
                            m_ObjComm.objhelper.ValidatepingPhase(qiTestping, ExptPingPhase);

                            // Subtest  - 5B : Sequent Preamble Checking
                           
                            m_ObjComm.objhelper.ValidatePreamble(qiTestPreamble, ExptPingPhase ,11);

                            // Ping timing and preamble results are added before the later steps,
                            // so they remain even if a later step returns early.
                            qITest.AddTest(qiTestping);
                            qITest.AddTest(qiTestPreamble);


                            


                                    // Subtest  - 5C : ID & Config Packet.

                                    ExptPingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, ExptPingPhase.index , 0 );

                            // The identification and configuration phase is looked up again, this
                            // time from the ping phase's index, so the packet is taken from the
                            // phase after this ping.
                            QIMsg DigitalpingTermPkt1 = ObjComm.objhelper.GetExpectedPacketfromPhase(ExptPingPhase, MsgType.Identification); 

                            

                            // Checks the gap from the signal strength packet to the identification
                            // packet against 14 ms.
                            m_ObjComm.objhelper.validateTimingbetweenMsgs(qiTestIdAndConfg , DigitalpingTermPkt, DigitalpingTermPkt1 , 14d/1000.0);

                            m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(qiTestIdAndConfg, ExptPingPhase,new List<MsgType>() { MsgType.Identification , MsgType.Configuration }, 14 , true);

                            qITest.AddTest(qiTestIdAndConfg);

                            // Subtest 5c: Measure Frequency

                            double dOpeFeq = -1;
                            double sigstr = -1;
                            
                            // Only frequency messages from the signal strength packet onward
                            // are considered, in both modes: the message places both steps. The
                            // time returned also anchors the voltage average below.
                            FWassersionMsgs = m_ObjComm.objhelper.GetFrequencymsg(qIvalidationhelper.FWassersionMsgs, DigitalpingTermPkt.iMsgInd, out sigstr);
                            // No frequency message means both the frequency and voltage
                            // sub-results are skipped; only an INCOMPLETE frequency result is
                            // added.
                            if (FWassersionMsgs == null)
                            {
                                qiTest5.UpdateTestResult(TestResult.INCOMPLETE);
                                qiTest5.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.");
                                qITest.AddTest(qiTest5);
                                return false;
                            }
                            if (ModuleHelper.IsManualMode)
                                dOpeFeq = dOpepFeq;
                            else
                                dOpeFeq = FWassersionMsgs.F_operatingFreq_KHz;

                            // -1 marks a missing value: the manual default, or a frequency message
                            // that carries -1.
                            if (dOpeFeq == -1)
                            {
                                qiTest5.UpdateTestResult(TestResult.INCOMPLETE);
                                qiTest5.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.");
                                qITest.AddTest(qiTest5);
                                return false;
                            }

                            // Same strict transmitter limits as ValidateTest_old; the description
                            // also shows both limits and the time of the message.
                            if (dOpeFeq > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue &&
                                dOpeFeq < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                                qiTest5.UpdateTestResult(TestResult.PASS);
                            else
                                qiTest5.UpdateTestResult(TestResult.FAIL);

                            qiTest5.UpdateTestDesc("Transmitter Operating Frequency is : " + dOpeFeq.ToString("###.##") + "KHz, Limit [" +
                                ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~ " +
                                ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(FWassersionMsgs.dStartTime));
                            qITest.AddTest(qiTest5);


                        // Sub test 6 : Measure Rectified voltage

                        double dVoltage = -1;

                        // Manual mode takes the given voltage; automatic mode averages from the
                        // frequency message time, as ValidateTest_old does.
                        if (ModuleHelper.IsManualMode)
                            dVoltage = dRectVolt;
                        else
                            dVoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, sigstr, 0.010);

                        // Inclusive 3–9 V range; a reading outside it is INCOMPLETE, not FAIL.
                        if (dVoltage < 3 ||
                            dVoltage > 9)
                        {
                            qiTest6.UpdateTestResult(TestResult.INCOMPLETE);
                            qiTest6.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " +
                                ModuleHelper.FormatVolt(dVoltage) + "Measured at " + ModuleHelper.FormatTime(FWassersionMsgs.dStartTime));
                        }
                        else
                        {
                            qiTest6.UpdateTestResult(TestResult.PASS);
                            qiTest6.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " +
                                ModuleHelper.FormatVolt(dVoltage) + "Measured at " + ModuleHelper.FormatTime(FWassersionMsgs.dStartTime));
                        }

                        qITest.AddTest(qiTest6);

                            
                        }
                        else
                        {
                            qiTestIdAndConfg.UpdateTestResult(TestResult.FAIL);
                            qiTestIdAndConfg.UpdateTestDesc("BSUT not entered into Ping phase, verify setup and re-run");
                            qITest.AddTest(qiTestIdAndConfg);
                        }

                    }
                    else
                    {
                        // No identification and configuration phase at all: only the ping
                        // sub-result is added, as a FAIL.
                        qiTestping.UpdateTestResult(TestResult.FAIL);
                        qiTestping.UpdateTestDesc("BSUT not entered into Identification and Configuration phase, verify setup and re-run");
                        qITest.AddTest(qiTestping);
                    }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; sub-results added before the fault stay
                // on qITest.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_3_2_3_Digital_Ping_Signal_Strength -> ValidateTest() " 
                    + ex);
            }
            return status;
        }

        /// <summary>
        /// The automatic wait list expects an Identification message, which shows the tester has
        /// reached the identification and configuration phase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> lst_StatusMsg = new List<StatusMessageElement>();

            StatusMessageElement sd = new StatusMessageElement(MsgType.Identification, false, 1);
            sd.strReceivedExpData = "Tester entered Identification and Configuration phase.";
            sd.strNotreceivedExpData = "Tester yet to enter Identification and Configuration phase, please adjust the coil !";
            lst_StatusMsg.Add(sd);

          
                return new StatusMessage(lst_StatusMsg, 3);
        }
    }
}
