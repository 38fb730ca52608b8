/*
 * Runs a Qi foreign-object temperature test on EPP and EPP5 transmitters. The operator places a
 * test receiver and a foreign object, and the code searches for a position where the transmitter
 * ACKs FOD status packets. It then loads the receiver pass after pass while the thermomux records
 * the object's peak temperature. ExecuteTestcase starts a streaming service, calls
 * findCriticalPosition, loops on RUN_Load until it returns true, and stores the captured messages
 * for the two ValidateTest overloads. Shared fields hold message-list snapshots and a MaxLoad that
 * drops by 50 after each cool-down, so each later pass sets a larger load resistance.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_1_11_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2 : QITestCases.iTestCase
    {
        /// <summary>
        /// Set from GetTesterCommCfgObject in the constructor; all streaming, tester configuration
        /// and message waits in this class go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        /// <summary>
        /// ExecuteTestcase adds one helper per run, built from Getupdatedmsgs. The second
        /// ValidateTest overload checks only element 0 of this list for captured messages.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Incremented at the start of each RUN_Load call. TestId + icount names the capture that
        /// ExecuteTestcase stops and that ValidateTest renames, so both must see the same value.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Together with iQimsgCount, holds the lengths of FWAserMsgList and QiMsgList taken before
        /// a wait. The waits and the NOT-span calculation skip the entries below these counts.
        /// CoolDownFOD retakes both, so each RUN_Load pass starts from fresh counts.
        /// </summary>
        int iFWmsgCount = 0;
        int iQimsgCount = 0;
        List<double> itempvalues = new List<double>();

        /// <summary>
        /// Starting load, shown to the user in mA by CoolDownFOD. RUN_Load derives the resistance
        /// from it: 9000 / 555.555 * 1000 truncates to 16200, the same value findCriticalPosition
        /// sets.
        /// </summary>
        double MaxLoad = 555.555;
        /// <summary>
        /// Counts findCriticalPosition calls. Nothing shown resets it, so the retry limit covers
        /// every call made on this instance.
        /// </summary>
        int iterateCount = 0;

        public TD_10_1_11_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC2()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        #region Interface Methodss
        /// <summary>
        /// Result is never assigned, so this returns false on every path; the real outcome is
        /// written into testCase.TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool Result = false;
            // Other profiles are not measured at all; they are marked PASS with a not-applicable
            // description.
            if (QIHelper._dutProfile == DutProfile.EPP || QIHelper._dutProfile == DutProfile.EPP5)
            {
                iFWmsgCount = 0;
                // Streaming is switched on before the service starts. After Start_Service it is
                // checked again together with TemperatureDataEnabled, and a missing thermomux
                // stream ends the test with ERROR.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                var dialogResult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", QiDataModel.ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                // An unselected test case stops after the first prompt, but the SRQ settings at
                // the end of the method still run.
                if (testCase.TestResultObject.m_IsSelected == true)
                {

                    dialogResult = FWAppObj.FWHost.ShowMessage("Place the TPR#MP4 simultaneously with the Foreign Object(RFO#4) on the Power Transmitter then click Ok.", QiDataModel.ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                    // Any result other than OK skips all measurement and leaves the test result
                    // untouched.
                    if (dialogResult == DialogResult.OK)
                    {
                        QIHelper.IsFODTestEnabled = false;
                        List<MeasurementChannels> channels = new List<MeasurementChannels>() { MeasurementChannels.VIN,
                            MeasurementChannels.IIN, MeasurementChannels.VRECT,
                            MeasurementChannels.VOUT, MeasurementChannels.Temperature1, MeasurementChannels.Temperature2 };
                        // The six channels include both temperature channels named in the probe
                        // prompt, and the capture is named TestId + "0_Position".
                        ObjComm.Start_Service(testCase.TestId + "0_Position", channels, true, 495);

                        if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            if (findCriticalPosition(testCase.TestResultObject))
                            {
                                // These snapshots are taken after the position search, so
                                // RUN_Load's first wait ignores the messages produced during the
                                // search.
                                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
                                iQimsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;

                                // RUN_Load returns true as soon as this flag is set, so a skip
                                // left set from earlier would end the loop on its first pass.
                                QiDataModel.ModuleHelper.IsSkip_testCase = false;
                                ///RUN_Load() will return true is Modulehelper.IsSkip_testcase variable is set.
                                while (RUN_Load(testCase.TestResultObject, AppFrameWork.CoilType.MP4_LOAD_Coil, 60) != true)
                                {

                                }
                                // The loop above has no body. RUN_Load returns false only after a
                                // cool-down OK while MaxLoad is still above 400, so a full run
                                // from 555.555 takes four passes. The capture name then uses the
                                // final icount, e.g. TestId + "4" on a fresh instance.
                                this.ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                            }
                            else
                            {
                                // The position search failed, but the messages are still stored so
                                // that ValidateTest can check the FOD packets from this capture.
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                                ObjComm.Stop_Service(testCase.TestId + "0_Position", null, false);
                            }
                        }
                        else
                        {
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                            ObjComm.Stop_Service(testCase.TestId + "0_Position", null, false);
                            // Without thermomux data no measurement is attempted, and the test is
                            // marked ERROR.
                            testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                            testCase.TestResultObject.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        }

                    }


                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP & EPP5 Power Transmitter Products");
            }
            // Disables SRQ reporting for both channels on every path, including the not-applicable
            // one, turning off what findCriticalPosition enabled.
            ObjComm.objTester.ConfigSRQMP(false, 15);
            ObjComm.objTester.ConfigSRQGP(false, 15);
            return Result;
        }
        #endregion
        /// <summary>
        /// Returns true once the test case has an outcome (result recorded, over-temperature, user
        /// stop or user skip) and false when another pass at a lower MaxLoad is needed. maxtemp is
        /// both the limit given to the wait and the pass/fail threshold.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, AppFrameWork.CoilType coil,int maxtemp)
        {
            bool result = false;
            icount = icount + 1;
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            // With MaxLoad at 505.555 this is (int)(17.8022 * 1000) = 17802, so each later pass
            // sets a larger value.
            ObjComm.objTester.FullLoadResistance(true, (int)(9000 / MaxLoad * 1000));
            bool flag = ObjComm.waitforvalidMsgsFOD_PrePower(10, ObjComm.QITimingParameters._10_MinutesDelay, 
                iFWmsgCount, iQimsgCount, this.AddStatusMsgs_A(), 600,maxtemp);
            // The wait is retried only when it failed while the transmitter was still sending NOT
            // packets, the FO had not reached the limit, and no DUT_NAK had been logged.
            if (!flag && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.NOT
                && !QiDataModel.ModuleHelper.fodReachedMaxTemp
                && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.DUT_NAK) == null)
            {
                var notMsgs = ObjComm.m_StrmSrv.QiMsgList.Skip(iQimsgCount).Where(x => x.msgType == MsgType.NOT).ToList();
                // This is the span from the start of the first NOT packet to the end of the last
                // one, counting only packets received since the last snapshot. With no such
                // packet the span is 0.
                var time = notMsgs.Count > 0 ? notMsgs.Last().dStopTime - notMsgs.First().dStartTime : 0;
                int waitTime = 0;
                // If the delay were 600 and the NOT span 450, waitTime would be 150 and the second
                // wait would get 160 and 150. A span that already meets the delay leaves waitTime
                // at 0.
                if (time < ObjComm.QITimingParameters._10_MinutesDelay)
                    waitTime = ObjComm.QITimingParameters._10_MinutesDelay - (int)time;

                flag = ObjComm.waitforvalidMsgsFOD_PrePower(10, waitTime + 10, iFWmsgCount, iQimsgCount, this.AddStatusMsgs_A(), waitTime, maxtemp);

            }
            // Peak temperature gathered since EnableTempMaxValue was set. Tracking is switched off
            // below and switched on again by the next pass.
            double temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> dCurrents = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            // dCurrents holds only this single temperature, so every Max() on it returns this
            // reading.
            dCurrents.Add(temp);
            QITestResult itest = new QITestResult("FOD Temperature check");
            
            QiDataModel.ModuleHelper.IsTestcasesavin = false;
            // Over-temperature is checked first, so it wins over a force stop or a skip. The flag
            // is cleared so that the next run does not see it.
            if (QiDataModel.ModuleHelper.fodReachedMaxTemp)
            {
                QiDataModel.ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + dCurrents.Max() + "°C)");
                return true;
            }

            if (QiDataModel.ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.NOT_COMPLETED);
                result = true;
                return true;
            }

            if (QiDataModel.ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.NOT_COMPLETED);
                result = true;
                return true;
            }

            // A successful wait leads to the cool-down prompt, whose text reports that the
            // transmitter removed power at the current MaxLoad.
            if (flag)
            {
                DialogResult dialogResult = DialogResult.None;
                dialogResult = CoolDownFOD(MaxLoad);
                if (dialogResult == DialogResult.OK)
                {
                    // The decrement comes before the limit check: 555.555 → 505.555 → 455.555 →
                    // 405.555 → 355.555. Only the fourth OK reaches 400 or below; the earlier OKs
                    // fall through to the final return false.
                    MaxLoad = MaxLoad - 50;
                    if (MaxLoad <= 400)
                    {
                        double fodtemp = dCurrents.Max();
                        // A reading of 0 or below is treated as missing thermomux data and gives
                        // ERROR. A reading equal to maxtemp passes.
                        if (fodtemp>0)
                        {
                            if (fodtemp <= maxtemp)
                            {
                                itest.UpdateTestResult(TestResult.PASS);
                                itest.UpdateTestDesc("FO reached Max temperature of :" + fodtemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                               
                                    itest.UpdateTestResult(TestResult.FAIL);
                                    itest.UpdateTestDesc("FO reached Max temperature of :" + fodtemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                
                            }
                        }
                        else
                        {
                            itest.UpdateTestResult(TestResult.ERROR);
                            itest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                        }
                       
                        qITestResult.AddTest(itest);
                        result = true;
                        return result;

                    }
                }
                else
                {
                    // Cancel on the cool-down prompt ends the whole loop with a NOT_COMPLETED
                    // subtest.
                    itest.UpdateTestResult(TestResult.NOT_COMPLETED);
                    itest.UpdateTestDesc("Test aborted !");
                    qITestResult.AddTest(itest);
                    result = true;
                    return result;
                }
            }
            else
            {
                // Unlike the retry check, this search covers the whole QiMsgList and not just
                // messages after the snapshot, so a Power Transfer NOT packet from an earlier pass
                // also counts.
                var qiMsgs1 = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.NOT && x.phaseType == Phase_Type.Power_Transfer_Phase);
                double fodtemp = dCurrents.Max();
                if (qiMsgs1.Count > 0)
                {
                    if (fodtemp > 0)
                    {
                        if (fodtemp <= maxtemp)
                        {
                            itest.UpdateTestResult(TestResult.PASS);
                            itest.UpdateTestDesc("FO reached Max temperature of :" + fodtemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        else
                        {
                           
                                itest.UpdateTestResult(TestResult.FAIL);
                                itest.UpdateTestDesc("FO reached Max temperature of :" + fodtemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                          
                        }
                    }
                    else
                    {
                        itest.UpdateTestResult(TestResult.ERROR);
                        itest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                    }
                    
                }
                else
                {
                    // With no NOT packet in Power Transfer, the temperature is not judged at all.
                    itest.UpdateTestResult(TestResult.ERROR);
                    itest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                }
                qITestResult.AddTest(itest);
                result = true;
                return result;
            }
            // Reached only when the cool-down is OK and MaxLoad is still above 400, which makes
            // ExecuteTestcase call RUN_Load again.
            return result;
        }
        /// <summary>
        /// Shows MaxLoad as the cut-off current, prompts the operator to wait until the FO is at
        /// ambient temperature, and returns OK or Cancel to RUN_Load.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            var dialogResult = DialogResult.Cancel;
            
            // These snapshots make the next RUN_Load wait count only messages sent after the
            // cool-down.
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            iQimsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;

            // The thermomux is switched back on if its data has stopped, so the next pass can read
            // a temperature.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dialogResult = this.ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
                "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + System.Environment.NewLine, QiDataModel.ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return dialogResult;
        }
        /// <summary>
        /// Configures the tester for the MP4 load coil, starts the test and waits for FOD status
        /// responses. It asks the operator to move the FO and recurses until the transmitter ACKs.
        /// It returns true only in that ACK case; stop, skip, DUT_NAK and the retry limit all
        /// return false.
        /// </summary>
        public bool findCriticalPosition(QITestResult qITestResult)
        {
            bool result = false;

            iterateCount = iterateCount + 1;
            ObjComm.objTester.ClearPrevTestCase();
            ObjComm.objTester.CoilSelection(AppFrameWork.CoilType.MP4_LOAD_Coil);
            this.ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            this.ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            // Settings from here to the wait below are re-applied on every recursive retry, since
            // the recursion re-enters this method from the start.
            this.ObjComm.objTester.SetPotentialPower(0x5);
            ObjComm.objTester.ConfigSRQMP(true, 5);
            ObjComm.objTester.ConfigSRQGP(true, 5);
            this.ObjComm.StartTestCase_V_1_3(11, AppFrameWork.CoilType.MP4_LOAD_Coil, SectionID.Section_2, false, false, null, false, -1, false);
            QiDataModel.ModuleHelper.IsTestcasesavin = false;
            ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 300, 300, 300 },
                        new List<double>() { 0.0, 0.0, 0.0 });
            ObjComm.objTester.FullLoadResistance(true, 16200);
            // isNAKFOD selects which move prompt is shown. The wait starts from
            // ObjComm.iFWmsupdateCount, not from this class's snapshots.
            bool flag = ObjComm.waitforexpectedMsgandResponse_multiple(60, ObjComm.QITimingParameters._10_MinutesDelay, out bool isNAKFOD, MsgType.FODStatus,
                MsgType.FOD_NAK, ObjComm.iFWmsupdateCount, null);
           
            if (QiDataModel.ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.NOT_COMPLETED);
                return result;
            }

            if (QiDataModel.ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.NOT_COMPLETED);
                return result;
            }
            if (flag)
            {
                // This matches on MsgDesc equal to the DUT_NAK name, while RUN_Load matches on the
                // testStatus field.
                var iNack = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.DUT_NAK.ToString());

                if (iNack == null)
                {
                    if (isNAKFOD)
                        FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter Product NAKs one or more FOD data packets and does not enable the " +
                        "TPR to send RP/0 data packets", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    else
                        FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter does not enable the " +
                       "TPR to send RP/0 data packets", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    // iterateCount is incremented before this check, so calls 1 to 10 recurse and
                    // the eleventh reports the limit, giving at most 11 attempts per instance.
                    if (iterateCount <= 10)
                        result = findCriticalPosition(qITestResult);
                    else
                    {
                        qITestResult.UpdateTestDesc("Maximum retries are done.");
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        return result;
                    }
                }
                else
                {
                    // A DUT_NAK ends the search with ERROR and no further retry.
                    qITestResult.UpdateTestDesc("Power transmitter unable to enter Power transfer phase");
                    qITestResult.UpdateTestResult(TestResult.ERROR);
                }
            }
            else
            {
              // The prompt treats a false wait result as an ACK of the FOD status packets, so the
              // position is kept.
              FWAppObj.FWHost.ShowMessage("Fix the FO position and make sure not to change the position of the coil \n since ACK response is observed for FOD status packets.", "","",MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Builds the expectation passed to both RUN_Load waits: a single NOT element, with the
        /// texts shown when it is or is not received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1
                         = new StatusMessageElement(MsgType.NOT, false, 1, MsgDecodedEnum.MSG_QF_VALUE);
            statusMessageElement1.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement1);

            return new StatusMessage(statusMessageElements, 1);
        }
        /// <summary>
        /// Renames the last capture from TestId + icount to TestId. Exceptions are logged to the
        /// debug logger and not rethrown, and the method returns false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.SQL, testCase.TestId + " -> ValidateTest()" + e);
            }
            return result;
        }
        /// <summary>
        /// Checks the FOD packets the tester sent during negotiation against the coil's Q factor
        /// and resonance values. It adds one subtest to itest and returns false on every path.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool result = false;
            // The emptiness check reads the first stored helper, while the phase lookup below uses
            // the qIvalidationhelper argument.
            List<QIMsg> qi = qIvalidationhelpers[0].qIMsgs;
            QITestResult subtest = new QITestResult("TD_10_1_11 : Verify FOD data packets", 1);
            QIProtocolTimeParams timeParams = new QIProtocolTimeParams();
            if (qi.Count > 0)
            {
                double qfval = ObjComm.objhelper.updateCoilQFactor(AppFrameWork.CoilType.MP4_LOAD_Coil);
                double rcVal = ObjComm.objhelper.updateCoilResonenseFreq(AppFrameWork.CoilType.MP4_LOAD_Coil);

                // Looks for the Negotiation phase in which a FOD_ACK was seen; null means that
                // phase was not found.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                       Phase_Type.Negotiation_Phase, 0, 0, MsgType.FOD_ACK);
                if (qIPhaseControl != null)
                {
                    List<QIMsg> qIMsgs = new List<QIMsg>();
                    // The two lookups differ only in the 0 or 1 argument. Either may return null,
                    // and a null one is simply left out.
                    var fodstatusQIPack = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.MSG_FOD_STATUS, 0, -1);
                    var fodParamsQIPack = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.MSG_FOD_STATUS, 1, -1);

                    if (fodstatusQIPack != null)
                        qIMsgs.Add(fodstatusQIPack);
                    if (fodParamsQIPack != null)
                        qIMsgs.Add(fodParamsQIPack);
                    if (qIMsgs.Count > 0)
                    {
                        // Every packet updates the same subtest, so with two packets the second
                        // packet's calls come after the first's.
                        foreach (var item in qIMsgs)
                        {
                            var qgradeElement = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MSG_FOD_STATUS);
                            if (qgradeElement?.DecodedVal == 0)
                            {
                                // For qfval 50 the expected value is 50 - 5 = 45 after
                                // nearestNumberToDouble, and a decoded value from 44 to 46 passes.
                                var actualqfVal = ObjComm.objhelper.nearestNumberToDouble((qfval - qfval * 10 / 100));
                                var qfvalue = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MSG_FOD_PARAMETER_2);

                                // If the parameter element is missing, both comparisons are false
                                // and the result is PASS. The description line after it then shows
                                // no value.
                                if (qfvalue?.DecodedVal < actualqfVal - 1 || qfvalue?.DecodedVal > actualqfVal + 1)
                                    subtest.UpdateTestResult(TestResult.ERROR);
                                else
                                    subtest.UpdateTestResult(TestResult.PASS);
                                subtest.UpdateTestDesc("Tester set FOD/QF value to " + qfvalue?.DecodedVal.ToString("#0.##"));
                            }
                            else if (qgradeElement?.DecodedVal == 1)
                            {
                                // For rcVal 100 the expected value is 100 + 2 = 102 after
                                // nearestNumberToDouble, and 101 to 103 passes. A missing element
                                // also passes here, because both comparisons on null are false.
                                var actualrfVal = ObjComm.objhelper.nearestNumberToDouble((rcVal + rcVal * 2 / 100));
                                var rfvalue = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MSG_FOD_PARAMETER_2);

                                if (rfvalue?.DecodedVal < actualrfVal - 1 || rfvalue?.DecodedVal > actualrfVal + 1)
                                    subtest.UpdateTestResult(TestResult.ERROR);
                                else
                                    subtest.UpdateTestResult(TestResult.PASS);
                                subtest.UpdateTestDesc("Tester set FOD/RF value to " + rfvalue?.DecodedVal.ToString("#0.##"));

                            }
                        }
                    }
                    else
                    {
                        // Neither FODStatus packet was found in the negotiation messages.
                        subtest.UpdateTestResult(TestResult.ERROR);
                        subtest.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    subtest.UpdateTestResult(TestResult.ERROR);
                    subtest.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(subtest);
            }
            else
            {
                // With no captured messages at all, the subtest is ERROR and no FOD checks run.
                subtest.UpdateTestResult(TestResult.ERROR);
                subtest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(subtest);
            }
            return result;
        }

    }
}
