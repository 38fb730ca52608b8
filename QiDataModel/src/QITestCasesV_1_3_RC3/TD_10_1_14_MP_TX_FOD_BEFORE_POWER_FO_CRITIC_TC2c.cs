/*
 * Runs a transmitter foreign-object heating test, but only when potentialPower cast to int is at
 * least 7 and the DUT profile is TX; otherwise it records PASS with a not-applicable note.
 * ExecuteTestcase prompts the operator and starts streaming. findCriticalPosition then recurses
 * until the object's position is accepted, and RUN_Load is looped, lowering MaxLoad by 50 after
 * each cooled-down pass until it reaches 400 or an outcome ends the loop. The instance fields
 * carry state between these calls: MaxLoad, the icount pass counter, the message-count baselines
 * and IterateCount. The ValidateTest overloads run afterwards, renaming the capture and checking
 * the recorded FOD packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_1_14_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2c : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        /// <summary>
        /// Shared comm configuration, fetched once in the constructor and used by every method for
        /// the tester, the stream service and the helpers.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on each RUN_Load call, so the capture stopped after the load loop is named
        /// TestId plus the final pass count, for example "…3" after three passes.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Baseline count of assertion messages, passed to the wait calls so that only messages
        /// arriving after this point are considered; refreshed after positioning and again in
        /// CoolDownFOD.
        /// </summary>
        int iFWmsgCount = 0;
        int iQimsgCount = 0;
        List<double> itempvalues = new List<double>();
        /// <summary>
        /// Load value that sets the load resistance as (int)(9000.0 / MaxLoad * 1000.0). The start
        /// value 1666.666 gives 5400, and after one 50 step 1616.666 gives 5567. CoolDownFOD shows
        /// it to the operator in mA.
        /// </summary>
        double MaxLoad = 1666.666;
        /// <summary>
        /// Counts findCriticalPosition calls on this instance, including recursive ones, so the
        /// retry limit applies across the whole positioning phase.
        /// </summary>
        int IterateCount = 0;
        public TD_10_1_14_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2c()
        {
            iFWmsgCount = 0;
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path, since ret is never set; the outcome is reported only
        /// through testCase.TestResultObject and the validation helpers that are added.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            if ((int)ModuleHelper.potentialPower >= 7 && QIHelper._dutProfile == DutProfile.TX)
            {
                iFWmsgCount = 0;
                // Enabled before the dialogs so that the TemperatureDataEnabled check after
                // Start_Service can tell whether thermomux data is actually arriving.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

                DialogResult dialogResult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                // When the test is not selected, nothing is started and no result is written here.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    dialogResult = FWAppObj.FWHost.ShowMessage("Place the TPR#MP4 simultaneously with the Foreign Object(RFO#4) on the Power Transmitter then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    if (dialogResult == DialogResult.OK)
                    {
                        QIHelper.IsFODTestEnabled = false;
                        // The six channels include both thermomux inputs, which carry the ambient
                        // and FO probes that the operator was asked to connect.
                        List<MeasurementChannels> msmChannels = new List<MeasurementChannels>() { MeasurementChannels.IOUT, MeasurementChannels.VOUT, MeasurementChannels.VRECT, MeasurementChannels.IRECT, MeasurementChannels.ThermoMux1, MeasurementChannels.ThermoMux2};
                        this.ObjComm.Start_Service(testCase.TestId + "0_Position", msmChannels, true, 495);
                        // Without temperature data there is nothing to judge, so the run is
                        // stopped and marked TestNotDone instead of applying any load.
                        if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            if (findCriticalPosition(testCase.TestResultObject))
                            {
                                // Message counts are captured after positioning, so RUN_Load waits
                                // only on traffic produced during the load phase.
                                iFWmsgCount = this.ObjComm.m_StrmSrv.FWAserMsgList.Count;
                                iQimsgCount = this.ObjComm.m_StrmSrv.QiMsgList.Count;
                                ModuleHelper.IsSkip_testCase = false;
                                // Each false return from RUN_Load means a cooled-down pass with
                                // MaxLoad still above 400, so the loop runs at most 26 passes from
                                // 1666.666 (1666.666 − 26×50 = 366.666). Any pass that ends in a
                                // temperature, user-stop, skip, cancel or wait-failure outcome
                                // returns true and leaves the loop.
                                while (true)
                                {
                                    if (RUN_Load(testCase.TestResultObject, CoilType.FOD, 60))
                                        break;
                                }
                                // The capture is stopped under TestId plus icount, the name that
                                // ValidateTest() later renames to TestId.
                                this.ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1));
                            }
                            else
                            {
                                // When positioning fails, findCriticalPosition has already written
                                // the result, and here only the messages are kept and the capture
                                // is stopped under its start name.
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1));
                                this.ObjComm.Stop_Service(testCase.TestId + "0_Position", null, false);
                            }
                        }
                        else
                        {
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1));
                            this.ObjComm.Stop_Service(testCase.TestId + "0_Position", null, false);
                            testCase.TestResultObject.UpdateTestResult(TestResult.TestNotDone);
                            testCase.TestResultObject.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        }
                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc(@"This testcase is only applicable to EPP Power Transmitter Products having a Potential Load Power of 15 W or higher");
            }
            return ret;
        }

        /// <summary>
        /// Applies the current MaxLoad, waits for valid messages while the FO heats, then judges
        /// the peak temperature against maxtemp. It returns true when the test should end and false
        /// when a cooled-down pass left MaxLoad above 400, which asks for another pass.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool Ret = false;

            icount++;
            QIHelper.IsFODTestEnabled = false;
            // The max-temperature tracking is enabled only around the wait and switched off once
            // MaxTemperatureValue has been read below.
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            ObjComm.objTester.FullLoadResistance(true, (int)(9000.0 / MaxLoad * 1000.0));
            bool issuccess = ObjComm.waitforvalidMsgsFOD_PrePower(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, iQimsgCount, AddStatusMsgs_A(), 600, maxtemp);
            // The second wait runs only when the first wait failed, the last Qi message is RP_ID,
            // the FO has not reached its max temperature and no Cancelled assertion exists, so
            // QiMsgList must hold at least one message here.
            if (!issuccess && ObjComm.m_StrmSrv.QiMsgList.Last<QIMsg>().msgType == MsgType.RP_ID && !ModuleHelper.fodReachedMaxTemp && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Cancelled) == null)
            {


                List<QIMsg> qiMsgList = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.RP_ID);
                // Elapsed RP_ID time runs from the first message's start to the last one's stop.
                // For example, with a delay of 600 and 450.7 elapsed, allowedMsgWaitTime is 150
                // and the second wait gets a timeout of 160. Once elapsed reaches the delay, the
                // allowance stays 0 and the timeout is 10.
                double dFODElaspedTime = qiMsgList.Last<QIMsg>().dStopTime - qiMsgList.First<QIMsg>().dStartTime;
                int allowedMsgWaitTime = 0;
                if (dFODElaspedTime < (double)ObjComm.QITimingParameters._10_MinutesDelay)
                    allowedMsgWaitTime = ObjComm.QITimingParameters._10_MinutesDelay - (int)dFODElaspedTime;
                issuccess = ObjComm.waitforvalidMsgsFOD_PrePower(10, allowedMsgWaitTime + 10, iFWmsgCount, iQimsgCount, AddStatusMsgs_A(), allowedMsgWaitTime, maxtemp);
            }
            double maxtemperature = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> itempList = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            // The list holds only this one reading, so each Max over it equals maxtemperature.
            itempList.Add(maxtemperature);
            QITestResult qiItest = new QITestResult("FOD Temperature check");
            ModuleHelper.IsTestcasesavin = false;
            // The checks run in this order: over-temperature, then force stop, then skip. The
            // over-temperature flag is cleared here so that a later pass or run does not see it
            // again.
            if (ModuleHelper.fodReachedMaxTemp)
            {
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", Enumerable.Max(itempList)));
                return true;
            }
            else if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return true;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return true;
            }
            else
            {
                // A successful wait leads to a cooldown prompt; a failed wait ends the test, with
                // the temperature judged or power transfer reported as missing.
                if (issuccess)
                {
                    DialogResult isSaved = DialogResult.None;
                    isSaved = this.CoolDownFOD(MaxLoad);
                    if (isSaved == DialogResult.OK)
                    {

                        // Steps the load down for the next pass. Only once it has reached 400 or
                        // less is the test judged; above that, control falls to the final return
                        // false.
                        MaxLoad -= 50.0;
                        if (MaxLoad <= 400.0)
                        {
                            double dMaxTemp = Enumerable.Max(itempList);
                            if (dMaxTemp > 0.0)
                            {
                                // A value equal to maxtemp passes, and 0 or below is treated as a
                                // failed thermomux read, not a temperature.
                                if (dMaxTemp <= (double)maxtemp)
                                {
                                    qiItest.UpdateTestResult(TestResult.PASS);
                                    qiItest.UpdateTestDesc("FOD reached Max temperature of :" + dMaxTemp.ToString("##.###") + " \u00B0C, Spec Limit is [ <" + maxtemp.ToString() + " \u00B0C]");
                                }
                                else
                                {
                                    qiItest.UpdateTestResult(TestResult.FAIL);
                                    qiItest.UpdateTestDesc("FOD reached Max temperature of :" + dMaxTemp.ToString("##.###") + " \u00B0C , Spec Limit is [ <" + maxtemp.ToString() + " \u00B0C]");
                                }
                            }
                            else
                            {
                                qiItest.UpdateTestResult(TestResult.TestNotDone);
                                qiItest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                            }
                            qITestResult.AddTest(qiItest);
                            Ret = true;
                            return Ret;
                        }
                    }
                    else
                    {
                        // Cancel in the cooldown dialog ends the whole loop with an ABORTED
                        // subtest.
                        qiItest.UpdateTestResult(TestResult.ABORTED);
                        qiItest.UpdateTestDesc("Test aborted !");
                        qITestResult.AddTest(qiItest);
                        Ret = true;
                        return Ret;
                    }

                }
                else
                {
                    // With the wait failed, temperature is still judged if any RP_ID message was
                    // seen in the power transfer phase; otherwise the transmitter is reported as
                    // never entering power transfer.
                    List<QIMsg> qiMsgList = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.RP_ID && x.phaseType == Phase_Type.TypePowerTransfer);
                    if (qiMsgList.Count > 0)
                    {
                        double dMaxTemp = Enumerable.Max(itempList);
                        if (dMaxTemp > 0.0)
                        {
                            if (dMaxTemp <= (double)maxtemp)
                            {
                                qiItest.UpdateTestResult(TestResult.PASS);
                                qiItest.UpdateTestDesc("FO reached Max temperature of :" + dMaxTemp.ToString("##.###") + " \u00B0C, Spec Limit is [ <" + maxtemp.ToString() + " \u00B0C]");
                            }
                            else
                            {
                                qiItest.UpdateTestResult(TestResult.FAIL);
                                qiItest.UpdateTestDesc("FO reached Max temperature of :" + dMaxTemp.ToString("##.###") + " \u00B0C , Spec Limit is [ <" + maxtemp.ToString() + " \u00B0C]");
                            }
                        }
                        else
                        {
                            qiItest.UpdateTestResult(TestResult.TestNotDone);
                            qiItest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                        }
                    }
                    else
                    {
                        qiItest.UpdateTestResult(TestResult.TestNotDone);
                        qiItest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }

                    qITestResult.AddTest(qiItest);
                    Ret = true;
                    return Ret;
                }

                return Ret;

            }

        }

        /// <summary>
        /// Refreshes the message baselines so that the next RUN_Load pass ignores traffic from the
        /// cooldown. It re-enables the thermomux if its data stopped, then returns the operator's
        /// OK or Cancel choice.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult ret = DialogResult.Cancel;
            iFWmsgCount = this.ObjComm.m_StrmSrv.FWAserMsgList.Count;
            iQimsgCount = this.ObjComm.m_StrmSrv.QiMsgList.Count;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            ret = this.ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
              "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return ret;
        }
        /// <summary>
        /// Starts a test run with the FOD coil and current load and waits for RP_FOD and
        /// AckNakPower traffic. A true wait result means the transmitter did not accept the
        /// position, so the operator moves the FO 5 mm outward and the method calls itself again. A
        /// false result means ACK was observed, and the position is kept with a true return.
        /// </summary>
        public bool findCriticalPosition(QITestResult qITestResult)
        {
            bool Ret = false;
            IterateCount++;
            this.ObjComm.objTester.ClearPrevTestCase();
            this.ObjComm.objTester.CoilSelection(CoilType.FOD, true);
            this.ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            this.ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            // The run starts again on each recursive call, after ClearPrevTestCase and the coil,
            // Q-factor and resonance settings above.
            ObjComm.StartTestCase_V_1_3(14, CoilType.FOD, SectionID.K, true, false, null, false, -1, false, 0, false, false, -1);
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.objTester.rPMultiRangeOffset(true, new[] { 300, 500, 750 }.ToList(), new[] { 0.0, -1.0, -1.0 }.ToList());
            ObjComm.objTester.FullLoadResistance(true, (int)(9000.0 / MaxLoad * 1000.0));
            // isprepower only selects which of the two move prompts is shown.
            bool wpt_valid = this.ObjComm.waitforexpectedMsgandResponse_multiple(60, this.ObjComm.QITimingParameters._10_MinutesDelay, out bool isprepower, MsgType.RP_FOD, MsgType.AckNakPower, this.ObjComm.iFWmsupdateCount);
            // The force-stop and skip flags are checked before the wait result, so either one ends
            // positioning with false and ABORTED.
            if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return Ret;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return Ret;
            }
            else
            {
                if (wpt_valid)
                {
                    // Here a cancellation is found by comparing MsgDesc with the enum's name
                    // string; RUN_Load instead checks the testStatus field.
                    AssersionMsg cancelledMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.Cancelled.ToString());

                    if (cancelledMsg == null)
                    {
                        if (isprepower)
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter Product NAKs one or more FOD data packets and does not enable the TPR to send RP/0 data packets",
                                "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        else
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter does not enable the TPR to send RP/0 data packets",
                               "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        // The limit is checked after the increment, so the first call plus ten
                        // retries give at most 11 calls; the 11th records FAIL with "Maximum
                        // retries are done."
                        if (IterateCount <= 10)
                        {
                            // The result of the deepest call is passed back up unchanged through
                            // every level of recursion.
                            Ret = findCriticalPosition(qITestResult);

                        }
                        else
                        {
                            qITestResult.UpdateTestDesc("Maximum retries are done.");
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            return Ret;
                        }
                    }
                    else
                    {
                        // A Cancelled message gives TestNotDone and a false return, so
                        // ExecuteTestcase skips the load phase.
                        qITestResult.UpdateTestDesc("Power transmitter unable to enter Power transfer phase");
                        qITestResult.UpdateTestResult(TestResult.TestNotDone);
                    }
                }
                else
                {
                    FWAppObj.FWHost.ShowMessage("Fix the FO position and make sure not to change the position of the coil \n" +
                        " since ACK response is observed for FOD status packets.",
                               "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    Ret = true;
                }
            }
            return Ret;
        }

        /// <summary>
        /// Builds the expected-status description passed to each RUN_Load wait: a single RP_ID
        /// element decoded as DeviceID, with operator texts for received and not-yet-received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {


            List<StatusMessageElement> statusMessageElementList = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.RP_ID, false, 1, MsgDecodedEnum.DeviceID);
            statusMessageElement.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElementList.Add(statusMessageElement);
            return new StatusMessage(statusMessageElementList, 1);
        }
        /// <summary>
        /// Renames the capture saved under TestId plus icount to plain TestId. Errors are only
        /// logged, and the method returns false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool Ret = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + (ex == null ? null : ex.ToString()));
            }
            return Ret;
        }

        /// <summary>
        /// Checks the negotiation-phase FOD packets with status values 0 and 1 against the
        /// product's values; it adds one subtest to itest and returns false on every path.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool Ret = false;

            // The emptiness check uses the first stored helper's messages, while the phase lookup
            // below uses the helper that was passed in.
            List<QIMsg> qIMsgs = _qivalidation[0].qIMsgs;
            QITestResult qiitest = new QITestResult("TD_10_1_14 : Verify FOD data packets", 1);
            QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
            if (qIMsgs.Count > 0)
            {
                double ProductResfreq = ObjComm.objhelper.updateCoilQFactor(CoilType.FOD);
                double ProductQfactor = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.FOD);
                // A null phase means no negotiation phase was found in the passed helper's phase
                // data, and this is reported as TestNotDone.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TypeNegotiation);
                if (qIPhaseControl != null)
                {
                    List<QIMsg> qIMsgList = new List<QIMsg>();
                    // The last RP_FOD messages with RPStatus values 0 and 1 are looked up
                    // separately, and whichever are found are checked in that order.
                    QIMsg qIFODStatus = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.RP_FOD, MsgDecodedEnum.RPStatus, 0);
                    QIMsg qIFODDatapkt = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.RP_FOD, MsgDecodedEnum.RPStatus, 1);

                    if (qIFODStatus != null)
                        qIMsgList.Add(qIFODStatus);
                    if (qIFODDatapkt != null)
                        qIMsgList.Add(qIFODDatapkt);
                    if (qIMsgList.Count > 0)
                    {
                        // Both messages update the same qiitest, and a message whose RPStatus
                        // element is missing or is neither 0 nor 1 is skipped without changing it.
                        foreach (QIMsg qIMsg in qIMsgList)
                        {
                            QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RPStatus);
                            if (qIMsgElement != null && qIMsgElement.DecodedVal == 0)
                            {

                                // The target is the product value from updateCoilQFactor reduced
                                // by 10%, with a window of ±1 inclusive. For example, 50 gives 45
                                // before nearestNumberToDouble, and 45 then passes 44 through 46.
                                int resonanceFreq = ObjComm.objhelper.nearestNumberToDouble(ProductResfreq - (ProductResfreq * 10.0 / 100.0));
                                QIMsgElement coilQElement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.Coilqvalue);
                                // If the Coilqvalue element is missing, both lifted comparisons
                                // are false and the Passed branch runs. The description line after
                                // that then shows no value.
                                if ((coilQElement?.DecodedVal < resonanceFreq - 1) ||
                                (coilQElement?.DecodedVal > resonanceFreq + 1))
                                {
                                    qiitest.UpdateTestResult(TestResult.TestNotDone);
                                }
                                else
                                {
                                    qiitest.UpdateTestResult(TestResult.PASS);
                                }
                                qiitest.UpdateTestDesc("Tester set FOD/QF value to " + coilQElement?.DecodedVal.ToString("#0.##"));
                            }
                            else if (qIMsgElement != null && qIMsgElement.DecodedVal == 1)
                            {

                                // The target is the product value from updateCoilResonenseFreq
                                // raised by 2%, with an inclusive ±1 window. For example, 100
                                // gives 102 before nearestNumberToDouble, which passes 101 through
                                // 103; a missing Coilqvalue again takes the PASS branch.
                                int resonanceFreq = ObjComm.objhelper.nearestNumberToDouble(ProductQfactor + (ProductQfactor * 2.0 / 100.0));
                                QIMsgElement coilQElement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.Coilqvalue);
                                if ((coilQElement?.DecodedVal < resonanceFreq - 1) ||
                                (coilQElement?.DecodedVal > resonanceFreq + 1))
                                {
                                    qiitest.UpdateTestResult(TestResult.TestNotDone);
                                }
                                else
                                {
                                    qiitest.UpdateTestResult(TestResult.PASS);
                                }
                                qiitest.UpdateTestDesc("Tester set FOD/RF value to " + coilQElement?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        qiitest.UpdateTestResult(TestResult.TestNotDone);
                        qiitest.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    qiitest.UpdateTestResult(TestResult.TestNotDone);
                    qiitest.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(qiitest);
            }
            else
            {
                // With no stored messages, nothing is checked and a TestNotDone subtest is still
                // added to itest.
                qiitest.UpdateTestResult(TestResult.TestNotDone);
                qiitest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qiitest);
            }
            return Ret;
        }
    }
}
