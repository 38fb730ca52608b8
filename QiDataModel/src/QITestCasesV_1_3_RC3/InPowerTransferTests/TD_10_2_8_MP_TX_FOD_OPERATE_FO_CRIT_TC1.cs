/*
 * Runs a wireless power test in which a foreign object is moved toward a transmitter coil while
 * its temperature is tracked, then grades the run and checks the FOD packets the tester sent.
 * ExecuteTestcase prompts for the thermomux probes and calls runTest, which can call itself again
 * to retry. After the run, ExecuteTestcase stores the captured messages in qIvalidationhelpers.
 * ValidateTest() renames the last signal capture. ValidateTest(helper, result) adds a subtest that
 * checks the Q-factor and resonance values carried in the FOD packets. The icount and RetryCount
 * fields persist across attempts, so calls must go through one instance in that order.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3_RC3.InPowerTransferTests
{
    public class TD_10_2_8_MP_TX_FOD_OPERATE_FO_CRIT_TC1 : QITestCases.iTestCase
    {
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject(false); all tester control and
        /// capture goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase
        {
            get
            {
                return this.testObj;
            }
            set
            {
                this.testObj = value;

            }
        }
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return this.m_ObjComm;
            }
            set
            {
                this.m_ObjComm = value;

            }
        }
        private TestCaseDetails testObj = null;
        public System.Collections.Generic.List<QIvalidationhelper> qIvalidationhelpers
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
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Nothing in this class changes it, so every wait call receives zero.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Counts runTest attempts; the test id combined with this value names each attempt's
        /// capture service, so starting, stopping and renaming must use the same current value.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Counts retries across recursive runTest calls and is never reset here, so the retry
        /// limit covers the whole instance.
        /// </summary>
        int RetryCount = 0;
        /// <summary>
        /// The validation list starts empty; the indexed ValidateTest overload relies on
        /// ExecuteTestcase having added an entry first.
        /// </summary>
        public TD_10_2_8_MP_TX_FOD_OPERATE_FO_CRIT_TC1()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Only the BPP and ExtendedBPP profiles run the measurement; any other profile is marked
        /// PASS with a not-applicable description. The method returns false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            if ((QIHelper._dutProfile == DutProfile.BPP) || (QIHelper._dutProfile == DutProfile.ExtendedBPP))
            {
                WebUIMessageReply askreply = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                
                // Even an unselected test still reaches Stop_Service below, using whatever icount
                // value is current.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    CoilType coiltype = CoilType.TPR_6;
                    ObjComm.objTester.ClearPrevTestCase();
                    // 60 is the temperature limit in °C: a maximum of 59.9 passes, while 60.0
                    // fails the strict less-than check in runTest.
                    runTest(testCase.TestResultObject, coiltype, 60);
                    // Records the messages captured by the latest attempt. The second ValidateTest
                    // overload reads this first entry.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_6));

                }
                ObjComm.Stop_Service(testCase.TestId + icount, null);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return retVal;
        }

        public bool ValidateTest()
        {
            bool retVal = false;
            try
            {
                // Uses the icount left by the last runTest attempt, so this must run after
                // ExecuteTestcase. Any exception is written to the debug log and swallowed, and
                // the method still returns false.
                m_ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_LEVEL_1, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Builds a fresh single-element expectation on each call. The expected status message
        /// becomes the text shown when communication with the BSUT has or has not been established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listStatMsgEle = new List<StatusMessageElement>();
            listStatMsgEle.Add(new StatusMessageElement(MsgType.MSG_TYPE_STATUS, false,
                                    1, MsgDecodedEnum.STATUS_MODE,
                                    null)
            {
                strReceivedExpData = "Tester established Communication with BSUT.",
                strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
            });

            StatusMessage TestStatusMsg =
                new StatusMessage(listStatMsgEle, 1);
            return TestStatusMsg;
        }

        /// <summary>
        /// Returns true only when the run is force-stopped for high temperature or when no
        /// thermomux data is available; every other outcome returns false and reports through
        /// qITestResult. A retry calls this method again, and the inner call's return value is not
        /// used.
        /// </summary>
        public bool runTest(QITestResult qITestResult, CoilType coiltype, int MaxTemp)
        {
            bool retVal = false;
            List<double> temparray = new List<double>();
            // Incremented before Start_Service, so each attempt, including retries, opens a
            // capture under a new name.
            icount = icount + 1;

            FWAppObj.FWHost.ShowMessage("Place the TPR#7 and RFO#4 on the Power Transmitter Product with the center of the RFO at 50 mm from the center of the TPR#7 coil and click Ok.", ModuleHelper.AppName);

            List<MeasurementChannels> activeChannels_SerialPorts = new List<MeasurementChannels>();
            activeChannels_SerialPorts.Add(MeasurementChannels.PT_COIL_1);
            activeChannels_SerialPorts.Add(MeasurementChannels.PT_COIL_2);
            activeChannels_SerialPorts.Add(MeasurementChannels.PT_COIL_3);
            activeChannels_SerialPorts.Add(MeasurementChannels.PT_COIL_4);
            activeChannels_SerialPorts.Add(MeasurementChannels.VIN);
            activeChannels_SerialPorts.Add(MeasurementChannels.IIN);

            // Capture covers the four PT coil channels plus input voltage and current.
            ObjComm.Start_Service(testCase.TestId + icount, activeChannels_SerialPorts, true, 495);

            // Both the temperature stream and temperature data must be enabled; otherwise the else
            // branch marks the result pending and asks for the setup to be checked.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable == true && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == true)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coiltype, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true,10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                // Turns on tracking of the maximum temperature so MaxTemperatureValue can be read
                // after the detach wait.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = false;
                QIHelper.isFODWithNoLoadRamp = true;
                ObjComm.StartTestCase_V_1_3(8, coiltype, SectionID.DD_SEC_ID_13, true, false, null, false, -1, false, 0, false, false, -1);
                // Sets paired offsets: the entries at the same index in the two lists go together
                // (335 with 0, 500 with -0.3, 750 with -0.3).
                ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 335, 500, 750 }, new List<double>() { 0, -0.3, -0.3 });
                // Waits up to five minutes for a stable power transfer phase. The false path below
                // inspects the FOD status exchange to explain why the wait failed.
                if (ObjComm.waitforvalidMsgsFOD_StablePT_Phase(10, ObjComm.QITimingParameters._5_MinutesDelay,
                iFWmsgCount, AddStatusMsgs(), false)==true)
                {
                    FWAppObj.FWHost.ShowMessage("Move RFO4 towards center at rate of 1mm/5sec to center until Power Transfer stops or RFO reaches center of the coil", ModuleHelper.AppName);
                    ModuleHelper.IsTestcasesavin = false;
                    // Waits up to ten minutes while the operator moves the object. Its result
                    // feeds the retry decision together with the group timing check.
                    bool isPropertyupdated = ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._10_MinutesDelay,
                    iFWmsgCount, AddStatusMsgs(), 600, MaxTemp);
                        // Groups the captured messages from attach to shutdown. A group with more
                        // than two messages sets the flag when its last start time is at least 600
                        // later than its first stop time.
                        List<List<QIMsg>> attach = ObjComm.objhelper.GetAttachToShutdownGroups(m_ObjComm.m_StrmSrv.QiMsgList);
                        bool isComplete120seconds = false;
                        // Read once per attempt, after the detach wait; tracking is switched off
                        // straight afterwards.
                        double MaximumTemperatureValue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                        temparray.Add(MaximumTemperatureValue);
                        FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                        foreach (var group in attach)
                        {
                            if (group.Count > 2)
                            {
                                if (group.Last().dStartTime - group.First().dStopTime >= 600)
                                    isComplete120seconds = true;

                            }
                        }
                    // This global flag is checked before anything else. It is cleared after use so
                    // that a later run does not inherit it.
                    if (ModuleHelper.fodReachedMaxTemp == true)
                        {
                            ObjComm.Stop_Service(testCase.TestId + icount, null);
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature ("+ temparray.Max() + "°C)");
                            return true;
                        }
                        else
                        {
                            // Retries only when the detach wait returned true and no group met the
                            // 600 gap. For example, at the third such attempt RetryCount becomes 3
                            // and the test is repeated; at the eleventh the result is FAIL.
                            if (isPropertyupdated == true && isComplete120seconds == false)
                            {
                                RetryCount++;
                                // The current capture is stopped before the recursive call, which
                                // opens a new one with the next icount.
                                ObjComm.Stop_Service(testCase.TestId + icount, null);
                                if (RetryCount <= 10)
                                { 
                                FWAppObj.FWHost.ShowMessage("Let X represent the position that is 1 mm further from the center of the TPR#7 coil than the position at which the Power Transmitter stopped the power transfer", ModuleHelper.AppName);
                                FWAppObj.FWHost.ShowMessage("Remove the TPR and RFO from the Power Transmitter Product, Reset to default position and fault conditions and click okay", ModuleHelper.AppName);
                                    runTest(qITestResult, coiltype, MaxTemp);
                                }
                                else
                                {
                                    qITestResult.UpdateTestDesc("Tester reached maximum retries.");
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    return retVal;
                                }
                            }
                            else
                            {
                                // Grades on the maximum from this attempt, while the forced-stop
                                // description above uses temparray, which holds only this
                                // attempt's value.
                                if (MaximumTemperatureValue < MaxTemp)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                }
                                qITestResult.UpdateTestDesc("FO's Max temperature is :" + MaximumTemperatureValue.ToString("##.###")
                                    + " °C, Spec Limit is [ <" + MaxTemp + " °C]");
                            }
                        }
                }
                else
                {
                    // Uses the first FODStatus message in the capture and the message right after
                    // it; a NAK reply gets its own description, and every case leaves the result
                    // pending.
                    var attach = m_ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.FODStatus);
                    if (attach != null)
                    {
                        var attach1 = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, attach);
                        if (attach1 != null && attach1.msgType == MsgType.NAK)
                        {
                            qITestResult.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                            qITestResult.UpdateTestDesc("Power Transmitter responded NAK for FOD status Message");
                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                            qITestResult.UpdateTestDesc("Power Transmitter unable to enter Power transfer phase with sequence of 10 CE -1,0,+1 values");
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                        qITestResult.UpdateTestDesc("Power Transmitter unable to enter Power transfer phase with sequence of 10 CE -1,0,+1 values");
                    }
                }
            }
            else
            {
                retVal = true;
                ObjComm.Stop_Service(testCase.TestId + icount, null);
                qITestResult.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            return retVal;
        }
        /// <summary>
        /// Reads messages from the first stored helper, but takes the phases from the helper passed
        /// in. An empty qIvalidationhelpers list makes the indexing throw. The subtest is always
        /// added to itest, and the method returns false.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool isValid = false;
            List<QIMsg> qIMsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult ts = new QITestResult("TD_10_2_8 : Verify FOD data packets",1);
            QIProtocolTimeParams Parms = new QIProtocolTimeParams();
            if(qIMsgs.Count>0)
            {
                // Both reference values come from the helper for TPR_6, whatever coil was used
                // during the run.
                double minQFactor = ObjComm.objhelper.updateCoilQFactor(CoilType.TPR_6);
                double minRF_Factor = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.TPR_6);
                QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);
                if (NegotiationPhase != null)
                {
                    List<QIMsg> ExpectedMSgs = new List<QIMsg>();
                    // Takes the last FOD status packet in the negotiation phase for each flag
                    // value, 0 and 1, so at most two packets are checked.
                    var getmsgFOD0 = ObjComm.objhelper.GetExpectedLastQIMessage(NegotiationPhase.qIMsgs, MsgType.FODStatus,
                                    MsgDecodedEnum.PACKET_INC_DEC_FLAG, 0);
                    var getmsgFOD1 = ObjComm.objhelper.GetExpectedLastQIMessage(NegotiationPhase.qIMsgs, MsgType.FODStatus,
                                    MsgDecodedEnum.PACKET_INC_DEC_FLAG, 1);

                    if (getmsgFOD0 != null)
                        ExpectedMSgs.Add(getmsgFOD0);

                    if (getmsgFOD1 != null)
                        ExpectedMSgs.Add(getmsgFOD1);

                    if (ExpectedMSgs.Count > 0)
                    {
                        // Each packet updates the same subtest ts in turn, so when both are
                        // present, the RF packet's result and description follow the QF packet's.
                        foreach (QIMsg msg in ExpectedMSgs)
                        {
                            var ms_ele = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.PACKET_INC_DEC_FLAG);
                            if (ms_ele?.DecodedVal == 0)
                            {
                                // The expected QF value is the minimum lowered by 10% and then
                                // converted by nearestNumberToDouble. For example, a minimum of 50
                                // gives 45 before conversion. If the conversion gives 45, values
                                // from 44 to 46 inclusive pass.
                                var actualValue = ObjComm.objhelper.nearestNumberToDouble(minQFactor - ((minQFactor * 10) / 100));
                                var attchedmsgelement=ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.Q_FACTOR);
                                // If the Q_FACTOR element is missing, both lifted comparisons are
                                // false, so this branch records PASS and the description ends with
                                // empty text.
                                if (attchedmsgelement?.DecodedVal < actualValue - 1 || attchedmsgelement?.DecodedVal > actualValue + 1)
                                    ts.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                else
                                    ts.UpdateTestResult(TestResult.PASS);
                                ts.UpdateTestDesc("Tester set FOD/QF value to " + attchedmsgelement?.DecodedVal.ToString("#0.##"));
                            }
                            else if(ms_ele?.DecodedVal == 1)
                            {
                                // The expected RF value is the minimum raised by 2% and then
                                // converted by nearestNumberToDouble. For example, a minimum of
                                // 100 gives 102 before conversion. If the conversion gives 102,
                                // values from 101 to 103 inclusive pass.
                                var actualValue = ObjComm.objhelper.nearestNumberToDouble(minRF_Factor+ ((minRF_Factor*2) / 100));
                                var attchedmsgelement = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.Q_FACTOR);
                                if (attchedmsgelement?.DecodedVal < actualValue - 1 || attchedmsgelement?.DecodedVal > actualValue + 1)
                                    ts.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                                else
                                    ts.UpdateTestResult(TestResult.PASS);
                                ts.UpdateTestDesc("Tester set FOD/RF value to " + attchedmsgelement?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        ts.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                        ts.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    ts.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                    ts.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The subtest is added whether or not a negotiation phase was found.
                itest.AddTest(ts); }
            else
            {
                ts.UpdateTestResult(TestResult.TEST_RESULT_PENDING);
                ts.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(ts);
            }
            return isValid;
        }
    }
}
