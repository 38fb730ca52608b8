/*
 * Runs a foreign-object heating check on MP-profile transmitters: the operator places a test
 * receiver and a foreign object, the tester looks for a position where the FOD status exchange
 * behaves as needed, then applies a load and waits for the transmitter to end power, stepping the
 * load down between operator-confirmed cool-downs. ExecuteTestcase drives the sequence:
 * findCriticalPosition retries the positioning, RUN_Load is called in a loop until it returns
 * true, and CoolDownFOD prompts between loads. The fields iFWmsgCount and iQimsgCount hold stream
 * list sizes that are passed to the message waits as starting counts, while MaxLoad, icount and
 * IterateCount carry state across calls. Captured messages go into qIvalidationhelpers, which the
 * two-argument ValidateTest reads later to check FOD packet values.
 */
using System;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System.Collections.Generic;
using System.Linq;
using QiDataModel.QITestCases;
using System.Windows.Forms;
using System.IO.Ports;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_1_10_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1c : iTestCase
    {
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
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        /// <summary>
        /// Number of RUN_Load calls made on this instance; ExecuteTestcase and ValidateTest() both
        /// use it as the suffix of the capture name.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Sizes of the assertion and Qi message lists, taken just before a wait and passed to it
        /// as starting counts.
        /// </summary>
        int iFWmsgCount = 0;
        int iQimsgCount = 0;
        List<double> itempvalues = new List<double>();
        /// <summary>
        /// Load setting for the next RUN_Load call. It starts at 1250 and drops by 50 after each
        /// cool-down the operator confirms with OK, and it keeps its value between calls on the
        /// same instance.
        /// </summary>
        int MaxLoad = 1250;
        /// <summary>
        /// Counts findCriticalPosition calls, including recursive ones, to cap the positioning
        /// retries.
        /// </summary>
        int IterateCount = 0;

        public TD_10_1_10_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1c()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Returns false on every path; the outcome is reported only through the test result
        /// object.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool IsExeCute = false;
            // Gate: the power level must reach 7 and the profile must be MP, otherwise the case is
            // marked NA and no hardware is driven beyond the final SRQ reset.
            if ((int)ModuleHelper.potentialPower >= 7 && QIHelper._dutProfile == DutProfile.MP)
            {
                iFWmsgCount = 0;

                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                DialogResult Opt = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    Opt = FWAppObj.FWHost.ShowMessage("Place the TPR#MP1B simultaneously with the Foreign Object(RFO#4) on the Power Transmitter then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

                    if (Opt == DialogResult.OK)
                    {
                        QIHelper.IsFODTestEnabled = false;
                        List<MeasurementChannels> mChan = new List<MeasurementChannels>()
                                                {
                                                    MeasurementChannels.Coil,
                                                    MeasurementChannels.FOD_Analog,
                                                    MeasurementChannels.FOD_Digital,
                                                    MeasurementChannels.Stream_Overall,
                                                    MeasurementChannels.Fod_Analog_Channel_Stream,
                                                    MeasurementChannels.Release_Current_Channel_Stream
                                                };
                        // The capture is started under the "0_Position" name. The failure branches
                        // stop it under that same name, while the success branch stops it under
                        // the icount name.
                        ObjComm.Start_Service(testCase.TestId + "0_Position", mChan, true, 495);
                        if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            // Loading only begins once a usable position is found. A false result
                            // still stores the captured messages so ValidateTest can run on them.
                            if (findCriticalPosition(testCase.TestResultObject))
                            {
                                // Baselines taken here are the starting counts for the first load
                                // wait in RUN_Load; CoolDownFOD takes new ones before each later
                                // load.
                                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
                                iQimsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
                                // Cleared before loading so that a skip left over from earlier
                                // does not make RUN_Load abort right away.
                                ModuleHelper.IsSkip_testCase = false;
                                while (!RUN_Load(testCase.TestResultObject, CoilType.TPR_1E, 60)) ;
                                // Stopped under TestId plus icount, the name that ValidateTest()
                                // later renames to the plain TestId.
                                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1A));
                            }
                            else
                            {
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1A));
                                ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            }
                        }

                        else
                        {
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1A));
                            ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                            testCase.TestResultObject.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        }

                    }
                }

            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP Power Transmitter Products having a Potential Load Power of 15W or higher");
            }
            // Turns off both SRQ settings on every path, including NA, undoing what
            // findCriticalPosition turned on.
            ObjComm.objTester.ConfigSRQMP(false, 15);
            ObjComm.objTester.ConfigSRQGP(false, 15);
            return IsExeCute;
        }

        /// <summary>
        /// Applies one load step and decides whether the sequence is finished. It returns true once
        /// a result is recorded, on abort, skip, over-temperature or cancel, and false only to ask
        /// the caller for another lower-load step.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool IsExecute = false;

            icount++;

            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            // Resistance is 12000 / MaxLoad times 1000, truncated to int. For example, MaxLoad
            // 1250 gives 9.6, which becomes 9600, the same value findCriticalPosition sets;
            // MaxLoad 1200 gives 10000. MaxLoad must stay non-zero.
            ObjComm.objTester.FullLoadResistance(true, (int)((12000d / MaxLoad) * 1000));
            
            bool isValid = ObjComm.waitforvalidMsgsFOD_PrePower(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, iQimsgCount, AddStatusMsgs_A(), 600, maxtemp);
            if (!isValid)
            {
                // Second chance: the last Qi message is a CEP, the FO has not overheated, and no
                // CEP assertion was raised. The transmitter may still be in power transfer, so the
                // wait is extended by the part of the delay not yet used.
                if (ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType._CEP &&
                   !ModuleHelper.fodReachedMaxTemp && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.CEP) == null)
                {
                    List<QIMsg> qimsgitePre = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType._CEP);
                    // Elapsed CEP time runs from the start of the first CEP to the stop of the
                    // last CEP in the whole list.
                    double ilOAd = qimsgitePre.Last().dStopTime - qimsgitePre.First().dStartTime;
                    int iladpendingTime = 0;
                    // Example: with a delay of 600 and an elapsed time of 250.7, the cast
                    // truncates to 250, pending becomes 350 and the new wait uses 360. If the
                    // elapsed time already exceeds the delay, pending stays 0.
                    if (ilOAd < ObjComm.QITimingParameters._10_MinutesDelay)
                        iladpendingTime = ObjComm.QITimingParameters._10_MinutesDelay - (int)ilOAd;

                    isValid = ObjComm.waitforvalidMsgsFOD_PrePower(10, iladpendingTime + 10, iFWmsgCount, iQimsgCount, AddStatusMsgs_A(), iladpendingTime, maxtemp);
                }
            }
            // Peak temperature recorded while EnableTempMaxValue was on. Tracking is turned off
            // right after, and tempvalues holds only this single reading, so its Max() equals it.
            double max = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> tempvalues = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            tempvalues.Add(max);
            QITestResult itest = new QITestResult("FOD Temperature check");
            ModuleHelper.IsTestcasesavin = false;

            // Checked before force-stop and skip, so over-temperature wins. The flag is reset here
            // so the next run starts clear.
            if (ModuleHelper.fodReachedMaxTemp)
            {
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.PASS);
                qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", tempvalues.Max()));
                return true;
            }

            if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return true;
            }


            if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return true;
            }

            // A valid wait leads to a cool-down prompt. An invalid wait is judged straight away
            // from the CEP messages seen in power transfer.
            if (isValid)
            {
                DialogResult IsCoolCompleted = DialogResult.None;
                IsCoolCompleted = CoolDownFOD(MaxLoad);                //update current decreament  50mA
                if (IsCoolCompleted == DialogResult.OK)
                {
                    // Only after an OK cool-down. While MaxLoad stays above 400 the method falls
                    // through to return false and the caller repeats at the lower load.
                    MaxLoad = MaxLoad - 50;
                    if (MaxLoad <= 400)
                    {
                        double dblMax = tempvalues.Max();
                        // A peak of 0 or less is treated as a failed thermomux reading. Otherwise
                        // a peak at or below maxtemp gives NA and a peak above it gives PASS.
                        if (dblMax > 0)
                        {
                            if (dblMax <= maxtemp)
                            {
                                itest.UpdateTestResult(TestResult.NA);
                                itest.UpdateTestDesc("FO reached Max temperature of :" + dblMax.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                            }
                            else
                            {
                                itest.UpdateTestResult(TestResult.PASS);
                                itest.UpdateTestDesc("FO reached Max temperature of :" + dblMax.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                        }
                        else
                        {
                            itest.UpdateTestResult(TestResult.FAIL);
                            itest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                        }

                        qITestResult.AddTest(itest);
                        IsExecute = true;
                        return IsExecute;
                    }
                }
                else
                {
                    itest.UpdateTestResult(TestResult.ABORTED);
                    itest.UpdateTestDesc("Test aborted !");
                    qITestResult.AddTest(itest);
                    IsExecute = true;
                    return IsExecute;
                }

            }
            else
            {
                // Invalid wait: without any CEP in the power transfer phase the transmitter never
                // entered power transfer, so FAIL is set regardless of temperature.
                List<QIMsg> plist = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType._CEP && x.phaseType == Phase_Type.Power_Transfer_Phase);
                double dblMax = tempvalues.Max();
                if (plist.Count > 0)
                {
                    if (dblMax > 0)
                    {
                        if (dblMax <= maxtemp)
                        {
                            itest.UpdateTestResult(TestResult.NA);
                            itest.UpdateTestDesc("FO reached Max temperature of :" + dblMax.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                        else
                        {
                            itest.UpdateTestResult(TestResult.PASS);
                            itest.UpdateTestDesc("FO reached Max temperature of :" + dblMax.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                    }
                    else
                    {
                        itest.UpdateTestResult(TestResult.FAIL);
                        itest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                    }
                }
                else
                {
                    itest.UpdateTestResult(TestResult.FAIL);
                    itest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                }
                qITestResult.AddTest(itest);
                IsExecute = true;
                return IsExecute;
            }
            return IsExecute;
        }

        /// <summary>
        /// cutOffCurrent is only used in the prompt text. Cancel from the operator makes RUN_Load
        /// record ABORTED.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult Opt = DialogResult.Cancel;
            // New baselines are taken before the operator waits, so the next load wait starts from
            // the messages present now.
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            iQimsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;

            // Re-enables the thermomux if temperature data stopped, so the next load has readings.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            Opt = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
                               "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine
                               , ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return Opt;
        }


        /// <summary>
        /// Sets up the tester and waits for the FOD exchange. It returns true only when the wait
        /// does not identify the expected messages; a FOD assertion, abort, skip or running out of
        /// retries all return false.
        /// </summary>
        public bool findCriticalPosition(QITestResult qITestResult)
        {
            bool IsExecute = false;
            IterateCount++;
            // Full tester setup is repeated on every attempt, including recursive retries,
            // starting from a cleared previous case.
            ObjComm.objTester.ClearPrevTestCase();
            ObjComm.objTester.CoilSelection(CoilType.TPR_1E, true);
            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            ObjComm.objTester.ConfigureResonanse_Freq(false, 2);

            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            ObjComm.objTester.SetPotentialPower(15);
            ObjComm.objTester.ConfigSRQMP(true, 15);
            ObjComm.objTester.ConfigSRQGP(true, 15);
            ObjComm.StartTestCase_V_1_3(10, CoilType.TPR_1E, SectionID.FOD);
            ModuleHelper.IsTestcasesavin = false;
            // Offsets for the received-power ranges are given as two lists that pair by index: 300
            // with 0, 500 with -1 and 750 with -1.
            ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 300, 500, 750 }, new List<double>() { 0, -1, -1 });
            ObjComm.objTester.FullLoadResistance(true, 9600);
            bool isMsgidentified = false;
            // isCompliance is set by the wait and only picks the wording of the move-FO prompt
            // below.
            isMsgidentified = ObjComm.waitforexpectedMsgandResponse_multiple(60, ObjComm.QITimingParameters._10_MinutesDelay, out bool isCompliance, MsgType._ProprietaryData, MsgType._91, ObjComm.iFWmsupdateCount);

            if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return IsExecute;
            }


            if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return IsExecute;
            }
            if (isMsgidentified)
            {
                // A FOD assertion from the firmware means power transfer was not reached, which is
                // recorded as FAIL.
                AssersionMsg getfirstmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.FOD.ToString());
                if (getfirstmsg == null)
                {
                    if (isCompliance)
                        FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter Product NAKs one or more FOD data packets and does not enable the TPR to send RP/0 data packets", "", "",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    else
                        FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter does not enable the TPR to send RP/0 data packets", "", "",
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    // IterateCount starts at 0 and goes up on each call, so recursion goes on
                    // while it is 10 or less, giving at most 11 attempts. The eleventh records
                    // PASS with "Maximum retries" and returns false.
                    if (IterateCount <= 10)
                        IsExecute = findCriticalPosition(qITestResult);
                    else
                    {
                        qITestResult.UpdateTestDesc("Maximum retries are done.");
                        qITestResult.UpdateTestResult(TestResult.PASS);
                        return IsExecute;
                    }

                }
                else
                {
                    qITestResult.UpdateTestDesc("Power transmitter unable to enter Power transfer phase");
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                }

            }
            else
            {
                // This branch is the only one that returns true, which lets ExecuteTestcase move
                // on to loading.
                FWAppObj.FWHost.ShowMessage("Fix the FO position and make sure not to change the position of the coil \n" +
                                                  " since ACK response is observed for FOD status packets.", "", "",
                                                  MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                IsExecute = true;
            }
            return IsExecute;

        }
        public StatusMessage AddStatusMsgs_A()
        {

            List<StatusMessageElement> lstMsgs2 = new List<StatusMessageElement>();
            // Expects one CEP carrying END_POWER_TRANSFER, which RUN_Load uses as the sign that
            // the transmitter cut power. The two texts are shown as the received or pending
            // status.
            StatusMessageElement _FSK_FD = new StatusMessageElement(MsgType._CEP, false, 1, MsgDecodedEnum.END_POWER_TRANSFER);
            _FSK_FD.strReceivedExpData = "Tester established Communication with BSUT.";
            _FSK_FD.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstMsgs2.Add(_FSK_FD);
            StatusMessage MsgId2 = new StatusMessage(lstMsgs2, 1);
            return MsgId2;
        }

        public bool ValidateTest()
        {
            bool Isvalidated = false;
            try
            {
                // Renames the capture stopped under TestId plus icount to the plain TestId. Errors
                // are only logged, and the method returns false.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return Isvalidated;
        }


        /// <summary>
        /// Checks the Q-factor and resonance values the tester sent in FOD packets during
        /// negotiation and adds one sub-result to itest; it always returns false.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool Isvalidated = false;
            // Emptiness is checked on the first stored helper's messages, while the phase search
            // below uses the helper passed in.
            List<QIMsg> qimsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult isdtestresult = new QITestResult("TD_10_1_10 : Verify FOD data packets", 1);
            QIProtocolTimeParams LoadGroup = new QIProtocolTimeParams();
            if (qimsgs.Count > 0)
            {
                double resoncefreq = ObjComm.objhelper.updateCoilQFactor(CoilType.TPR_1E);
                double resonensefreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.TPR_1E);
                // Finds the negotiation phase holding a _08 message. Without it the sub-result is
                // FAIL.
                QIPhaseControl getvaCEPQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType._08);
                if (getvaCEPQIphase != null)
                {
                    List<QIMsg> Msgs = new List<QIMsg>();
                    // The last proprietary MSG_1 packet is taken in each direction, so up to two
                    // packets are checked, and both update the same sub-result.
                    QIMsg FOD_Status1 = ObjComm.objhelper.GetExpectedLastQIMessage(getvaCEPQIphase.qIMsgs, MsgType._ProprietaryData, MsgDecodedEnum.MSG_1, (int)MeasurementDir.Transmitter_To_Receiver, -1);
                    QIMsg FOD_Status2 = ObjComm.objhelper.GetExpectedLastQIMessage(getvaCEPQIphase.qIMsgs, MsgType._ProprietaryData, MsgDecodedEnum.MSG_1, (int)MeasurementDir.Receiver_To_Transmitter, -1);
                    if (FOD_Status1 != null)
                        Msgs.Add(FOD_Status1);
                    if (FOD_Status2 != null)
                        Msgs.Add(FOD_Status2);

                    if (Msgs.Count > 0)
                    {
                        foreach (var item in Msgs)
                        {
                            QIMsgElement getmsgid = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MSG_1);
                            // A MSG_1 value of 0 marks a Q-factor packet, and a value of 1 marks a
                            // resonance packet.
                            if (getmsgid != null && getmsgid.DecodedVal == 0)
                            {
                                // Expected value is the coil value minus 10 percent, rounded by
                                // nearestNumberToDouble, with ±1 accepted. For example, 50 gives
                                // 45, so 44 to 46 yields NA and anything else yields FAIL.
                                int exqfactor = ObjComm.objhelper.nearestNumberToDouble(resoncefreq - (resoncefreq * 10 / 100));
                                QIMsgElement qfactor = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.Q_FACTOR);
                                if ((qfactor != null && qfactor.DecodedVal < exqfactor - 1) || (qfactor != null && qfactor.DecodedVal > exqfactor + 1))
                                    isdtestresult.UpdateTestResult(TestResult.FAIL);
                                else
                                    isdtestresult.UpdateTestResult(TestResult.NA);
                                // If the packet holds no Q factor element, qfactor is null and
                                // N/A is reported as its value.
                                isdtestresult.UpdateTestDesc("Tester set FOD/QF value to " + (qfactor != null ? qfactor.DecodedVal.ToString("#0.##") : "N/A"));
                            }
                            else if (getmsgid != null && getmsgid.DecodedVal == 1)
                            {
                                // Expected value is the coil value plus 2 percent, rounded, with
                                // ±1 accepted. For example, 100 gives 102, so 101 to 103 passes as
                                // NA. The value is read from the Q_FACTOR element, and a missing
                                // element also gives NA.
                                int exresonsefreq = ObjComm.objhelper.nearestNumberToDouble(resonensefreq + resonensefreq * 2 / 100);
                                QIMsgElement resonsefrequency = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.Q_FACTOR);
                                if ((resonsefrequency != null && resonsefrequency.DecodedVal < exresonsefreq - 1) || (resonsefrequency != null && resonsefrequency.DecodedVal > exresonsefreq + 1))
                                    isdtestresult.UpdateTestResult(TestResult.FAIL);
                                else
                                    isdtestresult.UpdateTestResult(TestResult.NA);
                                isdtestresult.UpdateTestDesc("Tester set FOD/RF value to " + (resonsefrequency != null ? resonsefrequency.DecodedVal.ToString("#0.##") : "N/A"));
                            }
                        }
                    }
                    else
                    {
                        isdtestresult.UpdateTestResult(TestResult.FAIL);
                        isdtestresult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    isdtestresult.UpdateTestResult(TestResult.FAIL);
                    isdtestresult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(isdtestresult);
            }
            else
            {
                isdtestresult.UpdateTestResult(TestResult.FAIL);
                isdtestresult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(isdtestresult);
            }

            return Isvalidated;
        }
    }
}
