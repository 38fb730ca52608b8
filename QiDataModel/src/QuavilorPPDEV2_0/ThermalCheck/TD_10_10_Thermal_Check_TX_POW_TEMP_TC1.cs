/*
 * Runs and then grades a long thermal check of a Quavilor PPDE 2.0 power-transfer session.
 * ExecuteTestcase asks the operator to confirm a warm-up, starts capture and temperature
 * monitoring, drives the tester through a timed wait, and stores the coil peak temperature in
 * TMax. It also appends the captured messages to qIvalidationhelpers. ValidateTest then hands the
 * first captured helper to ValidateTest1. That method walks a fixed chain of load,
 * proprietary-packet, authentication and voltage checks, and ends by comparing TMax with a fresh
 * ambient reading. ExecuteTestcase must run first on the same instance, because validation reads
 * TMax and the helper list it fills.
 */
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using System.Management;
using System.Xml.Serialization;
using System.Threading;
using PelvoTec;
namespace QiDataModel.QuavilorPPDEV2_0.ThermalCheck
{
    /// <summary>
    /// Test case used through iTestCase: one call to ExecuteTestcase followed by one call to
    /// ValidateTest, with results written into testCase.TestResultObject.
    /// </summary>
    public class TD_10_10_Thermal_Check_TX_POW_TEMP_TC1 : iTestCase
    {
        #region Member Variables
        /// <summary>
        /// Passed by ref into the long wait so that call can set it. ValidateTest1 stops early with
        /// an ERROR when it is true. Being static, a value set during one run is seen by every
        /// instance of this class.
        /// </summary>
        private static bool IsFailedDuetoChipSign = false;
        /// <summary>
        /// Tester link used for both capture and control; the constructor fills it from
        /// GetTesterCommCfgObject(false), and the ObjComm setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets, one added per successful execution. Validation reads only index
        /// 0, so only the first capture is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region Public Properties
        /// <summary>
        /// Test definition and result holder; it must be assigned before ExecuteTestcase, which
        /// reads TestId and TestResultObject from it.
        /// </summary>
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

        /// <summary>
        /// Exposes the captured-message list so the same list can be read, or swapped, from
        /// outside.
        /// </summary>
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


