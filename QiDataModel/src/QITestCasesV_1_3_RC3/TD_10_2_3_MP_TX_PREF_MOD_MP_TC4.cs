/*
 * Runs a Qi transmitter foreign-object-detection test and then checks the packets captured during
 * it. ExecuteTestcase turns on host temperature streaming, prompts the operator through the setup
 * and calls RunFOD. RunFOD repeatedly calls RunFODtestCase, which starts a streaming service,
 * configures the tester coil and loads, captures negotiation and detach messages and records the
 * peak temperature. Between runs RunFOD may ask for a cool-down through CoolDownFOD, lowers the
 * maximum load and grades the highest recorded temperature. The captured messages go into
 * qIvalidationhelpers, which ValidateTest reads afterwards, so ExecuteTestcase must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using QiDataModel.QITestCases;
using TelroTra;
using TeldeVio;
namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_3_MP_TX_PREF_MOD_MP_TC4:iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on every RunFODtestCase call and appended to the test id, so each run's
        /// streaming service gets its own name, for example "&lt;TestId&gt;1", then
        /// "&lt;TestId&gt;2".
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Passed to waitforvalidMsgsFOD as the message count; ExecuteTestcase and the constructor
        /// reset it to 0.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature of each RunFODtestCase run, kept across all runs of one RunFOD loop;
        /// RunFOD grades the maximum over the whole list, not just the latest run.
        /// </summary>
        List<double> itempvalues = new List<double>();

        public QI_TesterCommCfg ObjComm
        { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers
        { get { return _qivalidation; } set { _qivalidation = value; } }

        public QiDataModel.TestCaseDetails testCase 
        { get { return testObj; } set { testObj = value; } }

        public TD_10_2_3_MP_TX_PREF_MOD_MP_TC4()
        {
            iFWmsgCount = 0;
            // The shared tester communication object is fetched once here and used for every
            // service start, tester configuration and message lookup below.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retVal = false;
            iFWmsgCount = 0;
            ///here enable fod monitoring from host layer 
            AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            DialogResult itemp_result = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
            // Only a selected test case prompts for object placement and runs; otherwise just the
            // probe prompt is shown.
            if (testCase.TestResultObject.m_IsSelected)
            {
                itemp_result = (AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place RFO#1 off center in between TPR#7 and Base Station then click Ok.",
                    ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null));
                if (itemp_result == DialogResult.OK)
                {
                    // Cleared before the run so a skip left over from an earlier case cannot end
                    // the RunFOD loop early.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C temperature limit.
                    RunFOD(1000, testCase.TestResultObject,60);
                    // Stores the messages from this run for ValidateTest, which reads element 0 of
                    // this list.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1A));
                }
            }
            AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return retVal;
        }

        public bool RunFOD(int dmaxcurrent_mA,QITestResult qITestResult,int maxtemp)
        {
            bool retVal = false;
            double detachCurrent = 0, TestDuration = 0;
            try
            {
                // Repeats only when a detach was seen, the cool-down was confirmed, and the
                // lowered load is still 400 or more; every other branch returns or breaks.
                while (true)
                {
                    // The two out values are bound by position, so the first goes into
                    // detachCurrent and the second into TestDuration.
                    if (RunFODtestCase(dmaxcurrent_mA, out detachCurrent, out TestDuration))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }
                        else
                        {
                            // A value between 0 and 550 counts as an early power removal; 0 or
                            // below, or 550 and up, falls to the final grading branch.
                            if (detachCurrent > 0 && detachCurrent < 550)
                            {
                                DialogResult cool_cnt = DialogResult.None;
                                // Cool-down is asked for only above 400; exactly 400 skips it and
                                // then takes the load-reduction path, where 400 - 50 = 350 ends
                                // the loop.
                                if (TestDuration > 400)
                                    cool_cnt = CoolDownFOD(TestDuration);
                                else
                                    cool_cnt = DialogResult.OK;

                                if (cool_cnt == DialogResult.OK)
                                {
                                    if (TestDuration < 400)
                                    {
                                        // itempvalues is never empty here because each successful
                                        // RunFODtestCase adds a value before returning true.
                                        double maxTempval = itempvalues.Max();
                                        if (maxTempval < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTempval.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.WARNING);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTempval.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        return retVal;
                                    }
                                    else
                                    {
                                        // Next maximum load is the measured value minus 50; for
                                        // example 480.9 gives (int)430.9 = 430, so the loop runs
                                        // again at 430, while 420 gives 370 and the result is
                                        // graded now.
                                        dmaxcurrent_mA = (int)(TestDuration - 50);
                                        if (dmaxcurrent_mA < 400)
                                        {
                                            double maxTempval = itempvalues.Max();
                                            if (maxTempval < maxtemp)
                                            {
                                                qITestResult.UpdateTestResult(TestResult.PASS);
                                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTempval.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                            }
                                            else
                                            {
                                                qITestResult.UpdateTestResult(TestResult.WARNING);
                                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTempval.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                            }
                                            return retVal;
                                        }
                                    }
                                }
                                else
                                {
                                    // Cancel in the cool-down dialog ends the test as failed
                                    // without grading temperature.
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("Test aborted !");
                                    return retVal;
                                }
                            }
                            else
                            {
                                double maxTempval = itempvalues.Max();
                                // This branch grades against a fixed 60 rather than the maxtemp
                                // argument, although the description prints maxtemp.
                                if (maxTempval < 60)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTempval.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.WARNING);
                                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTempval.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                                return retVal;
                            }
                        }
                    }
                    else
                    {
                        // A false return from RunFODtestCase means no temperature stream was
                        // available, so the loop stops with a failure.
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }

            }
            catch (System.Exception exp)
            {
                // Any exception is logged, reported as not completed, and leaves retVal false.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + exp);
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return retVal;
        }

        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool retVal = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;

            // Voltage, current and both external temperature channels are streamed for this run.
            List<MeasurementChannels> itempList = new List<MeasurementChannels>() {
                    MeasurementChannels.VRECT, MeasurementChannels.IRECT ,MeasurementChannels.VOUT, MeasurementChannels.IOUT,
                        MeasurementChannels.EXTTEMP1, MeasurementChannels.EXT_TEMP2
            };
            // Clears the real-time data before the service starts, so the peak temperature read
            // later comes from this run only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The service name built here must match the one passed to Stop_Service at the end of
            // the method.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), itempList, true, 495);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                retVal = true;
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                // Tester configuration follows: clear the previous case, select the five-winding
                // FOD coil, set reference quality factor and resonance, then the maximum load from
                // the caller and a 50 minimum load.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.FiveWindingFODRFO1);
                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Peak tracking runs from here until it is turned off after the message wait,
                // bracketing the period with the object on the base station.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.FiveWindingFODRFO1, SectionID.T_11_1_6_Dynamic_FOD_Detection_for_BPP, false, true, null, false);
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                // Blocks until the FOD messages arrive or the wait ends, before the peak
                // temperature and assertion messages are read.
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double tempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(tempvalue);
                // The first detach assertion and the first negotiation assertion mark the end and
                // start of the power transfer.
                AssersionMsg mFODdetachmsg = (ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Detach_Status));
                AssersionMsg mstartmsg = (ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Negotiation_Status));

                if (mFODdetachmsg != null && mstartmsg != null)
                {
                    // With both markers present, duration runs from the end of negotiation to the
                    // start of detach.
                    TestDuration = mFODdetachmsg.dStartTime - mstartmsg.dStopTime;
                    // Walks backward from the message just before detach down to index 1, taking
                    // the load of the nearest recharge answer; if none is found the value stays 0.
                    for (int i = mFODdetachmsg.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.CommAns_ReCharge)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a detach message the caller's load is used unless a recharge answer
                    // says otherwise.
                    detachCurrent = dmaxcurrent_mA;
                    if (mstartmsg != null)
                    {
                        // Duration then runs from the start of negotiation to the end of the last
                        // captured message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - mstartmsg.dStartTime;
                        bool mcheckele = false;
                        // Takes the most recent recharge answer, searching down to index 1.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.CommAns_ReCharge)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ManualMode) mcheckele = true;
                                else mcheckele = false;
                                break;
                            }
                        }
                        // A latest recharge in manual e-load mode sets both values to -1; the -1
                        // load also makes the wait below apply.
                        if (mcheckele)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }

                }
                // For a run below 400 the method waits out the rest of a 550 window; for example a
                // duration of 300.7 becomes 550 - 300 = 250, and WaitFor receives 250000.
                if (dmaxcurrent_mA < 400 & retVal)
                {
                    if (TestDuration < 550)
                    {
                        int mremainngTime = 550 - (int)TestDuration;
                        ObjComm.WaitFor(mremainngTime * 1000);
                    }
                }

            }
            else
            {
                // With no temperature stream nothing is configured or measured, and the caller
                // receives its own load back.
                detachCurrent = dmaxcurrent_mA;
                retVal = false;
            }
            // The service is stopped on both paths, under the same name it was started with.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return retVal;
        }

        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult mRemval = DialogResult.Cancel;

            // The flag is not changed between these two checks, so exactly one of them runs: close
            // the thermomux when host streaming is on, or configure channels 1 and 2 when it is
            // off.
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) ObjComm.objTester.CloseThermoMux();
            if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1,2 });            
            
            // OK lets RunFOD continue with a lower load, and Cancel makes it fail the test; the
            // value shown is the one RunFOD passes in.
            mRemval= ObjComm.ShowMessageFODTestCases(
                "Power Transmitter removed Power Signal at "+cutOffCurrent.ToString("#0.###")+" mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                 ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            // The thermomux is closed after the dialog either way.
            ObjComm.objTester.CloseThermoMux();
            return mRemval;
        } 

        public bool ValidateTest()
        {
            bool mRetVal = false;
            try
            {               
                // Throws if ExecuteTestcase added no helper; the exception is caught and logged,
                // and no result is added.
                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);          


            }
            catch (System.Exception exp)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + exp);
            }

            return mRetVal;
        }

        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retval = false;
            // Messages are read from the first stored helper, while the phase lookup below uses
            // the helper passed in.
            List<QIMsg> lMsgLst = qIvalidationhelpers[0].qIMsgs;
            QITestResult lres = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            QIProtocolTimeParams pTimeParams = new QIProtocolTimeParams();
            // An empty capture adds one failing result instead of searching phases.
            if (lMsgLst.Count > 0)
            {
                var mSearchedphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);
                if (mSearchedphase != null)
                {
                    // Only long-data-type requests sent during the negotiation phase are checked.
                    var mList = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(mSearchedphase.qIMsgs, MsgType.CommReq_LongDataType);
                    if (mList.Count > 0)
                    {
                        foreach (var mpckt in mList)
                        {
                            QIMsgElement mfodele = ObjComm.objhelper.GetQIdecodedElement(mpckt.iMsgElements, MsgDecodedEnum.CHR_LDT_Req_Type);
                            QIMsgElement mqfval;
                            // Request type 0 is expected to carry the quality factor minus 10 %;
                            // for example a Quality_factor of 50 gives 50 - 50*10/100 = 45.
                            if (mfodele != null && mfodele.DecodedVal == 0)
                            {
                                mqfval = ObjComm.objhelper.GetQIdecodedElement(mpckt.iMsgElements, MsgDecodedEnum.CHR_LDT_Req_QualFact);
                                double mrange_max = pTimeParams.Quality_factor - (pTimeParams.Quality_factor * 10 / 100);
                                // A missing element makes the comparison false, so the packet
                                // fails.
                                if (mqfval?.DecodedVal == mrange_max) lres.UpdateTestResult(TestResult.PASS);
                                else lres.UpdateTestResult(TestResult.FAIL);
                                lres.UpdateTestDesc("Tester set FOD/QF value to " + mqfval?.DecodedVal.ToString("#0.##"));
                            }
                            else if (mfodele != null && mfodele.DecodedVal == 1)
                            {
                                mqfval = ObjComm.objhelper.GetQIdecodedElement(mpckt.iMsgElements, MsgDecodedEnum.CHR_LDT_Req_QualFact);
                                double mrange_max = pTimeParams.Quality_factor + (pTimeParams.Quality_factor * 2 / 100);
                                if (mqfval?.DecodedVal == mrange_max) lres.UpdateTestResult(TestResult.PASS);
                                else lres.UpdateTestResult(TestResult.FAIL);
                                lres.UpdateTestDesc("Tester set FOD/RF value to " + mqfval?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        lres.UpdateTestResult(TestResult.FAIL);
                        lres.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    lres.UpdateTestResult(TestResult.FAIL);
                    lres.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // One result is added per call, after every matching packet has updated it.
                itest.AddTest(lres);
            }
            else
            {
                lres.UpdateTestResult(TestResult.FAIL);
                lres.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(lres);
            }

            return retval;
        }        
    }
}
