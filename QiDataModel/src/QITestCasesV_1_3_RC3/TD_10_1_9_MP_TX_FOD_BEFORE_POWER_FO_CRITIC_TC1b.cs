/*
 * Runs a foreign-object heating test for the DUT_MP_RES profile. The operator is guided to place a
 * test receiver and a foreign object, and the code searches for a position where the transmitter
 * accepts the FOD packets. It then loads the transmitter round after round while it tracks the
 * thermomux peak temperature. ExecuteTestcase starts the stream service, calls
 * findCriticalPosition, and then calls RUN_Load in a loop until it reports a settled result.
 * Counts of firmware assertion and Qi messages are kept as baselines so that each wait only looks
 * at newer messages. The two ValidateTest overloads then rename the capture and check the FOD
 * calibration packets against the coil's Q factor and resonance frequency.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// The ValidateTest overload with parameters reads qIvalidationhelpers at index 0, so that list
    /// must hold at least one entry before it runs.
    /// </summary>
    public class TD_10_1_9_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1b : iTestCase
    {
        #region variables
        /// <summary>
        /// Shared tester communication object from GetTesterCommCfgObject(false); all service, wait
        /// and tester configuration calls go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        /// <summary>
        /// Captured message sets; every path of ExecuteTestcase that starts the stream service adds
        /// exactly one entry, and the not-applicable path adds none.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// icount counts RUN_Load calls and becomes the suffix of the capture name given to
        /// Stop_Service and ValidateTest(); iFWmsgCount and iQImsgCount are list-length baselines
        /// so the waits consider only messages that arrive after them.
        /// </summary>
        int icount = 0, iFWmsgCount = 0, iQImsgCount = 0;
        List<double> itempvalues = new List<double>();
        /// <summary>
        /// MaxLoad starts at 1000 and drops by 50 after each cooled-down round; RUN_Load derives
        /// the load setting from it and finishes once it reaches 400. IterateCount counts
        /// findCriticalPosition calls, and nothing here resets it.
        /// </summary>
        int MaxLoad = 1000, IterateCount = 0;
        #endregion
        #region Constructor
        /// <summary>
        /// Only zeroes the firmware message baseline, fetches the shared comm object and creates an
        /// empty validation list.
        /// </summary>
        public TD_10_1_9_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1b()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region members
        /// <summary>
        /// Runs only when potential power, cast to int, is at least 5 and the profile is
        /// DUT_MP_RES; otherwise it records PASS with a not-applicable description. Both paths end
        /// by turning off the MP and GP SRQ configuration with value 15.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            if ((int)ModuleHelper.potentialPower >= 5 && TeldeVio.QIHelper._dutProfile == DutProfile.DUT_MP_RES)
            {
                iFWmsgCount = 0;
                // Temperature streaming is switched on before the prompts so that the check after
                // Start_Service can see whether thermomux data arrived.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                var dialogresult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1,
                System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                // If the case is not selected, or the operator does not answer OK, nothing is
                // recorded and no service is started; only the final SRQ reset runs.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    dialogresult = FWAppObj.FWHost.ShowMessage("Place the TPR#MP1B simultaneously with the Foreign Object(RFO#4) on the Power Transmitter then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1,
                    System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    if (dialogresult == System.Windows.Forms.DialogResult.OK)
                    {
                        QIHelper.IsFODTestEnabled = false;
                        // Electrical channels plus both thermomux channels are streamed; the
                        // capture starts under TestId + "0_Position", the same name the failure
                        // paths pass to Stop_Service.
                        var lstChannels = new List<MeasurementChannels>() { MeasurementChannels.VRECT, MeasurementChannels.IRECT, MeasurementChannels.PRECT, MeasurementChannels.VOUT, MeasurementChannels.THERMOMUX_CH1, MeasurementChannels.THERMOMUX_CH2 };
                        ObjComm.Start_Service(testCase.TestId + "0_Position", lstChannels, true, 495);
                        if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            if (findCriticalPosition(testCase.TestResultObject))
                            {
                                // Baselines are taken after the position search so the first
                                // RUN_Load wait ignores that search's messages; IsSkip_testCase is
                                // cleared so that only a skip raised during loading ends the loop.
                                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
                                iQImsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
                                ModuleHelper.IsSkip_testCase = false;
                                // Each RUN_Load call is one load-and-cool round. It returns true
                                // on a verdict, abort, skip, over-temperature or cancel, and false
                                // after a cooled round while MaxLoad is still above 400, so the
                                // loop goes on at the next MaxLoad.
                                while (true)
                                {
                                    if (RUN_Load(testCase.TestResultObject, CoilType.RFO4, 60))
                                        break;
                                }

                                // The capture is stopped under TestId + icount, the name that
                                // ValidateTest() later renames back to TestId.
                                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Binary_Positive_Null));
                            }
                            else
                            {

                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Binary_Positive_Null));
                                ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            }
                        }
                        else
                        {
                            // Without thermomux data the case is recorded as NA, but the captured
                            // messages are still kept for validation.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Binary_Positive_Null));
                            ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                            testCase.TestResultObject.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        }
                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP Power Transmitter Products having a Potential Load Power of 12W or higher");
            }
            ObjComm.objTester.ConfigSRQMP(false, 15);
            ObjComm.objTester.ConfigSRQGP(false, 15);
            return ret;
        }

        /// <summary>
        /// One loading round at the current MaxLoad, with maxtemp as the inclusive pass limit in
        /// °C. Returns true once the parent result or a sub-result is settled, and false only when
        /// the operator confirmed cool-down and MaxLoad is still above 400.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool ret = false;
            icount++;
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            // The load value is 12000 scaled by 1000 / MaxLoad and truncated to int: MaxLoad 1000
            // gives 12000, 950 gives 12631 (from 12631.57), and 450 gives 26666, so the value
            // grows as MaxLoad falls.
            ObjComm.objTester.FullLoadResistance(true, (int)(12000d / MaxLoad * 1000d));
            // Waits for the status message from AddStatusMsgs_A and considers only messages past
            // the baselines; maxtemp is handed on, and fodReachedMaxTemp, checked below, is how an
            // over-temperature stop is reported back.
            bool found = ObjComm.waitforvalidMsgsFOD_PrePower(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, iQImsgCount, AddStatusMsgs_A(), 600, maxtemp);
            // A second, shorter wait runs only when the first found no match, the newest Qi
            // message is still a data value packet, no over-temperature stop happened and no
            // firmware assertion carries NA status.
            if (!found && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.DATA_VALUE_PACKET && ModuleHelper.fodReachedMaxTemp == false
                && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.NA) == null)
            {
                var transition_rp0 = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.DATA_VALUE_PACKET);
                // The span runs from the start of the first data value packet to the end of the
                // last one, and the rest of the delay parameter is waited again. With a delay of
                // 600 and a span of 450, lasttimeleft is 150 and the timeout is 160. If the span
                // already covers the delay, lasttimeleft stays 0 and the timeout is 10.
                var lasttimetorp0 = transition_rp0.Last().dStopTime - transition_rp0.First().dStartTime;
                var lasttimeleft = 0;
                if (lasttimetorp0 < ObjComm.QITimingParameters._10_MinutesDelay)
                    lasttimeleft = ObjComm.QITimingParameters._10_MinutesDelay - (int)lasttimetorp0;
                //self-customize waiting time for the last transition time of rp/0, considering a tolerance of 10sec
                found = ObjComm.waitforvalidMsgsFOD_PrePower(10, lasttimeleft + 10, iFWmsgCount, iQImsgCount, AddStatusMsgs_A(), lasttimeleft, maxtemp);
            }
            // Peak temperature tracked since EnableTempMaxValue was set at the start of this
            // round; tracking is turned off right after the read. lsttemp holds only this one
            // value, so its Max is that reading.
            double temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> lsttemp = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            lsttemp.Add(temp);
            QITestResult itest = new QITestResult("FOD Temperature check");
            ModuleHelper.IsTestcasesavin = false;
            // Over-temperature is checked before user stop and skip, and its flag is cleared here.
            // This path marks the parent result FAIL directly rather than adding a sub-result.
            if (ModuleHelper.fodReachedMaxTemp)
            {
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + lsttemp.Max() + "\u00B0C)");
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
                // A matched wait leads to the cool-down prompt. On OK, MaxLoad drops by 50, and
                // while it stays above 400 the method falls through to return false. Starting from
                // 1000, twelve cooled rounds (MaxLoad 1000 down to 450) come before the drop to
                // 400 triggers the verdict.
                if (found)
                {
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
                    result = CoolDownFOD(MaxLoad);
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        MaxLoad -= 50;
                        if (MaxLoad <= 400)
                        {
                            // A reading of 0 or below counts as a thermomux read error (NA);
                            // otherwise the reading passes when it is at or below maxtemp.
                            double tempa = lsttemp.Max();
                            if (tempa > 0)
                            {
                                if (tempa <= maxtemp)
                                {
                                    itest.UpdateTestResult(TestResult.PASS);
                                    itest.UpdateTestDesc("FO reached Max temperature of :" + tempa.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                }
                                else
                                {
                                    itest.UpdateTestResult(TestResult.FAIL);
                                    itest.UpdateTestDesc("FO reached Max temperature of :" + tempa.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                }
                            }
                            else
                            {
                                itest.UpdateTestResult(TestResult.NA);
                                itest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                            }
                            qITestResult.AddTest(itest);
                            ret = true;
                            return ret;
                        }
                    }
                    else
                    {
                        // Cancel in the cool-down prompt ends the loop with an ABORTED sub-result.
                        itest.UpdateTestResult(TestResult.ABORTED);
                        itest.UpdateTestDesc("Test aborted !");
                        qITestResult.AddTest(itest);
                        ret = true;
                        return ret;
                    }
                }
                else
                {
                    // When the wait did not match, a temperature verdict is given only if some
                    // data value packet in the whole list was seen in the power transfer phase;
                    // otherwise the result is NA. Either way the loop ends.
                    var Transition = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.DATA_VALUE_PACKET && x.phaseType == Phase_Type.Power_Transfer_Phase);
                    double tempa = lsttemp.Max();
                    if (Transition.Count > 0)
                    {
                        if (tempa > 0)
                        {
                            if (tempa <= maxtemp)
                            {
                                itest.UpdateTestResult(TestResult.PASS);
                                itest.UpdateTestDesc("FO reached Max temperature of :" + tempa.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                itest.UpdateTestResult(TestResult.FAIL);
                                itest.UpdateTestDesc("FO reached Max temperature of :" + tempa.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                            }
                        }
                        else
                        {
                            itest.UpdateTestResult(TestResult.NA);
                            itest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                        }

                    }
                    else
                    {
                        itest.UpdateTestResult(TestResult.NA);
                        itest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }
                    qITestResult.AddTest(itest);
                    ret = true;
                    return ret;
                }
            }
            // Reached only after an OK cool-down with MaxLoad still above 400, and returns false
            // to request another round.
            return ret;
        }

        /// <summary>
        /// Resets both message baselines to the current list lengths so the next round's wait skips
        /// all that was captured so far, and turns the thermomux back on if its data is off.
        /// cutOffCurrent is shown with the #0.### format, so 950 prints as "950". In RUN_Load, OK
        /// continues and Cancel aborts.
        /// </summary>
        public System.Windows.Forms.DialogResult CoolDownFOD(double cutOffCurrent)
        {
            System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.Cancel;

            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            iQImsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dialogResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + System.Environment.NewLine,
                ModuleHelper.AppName,
                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk);

            return dialogResult;
        }

        /// <summary>
        /// Sets up the tester for the RFO4 coil at potential power 12, starts the sub-case and
        /// waits for a configuration value packet or a fault. Returns true only when the wait finds
        /// no match, which the prompt treats as the FOD status packets being ACKed. A match without
        /// an NA firmware assertion asks the operator to move the object 5mm outward and retries.
        /// </summary>
        public bool findCriticalPosition(QITestResult qITestResult)
        {
            bool ret = false;
            IterateCount++;
            ObjComm.objTester.ClearPrevTestCase();
            ObjComm.objTester.CoilSelection(CoilType.RFO4, true);
            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            ObjComm.objTester.SetPotentialPower(12);
            ObjComm.objTester.ConfigSRQMP(true, 12);
            ObjComm.objTester.ConfigSRQGP(true, 12);
            ObjComm.StartTestCase_V_1_3(9, CoilType.RFO4, SectionID.Section_2_1, false, false, null, false, -1, false, 0, false, false, -1);
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 300, 500, 750 }, new List<double> { 0, -1, -1 });
            ObjComm.objTester.FullLoadResistance(true, 12000);
            #region First time confirmation
            // FWerrornak picks between the two move prompts below; this wait's baseline is
            // ObjComm.iFWmsupdateCount, not this class's counters.
            var found = ObjComm.waitforexpectedMsgandResponse_multiple(60, ObjComm.QITimingParameters._10_MinutesDelay, out bool FWerrornak, MsgType.CONFIGURATION_VALUE_PACKET, MsgType.FAULT, ObjComm.iFWmsupdateCount, null);
            #endregion
            // A force stop or skip returns false with ABORTED, so ExecuteTestcase stops the
            // service without running any load rounds.
            if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return ret;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return ret;
            }
            else
            {
                if (found)
                {
                    var getFWassersionmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.NA.ToString());
                    if (getFWassersionmsg == null)
                    {
                        if (FWerrornak)
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter Product NAKs one or more FOD data packets and does not enable the TPR to send RP/0 data packets", "",
                                                                     "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        else
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter does not enable the TPR to send RP/0 data packets", "",
                                                                     "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        // IterateCount is raised on entry, so calls 1 to 10 recurse and the 11th
                        // records FAIL; at most 11 searches run, each setting up the tester again.
                        // A nested call's return value becomes this call's result.
                        if (IterateCount <= 10)
                            ret = findCriticalPosition(qITestResult);
                        else
                        {
                            qITestResult.UpdateTestDesc("Maximum retries are done.");
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            return ret;
                        }

                    }
                    else
                    {
                        // An NA firmware assertion is recorded as NA with power transfer not
                        // reached, and false is returned, so no load rounds run.
                        qITestResult.UpdateTestDesc("Power transmitter unable to enter Power transfer phase");
                        qITestResult.UpdateTestResult(TestResult.NA);
                    }
                }
                else
                {
                    FWAppObj.FWHost.ShowMessage("Fix the FO position and make sure not to change the position of the coil \n since ACK response is observed for FOD status packets.", "",
                                                             "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    ret = true;
                }
                return ret;
            }
        }

        /// <summary>
        /// Builds the status expectation passed to both waits in RUN_Load: one element for a data
        /// value packet decoded as MSGDECODED_ELECT_NEGO_PH_PR, with texts for the received and
        /// not-yet-received cases. Each call builds a new object.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.DATA_VALUE_PACKET, false, 1, MsgDecodedEnum.MSGDECODED_ELECT_NEGO_PH_PR, null)
            {
                strReceivedExpData = "Tester established Communication with BSUT.",
                strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
            };
            statusMessageElements.Add(statusMessageElement);

            return new StatusMessage(statusMessageElements);
        }

        /// <summary>
        /// Renames the capture stored as TestId + icount to plain TestId, so icount must still hold
        /// the value used when ExecuteTestcase stopped the service. Any exception is logged as
        /// important information and swallowed, and the method returns false either way.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.IMPORTANT_INFORMATION, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Checks the FOD calibration packets that the tester sent during negotiation. The message
        /// count check reads qIvalidationhelpers[0], while the phase lookup uses the
        /// qIvalidationhelper argument. Every branch adds exactly one sub-result to itest.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool bRetVal = false;
            var qiMsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult qITestResult = new QITestResult("TD_10_1_9 : Verify FOD data packets", 1);
            QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
            if (qiMsgs.Count > 0)
            {
                // Expected values come from the RFO4 coil's Q factor and resonance frequency.
                double IQfactor = ObjComm.objhelper.updateCoilQFactor(CoilType.RFO4);
                double Frequency = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.RFO4);
                var getneooPh = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);
                if (getneooPh != null)
                {
                    var list = new List<QIMsg>();
                    // The last configuration packet of FOD type 0 and of type 1 in the negotiation
                    // phase are collected; either may be missing, and if both are missing the
                    // result is NA.
                    var getmsgFODQDecoded = ObjComm.objhelper.GetExpectedLastQIMessage(getneooPh.qIMsgs, MsgType.CONFIGURATION_VALUE_PACKET, MsgDecodedEnum.MSGDECODED_FOD_TYPE, 0);
                    var getmsgFODQFDecoded = ObjComm.objhelper.GetExpectedLastQIMessage(getneooPh.qIMsgs, MsgType.CONFIGURATION_VALUE_PACKET, MsgDecodedEnum.MSGDECODED_FOD_TYPE, 1);
                    if (getmsgFODQDecoded != null)//Factor packet
                        list.Add(getmsgFODQDecoded);
                    if (getmsgFODQFDecoded != null)//FrequeNcY
                        list.Add(getmsgFODQFDecoded);
                    if (list.Count > 0)
                    {
                        foreach (var item in list)
                        {
                            var getFoDTypeElement = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MSGDECODED_FOD_TYPE);
                            if (getFoDTypeElement != null && getFoDTypeElement.DecodedVal == 0)
                            {
                                // Type 0: the target is the Q factor minus 10 %, passed through
                                // nearestNumberToDouble, and the decoded value must lie within ±1
                                // of it. For a Q factor of 50 the input is 45, and if that yields
                                // 45 the accepted range is 44 to 46; a value outside it gives NA,
                                // not FAIL.
                                int ToleranceQ = ObjComm.objhelper.nearestNumberToDouble(IQfactor - IQfactor * 10 / 100);
                                var getFODdecoded = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MSGDECODED_FOD_CALIBRATION_FACTOR);
                                if (getFODdecoded?.DecodedVal < ToleranceQ - 1 || getFODdecoded?.DecodedVal > ToleranceQ + 1)
                                    qITestResult.UpdateTestResult(TestResult.NA);
                                else
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("Tester set FOD/QF value to " + getFODdecoded?.DecodedVal.ToString("#0.##"));
                            }
                            else if (getFoDTypeElement != null && getFoDTypeElement.DecodedVal == 1)
                            {
                                // Type 1: the target is the frequency plus 2 %, with the same ±1
                                // window. A frequency value of 100 gives an input of 102, and so
                                // 101 to 103 if it maps to 102.
                                int ToleranceFQ = ObjComm.objhelper.nearestNumberToDouble(Frequency + Frequency * 2 / 100);
                                var getFODdecoded = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MSGDECODED_FOD_CALIBRATION_FACTOR);
                                if (getFODdecoded?.DecodedVal < ToleranceFQ - 1 || getFODdecoded?.DecodedVal > ToleranceFQ + 1)
                                    qITestResult.UpdateTestResult(TestResult.NA);
                                else
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("Tester set FOD/RF value to " + getFODdecoded?.DecodedVal.ToString("#0.##"));
                            }

                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.NA);
                        qITestResult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    qITestResult.UpdateTestResult(TestResult.NA);
                    qITestResult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(qITestResult);
            }
            else
            {
                qITestResult.UpdateTestResult(TestResult.NA);
                qITestResult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qITestResult);
            }
            return bRetVal;
        }
        #endregion
    }
}
