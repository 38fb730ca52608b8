/*
 * Runs a foreign-object heating test. The operator places a reference object between the receiver
 * coil and the station under test. The tester then loads the transmitter while watching the
 * temperature channel until power transfer ends, lowering MaxLoad by 50 each time the transmitter
 * cuts power at a high load. ExecuteTestcase calls RUN_Load in a loop until it returns true. Each
 * call starts a streaming service named from TestId and icount, configures and starts the tester,
 * waits, and records a temperature or status verdict. Captured messages are kept in
 * qIvalidationhelpers for the two-argument ValidateTest, and the parameterless ValidateTest
 * renames the last capture.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_4_MP_TX_PREF_FOD_MP_TC5a : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Starting load value, replaced in ExecuteTestcase before the first run and lowered by 50
        /// after each cut-off the operator accepts; the cool-down prompt shows it as mA.
        /// </summary>
        private double MaxLoad = 1250;
        /// <summary>
        /// Raised on every RUN_Load call so each attempt gets its own service name (TestId plus
        /// count); Stop_Service and ValidateTest rebuild that name from the current value.
        /// </summary>
        private int icount = 0;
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
        /// Must be assigned before ExecuteTestcase, which reads TestResultObject from it without a
        /// null check.
        /// </summary>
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
        public TD_10_2_4_MP_TX_PREF_FOD_MP_TC5a()
        {
            // The communication object is fetched once here, and every tester call in this class
            // goes through it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);            
            _qivalidation = new List<QIvalidationhelper>();
            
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
        /// <summary>
        /// Reports through TestResultObject and returns false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            if (QIHelper._dutProfile == AppFrameWork.DutProfile.Base_Power_Profile)
            {
                // RUN_Load requires this flag, and without it every run ends INCOMPLETE; streaming
                // is turned off again after the selected-case block, including when the case is
                // not selected.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                DialogResult re1 = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                if (testCase.TestResultObject.m_IsSelected)
                {
                    
                        WebUIMessageReply ds = FWAppObj.FWHost.ShowMessage("Please place RFO#2 in between TPR#MP3 and Base Station and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                        if(ds.ResponseButton== ResponseButton.OK)
                    {
                        
                        // Example: a PotentialPowerValue of 15 gives 15 * 1000 / 12000 * 1000 =
                        // 1250.
                        MaxLoad = (QIHelper.PotentialPowerValue * 1000d / 12000d * 1000d);


                        ModuleHelper.IsSkip_testCase = false;

                        // Only an accepted cool-down makes RUN_Load return false, and then the
                        // next pass runs at the lowered MaxLoad. Example: 1250, 1200, ... 400,
                        // 350, and the run at 350 ends the loop.
                        do
                        {
                            if (RUN_Load(testCase.TestResultObject, CoilType.RX_C, 60))
                            {
                                break;
                            }

                        }
                        while (true);
                        // Turns off the SRQ configuration that each RUN_Load call switches on.
                        ObjComm.objTester.ConfigSRQMP(false, (byte)QIHelper.PotentialPowerValue);
                        ObjComm.objTester.ConfigSRQGP(false, (byte)QIHelper.PotentialPowerValue);
                        // Added after every loop outcome, including failures; the two-argument
                        // ValidateTest reads element 0 of this list.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_A1));
                    }
                    
                }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }

            return bRetVal;
        }
        /// <summary>
        /// Returns true when a verdict is final and false only after the operator accepts a
        /// cool-down, which tells the caller to retry at a lower load.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool bRetVal = false;
            icount++;
            List<MeasurementChannels> lms = new List<MeasurementChannels>() { MeasurementChannels.VRECT,MeasurementChannels.IRECT,MeasurementChannels.TX_VBuck,MeasurementChannels.TX_IBuck, MeasurementChannels.Free_Space_Magnetic_flux_photodiode_AMUX, MeasurementChannels.Free_space_acoustic_amux };
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), lms, true, 495);
            // Both temperature flags are needed, otherwise the run ends as INCOMPLETE and returns
            // true, which stops the retry loop.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)

            {


                // Clears the previous run, then selects the RX_C coil and its reference Q and
                // resonance settings before the test case starts.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.RX_C, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                QIHelper.IsFODTestEnabled = false;
                // Max-temperature tracking stays on through the wait, then the maximum is read and
                // tracking is turned off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                ObjComm.objTester.SetPotentialPower((byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQMP(true, (byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQGP(true, (byte)QIHelper.PotentialPowerValue);
                ObjComm.StartTestCase_V_1_3(0x04, CoilType.RX_C, SectionID.MP_3_13);

                ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 335, 500, 750 }, new List<double>() { 0, -0.3, -0.3 });
                // Example: 12000 / 1250 * 1000 = 9600, and for 350 the value 34285.7 is cut to
                // 34285 by the int cast.
                ObjComm.objTester.FullLoadResistance(true, (int)((12000 / MaxLoad) * 1000));
                bool flag = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(),600,maxtemp);
                double rtfm = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Holds a single reading, so Max() below just returns it.
                List<double> values = new List<double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                values.Add(rtfm);
                QITestResult qITest = new QITestResult("FOD Temperature check");
                ModuleHelper.IsTestcasesavin = false;

                // The flag is cleared before returning so later runs start clean; this verdict
                // goes on the parent result, not on the sub-result.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", (FWAppObj.FWHost.RTDataManager.MaxTemperatureValue)), -1);
                    return true;
                }
                // Like the over-temperature case, the flag is reset and the parent result gets NA.
                if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.TestResult = TestResult.NA;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                    return true;
                }
                if (flag)
                {

                    // Below 400 is the last step, and the reading is judged against maxtemp, where
                    // a value equal to maxtemp still gives NA.
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());

                        double val1 = values.Max();
                        if (val1 <= maxtemp)
                        {
                            qITest.UpdateTestResult(TestResult.NA);
                            qITest.UpdateTestDesc("FO reached Max temperature of :" + val1.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                        else
                        {
                            qITest.UpdateTestResult(TestResult.FAIL);
                            qITest.UpdateTestDesc("FO reached Max temperature of :" + val1.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                        qITestResult.AddTest(qITest);
                        bRetVal = true;
                        return bRetVal;
                    }
                    else
                    {
                        // At 400 or above the service stops and the operator waits for cool-down.
                        // OK lowers MaxLoad and falls through to return false, and Cancel records
                        // ABORT.
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        DialogResult res = DialogResult.None;
                        res = CoolDownFOD(MaxLoad);
                        if (res == DialogResult.OK)
                            MaxLoad -= 50;
                        else
                        {
                            qITest.UpdateTestResult(TestResult.ABORT);
                            qITest.UpdateTestDesc("Test aborted !");
                            qITestResult.AddTest(qITest);
                            bRetVal = true;
                            return bRetVal;
                        }
                    }
                }

                else
                {

                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    // When the wait did not succeed, an end-power-transfer in the negotiation
                    // phase, or the check below, still counts as the transmitter ending power, and
                    // then the temperature is judged.
                    List<QIMsg> qI = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.EndPowerTransfer && x.phaseType == Phase_Type.Negotiation_Phase);
                    // Only the first ASKING_PROPR is used, and the message right after it is
                    // compared with a fixed type code.
                    QIMsg qIMsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.ASKING_PROPR);
                    bool isEPTValid = false;
                    if (qIMsg != null)
                    {
                        var epti = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, qIMsg, false, MsgDecodedEnum.EPT_Code);
                        if (epti?.msgType == (MsgType)0xFFE8) isEPTValid = true;
                    }
                    if (qI.Count > 0 | isEPTValid)
                    {
                        double val1 = values.Max();
                        if (val1 <= maxtemp)
                        {
                            qITest.UpdateTestResult(TestResult.NA);
                            qITest.UpdateTestDesc("FO reached Max temperature of :" + val1.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                        }
                        else
                        {
                            qITest.UpdateTestResult(TestResult.FAIL);
                            qITest.UpdateTestDesc("FO reached Max temperature of :" + val1.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                    }
                    else
                    {
                        // If the status list holds a FAIL entry the result is INCOMPLETE,
                        // otherwise NA, and both cases get the same description.
                        var list = ObjComm.m_StrmSrv.FWAserMsgList.Find(x =>x.MsgDesc == TestStatus.FAIL.ToString());
                        if (list != null)
                            qITest.UpdateTestResult(TestResult.INCOMPLETE);
                        else
                            qITest.UpdateTestResult(TestResult.NA);
                        qITest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }
                    qITestResult.AddTest(qITest);
                    bRetVal = true;
                    return bRetVal;
                }

            }
            else
            {
                // Returning true here ends the retry loop when no temperature data is available.
                bRetVal = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns the operator's OK or Cancel choice, and RUN_Load treats anything other than OK
        /// as an abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult retval = DialogResult.Cancel;
            // Turns the thermomux on while the operator waits, if temperature data is not already
            // flowing.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            retval = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            return retval;
        }
        /// <summary>
        /// Builds a single expected element, an end-power-transfer with its EPT code, plus the
        /// operator texts shown when it is or is not received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement ele2 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.EPT_Code);
            ele2.strReceivedExpData = "Tester established Communication with BSUT.";
            ele2.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(ele2);
            return new StatusMessage(statusMessageElements, 1);
        }
        /// <summary>
        /// Always returns false; only the capture rename is done.
        /// </summary>
        public bool ValidateTest()
        {
            bool flag = false;

            try
            {
                // Renames the capture of the latest attempt (TestId plus the current icount) to
                // the plain TestId; a failure is only logged.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.DEBUG_MODE, testCase.TestId + " -> ValidateTest()" + e);
            }
            return flag;
        }
        /// <summary>
        /// Returns false on every path and adds one sub-result to itest.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool bRetVal = false;
            // The message count comes from the first stored helper, while the phase lookup below
            // uses the passed-in helper.
            List<QIMsg> lqx = qIvalidationhelpers[0].qIMsgs;
            QITestResult testResult = new QITestResult("TD_10_2_4 : Verify FOD data packets", 1);
            QIProtocolTimeParams tm = new QIProtocolTimeParams();
            if (lqx.Count > 0)
            {

                double qFac = ObjComm.objhelper.updateCoilQFactor(CoilType.RX_C);
                double resonanceFreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.RX_C);
                // Finds the voltage-drop phase holding a FOD status message, and a null result is
                // reported as a negotiation failure.
                QIPhaseControl FOD_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Voltage_Drop, 0, 0, MsgType.FODStatus);
                if (FOD_phase != null)
                {
                    List<QIMsg> lqst = new List<QIMsg>();
                    // Takes the last ASKING_PROPR for requested parameter 0 and for parameter 1,
                    // and keeps only those found.
                    QIMsg qD0 = ObjComm.objhelper.GetExpectedLastQIMessage(FOD_phase.qIMsgs, MsgType.ASKING_PROPR, MsgDecodedEnum.Requested_reference_parameter, 0);
                    QIMsg qD1 = ObjComm.objhelper.GetExpectedLastQIMessage(FOD_phase.qIMsgs, MsgType.ASKING_PROPR, MsgDecodedEnum.Requested_reference_parameter, 1);
                    if (qD0 != null)
                        lqst.Add(qD0);
                    if (qD1 != null)
                        lqst.Add(qD1);
                    if (lqst.Count > 0)
                    {
                        foreach (QIMsg qmsg in lqst)
                        {
                            QIMsgElement qcom = ObjComm.objhelper.GetQIdecodedElement(qmsg.iMsgElements, MsgDecodedEnum.Requested_reference_parameter);
                            // A requested parameter of 1 checks a resonance frequency, and 0
                            // checks a Q factor; any other value leaves the result unchanged.
                            if (qcom?.DecodedVal == (double)1)
                            {
                                // Target is resonance plus 2 percent, rounded by
                                // nearestNumberToDouble; for example 100 gives 102, and a reported
                                // value from 101 to 103 gives NA.
                                int targetFrequencyLow = ObjComm.objhelper.nearestNumberToDouble(resonanceFreq + ((resonanceFreq * 2) / 100));
                                QIMsgElement frequencyvarr = ObjComm.objhelper.GetQIdecodedElement(qmsg.iMsgElements, MsgDecodedEnum.Reference_Qi_value);
                                // A missing element makes both comparisons false and counts as
                                // within range. The description line below then shows no value.
                                if (frequencyvarr?.DecodedVal < targetFrequencyLow - 1 || frequencyvarr?.DecodedVal > targetFrequencyLow + 1)
                                    testResult.UpdateTestResult(TestResult.INCOMPLETE);
                                else
                                    testResult.UpdateTestResult(TestResult.NA);
                                testResult.UpdateTestDesc("Tester set FOD/RF value to " + frequencyvarr?.DecodedVal.ToString("#0.##"));

                            }
                            else if (qcom?.DecodedVal == (double)0)
                            {
                                // Target is Q minus 10 percent; for example 50 gives 45, so values
                                // from 44 to 46 give NA and others INCOMPLETE.
                                int targetFactorLow = ObjComm.objhelper.nearestNumberToDouble(qFac - ((qFac * 10 / 100)));
                                QIMsgElement factorvarr = ObjComm.objhelper.GetQIdecodedElement(qmsg.iMsgElements, MsgDecodedEnum.Reference_Qi_value);
                                if (factorvarr?.DecodedVal < targetFactorLow - 1 || factorvarr?.DecodedVal > targetFactorLow + 1)
                                    testResult.UpdateTestResult(TestResult.INCOMPLETE);
                                else
                                    testResult.UpdateTestResult(TestResult.NA);
                                testResult.UpdateTestDesc("Tester set FOD/QF value to " + factorvarr?.DecodedVal.ToString("#0.##"));

                            }

                        }


                    }

                    else
                    {
                        // Neither reference-parameter request was found in the FOD phase.
                        testResult.UpdateTestResult(TestResult.INCOMPLETE);
                        testResult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }

                }
                else
                {
                    testResult.UpdateTestResult(TestResult.INCOMPLETE);
                    testResult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(testResult);
            }
            else
            {
                // No messages were captured in the first stored helper.
                testResult.UpdateTestResult(TestResult.INCOMPLETE);
                testResult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(testResult);
            }
            return bRetVal;
        }
       
    }
}