        #region Constructor
        /// <summary>
        /// This is the constructor method
        /// </summary>
        public TD_10_10_Thermal_Check_TX_POW_TEMP_TC1()
        {
            // The constructor starts with an empty helper list, so ValidateTest reports an ERROR
            // until ExecuteTestcase has added a capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        /// <summary>
        /// dialog keeps the operator's answer to the warm-up prompt. TMax carries the peak coil
        /// temperature from ExecuteTestcase to the final check in ValidateTest1, and it stays 0 on
        /// a new instance if no peak was stored.
        /// </summary>
        private DialogResult dialog = DialogResult.Cancel; double TMax = 0;
        #region ExecuteTestcase 
        /// <summary>
        /// This method executes the test method "TD_10_10_Thermal_Check_TX_POW_TEMP_TC1"
        /// </summary>
        /// <returns> true if the test method executes successfully; otherwise, false. </returns>
        public bool ExecuteTestcase()
        {
            // Nothing in this method sets this flag, so the caller gets false on every path; the
            // real outcome is recorded in testCase.TestResultObject.
            bool IsTestCaseExecuted = false;
            // The operator has to confirm the warm-up. Cancel skips the whole run except the
            // Stop_Service call at the end, and no capture is added, so a later ValidateTest
            // reports an ERROR.
            dialog = FWAppObj.FWHost.ShowMessage("Power-up the BSUT to stand-by operation at least one hour before the test run, Click ok after completing of 1 hour or click Cancel to skip this test case.", ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            if (dialog == DialogResult.OK)
            {
                // A test case that was not selected also falls through to Stop_Service without
                // capturing anything.
                if (this.testCase.TestResultObject.m_IsSelected)
                {
                    // Measurement channels that are passed to Start_Service, so the capture
                    // records transmitter voltage, current, power and frequency data alongside the
                    // packets.
                    List<AppFrameWork.MeasurementChannels> lstmCh = new List<AppFrameWork.MeasurementChannels>
                                                    {
                                                        AppFrameWork.MeasurementChannels.TxAvgVolt,
                                                        AppFrameWork.MeasurementChannels.TxAvgCurr,
                                                        AppFrameWork.MeasurementChannels.TxPower,
                                                        AppFrameWork.MeasurementChannels.TxInputPower,
                                                        AppFrameWork.MeasurementChannels.TxHighFreq,
                                                        AppFrameWork.MeasurementChannels.TxLowFreq
                                                    };
                    // A single coil type is used for coil selection, test start and the validation
                    // helper, so every later step works with the same coil.
                    CoilType cType = CoilType.Quavilor;
                    // Thermocouple multiplexing is switched on only when temperature data is not
                    // already flowing.
                    if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        ObjComm.objTester.ConfigureThermoMux(true);

                    // The flag is read again after configuring the mux. If it is still off, no
                    // capture happens and no helper is added, so validation later reports
                    // incomplete messages.
                    if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                    {
                        // Waits 2000 ms after enabling temperature data before the first reading
                        // is taken.
                        Thread.Sleep(2000);
                        // The first value in the list is used as the ambient reading. An empty
                        // list stores -1 instead, so the value is always assigned before the run
                        // starts.
                        List<float> t = ObjComm.objTester.GetCurrentTempValues();
                        if (t.Count > 0)
                            AppFrameWork.FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = t[0];
                        else
                            AppFrameWork.FWAppObj.FWHost.RTDataManager.AmbTemperatureValue = -1;
                        var temp1 = FWAppObj.FWHost.RTDataManager.AmbTemperatureValue;
                        // Capture starts before any tester command, so the whole sequence from
                        // coil selection onward is recorded for validation.
                        ObjComm.Start_Service(testCase.TestId, lstmCh, true);
                        // Peak temperature tracking is switched on only around the long wait, so
                        // MaxTemperatureValue comes from the power-transfer period.
                        FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                        // Setup commands run in this order: clear the previous case, select the
                        // coil, set the v2_0 minor version, start PPDE 2.0 Section_0 and send the
                        // start and spec-test actions.
                        ObjComm.objTester.ClearPrevTestCase();
                        ObjComm.objTester.CoilSelection(cType, true);
                        ObjComm.objTester.idMinorVersion(QISpecVersion.v2_0);
                        ObjComm.startTestCaseQuavilorPpdeV20(5, cType, SectionID_PPDE_2_0.Section_0, true, false, false);
                        ObjComm.Pol_UserInteractions(TestAction.TC_START, CoilType.Quavilor, true, true);
                        ObjComm.Pol_UserInteractions(TestAction.SPEC_TEST_ACTION, cType);
                        // Long blocking wait with the 1 hour 10 minute delay parameter. The
                        // chip-signature flag goes in by ref, and the status messages built by
                        // AddStatusMsgs are handed over for operator feedback.
                        ObjComm.waitforvalidMsgsThermalTest_2_0(0, ObjComm.QITimingParameters._1_Hour_10_Minutes_Delay, ref IsFailedDuetoChipSign, 0, AddStatusMsgs());
                        FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                        // A module-wide flag that stops the run on excessive heating. When it is
                        // set, the case is failed here and TMax is not updated. Validation still
                        // runs later, so its results sit alongside this FAIL.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                            testCase.TestResultObject.UpdateTestDesc("Tester force stopped the testcase, Temperature difference between Coil and Ambient crossed 12C", -1);
                        }
                        else
                        {
                            // Takes the peak recorded while tracking was enabled. ValidateTest1
                            // compares it with the ambient temperature measured at the end of
                            // validation.
                            var temp2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;

                            TMax = temp2;
                        }
                        // The helper is added whether or not the temperature limit was hit. This
                        // lets ValidateTest1 grade the protocol steps even when the thermal part
                        // failed.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, cType));
                    }
                }
            }
            // Runs on every path, including Cancel, an unselected case and temperature data being
            // off, so capture is always stopped for this TestId.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsTestCaseExecuted;
        }
        #endregion
        #region ValidateTest 
        /// <summary>
        /// This method validates the test method "TD_10_10_Thermal_Check_TX_POW_TEMP_TC1"
        /// </summary>
        /// <returns> true if the test method executes successfully; otherwise, false. </returns>
        public bool ValidateTest()
        {
            // Like ExecuteTestcase, this returns the value from ValidateTest1, which is false on
            // every path shown, so callers read the outcome from TestResultObject.
            bool IsTestCaseExecuted = false;

            // Only the first captured helper is validated, and it is passed both as an argument
            // and read again inside ValidateTest1 through the property.
            if (qIvalidationhelpers.Count > 0)
            {
                IsTestCaseExecuted = ValidateTest1(this.testCase.TestResultObject, qIvalidationhelpers[0]);
                // Writes the result object's own TestResult back into it, which reapplies the
                // overall result after ValidateTest1 has added its sub-results.
                this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
            }
            else
            {
                // No capture exists, for example after Cancel or when temperature data stayed off,
                // so the case is marked ERROR rather than FAIL.
                this.testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
            return IsTestCaseExecuted; ;
        }
        #endregion

        #region : Method to Validate the Test result
        /// <summary>
        /// This method validates the test results received.
        /// </summary>
        /// <param name="qIvalidationhelper">QIvalidationhelper</param>
        /// <returns> bool value indicating successful validation </returns>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Nothing in the method sets this to true, so every return yields false; outcomes are
            // reported only through qITest and the sub-results.
            bool IsTestCaseExecuted = false;
            try
            {
                // Each sub-result has a fixed label and numeric id, and is added to qITest only
                // when its step is reached. A step that fails stops the chain, so later steps
                // never appear in the report.
                QITestResult tcResult_D = new QITestResult("TD_10_10 : Regulate to 5.5V", 1);
                QITestResult tcResult_E = new QITestResult("TD_10_10 : Switch load current to 250mA", 17);
                QITestResult tcResult_E2 = new QITestResult("TD_10_10 : Verify 10 consequent control error packets between Load", 18);
                QITestResult tcResult_F = new QITestResult("TD_10_10 : Switch load current to 500mA", 2);
                QITestResult tcResult_G = new QITestResult("TD_10_10 : Verify 10 consequent control error packets", 3);
                QITestResult tcResult_H = new QITestResult("TD_10_10 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult tcResult_H1 = new QITestResult("TD_10_10 : Verify PP_TX(0x02 0x01)", 5);
                QITestResult tcResult_I = new QITestResult("TD_10_10 : Verify 10 consequent control error packets", 6);
                QITestResult tcResult_J = new QITestResult("TD_10_10 : Verify Request_PP_ID(0x28 0x01 0x00)", 7);
                QITestResult tcResult_J1 = new QITestResult("TD_10_10 : Verify PP_ID(0x01 0xB0)", 8);
                QITestResult tcResult_KK = new QITestResult("TD_10_10 : Verify Authentication", 15);
                QITestResult tcResult_KK1 = new QITestResult("TD_10_10 : Verify Chip Signature", 16);
                QITestResult tcResult_K = new QITestResult("TD_10_10 : Verify Request_PP_SET(0x28 0x06 0x69)", 9);
                QITestResult tcResult_PPSET = new QITestResult("TD_10_10 : Verify PP_SET(0x0A 0x96)", 10);

                QITestResult tcResult_L = new QITestResult("TD_10_10 : Verify Rectified voltage V1", 11);
                QITestResult tcResult_M = new QITestResult("TD_10_10 : Verify Load current 700mA", 12);
                QITestResult tcResult_N = new QITestResult("TD_10_10 : Verify Load current 1300mA", 13);
                QITestResult tcResult_O = new QITestResult("TD_10_10 : Record Surface Temperature", 14);
                // A chip-signature problem flagged during the wait overrides everything else: the
                // whole case becomes ERROR and no sub-results are added.
                if (IsFailedDuetoChipSign == true)
                {
                    qITest.UpdateTestResult(TestResult.ERROR);
                    qITest.UpdateTestDesc("Chip Signature in the Authentication sequence is Not Valid.", -1);
                    return IsTestCaseExecuted;
                }

                // Uses the property, not the qIvalidationhelper parameter, for the message lists;
                // ValidateTest passes element 0 of the same list, so both refer to one helper.
                if (this.qIvalidationhelpers.Count > 0)
                {
                    List<QIMsg> Query = qIvalidationhelpers[0].qIMsgs;
                    List<AssersionMsg> FWAssersion = qIvalidationhelpers[0].FWassersionMsgs;

                    // Only power-transfer phases are considered. The loop then picks the first one
                    // long enough to count as a sustained session.
                    var QIPhaseList = qIvalidationhelpers[0].QIPhaseControl.FindAll(x => x.PhaseType == Phase_Type.PT_PowerTransfer);
                    QIPhaseControl QIPhase = null;
                    if (QIPhaseList != null)
                    {
                        foreach (var item in QIPhaseList)
                        {
                            // A phase qualifies when the stop time of its last message minus the
                            // start time of its first is at least 3360. For example, a phase
                            // running from 100 to 3500 spans 3400 and is selected.
                            if (((item.qIMsgs.Last().dStopTime - item.qIMsgs.First().dStartTime) >= 3360))
                            {
                                QIPhase = item;
                                break;
                            }
                        }
                    }
                    // The long phase only gates validation; the checks below use expQiPhase, which
                    // is looked up again over all phases of the helper.
                    if (QIPhase != null)
                    {
                        // Finds the power-transfer phase that contains the expected Quavilor
                        // proprietary message; all packet searches below run over this phase's
                        // messages.
                        QIPhaseControl expQiPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.PT_PowerTransfer, MsgType.MT_PROP_OR_CONF, 6,
                                                                     MsgDecodedEnum.PROP_QUAVILOR_CARDIAC_INFO_PHONE_600_01);
                        if (expQiPhase != null)
                        {
                            // The 5.50 V regulation check writes its verdict into tcResult_D. The
                            // chain goes on only when that verdict is PASS, and tcResult_D is the
                            // last entry added otherwise.
                            ObjComm.objhelper.validateVR(tcResult_D, expQiPhase.qIMsgs, 5.50, 5, true);
                            qITest.AddTest(tcResult_D);
                            if (tcResult_D.TestResult == TestResult.PASS)
                            {
                                // The 250 mA step accepts only an exact match, unlike the 500, 700
                                // and 1300 mA steps, which fall back to a tolerance window.
                                AssersionMsg asr250mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250, EloadMode.DC_mode);

                                if (asr250mA != null)
                                {
                                    tcResult_E.UpdateTestResult(TestResult.PASS);
                                    tcResult_E.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(asr250mA.dStartTime, Units.SECONDS), -1);
                                    ModuleHelper.Map_TestResult_Index_Timing(tcResult_E, asr250mA.GlobalPktIndex, asr250mA.dStartTime, asr250mA.dStopTime);
                                    qITest.AddTest(tcResult_E);

                                    // An exact 500 mA load is tried first, then any load from 490
                                    // to 510 mA, which is 500 plus or minus 2 percent.
                                    AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.DC_mode);

                                    if (asr500mA == null)
                                        asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.DC_mode);
                                    if (asr500mA != null)
                                    {
                                        tcResult_F.UpdateTestResult(TestResult.PASS);
                                        tcResult_F.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime, Units.SECONDS), -1);
                                        ModuleHelper.Map_TestResult_Index_Timing(tcResult_F, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);

                                        qITest.AddTest(tcResult_F);

                                        // Control-error packets are counted from the 250 mA load
                                        // start through the 500 mA load start, inclusive. Ten or
                                        // more in that window pass, and the recorded span runs
                                        // from the first matched packet to the last.
                                        List<QIMsg> msgs = expQiPhase.qIMsgs.FindAll(x => x.dStartTime >= asr250mA.dStartTime && x.dStartTime <= asr500mA.dStartTime && x.msgType == MsgType.ControlError);
                                        if (msgs.Count >= 10)
                                        {
                                            tcResult_E2.UpdateTestResult(TestResult.PASS);
                                            tcResult_E2.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA", -1);
                                            ModuleHelper.Map_TestResult_Index_Timing(tcResult_E2, msgs.First().GlobalPktIndex, msgs.First().dStartTime, msgs.Last().dStopTime);

                                            qITest.AddTest(tcResult_E2);
                                        }
                                        else
                                        {
                                            tcResult_E2.UpdateTestResult(TestResult.ERROR);
                                            tcResult_E2.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA", -1);
                                            qITest.AddTest(tcResult_E2);
                                        }
                                        QIMsg RequestPP_TX_Msg = null;
                                        // Looks up the Request_PP_TX proprietary request in the
                                        // expected phase; its start time closes the next
                                        // control-error window and opens the one after it.
                                        QIMsg Prop280C = ObjComm.objhelper.GetExpectedQIMessage(expQiPhase.qIMsgs, MsgType.MT_PROP_OR_CONF, MsgDecodedEnum.PROP_QUAVILOR_CARDIAC_INFO_PHONE_600_01,
                                                                                     (byte)Proprietary_2_0.Request_PP_TX);

                                        if (Prop280C != null)
                                        {
                                            // Second window: control errors from the 500 mA load
                                            // start up to the Request_PP_TX start. It uses the
                                            // same ten-packet threshold.
                                            List<QIMsg> msgs1 = expQiPhase.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= Prop280C.dStartTime && x.msgType == MsgType.ControlError);
                                            if (msgs1.Count >= 10)
                                            {
                                                tcResult_G.UpdateTestResult(TestResult.PASS);
                                                tcResult_G.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Request_PP_TX", -1);
                                                ModuleHelper.Map_TestResult_Index_Timing(tcResult_G, msgs1.First().GlobalPktIndex, msgs1.First().dStartTime, msgs1.Last().dStopTime);

                                                qITest.AddTest(tcResult_G);
                                            }
                                            else
                                            {
                                                tcResult_G.UpdateTestResult(TestResult.ERROR);
                                                tcResult_G.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Request_PP_TX", -1);
                                                qITest.AddTest(tcResult_G);
                                            }
                                            // The request itself passes once it is found. Its
                                            // reply is graded separately in tcResult_H1, and a
                                            // missing reply is reported as ERROR without stopping
                                            // the chain.
                                            tcResult_H.UpdateTestResult(TestResult.PASS);
                                            tcResult_H.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop280C.dStartTime, Units.SECONDS), -1);
                                            ModuleHelper.Map_TestResult_Index_Timing(tcResult_H, Prop280C.GlobalPktIndex, Prop280C.dStartTime, Prop280C.dStopTime);
                                            qITest.AddTest(tcResult_H);
                                            // Finds the reply that follows this request in the
                                            // same phase; Verify_PPDE_2_0_Response then checks it
                                            // against the MT_APP_TEST type and writes into
                                            // tcResult_H1.
                                            RequestPP_TX_Msg = ObjComm.objhelper.GetQImessageResponse_PPDE(expQiPhase.qIMsgs, MsgType.MT_PROP_OR_CONF, Prop280C);
                                            if (RequestPP_TX_Msg != null)
                                            {
                                                ObjComm.objhelper.Verify_PPDE_2_0_Response(RequestPP_TX_Msg, MsgType.MT_APP_TEST, tcResult_H1, false);
                                                qITest.AddTest(tcResult_H1);
                                            }
                                            else
                                            {
                                                tcResult_H1.UpdateTestDesc("Response message for Request_PP_TX was not found.", -1);
                                                tcResult_H1.UpdateTestResult(TestResult.ERROR);
                                                qITest.AddTest(tcResult_H1);
                                            }
                                        }
                                        else
                                        {
                                            tcResult_H.UpdateTestResult(TestResult.ERROR);
                                            tcResult_H.UpdateTestDesc("Tester failed to Request_PP_TX packet, verify the setup and rerun.", -1);
                                            qITest.AddTest(tcResult_H);
                                        }
                                        QIMsg PropIDMsg = null;
                                        // Request_PP_ID is cast to int here, whereas the other
                                        // lookups cast to byte. Its start time closes the window
                                        // that opens at Request_PP_TX.
                                        QIMsg QueryIDMsg = ObjComm.objhelper.GetExpectedQIMessage(expQiPhase.qIMsgs, MsgType.MT_PROP_OR_CONF, MsgDecodedEnum.PROP_QUAVILOR_CARDIAC_INFO_PHONE_600_01,
                                                                         (int)Proprietary_2_0.Request_PP_ID);

