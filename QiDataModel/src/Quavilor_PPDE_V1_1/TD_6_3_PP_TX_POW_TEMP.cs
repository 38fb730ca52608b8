/*
 * Runs a thermal power-transfer test, then checks regulation, packet sequences and temperature
 * rise from the recorded data. ExecuteTestcase asks the operator to confirm an hour of BSUT
 * stand-by, turns on temperature monitoring and records six measurement channels. It selects a
 * MobileHoTypeA1 coil, starts the POM_TEST_HEAT_ENV_TX section and waits under the 1 hour 10
 * minute timing parameter. The peak temperature is kept in TMax and the captured messages in the
 * first validation helper, and ValidateTest reads both later. ValidateTest either clears the
 * static ModuleHelper.fodReachedMaxTemp flag after a forced stop or runs the detailed check, which
 * adds numbered sub-results to the test result object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using System.Windows.Forms;
using System.Linq;
using System.Threading;
using TelroTra;
using TeldeVio;

namespace QiDataModel.Quavilor_PPDE_V1_1
{
    class TD_6_3_PP_TX_POW_TEMP : QITestCases.iTestCase
    {
        #region Private Members

        /// <summary>
        /// private member for m_ObjComm class
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Private member of testcase class
        /// </summary>
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        
        /// <summary>
        /// Message box selection
        /// </summary>
        DialogResult dialog = DialogResult.Cancel;


        #endregion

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

        /// <summary>
        /// Public member class for accessing m_ObjComm private class
        /// </summary>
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
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        #region Private Members

        /// <summary>
        /// Peak temperature taken from RTDataManager.MaxTemperatureValue. It stays 0 when the run
        /// was force stopped, skipped or had no temperature data, and the surface temperature check
        /// compares it with a fresh reading.
        /// </summary>
        private double TMax = 0;

        #endregion

        #region Constructor

        public TD_6_3_PP_TX_POW_TEMP()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        #endregion



        #region Public Methods

        /// <summary>
        /// ExecuteTestcase is execution thread for the QiMonitor application.
        /// Which is responsible for executing Testcase and collecting steaming messages.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            // Temperature streaming is switched on before the prompt, so it is on even when the
            // operator cancels.
            AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            dialog = FWAppObj.FWHost.ShowMessage("Power-up the BSUT to stand-by operation at least one hour before the test run, Click ok after completing of 1 hour or click Cancel to skip this test case.",
                ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            // On Cancel nothing is recorded, so qIvalidationhelpers stays empty and the detailed
            // validation writes INCOMPLETE on the parent result.
            if (dialog == DialogResult.OK)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The mA and mV channels of IntA, IntB and DcIn, passed to Start_Service for
                    // recording.
                    List<MeasurementChannels> listChannels = new List<MeasurementChannels> {
                    MeasurementChannels.E_IntA_mA,
                    MeasurementChannels.E_IntA_mV,
                    MeasurementChannels.E_IntB_mA,
                    MeasurementChannels.E_IntB_mV,
                    MeasurementChannels.E_DcIn_mA,
                    MeasurementChannels.E_DcIn_mV,
                    };
                    CoilType nextCoil_fast = CoilType.MobileHoTypeA1;

                    #region Configure Temperature Monitor
                    // If temperature data is off, the thermo multiplexer is switched on and the
                    // flag is checked again. If it is still off, the whole recording and wait
                    // block is skipped and no helper is added.
                    if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        ObjComm.objTester.ConfigureThermoMux(true);

                    if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                    {
                        Thread.Sleep(2000);
                        // After a 2 s pause, the first temperature value is taken as ambient, or
                        // -1 when the tester returns none.
                        List<float> lstTempValues = ObjComm.objTester.GetCurrentTempValues();
                        if (lstTempValues.Count > 0)
                            AppFrameWork.FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = lstTempValues[0];
                        else AppFrameWork.FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = -1;
                        double dmaxtemp = AppFrameWork.FWAppObj.FWHost.RTDataManager.AmbTemperatureValue;
                        #region "Start Recording"
                        // Recording starts before the previous test is cleared and the coil
                        // selected, so the capture covers the whole setup.
                        ObjComm.Start_Service(testCase.TestId,listChannels,true, 1000);
                        // Max-temperature tracking is enabled only for the run; it is disabled
                        // after the wait and before MaxTemperatureValue is read.
                        AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                        #endregion
                        #region "Clear Previous Testcase"
                        ObjComm.objTester.ClearPrevTestCase();
                        #endregion
                        #region "Coil Selection"
                        ObjComm.objTester.CoilSelection(nextCoil_fast);
                        #endregion
                        #region "Set ID minor Version"
                        // The ID minor version is set to QIVer1_0 before the section starts.
                        ObjComm.objTester.idMinorVersion(TeldeVio.QISpecVersion.QIVer1_0);
                        #endregion

                        #region "Start Test case"
                        ObjComm.startTestCaseQuavilorPpdeV110(1, nextCoil_fast, TeldeVio.SectionID_PPDE_1_0.POM_TEST_HEAT_ENV_TX);
                        // After the section has started, the operator removes the NomEffCoil and
                        // places the selected coil.
                        ObjComm.Pol_UserInteractions(TeldeVio.TestAction.REMOVE_COIL, CoilType.NomEffCoil, true, true);
                        ObjComm.Pol_UserInteractions(TeldeVio.TestAction.PLACE_COIL, nextCoil_fast, true, true);
                        #endregion
                        #region "1 Hr Delay-Message"
                        // Waits under the 1 hour 10 minute timing parameter, with AddStatusMsgs
                        // describing the expected ControlError traffic.
                        ObjComm.waitforvalidMsgsThermalTest(0, ObjComm.QITimingParameters._1_Hour_10_Minutes_Delay, 0, AddStatusMsgs());
                        #endregion

                        AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                        // When the static flag is set, the run is failed at once and TMax is left
                        // unchanged; ValidateTest later sees the same flag and skips the detailed
                        // checks.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                            testCase.TestResultObject.UpdateTestDesc(
                                "Tester force stopped the testcase, Temperature difference between Coil and Ambient crossed 12C",-1);
                        }
                        else
                        {
                            double dActualT = AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                            TMax = dActualT;
                        }

                        // The helper is added whether or not the run was force stopped; the
                        // detailed validation reads only element 0.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE ,nextCoil_fast));

                    }
                    #endregion
                    ObjComm.Stop_Service(testCase.TestId);
                } 
            }
            return (ret);
        }

        public bool ValidateTest()
        {
            bool ret = false;


            // Resetting the static flag means a later run starts with it cleared; the FAIL written
            // during execution stays as the result.
            if (ModuleHelper.fodReachedMaxTemp == true)
            {
                ModuleHelper.fodReachedMaxTemp = false;
            }

            else
                ValidateTest(testCase.TestResultObject);
            return (ret);

        }

        /// <summary>
        /// Adds sub-results to qITest from the first helper's QI messages and assertion messages;
        /// ret is never set, so the verdict is read from qITest. Any exception is logged and
        /// swallowed, so sub-results after the failing point are not added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest)
        {
            bool ret = false;
            try
            {

                #region Validate Test Cases

                // With no captured helper, only the parent result is marked INCOMPLETE.
                if (qIvalidationhelpers.Count > 0)
                {
                    List<QIMsg> lstqimsg1 = qIvalidationhelpers[0].qIMsgs;
                    List<AssersionMsg> lstfwassmsg1 = qIvalidationhelpers[0].FWassersionMsgs;

                    #region TD_6_3 : Measure V(r) of DC signal
                    QITestResult qITest1 = new QITestResult("TD_6_3 : Measure V(r) of DC signal", 1);
                    // A data-encoded ControlError message is taken as proof of communication;
                    // without one this step FAILs rather than going INCOMPLETE.
                    var vrkeyval = ObjComm.objhelper.GetQImessage(lstqimsg1, true, MsgType.ControlError, MsgCategory.DATA_ENCODED, 0, 0);
                    if (vrkeyval != null)
                    {
                        var vr_target = ObjComm.objhelper.VerifyRectifiedVoltage(lstqimsg1, 12, 0.05);

                        // The bounds are 12 V ± 5 %: 12 × 0.05 = 0.6, giving 11.4 to 12.6. A value
                        // outside them gives INCOMPLETE.
                        if (vr_target < 11.4 || vr_target > 12.6)
                        {
                            qITest1.UpdateTestResult(TestResult.INCOMPLETE);
                            qITest1.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [11.4 ~ 12.6V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(vr_target, Units.SEC), -1);
                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.PASS);
                            qITest1.UpdateTestDesc("TPR regulated Rectified voltage Vr", -1);
                        }
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.FAIL);
                        qITest1.UpdateTestDesc("TPR Failed to establish communicaiton with BSUT, missing Control error Messages. verify setup and try again.", -1);
                    }
                    qITest.AddTest(qITest1);
                    #endregion

                    #region TD_6_3 : Verify SRQ/GP data packet
                    QITestResult qITest2 = new QITestResult("TD_6_3 : Verify SRQ/GP data packet", 2);
                    QIMsg GP1 = null;
                    QIMsg PPPacket = null;
                    QIMsg PPAck = null;

                    QIMsgElement indata = null;

                    #region GP1
                    GP1 = ObjComm.objhelper.GetNextMsg(qITest2, lstqimsg1, lstqimsg1.First(), MsgType.INT_SRQ, MsgDecodedEnum.NONE, 1, new List<MsgType> { MsgType.EXT_NONE }, false);
                    #endregion

                    #region PP_CAP
                    // The capability packet supplies the load value used to build the expected
                    // voltage window.
                    PPPacket = ObjComm.objhelper.GetExpectedQIMessage(lstqimsg1, MsgType.PRPP_CAPStatus, MsgDecodedEnum.PRPP_CAPBits);
                    #endregion

                    if (PPPacket != null)
                    {
                        #region Power transmitter capability data packet
                        indata = ObjComm.objhelper.GetQIdecodedElement(PPPacket.iMsgElements, MsgDecodedEnum.MaxTXLoadPP);
                        if (indata != null && indata.DecodedVal > 0)
                        {
                            // Example: a DecodedVal of 30 gives 30 × 2 / 12 = 5.0, a 5 % margin of
                            // 0.25 and an accepted window of 4.75 to 5.25. When indata is missing
                            // or not above 0, no result is set on qITest2, though it is still
                            // added.
                            double ExpVR_PPO = (indata.DecodedVal * 2.0) / 12.0;
                            double ExpVR_PPO_5per = ExpVR_PPO * 5 / 100.0;

                            // Uses the power transfer phase that contains a PTMRStatus message; a
                            // missing phase gives INCOMPLETE.
                            var qitest_PTMR_PPO = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, ExpectedmsginPhase: MsgType.PRPP_PTMRStatus);
                            if (qitest_PTMR_PPO != null)
                            {
                                List<QIMsg> ceMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qitest_PTMR_PPO.qIMsgs, MsgType.ControlError);
                                // Control error messages are tried newest first; the first whose
                                // averaged reading falls in the window sets PASS and stops the
                                // search.
                                for (int index = ceMsgs.Count - 1; index >= 0; index--)
                                {
                                    double avgValue = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, ceMsgs[index].dStartTime, 0.1);
                                    if (avgValue >= ExpVR_PPO - ExpVR_PPO_5per && avgValue <= ExpVR_PPO + ExpVR_PPO_5per)
                                    {
                                        qITest2.UpdateTestResult(TestResult.PASS);
                                        qITest2.UpdateTestDesc("PTx regulated to a Load voltage of (12 ± 5 %)V at a Load within 5% of Negotiable Load Power at " + ModuleHelper.FormatTime(ceMsgs[index].dStartTime, Units.SEC), -1);
                                        break;
                                    }
                                }
                                // Any state other than PASS after the loop, including no result at
                                // all, becomes INCOMPLETE.
                                if (qITest2.TestResult != TestResult.PASS)
                                {
                                    qITest2.UpdateTestResult(TestResult.INCOMPLETE);
                                    qITest2.UpdateTestDesc("PTx couldnot regulate to a Load voltage of (12 ± 5 %)V at a Load within 5% of Negotiable Load Power", -1);
                                }
                            }
                            else
                            {
                                qITest2.UpdateTestResult(TestResult.INCOMPLETE);
                                qITest2.UpdateTestDesc("Tester unable to send CE packets, Verify the setup and rerun", -1);
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        qITest2.UpdateTestDesc("Power transmitter capability data packet is not received.", -1);
                        qITest2.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    qITest.AddTest(qITest2);
                    #endregion



                    #region TD_6_3 : Record Surface temperature

                    QITestResult qITest3 = new QITestResult("TD_6_3 : Record Surface temperature", 3);

                    // Reads fresh temperatures with the thermo multiplexer on. Both index 0 and
                    // index 1 are read, so fewer than two values raise an exception that the outer
                    // catch logs, and no later sub-result is added.
                    ObjComm.objTester.ConfigureThermoMux(true);
                    List<float> lstTempValues = ObjComm.objTester.GetCurrentTemperature(1000);
                    double dCorr_Temp = (double)lstTempValues[0];
                    double dAmbTemp = (double)lstTempValues[1];

                    // PASS when TMax and reading 0 differ by less than 12 in either direction.
                    // Example: TMax 38.5 against 27.0 differs by 11.5, so PASS; 40.0 against 27.0
                    // gives 13, so FAIL.
                    if (Math.Abs(TMax - dCorr_Temp) < 12)
                    {
                        qITest3.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        qITest3.UpdateTestResult(TestResult.FAIL);
                    }

                    // The "##.##" format drops trailing zeros, so 38.50 prints as 38.5, and a TMax
                    // of 0 prints as an empty string.
                    qITest3.UpdateTestDesc($"Measured Coil temperature is  :{TMax.ToString("##.##")} deg.", -1);
                    qITest3.UpdateTestDesc($"Measured Ambient temperature is  :{dCorr_Temp.ToString("##.##")} deg.", -1);

                    qITest.AddTest(qITest3);

                    #endregion

                    #region TD_6_3 : Regulate to 5V
                    // Sub-results 4 to 10 are numbered 1 to 7 within this group and are added only
                    // as far as the sequence gets.
                    QITestResult qITest4 = new QITestResult("TD_6_3 : Regulate to 5V", 1);
                    QITestResult qITest5 = new QITestResult("TD_6_3 : Switch load current to 500mA", 2);
                    QITestResult qITest6 = new QITestResult("TD_6_3 : Verify 10 consequent control error packets", 3);
                    QITestResult qITest7 = new QITestResult("TD_6_3 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                    QITestResult qITest8 = new QITestResult("TD_6_3 : Verify 40 consequent control error packets", 5);
                    QITestResult qITest9 = new QITestResult("TD_6_3 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                    QITestResult qITest10 = new QITestResult("TD_6_3 : Regulate to 10V", 7);
                    // The phase is looked up with START_OF_PACKET and 50; when no such phase
                    // exists, only qITest4 is added, as INCOMPLETE.
                    var qIPhase_CE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 50, ExpectedmsginPhase: MsgType.START_OF_PACKET);
                    if (qIPhase_CE != null)//check phase is not null
                    {

                        // validateVR is called with 5 here and with 10 for the last step; the
                        // remaining steps run only when this one passes.
                        ObjComm.objhelper.validateVR(qITest4, qIPhase_CE.qIMsgs, 5, 5, true);

                        qITest.AddTest(qITest4);

                        if (qITest4.TestResult == TestResult.PASS)
                        {
                            // Looks for an exact 500 mA load message first, then for any load
                            // between 490 and 510 mA.
                            var asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(lstfwassmsg1, 500);
                            if (asr500mA == null)
                                asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(lstfwassmsg1, 490, 510);



                            if (asr500mA != null)
                            {
                                qITest5.UpdateTestResult(TestResult.PASS);
                                qITest5.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime, Units.SEC), -1);
                                qITest.AddTest(qITest5);


                                // The START_OF_PACKET message with PACKET_TYPE 12 is reported as
                                // Request_PP_TX, and control errors are counted between the 500 mA
                                // load and that message.
                                QIMsg POR28080C = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.START_OF_PACKET, MsgDecodedEnum.PACKET_TYPE, 12);
                                if (POR28080C != null)
                                {
                                    var msgsAfter500mA = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= POR28080C.dStartTime && x.msgType == MsgType.ControlError);
                                    // Fewer than 10 control errors give INCOMPLETE, but the
                                    // sequence goes on; Request_PP_TX is still reported as PASS
                                    // because its packet was found.
                                    if (msgsAfter500mA.Count >= 10)
                                    {
                                        qITest6.UpdateTestResult(TestResult.PASS);
                                        qITest6.UpdateTestDesc("Tester sent 10 consequent control error packets", -1);
                                        qITest.AddTest(qITest6);
                                    }
                                    else
                                    {
                                        qITest6.UpdateTestResult(TestResult.INCOMPLETE);
                                        qITest6.UpdateTestDesc("Tester failed to send 10 consequent control error packets", -1);
                                        qITest.AddTest(qITest6);
                                    }
                                    qITest7.UpdateTestResult(TestResult.PASS);
                                    qITest7.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(POR28080C.dStartTime, Units.SEC), -1);
                                    qITest.AddTest(qITest7);

                                    // The PACKET_TYPE 6 message is reported as PP_SET; at least 40
                                    // control errors must lie between the two packets.
                                    QIMsg POR2806 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.START_OF_PACKET, MsgDecodedEnum.PACKET_TYPE, 6);
                                    if (POR2806 != null)
                                    {
                                        var msgsAfterPOR28080C1 = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= POR28080C.dStartTime && x.dStartTime <= POR2806.dStartTime && x.msgType == MsgType.ControlError);
                                        if (msgsAfterPOR28080C1.Count >= 40)
                                        {
                                            qITest8.UpdateTestResult(TestResult.PASS);
                                            qITest8.UpdateTestDesc("Tester sent 40 consecutive control error packets", -1);
                                            qITest.AddTest(qITest8);
                                        }
                                        else
                                        {
                                            qITest8.UpdateTestResult(TestResult.INCOMPLETE);
                                            qITest8.UpdateTestDesc("Tester failed to send 40 consecutive control error packets", -1);
                                            qITest.AddTest(qITest8);
                                        }

                                        qITest9.UpdateTestResult(TestResult.PASS);
                                        qITest9.UpdateTestDesc("Tester sent PP_SET at " + ModuleHelper.FormatTime(POR2806.dStartTime, Units.SEC), -1);
                                        qITest.AddTest(qITest9);

                                        // The 10 V check covers only messages from PP_SET through
                                        // the last message of the phase.
                                        ObjComm.objhelper.validateVR(qITest10, qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= POR2806.dStartTime && x.dStartTime <= qIPhase_CE.qIMsgs.Last().dStartTime)
                                        , 10, 5
                                        , true);
                                        qITest.AddTest(qITest10);
                                    }
                                    else
                                    {
                                        qITest9.UpdateTestResult(TestResult.INCOMPLETE);
                                        qITest9.UpdateTestDesc("Tester failed to send PP_SET, verify the setup and rerun.", -1);
                                        qITest.AddTest(qITest9);
                                    }
                                }
                                else
                                {
                                    // A missing Request_PP_TX packet is recorded on qITest4 as
                                    // INCOMPLETE, and the sequence stops there.
                                    qITest4.UpdateTestResult(TestResult.INCOMPLETE);
                                    qITest4.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.", -1);
                                    qITest.AddTest(qITest4);
                                }
                            }
                            else
                            {
                                // A missing 500 mA load ends the sequence with qITest5 INCOMPLETE.
                                qITest5.UpdateTestResult(TestResult.INCOMPLETE);
                                qITest5.UpdateTestDesc("Tester failed to apply 10 ohm load, Verify the setup and rerun.", -1);
                                qITest.AddTest(qITest5);
                            }
                        }
                    }
                    else
                    {
                        qITest4.UpdateTestDesc("Tester failed to send Request_PP_TX in Power Transfer phase with minimum Control error packets, Verify the setup and rerun.", -1);
                        qITest4.UpdateTestResult(TestResult.INCOMPLETE);
                        qITest.AddTest(qITest4);

                    }
                    #endregion

                }
                else
                {
                    qITest.UpdateTestResult(TestResult.INCOMPLETE);
                    qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logged and swallowed; the parent keeps the sub-results added so far.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "-> ValidateTest()" + ex);
            }
            return (ret);
        }//TestExecute
        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the status description handed to the thermal wait: one ControlError element
        /// checked on MONITORING_STATUS, with texts for communication established and not yet
        /// established, wrapped together with the value 4.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusmessageelement = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MONITORING_STATUS,null);
            statusmessageelement.strReceivedExpData = "Tester established Communication with BSUT.";
            statusmessageelement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusmessageelement);
            return new StatusMessage(statusMessageElements,4);
        }

        #endregion
    }

}
