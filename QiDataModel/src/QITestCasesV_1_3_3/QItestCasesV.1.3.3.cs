/*
 * Runs a batch of Qi test cases against a tester and turns each captured message trace into
 * pass/fail sub-results. QItestEngine1_3_3 walks ModuleHelper.SelectedTestCaseList and finds by
 * reflection the iTestCase type whose simple name equals each case's enum name. It injects the
 * shared tester communication object and the case details, calls ExecuteTestcase, and calls
 * ValidateTest when the ping check allows. Each test class starts the tester service, drives the
 * tester through start, wireless-enable and ping steps, and waits for the messages listed by its
 * AddStatusMsgs. It then stores the captured messages in qIvalidationhelpers for ValidateTest to
 * read. Outcomes are reported through the case's TestResultObject, and the engine ignores the
 * boolean returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;
using DOCUMENT = MigraDocCore.DocumentObjectModel.Document;
using TelroTra;
using QiDataModel.QITestCases;
using QiDataModel.QITestCasesV_1_3_3.NFC;

namespace QiDataModel.QITestCasesV_1_3_3
{
    /// <summary>
    /// FFSK case that captures one tester session on the RPP coil; it differs from
    /// FFSK_Normal_Sequence only in passing 2 instead of 1 as the first argument of
    /// StartTestCase_V_1_3.
    /// </summary>
    internal class FFSK_Authentication_Sequence : iTestCase
    {
        /// <summary>
        /// Case details that the engine injects before calling ExecuteTestcase; every method below
        /// dereferences testCase, so it must be set before any of them runs.
        /// </summary>
        TestCaseDetails testObj = null;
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
        /// <summary>
        /// Capture buffer that ExecuteTestcase fills and ValidateTest reads at index 0; because the
        /// engine creates a fresh instance per case, it holds at most one entry per run.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }

        }
        public FFSK_Authentication_Sequence()
        {
            // The engine overwrites this through the ObjComm setter, so the object fetched here
            // serves only until injection.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start_Service and Stop_Service bracket the run under the test id whether or not the case
        /// is selected; only the selected path drives the tester and records a capture.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Steps run in this order: configure the tester for the section, enable the
                // wireless service (with the BPP coil type), pause through WaitFor(500), then ping
                // for the device on the RPP coil.
                ObjComm.StartTestCase_V_1_3(2, CoilType.COIL_RPP, SectionID.LPP_TYPE_A_ULTRALIGHT_3REGULAR_FFSK_SW,
                false, true, null, false);
                ObjComm.Pol_UserInteractions(TestAction.WIRELESS_SERVICE_ENABLED, CoilType.COIL_BPP, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PING_FOR_DEVICE_PRESENCE, CoilType.COIL_RPP, true, true);
                // Waits for the messages described by AddStatusMsgs, bounded by the timing
                // parameter named _10_MinutesDelay; the result of Getupdatedmsgs is stored next
                // however the wait ended, so validation judges the trace itself.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_RPP));
            
                
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retVal;
        }

        /// <summary>
        /// Does nothing in manual mode. Otherwise, with a capture it runs ValidateTest1 and
        /// re-applies the result. Without one it marks the case UNCERTAIN with a rerun hint, unless
        /// the case is already BLOCKER. For example, a case whose TestResultObject was not selected
        /// has no capture and ends UNCERTAIN.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            bool isTestvalidationsOffline = ModuleHelper.IsManualMode;
            if (!isTestvalidationsOffline)
            {
                if(qIvalidationhelpers.Count >0)
                {
                    retVal = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passing the object's own current result back to UpdateTestResult re-applies
                    // it after the sub-checks have run.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.TEST_RESULT_BLOCKER)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_UNCERTAIN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }

            }
            
            return retVal;
        }

        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MessageBox, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Describes what waitforvalidMsgs waits for: one POW message, with the text shown to the
        /// operator once it arrives and the prompt shown while it is missing. The count passed to
        /// StatusMessage equals the number of elements: 1 here, 2 in the NFC case.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageItems = new List<StatusMessageElement>();
            StatusMessageElement statusele1 = new StatusMessageElement(MsgType.POW, false, 1,MsgDecodedEnum.DETAILED);
            statusele1.strReceivedExpData = "Tester sent SRQ/FFSK packet.";
            statusele1.strNotreceivedExpData = "Tester yet to send SRQ/FFSK packet, please adjust the coil!";
            statusMessageItems.Add(statusele1);
            StatusMessage status = new StatusMessage(statusMessageItems, 1);
            return status;
        }
    }
    /// <summary>
    /// FFSK case identical to FFSK_Authentication_Sequence except that it passes 1 as the first
    /// argument of StartTestCase_V_1_3.
    /// </summary>
    internal class FFSK_Normal_Sequence : iTestCase
    {
        TestCaseDetails testObj = null;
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
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }

        }
        public FFSK_Normal_Sequence()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The leading 1 is the only difference from the authentication sequence, which
                // passes 2 here.
                ObjComm.StartTestCase_V_1_3(1, CoilType.COIL_RPP, SectionID.LPP_TYPE_A_ULTRALIGHT_3REGULAR_FFSK_SW,
                false, true, null, false);
                ObjComm.Pol_UserInteractions(TestAction.WIRELESS_SERVICE_ENABLED, CoilType.COIL_BPP, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PING_FOR_DEVICE_PRESENCE, CoilType.COIL_RPP, true, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_RPP));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retVal;
        }

        /// <summary>
        /// Same flow as the authentication sequence: skipped in manual mode, validated from the
        /// first capture, or set to UNCERTAIN when nothing was captured and the result is not
        /// BLOCKER.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            bool isTestvalidationsOffline = ModuleHelper.IsManualMode;
            if (!isTestvalidationsOffline)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                     retVal = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.TEST_RESULT_BLOCKER)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_UNCERTAIN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }

            }
            return retVal;
        }

        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MessageBox, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// One POW element and a count of 1, the same expectation as the authentication sequence.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageItems = new List<StatusMessageElement>();
            StatusMessageElement statusele1 = new StatusMessageElement(MsgType.POW, false, 1, MsgDecodedEnum.DETAILED);
            statusele1.strReceivedExpData = "Tester sent SRQ/FFSK packet.";
            statusele1.strNotreceivedExpData = "Tester yet to send SRQ/FFSK packet, please adjust the coil!";
            statusMessageItems.Add(statusele1);
            StatusMessage status = new StatusMessage(statusMessageItems, 1);
            return status;
        }
    }

    /// <summary>
    /// Sequential runner for the selected test cases, sharing one tester communication object
    /// across all of them.
    /// </summary>
    internal class QItestEngine1_3_3
    {
        /// <summary>
        /// Handed to every test instance through its ObjComm setter, so all cases drive the same
        /// tester connection object.
        /// </summary>
        private QI_TesterCommCfg ObjCommunication = null;

        public QItestEngine1_3_3()
        {
            ObjCommunication = QI_TesterCommCfg.GetTesterCommCfgObject(false);
        }

        /// <summary>
        /// Each case runs inside its own try block, so an exception is logged with the test id and
        /// the loop moves on to the next case. Only ModuleHelper.ForceStoptestCase ends the loop
        /// early.
        /// </summary>
        public bool ExecuteQiTestcases()
        {
            Qi_Controller qiController = new Qi_Controller();
            bool retVal = false;
            // Iterates by index over the shared selected list; deselected entries are skipped
            // before any tester work or logging.
            for (int caseIndex = 0; caseIndex < ModuleHelper.SelectedTestCaseList.Count; caseIndex++)
            {
                TestCaseDetails testObj = ModuleHelper.SelectedTestCaseList[caseIndex];
                try
                {
                    if (!testObj.IsSelected)
                        continue;

                    Assembly currentAssembly = Assembly.GetExecutingAssembly();
                    // Matches on the simple type name across every type in the assembly, so
                    // namespaces are ignored and the first match wins. An enum value with no
                    // matching class is silently skipped. For example, an enum value named
                    // FFSK_Normal_Sequence resolves to the FFSK_Normal_Sequence class.
                    Type testType = currentAssembly.GetTypes().FirstOrDefault(t => t.Name == testObj.TestCaseEnum.ToString());
                    if (testType == null)
                        continue;

                    // Cleared before each case so a skip flag left by the previous case does not
                    // carry over.
                    ModuleHelper.IsSkip_testCase = false;
                    // A fresh instance per case keeps each case's qIvalidationhelpers list empty
                    // at start; the cast requires every matched type to implement iTestCase or the
                    // exception ends this case in the catch below.
                    iTestCase testInstance = (iTestCase)Activator.CreateInstance(testType);
                    // Logs the start marker with the value true; the matching call further down
                    // passes false to close the entry.
                    ObjCommunication.DebugLogging(testObj.DisplayName, true, DateTime.Now.ToLongTimeString(), testObj);
                    testInstance.ObjComm = ObjCommunication;
                    testInstance.testCase = testObj;
                    // Clears the status window so messages from the previous case are not shown
                    // under this one.
                    StatusWindow.Clearresults();
                    ObjCommunication.UpdatetestCurrentStep("Test: " + testObj.TestId + ": Started");

                    // The power profile comes from the default value that EnumHelper reports for
                    // the case's enum member. An unsupported profile marks the case BLOCKER
                    // without running it.
                    SupportedPowerProfile powerProfile = (SupportedPowerProfile)EnumHelper.GetEnumDefaultValue(testObj.TestCaseEnum);
                    if (!ObjCommunication.GettestCaseSupprotStatus(powerProfile))
                    {
                        testObj.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_BLOCKER);
                        testObj.TestResultObject.UpdateTestDesc("Test case is not supported for :" + QIHelper._dutProfile.ToString() + " Power Profile");
                    }
                    else if (!ObjCommunication.objhelper.ValidateOptimumCoilCheckForExecution(testObj.TestResultObject))
                    {
                        // Start and stop times are set to the same instant, so a case skipped for
                        // missing coil data records zero duration. The operator sees a message
                        // box, and the same text goes into the description.
                        ModuleHelper.TestStartTime = DateTime.Now;
                        ModuleHelper.TestStopTime = DateTime.Now;
                        string coilMessage = string.Format("Optimum Coil Data is not updated for {0}", testObj.TestResultObject.TestCoilType);
                        FWAppObj.FWHost.ShowMessage(coilMessage, null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                        testObj.TestResultObject.UpdateTestDesc(string.Format("Optimum Coil Data is not updated for {0}", testObj.TestResultObject.TestCoilType));
                    }
                    else
                    {
                        // The timestamps bracket only ExecuteTestcase, so validation time is not
                        // counted.
                        ModuleHelper.TestStartTime = DateTime.Now;
                        testInstance.ExecuteTestcase();
                        ModuleHelper.TestStopTime = DateTime.Now;

                        // Removes any full-load resistance the case applied and clears the flag,
                        // so the next case starts without it.
                        if (QIHelper.IsFullLoadResistanceApplied)
                        {
                            qiController.FullLoadResistance(false, 0);
                            QIHelper.IsFullLoadResistanceApplied = false;
                        }

                        // When test_Skipvalidation is set, both validation and the sub-result
                        // roll-up below are bypassed.
                        if (!QIHelper.test_Skipvalidation)
                        {
                            // ValidateTest and ValidateSSCheck run only when CheckPingInTrace
                            // accepts the captured trace.
                            if (ObjCommunication.objhelper.CheckPingInTrace(testObj.TestResultObject, testInstance.qIvalidationhelpers))
                            {
                                testInstance.ValidateTest();
                                ObjCommunication.objhelper.ValidateSSCheck(testObj.TestResultObject, testInstance.qIvalidationhelpers);
                            }

                            // Feeds each selected sub-result into the parent through
                            // UpdateTestResult, in list order; unselected sub-results do not
                            // affect the parent.
                            for (int subIndex = 0; subIndex < testObj.TestResultObject.TestList.Count; subIndex++)
                            {
                                if (testObj.TestResultObject.TestList[subIndex].m_IsSelected)
                                    testObj.TestResultObject.UpdateTestResult(testObj.TestResultObject.TestList[subIndex].TestResult);
                            }
                        }
                    }

                    ObjCommunication.DebugLogging(testObj.DisplayName, false, DateTime.Now.ToLongTimeString(), testObj);
                    // On a forced stop the parent result is overwritten directly with UNCERTAIN,
                    // and the remaining cases in the list are not run.
                    if (ModuleHelper.ForceStoptestCase)
                    {
                        testObj.TestResultObject.TestResult = TestResult.TEST_RESULT_UNCERTAIN;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MessageBox, "QiTestEngine133 -> ExecuteQiTestcases() " + testObj.TestId + " " + ex);
                }
            }
            return retVal;
        }
    }

}
namespace QiDataModel.QITestCasesV_1_3_3.NFC
{
    /// <summary>
    /// NFC case that first asks the operator whether the PTx qualifies. If it does, the case
    /// captures an RPP session with a shorter wait and checks the GRQ/XCAP exchange.
    /// </summary>
    public class TD_8_3_32_PTX_CPX_NEG_S09_NFC_001 : iTestCase
    {
        TestCaseDetails testObj = null;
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
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }

        }
        public TD_8_3_32_PTX_CPX_NEG_S09_NFC_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            // A No answer marks the case BLOCKER and records no capture; ValidateTest then leaves
            // that result alone because its no-capture branch excludes BLOCKER.
            DialogResult result = FWAppObj.FWHost.ShowMessage("Does PTx does not support NFC object protection and supports GRQ/xcap packet ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
            if (result == DialogResult.Yes)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase_V_1_3(1, CoilType.COIL_RPP, SectionID.LPP_TYPE_A_ULTRALIGHT_SIMPLE_BLE_ROBUST,
                    true, true, null, false, -1, true, 0, false, false);
                    ObjComm.Pol_UserInteractions(TestAction.WIRELESS_SERVICE_ENABLED, CoilType.COIL_BPP, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.PING_FOR_DEVICE_PRESENCE, CoilType.COIL_RPP, true, true);
                    // Uses the timing parameter named _2_MinutesDelay instead of the ten-minute
                    // one used by the FFSK cases.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_RPP));

                }
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_BLOCKER);
                testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to PTx's don't supports NFC object protection and supports GRQ/xcap packet");
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return retVal;
        }

        /// <summary>
        /// Parameterless entry point called by the engine; it hands the parent result and the first
        /// capture to the two-argument overload below.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            bool isTestvalidationsOffline = ModuleHelper.IsManualMode;
            if (!isTestvalidationsOffline)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testObj.TestResultObject.TestResult != TestResult.TEST_RESULT_BLOCKER)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_UNCERTAIN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return retVal;
        }
        /// <summary>
        /// Validation logic in this method
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Builds six sub-results numbered 0 to 5, but adds to qITest only those the flow
            // reaches. If the first request check finds a match, only qiTest1 is added. On the
            // full path the addition order is qiTest1, qiTest3 to qiTest6, and then qiTest2.
            bool retVal = false;
            try
            {
                QITestResult qiTest1 = new QITestResult("TD_8_3_32 : Replace GRQ/CAP with GRQ/XCAP", 0);
                QITestResult qiTest2 = new QITestResult("TD_8_3_32 : Verify Response for GRQ/XCAP", 1);
                QITestResult qiTest3 = new QITestResult("TD_8_3_32 : Verify Reserved bits in XCAP", 2);
                QITestResult qiTest4 = new QITestResult("TD_8_3_32 : Verify TPS in XCAP", 3);
                QITestResult qiTest5 = new QITestResult("TD_8_3_32 : Verify TDE in XCAP", 4);
                QITestResult qiTest6 = new QITestResult("TD_8_3_32 : Verify TDS in XCAP", 5);
                // Find returns the first GeneralRequest in capture order whose first element value
                // is 0x31; the first element is read for every GeneralRequest the search visits.
                QIMsg _respGrqCAP = qIvalidationhelper.qIMsgs.Find(x=>x.msgType==MsgType.GeneralRequest && x.iMsgElements[0].ParamValue == 0x31);
                if(_respGrqCAP==null)
                {
                    // With no such request, qiTest1 is recorded as BLOCKER with the replacement
                    // text before the search for the 0x32 request begins.
                    qiTest1.UpdateTestResult(TestResult.TEST_RESULT_BLOCKER);
                    qiTest1.UpdateTestDesc("GRQ/CAP is replaced with GRQ/XCAP");
                    qITest.AddTest(qiTest1);
                    QIMsg grqXCapMsg = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.GeneralRequest && x.iMsgElements[0].ParamValue == 0x32);
                    if(grqXCapMsg !=null)
                    {
                        qiTest2.UpdateTestDesc("Tester sent GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqXCapMsg.dStartTime, Units.inMilliseconds));
                        // Looks up the tester's reply to that request through
                        // GetQImessageResponse, decoded as XCAP; a null result means no reply was
                        // found.
                        QIMsg xcapRespMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, grqXCapMsg, MsgDecodedEnum.XCAP);
                        if (xcapRespMsg != null)
                        {
                            if(xcapRespMsg.msgType == MsgType.XCAP)
                            {
                                // When the reply type is XCAP, qiTest2 is set to BLOCKER and the
                                // four field checks below run against that reply.
                                qiTest2.UpdateTestResult(TestResult.TEST_RESULT_BLOCKER);
                                qiTest2.UpdateTestDesc("Response received for GRQ/XCAP packet is XCAP at " + ModuleHelper.FormatTime(xcapRespMsg.dStartTime, Units.inMilliseconds));
                                // Checks that the element at index 0 holds 0 in Byte1, decoded as
                                // RESERVED.
                                ObjComm.objhelper.VerifyImsgElementValueForSpecificByte(qiTest3, xcapRespMsg, 0, MsgDecodedEnum.RESERVED, ByteInd.Byte1);
                                qITest.AddTest(qiTest3);
                                // Each of the three VerifyXCAP calls places 0 in a different one
                                // of the last three positions and -1 in the rest, giving one field
                                // check per sub-result.
                                ObjComm.objhelper.VerifyXCAP(qiTest4, xcapRespMsg, -1, 0, -1, -1);
                                qITest.AddTest(qiTest4);
                                ObjComm.objhelper.VerifyXCAP(qiTest5, xcapRespMsg, -1, -1, 0, -1);
                                qITest.AddTest(qiTest5);
                                ObjComm.objhelper.VerifyXCAP(qiTest6, xcapRespMsg, -1, -1, -1, 0);
                                qITest.AddTest(qiTest6);
                            }
                            else
                            {
                                // A reply of any other type makes qiTest2 an ERROR, and the four
                                // field checks are never added.
                                qiTest2.UpdateTestResult(TestResult.TEST_RESULT_ERROR);
                                qiTest2.UpdateTestDesc("XCAP Response is not received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqXCapMsg.dStartTime, Units.inMilliseconds));
                            }
                            // Timing and packet index map to the reply message for both reply
                            // types; when there is no reply, they map to the request instead.
                            ModuleHelper.Map_TestResult_Index_Timing(qiTest2, xcapRespMsg.GlobalPktIndex, xcapRespMsg.dStartTime, xcapRespMsg.dStopTime);
                            qITest.AddTest(qiTest2);
                            
                            
                          
                        }
                        else
                        {
                            qiTest2.UpdateTestResult(TestResult.TEST_RESULT_UNCERTAIN);
                            qiTest2.UpdateTestDesc("No Response received for GRQ/XCAP packet at " + ModuleHelper.FormatTime(grqXCapMsg.dStartTime, Units.inMilliseconds));
                            ModuleHelper.Map_TestResult_Index_Timing(qiTest2, grqXCapMsg.GlobalPktIndex, grqXCapMsg.dStartTime, grqXCapMsg.dStopTime);
                            qITest.AddTest(qiTest2);
                        }
                    }
                    else
                    {
                        qiTest2.UpdateTestResult(TestResult.TEST_RESULT_UNCERTAIN);
                        qiTest2.UpdateTestDesc("Tester failed to send GRQ/XCAP packet");
                        qITest.AddTest(qiTest2);
                    }
                   
                }
                else
                {
                    // When the 0x31 request is present, qiTest1 becomes UNCERTAIN, is tied to that
                    // packet's timing, and no further checks run.
                    qiTest1.UpdateTestResult(TestResult.TEST_RESULT_UNCERTAIN);
                    qiTest1.UpdateTestDesc("GRQ/CAP is observed at " + ModuleHelper.FormatTime(_respGrqCAP.dStartTime, Units.inMilliseconds));
                    ModuleHelper.Map_TestResult_Index_Timing(qiTest1, _respGrqCAP.GlobalPktIndex, _respGrqCAP.dStartTime, _respGrqCAP.dStopTime);
                    qITest.AddTest(qiTest1);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by a helper, is logged with the test id, and
                // the sub-results added up to that point stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MessageBox, testObj.TestId + " --> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Two expected messages, a GeneralRequest decoded as XCAP followed by an XCAP message; the
        /// third arguments 1 and 2 follow that order, and the total passed to StatusMessage is 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageItems = new List<StatusMessageElement>();
            StatusMessageElement statusele2 = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.XCAP);
            statusele2.strReceivedExpData = "Tester sent GRQ/xcap packet.";
            statusele2.strNotreceivedExpData = "Tester yet to send GRQ/xcap packet!";
            statusMessageItems.Add(statusele2);
            StatusMessageElement statusele1 = new StatusMessageElement(MsgType.XCAP, false, 2, MsgDecodedEnum.XCAP);
            statusele1.strReceivedExpData = "BSUT sent XCAP packet.";
            statusele1.strNotreceivedExpData = "BSUT yet to send XCAP packet!";
            statusMessageItems.Add(statusele1);
            StatusMessage status = new StatusMessage(statusMessageItems, 2);
            return status;
        }
    }
    
}