                                        if (QueryIDMsg != null)
                                        {
                                            // Third window: control errors between the
                                            // Request_PP_TX and Request_PP_ID start times, with
                                            // ten or more needed to pass.
                                            List<QIMsg> msgs2 = expQiPhase.qIMsgs.FindAll(x => x.dStartTime >= Prop280C.dStartTime && x.dStartTime <= QueryIDMsg.dStartTime && x.msgType == MsgType.ControlError);
                                            if (msgs2.Count >= 10)
                                            {
                                                tcResult_I.UpdateTestResult(TestResult.PASS);
                                                tcResult_I.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets", -1);
                                                ModuleHelper.Map_TestResult_Index_Timing(tcResult_I, msgs2.First().GlobalPktIndex, msgs2.First().dStartTime, msgs2.Last().dStopTime);

                                                qITest.AddTest(tcResult_I);
                                            }
                                            else
                                            {
                                                tcResult_I.UpdateTestResult(TestResult.ERROR);
                                                tcResult_I.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets", -1);
                                                qITest.AddTest(tcResult_I);
                                            }
                                            tcResult_J.UpdateTestResult(TestResult.PASS);
                                            tcResult_J.UpdateTestDesc("Tester sent Request_PP_ID at " + ModuleHelper.FormatTime(QueryIDMsg.dStartTime, Units.SECONDS), -1);
                                            ModuleHelper.Map_TestResult_Index_Timing(tcResult_J, QueryIDMsg.GlobalPktIndex, QueryIDMsg.dStartTime, QueryIDMsg.dStopTime);
                                            qITest.AddTest(tcResult_J);

                                            // The PP_ID reply is checked against
                                            // MT_APP_LPROTTX_PARAM. A missing reply gives an ERROR
                                            // for tcResult_J1 but the authentication steps still
                                            // run.
                                            PropIDMsg = ObjComm.objhelper.GetQImessageResponse_PPDE(expQiPhase.qIMsgs, MsgType.MT_PROP_OR_CONF, QueryIDMsg);
                                            if (PropIDMsg != null)
                                            {
                                                ObjComm.objhelper.Verify_PPDE_2_0_Response(PropIDMsg, MsgType.MT_APP_LPROTTX_PARAM, tcResult_J1, false);
                                                qITest.AddTest(tcResult_J1);
                                            }
                                            else
                                            {
                                                tcResult_J1.UpdateTestDesc("Response message PP_ID was not found", -1);
                                                tcResult_J1.UpdateTestResult(TestResult.ERROR);
                                                qITest.AddTest(tcResult_J1);
                                            }
                                            #region Authentication Logic

                                            // Takes the first firmware assertion tagged as a test
                                            // signature. The next check then grades its status,
                                            // Valid giving PASS and anything else FAIL, while a
                                            // missing assertion gives ERROR.
                                            AssersionMsg AuthPacket = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.TestSignature);
                                            if (AuthPacket != null)
                                            {
                                                if (AuthPacket.AuthPktType == Auth_Pkt_Type.TestSignature && AuthPacket.AuthStat == Auth_Status.Valid)
                                                {
                                                    tcResult_KK.UpdateTestResult(TestResult.PASS);
                                                    ModuleHelper.Map_TestResult_Index_Timing(tcResult_KK, AuthPacket.GlobalPktIndex, AuthPacket.dStartTime, AuthPacket.dStopTime);
                                                    tcResult_KK.UpdateTestDesc("Signature found in the Authentication sequence was Valid", -1);
                                                    qITest.AddTest(tcResult_KK);
                                                }
                                                else
                                                {
                                                    tcResult_KK.UpdateTestResult(TestResult.FAIL);
                                                    tcResult_KK.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.", -1);
                                                    qITest.AddTest(tcResult_KK);
                                                }
                                            }
                                            else
                                            {
                                                tcResult_KK.UpdateTestResult(TestResult.ERROR);
                                                tcResult_KK.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun", -1);
                                                qITest.AddTest(tcResult_KK);
                                            }
                                            #endregion

