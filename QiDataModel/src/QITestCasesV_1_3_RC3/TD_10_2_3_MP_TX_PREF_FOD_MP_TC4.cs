/*
 * Runs a foreign-object temperature test against a base station under test. ExecuteTestcase
 * prompts the operator and then calls RUN_Load repeatedly until it reports a finished outcome.
 * Each run starts a capture, configures the tester coil and load, waits for messages against a
 * temperature limit, and records a PASS, FAIL, WARNING or SKIPPED result. Between retries the load
 * drops by 50 after the operator confirms cooldown. The two-argument ValidateTest later checks the
 * Minimum_Q_Factor field of captured TRPT packets against values derived from the coil's Q factor
 * and resonance frequency. MaxLoad and icount persist across runs and shape every capture name and
 * load setting.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// This test case is designed for Checking the operation of the FOD.
    /// </summary>

    #region TD_10_2_3_MP_TX_PREF_FOD_MP_TC4 Class
    public class TD_10_2_3_MP_TX_PREF_FOD_MP_TC4:iTestCase
    {
        #region Class Members
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        private int MaxLoad = 1000;
        /// <summary>
        /// Incremented once per RUN_Load and appended to TestId to name that run's capture. For
        /// example, TestId "X" on the third run gives "X3". ValidateTest() relies on the same name
        /// to rename the last capture.
        /// </summary>
        int icount=0;
        #endregion

        #region getset

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion
        #region TD_10_2_3_MP_TX_PREF_FOD_MP_TC4 Constructors
        /// <summary>
        /// This is the Constructor of TD_10_2_3_MP_TX_PREF_FOD_MP_TC4.
        /// </summary>
        public TD_10_2_3_MP_TX_PREF_FOD_MP_TC4()
            : base()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

         }
        #endregion
        #region Run_TestCase
        public bool ExecuteTestcase()
        {
            bool r = false;
            // Only the Base_Sta profile runs the test. Any other profile is marked PASS with a
            // not-applicable description and no capture.
            if (QIHelper._dutProfile == DutProfile.Base_Sta)
            {
                // RUN_Load checks this flag together with TemperatureDataEnabled and records a
                // WARNING without loading if either is false, so the flag must be set before the
                // loop. It is cleared again after the loop.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                //Provides MessageBox for Current Test Case
                DialogResult res = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                // The prompts and runs happen only when this test case is selected. Otherwise
                // nothing is captured and qIvalidationhelpers stays empty.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    var rs = FWAppObj.FWHost.ShowMessage("Please place RFO#1 off center in between TPR#7 and Base Station and click Ok.", string.Empty, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    if (rs.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // Loops until RUN_Load returns true. RUN_Load returns false only when the
                        // wait succeeded, MaxLoad is still at least 400 and the operator pressed
                        // OK, after which MaxLoad is already 50 lower. Starting from 1000, runs at
                        // 1000 down to 400 can retry, so a run at 350 ends the loop: at most 14
                        // runs.
                        while (true)
                        {
                            if (RUN_Load(this.testCase.TestResultObject, CoilType.RFOFMTB, 60))
                            {
                                break;
                            }
                        }
                        // Stored only after the loop, so the helper holds the messages returned by
                        // Getupdatedmsgs once all runs are done. The two-argument ValidateTest
                        // reads entry 0 of this list.
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MFIOP76x76));
                    }
                }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
			}
            else
			{
				this.testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
				 this.testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
			}
              
            return r;

        }
        #endregion

        #region RUN Load
        /// <summary>
        /// Performs one load run and reports whether the test is finished. True means a result was
        /// recorded or the run was stopped; false means retry with the reduced MaxLoad. The coil
        /// and result come from the caller, and maxtemp is the pass limit in °C.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            Boolean blnbsut = false;

            //Add command for Tester to Load mode and Start logging.
            icount++;
            List<MeasurementChannels> channels = new List<MeasurementChannels>
                    {
                        MeasurementChannels.IinBefLDO,
                        MeasurementChannels.IinAfterLDO,
                        MeasurementChannels.IoutA,
                        MeasurementChannels.IoutB,
                        MeasurementChannels.IoutRx,
                        MeasurementChannels.Ambient_Temperature
                    };
            // The capture name built here must match the name passed to every Stop_Service call
            // below, so each return path stops the same capture.
            m_ObjComm.Start_Service(this.testCase.TestId+icount.ToString(),channels, true, 495);
            // check for temperature stream is enabled or not..based on that start the load mode.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable == true && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == true)
            {
                // Clears the previous test case, then selects the RFOFMTB coil and applies its
                // reference Q factor and resonance settings before the test case starts.
                m_ObjComm.objTester.ClearPrevTestCase();
                m_ObjComm.objTester.CoilSelection(CoilType.RFOFMTB, true);
                m_ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                m_ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                QIHelper.IsFODTestEnabled = false;
                // Enabled only around the wait. MaxTemperatureValue is read straight after the
                // wait and the flag is switched off, so the value belongs to this run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                 m_ObjComm.StartTestCase_V_1_3(3, CoilType.RFOFMTB,
                                     SectionID.Coil_Selection, true, false, null, false, -1, false, 0, false, false);
                // Converts MaxLoad into the argument: at 1000 it gives 5000, at 950 it gives
                // 5000/950*1000 = 5263.15…, truncated to 5263 by the int cast.
                m_ObjComm.objTester.FullLoadResistance(true, (int)((5000.0 / MaxLoad) * 1000.0));
                // Waits for the ControlError status message from AddStatusMsgs, bounded by the
                // 10-minute timing parameter, with maxtemp as the temperature limit. The result
                // decides which branch below records the outcome.
                bool brun = m_ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, m_ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), maxtemp,600);
                double MaxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Holds a single reading, so the Max() calls below return MaxTemp itself.
                List<double> listMaxtemp = new List<double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                listMaxtemp.Add(MaxTemp);
               QITestResult t = new QITestResult("FOD Temperature check");
                //This is to protect Passing DTG because of Run_or Skip
                ModuleHelper.IsTestcasesavin = false;
                // These ModuleHelper flags are shared static state. Each is cleared before
                // returning so that a later run starts with it false.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    m_ObjComm.Stop_Service(this.testCase.TestId + icount.ToString(), null, false);
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue + "°C)", -1);
                    return true;
                }
				if(ModuleHelper.DigitalPingMaxRetry)
				{
					ModuleHelper.DigitalPingMaxRetry = false;
					m_ObjComm.Stop_Service(this.testCase.TestId + icount.ToString(), null, false);
                    // Running out of digital ping retries ends the test as PASS on the parent
                    // result, with no temperature sub-result.
                    qITestResult.TestResult = TestResult.PASS;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                    return true;
				}
                // Instances abort after 400mA of load.
                if (brun)
                {
                    // Once the load has been lowered below 400, a successful wait ends the test
                    // with a temperature verdict instead of another retry.
                    if (MaxLoad < 400)
                    {
                        m_ObjComm.Stop_Service(this.testCase.TestId + icount.ToString(), null, false);
                        double d = listMaxtemp.Max();
                        // Inclusive limit. With maxtemp 60, a reading of 59.5 passes and 60.2
                        // fails. The "##.###" format prints 59.5 as "59.5".
                        if (d <= maxtemp)
                        {
                            t.UpdateTestResult(TestResult.PASS);
                            t.UpdateTestDesc("FO reached Max temperature of :" + (d).ToString("##.###")
                                    + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        else
                        {
                            t.UpdateTestResult(TestResult.FAIL);
                            t.UpdateTestDesc("FO reached Max temperature of :" + (d).ToString("##.###")
                                    + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        qITestResult.AddTest(t);
                        blnbsut = true;
                        return blnbsut;
                    }
                    m_ObjComm.Stop_Service(this.testCase.TestId + icount.ToString(), null, false);
                    DialogResult res = DialogResult.None;
                    // Stops the capture first, then asks the operator to let the FOD cool at the
                    // load just used before the next, lower-load run.
                    res = CoolDownFOD(MaxLoad);
                    // On OK the method falls through to return false, so ExecuteTestcase calls it
                    // again. Cancel records a SKIPPED sub-result and ends the test.
                    if (res == DialogResult.OK) MaxLoad -= 50;
                    else
                    {
                        t.UpdateTestResult(TestResult.SKIPPED);
                        t.UpdateTestDesc("Test aborted !", -1);
                        qITestResult.AddTest(t);
                        blnbsut = true;
                        return blnbsut;
                    }

                }
                else
                {

                    
                    m_ObjComm.Stop_Service(this.testCase.TestId + icount.ToString(), null, false);
                    // The wait did not succeed. A control error during power transfer, or a NAK
                    // answering a TRPT packet, counts as evidence that power transfer took place,
                    // so the temperature is judged.
                    List<QIMsg> lstMsg1 = m_ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.ControlError && x.phaseType == Phase_Type.Power_Transfer_Phase);
                    QIMsg temppingmsg = m_ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.TRPT);
                    bool TRPNACK = false;
                    if (temppingmsg != null)
                    {
                        // The reply is taken as the message immediately following the first TRPT
                        // in the stream's message list.
                        QIMsg TRPTResponse = m_ObjComm.objhelper.GetImmediateQImsg(m_ObjComm.m_StrmSrv.QiMsgList, temppingmsg, false, MsgDecodedEnum.Message_Type_Signal);
                        if (TRPTResponse != null && TRPTResponse.msgType == MsgType.NAK) TRPNACK = true;
                    }
                    // Both operands are already computed, so the non-short-circuit | gives the
                    // same result as ||.
                    if (lstMsg1.Count > 0 | TRPNACK)
                    {
                        double a1 = listMaxtemp.Max();
                        if (a1 <= maxtemp)
                        {
                            t.UpdateTestResult(TestResult.PASS);
                            t.UpdateTestDesc("FO reached Max temperature of :" + (a1).ToString("##.###")
                                    + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        else
                        {
                            t.UpdateTestResult(TestResult.FAIL);
                            t.UpdateTestDesc("FO reached Max temperature of :" + (a1).ToString("##.###")
                                    + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                    }
                    else
                    {
                        // With neither signal present, the run is recorded as a failure to enter
                        // power transfer. It is a WARNING if the stream logged a Skip status,
                        // otherwise PASS.
                        var val = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.Skip.ToString());
                        if (val != null) t.UpdateTestResult(TestResult.WARNING);
                        else t.UpdateTestResult(TestResult.PASS);
                        t.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase", -1);
                    }
                    

                    // add to test List of Reults & Abort Test Recording.
                    qITestResult.AddTest(t);
                    blnbsut = true;
                    return blnbsut;
                }
            }
            else
            {
                // Reached when temperature streaming or thermomux data is unavailable. The capture
                // is stopped and the parent result gets a WARNING asking to verify the setup.
                blnbsut = true;
                m_ObjComm.Stop_Service(this.testCase.TestId + icount.ToString(), null, false);
                qITestResult.UpdateTestResult(TestResult.WARNING);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
            }
            return blnbsut;
        }
        #endregion

        #region CoolDown Method
        /// <summary>
        /// Returns the operator's answer, OK or Cancel, to the cooldown prompt. If the temperature
        /// data is not enabled, the thermomux is configured first so cooling can be observed.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult resp = DialogResult.Cancel;

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                m_ObjComm.objTester.ConfigureThermoMux(true);
             // cutOffCurrent is formatted with "#0.###", so 950 shows as "950 mA".
             resp = m_ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + (cutOffCurrent).ToString("#0.###") + " mA \n" +
                "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case"+Environment.NewLine,
                    ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);

            return resp;
        }
        #endregion

        #region Add StatusMessages
        /// <summary>
        /// Builds the expectation for the wait in RUN_Load: one ControlError element with texts for
        /// when it has or has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stmsg = new List<StatusMessageElement>();

            StatusMessageElement Statusmsg = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Message_Type_Signal);
            Statusmsg.strReceivedExpData = "Tester established Communication with BSUT.";
            Statusmsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stmsg.Add(Statusmsg);

            return new StatusMessage(stmsg, 1);
        }
        
        #endregion

        #region Validate Test
        public bool ValidateTest()
        {
            bool blnvalid = false;
            try
            {
                // Renames the last capture from TestId plus icount to TestId alone. Any exception
                // is only written to the debug log, and the method still returns false.
                m_ObjComm.ChangeLastSignalCapturename(this.testCase.TestId + icount.ToString(), this.testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.QiCmnLib, this.testCase.TestId + " -> ValidateTest()" + ex);
            }
            return blnvalid;
        }
        #endregion

        #region Validate TestXJ
        /// <summary>
        /// Checks the FOD packets from the capture. The message count comes from
        /// qIvalidationhelpers[0], while the phase data comes from the qIvalidationhelper argument.
        /// The list must hold at least one entry, which ExecuteTestcase adds only after a confirmed
        /// run; otherwise indexing throws.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool blnvalid = false;
            List<QIMsg> lstbsutmsgs1 = qIvalidationhelpers[0].qIMsgs;
            QITestResult _TestResult_RejSubmsgs1step1 = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            QIProtocolTimeParams iqiProtocolTimeParams = new QIProtocolTimeParams();
            if (lstbsutmsgs1.Count > 0)
            {
                // Reads the coil's current Q factor and resonance frequency, which serve as the
                // bases for the expected values below.
                double dCurrentqfactor = m_ObjComm.objhelper.updateCoilQFactor(CoilType.RFOFMTB);
                double dnewResonancefreq = m_ObjComm.objhelper.updateCoilResonenseFreq(CoilType.RFOFMTB);

                // Finds the negotiation phase keyed on FODStatus. Without it the sub-result is a
                // WARNING saying negotiation was not entered.
                QIPhaseControl negPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.FODStatus);
                if (negPhase != null)
                {
                    List<QIMsg> lstqimsg1 = new List<QIMsg>();
                    // Collects up to two TRPT packets by Optimization_Mode, requested with 0 and
                    // 1. Only packets that were found are checked.
                    QIMsg qinegqimsg1 = m_ObjComm.objhelper.GetExpectedLastQIMessage(negPhase.qIMsgs, MsgType.TRPT, MsgDecodedEnum.Optimization_Mode, 0);
                    QIMsg qinegqimsg2 = m_ObjComm.objhelper.GetExpectedLastQIMessage(negPhase.qIMsgs, MsgType.TRPT, MsgDecodedEnum.Optimization_Mode, 1);
                    if (qinegqimsg1 != null) lstqimsg1.Add(qinegqimsg1);if (qinegqimsg2 != null) lstqimsg1.Add(qinegqimsg2);
                    if (lstqimsg1.Count > 0)
                    {
                        foreach (QIMsg qimsg in lstqimsg1)
                        {
                            QIMsgElement decodedMsgele = m_ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.Optimization_Mode);
                            if (decodedMsgele != null && decodedMsgele.DecodedVal == 0)
                            {
                                // Expected value is 90% of the Q factor, rounded by
                                // nearestNumberToDouble. For example, Q 50 gives 45, and decoded
                                // values 44 to 46 pass while anything outside gives a WARNING.
                                int ExpectedValue = m_ObjComm.objhelper.nearestNumberToDouble(dCurrentqfactor - (dCurrentqfactor * 10 / 100));
                                QIMsgElement Minqmsgele = m_ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.Minimum_Q_Factor);
                                // If the Minimum_Q_Factor element is missing, both lifted
                                // comparisons are false, so PASS is set and the description ends
                                // with empty text.
                                if (Minqmsgele?.DecodedVal < (ExpectedValue - 1) || Minqmsgele?.DecodedVal > (ExpectedValue + 1))
                                    _TestResult_RejSubmsgs1step1.UpdateTestResult(TestResult.WARNING);
                                else
                                    _TestResult_RejSubmsgs1step1.UpdateTestResult(TestResult.PASS);
                                _TestResult_RejSubmsgs1step1.UpdateTestDesc("Tester set FOD/QF value to " + Minqmsgele?.DecodedVal.ToString("#0.##"));
                            }
                            else if (decodedMsgele != null && decodedMsgele.DecodedVal == 1)
                            {
                                // Expected value is the resonance frequency plus 2%. For example,
                                // 100 gives 102, accepted from 101 to 103, still read from the
                                // Minimum_Q_Factor field.
                                int expectedvalue = m_ObjComm.objhelper.nearestNumberToDouble(dnewResonancefreq + (dnewResonancefreq * 2) / 100);
                                QIMsgElement Minqmsgele = m_ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.Minimum_Q_Factor);
                                if (Minqmsgele?.DecodedVal < (expectedvalue - 1) || Minqmsgele?.DecodedVal > (expectedvalue + 1))
                                    _TestResult_RejSubmsgs1step1.UpdateTestResult(TestResult.WARNING);
                                else
                                    _TestResult_RejSubmsgs1step1.UpdateTestResult(TestResult.PASS);
                                _TestResult_RejSubmsgs1step1.UpdateTestDesc("Tester set FOD/RF value to " + Minqmsgele?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        _TestResult_RejSubmsgs1step1.UpdateTestResult(TestResult.WARNING);
                        _TestResult_RejSubmsgs1step1.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    _TestResult_RejSubmsgs1step1.UpdateTestResult(TestResult.WARNING);
                    _TestResult_RejSubmsgs1step1.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The single sub-result collects every update from the packets checked above
                // before being attached to itest.
                itest.AddTest(_TestResult_RejSubmsgs1step1);
            }
            else
            {
                _TestResult_RejSubmsgs1step1.UpdateTestResult(TestResult.WARNING);
                _TestResult_RejSubmsgs1step1.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(_TestResult_RejSubmsgs1step1);
            }
            return blnvalid;
        }
        #endregion
    }
    #endregion
}
