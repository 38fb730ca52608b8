/*
 * Runs a foreign-object heating check on the TPR5_RFO1 coil. The operator is first walked through
 * the probe and spacer setup. Power-transfer runs are then repeated against a
 * temperature-monitored object, and the maximum electronic-load current is lowered after each run
 * in which the transmitter cut power early. Each RunFODtestCase call starts a streaming capture,
 * configures the tester, waits out a _10_MinutesDelay power phase, and records the run's peak
 * temperature in itempvalues; it then derives a duration and a cut-off current from the first PASS
 * and FAIL status messages. RunFOD loops over these runs, uses CoolDownFOD between them, and sets
 * the verdict from the highest recorded peak.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
namespace QiDataModel.QITestCasesV_1_3_RC3
{
    ///<summary>
    /// TD No.: TD 10.2.2-25
    /// Test Case Name: Foreign Object Detection (FOD) Sensor Calibration
    ///</summary>

    public class TD_10_2_2_Test_25a1 : QITestCases.iTestCase
    {
        #region property

        /// <summary>
        /// Backing field for ObjComm; all tester, streaming and message calls in this class go
        /// through this object.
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

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        #endregion

        #region Private Members
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, even one that
        /// returns early; it suffixes the capture name and keys itempvalues, so keys stay unique
        /// for this instance.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Message-count argument passed to every waitforvalidMsgsFOD call; it is set to zero in
        /// the constructor and in ExecuteTestcase and is not changed elsewhere here.
        /// </summary>
        private int iFWmsgCount = 0;      
         /// <summary>
         /// Peak temperature of each completed run, keyed by run number; nothing removes entries,
         /// so RunFOD's maximum covers every run this instance has made.
         /// </summary>
         private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion
        #region Public Members
        /// <summary>
        /// Constructor
        /// </summary>
        public TD_10_2_2_Test_25a1()
        {           
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Reset for each execution before any run starts.
            iFWmsgCount = 0;
            DialogResult result = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                             ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                             MessageBoxOptions.DefaultDesktopOnly, true,(List<string>)null, false);

            // Only a selected test case runs; otherwise no measurement is made and false is
            // returned.
            if (testCase.TestResultObject.m_IsSelected)
            {
                result = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and RFO#1 and click Ok.",
                             ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                             MessageBoxOptions.DefaultDesktopOnly, true, (List<string>)null, false);
                if (result == DialogResult.OK)
                {
                    // Clears the skip flag so RunFODtestCase does not return at its skip check.
                    ModuleHelper.IsSkip_testCase = false;

                    // The first run uses a 1000 mA maximum load and a 60 °C limit; RunFOD lowers
                    // the current itself between runs.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    // Messages captured during the runs are stored with the coil type for later
                    // validation.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.TPR5_RFO1));
                }
            }
            // bRetVal is never assigned, so the method returns false whatever happens; the verdict
            // is written into TestResultObject.
            return bRetVal;
        }

        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult,int maxtemp)
        {
            bool res = false;
            try
            {                
                // Each pass is one run; the loop is left only by a return, by the break after a
                // failed run, or by an exception.
                while (true)
                {
                    double Duration = 0, detachCurrent = 0;

                    if (RunFODtestCase(dmaxcurrent_mA, out Duration, out detachCurrent, maxtemp))
                    {
                        // Abort checks come before any measured value is used, so a forced stop,
                        // an overtemperature or a ping-retry error overrides the temperature
                        // verdict.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(AppFrameWork.TestResult.UNABLE_TO_TEST);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }

                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                            return false;
                        }

                         if (ModuleHelper.DigitalPingMaxRetry)
                         {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                            return false;
                         }
                         // A run that ended between 0 and 550 in TestDuration's units counts as an
                         // early cut-off. A zero duration (no PASS status found), or one of 550 or
                         // more, skips the retry logic and goes straight to the verdict.
                         if (Duration > 0 && Duration < 550)
                         {
                            DialogResult dialogResult = DialogResult.None;
                            // Only a cut-off above 50 mA leads to another run, so only then is the
                            // operator asked to let the object cool. A cut-off of 50 mA or less,
                            // including the -1 used for a minimum-current end, ends the test.
                            if (detachCurrent > 50)
                                dialogResult = CoolDownFOD(detachCurrent);
                            else
                                dialogResult = DialogResult.OK;
                            if (dialogResult == DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    // itempvalues is not empty here, because every run that
                                    // returns true adds its peak first; the reported run is the
                                    // first key holding that peak.
                                    var maxvalue= itempvalues.Values.Max();
                                    if (maxvalue <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :"+ maxvalue.ToString("##.###") + " °C in run" +itempvalues.FirstOrDefault(x => x.Value == maxvalue).Key+ ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    else
                                    {                                       
                                        qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxvalue.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == maxvalue).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);                                      
                                    }
                                    return res;
                                }
                                else
                                {
                                    // The next run's maximum load is 50 mA below the cut-off
                                    // current, floored at 50 mA: a cut-off at 820 mA gives 770 mA,
                                    // while one at 90 mA gives 40 mA, which is raised to 50 mA.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends the test as UNABLE_TO_TEST
                                // without a temperature verdict.
                                qITestResult.UpdateTestResult(AppFrameWork.TestResult.UNABLE_TO_TEST);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return res;
                            }
                        }
                        else
                        {
                            // No early cut-off: the highest peak over all runs is compared with 60
                            // °C, while the message quotes maxtemp as the limit.
                            var MaximumTemperature = itempvalues.Values.Max();
                            if(MaximumTemperature <= 60)
                            {
                                qITestResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :"+ MaximumTemperature.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == MaximumTemperature).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }
                            else                                                            
                            {                              
                                qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + MaximumTemperature.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == MaximumTemperature).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);                              
                            }
                            return res;
                        }
                    }
                    else
                    {
                        // False from RunFODtestCase means a forced stop, a skip, or temperature
                        // streaming not being enabled.
                        qITestResult.UpdateTestResult(AppFrameWork.TestResult.NOT_TESTED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as UNABLE_TO_TEST; res stays false.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(
                    AppFrameWork.DebugModeType.ERROR,
                    testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(AppFrameWork.TestResult.UNABLE_TO_TEST);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }

            return res;
        }

        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool res = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early-return checks, so even an aborted call uses up a run
            // number.
            icount++;
            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");
            
            // The six channels streamed during the run, including both temperature channels read
            // from the thermomux.
            var lstmsg = new List<MeasurementChannels>() { MeasurementChannels.VRECT, MeasurementChannels.IOUT, MeasurementChannels.POUT,
                                    MeasurementChannels.V_AMB, MeasurementChannels.TEMP1, MeasurementChannels.TEMP2 };

            // Reset before the capture starts, so stream data and MaxTemperatureValue begin fresh
            // for this run.
            AppFrameWork.FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture is named from the test id plus the run number; the finally block stops
            // the same name, and ValidateTest later renames the last one.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), lstmsg, true, 495);
            try
            {
            // Without both the temperature stream and temperature data enabled, no measurement is
            // made: the method returns false with detachCurrent set to the requested maximum.
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                res = true;

                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.",
                                 ModuleHelper.AppName, MessageBoxButtons.OK, true);
                
                // Clear Previous Testcase            
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(AppFrameWork.CoilType.TPR5_RFO1, true);
                Thread.Sleep(20);
                // Configure maximum load 
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.000);
                // The minimum load is fixed at 50 mA, the same floor RunFOD applies to the
                // maximum.
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.000);

                //  Start reading Temperature
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;              
                TeldeVio.QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(2, AppFrameWork.CoilType.TPR5_RFO1, TeldeVio.SectionID.Test, false, false, null, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.",
                                 ModuleHelper.AppName, MessageBoxButtons.OK);
                // The first wait is checked against the single status element from AddStatusMsgs_A
                // and receives maxTemp, bounded by _10_MinutesDelay.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, false);
                // The second wait happens only when the stream ended on a text message, no ERROR
                // or FAIL status was logged, and no overtemperature was flagged.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.TEXT_MSG && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ERROR) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAIL) == null && !ModuleHelper.fodReachedMaxTemp)
                {
                    var qimsg = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == TeldeVio.Phase_Type.Power).Last().qIMsgs;

                    // Time already spent in the last Power phase is subtracted so the total
                    // reaches _10_MinutesDelay. For example, if the phase lasted 400 of a 600
                    // delay, waiton is 200 and the wait is given 210.
                    var duration = qimsg.Last().dStopTime - qimsg.First().dStartTime;
                    var waiton = 0;
                    if (duration < ObjComm.QITimingParameters._10_MinutesDelay)
                        waiton = ObjComm.QITimingParameters._10_MinutesDelay - (int)duration;

                    //Wait 10 minutes

                    ObjComm.waitforvalidMsgsFOD(10, waiton + 10, iFWmsgCount, null, maxTemp, false);

                }

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var maxvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Stores this run's peak under the current run number.
                itempvalues.Add(icount,maxvalue);
                

                // The first FAIL and the first PASS status messages decide the run's duration and
                // the current at which power ended.
                var res1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAIL);
                var res2 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PASS);

                if (res1 != null && res2 != null)
                {
                    // With both present, the duration runs from the end of PASS to the start of
                    // FAIL. The scan goes backwards from the message just before FAIL to the most
                    // recent EXT_END_POWER_TRANSFER, whose Eload value is the cut-off current;
                    // index 0 is not checked, and if none is found detachCurrent stays 0.
                    TestDuration = res1.dStartTime - res2.dStopTime;

                    for (int i = res1.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == TeldeVio.MsgDecodedEnum.EXT_END_POWER_TRANSFER)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a FAIL status, the default cut-off is the requested maximum current.
                    detachCurrent = dmaxcurrent_mA;
                    if (res2 != null)
                    {
                        // The duration runs from the start of PASS to the end of the last captured
                        // Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - (res2.dStartTime);
                        bool EloadMax_min = false;

                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == TeldeVio.MsgDecodedEnum.EXT_END_POWER_TRANSFER)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == TeldeVio.EloadMode.MINIMUM_CURRENT)
                                    EloadMax_min = true;
                                else
                                    EloadMax_min = false;
                                break;
                            }
                        }

                        // If the last end-power message arrived while the load was in
                        // minimum-current mode, detachCurrent becomes -1, which RunFOD treats as
                        // 50 mA or less and so finishes the test.
                        if (EloadMax_min)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                res = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            }
            finally
            {
                // Runs even when an exception escapes to RunFOD, so peak tracking is switched off
                // and the capture of this run is stopped in every case.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            }

            return res;
        }

        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dialogResult = DialogResult.Cancel;
            // Temperature data is switched back on through the thermomux if it is off, before the
            // operator is asked to wait for ambient temperature.
            if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            // OK lets RunFOD start the next run at the reduced current; Cancel makes it end with
            // UNABLE_TO_TEST.
            dialogResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                                    ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return dialogResult;
        }


        public bool ValidateTest()
        {
            bool res = false;
            try
            {
                // Uses the current run number, so only the last run's capture is renamed to the
                // plain test id; the method returns false in every case.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);               
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(
                    AppFrameWork.DebugModeType.ERROR,
                    testCase.TestId + " -> ValidateTest()" + ex);
            }

            return res;
        }

        #endregion
        #region fillstatusMsgs
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> SMElement = new List<StatusMessageElement>();

            // A single expected TEXT_MSG_BASIC_STREAM element, with the texts to show once
            // communication is seen and while it is still missing.
            StatusMessageElement DM = new StatusMessageElement(
              MsgType.TEXT_MSG, false, 1, TeldeVio.MsgDecodedEnum.TEXT_MSG_BASIC_STREAM,null);
            DM.strReceivedExpData = "Tester established Communication with BSUT.";
            DM.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            SMElement.Add(DM);
            return new StatusMessage(SMElement, 1);

        }
        #endregion


    }
}
