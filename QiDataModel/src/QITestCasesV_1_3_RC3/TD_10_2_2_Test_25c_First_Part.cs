/*
 * Runs a foreign-object heating check: the operator wires the thermomux probes, puts an RFO#2
 * between TPR#5 and the base station, and the code drives repeated tester runs while tracking the
 * object's peak temperature. ExecuteTestcase turns temperature data on and hands off to RunFOD.
 * RunFOD loops over RunFODtestCase, which starts a streaming session, runs the tester with a
 * capped load current and reports the run duration and the load current at cut-off. While cut-off
 * stays above 50 mA, CoolDownFOD pauses for cooling and the cap is lowered. The highest collected
 * peak then sets PASS or FAIL.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
   public class TD_10_2_2_Test_25c_First_Part:iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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
        } private int icount = 0;
        /// <summary>
        /// Set to 0 in the constructor and in ExecuteTestcase and never changed elsewhere in this
        /// class, so waitforvalidMsgsFOD always receives 0.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Holds one peak temperature per run of RunFODtestCase that got past the streaming check.
        /// Nothing in this class clears it, so a later ExecuteTestcase on the same instance also
        /// weighs earlier peaks.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        public TD_10_2_2_Test_25c_First_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path; the verdict reaches the caller only through
        /// testCase.TestResultObject, which RunFOD updates.
        /// </summary>
        public bool ExecuteTestcase()
        {

            bool ret = false;
            iFWmsgCount = 0;
            // RunFODtestCase does its work only when this flag and TemperatureStreamEnable are
            // both true. The flag is cleared again before returning, whatever RunFOD did.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            DialogResult dlgRes = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
           
            // For an unselected test, only the wiring prompt is shown and no result is written.
            if (testCase.TestResultObject.m_IsSelected)
            {
               
                dlgRes = FWAppObj.FWHost.ShowMessage("Please place RFO#2 in between TPR#5 and Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                if (dlgRes == DialogResult.OK)
                {
                    // The flag is cleared first because RunFODtestCase returns false while it is
                    // set, and RunFOD would turn that into a thermomux error.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA load cap and a 60 °C limit. The return value is not
                    // used.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
               
            }
           
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return ret;
        }
        /// <summary>
        /// Loops until a verdict, an abort or a failed run; every path returns false, so results
        /// live only in qITestResult.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
         
            bool Restarttest = false;
            try
            {
                while (true)
                {
                    double detattemperature = 0.0;
                    double detCurrent = 0.0;
                    // The first out value is RunFODtestCase's TestDuration, so the range check
                    // further down applies to the run duration. A false return, from a stop or
                    // skip flag or from missing temperature streaming, ends in the thermomux error
                    // branch.
                    if (RunFODtestCase(dmaxcurrent_mA, out detattemperature, out detCurrent))
                    {
                        // These flags are checked again here because they can be set while the run
                        // is in progress.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.eError);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }
                        // A duration outside the open range 0 to 550 gives a verdict at once with
                        // no retry. This includes the 0 left when no TestStarted message was
                        // found.
                        if (detattemperature > 0 && detattemperature < 550)
                        {
                            DialogResult res = DialogResult.None;
                            // A cut-off above 50 mA needs a cool-down prompt before the next
                            // attempt. A value of -1, returned for a constant-load cut-off, or 0,
                            // when no ILoad message was found, counts as at or below 50.
                            if (detCurrent > 50)
                            {
                                res = CoolDownFOD(detCurrent);
                            }
                            else
                                res = DialogResult.OK;
                            if (res == DialogResult.OK)
                            {
                                if (detCurrent <= 50)
                                {
                                    // Max() throws on an empty list. It is safe here because
                                    // RunFODtestCase adds a peak before every true return. Any
                                    // exception is logged and reported as not completed.
                                    double MaxTemp = itempvalues.Max();
                                    if (MaxTemp < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return Restarttest;
                                }
                            
                                // Retries with a cap 50 mA below the observed cut-off. For
                                // example, a cut-off of 720 gives a next cap of 670, while 90
                                // gives 40, which is raised to the 50 mA floor that matches
                                // ConfigureMinimumLoad.
                                dmaxcurrent_mA = (int)(detCurrent - 50);
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                // Cancel in the cool-down dialog stops the test with an error.
                                qITestResult.UpdateTestResult(TestResult.eError);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return Restarttest;
                            }
                        }else
                        {
                            // Takes the highest peak over every run so far, this one included, and
                            // compares it with a fixed 60.
                            double MaxTemp = itempvalues.Max();
                            if (MaxTemp < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return Restarttest;
                        }
                    }else
                    {
                        // The loop also ends here when RunFODtestCase returned false because of a
                        // stop or skip flag.
                        qITestResult.UpdateTestResult(TestResult.eError);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the result is set to error; the loop is not resumed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.eError);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return Restarttest;
        }
        /// <summary>
        /// Each call runs one tester attempt inside its own streaming session. It returns true only
        /// if temperature streaming and data were both enabled after Start_Service.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool state = false;
            TestDuration = 0;
            detachCurrent = 0;
            // icount is incremented even on the early returns. TestId plus icount gives a session
            // name that is distinct for each call on this instance, and the same string is later
            // passed to Stop_Service.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> ldchannels = new List<MeasurementChannels>() {
                        MeasurementChannels.eIinMeasured,
                        MeasurementChannels.eVrectMeasured,
                        MeasurementChannels.eIoutMeasured,
                        MeasurementChannels.eVoutMeasured,
                        MeasurementChannels.ePowerdissipation ,
                        MeasurementChannels.eForeignObject
                    };



            // The service is started before the temperature check, and Stop_Service at the end
            // runs in both branches.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), ldchannels, true, 495);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                state = true;
                // The coil is off the station while the tester is cleared, the coil selected and
                // the loads set. The second prompt puts it back only after StartTestCase_V_1_3.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection((CoilType)10);
                Thread.Sleep(20);

                // The load runs between the 50 mA floor and this call's cap.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Peak capture stays on from before the start until after the wait, so
                // MaxTemperatureValue is read once the run's window has closed.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(DataStreamComponents.Volt, (CoilType)10, (SectionID)13, false, false, null, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, AddStatusMsgs_A());
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double MaxTempballdet = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(MaxTempballdet);
                // List.Find returns the first matching message, or null when none exists.
                AssersionMsg payloadstoptime = ObjComm.m_StrmSrv.FWAserMsgList.Find((x) => (x.testStatus == TestStatus.TestComplete));
                AssersionMsg penpingstarttime = ObjComm.m_StrmSrv.FWAserMsgList.Find((x) => (x.testStatus == TestStatus.TestStarted));
                if (payloadstoptime != null && penpingstarttime != null)
                {
                    // Duration runs from the end of the start message to the start of the
                    // completion message. For example, a stop time of 12.0 and a start time of
                    // 312.5 give 300.5.
                    TestDuration = (payloadstoptime.dStartTime - penpingstarttime.dStopTime);
                    // Walks backward from just before the completion message to index 1 and takes
                    // the nearest ILoad value. If none is found, detachCurrent stays 0.
                    for (int x = payloadstoptime.iMsgInd - 1; x > 0; x--)
                    {
                        if (((MsgType)ObjComm.m_StrmSrv.FWAserMsgList[x].msgType == MsgType.ILoad))
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[x].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // With no completion message, the cut-off current defaults to this run's cap.
                    detachCurrent = dmaxcurrent_mA;
                    if (penpingstarttime != null)
                    {
                        TestDuration = (ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - penpingstarttime.dStartTime);
                        bool Isconstload = false;
                        // Takes the most recent ILoad in the whole list. Its eloadMode decides the
                        // constant-load case.
                        for (int x = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; x > 0; x--)
                        {
                            if (((MsgType)ObjComm.m_StrmSrv.FWAserMsgList[x].msgType == MsgType.ILoad))
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[x].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[x].eloadMode == EloadMode.eCPL)
                                    Isconstload = true;
                                else
                                    Isconstload = false;
                                break;
                            }
                        }
                        if (Isconstload)
                        {
                            // In eCPL mode both become -1. The -1 in detachCurrent makes RunFOD
                            // give a verdict, and the local -1 passes the wait check below.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }

                }


                // The non-short-circuit & evaluates both sides; state is already true on this
                // branch. The wait tops the run up to 550. For example, a duration of 500 gives 50
                // and WaitFor(50000).
                if (dmaxcurrent_mA <= 50 & state)
                {
                    if (TestDuration < 550)
                    {
                        int pingreminder = 550 - (int)TestDuration;
                        ObjComm.WaitFor(pingreminder * 1000);
                    }

                }
            }
            else
            {
                // Without temperature streaming, no prompts or tester calls happen and the call
                // reports false.
                detachCurrent = dmaxcurrent_mA;
                state = false;

            }
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return state;
        }
        /// <summary>
        /// Returns the operator's OK or Cancel. The thermomux is closed after the dialog in either
        /// case.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dlgres = DialogResult.Cancel;
            // When temperature data is enabled, the thermomux is only closed. When it is disabled,
            // channels 1 and 2 are configured before the dialog.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });
            dlgres =  ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at "+ cutOffCurrent.ToString("#0.###")+" mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            ObjComm.objTester.CloseThermoMux();
            return dlgres;
        }
        public bool ValidateTest()
        {
            bool ret = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return ret;
        }

        /// <summary>
        /// The expected status holds one element, a ping response, with text for both received and
        /// not-received states. It is wrapped with a count of 1 for waitforvalidMsgsFOD.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusMsgElementCol = new List<StatusMessageElement>();
            StatusMessageElement pingRespMsg = new StatusMessageElement(MsgType.PingRespMsg, false, EdgeType.NA);
            pingRespMsg.strReceivedExpData = "Tester established Communication with BSUT.";
            pingRespMsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElementCol.Add(pingRespMsg);
            return new StatusMessage(statusMsgElementCol, 1);
        }

    }


}
