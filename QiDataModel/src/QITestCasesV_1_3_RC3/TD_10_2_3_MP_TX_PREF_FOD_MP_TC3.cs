/*
 * Runs a foreign-object thermal test: the tester loads the transmitter, the object's peak
 * temperature is read, and the load is stepped down between runs until a verdict is reached.
 * ExecuteTestcase does the operator setup and calls RUN_Load in a loop until that method returns
 * true. Each RUN_Load call starts a fresh capture named from the test id plus a running counter,
 * drives the tester, then either records a result or, after a cool-down dialog, lowers MaxLoad by
 * 50 for the next pass. MaxLoad and icount are the state shared across those calls and the later
 * ValidateTest methods, which rename the last capture and check the FOD ping values sent during
 * negotiation.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3

{
    public class TD_10_2_3_MP_TX_PREF_FOD_MP_TC3 : iTestCase
    {      
        /// <summary>
        /// Shared tester link, fetched once in the constructor; every tester command and capture in
        /// this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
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
        private TestCaseDetails testObj = null;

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


        /// <summary>
        /// Holds the captured messages per run; ExecuteTestcase adds one entry, and the second
        /// ValidateTest overload reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }


        /// <summary>
        /// Load setting that RUN_Load turns into a resistance and lowers by 50 after each
        /// cooled-down retry; it is never reset, so a second execution on the same instance starts
        /// from the lowered value.
        /// </summary>
        int MaxLoad = 1000;
        /// <summary>
        /// Run counter appended to the test id so each RUN_Load pass gets its own capture name;
        /// ValidateTest uses its final value to find the last capture.
        /// </summary>
        int icount = 0;
        public TD_10_2_3_MP_TX_PREF_FOD_MP_TC3() 
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

           _qivalidation = new List<QIvalidationhelper>();
        }

        


        /// <summary>
        /// The returned value is false on every path; outcomes are reported only through the test's
        /// result object.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            // Only a BaseProfile DUT gets the thermal run; any other profile is marked PASS with a
            // not-applicable note and no tester activity.
            if (QIHelper._dutProfile == DutProfile.BaseProfile)
            {
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                int iReplyCode = 0;
                DialogResult _dirRes = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                // When the test is not selected, the temperature stream is still switched off
                // below, but no run and no validation entry are made.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    var item = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#7 coil and RFO#1 and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    if (item.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // RUN_Load returns false only after a cooled-down retry with MaxLoad
                        // lowered, so this loop ends on a verdict, an abort, a forced stop or
                        // missing thermomux data.
                        while (true)
                        {
                            if (RUN_Load(testCase.TestResultObject, CoilType.CM_RFC_I_EFF, 60)) break;

                        }

                        // Snapshot of the messages from the last capture, later read back by the
                        // validating ValidateTest overload.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.STD_TPR));
                    }
                }

                // Turning the stream off here also makes a later RUN_Load call skip the thermal
                // branch, since that branch needs the flag set.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }

            return ret;
        }

        /// <summary>
        /// Returns true when it has written a final outcome into qITestResult and false when the
        /// caller should run again at the reduced MaxLoad; maxtemp is both the wait's cutoff and
        /// the pass limit.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool ret = false;
            // Incremented before naming the capture, so the first run is TestId followed by 1, the
            // second by 2, and so on.
            icount++;
            List<MeasurementChannels> dataChannel = new List<MeasurementChannels>()
                {
                    MeasurementChannels.Idc,
                    MeasurementChannels.Vdc,
                    MeasurementChannels.VRECT,
                    MeasurementChannels.VOUT,
                  MeasurementChannels.BlackBody_temperature,
                  MeasurementChannels.Ambient_Temperature
                };
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), dataChannel, true, 495);

            // Both the stream flag and live thermomux data are required; otherwise the run is
            // stopped at once and marked INCONCLUSIVE.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();


                ObjComm.objTester.CoilSelection(CoilType.CM_RFC_I_EFF, true);
             
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                QIHelper.IsFODTestEnabled = false;
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // FOD checking is switched off and max-temperature tracking switched on just
                // before the test starts, so the peak reading covers this run only.
                ObjComm.StartTestCase_V_1_3(3, CoilType.CM_RFC_I_EFF, SectionID.Purple, true, false, null, false, -1, false);

                // Resistance is derived from MaxLoad and truncated to int, e.g. MaxLoad 1000 gives
                // 5000.0/1000*1000 = 5000, and MaxLoad 950 gives 5263.16, sent as 5263.
                ObjComm.objTester.FullLoadResistance(true, (int)(5000.0 / MaxLoad * 1000.0));
                // Blocks for up to the ten-minute delay collecting messages; its result t selects
                // between the load step-down path and the message inspection path below.
                bool t = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);
                // Read before tracking is switched off, so this is the peak seen during the wait.
                double MaxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;


                // Holds one value, so Max() below is just MaxTemp.
                List<double> FO_Tepm = new List<double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                FO_Tepm.Add(MaxTemp);
                QITestResult qITestResult1 = new QITestResult("FOD Temperature check");
                ModuleHelper.IsTestcasesavin = false;
                // A forced stop on high temperature or exhausted digital ping retries is checked
                // first and ends the loop regardless of t, with the flag cleared so it does not
                // affect the next test.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature ({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)");
                    return true;
                }
                if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.TestResult = TestResult.PASS;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                    return true;
                }
                // With t true, the run ends only once MaxLoad is below 400; starting at 1000 and
                // stepping by 50, that is the run at 350, after thirteen cooled-down retries.
                if (t)
                {
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        double maxtemp1 = FO_Tepm.Max();
                        // Pass when the peak is at or below maxtemp, e.g. 59.5 against 60 passes
                        // and 60.2 fails.
                        if (maxtemp1 <= maxtemp)
                        {
                            qITestResult1.UpdateTestResult(TestResult.PASS);
                            qITestResult1.UpdateTestDesc("FO reached Max temperature of :" + maxtemp1.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");

                        }
                        else
                        {
                            qITestResult1.UpdateTestResult(TestResult.FAIL);
                            qITestResult1.UpdateTestDesc("FO reached Max temperature of :" + maxtemp1.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp +" °C]");
                        }
                        qITestResult.AddTest(qITestResult1);
                        ret = true;
                        return ret;
                    }
                    else
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        DialogResult dialogResult = DialogResult.None;
                        // The operator waits for the object to cool back to ambient; OK lowers
                        // MaxLoad and returns false so the caller loops, Cancel ends the test as
                        // NOT_EXECUTED.
                        dialogResult = CoolDownFOD(MaxLoad);
                        if (dialogResult == DialogResult.OK)
                            MaxLoad -= 50; 
                        else
                        {
                            qITestResult1.UpdateTestResult(TestResult.NOT_EXECUTED);
                            qITestResult1.UpdateTestDesc("Test aborted !");
                            qITestResult.AddTest(qITestResult1);
                            ret = true;
                            return ret;
                        }
                    }
                }
                else
                {
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    // With t false, power transfer is taken as reached if any control message was
                    // seen in the power transfer phase.
                    List<QIMsg> eptMsg = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.CTRL_ID && x.phaseType == Phase_Type.PoweTransfer);

                    // Only the first NAK in the capture is examined; its immediate NAK_STAT
                    // message counts as reaching the FOD stage when it is a potential-FOD
                    // violation.
                    QIMsg nakmsg= ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.NAK_ID);
                    bool hasFodEvent = false;
                    if(nakmsg != null)
                    {
                        QIMsg imdNakMsg = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, nakmsg, false, MsgDecodedEnum.NAK_STAT);
                        if(imdNakMsg?.msgType == MsgType.Violation_Potential_FOD_Event)
                        {
                            hasFodEvent = true;
                        }
                    }
                    // Either condition leads to the temperature verdict; both values are already
                    // computed, so the non-short-circuit operator changes nothing.
                    if (eptMsg.Count > 0 | hasFodEvent)
                    {
                        double maxtemp1 = FO_Tepm.Max();
                        if (maxtemp1 <= maxtemp)
                        {
                            qITestResult1.UpdateTestResult(TestResult.PASS);
                            qITestResult1.UpdateTestDesc("FO reached Max temperature of :" + maxtemp1.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");

                        }
                        else
                        {
                            qITestResult1.UpdateTestResult(TestResult.FAIL);
                            qITestResult1.UpdateTestDesc("FO reached Max temperature of :" + maxtemp1.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                        }
                    }
                    else
                    {
                        // No power transfer: an ACCEPTED status in the capture makes the result
                        // INCONCLUSIVE, and its absence makes it PASS, with the same description
                        // in both cases.
                        var data = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.ACCEPTED.ToString());
                        if (data != null)
                            qITestResult1.UpdateTestResult(TestResult.INCONCLUSIVE);
                        else
                            qITestResult1.UpdateTestResult(TestResult.PASS);

                        qITestResult1.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }

                    qITestResult.AddTest(qITestResult1);
                    ret = true;
                    return ret;
                }
            }

            else
            {

                // Setting ret true here ends the caller's loop, since retrying without thermomux
                // data would fail the same way.
                ret = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            return ret;

        }


        /// <summary>
        /// cutOffCurrent is shown in mA with up to three decimals; the thermomux is switched on
        /// first if no temperature data is flowing, so cooling can be watched.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dialogResult = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dialogResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return dialogResult;
        }

        /// <summary>
        /// Builds the status list given to the wait call: one expected control message, with the
        /// texts shown when it has or has not arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _sl = new List<StatusMessageElement>();
            StatusMessageElement _sm1 = new StatusMessageElement(MsgType.CTRL_ID, false, 1, MsgDecodedEnum.NAK_STAT)
            {
                strReceivedExpData = "Tester established Communication with BSUT.",
                strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!",
            };
            _sl.Add(_sm1);

            return new StatusMessage(_sl, 1);
        }

        /// <summary>
        /// Renames the last run's capture, TestId plus the final icount, to the plain test id; any
        /// failure is only logged, and the method returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;

            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return ret;
        }

        /// <summary>
        /// The message-count check reads qIvalidationhelpers[0], not the qIvalidationhelper
        /// argument, while the phase search uses the argument; results go into a sub-result added
        /// to itest.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool ret = false;

            List<QIMsg> qIMsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult qITestResult = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            QIProtocolTimeParams qiprotocol = new QIProtocolTimeParams();
            if(qIMsgs.Count > 0)
            {
                // Reference Q factor and resonance frequency for the coil used in RUN_Load; these
                // set the expected ping values below.
                double Qval = ObjComm.objhelper.updateCoilQFactor(CoilType.CM_RFC_I_EFF);
                double FR = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.CM_RFC_I_EFF);

                // The FOD ping messages are looked for only inside the negotiation phase found
                // here; if none is found, the result is INCONCLUSIVE.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.PROP_ID);
                if(qIPhaseControl != null)
                {
                    List<QIMsg> qIMsgs1 = new List<QIMsg>();
                    // The last NAK_ID messages with ping type 0 and ping type 1; either may be
                    // missing, and only the ones found are checked.
                    QIMsg qI_Q = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.NAK_ID, MsgDecodedEnum.PING_TYPE, 0);
                    QIMsg qI_FR = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.NAK_ID, MsgDecodedEnum.PING_TYPE, 1);
                    if (null != qI_Q)
                        qIMsgs1.Add(qI_Q);
                    if (null != qI_FR)
                        qIMsgs1.Add(qI_FR);

                    if (qIMsgs1.Count > 0)
                    {
                        foreach (QIMsg qI in qIMsgs1)
                        {
                            QIMsgElement prtC = ObjComm.objhelper.GetQIdecodedElement(qI.iMsgElements, MsgDecodedEnum.PING_TYPE);
                            if (prtC?.DecodedVal == 0)
                            {
                                // Expected Q value is 90% of Qval rounded by the helper, with a
                                // tolerance of plus or minus 1, e.g. Qval 50 gives 45, so 44 to 46
                                // pass and 47 is INCONCLUSIVE.
                                int maxval = ObjComm.objhelper.nearestNumberToDouble(Qval - Qval * 10 / 100);
                                QIMsgElement qiPingNum = ObjComm.objhelper.GetQIdecodedElement(qI.iMsgElements, MsgDecodedEnum.PING_NUM);
                                // If PING_NUM is missing both comparisons are false, so the result
                                // is Pass, and the description line then shows no value.
                                if(qiPingNum?.DecodedVal < maxval - 1 || qiPingNum?.DecodedVal > maxval + 1)
                                    qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                                else
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("Tester set FOD/QF value to " + qiPingNum?.DecodedVal.ToString("#0.##"));
                            }
                            else if (prtC?.DecodedVal == 1)
                            {
                                // Expected frequency value is 102% of FR rounded by the helper,
                                // with the same tolerance of 1, e.g. FR 100 gives 102, so 101 to
                                // 103 pass.
                                int maxval = ObjComm.objhelper.nearestNumberToDouble(FR + FR * 2 / 100);
                                QIMsgElement qiPingNum = ObjComm.objhelper.GetQIdecodedElement(qI.iMsgElements, MsgDecodedEnum.PING_NUM);
                                if (qiPingNum?.DecodedVal < maxval - 1 || qiPingNum?.DecodedVal > maxval + 1)
                                    qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                                else
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("Tester set FOD/RF value to " + qiPingNum?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        // Neither ping type was found in the negotiation phase, so nothing can be
                        // compared.
                        qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qITestResult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qITestResult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(qITestResult);
            }
            else
            {
                qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                qITestResult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qITestResult);
            }
            return ret;
        }
    }
}
