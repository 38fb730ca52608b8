/*
 * Runs one Qi FOD compliance case for EPP transmitters. It first searches for a foreign-object
 * position at which the transmitter keeps power transfer going, then repeatedly loads the receiver
 * while the thermomux tracks the foreign object's peak temperature. It also checks the FOD values
 * the tester sent during negotiation. ExecuteTestcase drives the flow: it starts a stream capture,
 * calls findCriticalPosition, loops on RUN_Load, stops the capture and stores the captured
 * messages in qIvalidationhelpers. The ValidateTest overloads then rename the capture and grade
 * the stored messages. The instance fields iFWmsgCount, iQimsgCount, icount, MaxLoad and
 * IterateCount carry state between these calls, so one instance is meant to be used for one run in
 * that order.
 */
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Implements iTestCase, so the host gets results through testCase.TestResultObject and the
    /// added sub-tests, not through the bool return values.
    /// </summary>
    public class TD_10_1_12_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2a : iTestCase
    {
        /// <summary>
        /// Backing field for testCase; ExecuteTestcase reads it through both names, so both refer
        /// to the same details object.
        /// </summary>
        TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Tester communication object taken from QI_TesterCommCfg.GetTesterCommCfgObject in the
        /// constructor; all stream, tester and wait calls go through it.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Each ExecuteTestcase run that starts a capture adds one helper with the messages from
        /// Getupdatedmsgs; ValidateTest reads the first entry.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        /// <summary>
        /// icount counts RUN_Load calls and is used to build the capture name that is stopped and
        /// later renamed. The other two hold message-list lengths taken before a wait, so waits
        /// only look at messages that arrive after that point.
        /// </summary>
        private int icount = 0,
                    iFWmsgCount = 0,
                    iQimsgCount = 0;

        List<double> itempvalues = new List<double>();
        /// <summary>
        /// Starting load value that RUN_Load converts to a resistance. CoolDownFOD shows it in its
        /// message with an mA suffix, and it drops by 50 after each accepted cool-down.
        /// </summary>
        double MaxLoad = 888.888;
        /// <summary>
        /// Counts findCriticalPosition calls and is only ever incremented, so the retry limit
        /// counts calls over the object's lifetime.
        /// </summary>
        int IterateCount = 0;

        public TD_10_1_12_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2a()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }


        /// <summary>
        /// The outcome is recorded in testCase.TestResultObject; the method returns false on every
        /// path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool IsVal = false;

            // The test runs only for EPP_TX profiles with a potential power of at least 3.
            // Otherwise the case is marked PASS with a not-applicable description.
            if ((int)ModuleHelper.potentialPower >= 3 && QIHelper._dutProfile == DutProfile.EPP_TX)
            {
                iFWmsgCount = 0;
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

                DialogResult res = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                   ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                // When the case is not selected, no capture is started and only the SRQ reset at
                // the end runs.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    res = FWAppObj.FWHost.ShowMessage("Place the TPR#MP4 simultaneously with the Foreign Object(RFO#4) on the Power Transmitter such that the Foreign Object is within 5 mm from the critical position then click Ok.",
                   ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                    MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                    if (res == DialogResult.OK)
                    {
                        // FOD testing in QIHelper is switched off before the capture starts;
                        // RUN_Load and findCriticalPosition switch it off again before each step.
                        QIHelper.IsFODTestEnabled = false;

                        List<MeasurementChannels> strmChnsls = new List<MeasurementChannels>
                        {MeasurementChannels.FOD_StatusPacket,
                        MeasurementChannels.QiMessages,
                        MeasurementChannels.AsserMessages,
                        MeasurementChannels.PacketErrors,
                        MeasurementChannels.ProtocolMeasurements,
                    MeasurementChannels.ReportParsedText}; ;

                        // The capture is started under TestId plus "0_Position". The success path
                        // stops it under TestId plus icount, the name ValidateTest later renames.
                        ObjComm.Start_Service(testCase.TestId + "0_Position", strmChnsls, true, 495);

                        if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable
                            && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {

                            // Once the position search succeeds, the current message-list lengths
                            // become the baseline for the RUN_Load waits.
                            if (findCriticalPosition(testCase.TestResultObject))
                            {
                                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
                                iQimsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;

                                // The skip flag is cleared before loading, so a skip raised during
                                // the position search does not end the first RUN_Load at once.
                                ModuleHelper.IsSkip_testCase = false;

                                // RUN_Load returns false only after an accepted cool-down while
                                // MaxLoad is still above 400, so this loop repeats the load at a
                                // lower MaxLoad until some end condition returns true.
                                while (true)
                                    if (RUN_Load(testCase.TestResultObject, CoilType.MP_A12, 60))
                                        break;

                                // icount now equals the number of RUN_Load calls, so this name
                                // matches the one ValidateTest renames.
                                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RFO_TxCoil));
                            }
                            else
                            {
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RFO_TxCoil));
                                ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            }
                        }
                        else
                        {
                            // Without thermomux data, the capture is still saved and stopped, and
                            // the case is marked Test_Unknown.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RFO_TxCoil));
                            ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            testCase.TestResultObject.UpdateTestResult(TestResult.Test_Unknown);
                            testCase.TestResultObject.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        }

                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP & EPP5 Power Transmitter Products having a Potential Load Power of 8W or higher");

            }

            // SRQ reporting for MP and GP is turned off on every path, including the
            // not-applicable one, undoing the enable in findCriticalPosition.
            ObjComm.objTester.ConfigSRQMP(false, 15);
            ObjComm.objTester.ConfigSRQGP(false, 15);

            return IsVal;
        }
        /// <summary>
        /// Runs one loaded heating round and records the foreign object's peak temperature. It
        /// returns true when ExecuteTestcase should stop looping.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool IsVal = false;
            // Each call bumps icount, which names the capture that ExecuteTestcase stops.
            icount++;

            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

            // The resistance is 9000 / MaxLoad * 1000, cut to an int. With MaxLoad 888.888 this
            // gives 10125, the same value findCriticalPosition sets; with 838.888 it gives 10728.
            ObjComm.objTester.FullLoadResistance(true, (int)(9000d / MaxLoad * 1000d));
            // Waits for the phase-transition status built by AddStatusMsgs_A, counting only
            // messages after the stored baseline, with maxtemp passed as the temperature limit.
            bool waitStatus = ObjComm.waitforvalidMsgsFOD_PrePower(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, iQimsgCount, AddStatusMsgs_A(), 600, maxtemp);

            // A second wait runs only when the first one failed and the last Qi message is a phase
            // transition, and neither a max-temperature stop nor a skipped-test assertion
            // occurred.
            if (!waitStatus && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.PhaseTransitionInd && !ModuleHelper.fodReachedMaxTemp
                && ObjComm.m_StrmSrv.FWAserMsgList.Find(am => am.testStatus == TestStatus.TestCaseSkipped) == null)
            {
                List<QIMsg> qiMsgLst = ObjComm.m_StrmSrv.QiMsgList.FindAll(qi => qi.msgType == MsgType.PhaseTransitionInd);
                // Measures how long phase transitions have already covered, from the start of the
                // first to the stop of the last, so the second wait only tops up the rest of the
                // delay.
                double totalperiod = qiMsgLst.Last().dStopTime - qiMsgLst.First().dStartTime;
                int remainwaittime = 0;
                // For example, with a delay of 600 and a span of 420.7, remainwaittime is 600 -
                // 420 = 180 and the second wait gets a timeout of 190. If the span already exceeds
                // the delay, remainwaittime stays 0.
                if (totalperiod < ObjComm.QITimingParameters._10_MinutesDelay)
                    remainwaittime = ObjComm.QITimingParameters._10_MinutesDelay - (int)totalperiod;

                waitStatus = ObjComm.waitforvalidMsgsFOD_PrePower(10, remainwaittime + 10, iFWmsgCount, iQimsgCount, AddStatusMsgs_A(), remainwaittime, maxtemp);

            }

            // The list holds only this value, so every Max() below is the peak from this round
            // alone.
            double d = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;

            List<double> fodTempdata = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            fodTempdata.Add(d);
            QITestResult itest = new QITestResult("FOD Temperature check");

            ModuleHelper.IsTestcasesavin = false;

            if (ModuleHelper.fodReachedMaxTemp)
            {
                // The shared flag is reset here so the next round does not see it. The case fails
                // and the loop ends.
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", fodTempdata.Max()));
                return true;
            }
            else if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.UserCancel);
                return true;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.UserCancel);
                return true;
            }
            else
            {
                // waitStatus true means the wait ended normally. The operator then cools the
                // object down, and the load is lowered for another round unless the floor has been
                // reached.
                if (waitStatus)
                {
                    DialogResult dialog = DialogResult.None;
                    dialog = CoolDownFOD(MaxLoad);
                    if (dialog == DialogResult.OK)
                    {
                        // Starting from 888.888, ten accepted cool-downs bring MaxLoad to 388.888,
                        // the first value at or below 400, so at most ten rounds are lowered
                        // before grading.
                        MaxLoad -= 50;
                        if (MaxLoad <= 400)
                        {
                            // A peak of 0 or below is treated as a thermomux read failure;
                            // otherwise the peak passes only when it is at or below maxtemp.
                            double max = fodTempdata.Max();
                            if (max > 0)
                            {
                                if (max <= maxtemp)
                                {
                                    itest.UpdateTestResult(TestResult.PASS);
                                    itest.UpdateTestDesc("FO reached Max temperature of :" + max.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                                else
                                {
                                    itest.UpdateTestResult(TestResult.FAIL);
                                    itest.UpdateTestDesc("FO reached Max temperature of :" + max.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                            }
                            else
                            {
                                itest.UpdateTestResult(TestResult.Test_Unknown);
                                itest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                            }
                            qITestResult.AddTest(itest);

                            IsVal = true;
                            return IsVal;
                        }
                    }
                    else
                    {
                        // Cancelling the cool-down dialog records this round as UserCancel and
                        // ends the loop.
                        itest.UpdateTestResult(TestResult.UserCancel);
                        itest.UpdateTestDesc("Test aborted !");
                        qITestResult.AddTest(itest);

                        IsVal = true;
                        return IsVal;
                    }
                }
                else
                {
                    // When the wait did not end normally, the peak is graded only if power
                    // transfer was ever entered; otherwise the result is Test_Unknown.
                    List<QIMsg> lst = ObjComm.m_StrmSrv.QiMsgList.FindAll(qi => qi.msgType == MsgType.PhaseTransitionInd &&
                     qi.phaseType == Phase_Type.Phase_PowerTransfer);

                    double max = fodTempdata.Max();
                    if (lst.Count > 0)
                    {
                        if (max > 0)
                        {
                            if (max <= maxtemp)
                            {
                                itest.UpdateTestResult(TestResult.PASS);
                                itest.UpdateTestDesc("FO reached Max temperature of :" + max.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                itest.UpdateTestResult(TestResult.FAIL);
                                itest.UpdateTestDesc("FO reached Max temperature of :" + max.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                        }
                        else
                        {
                            itest.UpdateTestResult(TestResult.Test_Unknown);
                            itest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                        }

                    }
                    else
                    {
                        itest.UpdateTestResult(TestResult.Test_Unknown);
                        itest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }
                    qITestResult.AddTest(itest);

                    IsVal = true;
                    return IsVal;
                }
            }
            return IsVal;
        }

        /// <summary>
        /// Saves new message baselines, makes sure the thermomux is running, and asks the operator
        /// to wait for ambient temperature. OK continues the load loop and Cancel ends it.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult res = DialogResult.Cancel;
            // New baselines so the next RUN_Load waits ignore messages captured during this round.
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            iQimsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            res = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " +
                  "\n" + "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                    ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return res;
        }
        /// <summary>
        /// Searches for a foreign-object position by pinging with set FOD values. It returns true
        /// when that position is accepted, recursing after each operator move.
        /// </summary>
        public bool findCriticalPosition(QITestResult qITestResult)
        {
            bool IsVal = false;
            // The count is taken before the attempt, so calls 1 to 10 may retry and call 11 fails
            // with "Maximum retries are done."; that allows at most 11 attempts.
            IterateCount++;
            // Each attempt reconfigures the tester from scratch: coil MP_A12, reference Q factor
            // and resonance frequency, potential power 8, SRQ enabled, then an analog ping.
            ObjComm.objTester.ClearPrevTestCase();
            ObjComm.objTester.CoilSelection(CoilType.MP_A12, true);
            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            ObjComm.objTester.ConfigureResonanse_Freq(false, 2);

            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

            ObjComm.objTester.SetPotentialPower(8);
            ObjComm.objTester.ConfigSRQMP(true, 8);
            ObjComm.objTester.ConfigSRQGP(true, 8);
            ObjComm.StartTestCase_V_1_3((int)CommandType.CMD_ANALOGIC_PING, CoilType.MP_A12, SectionID.MP_A12_Ping, false, false, null, false, -1, false, 0, false, false, -1);
            ModuleHelper.IsTestcasesavin = false;
            // The three lists are passed to the tester in step, pairing each range value with an
            // offset.
            ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 300,500,750 }, new List<double> { 0, -1, -1 });
            // The same resistance RUN_Load derives from the starting MaxLoad, so the search runs
            // at the first load level.
            ObjComm.objTester.FullLoadResistance(true,10125);

            
            // devAcknowledges is filled by the wait and only chooses between the two prompts
            // below.
            bool waitStatus = ObjComm.waitforexpectedMsgandResponse_multiple(60, ObjComm.QITimingParameters._10_MinutesDelay, out bool devAcknowledges, MsgType.SpecificModulation, MsgType.PropReportDataPkt, ObjComm.iFWmsupdateCount);
            if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.UserCancel);
                return IsVal;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.UserCancel);
                return IsVal;
            }
            else
            {
                if (waitStatus)
                {
                    // A skipped-test assertion ends the search as Test_Unknown instead of asking
                    // the operator to move the object.
                    AssersionMsg asserMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(am => am.MsgDesc == TestStatus.TestCaseSkipped.ToString());
                    if (asserMsg == null)
                    {
                        if (devAcknowledges)
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter Product NAKs one or more FOD data packets and does not enable the TPR to send RP/0 data packets", "", "", MessageBoxButtons.OK,
                       MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        else
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter does not enable the TPR to send RP/0 data packets", "", "", MessageBoxButtons.OK,
                 MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                        // The recursive result becomes this call's result, so a later accepted
                        // position makes the first call return true.
                        if (IterateCount <= 10)
                            IsVal = findCriticalPosition(qITestResult);
                        else
                        {
                            qITestResult.UpdateTestDesc("Maximum retries are done.");
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            return IsVal;
                        }

                    }
                    else
                    {
                        qITestResult.UpdateTestDesc("Power transmitter unable to enter Power transfer phase");
                        qITestResult.UpdateTestResult(TestResult.Test_Unknown);
                    }
                }
                else
                {
                    // A false wait result accepts the current position. The operator is told to
                    // leave the object in place, and the method returns true.
                    FWAppObj.FWHost.ShowMessage("Fix the FO position and make sure not to change the position of the coil \n since ACK response is observed for FOD status packets.", "", "", MessageBoxButtons.OK,
                      MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    IsVal = true;
                }



                return IsVal;
            }
        }

        /// <summary>
        /// Builds the expected-status list for the RUN_Load waits: a single phase-transition
        /// element whose two strings are shown while the message is pending or once it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> l = new List<StatusMessageElement>();
            StatusMessageElement StmsgElmetCheck1 = new StatusMessageElement(MsgType.PhaseTransitionInd, false, 1, MsgDecodedEnum.MsgNotReceivedYet, null)
            {
                strReceivedExpData = "Tester established Communication with BSUT.",
                strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
            };


            l.Add(StmsgElmetCheck1);

            // The 1 is passed with the one-element list to StatusMessage.
            StatusMessage msg = new StatusMessage(l, 1);

            return msg;

        }

        /// <summary>
        /// Renames the last capture from TestId plus icount to TestId. Any exception is logged
        /// instead of thrown, and it always returns false.
        /// </summary>
        public bool ValidateTest()
        {

            bool IsVal = false;

            try
            {

                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessage, testCase.TestId + " -> ValidateTest()" + e.ToString());
            }
            return IsVal;
        }
        /// <summary>
        /// This function will validate the received msg againest the expected and upodate the result to Test result
        /// </summary>
        /// <param name="qIvalidationhelper"></param>
        /// <param name="itest"></param>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {

            bool IsVal = false;


            // The count check uses the first stored helper, while the phase lookup uses the helper
            // passed in; both come from ExecuteTestcase's single Add.
            List<QIMsg> qiMsgLst = qIvalidationhelpers[0].qIMsgs;

            // One sub-result collects the FOD packet check and is added to itest on every branch.
            QITestResult itestRes = new QITestResult("TD_10_1_12 : Verify FOD data packets", 1);
            QIProtocolTimeParams param = new QIProtocolTimeParams();
            if (qiMsgLst.Count > 0)
            {


                // Reference values for coil MP_A12: the Q-factor value checks polarity-0 packets
                // and the resonance value checks polarity-1 packets.
                double idealFodrf = ObjComm.objhelper.updateCoilQFactor(CoilType.MP_A12);
                double idealFodcurr = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.MP_A12);

                QIPhaseControl tempNegoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_Negotiation, 0, 0, MsgType.PingPhase);

                if (tempNegoPhase != null)
                {
                    List<QIMsg> lsTemp = new List<QIMsg>();

                    // Up to two SpecificModulation messages from the negotiation phase are
                    // collected, looked up with index 0 and index 1; whichever are found are
                    // checked.
                    QIMsg qiMsg1 = ObjComm.objhelper.GetExpectedLastQIMessage(tempNegoPhase.qIMsgs, MsgType.SpecificModulation, MsgDecodedEnum.ModulationPolarityIsPos0, 0);
                    QIMsg qiMsg2 = ObjComm.objhelper.GetExpectedLastQIMessage(tempNegoPhase.qIMsgs, MsgType.SpecificModulation, MsgDecodedEnum.ModulationPolarityIsPos0, 1);
                    if (qiMsg1 != null)
                        lsTemp.Add(qiMsg1);
                    if (qiMsg2 != null)
                        lsTemp.Add(qiMsg2);


                    if (lsTemp.Count > 0)
                    {



                        foreach (QIMsg qiMsg in lsTemp)
                        {
                            // Each message gives its polarity element and its FOD value element.
                            // The polarity decides which reference value the FOD value is compared
                            // with.
                            QIMsgElement msg2 = ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.ModulationPolarityIsPos0);
                            QIMsgElement msg1 = ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.fodCurrentLimitIsUpdatedAfterInitialHiPower);

                            if (msg2 != null && msg2.DecodedVal == 0)
                            {

                                // Expected value is the Q-factor reference minus 10 percent,
                                // turned into an int by nearestNumberToDouble. For example, 50
                                // gives 45, so decoded values 44 to 46 pass.
                                int idealfodfrequency = ObjComm.objhelper.nearestNumberToDouble(idealFodrf - ((idealFodrf * 10) / 100));

                                // If msg1 is null, both lifted comparisons are false, so the
                                // result is PASS and the description ends with an empty value.
                                if (msg1?.DecodedVal < (idealfodfrequency - 1) || msg1?.DecodedVal > (idealfodfrequency + 1))
                                    itestRes.UpdateTestResult(TestResult.Test_Unknown);
                                else
                                    itestRes.UpdateTestResult(TestResult.PASS);
                                itestRes.UpdateTestDesc("Tester set FOD/QF value to " + msg1?.DecodedVal.ToString("#0.##"));

                            }
                            else if (msg2 != null && msg2.DecodedVal == 1)
                            {
                                // Expected value is the resonance reference plus 2 percent. For
                                // example, 100 gives 102, so decoded values 101 to 103 pass.
                                int idealfodcurent = ObjComm.objhelper.nearestNumberToDouble(idealFodcurr + ((idealFodcurr * 2) / 100));

                                if (msg1?.DecodedVal < (idealfodcurent - 1) || msg1?.DecodedVal > (idealfodcurent + 1))
                                    itestRes.UpdateTestResult(TestResult.Test_Unknown);
                                else
                                    itestRes.UpdateTestResult(TestResult.PASS);

                                itestRes.UpdateTestDesc("Tester set FOD/RF value to " + msg1?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        // Neither modulation message was found in the negotiation phase.
                        itestRes.UpdateTestResult(TestResult.Test_Unknown);

                        itestRes.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    itestRes.UpdateTestResult(TestResult.Test_Unknown);

                    itestRes.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }

                // Once messages exist, the sub-result is added whichever branch ran, including the
                // no-negotiation-phase branch.
                itest.AddTest(itestRes);


            }

            else
            {
                itestRes.UpdateTestResult(TestResult.Test_Unknown);
                itestRes.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(itestRes);
            }

            // Grading is recorded only in itest; the method returns false.
            return IsVal;
        }
    }

}
