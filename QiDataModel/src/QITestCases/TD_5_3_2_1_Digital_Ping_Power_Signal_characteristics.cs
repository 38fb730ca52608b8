/*
 * Runs a digital-ping compliance test in up to four subtests, each with a different test coil (5,
 * 6, 7, 8), and grades the transmitter's operating frequency and the receiver's rectified voltage.
 * ExecuteTestcase starts the tester for each selected subtest, waits for an operating-frequency
 * report, and appends a snapshot of the captured messages to qIvalidationhelpers. In manual mode
 * each snapshot is graded at once. Otherwise ValidateTest later walks the list in order, so it
 * must run after ExecuteTestcase on the same instance. ValidateSubtest does the grading: one
 * frequency check against a per-transmitter window and one voltage check against a per-coil range.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using TelroTra;
using System.Management;
using System.Runtime.Serialization.Json;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
#endregion

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test case plugged in through iTestCase. All results are written into
    /// testCase.TestResultObject; the bool returns of the public methods carry no outcome.
    /// </summary>
    public class TD_5_3_2_1_Digital_Ping_Power_Signal_characteristics : iTestCase
    {

        #region private variables
        /// <summary>
        /// Tester link, set by the constructor. It carries the message streams, the timing
        /// constants and the helper used to look up frequency and ping messages.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase runs, because that method reads
        /// TestId and TestList from it first.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Grows by one entry for each subtest whose tester interaction succeeded, in execution
        /// order. Nothing here clears it, so a second run on the same instance adds entries after
        /// the old ones.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Properties
        /// <summary>
        /// Holds the subtest list. ExecuteTestcase reads indices 0 to 3, and ValidateTest finds
        /// entries by subtest enum.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// The setter can replace the tester link that the constructor fetched. Every later tester
        /// call goes through this property or its field.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Use this to pass the validation msgs which were collected on consoles.
        /// Same msgs needs to be validated during report generation.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the validation list empty, so the first subtest's snapshot lands at index 0.
        /// </summary>
        public TD_5_3_2_1_Digital_Ping_Power_Signal_characteristics()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Each selected subtest follows the same sequence: start the tester with its coil, poll
        /// user interactions, wait, fetch timing, wait for a frequency report, and store the
        /// message snapshot. The method returns false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            try
            {
                // Paired with Stop_Service after the catch block. The catch swallows exceptions,
                // so the service is stopped even when a subtest throws.
                ObjComm.Start_Service(testObj.TestId);

                #region TP/TX/BV/105 | Digital Ping Power Signal characteristics - Operating Frequency & Rectified Voltage.

                #region Assumption
                /// 1) Previosly valid 105khz digital ping is capated.
                #endregion

                if (testCase.TestResultObject.TestList.Count > 3)
                {
                    ///Instructions to User.
                    string instructionmsg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 40ms of BSUT Digital Ping.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
                    string strinstructionmsg1 = "Update Measured Rectified Voltage values ";

                    // [5.3.2.1.4(3.c) - 5.3.2.1.4(3.a).Verify the f(op) is - 105 kHz[90 kHz~93kHz for TP05]] .
                    double dvalueat3secs = 0, dvalueat3secs1 = 0;
                    double vrectalline = -1;

                    // The enclosing guard requires more than three entries, which keeps the fixed
                    // indices 0 to 3 in range. Subtest 0 uses TestCoil_5 and is graded as Test_3a.
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        ObjComm.StartTestCase(6, 1, CoilType.TestCoil_5, false, true);
                        ObjComm.Pol_UserInteractions((TeldeVio.TestAction)TestAction.moreless, CoilType.TestCoil_5, true);

                        //Wait For Vrect in console
                        ObjComm.WaitFor(500, null, false, ObjComm.iFWmsupdateCount, null, false);
                        // Only a true result here lets the subtest go on. On false, no snapshot is
                        // stored, so ValidateTest never grades this subtest and its result is left
                        // as it was.
                        bool bres = ObjComm.Pol_UserInteractions((TeldeVio.TestAction)TestAction.GetAtTime, CoilType.TestCoil_5, true);
                        if (bres)
                        {
                            // Manual mode only shows the operator the measurement instructions.
                            // Automatic mode blocks until the status message from AddStatusMsgs is
                            // satisfied or the two-minute delay runs out.
                            if (ModuleHelper.IsManualMode)
                                FWAppObj.FWHost.ShowMessage(instructionmsg, this.testObj.TestCaseEnum.ToString());
                            else
                            {
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                                ///check for certain time,if sts is available then no need to remove the coil.
                                double dfrequencyat4sec;
                                // A null result means no operating-frequency report is in the
                                // tester's list. The operator is then asked to reseat the coil,
                                // and the wait is repeated once; there is no further retry.
                                if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dfrequencyat4sec) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then click OK.", ModuleHelper.AppName);
                                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }
                            // A skipped subtest is marked NA, but its snapshot is still stored
                            // below. ValidateTest later turns NA into INCOMPLETE instead of
                            // grading it.
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.NA);
                                testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", (int)TestResultDesc.Desc1);
                            }

                            // Snapshot of the messages captured so far, tagged with the subtest
                            // enum and coil. ValidateTest dispatches on these two tags.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), testCase.TestResultObject.TestList[0].m_SubtestEnum, CoilType.TestCoil_5));

                            // Manual mode grades right away, so ValidateTest does nothing for
                            // manual runs.
                            if (ModuleHelper.IsManualMode)
                            {
                                // Validate the b2bmsgcoll
                                QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3a);
                                ValidateSubtest(testResult, qIvalidationhelpers[0], qIvalidationhelpers[0].coilType_TPR, dvalueat3secs, dvalueat3secs1);
                                // If Find returned null, this dereference throws. The outer catch
                                // then logs it, and the remaining subtests are skipped.
                                testCase.TestResultObject.UpdateTestResult(testResult.TestResult);
                            }
                        }

                    }

                    // Subtest 1 uses TestCoil_6 and is graded as Test_3b. The sequence is the same
                    // as subtest 0.
                    if (testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        ///start PKIN phase for 3b.
                        ObjComm.StartTestCase(6, 1, CoilType.TestCoil_6, false, true);
                        ObjComm.Pol_UserInteractions((TeldeVio.TestAction)TestAction.moreless, CoilType.TestCoil_5, true);

                        //Wait For Vrect in console
                        ObjComm.WaitFor(500, null, false, ObjComm.iFWmsupdateCount, null, false);
                        bool bres = ObjComm.Pol_UserInteractions((TeldeVio.TestAction)TestAction.GetAtTime, CoilType.TestCoil_6, true);
                        if (bres)
                        {
                            if (ModuleHelper.IsManualMode)
                                FWAppObj.FWHost.ShowMessage(instructionmsg, this.testObj.TestCaseEnum.ToString());
                            else
                            {
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                                ///check for certain time,if sts is available then no need to remove the coil.
                                double dfrequencyat4sec;
                                if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dfrequencyat4sec) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then click OK.", ModuleHelper.AppName);
                                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.NA);
                                testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped", (int)TestResultDesc.Desc1);
                            }

                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), testCase.TestResultObject.TestList[1].m_SubtestEnum, CoilType.TestCoil_6));

                            if (ModuleHelper.IsManualMode)
                            {
                                // Validate the b2bmsgcoll
                                QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3b);
                                // Count - 1 selects the snapshot just added for this subtest,
                                // whatever earlier subtests stored.
                                ValidateSubtest(testResult, qIvalidationhelpers[qIvalidationhelpers.Count - 1], qIvalidationhelpers[qIvalidationhelpers.Count - 1].coilType_TPR, dvalueat3secs, dvalueat3secs1);
                                testCase.TestResultObject.UpdateTestResult(testResult.TestResult);
                            }
                        }

                    }

                    // Subtest 2 uses TestCoil_7 and is graded as Test_3c. It pauses before
                    // starting the tester, as subtest 3 does.
                    if (testCase.TestResultObject.TestList[2].m_IsSelected)
                    {
                        ///start PKIN phase for 3c.
                        ObjComm.WaitFor(500, null, false, 0, null, false);
                        ObjComm.StartTestCase(6, 1, CoilType.TestCoil_7, false, true);
                        ObjComm.Pol_UserInteractions((TeldeVio.TestAction)TestAction.moreless, CoilType.TestCoil_5, true);

                        //Wait For Vrect in console
                        ObjComm.WaitFor(500, null, false, ObjComm.iFWmsupdateCount, null, false);
                        bool bres = ObjComm.Pol_UserInteractions((TeldeVio.TestAction)TestAction.GetAtTime, CoilType.TestCoil_7, true);
                        if (bres)
                        {
                            if (ModuleHelper.IsManualMode)
                                FWAppObj.FWHost.ShowMessage(instructionmsg, this.testObj.TestCaseEnum.ToString());
                            else
                            {
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                                ///check for certain time,if sts is available then no need to remove the coil.
                                double dfrequencyat4sec;
                                if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dfrequencyat4sec) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then Click OK.", ModuleHelper.AppName);
                                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[2].UpdateTestResult(TestResult.NA);
                                testCase.TestResultObject.TestList[2].UpdateTestDesc("Testcase is skipped", (int)TestResultDesc.Desc1);
                            }

                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), testCase.TestResultObject.TestList[2].m_SubtestEnum, CoilType.TestCoil_7));

                            if (ModuleHelper.IsManualMode)
                            {
                                // Validate the b2bmsgcoll
                                QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3c);
                                ValidateSubtest(testResult, qIvalidationhelpers[qIvalidationhelpers.Count - 1], qIvalidationhelpers[qIvalidationhelpers.Count - 1].coilType_TPR, dvalueat3secs, dvalueat3secs1);
                                testCase.TestResultObject.UpdateTestResult(testResult.TestResult);
                            }
                        }

                    }

                    // Subtest 3 uses TestCoil_8 and is graded as Test_3d. In ValidateSubtest it is
                    // held to the same 3 V to 9 V range as coils 5 and 6.
                    if (testCase.TestResultObject.TestList[3].m_IsSelected)
                    {
                        ///start PKIN phase for 3d.
                        ObjComm.WaitFor(500, null, false, 0, null, false);
                        ObjComm.StartTestCase(6, 1, CoilType.TestCoil_8, false, true);
                        ObjComm.Pol_UserInteractions((TeldeVio.TestAction)TestAction.moreless, CoilType.TestCoil_5, true);

                        //Wait For Vrect in console
                        ObjComm.WaitFor(500, null, false, ObjComm.iFWmsupdateCount, null, false);
                        bool bres = ObjComm.Pol_UserInteractions((TeldeVio.TestAction)TestAction.GetAtTime, CoilType.TestCoil_8, true);
                        if (bres)
                        {
                            if (ModuleHelper.IsManualMode)
                                FWAppObj.FWHost.ShowMessage(instructionmsg, this.testObj.TestCaseEnum.ToString());
                            else
                            {
                                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                                ///check for certain time,if sts is available then no need to remove the coil.
                                double dfrequencyat4sec;
                                if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out dfrequencyat4sec) == null)
                                {
                                    FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and Place the coil then click OK.", ModuleHelper.AppName);
                                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                            }
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[3].UpdateTestResult(TestResult.NA);
                                testCase.TestResultObject.TestList[3].UpdateTestDesc("Testcase is skipped", (int)TestResultDesc.Desc1);
                            }

                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), testCase.TestResultObject.TestList[3].m_SubtestEnum, CoilType.TestCoil_8));

                            if (ModuleHelper.IsManualMode)
                            {
                                // Validate the b2bmsgcoll
                                QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3d);
                                ValidateSubtest(testResult, qIvalidationhelpers[qIvalidationhelpers.Count - 1], qIvalidationhelpers[qIvalidationhelpers.Count - 1].coilType_TPR, dvalueat3secs, dvalueat3secs1);
                                testCase.TestResultObject.UpdateTestResult(testResult.TestResult);
                            }
                        }
                    }

                    // Closing pause after the last subtest, before the service is stopped.
                    ObjComm.WaitFor(500, null, false, 0, null, false);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception ends the run at the subtest that threw. Earlier results and
                // snapshots are kept, and the error is only logged.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "5.3.2.1-> ExecuteTestcase () :  _ " + ex?.ToString());
            }
            // Runs after the try/catch on every path, balancing Start_Service.
            ObjComm.Stop_Service(testObj.TestId);
            return ret;
        }

        /// <summary>
        /// Grades the snapshots stored by ExecuteTestcase in automatic mode. It does nothing in
        /// manual mode, because those subtests were graded during execution. It always returns
        /// false.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;


            // Only automatic runs are graded here; the manual flag is read again at this point.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no subtest passed its tester interaction, or none was
                // selected. The whole test is then marked INCOMPLETE.
                if (qIvalidationhelpers.Count > 0)
                {
                    for (int index = 0; index < qIvalidationhelpers.Count; index++)
                    {
                        if (qIvalidationhelpers[index].CompSubtestEnum == ComplianceSubtestEnum.Test_3a)
                        {
                            QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3a);
                            // NA here comes from the skip flag set in ExecuteTestcase. It is
                            // upgraded to INCOMPLETE, and the subtest is not graded.
                            if (testResult.TestResult == TestResult.NA)
                                testResult.TestResult = TestResult.INCOMPLETE;
                            else
                            {
                                // Passing -1 for both values makes ValidateSubtest read the
                                // frequency from the tester message and the voltage from the
                                // chart. Two snapshots with the same enum each add their checks to
                                // the same result.
                                ValidateSubtest(testResult, qIvalidationhelpers[index], qIvalidationhelpers[index].coilType_TPR, -1,-1);
                                testCase.TestResultObject.UpdateTestResult(testResult.TestResult);
                            }
                        }

                        if (qIvalidationhelpers[index].CompSubtestEnum == ComplianceSubtestEnum.Test_3b)
                        {
                            QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3b);
                            if (testResult.TestResult == TestResult.NA)
                                testResult.TestResult = TestResult.INCOMPLETE;
                            else
                            {
                                ValidateSubtest(testResult, qIvalidationhelpers[index], qIvalidationhelpers[index].coilType_TPR, -1, -1);
                                testCase.TestResultObject.UpdateTestResult(testResult.TestResult);
                            }
                        }

                        if (qIvalidationhelpers[index].CompSubtestEnum == ComplianceSubtestEnum.Test_3c)
                        {
                            QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3c);
                            if (testResult.TestResult == TestResult.NA)
                                testResult.TestResult = TestResult.INCOMPLETE;
                            else
                            {
                                ValidateSubtest(testResult, qIvalidationhelpers[index], qIvalidationhelpers[index].coilType_TPR, -1, -1);
                                testCase.TestResultObject.UpdateTestResult(testResult.TestResult);
                            }
                        }

                        if (qIvalidationhelpers[index].CompSubtestEnum == ComplianceSubtestEnum.Test_3d)
                        {
                            QITestResult testResult = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_3d);
                            if (testResult.TestResult == TestResult.NA)
                                testResult.TestResult = TestResult.INCOMPLETE;
                            else
                            {
                                ValidateSubtest(testResult, qIvalidationhelpers[index], qIvalidationhelpers[index].coilType_TPR, -1, -1);
                                testCase.TestResultObject.UpdateTestResult(testResult.TestResult);
                            }
                        }
                    }
                }
                else
                {
                    // Reached only in automatic mode with no stored snapshots.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", (int)TestResultDesc.DescNone);
                }
            }

            return ret;
        }

        /// <summary>
        /// Adds up to two checks to qITestResult: frequency always, and voltage only once the
        /// frequency is known. dRefVolt and doperFreq are read only in manual mode; the -1 defaults
        /// make a manual call end as INCOMPLETE. It always returns false, and exceptions are logged
        /// without being rethrown.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITestResult, QIvalidationhelper QIpacketcollector, CoilType coilType, double dRefVolt = -1, double doperFreq = -1)
        {
            bool ret = false;

            try
            {
                // The two checks carry the fixed ids Test_3a and Test_3b, whichever subtest is
                // graded. Only the voltage label names the coil.
                QITestResult chktestResult = new QITestResult("5.3.2.1.4(3.a) : Measure F(op) of AC signal ", (int)ComplianceSubtestEnum.Test_3a);
                QITestResult chktestResult1 = new QITestResult("5.3.2.1.4(3.b) : Measure V(r) of DC signal #" + coilType, (int)ComplianceSubtestEnum.Test_3b);

                List<QIMsg> qIMsgs = QIpacketcollector.qIMsgs;
                List<AssersionMsg> assersionMsgs = QIpacketcollector.FWassersionMsgs;

                // Finds the BSUT digital-ping message in the snapshot. Its iMsgInd is then passed
                // to the frequency lookup.
                QIMsg currentMsg = ObjComm.objhelper.GetQImessage(qIMsgs, true, MsgType.BSUTPingCounts, MsgCategory.ID020102, 0, 0);
                if (currentMsg != null)
                {
                    double dvaluefop = -1;
                    AssersionMsg assersionMsgfop = null;
                    double dOperational_freq = -1;
                    if (ModuleHelper.IsManualMode)
                        dvaluefop = doperFreq;
                    // Runs in both modes. Even with an operator-supplied frequency, a missing
                    // tester report ends the check as INCOMPLETE.
                    assersionMsgfop = m_ObjComm.objhelper.GetFrequencymsg(assersionMsgs, currentMsg.iMsgInd, out dOperational_freq);

                    // A null frequency message means the tester never reported one, so only the
                    // frequency check is recorded as Incomplete and the voltage check is not
                    // added. In manual mode the message only places the operator's values.
                    if (assersionMsgfop == null)
                    {
                        chktestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        chktestResult.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", (int)TestResultDesc.DescNone);
                        qITestResult.AddTest(chktestResult);
                        return false;
                    }
                    else if (!ModuleHelper.IsManualMode)
                        dvaluefop = assersionMsgfop.F_operatingFreq_KHz;

                    // Catches a manual call that kept the -1 default, or a tester report of -1.
                    // Either way the voltage check is skipped.
                    if (dvaluefop == -1)
                    {
                        chktestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        chktestResult.UpdateTestDesc("Tester Failed to measure Frequency, Verify signal and re-run if required", (int)TestResultDesc.DescNone);
                        qITestResult.AddTest(chktestResult);
                        return false;
                    }

                    // Both bounds are exclusive. With a table window of 100 to 110, a reading of
                    // 105.2 passes, while exactly 110 or exactly 100 fails.
                    if (dvaluefop > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && dvaluefop < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
                        chktestResult.UpdateTestResult(TestResult.PASS);
                    else
                        chktestResult.UpdateTestResult(TestResult.FAIL);
                    // "###.##" prints at most two decimals, so 105.234 appears as "105.23". The
                    // timestamp comes from the frequency message, in both modes.
                    chktestResult.UpdateTestDesc("Transmitter Operating Frequency is : " + dvaluefop.ToString("###.##") + "KHz, Limit[" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                    qITestResult.AddTest(chktestResult);

                    ///[5.3.2.1.4(3.c/3.a) -  Vr not out of range for 5sec after 40ms] - 3~9V range.
                    double dvalue6sec = -1;
                    // In automatic mode, the out value from GetFrequencymsg goes into the argument
                    // position where dValidateRectifiedVoltage passes a timestamp, with a 0.01
                    // window.
                    if (ModuleHelper.IsManualMode)
                        dvalue6sec = dRefVolt;
                    else
                        dvalue6sec = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTChart.Rectified_Voltage, dOperational_freq, 0.01);



                    // Voltage bounds are inclusive, so a reading exactly at either limit passes.
                    // Out of range is graded INCOMPLETE, not FAIL.
                    if (coilType == CoilType.TestCoil_5)
                    {
                        if (dvalue6sec < (double)TPRRectifiedVoltage.RtVtg_3 || dvalue6sec > (double)TPRRectifiedVoltage.RtVtg_9)
                        {
                            chktestResult1.UpdateTestResult(TestResult.INCOMPLETE);
                            chktestResult1.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvalue6sec, Units.V) + "Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                        }
                        else
                        {
                            chktestResult1.UpdateTestResult(TestResult.PASS);
                            chktestResult1.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvalue6sec, Units.V) + "Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                        }
                    }
                    else if (coilType == CoilType.TestCoil_6)
                    {
                        if (dvalue6sec < (double)TPRRectifiedVoltage.RtVtg_3 || dvalue6sec > (double)TPRRectifiedVoltage.RtVtg_9)
                        {
                            chktestResult1.UpdateTestResult(TestResult.INCOMPLETE);
                            chktestResult1.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvalue6sec, Units.V) + "Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                        }
                        else
                        {
                            chktestResult1.UpdateTestResult(TestResult.PASS);
                            chktestResult1.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvalue6sec, Units.V) + "Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                        }
                    }
                    else if (coilType == CoilType.TestCoil_7)
                    {
                        // Coil 7 allows the wider upper limit that its description prints as 15 V.
                        // A reading such as 12 V passes here but would be INCOMPLETE for coils 5,
                        // 6 or 8.
                        if (dvalue6sec < (double)TPRRectifiedVoltage.RtVtg_3 || dvalue6sec > (double)TPRRectifiedVoltage.RtVtg_15)
                        {
                            chktestResult1.UpdateTestResult(TestResult.INCOMPLETE);
                            chktestResult1.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 15V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvalue6sec, Units.V) + "Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                        }
                        else
                        {
                            chktestResult1.UpdateTestResult(TestResult.PASS);
                            chktestResult1.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 15V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvalue6sec, Units.V) + "Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                        }
                    }
                    else if (coilType == CoilType.TestCoil_8)
                    {
                        // For a coil type other than these four, no branch runs, and the voltage
                        // check is added with no result set.
                        if (dvalue6sec < (double)TPRRectifiedVoltage.RtVtg_3 || dvalue6sec > (double)TPRRectifiedVoltage.RtVtg_9)
                        {
                            chktestResult1.UpdateTestResult(TestResult.INCOMPLETE);
                            chktestResult1.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvalue6sec, Units.V) + "Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                        }
                        else
                        {
                            chktestResult1.UpdateTestResult(TestResult.PASS);
                            chktestResult1.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(dvalue6sec, Units.V) + "Measured at " + ModuleHelper.FormatTime(assersionMsgfop.dStartTime, Units.SEC), (int)TestResultDesc.DescNone);
                        }
                    }
                    // Added only after a frequency check that completed; the early returns above
                    // never reach this line.
                    qITestResult.AddTest(chktestResult1);
                }
                else
                {
                    // Without a digital-ping message the frequency check fails outright, and no
                    // voltage check is added.
                    chktestResult.UpdateTestResult(TestResult.FAIL);
                    chktestResult.UpdateTestDesc("BSUT could not initiated Digital Ping, verify capture and re-run if required.", (int)TestResultDesc.DescNone);
                    qITestResult.AddTest(chktestResult);
                }

            }
            catch (Exception ex)
            {

                // Logged with the coil type so the failing subtest can be identified. Checks added
                // before the exception stay in qITestResult.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "5.3.2.1-> ValidateSubtest () : " + coilType + " _ " + ex?.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Scans for a BasePktTxStrt message immediately followed by a Pingphase_EndTme message. It
        /// returns the averaged rectified voltage 40 ms after the start message ends, and reports
        /// that instant through dmeasuredTime. It returns -1 with time 0 when no pair qualifies.
        /// </summary>
        double dValidateRectifiedVoltage(List<QIMsg> qIMsgs, out double dmeasuredTime)
        {
            double drectvtg = -1;
            dmeasuredTime = 0;
            // The bound Count - 1 keeps index + 1 in range. An empty list gives a bound of -1, so
            // the loop is skipped and -1 is returned; a null list throws.
            for (int index = 0; index < qIMsgs.Count - 1; index++)
            {
                if (qIMsgs[index].msgType == MsgType.BasePktTxStrt)
                {
                    if (index + 1 < qIMsgs.Count)
                    {
                        if (qIMsgs[index + 1].msgType == MsgType.Pingphase_EndTme)
                        {
                            double dtimemeasured = qIMsgs[index + 1].dStopTime - qIMsgs[index].dStartTime;
                            // The pair's span runs from the start message's dStartTime to the end
                            // message's dStopTime. With a start at 1.000 and an end at 1.050, the
                            // span is 0.050, which qualifies; at 1.030 it would be skipped.
                            if (dtimemeasured >= 0.042)
                            {
                                // Averages the chart over a 1 ms window at the start message's
                                // dStopTime plus 40 ms. The break means only the first qualifying
                                // pair is used.
                                drectvtg = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTChart.Rectified_Voltage, qIMsgs[index].dStopTime + QIProtocolTimeParams._40ms, QIProtocolTimeParams._1ms);
                                dmeasuredTime = qIMsgs[index].dStopTime + QIProtocolTimeParams._40ms;
                                break;
                            }
                        }
                    }
                }
            }

            // Still -1 when no pair qualified, which the caller can tell apart from a real voltage
            // reading.
            return drectvtg;
        }

        #endregion

        /// <summary>
        /// Builds the wait condition used in automatic mode: a single element expecting an
        /// OperatingFreq message. It is built fresh on each call, so every wait starts from a new
        /// object.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stsMsgelements = new List<StatusMessageElement>();
            // The two strings set below are the texts for a received and a not-yet-received
            // report; the second asks the operator to adjust the coil.
            StatusMessageElement stsMsgelement = new StatusMessageElement(MsgType.OperatingFreq, true, (int)Exactcompare.greaterthanequalto);
            stsMsgelement.strReceivedExpData = "Tester measured Operating Frequency.";
            stsMsgelement.strNotreceivedExpData = "Tester yet to measure Operating Frequency, please adjust the coil !";
            stsMsgelements.Add(stsMsgelement);
            // The same compare mode is applied at the message level as on the element.
            return new StatusMessage(stsMsgelements, (int)Exactcompare.greaterthanequalto);
        }
    }
}
