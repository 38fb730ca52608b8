/*
 * Runs an FOD heating check with the 2.0 mm spacer. It repeatedly powers a reference coil placed
 * on the base station with an FOD, records the peak thermomux temperature of each run, and judges
 * the highest peak against a limit. ExecuteTestcase switches temperature logging on, asks the
 * operator for the setup and calls RunFOD, which loops over RunFODtestCase. Each run starts a
 * named streaming service, sets the load limits, waits for messages, and reads the run duration
 * and cut-off current from the assertion list. RunFOD then lowers the maximum load and asks for a
 * cool-down through CoolDownFOD, or writes the verdict; the per-run peaks build up in a list field
 * shared across runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using AppFrameWork;
using System.Windows;
using System.Windows.Forms;
using QiDataModel;
using QiDataModel.QITestCasesV_1_3_RC3;

namespace QiDataModel.QITestCasesV_1_3_RC3
{    
    [Serializable]
    public class TD_10_2_2_Test_25b_Second_Part : iTestCase
    {
        #region variables

        /// <summary>
        /// Tester link used for the services, the prompts and the load setup. The constructor fills
        /// it, and the ObjComm setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter. RunFODtestCase increments it before any flag check, so each run's service
        /// name TestId + icount is different; for example, the third run uses TestId + "3".
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to 0 in the constructor and in ExecuteTestcase, and passed to waitforvalidMsgsFOD;
        /// nothing else here changes it.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Holds the peak temperature of each streamed run. RunFOD takes the maximum over all
        /// entries, and the list is never cleared, so runs from earlier ExecuteTestcase calls on
        /// this instance still count.
        /// </summary>
        List<double> itempvalues = new List<double>();
        #endregion
        #region Properties

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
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
        #endregion

        #region Construstor
        /// <summary>
        /// testCase is left null here and must be assigned before ExecuteTestcase, which reads it
        /// straight away.
        /// </summary>
        public TD_10_2_2_Test_25b_Second_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns false whatever happens; the outcome is written into testCase.TestResultObject by
        /// RunFOD.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool isPassed = false;
          
            iFWmsgCount = 0;

            // RunFODtestCase streams only while this flag and TemperatureStreamEnable are both
            // true, so the flag must be set before RunFOD. It is cleared again before returning.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            DialogResult dr = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);
            // The answer to the first prompt is not checked; only a selected test goes on to the
            // spacer prompt.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Place the spacer
                dr = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and RFO#1 off center then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);

                if (dr == System.Windows.Forms.DialogResult.OK)
                {
                    // Cleared first because RunFODtestCase returns false at once while the skip
                    // flag is set, and RunFOD would report that as a thermomux error.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C temperature limit.
                    RunFOD(1000, testCase.TestResultObject,60);
                }
            }

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false; // To disable temp data on log
            return isPassed;
        }

        /// <summary>
        /// Repeats runs, lowering the maximum load each time, until transfer stops at or below 50
        /// mA, the run outlasts 550 ms, or the operator cancels. Returns false in every path; the
        /// outcome goes into qITestResult, and an exception is reported as not completed.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult,int maxtemp)
        {
            bool isPassed = false;
            try
            {

                while (true)
                {
                    double testDuration = 0.0;
                    double detachcurrent = 0.0;
                    // A false return covers a missing temperature stream and also a stop or skip
                    // flag seen before the run began; all of these end with the thermomux error
                    // below.
                    if (RunFODtestCase(dmaxcurrent_mA, out testDuration, out detachcurrent))
                    {
                        // The flags are checked again because they can be set while a run is in
                        // progress; a forced stop leaves at once.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ERROR);

                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);

                            return false;
                        }

                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }


                        // Only a duration strictly between 0 and 550 leads to another run or to a
                        // cut-off verdict. A duration of 0 (no start assertion found) or of 550 or
                        // more goes straight to the final verdict below.
                        if (testDuration > 0.0 && testDuration < 550)
                        {
                            DialogResult result = DialogResult.None;

                            // Above 50 mA the operator must let the FOD cool before the next run;
                            // at or below 50 mA no prompt is shown.
                            if (detachcurrent > 50.0)
                                result = CoolDownFOD(detachcurrent);
                            else
                                result = DialogResult.OK;

                            if (result == DialogResult.OK)
                            {
                                if (detachcurrent <= 50.0)
                                {
                                    // The list is never empty here, because RunFODtestCase only
                                    // returns true after adding to itempvalues.
                                    double maxreachedtemp = itempvalues.Max();

                                    // The comparison is strict, so a peak equal to maxtemp fails.
                                    if (maxreachedtemp < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxreachedtemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxreachedtemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }

                                    break;
                                }

                                // The next run's limit is the cut-off current minus 50, truncated
                                // and floored at 50. For example, 420.7 mA gives 370, while 80 mA
                                // gives 30, which is raised to 50.
                                dmaxcurrent_mA = (int)(detachcurrent - 50.0);

                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;

                            }
                            else
                            {
                                // Cancel in the cool-down prompt ends the loop with an error
                                // verdict.
                                qITestResult.UpdateTestResult(TestResult.ERROR);

                                qITestResult.UpdateTestDesc("Test aborted !", -1);

                                break;
                            }

                        }
                        else
                        {
                            // Reached when the run lasted 0 or at least 550. The limit in this
                            // branch is the literal 60.0.
                            double maxreachedtemp = itempvalues.Max();

                            if (maxreachedtemp < 60.0)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxreachedtemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxreachedtemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }

                            break;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.ERROR);

                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);

                        break;
                    }

                }

            }
            catch (Exception ex)
            {
                // Any exception from a run or a prompt ends the loop with an error verdict.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ERROR);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return isPassed;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Performs one streamed run and reports through the out parameters TestDuration and
        /// detachCurrent, which stay 0 unless set below. It returns true only when temperature
        /// streaming is on. The stop and skip flags return false before any service starts, so
        /// those paths need no Stop_Service.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool isPassed = false;
            TestDuration = 0.0;
            detachCurrent = 0.0;
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;


            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            List<MeasurementChannels> channelList = new List<MeasurementChannels>()
                     {    MeasurementChannels.AfterTprRectifier,
                          MeasurementChannels.BeforeTprRectifier,
                          MeasurementChannels.AfterPowerRectifier ,
                          MeasurementChannels.TppCoilBeforeCompensationCap ,
                          MeasurementChannels.BsPrimaryCoilVoltage ,
                          MeasurementChannels.BsPrimaryCoilCurrent
                      };

            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The service name TestId + icount is reused by Stop_Service at the end of the run.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), channelList, true, 495);

            // Without a streaming thermomux no run takes place; detachCurrent falls back to the
            // requested maximum and false is returned.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                isPassed = true; // mark as Pass for Streaming thermomux 
                // The coil is removed, the tester cleared and set to the new load limits, and the
                // test started. Only then is the coil placed back with the FOD, so the run uses
                // this call's limits.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.Reference1);
                System.Threading.Thread.Sleep(20);
                // The maximum load is this run's limit; the minimum stays at 50 mA, the same floor
                // RunFOD uses when lowering.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.0);
                // Max-temperature tracking is on only from here until after waitforvalidMsgsFOD,
                // so the stored peak covers this run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3((int)RealWorldLoad.Rl_DUT_Not_Specified, CoilType.Reference1, SectionID.COMMUNICATIONS_PHASE, false, false, null, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount,AddStatusMsgs_A());
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(temp);
               
                // retrive the power transfer phase end time from the assertion messages
                AssersionMsg PowertransferEnded = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.end);
                AssersionMsg PowertransferStarted = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.start);
                if (PowertransferEnded != null && PowertransferStarted != null)
                {
                    // With both markers present, the duration runs from the start marker's stop
                    // time to the end marker's start time; for example, 120 and 610 give 490.
                    TestDuration = PowertransferEnded.dStartTime - PowertransferStarted.dStopTime;

                    // find the loadstep messages in back from current asserstion index
                    for (int i = PowertransferEnded.iMsgInd - 1; i > 0; i--)
                    {
                        if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (int)(MsgType.ELOAD_ASSERTION))
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }

                }
                else
                {
                    // With no end marker, the current defaults to the requested maximum.
                    detachCurrent = dmaxcurrent_mA;
                    if (PowertransferStarted != null)
                    {
                        // Here the duration runs from the start marker's start time to the stop
                        // time of the last streamed message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - PowertransferStarted.dStartTime;
                        // find the loadstep messages in back from current msg index
                        bool is_transitionstarted = false;
                        // The latest eload assertion (index 1 upward) gives the current, and its
                        // mode records whether a transition was under way.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (int)(MsgType.ELOAD_ASSERTION))
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Transition)
                                    is_transitionstarted = true;
                                else
                                    is_transitionstarted = false;
                                break;
                            }
                        }
                        // if transitions s started mark it as fail to get current.
                        if (is_transitionstarted)
                        {
                            // A transition in progress sets both values to -1. The -1 maximum then
                            // passes the "at most 50" test below. In RunFOD, a -1 current counts
                            // as at or below 50 mA, so a duration under 550 goes straight to the
                            // temperature verdict.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                
                }

                // if the FoD is working fine then wait for up to 550ms minimum test duration.
                if (dmaxcurrent_mA <= 50 & isPassed)
                {
                    if (TestDuration < 550)
                    {
                        int waittime = 550 - (int)TestDuration;
                        ObjComm.WaitFor(waittime * 1000);
                    }
                }


            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                isPassed = false;
            }

            // Stops the service started above, under the same name.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return isPassed;
        }

        /// <summary>
        /// Exactly one of the first two calls runs, since the flag does not change between them:
        /// with logging on, the thermomux is closed; otherwise channels 1 and 2 are configured. The
        /// thermomux is closed after the prompt either way. The OK or Cancel returned decides
        /// whether RunFOD continues.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;

            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });

            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") +
                              " mA " + "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName,
                              MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            ObjComm.objTester.CloseThermoMux();
            return result;
        }

        public bool ValidateTest()
        {
            bool isPassed = false;
           
            try
            {
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            

            return isPassed;
        }

        /// <summary>
        /// Builds the expectation passed to waitforvalidMsgsFOD: one BasePowerMessage element, with
        /// the texts for when that message has or has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> AssertionMsgsMsgs = new List<StatusMessageElement>();
            StatusMessageElement newAssestMsg = new StatusMessageElement(MsgType.BasePowerMessage, false, 1);
            newAssestMsg.strReceivedExpData = "Tester established Communication with BSUT.";
            newAssestMsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            AssertionMsgsMsgs.Add(newAssestMsg);
           
            StatusMessage statusMsgObj = new StatusMessage(AssertionMsgsMsgs, 1);

            return statusMsgObj;
        }
        #endregion

    }
}