                                            // A new QITestResult is passed and then discarded, so
                                            // this lookup's own verdict stays out of qITest. Only
                                            // the returned Get_Digest message is used, taken from
                                            // the stream service's authentication message list.
                                            AuthMsg PPIDMsg1 = ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(), ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Get_Digest, 0, false);
                                            if (PPIDMsg1 != null)
                                            {
                                                CertificateEngine ctEngine = new CertificateEngine();
                                                // An auth message with no elements is graded FAIL,
                                                // the same as a signature that does not verify.
                                                if (PPIDMsg1.msgElements.Count > 0)
                                                {
                                                    // Verifies the chip signature using three payloads
                                                    // from the same message: the signature, the
                                                    // certificate public key and the chip id.
                                                    if (ctEngine.VerifyQuavilorChipSignature(PPIDMsg1.msgElements.GetMsgElement(MsgDecodedEnum.NR14_CHIP_SIGNATURE).PayloadBytes, PPIDMsg1.msgElements.GetMsgElement(MsgDecodedEnum.NR14_CERT_PUBKEY).PayloadBytes, PPIDMsg1.msgElements.GetMsgElement(MsgDecodedEnum.NR14_CHIP_ID).PayloadBytes) == true)
                                                    {
                                                        tcResult_KK1.UpdateTestResult(TestResult.PASS);
                                                        // Timing for the report comes from the first packet
                                                        // that makes up the authentication message.
                                                        ModuleHelper.Map_TestResult_Index_Timing(tcResult_KK1, PPIDMsg1.QiMsgs.First().GlobalPktIndex, PPIDMsg1.QiMsgs.First().dStartTime, PPIDMsg1.QiMsgs.First().dStopTime);
                                                        tcResult_KK1.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid", -1);
                                                        qITest.AddTest(tcResult_KK1);
                                                    }
                                                    else
                                                    {
                                                        tcResult_KK1.UpdateTestResult(TestResult.FAIL);
                                                        tcResult_KK1.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.", -1);
                                                        qITest.AddTest(tcResult_KK1);
                                                    }
                                                }
                                                else
                                                {
                                                    tcResult_KK1.UpdateTestResult(TestResult.FAIL);
                                                    tcResult_KK1.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.", -1);
                                                    qITest.AddTest(tcResult_KK1);
                                                }
                                            }
                                            else
                                            {
                                                tcResult_KK1.UpdateTestResult(TestResult.ERROR);
                                                tcResult_KK1.UpdateTestDesc("Key Response is not found in protocol, Verify setup and rerun.", -1);
                                                qITest.AddTest(tcResult_KK1);
                                            }

