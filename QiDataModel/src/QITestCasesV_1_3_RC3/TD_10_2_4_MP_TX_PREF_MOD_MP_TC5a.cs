/*
 * Runs an over-temperature check of a base station with a foreign object on its coil. After
 * operator prompts, RunFOD calls RunFODtestCase repeatedly; each call sets the tester load,
 * streams measurements, records the peak thermomux temperature and works out how long the
 * transmitter stayed in power transfer and at what load it ended it. Between runs, RunFOD pauses
 * in CoolDownFOD and lowers the maximum load to 50 mA below each cut-off. It stops when the
 * cut-off, or the reduced load, falls below 400 mA, or when a run lasts outside 0 to 550 s, and
 * then grades the highest recorded peak. ExecuteTestcase stores the captured messages, which
 * ValidateTest then checks for FOD status packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using QiDataModel.QITestCases;
using TeldeVio;
using TelroTra;


namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Test_CaseID                     :               STP-7-44
    /// Test_Approach                   :               Automatic
    /// Test_Objective                  :               Verify transmitter assertion 08 GENERAL ERROR – MAXIMUM TEMPERATURE REACHED by increasing the temperature until Th.
    ///                                                 Verify that the transmitter does not exceed 60°C after returning to Power Mode after the overtemperature event.
    /// Test_Procedure_Expectation      :               1. Configure ThermoMux
    ///                                                 2. Configure RFO#2 to fly in-between TPR#MP3 and Base station
    ///                                                 3. Start Qi Tester to increase the temperature by applying higher load
    ///                                                 4. Ensure that the BSUT continue to ASSERT 08 GENERAL ERROR – MAXIMUM TEMPERATURE REACHED
    ///                                                 3. Expected Results:  The maximum transmitter temperature should have to be no higher than 60°C ± 5°C in 550 seconds after the BSUT returns to Power Mode.
    /// </summary>

    public class TD_10_2_4_MP_TX_PREF_MOD_MP_TC5a : iTestCase
    {

        /// <summary>
        /// The caller must assign this before calling ExecuteTestcase or ValidateTest, because both
        /// dereference it and nothing here sets testObj.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;

        /// <summary>
        /// ExecuteTestcase adds one helper holding the captured messages, and ValidateTest reads
        /// only the first entry, so ExecuteTestcase must have added one first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Each RunFODtestCase call increments this and appends it to TestId, so each run starts
        /// and stops its streaming service under its own name; for example, the second run uses
        /// TestId followed by 2.
        /// </summary>
        private int icount = 0;
        private int iFWmsgCount = 0;
        /// <summary>
        /// Holds the peak temperature of each run and is never cleared, so RunFOD grades the
        /// highest peak of all runs made by this instance, not only the last one.
        /// </summary>
        private List<double> itempvalues = new List<double>();

        public TD_10_2_4_MP_TX_PREF_MOD_MP_TC5a()
        {
            iFWmsgCount = 0;
            // The comm config object is fetched once here and reused by every run and by
            // CoolDownFOD.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public Boolean ExecuteTestcase()
        {
            Boolean ibret = false;
            iFWmsgCount = 0;

            // The flag stays on for the whole run and is turned off at the end; CoolDownFOD checks
            // it to decide whether to close the thermomux.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            
            System.Windows.Forms.DialogResult idlgret = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                                                                    ModuleHelper.AppName,
                                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                                    System.Windows.Forms.MessageBoxIcon.Information);
            // When the test case is not selected, only the probe prompt is shown, and no
            // measurement or validation helper is produced.
            if (testCase.TestResultObject.m_IsSelected)
            {
                idlgret = FWAppObj.FWHost.ShowMessage("Please place RFO#2 in between TPR#MP3 and Base Station then click Ok.", ModuleHelper.AppName,
                                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                                    System.Windows.Forms.MessageBoxIcon.Information);
                if (idlgret == System.Windows.Forms.DialogResult.OK)
                {
                    // The flag is cleared before the loop because RunFOD stops retrying when it is
                    // set during a run.
                    ModuleHelper.IsSkip_testCase = false;
                    // The first run uses a 1000 mA maximum load and a 60 °C limit; RunFOD lowers
                    // the load itself between runs.
                    RunFOD(1000, testCase.TestResultObject, 60);

                    // Captured messages are stored only on this path, and ValidateTest depends on
                    // them through qIvalidationhelpers[0].
                    qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.NONE));
                }
            }
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return ibret;
        }

        public Boolean RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            Boolean isret = false;
            try
            {
                // Each pass is one full run at the current load. The loop ends by return once a
                // result is written, or by break after a skip or a failed temperature capture.
                while (true)
                {

                    double TestDuration = 0;
                    double detachCurrent = 0;
                    // A false result means no temperature stream was available, and the test fails
                    // with a setup message.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {
                        // A stop request fails the case even when the run produced data.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        // A skip ends the loop without grading and leaves the result unchanged.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }

                        // A duration outside 0 to 550 s skips the load-reduction logic and is
                        // graded at once in the else branch; this includes 0, which occurs when no
                        // resume assertion was found.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            System.Windows.Forms.DialogResult idlgret = System.Windows.Forms.DialogResult.None;
                            // Only a cut-off above 400 mA asks the operator to let the FOD cool
                            // before another run. A cut-off of exactly 400 skips the pause but
                            // still takes the reduction branch below, giving 350 and a grade.
                            if (detachCurrent > 400)
                                idlgret = CoolDownFOD(detachCurrent);
                            else
                                idlgret = System.Windows.Forms.DialogResult.OK;


                            if (idlgret == System.Windows.Forms.DialogResult.OK)
                            {
                                // A cut-off below 400 mA is graded now, including the -1 that
                                // RunFODtestCase sets when power transfer ended in operating mode.
                                if (detachCurrent < 400)
                                {
                                    // The list is not empty here, because RunFODtestCase adds a
                                    // peak before it can return true.
                                    double itemp = itempvalues.Max();
                                    if (itemp < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }

                                    return isret;
                                }
                                else
                                {
                                    // The next run uses a maximum load 50 mA below the cut-off. A
                                    // cut-off at 620 mA gives 570 mA and another pass; a cut-off
                                    // at 430 mA gives 380 mA, which is below 400 and ends the test
                                    // with a grade.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA < 400)
                                    {
                                        double itemp = itempvalues.Max();
                                        if (itemp < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }

                                        return isret;
                                    }
                                }
                            }
                            else
                            {
                                // Cancel in the cool-down prompt ends the test as failed, without
                                // grading temperature.
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("Test aborted !");

                                return isret;
                            }
                        }
                        else
                        {
                            double itemp = itempvalues.Max();
                            // This branch compares against a fixed 60 rather than maxtemp; with
                            // the 60 that ExecuteTestcase passes, both give the same limit.
                            if (itemp < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                           
                            return isret;
                        }

                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged, and the method then returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return isret;
        }

        /// <summary>
        /// Performs one measured run at the given maximum load. The out values report how long the
        /// transmitter stayed between the resume and config assertion events, and the load at which
        /// it ended power transfer. It returns false only when no temperature stream is available.
        /// </summary>
        public Boolean RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            Boolean bret = false;
            TestDuration = 0;
            detachCurrent = 0;

            icount += 1;
            List<MeasurementChannels> lstmc = new List<MeasurementChannels>() { MeasurementChannels.Chan_1_mA_EloadDeviceVout_VDC
                                                                        ,MeasurementChannels.Chan_2_mA_EloadDeviceVout_VDC
                                                                        ,MeasurementChannels.HIGH_RES_ADC_INPUT_CH11
                                                                        ,MeasurementChannels.HIGH_RES_ADC_INPUT_CH12
                                                                        ,MeasurementChannels.EloadLoadRegulation
                                                                        ,MeasurementChannels.QiModelChamberTempInC};


            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            m_ObjComm.Start_Service(testCase.TestId + icount.ToString(), lstmc, true, 495);

            //check if temperature is available
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                bret = true;

                // The coil must be off the base station while the tester is reconfigured; the
                // operator puts it back, with the FOD, only after the test case has started.
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                m_ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                m_ObjComm.objTester.CoilSelection(CoilType.WPC_PRMC);
                System.Threading.Thread.Sleep(20);

                m_ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                m_ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                m_ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);

                // This maximum load is the value RunFOD lowers between runs; the minimum load
                // stays at 50.
                m_ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                m_ObjComm.objTester.ConfigureMinimumLoad(50, 1);

                // Max temperature tracking is on only from the test start to the end of the
                // message wait, and the peak is read right after tracking is turned off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                m_ObjComm.StartTestCase_V_1_3(1, CoilType.WPC_PRMC, SectionID.RESTR_BPP5_AND_EPP_EXT_POWER, false, true, null, false, -1);
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                // iFWmsgCount is passed here unchanged from the 0 set by the constructor and
                // ExecuteTestcase.
                m_ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double itemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(itemp);
                // Find returns the first match, so when there are several config or resume events,
                // only the earliest of each is used.
                AssersionMsg AssertionExitmsg = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.evnt_config);
                AssersionMsg AssertionEntermsg = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.evnt_resume);
                if ((AssertionExitmsg != null) && (AssertionEntermsg != null))
                {
                    // The duration runs from the stop of the resume assertion to the start of the
                    // config assertion.
                    TestDuration = (AssertionExitmsg.dStartTime - AssertionEntermsg.dStopTime);

                    // Scans backward from the message just before the config assertion for the
                    // nearest end power transfer and takes its load as the cut-off. Index 0 is
                    // never examined, and if no match is found the cut-off stays 0.
                    for (int iCount = (AssertionExitmsg.iMsgInd - 1); iCount > 0; iCount--)
                    {
                        if (m_ObjComm.m_StrmSrv.FWAserMsgList[iCount].msgType == MsgType.EndPowerTransfer)
                        {
                            detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[iCount].EloadValue;
                            break;
                        }
                    }

                }
                else
                {
                    // Without a config assertion, the cut-off defaults to the requested load, so
                    // RunFOD reduces from it unless the scan below finds an end power transfer.
                    detachCurrent = dmaxcurrent_mA;
                    if (AssertionEntermsg != null)
                    {

                        // Here the duration runs from the start of the resume assertion to the
                        // stop time of the last captured message.
                        TestDuration = m_ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - AssertionEntermsg.dStartTime;
                        bool bOperMode = false;
                        // Uses the latest end power transfer in the list. If it occurred in
                        // operating mode, both the cut-off and the local load become -1.
                        for (int iCount = (m_ObjComm.m_StrmSrv.FWAserMsgList.Count - 1); iCount > 0; iCount--)
                        {
                            if (m_ObjComm.m_StrmSrv.FWAserMsgList[iCount].msgType == MsgType.EndPowerTransfer)
                            {
                                detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[iCount].EloadValue;

                                if (m_ObjComm.m_StrmSrv.FWAserMsgList[iCount].eloadMode == EloadMode.OPERATING_MODE)
                                    bOperMode = true;
                                else
                                    bOperMode = false;

                                break;
                            }

                        }
                        // A cut-off of -1 makes RunFOD grade without a cool-down, and a load of -1
                        // enables the wait below.
                        if (bOperMode)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }

                    }
                }

                // With the loads RunFOD passes (1000 at first, then 400 or more), this wait runs
                // only in the operating-mode case. It pads the run out to 550 s: for example, a
                // duration of 130.7 gives 550 - 130 = 420 and WaitFor(420000).
                if (dmaxcurrent_mA < 400)
                {
                    if (dmaxcurrent_mA < 400 & bret)
                    {
                        if (TestDuration < 550)
                        {
                            int iWait = (550 - (int)TestDuration);
                            m_ObjComm.WaitFor(iWait * 1000);
                        }
                    }
                }
            }
            else
            {
                // Without a temperature stream, the run reports the requested load as the cut-off
                // and returns false, which RunFOD treats as a setup failure.
                detachCurrent = dmaxcurrent_mA;
                bret = false;
            }
            // On both branches, the service is stopped under the same name it was started with.
            m_ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return bret;
        }

        /// <summary>
        /// Pauses between runs so the FOD can return to ambient temperature. OK lets RunFOD retry
        /// at a lower load, and Cancel aborts the test as failed.
        /// </summary>
        public System.Windows.Forms.DialogResult CoolDownFOD(double cutOffCurrent)
        {
            System.Windows.Forms.DialogResult dret = System.Windows.Forms.DialogResult.Cancel;
            // The first check closes the thermomux while temperature data is enabled; the second
            // configures channels 1 and 2 only when it is disabled. During ExecuteTestcase the
            // flag is true, so only the close happens.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                m_ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                m_ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1, 2 });

            dret = m_ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " +
                                                                 "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                                                                   ModuleHelper.AppName,
                                                                  System.Windows.Forms.MessageBoxButtons.OKCancel,
                                                                    System.Windows.Forms.MessageBoxIcon.Information);
            // The thermomux is closed again after the prompt, whatever the operator chose.
            m_ObjComm.objTester.CloseThermoMux();
            return dret;
        }

        /// <summary>
        /// Validates the messages that ExecuteTestcase stored; if the list is empty, the indexing
        /// throws, and the exception is only logged.
        /// </summary>
        public Boolean ValidateTest()
        {
            Boolean ibret = false;
            try
            {
                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return ibret;
        }

        /// <summary>
        /// Adds one sub-result to itest that checks the FOD status packets sent during the
        /// negotiation phase.
        /// </summary>
        public Boolean ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            Boolean ibret = false;

            // Messages come from the first stored helper, while the phase data comes from the
            // qIvalidationhelper parameter.
            List<QIMsg> iMsgs = qIvalidationhelpers[0].qIMsgs;

            // we need to check the requested packets are coming or not
            QITestResult itestbuff = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            // Supplies the Quality_factor that the FOD values are compared with.
            QIProtocolTimeParams iprotocntrl = new QIProtocolTimeParams();
            if (iMsgs.Count > 0)
            {
                QIPhaseControl iExpectedphaseCntrl = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.NEGOTIATION_PHASE, 0, 0);
                if (iExpectedphaseCntrl != null)
                {
                    List<QIMsg> imsgs = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(iExpectedphaseCntrl.qIMsgs, MsgType.FODStatus);
                    if (imsgs.Count > 0)
                    {
                        // Each packet updates the same sub-result again. Packets whose
                        // ExpectedTableEnable is missing, or is neither 0 nor 1, leave it
                        // unchanged.
                        foreach (QIMsg iObjMsg in imsgs)
                        {
                            QIMsgElement iexpeTableEnable = m_ObjComm.objhelper.GetQIdecodedElement(iObjMsg.iMsgElements, MsgDecodedEnum.ExpectedTableEnable);
                            // ExpectedTableEnable 0 expects QFW1st at Quality_factor minus 10 %,
                            // and 1 expects it at plus 2 %; with a Quality_factor of 50, these are
                            // 45 and 51. A missing QFW1st element makes the comparison false and
                            // fails the check.
                            if (iexpeTableEnable != null && iexpeTableEnable.DecodedVal == 0)
                            {
                                QIMsgElement iFodParam = m_ObjComm.objhelper.GetQIdecodedElement(iObjMsg.iMsgElements, MsgDecodedEnum.QFW1st);
                                if (iFodParam?.DecodedVal == (iprotocntrl.Quality_factor - (iprotocntrl.Quality_factor * 10 / 100)))
                                    itestbuff.UpdateTestResult(TestResult.PASS);
                                else
                                    itestbuff.UpdateTestResult(TestResult.FAIL);

                                itestbuff.UpdateTestDesc("Tester set FOD/QF value to " + (iFodParam != null ? iFodParam.DecodedVal.ToString("#0.##") : "N/A"));

                            }
                            else if (iexpeTableEnable != null && iexpeTableEnable.DecodedVal == 1)
                            {
                                QIMsgElement iFodParam = m_ObjComm.objhelper.GetQIdecodedElement(iObjMsg.iMsgElements, MsgDecodedEnum.QFW1st);
                                if (iFodParam?.DecodedVal == (iprotocntrl.Quality_factor + (iprotocntrl.Quality_factor * 2 / 100)))
                                    itestbuff.UpdateTestResult(TestResult.PASS);
                                else
                                    itestbuff.UpdateTestResult(TestResult.FAIL);

                                itestbuff.UpdateTestDesc("Tester set FOD/RF value to " + (iFodParam != null ? iFodParam.DecodedVal.ToString("#0.##") : "N/A"));
                            }
                        }

                    }
                    else
                    {
                        itestbuff.UpdateTestResult(TestResult.FAIL);
                        itestbuff.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");

                    }

                }
                else
                {
                    itestbuff.UpdateTestResult(TestResult.FAIL);
                    itestbuff.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The sub-result is attached to itest on every path, whether it passed or failed.
                itest.AddTest(itestbuff);
            }
            else
            {
                itestbuff.UpdateTestResult(TestResult.FAIL);
                itestbuff.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(itestbuff);
            }

            return ibret;
        }
    }
}
