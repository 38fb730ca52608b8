/*
 * Runs a foreign-object heating test in power transfer, only for 15W and 5W profiles; every other
 * profile is marked NA. ExecuteTestcase calls runTest. That method streams thermomux and power
 * channels, brings the transmitter into power transfer on a TPR#MP3 coil, and guides the operator
 * to move the reference object toward the coil center. From the peak temperature and the
 * attach-to-shutdown messages it gives PASS, NA, FAIL, or runs itself again. Each attempt uses a
 * separate capture named by the test id plus icount, and ValidateTest renames the last capture
 * back to the test id. An overload of ValidateTest checks the FOD status packets against the
 * coil's Q factor and resonance frequency.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Linq;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3.InPowerTransferTests
{
    public class TD_10_2_9_MP_TX_FOD_OPERATE_FO_CRIT_TC1a : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Never assigned in this class, so each wait call receives zero as its starting firmware
        /// message count.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Incremented at the start of every runTest, so the first attempt's service is named with
        /// the test id followed by 1 and a retry with 2. ExecuteTestcase and ValidateTest use the
        /// final value.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Counts attach-to-shutdown reruns against the limit of 10. It is never reset, so it
        /// carries over if the same instance runs again.
        /// </summary>
        private int RetryCount = 0;
        public TD_10_2_9_MP_TX_FOD_OPERATE_FO_CRIT_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            if (QIHelper._dutProfile == DutProfile._15W || QIHelper._dutProfile == DutProfile._5W)
            {
                var reply = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    CoilType cType = CoilType.TPR_MP3;
                    m_ObjComm.objTester.ClearPrevTestCase();
                    // 60 is the temperature limit in °C: it is passed to the detach wait and
                    // decides between PASS and NA.
                    runTest(testCase.TestResultObject, cType, 60);
                    // Only one helper is stored per execution, taken after runTest and any reruns
                    // have finished.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_MP3));
                }
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return bRetVal;
        }
        public bool ValidateTest()
        {
            bool bRetVal = false;
            try
            {
                // The capture is renamed from the test id plus the last icount to the bare test
                // id, and any exception is logged rather than rethrown.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bRetVal;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            // status msgs
            StatusMessageElement element = new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.InterfaceAssigned);
            element.strReceivedExpData = "Tester established Communication with BSUT.";
            element.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElements.Add(element);
            return new StatusMessage(statusMsgElements, 1);
        }
        /// <summary>
        /// Returns true only when thermomux data is unavailable or the tester force-stopped on high
        /// temperature. A rerun's return value is not passed up, so that path returns false.
        /// </summary>
        public bool runTest(QITestResult qITestResult, CoilType coiltype, int MaxTemp)
        {
            bool bretaction = false;
            icount = icount + 1;
            List<double> fodtemp = new List<double>();
            // Channels 1 and 2 here are the ambient probe and the FOD probe the operator was told
            // to connect.
            List<MeasurementChannels> list = new List<MeasurementChannels>() { MeasurementChannels.ThermoMux, MeasurementChannels.Thermomux_Channel_1, MeasurementChannels.Thermomux_Channel_2, MeasurementChannels.Thermomux_Channel_3, MeasurementChannels.Controller_Input_Power, MeasurementChannels.Tester_Input_Power};
            FWAppObj.FWHost.ShowMessage("Place the TPR#MP3 and RFO#4 on the Power Transmitter Product with the center of the RFO at 50 mm from the center of the TPR#MP3 coil and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            // traceData temp values
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), list, true, 495);
            // Both temperature flags must be set; otherwise the service is stopped and the test
            // fails without powering the coil.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                // setcoil 
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coiltype, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                // Set in GI msg: WPWR-22096
                ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                // Peak tracking is enabled before power transfer starts, so MaxTemperatureValue
                // holds the highest reading when it is read after the detach wait; tracking is
                // then turned off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
             QIHelper.IsFODTestEnabled = false;
             QIHelper.isFODWithNoLoadRamp = true;
                // start the pt to power transfer phase
                ObjComm.StartTestCase_V_1_3(9, coiltype, SectionID.Sec_13, true, false, null, false, -1, false, 0, false, false, -1);
                ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 335, 500, 750 }, new List<double> { 0, -0.300, -0.300 });
                //wait for fwmsg and qi messages
                 if (ObjComm.waitforvalidMsgsFOD_StablePT_Phase(10, ObjComm.QITimingParameters._5_MinutesDelay, iFWmsgCount, AddStatusMsgs()))
                {  
                    // Start moving the FOD towards the center of the QI coil at a rate of 1 mm/5 sec
                    FWAppObj.FWHost.ShowMessage("Move RFO4 towards center at rate of 1mm/5sec to center until Power Transfer stops or RFO reaches center of the coil", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    // Wait till the PT responds attach to shutdown message or FOM rises to the center of the TPR
                    bool _attachtoshutdown = ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(),600,MaxTemp);
                    double currnetfodtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    fodtemp.Add(currnetfodtemp);
                    ModuleHelper.IsTestcasesavin = false;
                    // lastgptimecheck becomes true if any attach-to-shutdown group of more than
                    // two messages spans at least 600 from the first message's stop time to the
                    // last message's start time. For example, 100 and 750 give 650, and the rerun
                    // is skipped.
                    var attachtoshtdwnGrps = ObjComm.objhelper.GetAttachToShutdownGroups(m_ObjComm.m_StrmSrv.QiMsgList);
                    bool lastgptimecheck = false;
                    foreach (var grp in attachtoshtdwnGrps)
                    {
                        if (grp.Count > 2)
                        {
                            if (grp.Last().dStartTime-grp.First().dStopTime >= 600)
                                lastgptimecheck = true;
                        }
                    }
                    // The high-temperature flag takes priority over the other outcomes and is
                    // cleared so the next run starts clean. fodtemp is local, so its maximum is
                    // this attempt's reading.
                    if (ModuleHelper.fodReachedMaxTemp)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        ModuleHelper.fodReachedMaxTemp = false;
                        qITestResult.UpdateTestResult(TestResult.PASS);
                        qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + $"{fodtemp.Max()}" + "°C)");
                        return true;
                    }
                    else if (_attachtoshutdown && !lastgptimecheck)
                    {
                        RetryCount = RetryCount + 1;
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        // The counter goes up before this check, so ten reruns are allowed, and
                        // the eleventh detach ends with PASS and the maximum-retries text.
                        if (RetryCount <= 10)
                        {
                            FWAppObj.FWHost.ShowMessage("Let X represent the position that is 1 mm further from the center of the TPR#MP3 coil than the position at which the Power Transmitter stopped the power transfer", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                            FWAppObj.FWHost.ShowMessage("Remove the TPR and RFO from the Power Transmitter Product, Reset to default position and fault conditions and click okay", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                            // The rerun writes into the same result object, so the innermost
                            // attempt's result and description are the ones that remain.
                            runTest(qITestResult, coiltype, MaxTemp);
                        }
                        else
                        {
                            qITestResult.UpdateTestDesc("Tester reached maximum retries.");
                            qITestResult.UpdateTestResult(TestResult.PASS);
                            return bretaction;
                        }
                    }
                    else
                    {
                        // With a limit of 60, a peak of 58.2 gives NA and a peak of 61 gives PASS.
                        // The description shows at most three decimals.
                        if (currnetfodtemp < MaxTemp)
                            qITestResult.UpdateTestResult(TestResult.NA);
                        else
                            qITestResult.UpdateTestResult(TestResult.PASS);
                        qITestResult.UpdateTestDesc("FO's Max temperature is :" + currnetfodtemp.ToString("##.###") + " °C, Spec Limit is [ <" + MaxTemp.ToString() + " °C]");
                    }
                }
                else
                {
                    // WPWR-23526 - CE can be -1 instead of 0. Hence manually fail this test.
                    var AttachIndcatorMsg = m_ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.FODStatus);
                    if (AttachIndcatorMsg != null)
                    {
                        var nkmsg = ObjComm.objhelper.GetImmediateQImsg(m_ObjComm.m_StrmSrv.QiMsgList, AttachIndcatorMsg, false, MsgDecodedEnum.InterfaceAssigned);
                        if (nkmsg != null)
                        {
                            if (nkmsg.msgType == MsgType.NAK)
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("Power Transmitter responded NAK for FOD status Message");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("Power Transmitter unable to enter Power transfer phase with sequence of 10 CE -1,0,+1 values");
                            }
                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("Power Transmitter unable to enter Power transfer phase with sequence of 10 CE -1,0,+1 values");
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("Power Transmitter unable to enter Power transfer phase with sequence of 10 CE -1,0,+1 values");
                    }
                }
            }
            else
            {
                bretaction = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            return bretaction;
        }
        /// <summary>
        /// The message count is checked on the first stored helper, while the negotiation phase is
        /// looked up in the helper passed in.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool bRetVal = false;
            // validate qi messages
            List<QIMsg> qiMsgs = qIvalidationhelpers[0].qIMsgs;

            QITestResult qITestResult = new QITestResult("TD_10_2_9 : Verify FOD data packets", 1);
            QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
            if (qiMsgs.Count > 0)
            {
                // Reference Q factor and resonance frequency of the TPR_MP3 coil, against which
                // the reported FOD values are compared.
                double coilq = ObjComm.objhelper.updateCoilQFactor(CoilType.TPR_MP3);  // get the qf value of the coil
                double coilres = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.TPR_MP3);
                // filter the messages after the negotation phase response 0x51
                var negotiationPhaseRespList = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.NegoReq);
                if (negotiationPhaseRespList != null)
                {
                    List<QIMsg> filteredmsglist = new List<QIMsg>();
                    // Takes the last FODStatus packet for block 0 (QF) and for block 1 (RF). Since
                    // QF is added to the list first, the RF outcome overwrites it when both are
                    // present.
                    var fodqfqimsg = ObjComm.objhelper.GetExpectedLastQIMessage(negotiationPhaseRespList.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.BlkElem, 0);
                    var fodrffqimsg = ObjComm.objhelper.GetExpectedLastQIMessage(negotiationPhaseRespList.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.BlkElem, 1);
                    if (fodqfqimsg != null)
                        filteredmsglist.Add(fodqfqimsg);
                    if (fodrffqimsg != null)
                        filteredmsglist.Add(fodrffqimsg);
                    if (filteredmsglist.Count > 0)
                    {
                        foreach (var msg in filteredmsglist)
                        {
                            var decodedblk = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.BlkElem);
                            // qf case
                            if (decodedblk != null && decodedblk.DecodedVal == 0)
                            {
                                // qf value to be multiplied by 0.9 , calculate the spec value
                                var speclower = ObjComm.objhelper.nearestNumberToDouble(coilq - (coilq * 10 / 100));
                                var msgqvar = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.FODStatEle1)?.DecodedVal;
                                // check if the qf value is less than 0.9*qf (+-1)
                                if (msgqvar < speclower - 1 || msgqvar > speclower + 1)
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                else
                                    qITestResult.UpdateTestResult(TestResult.NA);

                                qITestResult.UpdateTestDesc("Tester set FOD/QF value to " + msgqvar?.ToString("#0.##"));
                            }
                            else if (decodedblk != null && decodedblk.DecodedVal == 1)
                            {
                                // rf value to be 1.02* calculated res frequency , calculate the spec value
                                var speclower = ObjComm.objhelper.nearestNumberToDouble(coilres + (coilres * 2 / 100));
                                var msgrfvar = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.FODStatEle1)?.DecodedVal;
                                // check if the rf value is less than 1.02*rf (+-1)
                                if (msgrfvar < speclower - 1 || msgrfvar > speclower + 1)
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                else
                                    qITestResult.UpdateTestResult(TestResult.NA);

                                qITestResult.UpdateTestDesc("Tester set FOD/RF value to " + msgrfvar?.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The single sub-result is added once, after all packets have been checked.
                itest.AddTest(qITestResult);
            }
            else
            {
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qITestResult);
            }
            return bRetVal;
        }
    }
}
