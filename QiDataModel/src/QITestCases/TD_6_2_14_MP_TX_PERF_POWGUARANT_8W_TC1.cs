/*
 * Runs one wireless-power transmitter test case on a tester: it drives the capture, then grades
 * what was recorded. ExecuteTestcase is the capture half. For an MP1 profile with enough potential
 * power, it establishes communication and a power signal, waits for the expected sequence of
 * status messages, and stores the captured packets as a QIvalidationhelper. ValidateTest is the
 * grading half and passes that stored capture to ValidateSubtestEPP1. That method takes the packet
 * window around the 84, 42, 24, 11, 6.8, 5.1 and 4.2 ohm load steps and checks control-error
 * packets between consecutive steps. It also checks the packets after the last step and the
 * rectified voltage. ExecuteTestcase must run before ValidateTest on the same instance, because
 * the capture list is the only state passed between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using AppFrameWork;
using TeldeVio;


namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase: ExecuteTestcase captures data into qIvalidationhelpers, ValidateTest
    /// reads it, and both write their outcome into testCase.TestResultObject rather than into their
    /// bool return values.
    /// </summary>
    class TD_6_2_14_MP_TX_PERF_POWGUARANT_8W_TC1 : iTestCase
    {
        /// <summary>
        /// Tester connection taken from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor;
        /// the ObjComm property and direct m_ObjComm uses in the validation code reach the same
        /// field.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase runs, since both outcome
        /// branches and the service start read testObj.TestId or testObj.TestResultObject.
        /// </summary>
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
        /// <summary>
        /// Filled by ExecuteTestcase and read by ValidateTest; it is never cleared, so a second run
        /// on the same instance appends and ValidateTest still grades only element 0, the first
        /// capture.
        /// </summary>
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
        }
        /// <summary>
        /// Creates an empty capture list so ValidateTest can safely check Count even when
        /// ExecuteTestcase skipped the capture.
        /// </summary>
        public TD_6_2_14_MP_TX_PERF_POWGUARANT_8W_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Writes a NOT_SUPPORTED result and description when the profile or power does not
        /// qualify; otherwise it performs the capture. The returned value is false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool rVal = false;
            // Enum.Equals resolves to the static object.Equals, so this compares the boxed profile
            // values; any profile other than MP1 goes to the base-profile NOT_SUPPORTED branch.
            if (Enum.Equals(QIHelper._dutProfile, DutProfile.MP1))
            {
                // The cast truncates toward zero, so any potentialPower value below 3 ends in
                // NOT_SUPPORTED; for example, 2.9 becomes 2 and is rejected, while 3.0 proceeds.
                if (!((int)ModuleHelper.potentialPower < 3))
                {
                    // The service is started before the selection check and stopped after it, so
                    // an unselected test still opens and closes the service but records no
                    // capture.
                    ObjComm.Start_Service(testObj.TestId, null);
                    // EstablishComm Cal Load Monitor power signal
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        // Configures the tester for the 5.8 V rectified-voltage coil setting used
                        // by every later step, before any user interaction is awaited.
                        ObjComm.StartTestCase_V_1_3(14, CoilType.Vrect_5_8, SectionID.IEEE_6_2_14_PtIdentification, true, true);
                        // Communication must first be confirmed by a valid ping, then after a
                        // short wait the power signal must start; the message wait below assumes
                        // both have happened.
                        ObjComm.Pol_UserInteractions(TestAction.UntilValidCommPing, CoilType.Ping, true, true);
                        ObjComm.WaitFor(500, null);
                        ObjComm.Pol_UserInteractions(TestAction.UntilValidPowerSignalStarted, CoilType.Vrect_5_8, true, true);
                        // Blocks until the status messages built by AddStatusMsgs_MP1A are seen or
                        // the five-minute delay expires, so this call sets the length of the
                        // capture.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP1A());
                        // Index 0 is the slot ValidateTest reads; the phase index argument is 0
                        // and the coil setting matches the one used to start the case.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), 0, CoilType.Vrect_5_8));
                    }
                    // Stops the service started above for both selected and unselected runs.
                    ObjComm.Stop_Service(testObj.TestId);
                }
                else
                {
                    // The result is set here, so ValidateTest later leaves it in place instead of
                    // overwriting it with BLOCKED.
                    testObj.TestResultObject.UpdateTestResult(TestResult.NOT_SUPPORTED);
                    testObj.TestResultObject.UpdateTestDesc("Testcase is applicable to BSUT's with Potential Power greater than 8W");

                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NOT_SUPPORTED);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return rVal;

        }
        /// <summary>
        /// Grades the capture left by ExecuteTestcase; the test result object carries the outcome
        /// and the method returns false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool rval = false;
            // In manual mode nothing is graded, and the result stays as ExecuteTestcase or the
            // operator left it.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no capture happened: the test was unselected, not
                // applicable, or the run was cut short.
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateSubtestEPP1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the sub-tests are attached, the result read from the same object is
                    // submitted again through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Keeps the NOT_SUPPORTED verdict from ExecuteTestcase; any other missing
                    // capture is reported as BLOCKED.
                    if (testCase.TestResultObject.TestResult != TestResult.NOT_SUPPORTED)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.BLOCKED);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }

                }
            }
            return rval;
        }
        /// <summary>
        /// Builds 17 sub-results and attaches them to testobj. The load-step sub-tests MP1 to MP8
        /// go in first, then MP17, MP10 to MP15, MP16 and MP9, so report order differs from
        /// numbering. Each step lookup depends on the step before it. A missing step blocks both
        /// its own sub-test and the control-error checks that need it as an endpoint.
        /// </summary>
        public bool ValidateSubtestEPP1(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool rval = false;

            // The number passed with each name is its sub-test index; changing names does not
            // affect the checks, but changing indices changes report numbering.
            QITestResult subtest_EAP1_MP1 = new QITestResult("TD 6_2_14 : Establish_Communication_with_BSUT_and_Regulate_Vr(5.8V) ", 1);
            QITestResult subtest_EAP1_MP2 = new QITestResult("TD 6_2_14 : Set TPR to 84ohms Load ", 2);
            QITestResult subtest_EAP1_MP3 = new QITestResult("TD 6_2_14 : Set TPR to 42ohms Load", 3);
            QITestResult subtest_EAP1_MP4 = new QITestResult("TD 6_2_14 : Set TPR to 24ohms Load", 4);
            QITestResult subtest_EAP1_MP5 = new QITestResult("TD 6_2_14 : Set TPR to 11ohms Load", 5);
            QITestResult subtest_EAP1_MP6 = new QITestResult("TD 6_2_14 : Set TPR to 6.8ohms Load", 6);
            QITestResult subtest_EAP1_MP7 = new QITestResult("TD 6_2_14 : Set TPR to 5.1ohms Load", 7);
            QITestResult subtest_EAP1_MP8 = new QITestResult("TD 6_2_14 : Set TPR to 4.2ohms Load", 8);
            QITestResult subtest_EAP1_MP9 = new QITestResult("TD 6_2_14 : Measured rectified voltage Vr", 9);
            // MP10 to MP15 share one name and are told apart only by index: each covers the
            // interval between two consecutive loads, from 84 to 42 through 5.1 to 4.2.
            QITestResult subtest_EAP1_MP10 = new QITestResult("TD 6_2_14 :Verify control error packets", 10);
            QITestResult subtest_EAP1_MP11 = new QITestResult("TD 6_2_14 :Verify control error packets", 11);
            QITestResult subtest_EAP1_MP12 = new QITestResult("TD 6_2_14 :Verify control error packets", 12);
            QITestResult subtest_EAP1_MP13 = new QITestResult("TD 6_2_14 :Verify control error packets", 13);
            QITestResult subtest_EAP1_MP14 = new QITestResult("TD 6_2_14 :Verify control error packets", 14);
            QITestResult subtest_EAP1_MP15 = new QITestResult("TD 6_2_14 :Verify control error packets", 15);
            // MP16 covers packets after the final 4.2 ohm step, and MP17 covers the interval from
            // the calibration load to the 84 ohm step.
            QITestResult subtest_EAP1_MP16 = new QITestResult("TD 6_2_14 :Verify control error packets after applying 4.2 ohms", 16);
            QITestResult subtest_EAP1_MP17 = new QITestResult("TD 6_2_14 :Verify control error packets before applying 84 ohms", 17);


            // The 5.8 passed here is the Vr target also named in MP1; if this check fails, only
            // MP1 is recorded, as BLOCKED, and no load step is examined.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(subtest_EAP1_MP1, QiPktData.QIPhaseControl, 5.8, 5, true))
            {
                testobj.AddTest(subtest_EAP1_MP1);
                //get the msgs we need from Power transfer to perform the test

                List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 4.2, 30);


                // The window comes from GetAppropiatePhasepackets, which returns the whole
                // power-transfer phase containing the 4.2 ohm step. An empty window means that
                // phase was not found, and only MP8 is then reported.
                if (qigarenteedpowermsgs.Count > 0)
                {
                    // QI packets are split from firmware messages so the control-error checks
                    // between load steps see only tester-to-BSUT traffic inside the window.
                    List<QIMsg> qieltrpls = new List<QIMsg>();
                    foreach (iMsg QIMSG in qigarenteedpowermsgs)
                    {
                        if (QIMSG.msgCategory == MsgCategory.QIMessage)
                        { qieltrpls.Add((QIMsg)QIMSG); }
                    }


                    // Cast throws if any FWMessage-category item in the window is not an
                    // AssersionMsg, so this relies on the capture keeping only that type under
                    // that category.
                    List<AssersionMsg> asrmMps = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.FWMessage).Cast<AssersionMsg>().ToList();

                    // Each step is looked up by its load with the previous step's load as the last
                    // argument, and -1 here for the first step. The sequence is 84, 42, 24, 11,
                    // 6.8, 5.1, 4.2.
                    AssersionMsg asr84ohms = m_ObjComm.objhelper.GetloadMessage(asrmMps, 84, EloadMode.Application_Of_ESR_Load, -1);

                    if (asr84ohms != null)
                    {
                        // Voltage and current channels are averaged from one time unit after the
                        // step begins over a 0.5 window; the same sampling is repeated for every
                        // later load step.
                        double dVvt84v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT1, asr84ohms.dStartTime + 1, 0.5d);
                        double dIvt84v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT2, asr84ohms.dStartTime + 1, 0.5d);

                        // A detected step is recorded as NOT_SUPPORTED, not PASS, together with
                        // its switch time, packet index mapping and a Load Resistance measurement;
                        // an undetected one is BLOCKED.
                        subtest_EAP1_MP2.UpdateTestResult(TestResult.NOT_SUPPORTED);
                        subtest_EAP1_MP2.UpdateTestDesc("TPR_MP1A Switched its load to 84ohms at: " + ModuleHelper.FormatTime(asr84ohms.dStartTime));

                        ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP2, asr84ohms.GlobalPktIndex, asr84ohms.dStartTime, asr84ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr84ohms.dStartTime.ToString(), "84", Measurement_Unit.Ohm, "None"));

                    }
                    else
                    {
                        subtest_EAP1_MP2.UpdateTestResult(TestResult.BLOCKED);
                        subtest_EAP1_MP2.UpdateTestDesc("TPR_MP1A could not switched its load to 84ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest_EAP1_MP2);

                    // Default calibration load used whenever the received-power branch below does
                    // not replace it.
                    double dfinalload = 4.205;
                    // Find returns null when no PropMsg was captured. The received power is then
                    // left as NaN, so the comparison below is false and the default load is kept.
                    QIMsg PMRmsg = QiPktData.qIMsgs.Find(x => x.msgType == MsgType.PropMsg);
                    double prmv = PMRmsg != null ? m_ObjComm.objhelper.GetQIdecodedElement(PMRmsg.iMsgElements, MsgDecodedEnum.Power_Meas_Received).DecodedVal : double.NaN;
                    // Half the decoded received power is compared against 8, and only below that
                    // is the load recomputed from the coil voltage.
                    if (prmv / 2 < 8)
                    {
                        // Load equals V squared over half the received power. If the coil-voltage
                        // string parses to 5.8 and the decoded power is 10, this is 33.64 / 5,
                        // about 6.73.
                        dfinalload = (Math.Pow(double.Parse(EnumHelper.GetCoilVoltageFromEnum(CoilType.Vrect_5_8)), 2) / (prmv / 2));
                    }
                    // Unlike the other step lookups, this searches the full FW assertion list
                    // rather than the windowed one, using the 84 ohm step and the computed
                    // calibration load.
                    AssersionMsg asrprvassrt = m_ObjComm.objhelper.GetPrevAssertionMessage(QiPktData.FWassersionMsgs, QiPktData.FWassersionMsgs.Count, 84, dfinalload, 2);
                    if (asrprvassrt != null)
                    {
                        if (asr84ohms != null)
                        {
                            // MP17 is checked against all captured QI packets, not the windowed
                            // qieltrpls list used by MP10 to MP15, because the calibration step
                            // can lie before the window.
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest_EAP1_MP17, QiPktData.qIMsgs, asrprvassrt, asr84ohms);
                        }
                        else
                        {
                            subtest_EAP1_MP17.UpdateTestDesc("Load 84 ohms was not applied");
                            subtest_EAP1_MP17.UpdateTestResult(TestResult.BLOCKED);
                        }
                    }
                    else
                    {
                        subtest_EAP1_MP17.UpdateTestDesc("Calibration load was not applied");
                        subtest_EAP1_MP17.UpdateTestResult(TestResult.BLOCKED);
                    }

                    // The lookup for 42 ohms passes 84 as the preceding load, so it depends on the
                    // 84 ohm step having been applied first.
                    AssersionMsg asr42ohms = m_ObjComm.objhelper.GetloadMessage(asrmMps, 42, EloadMode.Application_Of_ESR_Load, 84);
                    if (asr42ohms != null)
                    {
                        double dVvt42v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT1, asr42ohms.dStartTime + 1, 0.5d);
                        double dIvt42v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT2, asr42ohms.dStartTime + 1, 0.5d);

                        subtest_EAP1_MP3.UpdateTestResult(TestResult.NOT_SUPPORTED);
                        subtest_EAP1_MP3.UpdateTestDesc("TPR_MP1A Switched its load to 42ohms at:" + ModuleHelper.FormatTime(asr42ohms.dStartTime));

                        ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP3, asr42ohms.GlobalPktIndex, asr42ohms.dStartTime, asr42ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr42ohms.dStartTime.ToString(), "42", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        subtest_EAP1_MP3.UpdateTestResult(TestResult.BLOCKED);
                        subtest_EAP1_MP3.UpdateTestDesc("TPR_MP1A could not switched its load to 42ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest_EAP1_MP3);

                    // MP10 needs both endpoints; when both are missing, the description names the
                    // earlier one, 84 ohms.
                    if (asr84ohms != null)
                    {
                        if (asr42ohms != null)
                        {
                            // Control-error packets between the 84 and 42 ohm steps are graded by
                            // the helper, which writes MP10's result and description itself.
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest_EAP1_MP10, qieltrpls, asr84ohms, asr42ohms);
                        }
                        else
                        {
                            subtest_EAP1_MP10.UpdateTestDesc("Load 42ohms was not applied");
                            subtest_EAP1_MP10.UpdateTestResult(TestResult.BLOCKED);
                        }
                    }
                    else
                    {
                        subtest_EAP1_MP10.UpdateTestDesc("Load 84ohms was not applied");
                        subtest_EAP1_MP10.UpdateTestResult(TestResult.BLOCKED);
                    }
                    // 24 ohms is looked up after 42 ohms; MP11 below uses the same two-endpoint
                    // pattern as MP10.
                    AssersionMsg asr24ohms = m_ObjComm.objhelper.GetloadMessage(asrmMps, 24, EloadMode.Application_Of_ESR_Load, 42);
                    if (asr24ohms != null)
                    {

                        double dVvt24v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT1, asr24ohms.dStartTime + 1, 0.5d);
                        double dIvt24v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT2, asr24ohms.dStartTime + 1, 0.5d);

                        subtest_EAP1_MP4.UpdateTestResult(TestResult.NOT_SUPPORTED);
                        subtest_EAP1_MP4.UpdateTestDesc("TPR_MP1A Switched its load to 24ohms at:" + ModuleHelper.FormatTime(asr24ohms.dStartTime));

                        ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP4, asr24ohms.GlobalPktIndex, asr24ohms.dStartTime, asr24ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr24ohms.dStartTime.ToString(), "24", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        subtest_EAP1_MP4.UpdateTestResult(TestResult.BLOCKED);
                        subtest_EAP1_MP4.UpdateTestDesc("TPR_MP1A could not switched its load to 24ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest_EAP1_MP4);

                    if (asr42ohms != null)
                    {
                        if (asr24ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest_EAP1_MP11, qieltrpls, asr42ohms, asr24ohms);
                        }
                        else
                        {
                            subtest_EAP1_MP11.UpdateTestDesc("Load 24ohms was not applied");
                            subtest_EAP1_MP11.UpdateTestResult(TestResult.BLOCKED);
                        }
                    }
                    else
                    {
                        subtest_EAP1_MP11.UpdateTestDesc("Load 42ohms was not applied");
                        subtest_EAP1_MP11.UpdateTestResult(TestResult.BLOCKED);
                    }
                    // 11 ohms is looked up after 24 ohms; MP12 below grades the interval between
                    // them.
                    AssersionMsg asr11ohms = m_ObjComm.objhelper.GetloadMessage(asrmMps, 11, EloadMode.Application_Of_ESR_Load, 24);
                    if (asr11ohms != null)
                    {

                        double dVvt11v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT1, asr11ohms.dStartTime + 1, 0.5d);
                        double dIvt11v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT2, asr11ohms.dStartTime + 1, 0.5d);

                        subtest_EAP1_MP5.UpdateTestResult(TestResult.NOT_SUPPORTED);
                        subtest_EAP1_MP5.UpdateTestDesc("TPR_MP1A Switched its load to 11ohms at:" + ModuleHelper.FormatTime(asr11ohms.dStartTime));

                        ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP5, asr11ohms.GlobalPktIndex, asr11ohms.dStartTime, asr11ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr11ohms.dStartTime.ToString(), "11", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        subtest_EAP1_MP5.UpdateTestResult(TestResult.BLOCKED);
                        subtest_EAP1_MP5.UpdateTestDesc("TPR_MP1A could not switched its load to 11ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest_EAP1_MP5);

                    if (asr24ohms != null)
                    {
                        if (asr11ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest_EAP1_MP12, qieltrpls, asr24ohms, asr11ohms);
                        }
                        else
                        {
                            subtest_EAP1_MP12.UpdateTestDesc("Load 11ohms was not applied");
                            subtest_EAP1_MP12.UpdateTestResult(TestResult.BLOCKED);
                        }
                    }
                    else
                    {
                        subtest_EAP1_MP12.UpdateTestDesc("Load 24ohms was not applied");
                        subtest_EAP1_MP12.UpdateTestResult(TestResult.BLOCKED);
                    }

                    // 6.8 ohms is looked up after 11 ohms; MP13 below grades the interval between
                    // them.
                    AssersionMsg asr68ohms = m_ObjComm.objhelper.GetloadMessage(asrmMps, 6.8, EloadMode.Application_Of_ESR_Load, 11);
                    if (asr68ohms != null)
                    {

                        double dVvt68v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT1, asr68ohms.dStartTime + 1, 0.5d);
                        double dIvt68v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT2, asr68ohms.dStartTime + 1, 0.5d);

                        subtest_EAP1_MP6.UpdateTestResult(TestResult.NOT_SUPPORTED);
                        subtest_EAP1_MP6.UpdateTestDesc("TPR_MP1A Switched its load to 6.8ohms at:" + ModuleHelper.FormatTime(asr68ohms.dStartTime));

                        ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP6, asr68ohms.GlobalPktIndex, asr68ohms.dStartTime, asr68ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr68ohms.dStartTime.ToString(), "6.8", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        subtest_EAP1_MP6.UpdateTestResult(TestResult.BLOCKED);
                        subtest_EAP1_MP6.UpdateTestDesc("TPR_MP1A could not switched its load to 6.8ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest_EAP1_MP6);

                    if (asr11ohms != null)
                    {
                        if (asr68ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest_EAP1_MP13, qieltrpls, asr11ohms, asr68ohms);
                        }
                        else
                        {
                            subtest_EAP1_MP13.UpdateTestDesc("Load 6.8ohms was not applied");
                            subtest_EAP1_MP13.UpdateTestResult(TestResult.BLOCKED);
                        }
                    }
                    else
                    {
                        subtest_EAP1_MP13.UpdateTestDesc("Load 11ohms was not applied");
                        subtest_EAP1_MP13.UpdateTestResult(TestResult.BLOCKED);
                    }

                    // 5.1 ohms is looked up after 6.8 ohms; MP14 below grades the interval between
                    // them.
                    AssersionMsg asr51ohms = m_ObjComm.objhelper.GetloadMessage(asrmMps, 5.1, EloadMode.Application_Of_ESR_Load, 6.8);
                    if (asr51ohms != null)
                    {

                        double dVvt51v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT1, asr51ohms.dStartTime + 1, 0.5d);
                        double dIvt51v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT2, asr51ohms.dStartTime + 1, 0.5d);

                        subtest_EAP1_MP7.UpdateTestResult(TestResult.NOT_SUPPORTED);
                        subtest_EAP1_MP7.UpdateTestDesc("TPR_MP1A Switched its load to 5.1ohms at:" + ModuleHelper.FormatTime(asr51ohms.dStartTime));

                        ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP7, asr51ohms.GlobalPktIndex, asr51ohms.dStartTime, asr51ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr51ohms.dStartTime.ToString(), "5.1", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        subtest_EAP1_MP7.UpdateTestResult(TestResult.BLOCKED);
                        subtest_EAP1_MP7.UpdateTestDesc("TPR_MP1A could not switched its load to 5.1ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest_EAP1_MP7);

                    if (asr68ohms != null)
                    {
                        if (asr51ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest_EAP1_MP14, qieltrpls, asr68ohms, asr51ohms);
                        }
                        else
                        {
                            subtest_EAP1_MP14.UpdateTestDesc("Load 5.1ohms was not applied");
                            subtest_EAP1_MP14.UpdateTestResult(TestResult.BLOCKED);
                        }
                    }
                    else
                    {
                        subtest_EAP1_MP14.UpdateTestDesc("Load 6.8ohms was not applied");
                        subtest_EAP1_MP14.UpdateTestResult(TestResult.BLOCKED);
                    }

                    // This repeats the 4.2-after-5.1 lookup that GetAppropiatePhasepackets ran on
                    // the full assertion list, this time inside the windowed list.
                    AssersionMsg asr402ohms = m_ObjComm.objhelper.GetloadMessage(asrmMps, 4.2, EloadMode.Application_Of_ESR_Load, 5.1);
                    if (asr402ohms != null)
                    {

                        double dVvt402v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT1, asr402ohms.dStartTime + 1, 0.5d);
                        double dIvt402v = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT2, asr402ohms.dStartTime + 1, 0.5d);

                        subtest_EAP1_MP8.UpdateTestResult(TestResult.NOT_SUPPORTED);
                        subtest_EAP1_MP8.UpdateTestDesc("TPR_MP1A Switched its load to 4.2ohms at:" + ModuleHelper.FormatTime(asr402ohms.dStartTime));

                        ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP8, asr402ohms.GlobalPktIndex, asr402ohms.dStartTime, asr402ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr402ohms.dStartTime.ToString(), "4.2", Measurement_Unit.Ohm, "None"));
                    }
                    else
                    {
                        subtest_EAP1_MP8.UpdateTestResult(TestResult.BLOCKED);
                        subtest_EAP1_MP8.UpdateTestDesc("TPR_MP1A could not switched its load to 4.2ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(subtest_EAP1_MP8);

                    if (asr51ohms != null)
                    {
                        if (asr402ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(subtest_EAP1_MP15, qieltrpls, asr51ohms, asr402ohms);
                        }
                        else
                        {
                            subtest_EAP1_MP15.UpdateTestDesc("Load 4.2 ohms was not applied");
                            subtest_EAP1_MP15.UpdateTestResult(TestResult.BLOCKED);
                        }
                    }
                    else
                    {
                        subtest_EAP1_MP15.UpdateTestDesc("Load 5.1ohms was not applied");
                        subtest_EAP1_MP15.UpdateTestResult(TestResult.BLOCKED);
                    }


                    // The interval sub-tests are attached only after all step lookups finish, so
                    // they appear after MP2 to MP8 in the report.
                    testobj.AddTest(subtest_EAP1_MP17);
                    testobj.AddTest(subtest_EAP1_MP10);
                    testobj.AddTest(subtest_EAP1_MP11);
                    testobj.AddTest(subtest_EAP1_MP12);
                    testobj.AddTest(subtest_EAP1_MP13);
                    testobj.AddTest(subtest_EAP1_MP14);
                    testobj.AddTest(subtest_EAP1_MP15);

                    //Validation subtests subtest_EAP1_MP16
                    if (asr402ohms != null)
                    {
                        // Keeps control-error packets that start strictly after the 4.2 ohm step
                        // and strictly before the window's last stop time, so packets exactly on
                        // either boundary are excluded.
                        List<QIMsg> GetCEpktsafterFinalload = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.QIMessage && x.dStartTime > asr402ohms.dStartTime
                             && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).Cast<QIMsg>().ToList().FindAll(x => x.msgType == MsgType.ControlError);
                        // Fewer than 10 such packets fails MP16 at once, without searching for a
                        // run.
                        if (GetCEpktsafterFinalload.Count >= 10)
                        {
                            // The error values that count toward an acceptable run.
                            List<double> errorLimits = new List<double>() { -1, 0, 1 };
                            // The helper looks for a run of consecutive packets within the allowed
                            // error values, with 10 as the required length; the result is checked
                            // again for null and length below.
                            List<QIMsg> subLX = m_ObjComm.objhelper.GetMaxConsitiveCEVal(GetCEpktsafterFinalload, 10, errorLimits);
                            if (subLX != null)
                            {
                                if (subLX.Count >= 10)
                                {
                                    // The sub-test is mapped to the last packet of the run and
                                    // spans from the first packet's start to the last packet's
                                    // stop.
                                    ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP16, subLX.Last().GlobalPktIndex,
                                        subLX.First().dStartTime, subLX.Last().dStopTime);

                                    subtest_EAP1_MP16.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 sent after applying 4.2ohm");
                                    subtest_EAP1_MP16.UpdateTestResult(TestResult.NOT_SUPPORTED);

                                    //subtest_EAP1_MP9 verify rectified voltage after final load
                                    double dVrtz42ohm = 0;
                                    if (asr402ohms != null)
                                    {
                                        QIMsg CElast = subLX.Last();
                                        if (CElast != null)
                                        {
                                            // Vr is sampled from the VT2 channel in a 0.01 window
                                            // ending 0.04 before the last control-error packet of
                                            // the run, as the regulated value at the final load.
                                            dVrtz42ohm = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Rtdataflags.VT2, CElast.dStartTime - 0.04, 0.01d);
                                            // The window 5.51 to 6.09 equals 5.8 plus or minus 5
                                            // percent. A reading of 5.80 records NOT_SUPPORTED,
                                            // while 6.10 or 5.50 records BLOCKED; the limits
                                            // appear again in the description text.
                                            if (dVrtz42ohm < 5.51 || dVrtz42ohm > 6.09) subtest_EAP1_MP9.UpdateTestResult(TestResult.BLOCKED);
                                            else subtest_EAP1_MP9.UpdateTestResult(TestResult.NOT_SUPPORTED);
                                            subtest_EAP1_MP9.UpdateTestDesc("Measured voltage is " + ModuleHelper.FormatVolt(dVrtz42ohm) + " ,at " +
                                                ModuleHelper.FormatTime(CElast.dStartTime - 0.04) + " Limits[5.51v ~ 6.09v]");

                                            ModuleHelper.Map_TestResult_Index_Timing(subtest_EAP1_MP9, CElast.GlobalPktIndex, CElast.dStartTime - 0.04,
                                                CElast.dStopTime - 0.04);
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage",
                                                CElast.dStartTime.ToString(), dVrtz42ohm.ToString(), Measurement_Unit.Volt, "None"));
                                        }
                                        else
                                        {
                                            subtest_EAP1_MP9.UpdateTestDesc("BSUT could not regulate voltage at Final load");
                                            subtest_EAP1_MP9.UpdateTestResult(TestResult.BLOCKED);
                                        }
                                    }
                                }
                                else
                                {
                                    subtest_EAP1_MP16.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 4.2ohm");
                                    subtest_EAP1_MP16.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                subtest_EAP1_MP16.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 4.2ohm");
                                subtest_EAP1_MP16.UpdateTestResult(TestResult.FAIL);
                            }

                        }
                        else
                        {
                            subtest_EAP1_MP16.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 4.2ohm");
                            subtest_EAP1_MP16.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        subtest_EAP1_MP16.UpdateTestDesc("Tester failed to apply 4.2ohm");
                        subtest_EAP1_MP16.UpdateTestResult(TestResult.BLOCKED);
                    }
                    // MP16 is attached on every path, inside the non-empty window branch, with
                    // FAIL for too few or non-qualifying packets and BLOCKED when the 4.2 ohm step
                    // is missing.
                    testobj.AddTest(subtest_EAP1_MP16);

                


             // MP9 is attached even when the MP16 branch never set it; it then carries whatever
             // state the QITestResult constructor gave it.
             testobj.AddTest(subtest_EAP1_MP9);

                }
                else
                {
                    // Only MP8 is reported here, because an empty window means the power-transfer
                    // phase containing the final load could not be found.
                    subtest_EAP1_MP8.UpdateTestResult(TestResult.BLOCKED);
                    subtest_EAP1_MP8.UpdateTestDesc("BSUT removed power signal before applying final 4.2 ohms load");
                    testobj.AddTest(subtest_EAP1_MP8);

                }
            }
            else
            {
                // When communication at 5.8 V is not established, MP1 is the only sub-test
                // attached.
                subtest_EAP1_MP1.UpdateTestResult(TestResult.BLOCKED);
                subtest_EAP1_MP1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 5.8V ");
                testobj.AddTest(subtest_EAP1_MP1);
            }
            return rval;
        }

        /// <summary>
        /// Returns every captured message whose global index lies within the power-transfer phase
        /// that contains the Endload step. The list is empty when the step or a matching phase is
        /// missing.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> PmrdysgMsgs = new List<iMsg>();
            int indxstart = 0;
            int indxend = 0;

            // The preceding load is always 5.1 here, whatever Endload is, so the lookup succeeds
            // only when Endload directly follows a 5.1 ohm step.
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.Application_Of_ESR_Load, 5.1);

            if (assStartmsg != null)
            {
                // Phases are scanned in list order, and the first power-transfer phase holding a
                // QI packet later than the step wins.
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        // Find returns the first packet whose global index is past the step; null
                        // means the step happened after this phase ended.
                        QIMsg pwrtrngstrtmsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (pwrtrngstrtmsg != null)
                        {
                            // The whole phase is taken, from its first to its last packet, not
                            // just the part after the step. For example, with a step at index 500
                            // and a phase spanning 320 to 900, the window is 320 to 900, and it
                            // includes the earlier load steps.
                            indxstart = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            indxend = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                // Both bounds start at 0 and must be positive, so a phase whose first packet has
                // global index 0 also yields an empty result.
                if (indxstart > 0 && indxend > 0)
                {
                    //add all the qi and fw messages to PmrdysgMsgs list
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        // Bounds are inclusive and the order of allmgs is kept, which mixes QI and
                        // firmware messages that the caller later splits by category.
                        if (QiPktData.allmgs[i].GlobalPktIndex >= indxstart && QiPktData.allmgs[i].GlobalPktIndex <= indxend)
                        {
                            PmrdysgMsgs.Add(QiPktData.allmgs[i]);
                        }
                    }
                }
            }
            // An empty list rather than null is returned when nothing matched, which is why the
            // caller checks Count.
            return PmrdysgMsgs;
        }

        /// <summary>
        /// Lists the events ExecuteTestcase waits for: communication first, then the seven load
        /// steps from 84 down to 4.2 ohms. Each event carries the operator text shown once it is
        /// received.
        /// </summary>
        public StatusMessage AddStatusMsgs_MP1A()
        {
            List<StatusMessageElement> etlst = new List<StatusMessageElement>();

            // The only element with a not-received message is this first one, so it is the one
            // that prompts the operator to adjust the coil.
            StatusMessageElement QIPwrtxec = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.FDD_PktHeader, null);

            QIPwrtxec.strReceivedExpData = "Tester established Communication with BSUT.";
            QIPwrtxec.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            etlst.Add(QIPwrtxec);

            // Each load step uses the same cast message type and is told apart by EloadinOhms; the
            // third argument runs from 2 to 8 in the order the loads are applied.
            StatusMessageElement IntialLoadExcecute = new StatusMessageElement((MsgType)0x0FEC, true, 2, MsgDecodedEnum.FDD_PktHeader, null);
            IntialLoadExcecute.EloadinOhms = 84;
            IntialLoadExcecute.strReceivedExpData = ("Tester draws Load of 84 ohms.");
            etlst.Add(IntialLoadExcecute);

            StatusMessageElement subsequentLoadExcecute1 = new StatusMessageElement((MsgType)0x0FEC, true, 3, MsgDecodedEnum.FDD_PktHeader, null);
            subsequentLoadExcecute1.EloadinOhms = 42;
            subsequentLoadExcecute1.strReceivedExpData = ("Tester draws Load of 42 ohms.");
            etlst.Add(subsequentLoadExcecute1);

            StatusMessageElement subsequentLoadExcecute2 = new StatusMessageElement((MsgType)0x0FEC, true, 4, MsgDecodedEnum.FDD_PktHeader, null);
            subsequentLoadExcecute2.EloadinOhms = 24;
            subsequentLoadExcecute2.strReceivedExpData = ("Tester draws Load of 24 ohms.");
            etlst.Add(subsequentLoadExcecute2);

            StatusMessageElement subsequentLoadExcecute3 = new StatusMessageElement((MsgType)0x0FEC, true, 5, MsgDecodedEnum.FDD_PktHeader, null);
            subsequentLoadExcecute3.EloadinOhms = 11;
            subsequentLoadExcecute3.strReceivedExpData = ("Tester draws Load of 11 ohms.");
            etlst.Add(subsequentLoadExcecute3);

            StatusMessageElement subsequentLoadExcecute4 = new StatusMessageElement((MsgType)0x0FEC, true, 6, MsgDecodedEnum.FDD_PktHeader, null);
            subsequentLoadExcecute4.EloadinOhms = 6.8;
            subsequentLoadExcecute4.strReceivedExpData = ("Tester draws Load of 6.8 ohms.");
            etlst.Add(subsequentLoadExcecute4);

            StatusMessageElement subsequentLoadExcecute5 = new StatusMessageElement((MsgType)0x0FEC, true, 7, MsgDecodedEnum.FDD_PktHeader, null);
            subsequentLoadExcecute5.EloadinOhms = 5.1;
            subsequentLoadExcecute5.strReceivedExpData = ("Tester draws Load of 5.1 ohms.");
            etlst.Add(subsequentLoadExcecute5);

            StatusMessageElement subsequentLoadExcecute6 = new StatusMessageElement((MsgType)0x0FEC, true, 8, MsgDecodedEnum.FDD_PktHeader, null);
            subsequentLoadExcecute6.EloadinOhms = 4.2;
            subsequentLoadExcecute6.strReceivedExpData = ("Tester draws Load of 4.2 ohms, Monitor power signal for 120S.");
            etlst.Add(subsequentLoadExcecute6);

            // The 8 passed here equals the number of elements in the list, so compare it whenever
            // a step is added or removed.
            return new StatusMessage(etlst, 8);
        }
    }
}
