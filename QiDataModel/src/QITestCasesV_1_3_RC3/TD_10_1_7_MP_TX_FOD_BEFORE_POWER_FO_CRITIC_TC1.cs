/*
 * Runs a foreign-object heating test for EPP and EPP5 transmitters: the operator places a test
 * receiver and a foreign object on the transmitter, the code searches for an object position with
 * operator moves, then runs repeated timed power runs while the thermomux records the object's
 * peak temperature. ExecuteTestcase calls findCriticalPosition, which recurses after each operator
 * move until the position is confirmed or retries run out. It then loops on RUN_Load, which lowers
 * the tester load by 50 per run and asks for a cool-down through CoolDownFOD between runs, until a
 * verdict is reached. MaxLoad, IterateCount, icount and the two message-count snapshots are
 * fields, so their values carry across these calls and nothing in the class resets them. Captured
 * messages are stored in qIvalidationhelpers for the two ValidateTest overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_1_7_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        private TestCaseDetails testObj = null;

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// Incremented once per RUN_Load call; the final capture is stopped under TestId plus this
        /// count, and ValidateTest() renames that capture back to TestId.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Lengths of the FW assertion and Qi message lists, snapshotted before the run loop and
        /// again in CoolDownFOD, and passed to every waitforvalidMsgsFOD_PrePower call.
        /// </summary>
        private int iFWmsgCount = 0, iQImsgCount = 0;
        List<double> itempvalues = new List<double>();
        /// <summary>
        /// MaxLoad starts at 800 and drops by 50 after each run the operator cools down;
        /// IterateCount counts findCriticalPosition calls, including recursive ones.
        /// </summary>
        int MaxLoad = 800; int IterateCount = 0;

        public TD_10_1_7_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1()
        {
            iFWmsgCount = 0;
            // The comm configuration comes from the static factory and is used for all tester
            // commands and message lists below.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool TestDone = false;

            // Other DUT profiles are not exercised and are reported as PASS with an explanatory
            // description.
            if (QIHelper._dutProfile == DutProfile.EPP5 || QIHelper._dutProfile == DutProfile.EPP)
            {
                iFWmsgCount = 0;
                // Enabled before the prompts so the thermomux stream is active by the time the
                // check further down reads TemperatureDataEnabled.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                        ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);



                // When the test is not selected, nothing else runs and no result is written.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    result = FWAppObj.FWHost.ShowMessage("Place the TPR#1F simultaneously with the Foreign Object(RFO#4) on the Power Transmitter then click Ok.",
                        ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    if (result == DialogResult.OK)
                    {
                        QIHelper.IsFODTestEnabled = false;
                        List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>() { MeasurementChannels.VmeasRect, MeasurementChannels.ImeasRect, MeasurementChannels.VmeasInv, MeasurementChannels.ImeasInv, MeasurementChannels.TmeasBase, MeasurementChannels.TmeasAmbient };

                        // This capture covers the position search and is stopped under the same
                        // "0_Position" name on the failure paths below.
                        ObjComm.Start_Service(testCase.TestId + "0_Position", measurementChannels, true, 495);

                        // Both flags must be set; without thermomux data no temperature verdict is
                        // possible, so the test ends with a WARNING.
                        if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {

                            if (findCriticalPosition(testCase.TestResultObject))
                            {
                                // Snapshot taken after the position search, so the counts handed
                                // to the waits in RUN_Load are those reached once the position was
                                // confirmed.
                                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
                                iQImsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
                                // Cleared before the run loop because RUN_Load ends the loop and
                                // reports WARNING whenever this flag is set.
                                ModuleHelper.IsSkip_testCase = false;
                                // RUN_Load returns false only after an OK cool-down while MaxLoad
                                // is still above 400, so each pass repeats the run at a load 50
                                // lower.
                                while (true)
                                {
                                    if (RUN_Load(testCase.TestResultObject, CoilType.CallibratedUser_PrimaryCoil, 60))
                                        break;
                                }
                                // The capture name uses icount, which by now equals the number of
                                // RUN_Load calls; ValidateTest() relies on this name.
                                ObjComm.Stop_Service(testCase.TestId + icount);
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                            }
                            else
                            {
                                // Messages are stored even though no position was found, so the
                                // two-argument ValidateTest still has data to check.
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                                ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            }
                        }
                        else
                        {
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                            ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                            testCase.TestResultObject.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                            return false;
                        }


                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP & EPP5 Power Transmitter Products");
            }
            return TestDone;
        }
        /// <summary>
        /// Performs one power run at the current MaxLoad and returns true once a final result has
        /// been written to qITestResult; maxtemp is the temperature limit used for the PASS/FAIL
        /// comparison.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool TestDone = false;
            icount++;
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            // Load resistance is 7000 / MaxLoad × 1000, truncated to int: 800 gives 8750, 450
            // gives 15555, so each lower MaxLoad gives a higher resistance.
            ObjComm.objTester.FullLoadResistance(true, (int)((7000.0 / MaxLoad) * 1000));


            // First wait for the expected Tx terminate command (see AddStatusMsgs_A), with the
            // ten-minute delay as its duration and maxtemp as the temperature limit.
            bool testStatus = ObjComm.waitforvalidMsgsFOD_PrePower(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, iQImsgCount, AddStatusMsgs_A(), 600, maxtemp);

            // Retries only when the wait failed without a temperature cutoff or Fail assertion and
            // the latest Qi message is a command, so that the phase can be given its remaining
            // time.
            if (!testStatus && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.CommandMsg && !ModuleHelper.fodReachedMaxTemp &&
                ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Fail) == null)
            {
                var expmsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.CommandMsg);
                //check pahse has reached 10 mins or not
                var diffs = expmsgs.Last().dStopTime - expmsgs.First().dStartTime;

                int newtime = 0;
                // The remaining time is the delay minus the elapsed span between the first and
                // last command messages, truncated; e.g. a delay of 600 and a span of 450 gives
                // 150, and the second wait then gets 160 as its duration. A span at or above the
                // delay leaves newtime at 0.
                if (diffs < ObjComm.QITimingParameters._10_MinutesDelay)
                    newtime = ObjComm.QITimingParameters._10_MinutesDelay - (int)diffs;

                testStatus = ObjComm.waitforvalidMsgsFOD_PrePower(10, (newtime + 10), iFWmsgCount, iQImsgCount, AddStatusMsgs_A(), newtime, maxtemp);
            }

            // Peak recorded since EnableTempMaxValue was set at the start of this run; it is read
            // before the flag is cleared.
            double maxtempVal = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> listtempvals = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            // The list holds only this run's single peak, so Max() below returns that value.
            listtempvals.Add(maxtempVal);

            var qiTest = new QITestResult("FOD Temperature check");
            ModuleHelper.IsTestcasesavin = false;

            // Order of checks: temperature cutoff, user force stop, user skip, then the wait
            // result; the first that applies ends the run.
            if (ModuleHelper.fodReachedMaxTemp)
            {
                // Flag reset so the next wait or run does not see a stale cutoff.
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + listtempvals.Max() + "°C)");

                return true;
            }
            else if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.WARNING);
                return true;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.WARNING);
                return true;
            }
            else if (testStatus)
            {
                
                DialogResult CoolDown = DialogResult.None;

                // The value shown in the dialog is MaxLoad, the load used for the run just
                // finished.
                CoolDown = CoolDownFOD(MaxLoad);
                if (CoolDown == DialogResult.OK)
                {
                    // Starting at 800, OK cool-downs take MaxLoad to 750, 700 … 400; the eighth
                    // run (at 450) reaches 400 and produces the verdict.
                    MaxLoad = MaxLoad - 50;
                    if (MaxLoad <= 400)
                    {
                        double final_MaxTemp = listtempvals.Max();
                        // Passes when the peak is at or below maxtemp; only the last run's peak is
                        // compared, since earlier peaks are not kept.
                        if (final_MaxTemp <= maxtemp)
                        {
                            qiTest.UpdateTestResult(TestResult.PASS);
                            qiTest.UpdateTestDesc("FO reached Max temperature of :" + final_MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        else
                        {
                            qiTest.UpdateTestResult(TestResult.FAIL);
                            qiTest.UpdateTestDesc("FO reached Max temperature of :" + final_MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        qITestResult.AddTest(qiTest);
                        TestDone = true;
                        return TestDone;
                    }


                }
                else
                {
                    // Cancel in the cool-down dialog ends the test with WARNING instead of running
                    // at a lower load.
                    qiTest.UpdateTestResult(TestResult.WARNING);
                    qiTest.UpdateTestDesc("Test aborted !");
                    qITestResult.AddTest(qiTest);
                    TestDone = true;
                    return TestDone;
                }
            }
            else
            {
                // A failed wait still gives a temperature verdict if any command message was
                // recorded in the power transfer phase.
                var expmsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.CommandMsg && x.phaseType == Phase_Type.Power_Transfer_Phase);
                if (expmsgs.Count > 0)
                {
                    double final_MaxTemp = listtempvals.Max();
                    if (final_MaxTemp <= maxtemp)
                    {
                        qiTest.UpdateTestResult(TestResult.PASS);
                        qiTest.UpdateTestDesc("FO reached Max temperature of :" + final_MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                    }
                    else
                    {
                        qiTest.UpdateTestResult(TestResult.FAIL);
                        qiTest.UpdateTestDesc("FO reached Max temperature of :" + final_MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                    }
                }
                else
                {
                    qiTest.UpdateTestResult(TestResult.WARNING);
                    qiTest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                }
                qITestResult.AddTest(qiTest);
                TestDone = true;
                return TestDone;
            }
            // Reached after an OK cool-down while MaxLoad is above 400, returning false so
            // ExecuteTestcase runs again at the lower load.
            return TestDone;
        }

        /// <summary>
        /// Refreshes the message-count snapshots so the next RUN_Load wait starts from the current
        /// list lengths, reconfigures the thermomux if its data is off, and returns the operator's
        /// OK or Cancel.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            iQImsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
            DialogResult result = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") +
                " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            return result;
        }

        /// <summary>
        /// Configures the tester for test case 7 and waits for TA and FOD status acknowledgement
        /// messages. It returns true when the wait reports false, which the message text treats as
        /// ACKs being observed. Otherwise it asks the operator to move the object 5 mm outward and
        /// calls itself again.
        /// </summary>
        public bool findCriticalPosition(QITestResult qITestResult)
        {
            bool isPosition = false;
            // IterateCount is never reset, so attempts are counted across all recursive calls.
            IterateCount++;

            // The full tester setup is repeated on every attempt, so each recursive call starts a
            // fresh test case after the operator has moved the object.
            ObjComm.objTester.ClearPrevTestCase();
            ObjComm.objTester.CoilSelection(CoilType.CallibratedUser_PrimaryCoil, true);
            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            ObjComm.objTester.ConfigureResonanse_Freq(false, 2);

            QIHelper.IsFODTestEnabled = false;

            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            ObjComm.StartTestCase_V_1_3(7, CoilType.CallibratedUser_PrimaryCoil, SectionID.Rx_parameters, true);

            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 300, true, 0);

            ModuleHelper.IsTestcasesavin = false;
            // Isfodackanak only chooses which move instruction is shown below.
            bool testStatus = ObjComm.waitforexpectedMsgandResponse_multiple(60, ObjComm.QITimingParameters._10_MinutesDelay, out bool Isfodackanak,
                MsgType.TA, MsgType.FODStatusAck, ObjComm.iFWmsupdateCount, null);
            if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.WARNING);
                return isPosition;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.WARNING);
                return isPosition;
            }
            else if (testStatus)
            {
                // A Fail assertion message means the transmitter did not reach power transfer,
                // which ends the search with WARNING rather than another move.
                var Assersion = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.Fail.ToString());

                if (Assersion == null)
                {
                    if(Isfodackanak)
                        FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter Product NAKs one or more FOD data packets and does not enable the TPR to send RP/0 data packets", "", "",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter does not enable the TPR to send RP/0 data packets", "", "",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Call k sets IterateCount to k, so calls 1 through 10 may recurse; if the
                    // 11th call also needs a move, the search ends with FAIL, giving at most 11
                    // attempts.
                    if (IterateCount <= 10)
                        isPosition = findCriticalPosition(qITestResult);
                    else
                    {
                        qITestResult.UpdateTestDesc("Maximum retries are done.");
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        return isPosition;
                    }

                }
                else
                {
                    qITestResult.UpdateTestDesc("Power transmitter unable to enter Power transfer phase");
                    qITestResult.UpdateTestResult(TestResult.WARNING);
                }
            }
            else
            {
                // A false wait result counts as the position being found; the operator is told to
                // keep the object and coil in place for the runs that follow.
                FWAppObj.FWHost.ShowMessage("Fix the FO position and make sure not to change the position of the coil \n since ACK response is observed for FOD status packets.", "", "",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                isPosition = true;
            }
            return isPosition;
        }


        /// <summary>
        /// Builds the expectation used by the RUN_Load waits: one CommandMsg element keyed on
        /// TxTerminateCode, with the texts to show when it is received or not.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            var statusMsgs = new List<StatusMessageElement>();

            var Str = new StatusMessageElement(MsgType.CommandMsg, false, 1, MsgDecodedEnum.TxTerminateCode);
            Str.strReceivedExpData = "Tester established Communication with BSUT.";
            Str.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgs.Add(Str);

            return (new StatusMessage(statusMsgs, 1));
        }




        /// <summary>
        /// Renames the last signal capture from TestId plus icount to TestId; any exception is only
        /// logged, and the method returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool isTestvalidated = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Verbose, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return isTestvalidated;
        }

        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool isTestvalidated = false;
            // Reads from the first stored helper, so ExecuteTestcase must have added at least one;
            // the phase lookup below uses the helper passed in.
            List<QIMsg> iMsgs = qIvalidationhelpers[0].qIMsgs;
           

            var qITest = new QITestResult("TD_10_1_7 : Verify FOD data packets", 1);
            QIProtocolTimeParams timeParams = new QIProtocolTimeParams();

            if (iMsgs.Count > 0)
            {
                                
                // Current calibrated coil values are the reference for the thresholds that the
                // tester should have sent during negotiation.
                double current_QFactor = ObjComm.objhelper.updateCoilQFactor(CoilType.CallibratedUser_PrimaryCoil);
                double current_ResonseFreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.CallibratedUser_PrimaryCoil);
                var phasedata = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.APbyCommMsg);
                if (phasedata != null)
                {
                    
                    var msgs = new List<QIMsg>();
                    // Both lookups fetch the last TA ConfigData1 message in the negotiation phase
                    // and differ only in their last argument; each non-null result is checked.
                    var reqmsg = ObjComm.objhelper.GetExpectedLastQIMessage(phasedata.qIMsgs, MsgType.TA, MsgDecodedEnum.ConfigData1, 0);
                    var revmsg = ObjComm.objhelper.GetExpectedLastQIMessage(phasedata.qIMsgs, MsgType.TA, MsgDecodedEnum.ConfigData1, 1);

                    if (reqmsg != null) msgs.Add(reqmsg);
                    if (revmsg != null) msgs.Add(revmsg);

                    if (msgs.Count > 0)
                    {
                        // Both messages update the same qITest, and a message whose ConfigData1
                        // element is missing or not 0 or 1 is skipped.
                        foreach (var msg in msgs)
                        {
                            var elem = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.ConfigData1);
                            if (elem?.DecodedVal == 0)
                            {
                                // Q-factor reference is the coil Q factor minus 10 %, passed
                                // through nearestNumberToDouble; e.g. Q = 50 gives 45, and sent
                                // values from 44 to 46 pass.
                                int currentlimit = ObjComm.objhelper.nearestNumberToDouble(current_QFactor - (current_QFactor * 10) / 100);
                                var FO = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.QFactorOrFrequencyThreshold);
                                // A null FO makes both comparisons false, so the result is Pass.
                                // The description line then shows no value.
                                if (FO?.DecodedVal < (currentlimit - 1) || FO?.DecodedVal > (currentlimit + 1))
                                    qITest.UpdateTestResult(TestResult.WARNING);
                                else
                                    qITest.UpdateTestResult(TestResult.PASS);
                                qITest.UpdateTestDesc("Tester set FOD/QF value to " + FO?.DecodedVal.ToString("#0.##"));


                            }
                            else if (elem?.DecodedVal == 1)
                            {
                                // Frequency reference is the resonance frequency plus 2 %; e.g.
                                // 100 gives 102, and sent values from 101 to 103 pass.
                                int currentresonse = ObjComm.objhelper.nearestNumberToDouble(current_ResonseFreq + (current_ResonseFreq * 2) / 100);
                                var FO = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.QFactorOrFrequencyThreshold);
                                if (FO?.DecodedVal < (currentresonse - 1) || FO?.DecodedVal > (currentresonse + 1))
                                    qITest.UpdateTestResult(TestResult.WARNING);
                                else
                                    qITest.UpdateTestResult(TestResult.PASS);
                                qITest.UpdateTestDesc("Tester set FOD/RF value to " + FO?.DecodedVal.ToString("#0.##"));

                            }
                        }
                    }
                    else
                    {
                        qITest.UpdateTestResult(TestResult.WARNING);
                        qITest.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.WARNING);
                    qITest.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The sub-result is added to the caller's result on every path, including the
                // WARNING ones.
                itest.AddTest(qITest);
            }
            else
            {
                qITest.UpdateTestResult(TestResult.WARNING);
                qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qITest);
            }
            return isTestvalidated;
        }
    }
}
