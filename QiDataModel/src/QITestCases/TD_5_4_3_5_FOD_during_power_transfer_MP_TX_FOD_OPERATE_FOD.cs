/*
 * Runs a foreign-object-detection sequence during power transfer for devices on the MP profile.
 * ExecuteTestcase starts the tester service on six measurement channels. If temperature data is
 * enabled, it runs up to eight selected sub-steps; each one sets the received-power offset and
 * reference Q-factor, starts a test mode with a step number and coil type, prompts the operator
 * and waits for messages. Any other profile is marked NA. The support functions apply the same
 * settings for a given coil type. Two of them also run a transfer, read the assertion messages
 * that arrived since the last read, and judge peak temperature.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using TelroTra;
using AppFrameWork;


namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_5_FOD_during_power_transfer_MP_TX_FOD_OPERATE_FOD : iTestCase
    {
        /// <summary>
        /// Test mode codes passed to StartTestCase: sub-steps one to four use 31, while sub-steps
        /// five to eight and both measuring support functions use 33.
        /// </summary>
        private const int FOD_QFACTOR_TEST_MODE = 31;
        private const int FOD_POWER_TEST_MODE = 33;

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Index into ObjComm.m_StrmSrv.FWAserMsgList marking how many assertion messages have
        /// already been read. Run_5_4_3_5_CRIT and Run_5_4_3_5_REACT share it, so each call sees
        /// only messages added after the previous call.
        /// </summary>
        int iFWmsgCount = 0;
        #region iTestCase Members
        /// <summary>
        /// Must be set before ExecuteTestcase, which reads TestId and TestList from it.
        /// </summary>
        public TestCaseDetails testCase
        {
            set
            {
                testObj = value;
            }
            get
            {
                return testObj;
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
       
        #endregion

        public TD_5_4_3_5_FOD_during_power_transfer_MP_TX_FOD_OPERATE_FOD()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Always returns false. For the MP profile it only drives the tester and the operator
        /// prompts. The only result this method writes itself is the NA result for other profiles.
        /// </summary>
        public Boolean ExecuteTestcase()
        {
            Boolean BResult = false;
            // Four measurement channels plus the two RTDS channels, handed to Start_Service.
            List<MeasurementChannels> enlstChannels = new List<MeasurementChannels>()
            {MeasurementChannels.CH1, MeasurementChannels.CH2, MeasurementChannels.CH3, MeasurementChannels.CH4,MeasurementChannels.CH_RTDS_1,MeasurementChannels.CH_RTDS_2};
            // Only MP_DUT devices run the sequence; no service is started in the else branch.
            if (QIHelper._dutProfile == DutProfile.MP_DUT)
            {
                // The service starts before the list-count and temperature checks. Stop_Service at
                // the end runs even when neither check passes and no sub-step executes.
                ObjComm.Start_Service(testCase.TestId, enlstChannels, true, 495);
                // Never changes, so sub-step k reads its selection flag from TestList[k].
                int itestObject = 0;
                // The sub-steps read list entries zero to seven, so the list needs eight entries.
                if (testCase.TestResultObject.TestList.Count >= 8)
                {
                    // With temperature data disabled, no sub-step runs and the service is just
                    // started and stopped.
                    if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                    {
                        // The reply is not read; the prompt only asks for the thermomux probes to
                        // be connected before any sub-step.
                        WebUIMessageReply wiMessagereply = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);

                        #region TestCase1

                        if (testCase.TestResultObject.TestList[itestObject].m_IsSelected)
                        {
                            // ModuleHelper.IsSkip_testCase is a static flag, so each selected
                            // sub-step clears it before starting. A value left by an earlier step
                            // or test would otherwise remain set.
                            ModuleHelper.IsSkip_testCase = false;
                            // The tester is configured before StartTestCase so the settings are in
                            // place when the run begins. This step uses LoadOnlyTX with offset
                            // 335, reference Q-factor 10 and step number 5.
                            ObjComm.objTester.ConfigureRectifiedVolt(5000);
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                            ObjComm.StartTestCase(FOD_QFACTOR_TEST_MODE, 5, CoilType.LoadOnlyTX, false, false);
                            FWAppObj.FWHost.ShowMessage("place the coil FOpos = Offsetmax to know the critical positon at whcih DUT enters Power transfer phase then click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            FWAppObj.FWHost.ShowMessage("Move FOD#4 towards center at rate of 1mm/5sec unitl Power Transfer stops or FOpos = Offsetmin", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            // Waits for messages with the ten-minute limit from
                            // QITimingParameters; all eight sub-steps use the same wait.
                            ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        }

                        #endregion
                        #region TestCase2

                        // Same as sub-step one but on the LoadOnlyTX_MP coil, with the offset
                        // chosen from the power level.
                        if (testCase.TestResultObject.TestList[itestObject + 1].m_IsSelected)
                        {
                            ModuleHelper.IsSkip_testCase = false;
                            // The cast truncates potentialPower: 7.8 becomes 7 and gets 470, while
                            // 12.3 becomes 12 and gets 705. Values such as 10.6 (which becomes 10)
                            // or 5 and below match neither test, so no offset call is made in this
                            // step.
                            if ((int)ModuleHelper.potentialPower < 10 && (int)ModuleHelper.potentialPower > 5)
                                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 470);
                            if ((int)ModuleHelper.potentialPower > 10)
                                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 705);
                            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                            ObjComm.StartTestCase(FOD_QFACTOR_TEST_MODE, 5, CoilType.LoadOnlyTX_MP, false, false);
                            FWAppObj.FWHost.ShowMessage("place the coil FOpos = Offsetmax to know the critical positon at whcih DUT enters Power transfer phase then click Ok.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            FWAppObj.FWHost.ShowMessage("Move FOD#4 towards center at rate of 1mm/5sec unitl Power Transfer stops or FOpos = Offsetmin", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        }

                        #endregion
                        #region TestCase3

                        // Pairs with sub-step four. Here the Q-factor is set before the offset,
                        // and step number 6 is passed to the tester.
                        if (testCase.TestResultObject.TestList[itestObject + 2].m_IsSelected)
                        {
                            ModuleHelper.IsSkip_testCase = false;
                            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                            // In sub-steps one to four, StartTestCase runs before the positioning
                            // prompts, so the tester is already running while the operator moves
                            // the object.
                            ObjComm.StartTestCase(FOD_QFACTOR_TEST_MODE, 6, CoilType.LoadOnlyTX, false, false);
                            FWAppObj.FWHost.ShowMessage("Posiiton TPR along with FOD#3 (FOpos = Offsetmax) ,let DUT enter into Power transfer phase ", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            FWAppObj.FWHost.ShowMessage("Move the FOD#3 to center when output load current is maximum and measure temperature after 2 minutes", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        }

                        #endregion
                        #region TestCase4

                        if (testCase.TestResultObject.TestList[itestObject + 3].m_IsSelected)
                        {
                            ModuleHelper.IsSkip_testCase = false;
                            if ((int)ModuleHelper.potentialPower < 10 && (int)ModuleHelper.potentialPower > 5)
                                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 470);
                            if ((int)ModuleHelper.potentialPower > 10)
                                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 705);
                            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                            ObjComm.StartTestCase(FOD_QFACTOR_TEST_MODE, 6, CoilType.LoadOnlyTX_MP, false, false);
                            FWAppObj.FWHost.ShowMessage("Posiiton TPR along with FOD#3 (FOpos = Offsetmax) ,let DUT enter into Power transfer phase ", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            FWAppObj.FWHost.ShowMessage("Move the FOD#3 to center when output load current is maximum and measure temperature after 2 minutes", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        }

                        #endregion
                        #region TestCase5

                        // Sub-steps five to eight switch to the power test mode. Here the Q-factor
                        // flag is false and the offset flag is true.
                        if (testCase.TestResultObject.TestList[itestObject + 4].m_IsSelected)
                        {
                            ModuleHelper.IsSkip_testCase = false;
                            ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 15);
                            // The prompt comes before StartTestCase, so the operator positions the
                            // receiver before the run starts; sub-step seven uses the opposite
                            // order.
                            FWAppObj.FWHost.ShowMessage("Posiiton TPR along with FOD let DUT enter into Power transfer phase ", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            ObjComm.StartTestCase(FOD_POWER_TEST_MODE, 5, CoilType.LoadOnlyTX, false, false);

                            ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        }

                        #endregion
                        #region TestCase6

                        if (testCase.TestResultObject.TestList[itestObject + 5].m_IsSelected)
                        {
                            ModuleHelper.IsSkip_testCase = false;
                            // Uses the same truncated power ranges as sub-step two, but with
                            // offset values 30 and 45 and the flag set to true. A level of exactly
                            // 10, or 5 and below, leaves the offset unset here.
                            if ((int)ModuleHelper.potentialPower < 10 && (int)ModuleHelper.potentialPower > 5)
                                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 30);
                            if ((int)ModuleHelper.potentialPower > 10)
                                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 45);
                            ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                            FWAppObj.FWHost.ShowMessage("Posiiton TPR along with FOD ,let DUT enter into Power transfer phase ", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            ObjComm.StartTestCase(FOD_POWER_TEST_MODE, 6, CoilType.LoadOnlyTX_MP, false, false);


                            ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        }

                        #endregion
                        #region TestCase7

                        // Configured like sub-step five but started with step number 7, and the
                        // prompt is shown after the run has started.
                        if (testCase.TestResultObject.TestList[itestObject + 6].m_IsSelected)
                        {
                            ModuleHelper.IsSkip_testCase = false;
                            ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                            ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 15);

                            ObjComm.StartTestCase(FOD_POWER_TEST_MODE, 7, CoilType.LoadOnlyTX, false, false);
                            FWAppObj.FWHost.ShowMessage("Posiiton TPR along with FOD, let DUT enter into Power transfer phase ", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);


                            ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        }

                        #endregion
                        #region TestCase8

                        // MP-coil counterpart of sub-step seven, with step number 8 and the prompt
                        // before the start.
                        if (testCase.TestResultObject.TestList[itestObject + 7].m_IsSelected)
                        {
                            ModuleHelper.IsSkip_testCase = false;
                            if ((int)ModuleHelper.potentialPower < 10 && (int)ModuleHelper.potentialPower > 5)
                                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 30);
                            if ((int)ModuleHelper.potentialPower > 10)
                                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 45);
                            ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                            FWAppObj.FWHost.ShowMessage("Posiiton TPR along with FOD ,let DUT enter into Power transfer phase ", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            ObjComm.StartTestCase(FOD_POWER_TEST_MODE, 8, CoilType.LoadOnlyTX_MP, false, false);


                            ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        }

                        #endregion
                    }
                }
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                // The NA result and its description are written to the test's own result object
                // rather than to a sub-step entry.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            return BResult;
        }

        public Boolean ValidateTest()
        {
            Boolean BResult = false;
            try
            {
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_4_3_5_FOD_during_power_transfer_MP_TX_FOD_OPERATE_FOD" + "-> ValidateTest()" + Ex);
            }
            return BResult;
        }
        
        #region Support functions
        /// <summary>
        /// Runs one critical-position pass on the given coil. It configures the offset and the
        /// Q-factor, triggers the STARTPTC interaction on the ExtA11 coil, starts test mode 33 step
        /// 5 and waits. It then judges the gap between the PTC_ENDED and POWER_TRANSFERSTOP
        /// messages and the peak temperature, and always returns false.
        /// </summary>
        public Boolean Run_5_4_3_5_CRIT(QiDataModel.QITestResult qITestResult, CoilType coiltype)
        {
            bool blResult = false;
            // Offset mapping: LoadOnlyTX gets 335. LoadOnlyTX_MP gets 705 when the truncated power
            // is 3 or more, and 470 otherwise; for example 2.9 becomes 2 and gets 470. Any other
            // coil type leaves the offset unset here.
            if (coiltype == CoilType.LoadOnlyTX)
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
            if (coiltype == CoilType.LoadOnlyTX_MP)
            {
                if ((int)ModuleHelper.potentialPower >= 3)
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 705);
                else
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 470);
            }
            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            ObjComm.Pol_UserInteractions(TestAction.STARTPTC, CoilType.ExtA11, true);
            // Peak temperature tracking is switched on before the run and off after the wait, so
            // the maximum is read for this pass only.
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            FWAppObj.FWHost.ShowMessage("place the coil FOpos = Offsetmax to know the critical positon at whcih DUT enters Power transfer phase then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
            ObjComm.StartTestCase(FOD_POWER_TEST_MODE, 5, coiltype, true, true);
            FWAppObj.FWHost.ShowMessage("Move FOD towards center at rate of 1mm/5sec unitl Power Transfer stops or FOpos = Offsetmin", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
            // Uses a wait argument of 700; Run_5_4_3_5_REACT passes 300.
            ObjComm.waitforvalidMsgsFOD(10, 700, 0);
            // Takes only the messages appended since the last read and then advances the index.
            // For example, with 40 messages already read and 52 now present, it takes GetRange(40,
            // 12) and sets the index to 52.
            List<AssersionMsg> lstassersionMsgEvents = ObjComm.m_StrmSrv.FWAserMsgList.GetRange(iFWmsgCount, ObjComm.m_StrmSrv.FWAserMsgList.Count - iFWmsgCount);
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            double Tmax= FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            // Find returns the first matching message, or null if none matches.
            AssersionMsg assMsgV1p3 = lstassersionMsgEvents.Find(x => x.testStatus == TestStatus.POWER_TRANSFERSTOP);
            AssersionMsg assMsgV1p2 = lstassersionMsgEvents.Find(x => x.testStatus == TestStatus.PTC_ENDED);
            // Both messages are needed. If either is missing, no sub-result is added to
            // qITestResult.
            if (assMsgV1p3 != null && assMsgV1p2!=null)
            {
                // The gap is measured from the end of PTC_ENDED to the start of
                // POWER_TRANSFERSTOP. For example, a stop time of 100 and a start time of 550 give
                // 450, which takes the repeat branch.
                double duration = assMsgV1p3.dStartTime - assMsgV1p2.dStopTime;
                // A short gap prompts the operator to adjust the offset and calls this method
                // again with the same arguments. Each repeat reconfigures the tester and reads
                // only messages newer than the advanced index. Repeats continue until the gap
                // reaches 600 or a message is missing, and the nested call's return value is
                // ignored.
                if (duration < 600)
                {
                    FWAppObj.FWHost.ShowMessage("Set Offset to a value that is 1mm larger than position at which PTC stopped,Move back FOD to Offsetmax", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                    Run_5_4_3_5_CRIT(qITestResult, coiltype);
                }
                else
                {
                    
                        // The test is strictly below 60, so 59.9 passes and 60.0 fails. The
                        // temperature is written into the description either way.
                        if (Tmax < 60)
                        {
                            qITestResult.UpdateTestDesc("Maximum Temperature recorded is " + Tmax.ToString()+" C", -1);
                            qITestResult.UpdateTestResult(TestResult.PASS);
                            qITestResult.AddTest(qITestResult);
                        }
                        else
                        {
                            qITestResult.UpdateTestDesc("Maximum Temperature exceeds 60C ,recorded Tmax is " + Tmax.ToString() + " C", -1);
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.AddTest(qITestResult);
                        }
                    }
                
            }
            return blResult;
        }
        /// <summary>
        /// Runs a reaction pass with the same offset mapping as Run_5_4_3_5_CRIT but without a
        /// Q-factor call. It shows a single prompt before starting step 6, and it does not repeat.
        /// </summary>
        public Boolean Run_5_4_3_5_REACT(QiDataModel.QITestResult qITestResult, CoilType coilType)
        {
            bool blResult = false;
            if (coilType == CoilType.LoadOnlyTX)
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
            if (coilType == CoilType.LoadOnlyTX_MP)
            {
                if ((int)ModuleHelper.potentialPower >= 3)
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 705);
                else
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 470);
            }
            ObjComm.Pol_UserInteractions(TestAction.STARTPTC, CoilType.ExtA11, true);
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            FWAppObj.FWHost.ShowMessage("Place the coil FOpos = Offsetmax to know the critical positon at whcih DUT enters Power transfer phase, Once it is stabilized move the FOD to center.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
            ObjComm.StartTestCase(FOD_POWER_TEST_MODE, 6, coilType, true, true);
            // Waits with argument 300, shorter than the critical pass.
            ObjComm.waitforvalidMsgsFOD(10, 300, 0);
            List<AssersionMsg> lstassersionMsgEvents = ObjComm.m_StrmSrv.FWAserMsgList.GetRange(iFWmsgCount, ObjComm.m_StrmSrv.FWAserMsgList.Count - iFWmsgCount);
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            double Tmax = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            AssersionMsg assMsgV1p3 = lstassersionMsgEvents.Find(x => x.testStatus == TestStatus.POWER_TRANSFERSTOP);
            AssersionMsg assMsgV1p2 = lstassersionMsgEvents.Find(x => x.testStatus == TestStatus.PTC_ENDED);
            // Both branches of this check apply the same 80 threshold, so the result depends only
            // on the peak temperature. For example, 79.9 passes and 80.0 fails, whether or not the
            // two messages were found.
            if (assMsgV1p3 != null && assMsgV1p2 != null)
            {
               
                    if (Tmax < 80)
                    {
                        qITestResult.UpdateTestDesc("Maximum Temperature recorded is " + Tmax.ToString() + " C", -1);
                        qITestResult.UpdateTestResult(TestResult.PASS);
                        qITestResult.AddTest(qITestResult);
                    }
                    else
                    {
                        qITestResult.UpdateTestDesc("Maximum Temperature exceeds 60C ,recorded Tmax is " + Tmax.ToString() + " C", -1);
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.AddTest(qITestResult);
                    }
                
            }
            else
            {
                if (Tmax < 80)
                {
                    qITestResult.UpdateTestDesc("Maximum Temperature recorded is " + Tmax.ToString() + " C", -1);
                    qITestResult.UpdateTestResult(TestResult.PASS);
                    qITestResult.AddTest(qITestResult);
                }
                else
                {
                    qITestResult.UpdateTestDesc("Maximum Temperature exceeds 60C ,recorded Tmax is " + Tmax.ToString() + " C", -1);
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.AddTest(qITestResult);
                }
  
            }  
            return blResult;
        }
            /// <summary>
            /// Only configures the tester, with no run. For LoadOnlyTX the offset flag is true with
            /// 15; for LoadOnlyTX_MP it is 30 when the truncated power is 3 or more, and 45
            /// otherwise. The Q-factor flag is false.
            /// </summary>
            public Boolean Run_5_4_3_5_RESPSUP(QiDataModel.QITestResult qITestResult, CoilType coilType)
            {
            bool blResult = false;
            if (coilType == CoilType.LoadOnlyTX)
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 15);
            if (coilType == CoilType.LoadOnlyTX_MP)
            {
                if ((int)ModuleHelper.potentialPower >= 3)
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 30);
                else
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 45);
            }
            ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
            return blResult;
        }
        /// <summary>
        /// Only configures the tester. It uses the same offset mapping as Run_5_4_3_5_CRIT, but
        /// with the Q-factor flag false.
        /// </summary>
        public Boolean Run_5_4_3_5_ENDPOW(QiDataModel.QITestResult qITestResult, CoilType coilType) 
            
        {
            bool blResult = false;
            if (coilType == CoilType.LoadOnlyTX)
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
            if (coilType == CoilType.LoadOnlyTX_MP)
            {
                if ((int)ModuleHelper.potentialPower >= 3)
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 705);
                else
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 470);
            }
            ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
            return blResult;
        }
        #endregion

    }
}
