/*
 * Runs a foreign-object heating test on a power transmitter and checks the FOD packets it sends,
 * using a thermomux for temperature readings. ExecuteTestcase prompts the operator and calls
 * RunFOD. RunFOD repeats RunFODtestCase, and each run configures the tester load, waits for
 * messages and records the peak temperature in itempvalues. Each run also derives the run duration
 * and the eload current at which power was cut. RunFOD then either issues a temperature verdict or
 * retries with the maximum load lowered by 50 mA. After execution, the captured messages sit in
 * qIvalidationhelpers, which ValidateTest reads to check quality-factor fields in EndPowerTransfer
 * packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppFrameWork;
using System.Threading;
using QiDataModel.QITestCases;
using QiDataModel.QITestCasesV_1_3_RC3;

using System.Windows.Forms;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// ExecuteTestcase must run before ValidateTest, because validation reads index 0 of the list
    /// that execution fills; if execution added nothing, that index throws and the wrapper's catch
    /// only logs it.
    /// </summary>
    public class TD_10_2_3_MP_TX_PREF_MOD_MP_TC2 :iTestCase
    {
        #region Class Variabales
        /// <summary>
        /// Shared tester link used for the streaming service, tester configuration, message waits
        /// and the message lists read after each run.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Gets one entry per completed RunFOD call in ExecuteTestcase; both ValidateTest overloads
        /// read only the first entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// Incremented at the start of every RunFODtestCase call so each streaming session gets a
        /// distinct name, e.g. TestId "T" gives "T1" then "T2"; the same name is passed to
        /// Start_Service and Stop_Service.
        /// </summary>
        private int icount = 0;
        #endregion
        /// <summary>
        /// Reset to 0 here and at the start of ExecuteTestcase, then passed unchanged to
        /// waitforvalidMsgsFOD on every run.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Each successful run appends its peak temperature, and nothing shown clears the list, so
        /// verdicts use the maximum over every run of this instance. Max() would throw on an empty
        /// list, but RunFOD reads it only after a run returned true, and that path always appends
        /// first.
        /// </summary>
        List<double> itempvalues = new List<double>();

        public TD_10_2_3_MP_TX_PREF_MOD_MP_TC2()
        {
            iFWmsgCount = 0;
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            // Starts empty; ExecuteTestcase adds the captured messages after RunFOD finishes.
            _qivalidation = new List<QIvalidationhelper>();
          
        }
        #region Interface methods
        public bool ExecuteTestcase()
        {
            bool iRetValue = false;
            iFWmsgCount = 0;

            // Turned on for the whole execution and turned off again before returning; CoolDownFOD
            // branches on this same flag.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;

            DialogResult res=FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
               MessageBoxOptions.DefaultDesktopOnly, true, null);
    

            // An unselected test case shows only the probe-connection prompt and adds nothing to
            // qIvalidationhelpers.
            if (testCase.TestResultObject.m_IsSelected)
            {
                res = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#7 coil and RFO#1 then click Ok.",
               ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
               MessageBoxOptions.DefaultDesktopOnly, true, null);

                if (res == DialogResult.OK)
                {
                    // Clearing the skip flag first stops a skip set earlier from ending the RunFOD
                    // loop at once.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C temperature limit.
                    RunFOD(1000, testCase.TestResultObject,60);
                    // Snapshots the messages after RunFOD has finished, so ValidateTest sees the
                    // messages as they stood after the final run.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, (CoilType)1));

                }
            }

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;

            // Returns false on every path; the outcome is carried in TestResultObject.
            return iRetValue;
        }

        /// <summary>
        /// Writes the verdict into qITestResult and returns false on every path.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool retVal = false;

            try
            {

                // Leaves only through a return or a break; each pass is one complete run at the
                // current maximum load.
                while (true)
                {
                    double testduraion=0.0;
                    double cout_current=0.0;

                    if (RunFODtestCase(dmaxcurrent_mA, out testduraion, out cout_current))
                    {

                        // The force-stop and skip flags are read only after a run has completed,
                        // never during one.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.NA);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        if (ModuleHelper.IsSkip_testCase)
                            break;

                        // A duration inside (0, 550) goes to cutoff-current handling; a duration
                        // of 0, meaning no start message was found, or one of 550 or more goes to
                        // the temperature verdict in the else branch.
                        if (testduraion > 0 && testduraion < 550)
                        {
                            DialogResult rt = DialogResult.None;
                            // Only a cutoff above 400 mA needs the operator cooldown; exactly 400
                            // is treated as OK without a prompt.
                            if (cout_current > 400)
                                rt = CoolDownFOD(cout_current);
                            else
                                rt = DialogResult.OK;


                            // Any cooldown answer other than OK, such as Cancel, ends the test as
                            // NA.
                            if (rt == DialogResult.OK)
                            {

                                // Strict comparison against the limit: a peak of 59.9 with limit
                                // 60 passes, and 60.0 fails.
                                if (cout_current < 400)
                                {
                                    double maxt = itempvalues.Max();
                                    if (maxt < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxt.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxt.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }



                                    return retVal;
                                }
                                else
                                {
                                    // Retries just below the cutoff: a cutoff of 900 mA gives a
                                    // next run at 850 mA; a cutoff of 420 gives 370, which is
                                    // under 400, so the verdict is issued without another run; a
                                    // cutoff of exactly 400 gives 350 and also ends here.
                                    dmaxcurrent_mA = (int)(cout_current - 50);

                                    if (dmaxcurrent_mA < 400)
                                    {
                                        double maxt = itempvalues.Max();
                                        if (maxt < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxt.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxt.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        

                                        return retVal;

                                    }
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.NA);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return retVal;
                            }

                        }
                        else
                        {
                            // This comparison uses the literal 60 while the message prints
                            // maxtemp; with the single caller passing 60, both values agree.
                            double maxt = itempvalues.Max();
                            if (maxt < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxt.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxt.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }

                           
                            return retVal;
                        }



                    }
                    else
                    {
                        // False from RunFODtestCase means the temperature stream was not enabled,
                        // so no measurement was taken.
                        qITestResult.UpdateTestResult(TestResult.NA);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }

                    

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the test is reported as not completed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.NA);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }

           

            return retVal;

        }

        /// <summary>
        /// Both outputs are zeroed before anything else, so an early exit still leaves defined
        /// values; the caller relies on TestDuration being 0 when no start message exists.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool retVal = false;


            TestDuration = 0.0;
            detachCurrent = 0.0;
            icount++;

            // Voltage and current channels are recorded for this session alongside the FOD
            // messages.
            List<MeasurementChannels> lstChan = new List<MeasurementChannels>() { MeasurementChannels.ID_A4WP_TX_ASYNC_VIN_VOLTAGE_SET_VALUE, MeasurementChannels.ID_A4WP_TX_ASYNC_VIN_VOLTAGE_MEASURED_VALUE, MeasurementChannels.ID_A4WP_TX_ASYNC_VIN_CURRENT_SET_VALUE, MeasurementChannels.ID_A4WP_TX_ASYNC_VIN_CURRENT_MEASURED_VALUE, MeasurementChannels.PT_PU_VOLTAGE, MeasurementChannels.PT_PU_CURRENT_RUNNING };
            // The reset happens before the new session starts, so it comes before this run's
            // capture begins.
            AppFrameWork.FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), lstChan, true, 495);

            // Without a temperature stream the tester is never configured: detachCurrent becomes
            // the requested load, the method returns false and RunFOD reports NA.
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                retVal = true;
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok."
               , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                MessageBoxOptions.DefaultDesktopOnly, true, null);



                // Tester setup order: clear the previous case, select the coil, then set Q factor,
                // resonance and the load limits, with short pauses after the clear and the coil
                // selection.
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.MP_Primary_CoilX);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                // The maximum load is the value RunFOD lowers between runs; the minimum load stays
                // at 50.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);

                // Max-temperature tracking is switched on only around the start and the message
                // wait, and the peak is read after tracking is switched off again.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
               

                QIHelper.IsFODTestEnabled = true;

                // A static setting shared through Qi_Controller, so it also holds after this run
                // ends.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;

                
               // The test starts before the operator is told to place the coil and FOD, and the
               // message wait follows that prompt.
               ObjComm.StartTestCase_V_1_3(1, CoilType.MP_Primary_CoilX, SectionID.Modulation_Depth, false, true, null, false);

               FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok."
              , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
               MessageBoxOptions.DefaultDesktopOnly, true, null);
              


               ObjComm.waitforvalidMsgsFOD(10,550,  iFWmsgCount);
               
               FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;



                double temprese = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(temprese);

                // Find returns the first matching assertion message or null.
                AssersionMsg assMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Stop);
                AssersionMsg assMsg1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Start);
                if (assMsg != null && assMsg1 != null)
                {
                    // With both markers present, the duration is the stop message's start time
                    // minus the start message's stop time. The backward scan then takes the last
                    // eload command before the stop message, and it ends at index 1, so index 0 is
                    // never examined.
                    TestDuration = assMsg.dStartTime - assMsg1.dStopTime;
                    for (int i = assMsg.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.QIMsg_COMMAND_SET___APPLY_ELOAD_CMD)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }


                else
                {
                    // Without a stop marker, the configured maximum is the default cutoff, and the
                    // duration runs from the start marker to the stop time of the last captured
                    // message; Last() throws on an empty list, which RunFOD's catch reports as NA.
                    detachCurrent = dmaxcurrent_mA;

                    if (assMsg1 != null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - assMsg1.dStartTime;
                        bool isEloadLimit = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.QIMsg_COMMAND_SET___APPLY_ELOAD_CMD)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;

                                // If the last eload command disabled the load switch, both values
                                // become -1. RunFOD then sees a cutoff under 400 and issues the
                                // verdict, and the local -1 triggers the wait below.
                                if(ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode==EloadMode.LOADSWITCH_DISABLE)
                                    isEloadLimit=true;
                                else
                                    isEloadLimit = false;

                                break;
                            }
                        }
                        if(isEloadLimit)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }

                // This waits out the rest of the window when the load is under 400, e.g. a
                // duration of 480 gives 550 - 480 = 70 and WaitFor(70000). A duration of 0 waits
                // 550 * 1000. retVal is always true here, so only the load test decides.
                if (dmaxcurrent_mA < 400 & retVal == true)
                {
                    if (TestDuration < 550)
                    {
                        int itimedelay = 550 - (int)TestDuration;
                        ObjComm.WaitFor(itimedelay * 1000, null, true, 0, null);
                    }
                }
                   

            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                retVal = false;
            }

            // Runs on both paths, with the same session name that was started.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());

            return retVal;

        }

        public System.Windows.Forms.DialogResult CoolDownFOD(double cutOffCurrent)
        {
            System.Windows.Forms.DialogResult _iResult = System.Windows.Forms.DialogResult.Cancel;

            if(AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)



                ObjComm.objTester.CloseThermoMux();
if(!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            ObjComm.objTester.ConfigureThermoMux(true,new List<int>(){ 1, 2});

          // OK lets RunFOD continue with a lower load; Cancel makes RunFOD report the test as
          // aborted.
          _iResult  =  ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
             ModuleHelper.AppName, MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk);

          ObjComm.objTester.CloseThermoMux();

          return _iResult;
        }

        /// <summary>
        /// Validates only the first captured set; an exception, including an empty list, is logged
        /// and the method still returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool IsTestPass = false;
            try
            {

                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return IsTestPass;
        }

        /// <summary>
        /// Messages come from qIvalidationhelpers[0] while the phase data comes from the parameter;
        /// through the wrapper, both are the same object.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retVal = false;
            List<QIMsg> iMessages = qIvalidationhelpers[0].qIMsgs;

            // This detail result is added to itest on every path that does not throw.
            QITestResult vTest = new QITestResult("TD_10_2_3 : Verify FOD data packets", TestResultEnum.Detail);

            QIProtocolTimeParams qProtocolTimeParams = new QIProtocolTimeParams();
            if (iMessages.Count > 0)
            {
                // A null phase means no Negotiation phase was found, and the result becomes NA.
                QIPhaseControl qiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0);
                if (qiphase != null)
                {
                    // Only EndPowerTransfer packets inside the negotiation phase are checked.
                    List<QIMsg> mQImsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiphase.qIMsgs, MsgType.EndPowerTransfer);

                    if (mQImsgs.Count > 0)
                    {
                        foreach (QIMsg mQImsg in mQImsgs)
                        {
                            QIMsgElement mQIMsgElementFod = ObjComm.objhelper.GetQIdecodedElement(mQImsg.iMsgElements, MsgDecodedEnum.Code_Value);
                            // Code 0 expects the quality factor minus 10 percent, e.g. 50 gives
                            // 45. A missing field makes dvalue null, which never equals value, so
                            // the result is NA. Each matching packet updates the result and
                            // description again.
                            if (mQIMsgElementFod != null && mQIMsgElementFod.DecodedVal == 0)
                            {
                                QIMsgElement mQIMsgElementFodQF = ObjComm.objhelper.GetQIdecodedElement(mQImsg.iMsgElements, MsgDecodedEnum.Optional_Field__FODDetect_Quality_Factor);
                                double? dvalue = mQIMsgElementFodQF?.DecodedVal;
                                double value = qProtocolTimeParams.Quality_factor - qProtocolTimeParams.Quality_factor * 10 / 100;

                                if (dvalue != value)
                                    vTest.UpdateTestResult(TestResult.NA);
                                else
                                    vTest.UpdateTestResult(TestResult.PASS);
                                vTest.UpdateTestDesc("Tester set FOD/QF value to " + dvalue?.ToString("#0.##"));
                            }
                            else if (mQIMsgElementFod != null && mQIMsgElementFod.DecodedVal == 1)
                            {
                                QIMsgElement mQIMsgElementFodQF = ObjComm.objhelper.GetQIdecodedElement(mQImsg.iMsgElements, MsgDecodedEnum.Optional_Field__FODDetect_Quality_Factor);
                                double? dvalue = mQIMsgElementFodQF?.DecodedVal;
                                // Code 1 expects 2 percent above the quality factor, e.g. 50 gives
                                // 51; packets with any other code value change nothing.
                                double value = qProtocolTimeParams.Quality_factor + qProtocolTimeParams.Quality_factor * 2 / 100;

                                if (dvalue != value)
                                    vTest.UpdateTestResult(TestResult.NA);
                                else
                                    vTest.UpdateTestResult(TestResult.PASS);
                                vTest.UpdateTestDesc("Tester set FOD/RF value to " + dvalue?.ToString("#0.##"));

                            }
                        }
                    }
                    else
                    {
                        vTest.UpdateTestResult(TestResult.NA);
                        vTest.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");

                    }
                }
                else
                {
                    vTest.UpdateTestResult(TestResult.NA);
                    vTest.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(vTest);
            }
            else
            {
                // No captured messages at all gives NA without any phase lookup.
                vTest.UpdateTestResult(TestResult.NA);
                vTest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                itest.AddTest(vTest);
            }
            // Returns false on every path; the verdict is recorded in itest.
            return retVal;
        }
        #endregion
    }
}
