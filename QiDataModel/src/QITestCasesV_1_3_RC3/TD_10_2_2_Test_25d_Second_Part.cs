/*
 * Runs a heating check for foreign object detection (FOD) on a TPR#5 coil with a 2.0mm spacer. It
 * repeats tester runs, lowering the maximum load, until power is removed at 50 mA or less or a run
 * falls outside the time window. ExecuteTestcase turns on temperature data, prompts the operator
 * and hands off to RunFOD, which loops over RunFODtestCase and grades the highest recorded FOD
 * temperature. Each RunFODtestCase pass starts a stream service, configures the tester and waits
 * for messages. It then takes the run duration and the load current at which power was removed
 * from the stream's assertion messages. CoolDownFOD pauses between passes, and AddStatusMsgs_A
 * builds the status message the wait watches.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_2_Test_25d_Second_Part : iTestCase
    {
        /// <summary>
        /// Tester connection fetched in the constructor; the methods use it both through this field
        /// and through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented at the start of every RunFODtestCase call, so each pass gets its own service
        /// id (TestId followed by this count).
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to 0 by the constructor and by ExecuteTestcase, then passed to
        /// waitforvalidMsgsFOD.
        /// </summary>
        int iFWmsgCount = 0;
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

        /// <summary>
        /// Holds the highest temperature read after each pass. Entries are only added, so the Max
        /// taken in RunFOD covers every pass this instance has run.
        /// </summary>
        List<double> itempvalues = new List<double>();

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

        public TD_10_2_2_Test_25d_Second_Part()
        {
            iFWmsgCount = 0;


            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The outcome is written to testCase.TestResultObject; the returned ret is not set
        /// anywhere in this method.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            iFWmsgCount = 0;


            // RunFODtestCase only runs a test when this flag and the temperature stream are both
            // on, so it must be set first; it is cleared once RunFOD returns.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;

            var msgdialogresult = FWAppObj.FWHost.ShowMessage($"Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            // Only a selected test case goes past the wiring prompt, and only an OK on the spacer
            // prompt starts the run.
            if (testCase.TestResultObject.m_IsSelected)
            {
                msgdialogresult = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and RFO#3 then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (msgdialogresult == DialogResult.OK)
                {
                    // RunFODtestCase returns false at once while the skip flag is set, so it is
                    // cleared before the first pass.
                    ModuleHelper.IsSkip_testCase = false;
                    // The first pass uses a 1000 mA maximum load, graded against a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return ret;
        }

        /// <summary>
        /// Loops one tester pass at a time. A pass that ends inside the time window with a detach
        /// current above 50 mA lowers the maximum load and runs again. A false return from
        /// RunFODtestCase, including one caused by the force-stop or skip flag being set before the
        /// pass began, is recorded as INCOMPLETE with the thermomux text. Any exception is logged
        /// and recorded as INCOMPLETE.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool ret = false;
            try
            {
                while (true)
                {
                    double TestDuration = 0, detachCurrent = 0;

                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {
                        // Checked again after the pass because the flag can be raised while the
                        // pass is waiting on messages.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;

                        }


                        // A skip ends the loop without writing any result.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }

                        // A duration of 0 or less, or of 550 or more, ends the loop here. It is
                        // graded on the hottest reading so far against a fixed 60 °C. A pass that
                        // found no Start message reaches this branch with duration 0.
                        if (!(TestDuration > 0 && TestDuration < 550))
                        {
                            double dMx = itempvalues.Max();
                            if (dMx < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + dMx.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + dMx.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            return ret;
                        }

                        DialogResult result = DialogResult.None;
                        // The cooldown dialog appears only when power was removed above 50 mA;
                        // otherwise OK is assumed and no pause is made.
                        if (detachCurrent > 50)
                            result = CoolDownFOD(detachCurrent);
                        else result = DialogResult.OK;
                        if (result == DialogResult.OK)
                        {
                            // A detach current of 50 mA or less, including the -1 set by
                            // RunFODtestCase for a constant-current FOD status, ends the loop with
                            // a grade against maxtemp.
                            if (detachCurrent <= 50)
                            {
                                double dMx = itempvalues.Max();
                                if (dMx < maxtemp)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + dMx.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + dMx.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                }
                                return ret;
                            }
                            // The next pass runs 50 mA below the detach current, never below 50
                            // mA. For example 420 mA gives 370 mA, while 90 mA gives 40 and is
                            // raised to 50.
                            dmaxcurrent_mA = (int)(detachCurrent - 50);
                            if (dmaxcurrent_mA <= 50)
                                dmaxcurrent_mA = 50;
                        }
                        else
                        {
                            // Cancel in the cooldown dialog ends the case as INCOMPLETE.
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("Test aborted !", -1);
                            return ret;
                        }

                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }

            }
            catch (Exception exp)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + exp);
                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return ret;
        }

        /// <summary>
        /// Runs one tester pass at the given maximum load and reports how long it ran and the load
        /// current when power was removed. It returns true only when the temperature stream and
        /// temperature data are both on after the service starts. Otherwise detachCurrent is set to
        /// the requested maximum and the service is stopped without testing.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool ret = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            if (ModuleHelper.ForceStoptestCase)
            {
                return false;
            }

            if (ModuleHelper.IsSkip_testCase)
            {
                return false;
            }

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>() { MeasurementChannels.ChInput, MeasurementChannels.ChCoilVoltage, MeasurementChannels.ChCoilCurrent, MeasurementChannels.ChCoilTemp, MeasurementChannels.ChFODTemp, MeasurementChannels.ChAmbientTemp };

            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The same id string goes to Stop_Service at the end of the method, so the two calls
            // must build it the same way.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), measurementChannels, true, 495);

            if ((FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable) && (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled))
            {
                ret = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);

                // Tester set-up order: clear the previous case, select the TPR#5 coil, then set
                // the load range from 50 mA up to the requested maximum, with short sleeps after
                // the first two commands.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TPR_5);
                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);

                // Maximum-temperature tracking is on from before the test starts until the message
                // wait ends. MaxTemperatureValue is read just after it is switched off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;


                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.TPR_5, SectionID.CLAUSE_10_2_2, false, false, null, false, -1);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);

                // Waits on the stream with the arguments 10 and 550, watching for the status
                // message built by AddStatusMsgs_A.
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, AddStatusMsgs_A());

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                double itemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(itemp);

                // Find returns the first FinishPass and the first Start assertion, or null when
                // none was received.
                AssersionMsg endAssmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FinishPass);
                AssersionMsg StartAssmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Start);

                if (endAssmsg != null && StartAssmsg != null)
                {
                    // With both messages, the duration runs from the Start message's stop time to
                    // the FinishPass message's start time. The detach current is the load value of
                    // the nearest FODStatus message before FinishPass.
                    TestDuration = endAssmsg.dStartTime - StartAssmsg.dStopTime;
                    for (int i = endAssmsg.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FODStatus)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a FinishPass, the detach current defaults to the requested maximum.
                    // If a Start message exists, the duration runs to the stop time of the last
                    // received QI message.
                    detachCurrent = dmaxcurrent_mA;
                    if (StartAssmsg != null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - StartAssmsg.dStartTime;

                        bool ifoldCert = false;
                        // Takes the latest FODStatus message. If its load was in constant-current
                        // mode, both detach and maximum become -1, which triggers the wait below
                        // and makes RunFOD grade the case when the duration is in range.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FODStatus)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ConstantCurrent)
                                    ifoldCert = true;
                                else ifoldCert = false;

                                break;
                            }
                        }
                        if (ifoldCert)
                        {
                            detachCurrent = -1; dmaxcurrent_mA = -1;
                        }
                    }
                }


                //wait for balance time
                if (dmaxcurrent_mA <= 50 & ret)
                {
                    // Only at the lowest load (50 mA or the -1 marker) is the run topped up to 550
                    // duration units. For example a TestDuration of 400 gives a wait of 150,
                    // passed as 150000 to WaitFor.
                    if (TestDuration < 550)
                    {
                        int waittime = 550 - (int)TestDuration;
                        ObjComm.WaitFor(waittime * 1000);
                    }
                }

            }
            else
            {
                // Without temperature data no test is started, and the requested maximum is
                // reported as the detach current.
                detachCurrent = dmaxcurrent_mA;
                ret = false;
            }

            // Reached from both branches, ending the service started above under the same id.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());

            return ret;
        }

        /// <summary>
        /// Shows an OK/Cancel dialog with the cut-off current, asking the operator to wait until
        /// the FOD reaches ambient temperature, and returns the choice. Before the dialog the
        /// thermomux is closed when temperature data is on, or set up on channels 1 and 2 when it
        /// is off. It is closed again afterwards.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });


            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            ObjComm.objTester.CloseThermoMux();
            return result;
        }

        public bool ValidateTest()
        {
            bool ret = false;
            try
            {

            }
            catch (Exception exp)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + exp);
            }
            return ret;
        }

        /// <summary>
        /// Builds the status message for waitforvalidMsgsFOD: one SerialNum element carrying the
        /// texts shown when communication with the BSUT is, or is not yet, seen.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            //update hardware tester status messages
            List<StatusMessageElement> sttusMsg = new List<StatusMessageElement>();

            StatusMessageElement msgserial = new StatusMessageElement(MsgType.SerialNum, false, 1);
            msgserial.strReceivedExpData = "Tester established Communication with BSUT.";
            msgserial.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            sttusMsg.Add(msgserial);
            return new StatusMessage(sttusMsg, 1);
        }
    }
}
