/*
 * Runs and judges a ping-termination test made of five subtests. In each subtest the tester sends
 * one kind of packet after a digital ping, and the code times how soon the BSUT remove signal
 * settles. ExecuteTestcase starts the tester service and runs each selected subtest through
 * m_ObjComm, appending every capture to the _qivalidation list. ValidateTest later walks that list
 * and routes each capture by its subtest enum to the matching ValidateSubtestN method; in manual
 * mode the same methods also run right after capture. Each ValidateSubtestN locates phases and
 * packets in the capture and checks a 40 ms ± 0.25 ms send time, an 11-bit preamble, a
 * packet-specific property and a 48 ms or 29 ms settling limit, adding QITestResult children to
 * the subtest's result.
 */
using System;
using AppFrameWork;
using System.Collections.Generic;
using TelroTra;
using System.Windows.Forms;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase, so a caller sets testCase, calls ExecuteTestcase to drive the tester
    /// and collect captures, then calls ValidateTest to turn those captures into pass, fail or
    /// abort results.
    /// </summary>
    public class TD_5_3_2_4_Digital_Ping_termination : iTestCase
    {
        /// <summary>
        /// Holds the test description and its result tree. It must be assigned before
        /// ExecuteTestcase or ValidateTest runs, since both read testObj.TestId or TestResultObject
        /// and the backing field starts as null.
        /// </summary>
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
        /// <summary>
        /// Communication and helper object used for every tester action and for all phase and
        /// packet lookups in the validate methods; the constructor fills it, and the setter can
        /// replace it.
        /// </summary>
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

        /// <summary>
        /// Captures gathered by ExecuteTestcase, one entry per selected subtest, in the order the
        /// subtests ran; ValidateTest reads this same list.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return this._qivalidation;
            }
            set
            {
                this._qivalidation = value;
            }
        }

        #region Declarations
        /// <summary>
        /// Set in the constructor; all StartTestCase, WaitFor, Pol_UserInteractions and objhelper
        /// calls below go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase; it is null until the setter runs.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Backing field for qIvalidationhelpers; the constructor replaces the null with an empty
        /// list so Add and Count work from the start.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        /// <summary>
        /// Prepares the two pieces of state the run needs: the tester communication object and an
        /// empty capture list.
        /// </summary>
        public TD_5_3_2_4_Digital_Ping_termination() // Constructor
        {
            // The false argument is passed through unchanged; what it selects is decided inside
            // GetTesterCommCfgObject.
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starting empty lets ValidateTest tell "nothing captured" (Count == 0) apart from a
            // run that produced captures.
            this._qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Drives up to five subtests in order 0 to 4, each only when its entry in TestList is
        /// selected. Per subtest it starts the tester case, waits for the tester to act, records
        /// the capture into _qivalidation and, in manual mode with a good status, validates at
        /// once. Any exception inside the try is logged, and the service is still stopped
        /// afterwards.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // The returned value stays at this initial false on every path through the method.
            bool res = false;

            try
            {
                // put interface timeout to 95s
                m_ObjComm.Start_Service(testObj.TestId, null, false, 95);

                // Subtests index TestList[0] through TestList[4], so the list needs at least five
                // entries; with four or fewer nothing runs and only the service start and stop
                // happen.
                if (this.testCase.TestResultObject.TestList.Count > 4)
                {
                    string uiStr;
                    string updatestr;
                    // Value passed to ValidateSubtestN in manual mode as the measured settling
                    // time. It stays 0 here, and 0 fails the "greater than 0" settling check in
                    // each validate method.
                    double input_value = 0;

                    #region 5.3.2.4(1.a) PingTerm1

                    // Subtest 1: the tester sends a proprietary packet 0x28 after the digital
                    // ping, and the settling time is checked against 48 ms in ValidateSubtest1.
                    if (this.testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        // Update UI Message here
                        uiStr = "Monitor Picoscope application and measure Tpingterm1 Time interval from header byte of Proprietary packet 0x28 to 50% stable value of " +
                        "BSUT remove signal.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;

                        updatestr = "Update Measured Tpingterm1 Time ";

                        // The first two arguments select tester case 9, step 1; the later blocks
                        // use steps 2 to 5 with the same case, so the step number is what picks
                        // the packet the tester sends.
                        this.m_ObjComm.StartTestCase(9, 1, CoilType.PRIMARY_COIL, false, true);
                        // GUI_Validation is issued before the load-removal request on every
                        // subtest; its return value is not used.
                        this.m_ObjComm.Pol_UserInteractions(TestAction.GUI_Validation, CoilType.PRIMARY_COIL, true);
                        this.m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        // The status from the load-removal request decides whether the block waits
                        // for messages and whether manual-mode validation runs; the capture is
                        // appended to _qivalidation whatever the status.
                        bool status = this.m_ObjComm.Pol_UserInteractions(TestAction.RemoveLoad_For_Stable_Vout, CoilType.PRIMARY_COIL, true);
                        if (status)
                        {
                            // In manual mode an operator dialog replaces the automatic wait; in
                            // automatic mode waitforvalidMsgs watches for the message built by
                            // AddStatusMsgs6, bounded by the 2-minute delay setting.
                            if (ModuleHelper.IsManualMode)
                            {
                                FWAppObj.FWHost.ShowMessage(uiStr, (testObj.TestCaseEnum).ToString(),
                                MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1,
                                MessageBoxOptions.DefaultDesktopOnly, true, null);
                            }
                            else
                            {
                                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._2_MinutesDelay,
                                              m_ObjComm.iFWmsupdateCount, this.AddStatusMsgs6());
                            }
                            // IsSkip_testCase is read after the wait, so a skip chosen during the
                            // wait marks only this subtest as SKIPPED; ValidateTest later turns
                            // SKIPPED into TEST_ABORT.
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                this.testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                this.testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }

                        // Getupdatedmsgs supplies the messages gathered for this step; tagging
                        // them with Test_6 is what lets ValidateTest route them back to
                        // ValidateSubtest1.
                        this._qivalidation.Add(new QIvalidationhelper(this.m_ObjComm.Getupdatedmsgs(),
                            ComplianceSubtestEnum.Test_6, CoilType.PRIMARY_COIL));

                        // Immediate validation needs both manual mode and a successful
                        // load-removal status; otherwise the capture waits for ValidateTest.
                        if (ModuleHelper.IsManualMode && status)
                        {
                            // The result entry is found by subtest enum, not by list position, so
                            // it matches even if TestList is ordered differently from the blocks
                            // here.
                            QITestResult testreuslt = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_6);
                            // Index 0 holds this capture when the list was empty before this
                            // block, as it is after the constructor.
                            this.ValidateSubtest1(testreuslt, this._qivalidation[0], input_value);
                        }
                    }
                    #endregion
                    #region 5.3.2.4(1.a) PingTerm2

                    // Subtest 2: the tester sends a Signal Strength packet with a deliberately
                    // wrong checksum, checked by ValidateSubtest2 with a 48 ms settling limit.
                    if (this.testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        // Update UI Message here
                        uiStr = "Monitor Picoscope application and measure Tpingterm2 Time interval from header byte of" +
                        " Signal Strength to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values.";

                        updatestr = "Update Measured Tpingterm2 Time ";

                        // Reset before each subtest so a manual value can never carry over from an
                        // earlier block.
                        input_value = 0;
                        this.m_ObjComm.StartTestCase(9, 2, CoilType.PRIMARY_COIL, false, true);
                        this.m_ObjComm.Pol_UserInteractions(TestAction.GUI_Validation, CoilType.PRIMARY_COIL, true);

                        this.m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        bool status = this.m_ObjComm.Pol_UserInteractions(TestAction.RemoveLoad_For_Stable_Vout, CoilType.PRIMARY_COIL, true);

                        // Same flow as subtest 1, except that the operator dialog also appends
                        // updatestr and the automatic wait uses AddStatusMsgs6a.
                        if (status)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                // Show Message to  User
                                FWAppObj.FWHost.ShowMessage(uiStr + updatestr, (this.testObj.TestCaseEnum).ToString(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly, true, null);
                            }
                            else
                            {
                                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._2_MinutesDelay,
                                    m_ObjComm.iFWmsupdateCount, this.AddStatusMsgs6a());
                            }
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                this.testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.SKIPPED);
                                this.testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }
                        // Tagged Test_6a so ValidateTest sends it to ValidateSubtest2.
                        this._qivalidation.Add(new QIvalidationhelper(this.m_ObjComm.Getupdatedmsgs(),
                            ComplianceSubtestEnum.Test_6a, CoilType.PRIMARY_COIL));

                        if (ModuleHelper.IsManualMode && status)
                        {
                            QITestResult testreuslt = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_6a);
                            // The last entry is the capture added just above for this subtest.
                            this.ValidateSubtest2(testreuslt, this._qivalidation[this._qivalidation.Count - 1], input_value);
                        }
                    }
                    #endregion
                    #region 5.3.2.4(1.a) PingTerm3

                    // Subtest 3: the tester sends the packet the code looks up as FullPower1001
                    // (reported as proprietary 0x18), checked by ValidateSubtest3 with a 29 ms
                    // settling limit.
                    if (this.testCase.TestResultObject.TestList[2].m_IsSelected)
                    {
                        // Update UI Message here
                        uiStr = "Monitor Picoscope application and measure Tpingterm3 Time interval from header byte" +
                        " of Proprietary Packet to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values.";

                        updatestr = "Update Measured Tpingterm3 Time ";

                        input_value = 0;

                        // Unlike subtests 1 and 2, blocks 3 to 5 also wait before StartTestCase,
                        // putting a pause between the previous subtest and this one.
                        this.m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        this.m_ObjComm.StartTestCase(9, 3, CoilType.PRIMARY_COIL, false, true);
                        this.m_ObjComm.Pol_UserInteractions(TestAction.GUI_Validation, CoilType.PRIMARY_COIL, true);

                        this.m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        bool status = this.m_ObjComm.Pol_UserInteractions(TestAction.RemoveLoad_For_Stable_Vout, CoilType.PRIMARY_COIL, true);

                        if (status)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                // Show Message to  User
                                FWAppObj.FWHost.ShowMessage(uiStr + updatestr, (this.testObj.TestCaseEnum).ToString(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly, true, null);
                            }
                            else
                            {
                                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._2_MinutesDelay,
                                    m_ObjComm.iFWmsupdateCount, this.AddStatusMsgs7a());
                            }
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                this.testCase.TestResultObject.TestList[2].UpdateTestResult(TestResult.SKIPPED);
                                this.testCase.TestResultObject.TestList[2].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }

                        this._qivalidation.Add(new QIvalidationhelper(this.m_ObjComm.Getupdatedmsgs(),
                            ComplianceSubtestEnum.Test_7a, CoilType.PRIMARY_COIL));

                        if (ModuleHelper.IsManualMode && status)
                        {
                            QITestResult testreuslt = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_7a);
                            // The last entry is the capture added just above for this subtest.
                            this.ValidateSubtest3(testreuslt, this._qivalidation[this._qivalidation.Count - 1], input_value);
                        }
                    }
                    #endregion
                    #region 5.3.2.4(1.a) PingTerm4 - EPT
                    // Subtest 4: the tester sends End Power Transfer, and ValidateSubtest4 also
                    // checks that its reason code is 0x01.
                    if (this.testCase.TestResultObject.TestList[3].m_IsSelected)
                    {
                        // Update UI Message here
                        uiStr = "Monitor Picoscope application and measure Tpingterm4 Time interval from header byte of End Power Transfer to 50% stable value of " +
                        "BSUT remove signal.," + Environment.NewLine + "Update Measured values.";

                        updatestr = "Update Measured Tpingterm4 Time ";

                        input_value = 0;

                        // Same pre-start wait as subtest 3; the rest of the block differs only in
                        // step number 4, AddStatusMsgs7b and the Test_7b tag.
                        this.m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        this.m_ObjComm.StartTestCase(9, 4, CoilType.PRIMARY_COIL, false, true);
                        this.m_ObjComm.Pol_UserInteractions(TestAction.GUI_Validation, CoilType.PRIMARY_COIL, true);

                        this.m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        bool status = this.m_ObjComm.Pol_UserInteractions(TestAction.RemoveLoad_For_Stable_Vout, CoilType.PRIMARY_COIL, true);

                        if (status)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                // Show Message to  User
                                FWAppObj.FWHost.ShowMessage(uiStr + updatestr, (this.testObj.TestCaseEnum).ToString(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly, true, null);
                            }
                            else
                            {
                                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._2_MinutesDelay,
                                    m_ObjComm.iFWmsupdateCount, this.AddStatusMsgs7b());
                            }
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                this.testCase.TestResultObject.TestList[3].UpdateTestResult(TestResult.SKIPPED);
                                this.testCase.TestResultObject.TestList[3].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }

                        this._qivalidation.Add(new QIvalidationhelper(this.m_ObjComm.Getupdatedmsgs(),
                            ComplianceSubtestEnum.Test_7b, CoilType.PRIMARY_COIL));

                        if (ModuleHelper.IsManualMode && status)
                        {
                            QITestResult testreuslt = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_7b);
                            // The last entry is the capture added just above for this subtest.
                            this.ValidateSubtest4(testreuslt, this._qivalidation[this._qivalidation.Count - 1], input_value);
                        }
                    }
                    #endregion
                    #region 5.3.2.4(1.a) PingTerm5
                    // Subtest 5: the tester sends a Control Error packet, checked by
                    // ValidateSubtest5 with a 29 ms settling limit.
                    if (this.testCase.TestResultObject.TestList[4].m_IsSelected)
                    {
                        // Update UI Message here
                        uiStr = "Monitor Picoscope application and measure Tpingterm4 Time interval from header byte of Control Error Packet to 50% stable value of " +
                        "BSUT remove signal.," + Environment.NewLine + "Update Measured values.";

                        updatestr = "Update Measured Tpingterm4 Time ";

                        input_value = 0;

                        this.m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        this.m_ObjComm.StartTestCase(9, 5, CoilType.PRIMARY_COIL, false, true);
                        this.m_ObjComm.Pol_UserInteractions(TestAction.GUI_Validation, CoilType.PRIMARY_COIL, true);

                        this.m_ObjComm.WaitFor(500, null, false, 0, null, false);
                        bool status = this.m_ObjComm.Pol_UserInteractions(TestAction.RemoveLoad_For_Stable_Vout, CoilType.PRIMARY_COIL, true);

                        if (status)
                        {
                            if (ModuleHelper.IsManualMode)
                            {
                                // Show Message to  User
                                FWAppObj.FWHost.ShowMessage(uiStr + updatestr, (this.testObj.TestCaseEnum).ToString(),
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly, true, null);
                            }
                            else
                            {
                                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._2_MinutesDelay,
                                    m_ObjComm.iFWmsupdateCount, this.AddStatusMsgs7c());
                            }
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                this.testCase.TestResultObject.TestList[4].UpdateTestResult(TestResult.SKIPPED);
                                this.testCase.TestResultObject.TestList[4].UpdateTestDesc("Testcase is skipped", 1);
                            }
                        }
                        // Tagged Test_7c so ValidateTest routes it to ValidateSubtest5.
                        this._qivalidation.Add(new QIvalidationhelper(this.m_ObjComm.Getupdatedmsgs(),
                            ComplianceSubtestEnum.Test_7c, CoilType.PRIMARY_COIL));

                        if (ModuleHelper.IsManualMode && status)
                        {
                            QITestResult testreuslt = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_7c);
                            // The last entry is the capture added just above for this subtest.
                            this.ValidateSubtest5(testreuslt, this._qivalidation[this._qivalidation.Count - 1], input_value);
                        }
                    }
                    #endregion
                }
            }

            catch (Exception ex)
            {
                // Exceptions from any subtest stop the remaining subtests, because they share this
                // one try block; the exception is logged instead of being thrown to the caller.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TSTALERT, "TD_5_3_2_4_Digital_Ping_termination-> ExecuteTest()" + ex);
            }
            // Outside the try, so the service started at the top is stopped even after a logged
            // exception.
            m_ObjComm.Stop_Service(testObj.TestId, null, false);
            return res;
        }

        // Validate Test Case Criteria
        public bool ValidateTest()
        {
            // The returned value stays false; outcomes are written into the QITestResult objects
            // instead.
            bool res = false;
            // An empty capture list means no subtest ran, either because none was selected or
            // because ExecuteTestcase stopped early, and the whole test is aborted in the else
            // branch.
            if (this._qivalidation.Count > 0)
            {
                // Each capture is checked against all five enums in turn; a capture carries one
                // enum, so at most one branch runs for it.
                for (int i = 0; i < this._qivalidation.Count; i++)
                {
                    if (this._qivalidation[i].CompSubtestEnum == ComplianceSubtestEnum.Test_6)
                    {
                        // -1 is the manual-mode measured value for this pass; it fails the
                        // "greater than 0" settling check if manual mode is still on.
                        double input_value = -1;
                        QITestResult temp1 = this.testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_6);
                        // A subtest marked SKIPPED during execution is reported as TEST_ABORT and
                        // not validated; any other state goes on to ValidateSubtest1 with this
                        // capture.
                        if (temp1.TestResult == TestResult.SKIPPED) temp1.TestResult = TestResult.TEST_ABORT;
                        else this.ValidateSubtest1(temp1, this._qivalidation[i], input_value);
                    }

                    // Same handling for the Signal Strength subtest, routed to ValidateSubtest2.
                    if (this._qivalidation[i].CompSubtestEnum == ComplianceSubtestEnum.Test_6a)
                    {
                        double input_value = -1;
                        QITestResult temp1 = this.testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_6a);
                        if (temp1.TestResult == TestResult.SKIPPED) temp1.TestResult = TestResult.TEST_ABORT;
                        else this.ValidateSubtest2(temp1, this._qivalidation[i], input_value);
                    }

                    // Same handling for the 0x18 proprietary subtest, routed to ValidateSubtest3.
                    if (this._qivalidation[i].CompSubtestEnum == ComplianceSubtestEnum.Test_7a)
                    {
                        double input_value = -1;
                        QITestResult temp1 = this.testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_7a);
                        if (temp1.TestResult == TestResult.SKIPPED) temp1.TestResult = TestResult.TEST_ABORT;
                        else this.ValidateSubtest3(temp1, this._qivalidation[i], input_value);
                    }
                    // Same handling for the End Power Transfer subtest, routed to
                    // ValidateSubtest4.
                    if (this._qivalidation[i].CompSubtestEnum == ComplianceSubtestEnum.Test_7b)
                    {
                        double input_value = -1;
                        QITestResult temp1 = this.testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_7b);
                        if (temp1.TestResult == TestResult.SKIPPED) temp1.TestResult = TestResult.TEST_ABORT;
                        else this.ValidateSubtest4(temp1, this._qivalidation[i], input_value);
                    }
                    // Same handling for the Control Error subtest, routed to ValidateSubtest5.
                    if (this._qivalidation[i].CompSubtestEnum == ComplianceSubtestEnum.Test_7c)
                    {
                        double input_value = -1;
                        QITestResult temp1 = this.testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_7c);
                        if (temp1.TestResult == TestResult.SKIPPED) temp1.TestResult = TestResult.TEST_ABORT;
                        else this.ValidateSubtest5(temp1, this._qivalidation[i], input_value);
                    }
                }
            }
            else
            {
                // The abort is set on the parent result object, not on a single subtest, so the
                // whole test case reports it.
                this.testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ABORT);
                this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
            return res;
        }

        /// <summary>
        /// Validates subtest 1 from one capture. It finds the first SelectionPing phase, steps back
        /// to the DigitalPing before it for the reference packet, then finds the SelectionPing
        /// after that for the proprietary 0x28 packet. Children are added to testObj in the order
        /// 1.a timing, 1.b preamble, 1.c packet presence, 3 settling time. A missing phase or
        /// packet adds one TEST_ABORT child and returns early. The testObj parameter hides the
        /// class field of the same name.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testObj, QIvalidationhelper ipacketdata, double dpingterm1 = -1)
        {
            bool res = false;
            // Tolerance in seconds on the 40 ms send time: 0.00025 s is ±0.25 ms.
            double LimitEqual = 0.00025;
            try
            {
                QITestResult _subTest;
                //Get The ping phase
                QIPhaseControl digitalping_phase = this.m_ObjComm.objhelper.GetExpectedQIphase(ipacketdata.QIPhaseControl, Phase_Type.SelectionPing, 0, 0);

                #region Proprietary Packet 0x28

                //Sub-test 1.a:Get  the elapsed time between the start of Ping phase and first proprietary packet 
                if (digitalping_phase != null)
                {
                    // The DigitalPing phase before the first SelectionPing supplies the reference
                    // packet; its end time is the start point of the 40 ms measurement.
                    digitalping_phase = this.m_ObjComm.objhelper.GetPreviousQIPhase(ipacketdata.QIPhaseControl, Phase_Type.DigitalPing, digitalping_phase.index);
                    // The first AcceptedCheckforDigitalPing packet in that phase; its dStopTime is
                    // subtracted below.
                    QIMsg zero40 = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalping_phase, MsgType.AcceptedCheckforDigitalPing, 1);

                    // The search restarts after the DigitalPing index, so the proprietary packet
                    // is taken from the SelectionPing that follows this particular ping.
                    digitalping_phase = this.m_ObjComm.objhelper.GetExpectedQIphase(ipacketdata.QIPhaseControl, Phase_Type.SelectionPing, digitalping_phase.index, 0);
                    // The 1.c result is created first but added to testObj only after the timing
                    // and preamble results, or at once on an abort.
                    QITestResult propertiarysub = new QITestResult("5.3.2.4(1.c): Verify Proprietary Packet 0x28 ", 3);
                    if (digitalping_phase != null)
                    {
                        // The 1.c check passes just by finding the packet; its absence aborts the
                        // subtest before any timing is computed.
                        QIMsg ProprietaryPckt = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalping_phase, MsgType.ProprietaryPacket, 1);
                        if (ProprietaryPckt != null)
                        {
                            propertiarysub.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            // Returning here keeps the timing code from running without a packet;
                            // the abort entry is added first so the report shows the cause.
                            propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                            propertiarysub.UpdateTestDesc("Tester could not send Proprietary packet 0x28.", -1);
                            testObj.AddTest(propertiarysub);
                            return false;
                        }
                        // Time in seconds from the end of the ping reference packet to the start
                        // of the proprietary packet header.
                        double elaspsedtime = ProprietaryPckt.dStartheaderTime - zero40.dStopTime;
                        // Spec in milliseconds; it is multiplied by 0.001 below to compare in
                        // seconds.
                        double ping_spec = 40;
                        // Passes only inside 0.03975 s to 0.04025 s. Example: 0.0401 s is inside
                        // and passes; 0.0405 s exceeds 0.04025 s and fails.
                        if (((elaspsedtime < ((ping_spec * 0.001) - LimitEqual)) || (elaspsedtime > ((ping_spec * 0.001) + LimitEqual))))
                        {
                            _subTest = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
                            _subTest.UpdateTestResult(TestResult.FAIL);
                            _subTest.UpdateTestDesc("Tester failed to send proprietary packet with in Tping time interval, " +
                                "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + " , Measured at: " + ModuleHelper.FormatTime(ProprietaryPckt.dStartTime) + "Expected is :" + ping_spec.ToString() + "ms.", -1);
                        }
                        else
                        {
                            _subTest = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
                            _subTest.UpdateTestResult(TestResult.PASS);
                            _subTest.UpdateTestDesc("Tester sent proprietary packet in Tping time interval, " +
                                "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + "Limit :" + ping_spec.ToString() + "ms.", -1);
                        }
                        // The 1.a result is added whether it passed or failed; only missing data
                        // ends the method early.
                        testObj.AddTest(_subTest);

                        //Get Preamble check
                        QITestResult preamlechk_pt = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", 2);
                        // Checks the preamble in the same SelectionPing phase that holds the
                        // proprietary packet, with 11 bits as the expected length.
                        this.m_ObjComm.objhelper.ValidatePreamble(preamlechk_pt, digitalping_phase, 11);
                        testObj.AddTest(preamlechk_pt);
                        // Added after the preamble check so children appear as 1.a, 1.b, 1.c, then
                        // 3.
                        testObj.AddTest(propertiarysub);

                        #region Test Case 5.3.2.4(3) Get Ping_term time for the AC signal
                        _subTest = new QITestResult("5.3.2.4(3) : Measure  Time interval (Tpingterm1) of AC signal ", 1);
                        // A Free_to_Scale phase after the SelectionPing is treated as evidence
                        // that the BSUT stopped; without one the settling result fails with a
                        // "could not terminate" description.
                        QIPhaseControl acsignalon_phase_test = this.m_ObjComm.objhelper.GetExpectedQIphase(ipacketdata.QIPhaseControl, Phase_Type.Free_to_Scale, digitalping_phase.index, 0);

                        if (acsignalon_phase_test != null)
                        {
                            // The first ACSignalOff message in that phase is the end point handed
                            // to the settling-time helper.
                            QIMsg acsignalon_msg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(acsignalon_phase_test, MsgType.ACSignalOff, 1);
                            double _50per50ms = -1;
                            // In manual mode the value passed in by the caller replaces the
                            // helper's measurement; the helper's two flags here are true, false,
                            // while subtests 3 to 5 use false, true.
                            if (ModuleHelper.IsManualMode) _50per50ms = dpingterm1;
                            else _50per50ms = ObjComm.objhelper.Get50perStabletime(ProprietaryPckt, acsignalon_msg, true, false);
                            // Limit 0.048 s. Example: 0.030 passes; 0.050 fails; 0 or -1 also
                            // fails, since the value must be greater than 0.
                            if ((_50per50ms > 0) && (_50per50ms < 0.048))
                            {
                                _subTest.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                _subTest.UpdateTestResult(TestResult.FAIL);
                            }
                            _subTest.UpdateTestDesc(" Time interval (Tpingterm1) of AC signal is " + ModuleHelper.FormatTime(_50per50ms) + " , Measured at: " + ModuleHelper.FormatTime(zero40.dStartTime) + "Limit : 48 ms.", -1);
                            testObj.AddTest(_subTest);
                        }
                        else
                        {
                            // A missing Free_to_Scale phase is reported as FAIL, not TEST_ABORT,
                            // because the tester did its part and only the BSUT response is
                            // missing.
                            _subTest.UpdateTestResult(TestResult.FAIL);
                            _subTest.UpdateTestDesc("BSUT could not terminated, verify capture and re-run if required.", -1);
                            testObj.AddTest(_subTest);
                        }
                        #endregion
                    }
                    else
                    {
                        // No SelectionPing after the digital ping means the tester never sent the
                        // 0x28 packet, so the subtest aborts.
                        propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                        propertiarysub.UpdateTestDesc("Tester could not initiate Proprietary 0x28 packet, verify setup and re-run again.", -1);
                        testObj.AddTest(propertiarysub);
                        return false;
                    }
                }
                else
                {
                    // No SelectionPing anywhere in the capture means the sequence never got past
                    // the ping, so only the 1.a entry is added, as an abort.
                    _subTest = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
                    _subTest.UpdateTestResult(TestResult.TEST_ABORT);
                    _subTest.UpdateTestDesc("Tester could not initiate digital ping , verify setup and re-run again..", -1);
                    testObj.AddTest(_subTest);
                    return false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Errors such as a null packet reaching a property read end here and are logged;
                // results added before the exception stay in testObj.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TSTALERT, "5.3.2.4-> ValidateSubtest1 () : " + ex);
            }
            return res;
        }

        /// <summary>
        /// Validates subtest 2 from one capture. It asks the helper for the ordered sequence
        /// AcceptedCheckforDigitalPing, SignalStrength, ACSignalOff, times the Signal Strength
        /// packet against 40 ms ± 0.25 ms, checks the preamble in the first DigitalPing phase,
        /// expects a wrong checksum, and checks the settling time against 48 ms. The testObj
        /// parameter hides the class field of the same name.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testObj, QIvalidationhelper ipktdata, double dpingTerm2 = -1)
        {
            double LimitEqual = 0.00025;

            bool res = false;
            try
            {
                // This tests the whole capture list, not ipktdata; when the list is empty nothing
                // is validated and nothing is added.
                if (this._qivalidation.Count > 0)
                {
                    //Get PinTerm Ack packet from the Ter Gui and also Fw mssages 
                    List<QIMsg> QIkmsgs = ipktdata.qIMsgs;
                    // Read here but not used later in this method.
                    List<AssersionMsg> FWAsersions = ipktdata.FWassersionMsgs;
                    QITestResult _QITestResult;
                    // 5.3.2.4(1.a): Legacy attach- STA-7 - Digital Ping  terminate
                    _QITestResult = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
                    // The order of this list is the order the helper is asked to find, and the
                    // code reads the result by the same positions 0, 1 and 2.
                    List<MsgType> pingterm2 = new List<MsgType> { MsgType.AcceptedCheckforDigitalPing, MsgType.SignalStrength, MsgType.ACSignalOff };
                    // The first DigitalPing phase; its index anchors the Free_to_Scale search, and
                    // it is also the phase whose preamble is checked.
                    QIPhaseControl pingphase = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.DigitalPing, 0, 2);
                    // The helper returns the packets matching the type sequence; positions 1 and 2
                    // are read directly below, so the list is expected to hold all three.
                    List<QIMsg> pingterm_qimsgss = ObjComm.objhelper.GetAttachSignalStrengthDetach(QIkmsgs, pingterm2);
                    // An empty result adds one TEST_ABORT entry for 1.a and adds nothing else.
                    if (pingterm_qimsgss.Count > 0)
                    {
                        QIMsg Accept40_0n = pingterm_qimsgss[0];
                        if (Accept40_0n != null)
                        {

                            // The Signal Strength packet is the second match; the third is kept
                            // for the settling-time call.
                            QIMsg signstrth_pcket = pingterm_qimsgss[1];
                            QIMsg Accept40_1n = pingterm_qimsgss[2];
                            if (signstrth_pcket != null)
                            {
                                // Unlike the other subtests, the reference here is the ping
                                // packet's dStartTime, not its dStopTime.
                                double elaspsedtime = signstrth_pcket.dStartheaderTime - Accept40_0n.dStartTime;
                                double ping_spec = 40;
                                // Same window as the other subtests: 0.03975 s to 0.04025 s
                                // passes, anything outside fails.
                                if ((elaspsedtime < ((ping_spec * 0.001) - LimitEqual)) || (elaspsedtime > ((ping_spec * 0.001) + LimitEqual)))
                                {
                                    _QITestResult.UpdateTestResult(TestResult.FAIL);
                                    _QITestResult.UpdateTestDesc("Tester failed to send Signal strength packet with in Tping time interval, " +
                                    "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + "Expected is :" + ping_spec.ToString() + "ms.", -1);
                                }
                                else
                                {
                                    _QITestResult.UpdateTestResult(TestResult.PASS);
                                    _QITestResult.UpdateTestDesc("Tester sent Signal strength packet in Tping time interval, " +
                                    "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + ", Limit :" + ping_spec.ToString() + "ms.", -1);
                                }
                                testObj.AddTest(_QITestResult);
                                //Get Preamble check
                                QITestResult preamlecheck = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", 2);
                                // The preamble is checked in the DigitalPing phase found above,
                                // not in a SelectionPing phase as in subtests 1 and 3.
                                this.m_ObjComm.objhelper.ValidatePreamble(preamlecheck, pingphase, 11);
                                testObj.AddTest(preamlecheck);

                                //5.3.2.4(1.c) Send Sending Incorrect checksum in Signal strength Packet
                                QITestResult signatrthcheck = new QITestResult("5.3.2.4(1.c): Verify signal Strength", 3);
                                if (signstrth_pcket != null)
                                {
                                    // The checksum is recomputed from the packet bytes so it can
                                    // be compared with the checksum the tester actually sent.
                                    byte calchecksum = ObjComm.objhelper.CalculateChecksum(signstrth_pcket.PktByteList);
                                    // A mismatch is the expected outcome, since this subtest has
                                    // the tester send Signal Strength with a wrong checksum; a
                                    // matching checksum means the tester did not apply the error,
                                    // so the result is TEST_ABORT.
                                    if (calchecksum != signstrth_pcket.Checksum)
                                    {
                                        signatrthcheck.UpdateTestResult(TestResult.PASS);
                                    }
                                    else
                                    {
                                        signatrthcheck.UpdateTestResult(TestResult.TEST_ABORT);
                                        signatrthcheck.UpdateTestDesc("Tester fails to set incorrect Checksum, verify setup and re-run", -1);
                                    }
                                }
                                else
                                {
                                    signatrthcheck.UpdateTestResult(TestResult.TEST_ABORT);
                                    signatrthcheck.UpdateTestDesc("Tester Could not initiated Signal Strength  messsage, verify setup and re-run", -1);
                                    testObj.AddTest(signatrthcheck);
                                    return false;
                                }
                                testObj.AddTest(signatrthcheck);


                                #region Test Case:5.3.2.4(3) Get Ping_term time for the AC signal

                                // This result is added with index 4, and the added results are
                                // numbered 1, 2, 3 and 4.
                                QITestResult ptermim2 = new QITestResult("5.3.2.4(3) : Measure Time interval (Tpingterm4)  of AC signal ", 4);
                                // The Free_to_Scale search starts after the DigitalPing phase;
                                // finding one gates the settling check, as in subtest 1.
                                QIPhaseControl acon50ms_phase_test2 = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Free_to_Scale, pingphase.index, 0);

                                if (acon50ms_phase_test2 != null)
                                {
                                    QIMsg acsignalon_msg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(acon50ms_phase_test2, MsgType.ACSignalOff, 1);
                                    // In automatic mode the settling time is measured from the
                                    // Signal Strength packet to the third packet of the sequence,
                                    // with flags true, false as in subtest 1.
                                    double _50per50ms = -1; ;
                                    if (ModuleHelper.IsManualMode) _50per50ms = dpingTerm2;
                                    else _50per50ms = ObjComm.objhelper.Get50perStabletime(signstrth_pcket, Accept40_1n, true, false);
                                    // Limit 0.048 s, the same as subtest 1; a value of 0 or -1
                                    // fails.
                                    if ((_50per50ms > 0) && (_50per50ms < 0.048))
                                    {
                                        ptermim2.UpdateTestResult(TestResult.PASS);
                                    }
                                    else
                                    {
                                        ptermim2.UpdateTestResult(TestResult.FAIL);
                                    }
                                    ptermim2.UpdateTestDesc(" Time interval (Tpingterm4) of AC signal is " + ModuleHelper.FormatTime(_50per50ms) + ", Limit : 48 ms. measured at " + ModuleHelper.FormatTime(signstrth_pcket.dStartheaderTime), -1);
                                }
                                else
                                {
                                    ptermim2.UpdateTestResult(TestResult.FAIL);
                                    ptermim2.UpdateTestDesc("BSUT could not terminated, verify capture and re-run if required.", -1);
                                }
                                testObj.AddTest(ptermim2);
                                #endregion
                            }
                            else
                            {
                                _QITestResult.UpdateTestResult(TestResult.TEST_ABORT);
                                _QITestResult.UpdateTestDesc("Tester could not initiated Signal strength, verify setup and re-run again.", -1);
                                testObj.AddTest(_QITestResult);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // A sequence with no matches is reported as the tester not starting Signal
                        // Strength; unlike the inner abort, this path falls through to the end
                        // instead of returning.
                        _QITestResult.UpdateTestResult(TestResult.TEST_ABORT);
                        _QITestResult.UpdateTestDesc("Tester could not initiated Signal strength, verify setup and re-run again.", -1);
                        testObj.AddTest(_QITestResult);
                    }
                }
            }

            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TSTALERT, "TD_5_3_2_2_Digital_Ping_no_Response-> ValidateTest()" + ex);
            }
            return res;
        }

        /// <summary>
        /// Validates subtest 3 with the same phase walk as ValidateSubtest1, but it looks for a
        /// FullPower1001 packet (reported as proprietary 0x18), measures settling with flags false,
        /// true, and applies a 29 ms limit. The testObj parameter hides the class field of the same
        /// name.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testObj, QIvalidationhelper ipktdata, double dpingTerm3 = -1)
        {
            bool res = false;
            double LimitEqual = 0.00025;
            try
            {
                QITestResult _subTest = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
                //Get The ping phase
                QIPhaseControl digitalping_phase = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.SelectionPing, 0, 0);

                #region Proprietary packet 0x18

                //Sub-test 1.a:Get  the elapsed time between the start of Ping phase and first proprietary packet 
                if (digitalping_phase != null)
                {
                    digitalping_phase = this.m_ObjComm.objhelper.GetPreviousQIPhase(ipktdata.QIPhaseControl, Phase_Type.DigitalPing, digitalping_phase.index);
                    QIMsg zero40 = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalping_phase, MsgType.AcceptedCheckforDigitalPing, 1);
                    // The SelectionPing after the DigitalPing index; it supplies both the packet
                    // and the preamble for this subtest.
                    QIPhaseControl Sixtynine = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.SelectionPing, digitalping_phase.index, 0);

                    QITestResult propertiarysub = new QITestResult("5.3.2.4(1.c): Verify Proprietary packet 0x18", 3);
                    if (Sixtynine != null)
                    {
                        // The 0x18 packet is looked up by the FullPower1001 message type, which
                        // matches what AddStatusMsgs7a waits for during execution.
                        QIMsg ProprietaryPckt = ObjComm.objhelper.GetExpectedPacketfromPhase(Sixtynine, MsgType.FullPower1001, 1);
                        if (ProprietaryPckt != null)
                        {
                            propertiarysub.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                            propertiarysub.UpdateTestDesc("Tester could not send Proprietary packet 0x18.", -1);
                            testObj.AddTest(propertiarysub);
                            return false;
                        }
                        // Seconds from the end of the ping reference packet to the header start of
                        // the 0x18 packet, held to the same 0.03975 s to 0.04025 s window.
                        double elaspsedtime = ProprietaryPckt.dStartheaderTime - zero40.dStopTime;
                        double ping_spec = 40;
                        if (((elaspsedtime < ((ping_spec * 0.001) - LimitEqual)) || (elaspsedtime > ((ping_spec * 0.001) + LimitEqual))))
                        {
                            _subTest.UpdateTestResult(TestResult.FAIL);
                            _subTest.UpdateTestDesc("Tester failed to send proprietary packet with in Tping time interval, " +
                                "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + "Expected is :" + ping_spec.ToString() + "ms.", -1);
                        }
                        else
                        {
                            _subTest.UpdateTestResult(TestResult.PASS);
                            _subTest.UpdateTestDesc("Tester sent proprietary packet in Tping time interval, " +
                                "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + ", Limit :" + ping_spec.ToString() + "ms.", -1);
                        }
                        testObj.AddTest(_subTest);

                        //Get Preamble check
                        QITestResult preamlechk_pt = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", 2);
                        // The preamble is checked in the same SelectionPing phase as the packet,
                        // 11 bits expected.
                        this.m_ObjComm.objhelper.ValidatePreamble(preamlechk_pt, Sixtynine, 11);
                        testObj.AddTest(preamlechk_pt);
                        testObj.AddTest(propertiarysub);
                        #region Test Case:5.3.2.4(3) Get Ping_term time for the AC signal
                        _subTest = new QITestResult("5.3.2.4(3) : Measure Time interval (Tpingterm2) of AC signal ", 1);
                        // The settling search starts after the SelectionPing phase itself, not
                        // after the DigitalPing as in subtest 2.
                        QIPhaseControl acsignalon_phase_test = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Free_to_Scale, Sixtynine.index, 0);
                        if (acsignalon_phase_test != null)
                        {
                            QIMsg acsignalon_msg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(acsignalon_phase_test, MsgType.ACSignalOff, 1);
                            double _50per50ms = -1;
                            // Manual mode uses the passed-in value; automatic mode measures from
                            // the 0x18 packet to the first ACSignalOff in the Free_to_Scale phase.
                            if (ModuleHelper.IsManualMode) _50per50ms = dpingTerm3;
                            else _50per50ms = ObjComm.objhelper.Get50perStabletime(ProprietaryPckt, acsignalon_msg, false, true);
                            // Tighter limit than subtests 1 and 2: 0.029 s. Example: 0.025 passes;
                            // 0.031 fails.
                            if ((_50per50ms > 0) && (_50per50ms < 0.029))
                            {
                                _subTest.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                _subTest.UpdateTestResult(TestResult.FAIL);
                            }
                            _subTest.UpdateTestDesc(" Time interval (Tpingterm2) of AC signal is " + ModuleHelper.FormatTime(_50per50ms) + ", Limit : 29 ms.", -1);
                        }
                        else
                        {
                            _subTest.UpdateTestResult(TestResult.FAIL);
                            _subTest.UpdateTestDesc("BSUT could not terminated, verify capture and re-run if required.", -1);
                        }
                        testObj.AddTest(_subTest);
                        #endregion
                    }
                    else
                    {
                        propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                        propertiarysub.UpdateTestDesc("Tester could not initiated Proprietary 0x18 packet, verify setup and re-run again.", -1);
                        testObj.AddTest(propertiarysub);
                        return false;
                    }
                }
                else
                {
                    _subTest.UpdateTestResult(TestResult.TEST_ABORT);
                    _subTest.UpdateTestDesc("Tester could not initiated Digital Ping, verify setup and re-run again.", -1);
                    testObj.AddTest(_subTest);
                    return false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TSTALERT, "5.3.2.4-> ValidateSubtest3 () : " + ex);
            }
            return res;
        }
        /// <summary>
        /// Validates subtest 4. It finds the first GetPowerCtrl phase, steps back to its
        /// DigitalPing, then takes the GetPowerCtrl phase after that ping to find the End Power
        /// Transfer packet. It checks timing, the EPT reason code, the preamble and a 29 ms
        /// settling limit. The testObj parameter hides the class field of the same name.
        /// </summary>
        public bool ValidateSubtest4(QITestResult testObj, QIvalidationhelper ipktdata, double dpingTerm4 = -1)
        {
            bool res = false;
            double LimitEqual = 0.00025;
            try
            {
                QITestResult _subTest = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
                //Get The ping phase
                QIPhaseControl digitalping_phase = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.GetPowerCtrl, 0, 0);

                #region EPT packet 0x02

                //Sub-test 1.a:Get  the elapsed time between the start of Ping phase and EPT packet  
                if (digitalping_phase != null)
                {
                    // Stepping back from the power-control phase to the ping that preceded it ties
                    // the reference packet to this same attempt.
                    digitalping_phase = this.m_ObjComm.objhelper.GetPreviousQIPhase(ipktdata.QIPhaseControl, Phase_Type.DigitalPing, digitalping_phase.index);
                    QIMsg zero40 = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalping_phase, MsgType.AcceptedCheckforDigitalPing, 1);
                    // Re-searching from the DigitalPing index gives the power-control phase that
                    // follows that ping.
                    QIPhaseControl EPTphase = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.GetPowerCtrl, digitalping_phase.index, 0);

                    QITestResult propertiarysub = new QITestResult("5.3.2.4(1.c): Verify End Power Transfer packet", 3);
                    if (EPTphase != null)
                    {
                        // The first EndPowerTransfer message in the phase; if it is missing the
                        // subtest aborts before timing.
                        QIMsg EPTPckt = ObjComm.objhelper.GetExpectedPacketfromPhase(EPTphase, MsgType.EndPowerTransfer, 1);
                        if (EPTPckt != null)
                        {
                            propertiarysub.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                            propertiarysub.UpdateTestDesc("Tester could not send End power transfer Packet. verify setup and re-run if required", -1);
                            testObj.AddTest(propertiarysub);
                            return false;
                        }
                        // Seconds from the end of the ping reference packet to the EPT header
                        // start, held to the 0.03975 s to 0.04025 s window.
                        double elaspsedtime = EPTPckt.dStartheaderTime - zero40.dStopTime;
                        double ping_spec = 40;
                        if (((elaspsedtime < ((ping_spec * 0.001) - LimitEqual)) || (elaspsedtime > ((ping_spec * 0.001) + LimitEqual))))
                        {
                            _subTest.UpdateTestResult(TestResult.FAIL);
                            _subTest.UpdateTestDesc("Tester failed to send proprietary packet with in Tping time interval, " +
                                "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + "Expected is :" + ping_spec.ToString() + "ms.", -1);
                        }
                        else
                        {
                            _subTest.UpdateTestResult(TestResult.PASS);
                            _subTest.UpdateTestDesc("Tester sent proprietary packet in Tping time interval, " +
                                "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + ", Limit :" + ping_spec.ToString() + "ms.", -1);
                        }
                        testObj.AddTest(_subTest);
                        //5.3.2.4 Check the EPT REASON CODE
                        QIMsgElement eptcodeelem = ObjComm.objhelper.GetQIdecodedElement(EPTPckt.iMsgElements, MsgDecodedEnum.EPT_REASON_CODE);
                        // The 1.c result was already set to PASS when the packet was found; this
                        // check overrides it, so a missing element or a code other than 0x01 ends
                        // as TEST_ABORT.
                        if ((eptcodeelem != null) && (eptcodeelem.ParamValue == 0x01))
                        {
                            propertiarysub.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                            propertiarysub.UpdateTestDesc("Tester initiated invalid End power Transfer code, verify setup and re-run", -1);
                        }
                        //Get Preamble check
                        QITestResult preamlechk_pt = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", 2);
                        // The preamble is checked in the power-control phase holding the EPT
                        // packet.
                        this.m_ObjComm.objhelper.ValidatePreamble(preamlechk_pt, EPTphase, 11);
                        testObj.AddTest(preamlechk_pt);
                        testObj.AddTest(propertiarysub);

                        #region Test Case:5.3.2.4(3) Get Ping_term time for the AC signal
                        _subTest = new QITestResult("5.3.2.4(3) : Measure Time interval (Tpingterm3) of AC signal ", 1);
                        // The settling search starts after the power-control phase.
                        QIPhaseControl acsignalon_phase_test = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Free_to_Scale, EPTphase.index, 0);
                        // EPTPckt is non-null here because the null case returned earlier; the
                        // settling check therefore depends only on finding the Free_to_Scale
                        // phase.
                        if ((acsignalon_phase_test != null) && (EPTPckt != null))
                        {
                            QIMsg acsignalon_msg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(acsignalon_phase_test, MsgType.ACSignalOff, 1);
                            double _50per50ms = -1;
                            if (ModuleHelper.IsManualMode) _50per50ms = dpingTerm4;
                            else _50per50ms = ObjComm.objhelper.Get50perStabletime(EPTPckt, acsignalon_msg, false, true);
                            // Same 0.029 s limit as subtest 3; 0 or -1 fails.
                            if ((_50per50ms > 0) && (_50per50ms < 0.029))
                            {
                                _subTest.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                _subTest.UpdateTestResult(TestResult.FAIL);
                            }
                            _subTest.UpdateTestDesc(" Time interval (Tpingterm3) of AC signal is " + ModuleHelper.FormatTime(_50per50ms) + ", Limit : 29 ms.", -1);
                        }
                        else
                        {
                            _subTest.UpdateTestResult(TestResult.FAIL);
                            _subTest.UpdateTestDesc("BSUT could not initiated End_Power_Transfer Packet, verify capture and re-run if required.", -1);
                        }
                        testObj.AddTest(_subTest);
                        #endregion
                    }
                    else
                    {
                        propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                        propertiarysub.UpdateTestDesc("Tester could not send End Power Transfer phase packet, verify setup and re-run again.", -1);
                        testObj.AddTest(propertiarysub);
                        return false;
                    }
                }
                else
                {
                    _subTest.UpdateTestResult(TestResult.TEST_ABORT);
                    _subTest.UpdateTestDesc("Tester could not enter Power transfer phase, verify setup and re-run again.", -1);
                    testObj.AddTest(_subTest);
                    return false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TSTALERT, "5.3.2.4-> ValidateSubtest4 () : " + ex);
            }

            return res;
        }

        /// <summary>
        /// Validates subtest 5 with the same walk as ValidateSubtest4, but it looks for a
        /// ControlError packet in the power-control phase, with no reason-code check, and applies a
        /// 29 ms settling limit. The testObj parameter hides the class field of the same name.
        /// </summary>
        public bool ValidateSubtest5(QITestResult testObj, QIvalidationhelper ipktdata, double dpingTerm5 = -1)
        {
            bool res = false;
            double LimitEqual = 0.00025;
            try
            {
                QITestResult _subTest = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
                //Get The ping phase
                QIPhaseControl digitalping_phase = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.GetPowerCtrl, 0, 0);

                #region Control Error Packet 0x03

                //Sub-test 1.a:Get  the elapsed time between the start of Ping phase and Control error packet 
                if (digitalping_phase != null)
                {
                    // Steps back from the first GetPowerCtrl phase to the DigitalPing before it,
                    // for the timing reference.
                    digitalping_phase = this.m_ObjComm.objhelper.GetPreviousQIPhase(ipktdata.QIPhaseControl, Phase_Type.DigitalPing, digitalping_phase.index);
                    QIMsg zero40 = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalping_phase, MsgType.AcceptedCheckforDigitalPing, 1);
                    // Despite its name, this variable holds a phase, the GetPowerCtrl phase after
                    // the ping, which is then searched for the packet.
                    QIPhaseControl CEpacket = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.GetPowerCtrl, digitalping_phase.index, 0);

                    QITestResult propertiarysub = new QITestResult("5.3.2.4(1.c): Verify Control Error Packet ", 3);
                    if (CEpacket != null)
                    {
                        // The first ControlError message in that phase; its absence aborts the
                        // subtest.
                        QIMsg CEPckt = ObjComm.objhelper.GetExpectedPacketfromPhase(CEpacket, MsgType.ControlError, 1);
                        if (CEPckt != null)
                        {
                            propertiarysub.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                            propertiarysub.UpdateTestDesc("Tester could not send Control Error Packet. verify setup and re-run if required", -1);
                            testObj.AddTest(propertiarysub);
                            return false;
                        }
                        // Seconds from the end of the ping reference packet to the Control Error
                        // header start, held to the 0.03975 s to 0.04025 s window.
                        double elaspsedtime = CEPckt.dStartheaderTime - zero40.dStopTime;
                        double ping_spec = 40;
                        if (((elaspsedtime < ((ping_spec * 0.001) - LimitEqual)) || (elaspsedtime > ((ping_spec * 0.001) + LimitEqual))))
                        {
                            _subTest.UpdateTestResult(TestResult.FAIL);
                            _subTest.UpdateTestDesc("Tester failed to send proprietary packet with in Tping time interval, " +
                                "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + ", Expected is :" + ping_spec.ToString() + "ms.", -1);
                        }
                        else
                        {
                            _subTest.UpdateTestResult(TestResult.PASS);
                            _subTest.UpdateTestDesc("Tester sent proprietary packet in Tping time interval, " +
                                "measured time is  :" + ModuleHelper.FormatTime(elaspsedtime) + ", Limit :" + ping_spec.ToString() + "ms.", -1);
                        }
                        testObj.AddTest(_subTest);
                       
                        //Get Preamble check
                        QITestResult preamlechk_pt = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", 2);
                        // The preamble is checked in the power-control phase that holds the
                        // Control Error packet.
                        this.m_ObjComm.objhelper.ValidatePreamble(preamlechk_pt, CEpacket, 11);
                        testObj.AddTest(preamlechk_pt);
                        testObj.AddTest(propertiarysub);
                        #region Test Case:5.3.2.4(3) Get Ping_term time for the AC signal
                        _subTest = new QITestResult("5.3.2.4(3) : Measure Time interval (Tpingterm4) of AC signal ", 1);
                        QIPhaseControl acsignalon_phase_test = this.m_ObjComm.objhelper.GetExpectedQIphase(ipktdata.QIPhaseControl, Phase_Type.Free_to_Scale, CEpacket.index, 0);
                        // CEPckt cannot be null here after the early return, so the result hinges
                        // on the Free_to_Scale phase.
                        if ((CEPckt != null) && (acsignalon_phase_test != null))
                        {
                            QIMsg acsignalon_msg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(acsignalon_phase_test, MsgType.ACSignalOff, 1);
                            
                            double _50per50ms = -1;
                            if (ModuleHelper.IsManualMode) _50per50ms = dpingTerm5;
                            else _50per50ms = ObjComm.objhelper.Get50perStabletime(CEPckt, acsignalon_msg, false, true);

                            // Limit 0.029 s; for example 0.028 passes and 0.030 fails, as do 0 and
                            // -1.
                            if ((_50per50ms > 0) && (_50per50ms < 0.029))
                            {
                                _subTest.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                _subTest.UpdateTestResult(TestResult.FAIL);
                            }
                            _subTest.UpdateTestDesc(" Time interval (Tpingterm4) of AC signal is " + ModuleHelper.FormatTime(_50per50ms) + ", Limit : 29 ms.", -1);
                            testObj.AddTest(_subTest);
                        }
                        else
                        {
                            _subTest.UpdateTestResult(TestResult.FAIL);
                            _subTest.UpdateTestDesc("BSUT could not terminated, verify capture and re-run if required.", -1);
                            testObj.AddTest(_subTest);
                        }
                        #endregion
                    }
                    else
                    {
                        propertiarysub.UpdateTestResult(TestResult.TEST_ABORT);
                        propertiarysub.UpdateTestDesc("Tester could not initiated Power Transfer phase packet, verify setup and re-run again.", -1);
                        testObj.AddTest(propertiarysub);
                        return false;
                    }
                }
                else
                {
                    _subTest.UpdateTestResult(TestResult.TEST_ABORT);
                    _subTest.UpdateTestDesc("Tester could not Sent Control Error Packet, verify setup and re-run again.", -1);
                    testObj.AddTest(_subTest);
                    return false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TSTALERT, "5.3.2.4-> ValidateSubtest5 () : " + ex);
            }

            return res;
        }

        /// <summary>
        /// Builds the automatic-mode wait condition for subtest 1, a single expected
        /// ProprietaryPacket element. The two strings are the texts shown once it has been received
        /// and while it has not yet arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs6()
        {
            List<StatusMessageElement> stList = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.ProprietaryPacket, false, 1);
            element.strReceivedExpData = "Tester sent Proprietary 0x28 message.";
            element.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 message, please adjust the coil !";
            stList.Add(element);
            // The same list size and the constant 3 are used in all five builders; only the
            // message type and texts differ.
            return new StatusMessage(stList, 3);
        }
        /// <summary>
        /// Wait condition for subtest 2: a single SignalStrength element, whose received text
        /// states the incorrect checksum that ValidateSubtest2 later checks.
        /// </summary>
        public StatusMessage AddStatusMsgs6a()
        {
            List<StatusMessageElement> stList = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.SignalStrength, false, 1);
            element.strReceivedExpData = "Tester sent Signal Strength message with incorrect checksum.";
            element.strNotreceivedExpData = "Tester yet to send Signal Strength message, please adjust the coil !";
            stList.Add(element);
            return new StatusMessage(stList, 3);
        }
        /// <summary>
        /// Wait condition for subtest 3: a single FullPower1001 element, the same type
        /// ValidateSubtest3 searches for.
        /// </summary>
        public StatusMessage AddStatusMsgs7a()
        {
            List<StatusMessageElement> stList = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.FullPower1001, false, 1);
            element.strReceivedExpData = "Tester sent Proprietary 0x18 message.";
            element.strNotreceivedExpData = "Tester yet to send Proprietary 0x18 message, please adjust the coil !";
            stList.Add(element);
            return new StatusMessage(stList, 3);
        }
        /// <summary>
        /// Wait condition for subtest 4: a single EndPowerTransfer element, whose received text
        /// names the 0x01 code ValidateSubtest4 checks.
        /// </summary>
        public StatusMessage AddStatusMsgs7b()
        {
            List<StatusMessageElement> stList = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1);
            element.strReceivedExpData = "Tester sent End Power Transfer message with EPT code 0x01.";
            element.strNotreceivedExpData = "Tester yet to send End Power Transfer message, please adjust the coil !";
            stList.Add(element);
            return new StatusMessage(stList, 3);
        }
        /// <summary>
        /// Wait condition for subtest 5: a single ControlError element, the type ValidateSubtest5
        /// searches for.
        /// </summary>
        public StatusMessage AddStatusMsgs7c()
        {
            List<StatusMessageElement> stList = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.ControlError, false, 1);
            element.strReceivedExpData = "Tester sent Control Error message with CE 0x00.";
            element.strNotreceivedExpData = "Tester yet to send Control Error message, please adjust the coil !";
            stList.Add(element);
            return new StatusMessage(stList, 3);
        }
    }
}
