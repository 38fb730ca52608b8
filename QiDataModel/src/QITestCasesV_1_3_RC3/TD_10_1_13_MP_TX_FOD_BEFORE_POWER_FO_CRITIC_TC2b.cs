/*
 * Runs a foreign-object heating test on a power transmitter in two stages. First,
 * findCriticalPosition has the operator move the RFO4 object until the transmitter's FOD status
 * responses show a usable position. Then ExecuteTestcase repeats RUN_Load with a falling load
 * setting until the object's peak temperature can be judged against 60 °C. Both stages share one
 * streaming-service session, and the captured messages are stored in qIvalidationhelpers. The two
 * ValidateTest overloads then rename the signal capture and check the tester's FOD packet values.
 * The overload that takes a helper reads qIvalidationhelpers[0], which only ExecuteTestcase fills,
 * so it needs ExecuteTestcase to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Its methods both read and set global flags in ModuleHelper, QIHelper and
    /// FWAppObj.FWHost.RTDataManager, so outcomes also depend on state left there by other code.
    /// </summary>
    public class TD_10_1_13_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2b : iTestCase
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

        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;


        /// <summary>
        /// Incremented once per RUN_Load call. Its final value suffixes the capture name passed to
        /// Stop_Service, and ValidateTest() renames that same name to the bare TestId.
        /// </summary>
        int icount = 0;

        /// <summary>
        /// Message-list counts saved before each measurement wait and passed to it along with the
        /// lists. CoolDownFOD refreshes them, so the next cycle works from the messages present
        /// after the cool-down prompt.
        /// </summary>
        int iFWmsgCount = 0;
        int iQimsgCount = 0;
        List<double> itempvalues = new List<double>();
        /// <summary>
        /// Starting load value. RUN_Load turns it into a resistance and lowers it by 50 after each
        /// confirmed cool-down. The loop ends once it is 400 or less, which from 1333.333 happens
        /// on the 19th step (383.333).
        /// </summary>
        double MaxLoad = 1333.333;

        /// <summary>
        /// Counts findCriticalPosition calls over the object's lifetime. It is never reset, and it
        /// caps the repositioning retries.
        /// </summary>
        int IterateCount = 0;
        public TD_10_1_13_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2b()
        {
            // The helper list is created here so that ExecuteTestcase can add to
            // qIvalidationhelpers without a null check.
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path. Results are reported only through testCase.TestResultObject
        /// and qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;


            // Products below potential power 5, or with any profile other than PowerTxSystem, are
            // marked PASS with a not-applicable text, and nothing is measured.
            if ((int)ModuleHelper.potentialPower >= 5 && QIHelper._dutProfile == DutProfile.PowerTxSystem)
            {
                iFWmsgCount = 0;

                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // When the test is not selected, only the probe prompt appears, and control goes
                // straight to the SRQ reset at the end.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    result = FWAppObj.FWHost.ShowMessage("Place the TPR#MP4 simultaneously with the Foreign Object(RFO#4) on the Power Transmitter then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    if (result == DialogResult.OK)
                    {
                        QIHelper.IsFODTestEnabled = false;
                        List<MeasurementChannels> chanDesc = new List<MeasurementChannels> { MeasurementChannels.AMBIENT_TEMP, MeasurementChannels.FOD_TEMP, MeasurementChannels.TEMPERATURE, MeasurementChannels.Bridge_Temperature, MeasurementChannels.UserTempCh1, MeasurementChannels.UserTempCh2 };
                        // One service session spans positioning and all load cycles. It starts
                        // under the "0_Position" name but, on the success path, is stopped under
                        // TestId plus icount.
                        ObjComm.Start_Service(testCase.TestId + "0_Position", chanDesc, true, 495);
                        // Both the stream flag and the data flag must be set. Otherwise the case
                        // ends as SystemError without positioning.
                        if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            if (findCriticalPosition(testCase.TestResultObject))
                            {
                                // Saves the current message counts, so the first RUN_Load wait
                                // considers only messages that arrive after positioning.
                                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
                                iQimsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
                                ModuleHelper.IsSkip_testCase = false;
                                // Exits only when RUN_Load returns true. RUN_Load returns false
                                // only after an OK cool-down that leaves MaxLoad above 400, so
                                // each extra pass repeats the measurement at a setting 50 lower.
                                for (;;)
                                {
                                    if (RUN_Load(testCase.TestResultObject, CoilType.RFO4, 60))
                                    {
                                        break;
                                    }
                                }
                                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                                // Stores the captured messages tagged with CoilType.MP1.
                                // ValidateTest later reads element 0 of this list.
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1));
                            }
                            else
                            {
                                // findCriticalPosition has already written the skip, fail or error
                                // result. The messages captured so far are still stored for
                                // validation.
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1));
                                ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            }
                        }
                        else
                        {
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1));
                            ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            testCase.TestResultObject.UpdateTestResult(TestResult.SystemError);
                            testCase.TestResultObject.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        }
                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP & EPP5 Power Transmitter Products having a Potential Load Power of 12W or higher");
            }
            // Runs on every path, including the not-applicable one, and switches off the SRQ MP
            // and GP settings that findCriticalPosition enabled with value 12.
            ObjComm.objTester.ConfigSRQMP(false, 15);
            ObjComm.objTester.ConfigSRQGP(false, 15);
            return retVal;
        }

        /// <summary>
        /// Returns true once the case has a final result (overheat, force stop, skip, cancel, or a
        /// judged temperature), and false when another cycle at a lower load is needed. maxtemp is
        /// the limit in °C.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool retVal = false;
            icount++;
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

            // Example: 9000 / 1333.333 * 1000 ≈ 6750.0017, which truncates to 6750, the same value
            // findCriticalPosition uses. After one step, MaxLoad 1283.333 gives 7012.
            ObjComm.objTester.FullLoadResistance(true, (int)((9000.0 / MaxLoad) * 1000));

            // Waits up to the ten-minute delay for the single ID40 status built by
            // AddStatusMsgs_A, counting from the saved message counts.
            bool validmsg = ObjComm.waitforvalidMsgsFOD_PrePower(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, iQimsgCount, AddStatusMsgs_A(), 600, maxtemp);
            // A second wait happens only if the first one failed while ID40 was still the last
            // packet, with no overheat and no misalignment assertion. It tops up the time that is
            // still missing.
            if (!validmsg && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.ID40 && !ModuleHelper.fodReachedMaxTemp && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Fail_Misaligned) == null)
            {
                List<QIMsg> AAX = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.ID40);
                // ACC is the time from the first ID40 start to the last ID40 stop. If the delay is
                // 600 and ACC is 450.7, rec = 600 - 450 = 149 and the second wait gets 159. If ACC
                // is already at least the delay, rec stays 0 and the wait gets 10.
                double ACC = AAX.Last().dStopTime - AAX.First().dStartTime;
                int rec = 0;
                if (ACC < ObjComm.QITimingParameters._10_MinutesDelay)
                    rec = ObjComm.QITimingParameters._10_MinutesDelay - (int)ACC;

                validmsg = ObjComm.waitforvalidMsgsFOD_PrePower(10, rec + 10, iFWmsgCount, iQimsgCount, AddStatusMsgs_A(), rec, maxtemp);

            }
            // Reads the peak temperature tracked since EnableTempMaxValue was set at the start,
            // then stops tracking. Mtemp holds only this value, so Mtemp.Max() equals maxTemp.
            double maxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> Mtemp = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            Mtemp.Add(maxTemp);
            QITestResult subTest1 = new QITestResult("FOD Temperature check");
            ModuleHelper.IsTestcasesavin = false;

            // Checked in the order overheat, force stop, skip, and each one ends the loop. The
            // overheat flag is cleared here so later runs don't see it.
            if (ModuleHelper.fodReachedMaxTemp)
            {
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", Mtemp.Max()));
                return true;
            }
            else if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                return true;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                return true;
            }
            else
            {
                // After a successful wait, the operator must confirm cool-down before the next,
                // lower load. The temperature is judged only once MaxLoad reaches 400 or less.
                if (validmsg)
                {
                    DialogResult Cres = System.Windows.Forms.DialogResult.None;
                    // Receives MaxLoad before the 50 decrement, so the prompt shows the load that
                    // was just used.
                    Cres = CoolDownFOD(MaxLoad);
                    if (Cres == System.Windows.Forms.DialogResult.OK)
                    {
                        MaxLoad -= 50;
                        if (MaxLoad <= 400)
                        {
                            double fodTemp = Mtemp.Max();
                            // A peak of 0 or below counts as a missing thermomux reading.
                            // Otherwise a peak at or below maxtemp passes: 58.2 passes against 60,
                            // while 60.4 fails.
                            if (fodTemp > 0)
                            {
                                if (fodTemp <= maxtemp)
                                {
                                    subTest1.UpdateTestResult(TestResult.PASS);
                                    subTest1.UpdateTestDesc("FO reached Max temperature of :" + (fodTemp).ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                                else
                                {
                                    subTest1.UpdateTestResult(TestResult.FAIL);
                                    subTest1.UpdateTestDesc("FO reached Max temperature of :" + (fodTemp).ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                            }
                            else
                            {
                                subTest1.UpdateTestResult(TestResult.SystemError);
                                subTest1.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                            }
                            qITestResult.AddTest(subTest1);
                            retVal = true;
                            return retVal;
                        }
                    }

                    else
                    {
                        // Any result other than OK, such as Cancel, marks the subtest SKIPPED and
                        // ends the loop.
                        subTest1.UpdateTestResult(TestResult.SKIPPED);
                        subTest1.UpdateTestDesc("Test aborted !");
                        qITestResult.AddTest(subTest1);
                        retVal = true;
                        return retVal;
                    }

                }
                else
                {
                    // When the wait failed, the outcome depends on whether any ID40 packet reached
                    // the power transfer phase. If none did, the result is SystemError whatever
                    // the temperature.
                    List<QIMsg> negidPackets = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.ID40 && x.phaseType == Phase_Type.Power_Transfer_Phase);
                    double fodTemp = Mtemp.Max();
                    if (negidPackets.Count > 0)
                    {
                        if (fodTemp > 0)
                        {
                            if (fodTemp <= maxtemp)
                            {
                                subTest1.UpdateTestResult(TestResult.PASS);
                                subTest1.UpdateTestDesc("FO reached Max temperature of :" + (fodTemp).ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                subTest1.UpdateTestResult(TestResult.FAIL);
                                subTest1.UpdateTestDesc("FO reached Max temperature of :" + (fodTemp).ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                        }
                        else
                        {
                            subTest1.UpdateTestResult(TestResult.SystemError);
                            subTest1.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                        }
                    }
                    else
                    {
                        subTest1.UpdateTestResult(TestResult.SystemError);
                        subTest1.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }
                    qITestResult.AddTest(subTest1);
                    retVal = true;
                    return retVal;
                }
            }
            // Reached only after an OK cool-down with MaxLoad still above 400. Returning false
            // makes ExecuteTestcase call RUN_Load again.
            return retVal;
        }

        /// <summary>
        /// cutOffCurrent is used only in the prompt text, formatted with up to three decimals and
        /// labelled mA.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            // Refreshes the message counts, so the next RUN_Load wait ignores messages received
            // before the cool-down prompt.
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            iQimsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
            // Re-enables the thermomux only when temperature data has stopped arriving.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            // The returned button decides whether RUN_Load continues with a lower load (OK) or
            // ends the case as skipped.
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return result;
        }

        /// <summary>
        /// Returns true only when the expected-message wait fails, a case the final prompt treats
        /// as ACKed FOD status packets. Skip, force stop, misalignment and exhausted retries all
        /// return false.
        /// </summary>
        public bool findCriticalPosition(QITestResult qITestResult)
        {
            bool retVal = false;
            IterateCount++;
            // Resets the tester for each attempt: RFO4 coil, reference Q 10, potential power 12,
            // SRQ MP and GP enabled with 12, and test 13 of the MP optional-features section.
            ObjComm.objTester.ClearPrevTestCase();
            ObjComm.objTester.CoilSelection(CoilType.RFO4, true);

            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            ObjComm.objTester.ConfigureResonanse_Freq(false, 2);

            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            ObjComm.objTester.SetPotentialPower(12);

            ObjComm.objTester.ConfigSRQMP(true, 12);
            ObjComm.objTester.ConfigSRQGP(true, 12);

            ObjComm.StartTestCase_V_1_3(13, CoilType.RFO4, SectionID.MP_OPTIONAL_FEATURES, false);
            ModuleHelper.IsTestcasesavin = false;

            // The two lists are paired by index: 300 with 0, 500 with -1, and 750 with -1.
            ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 300, 500, 750 }, new List<double> { 0, -1, -1 });

            ObjComm.objTester.FullLoadResistance(true, 6750);

            // Waits for FODStatus and CMD_EPT_8W_PACKET_FFE8. isFODNAKRecieved chooses which move
            // prompt is shown.
            bool validmsg = ObjComm.waitforexpectedMsgandResponse_multiple(60, ObjComm.QITimingParameters._10_MinutesDelay, out bool isFODNAKRecieved , MsgType.FODStatus, MsgType.CMD_EPT_8W_PACKET_FFE8, ObjComm.iFWmsupdateCount);
            if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                return retVal;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                return retVal;
            }
            else
            {
                if (validmsg)
                {
                    AssersionMsg tset7 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => (x.MsgDesc == TestStatus.Fail_Misaligned.ToString()));
                    
                        // With no misalignment assertion, the operator is asked to move the object
                        // 5 mm outward, and the recursive call's result becomes this call's
                        // result.
                        if (tset7 == null)
                        {
                        if (isFODNAKRecieved)
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter Product NAKs one or more FOD data packets and does not enable the TPR to send RP/0 data packets", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        else
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter does not enable the TPR to send RP/0 data packets", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        // On a fresh instance, calls 1 to 10 recurse, and call 11 fails after
                        // showing its move prompt, so there are at most 11 positioning attempts.
                        if (IterateCount <= 10)
                            retVal = findCriticalPosition(qITestResult);
                        else
                        {
                            qITestResult.UpdateTestDesc("Maximum retries are done.");
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            return retVal;
                        }
                    }
                    else
                    {
                        // A misalignment assertion ends positioning as SystemError and returns
                        // false.
                        qITestResult.UpdateTestDesc("Power transmitter unable to enter Power transfer phase");
                        qITestResult.UpdateTestResult(TestResult.SystemError);
                    }
                }
                else
                {
                    // The operator is told to leave the object where it is, since this position is
                    // the one RUN_Load measures.
                    FWAppObj.FWHost.ShowMessage("Fix the FO position and make sure not to change the position of the coil \n since ACK response is observed for FOD status packets.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    retVal = true;
                }
                return retVal;
            }

        }

        /// <summary>
        /// Builds a new status definition on each call, expecting one ID40 packet decoded as
        /// COMM_CASE_SIGNATURE. The two texts are shown depending on whether that packet arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusMsgElemenList = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElement;

            statusMsgElement = new StatusMessageElement(MsgType.ID40, false, 1, MsgDecodedEnum.COMM_CASE_SIGNATURE);
            statusMsgElement.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMsgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElemenList.Add(statusMsgElement);
            return new StatusMessage(statusMsgElemenList, 1);
        }

        /// <summary>
        /// Renames the capture saved under TestId plus icount to TestId. Always returns false, and
        /// any exception is only logged, not rethrown.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch(Exception ex )
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// The emptiness check reads qIvalidationhelpers[0], so that list needs at least one
        /// element, while the phase lookup uses the qIvalidationhelper parameter. Always returns
        /// false; the outcome goes into itest.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retVal = false;


            List<QIMsg> iqimsg = qIvalidationhelpers[0].qIMsgs;
            QITestResult subTest1 = new QITestResult("TD_10_1_13 : Verify FOD data packets", 1);

            QIProtocolTimeParams timedet = new QIProtocolTimeParams();
            if (iqimsg.Count > 0)
            {
                double qfactor = ObjComm.objhelper.updateCoilQFactor(CoilType.RFO4);
                double rfactor = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.RFO4);
                // A missing negotiation phase ends validation as SystemError.
                var ExchphP = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);
                if (ExchphP != null)
                {
                    // Takes the last FODStatus packet with request flag 0 and the last one with
                    // flag 1. Both are checked against the same subtest, flag 0 first.
                    var mitt = ObjComm.objhelper.GetExpectedLastQIMessage(ExchphP.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_Request_Flag, 0);
                    var misffilt = ObjComm.objhelper.GetExpectedLastQIMessage(ExchphP.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_Request_Flag, 1);
                    List<QIMsg> MitMes = new List<QIMsg>();
                    if (mitt != null)
                        MitMes.Add(mitt);
                    if (misffilt != null)
                        MitMes.Add(misffilt);
                    if (MitMes.Count > 0)
                    {
                        foreach (var item6 in MitMes)
                        {
                            QIMsgElement qiMsgElementTime = ObjComm.objhelper.GetQIdecodedElement(item6.iMsgElements, MsgDecodedEnum.FOD_Request_Flag);
                            if (qiMsgElementTime?.DecodedVal == 0)
                            {
                                // Example: with qfactor 20, the target is derived from 20 - 2 =
                                // 18, and a reported value from 17 to 19 inclusive passes.
                                // Anything else gives SystemError.
                                var rndByte = ObjComm.objhelper.nearestNumberToDouble(qfactor - (qfactor * 10 / 100));
                                var ItemTime = ObjComm.objhelper.GetQIdecodedElement(item6.iMsgElements, MsgDecodedEnum.FOD_Q_Value);
                                // If the FOD_Q_Value element is missing, both nullable comparisons
                                // are false, so this branch records PASS.
                                if (ItemTime?.DecodedVal < rndByte - 1 || ItemTime?.DecodedVal > rndByte + 1)
                                    subTest1.UpdateTestResult(TestResult.SystemError);
                                else
                                    subTest1.UpdateTestResult(TestResult.PASS);
                                subTest1.UpdateTestDesc("Tester set FOD/QF value to " + ItemTime?.DecodedVal.ToString("#0.##"));
                            }
                            else if (qiMsgElementTime?.DecodedVal == 1)
                            {
                                // Example: with rfactor 100, the target is derived from 102, and a
                                // value from 101 to 103 passes. The same FOD_Q_Value element is
                                // compared here.
                                var rndByt = ObjComm.objhelper.nearestNumberToDouble(rfactor + (rfactor * 2 / 100));
                                var ItemTim = ObjComm.objhelper.GetQIdecodedElement(item6.iMsgElements, MsgDecodedEnum.FOD_Q_Value);
                                if (ItemTim?.DecodedVal < rndByt - 1 || ItemTim?.DecodedVal > rndByt + 1)
                                    subTest1.UpdateTestResult(TestResult.SystemError);
                                else
                                    subTest1.UpdateTestResult(TestResult.PASS);
                                subTest1.UpdateTestDesc("Tester set FOD/RF value to " + ItemTim?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        subTest1.UpdateTestResult(TestResult.SystemError);
                        subTest1.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    subTest1.UpdateTestResult(TestResult.SystemError);
                    subTest1.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The subtest is added once, whether zero, one or two packets were checked.
                itest.AddTest(subTest1);
            }
            else
            {
                subTest1.UpdateTestResult(TestResult.SystemError);
                subTest1.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(subTest1);
            }
            return retVal;
        }


    }
}