                                            QIMsg setPP_msg = null;
                                            // The chain goes on with Request_PP_SET whatever the
                                            // authentication outcome; only a missing PP_SET
                                            // request or reply stops the remaining voltage and
                                            // load steps.
                                            QIMsg PropPPSetMsg = ObjComm.objhelper.GetExpectedQIMessage(expQiPhase.qIMsgs, MsgType.MT_PROP_OR_CONF, MsgDecodedEnum.PROP_QUAVILOR_CARDIAC_INFO_PHONE_600_01,
                                                                 (byte)Proprietary_2_0.Request_PP_SET);
                                            if (PropPPSetMsg != null)
                                            {
                                                tcResult_K.UpdateTestResult(TestResult.PASS);
                                                ModuleHelper.Map_TestResult_Index_Timing(tcResult_K, PropPPSetMsg.GlobalPktIndex, PropPPSetMsg.dStartTime, PropPPSetMsg.dStopTime);
                                                // This time is formatted in milliseconds; the other
                                                // timestamps in this method use seconds.
                                                tcResult_K.UpdateTestDesc("Tester sent Request_PP_SET message at " + ModuleHelper.FormatTime(PropPPSetMsg.dStartTime, Units.Milli_Seconds), -1);

                                                qITest.AddTest(tcResult_K);
                                                setPP_msg = ObjComm.objhelper.GetQImessageResponse_PPDE(expQiPhase.qIMsgs, MsgType.MT_PROP_OR_CONF, PropPPSetMsg);

                                                if (setPP_msg != null)
                                                {
                                                    // The PP_SET reply is checked against
                                                    // MT_APP_TEST_CONF; once it is found, the
                                                    // rectified-voltage step follows whatever that
                                                    // verdict is.
                                                    ObjComm.objhelper.Verify_PPDE_2_0_Response(setPP_msg, MsgType.MT_APP_TEST_CONF, tcResult_PPSET, false);
                                                    qITest.AddTest(tcResult_PPSET);
                                                    int expectedVolt_mv = 11000;
                                                    // Finds the first assertion whose numeric type is
                                                    // 0xFFB and whose description contains "11000", the
                                                    // text of expectedVolt_mv.
                                                    AssersionMsg s2_element = qIvalidationhelper.FWassersionMsgs.Find(x => ((int)x.msgType) == 0xFFB && x.MsgDesc.Contains(expectedVolt_mv.ToString()));

                                                    if (s2_element != null)
                                                    {
                                                        double Vtoler=0,Vmv=0;
                                                        // Averages a measurement starting 0.1 after the
                                                        // assertion start. Vmv is reported as the measured
                                                        // millivolts, and the step passes on the assertion
                                                        // being present, not on the value.
                                                        AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, s2_element.dStartTime + 0.1, 2, out Vtoler, out Vmv); 

                                                        tcResult_L.UpdateTestResult(TestResult.PASS);
                                                        tcResult_L.UpdateTestDesc("TPR voltage is regulated to 11V, Measured value is: " + ModuleHelper.FormatVolt(Vmv, Units.MilliVoltage) + ", measured at: " + ModuleHelper.FormatTime(s2_element.dStartTime, Units.SECONDS), -1);
                                                        qITest.AddTest(tcResult_L);
                                                        // 700 mA is tried exactly, then across 686 to 714
                                                        // mA, which is 700 plus or minus 14, or 2 percent.
                                                        AssersionMsg asr700mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 700, EloadMode.DC_mode);

                                                        if (asr700mA == null)
                                                            asr700mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 686, 714, EloadMode.DC_mode);
                                                        if (asr700mA != null)
                                                        {
                                                            tcResult_M.UpdateTestDesc("Tester applied 700mA load current at " + ModuleHelper.FormatTime(asr700mA.dStartTime, Units.SECONDS), -1);
                                                            tcResult_M.UpdateTestResult(TestResult.PASS);
                                                            qITest.AddTest(tcResult_M);
                                                            // 1300 mA is tried exactly, then across 1274 to 1326
                                                            // mA, which is 1300 plus or minus 26, or 2 percent.
                                                            AssersionMsg asr1300mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 1300, EloadMode.DC_mode);

                                                            if (asr1300mA == null)
                                                                asr1300mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 1274, 1326, EloadMode.DC_mode);

                                                            if (asr1300mA != null)
                                                            {
                                                                tcResult_N.UpdateTestDesc("Tester applied 1300mA load current at " + ModuleHelper.FormatTime(asr1300mA.dStartTime, Units.SECONDS), -1);
                                                                tcResult_N.UpdateTestResult(TestResult.PASS);
                                                                qITest.AddTest(tcResult_N);


                                                                // Re-enables the mux and reads temperatures with the
                                                                // 1000 argument. The first value is treated as
                                                                // ambient for the final comparison.
                                                                ObjComm.objTester.ConfigureThermoMux(true);
                                                                List<float> t = ObjComm.objTester.GetCurrentTemperature(1000);
                                                                var temp1 = t[0]; var temp2 = t[1];

                                                                // Passes when the coil peak and ambient differ by
                                                                // less than 12 degrees either way. For example, 35.2
                                                                // against 24.0 gives 11.2 and passes, 36.5 gives
                                                                // 12.5 and fails, and exactly 12 also fails.
                                                                if (Math.Abs(TMax - temp1) < 12)
                                                                    tcResult_O.UpdateTestResult(TestResult.PASS);
                                                                else
                                                                    tcResult_O.UpdateTestResult(TestResult.FAIL);
                                                                // The "##.##" format rounds to two decimals and
                                                                // prints no leading zero, so 25.456 appears as 25.46
                                                                // and 0.5 as .5.
                                                                tcResult_O.UpdateTestDesc("Measured Coil temperature is  :" + TMax.ToString("##.##") + " deg.", -1);
                                                                tcResult_O.UpdateTestDesc("Measured Ambient temperature is  :" + temp1.ToString("##.##") + " deg.", -1);
                                                                qITest.AddTest(tcResult_O);
                                                            }
                                                            else
                                                            {
                                                                tcResult_N.UpdateTestDesc("Tester failed to apply 1300mA load current, verify the setup and rerun.", -1);
                                                                tcResult_N.UpdateTestResult(TestResult.ERROR);
                                                                qITest.AddTest(tcResult_N);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            tcResult_M.UpdateTestDesc("Tester failed to apply 700mA load current, verify the setup and rerun.", -1);

                                                            tcResult_M.UpdateTestResult(TestResult.ERROR);
                                                            qITest.AddTest(tcResult_M);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        tcResult_L.UpdateTestResult(TestResult.ERROR);
                                                        tcResult_L.UpdateTestDesc("TPR voltage is not regulated to 11V, verify the setup and rerun.", -1);
                                                        qITest.AddTest(tcResult_L);
                                                    }

                                                }
                                                else
                                                {
                                                    tcResult_PPSET.UpdateTestDesc("Response message PP_SET not found.", -1);
                                                    tcResult_PPSET.UpdateTestResult(TestResult.ERROR);
                                                    qITest.AddTest(tcResult_PPSET);
                                                }
                                            }
                                            else
                                            {
                                                tcResult_K.UpdateTestDesc("Tester failed to initiate Request_PP_SET.", -1);
                                                tcResult_K.UpdateTestResult(TestResult.ERROR);
                                                qITest.AddTest(tcResult_K);
                                            }
                                        }
                                        else
                                        {
                                            tcResult_J.UpdateTestResult(TestResult.ERROR);
                                            tcResult_J.UpdateTestDesc("Tester failed to send Request_PP_ID packet, verify the setup and rerun.", -1);
                                            qITest.AddTest(tcResult_J);
                                        }
                                    }
                                    else
                                    {
                                        tcResult_F.UpdateTestResult(TestResult.ERROR);
                                        tcResult_F.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.", -1);
                                        qITest.AddTest(tcResult_F);
                                    }
                                }
                                else
                                {
                                    tcResult_E.UpdateTestResult(TestResult.ERROR);
                                    tcResult_E.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.", -1);
                                    qITest.AddTest(tcResult_E);
                                }
                            }
                        }
                        else
                        {
                            tcResult_D.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.", -1);
                            tcResult_D.UpdateTestResult(TestResult.ERROR);
                            qITest.AddTest(tcResult_D);
                        }
                    }
                    else
                    {
                        // No power-transfer phase reached the 3360 span, so the whole case is
                        // ERROR and no sub-results are added.
                        qITest.UpdateTestResult(TestResult.ERROR);
                        qITest.UpdateTestDesc("BSUT failed to maintain Power Trasnfer phase for 1 hour, verify setup and re-run", -1);
                    }
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.ERROR);
                    qITest.UpdateTestDesc("Could not capture complete meassages, verify setup and re-run", -1);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex); }

            return IsTestCaseExecuted;
        }
        #endregion
        /// <summary>
        /// Builds the status descriptor handed to the long wait in ExecuteTestcase. It pairs
        /// control-error reception with operator texts for when communication has or has not been
        /// established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstMessageElement = new List<StatusMessageElement>();
            // Watches for ControlError packets, with texts for when the expected data is received
            // and when it is not. The false, 1 and 4 arguments are passed through as given.
            StatusMessageElement _statusElement1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.QI_ADV_INFO_SEC_ID_SENSOR_TEST_STATUS);
            _statusElement1.strReceivedExpData = "Tester established Communication with BSUT.";
            _statusElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstMessageElement.Add(_statusElement1);
            StatusMessage _statusMessage = new StatusMessage(lstMessageElement, 4);
            return _statusMessage;
        }
    }
}
