/*
 * Runs and grades test case 44 of section 7, in which the tester ends power transfer with an End
 * Power Transfer packet that carries the null reason, and then checks the transmitter's reaction.
 * ExecuteTestcase takes its payload from the EPT_NULL entry through EnumDecodeV_1_3, pulses start
 * and stop on the primary coil, waits for the traffic and stores it in one QIvalidationhelper.
 * ValidateTest grades the first stored helper with three sub-results: a reason value of zero, the
 * detach delay after the configuration session, and a next-ping gap of at least 0.032.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_009 : iTestCase
    {
        #region Private Properties

        /// <summary>
        /// Unlike the reserved-reason case, no payload byte is kept, because the expected reason is
        /// the constant 0.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion Private Properties

        #region Public Properties
        /// <summary>
        /// Test Case detail details of the current test case
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion Public Properties

        #region Public Constructor
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_009()
        {
            // The helper list starts empty, so calling ValidateTest before ExecuteTestcase gives
            // an overall FAIL.
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Always returns false; grading happens later in ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool eRetValue = false;
            // The service is started for this test ID and stopped at the end, whether or not the
            // test is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstRawbytes = new List<byte>();
                // Replaces the empty list with the bytes decoded from
                // AdditionalTestcasesEnum_V_1_3.EPT_NULL.
                lstRawbytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL);
                // Same programming call as the other test 44 variants, but with RETime.s5d as the
                // timing argument.
                ObjComm.StartTestCase_V_1_3(44, CoilType.PRIMARY_COIL, SectionID.Section7, false, true, lstRawbytes, false, -1, true, (int)RETime.s5d, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.TestStart, CoilType.PRIMARY_COIL);

                // The run lasts 500 between TestStart and TestStop.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.TestStop, CoilType.PRIMARY_COIL);
                // The capture wait passes 60 here instead of the 660 used by the reserved-reason
                // case, together with the watch list from AddStatusMsgs.
                ObjComm.waitforvalidMsgs_8_4_44Testcases((int)TaskExecutionTime.TD_8444_ExecutionTime, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only this one snapshot is stored, and it is read at index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return eRetValue;
        }
        /// <summary>
        /// This method validates test for TD_8_4_44 test case and decodes the message and compares it against the data bytes programmed and populates the result window
        /// </summary>
        /// <returns>returns the test status as a boolean value upon completition of test.</returns>
        public bool ValidateTest()
        {
            // In manual mode the test is not graded and false is returned.
            bool eRetValue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    eRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Sets the overall result again from its own TestResult after the overload has
                    // added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return eRetValue;
        }
        /// <summary>
        /// Fills qITest with the EPT, shutdown-time and next-ping results.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool eRetValue = false;
            try
            {
                QITestResult qiTestRslt1 = new QITestResult("TD_8_4_44 : Verify EPT/null packet", 1);
                QITestResult qiTestRslt2 = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
                QITestResult qiTestRslt3 = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
                double dStopginTime = 0;
                // Looks for the first power transfer phase with an EndPowerTransfer message,
                // starting from phase index 0.
                var eptphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.EndPowerTransfer);
                if (eptphase != null)
                {
                    // The last EPT in the phase is the one graded, and its stop time is the
                    // reference for T_nextping.
                    var qimsg = eptphase.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer).Last();
                    if (qimsg != null)
                    {
                        var qimsgdecoded = ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.EptReason);
                        ModuleHelper.Map_TestResult_Index_Timing(qiTestRslt1, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStartTime);

                        // A decoded EptReason of 0 passes; any other value, such as 3, fails.
                        if (qimsgdecoded.ParamValue == 0)
                        {
                            qiTestRslt1.UpdateTestResult(TestResult.PASS);
                            qiTestRslt1.UpdateTestDesc("Tester sent EPT/null data packet at " + ModuleHelper.FormatTime(qimsg.dStartTime));
                        }
                        else
                        {
                            qiTestRslt1.UpdateTestResult(TestResult.FAIL);
                            qiTestRslt1.UpdateTestDesc("Tester unable to send EPT/null data packet");
                        }
                        qITest.AddTest(qiTestRslt1);
                        // The control phase must follow the EPT phase index and contain
                        // ReceivedPower to count as a new session.
                        var cfgphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Control_Phase, eptphase.index, 0, MsgType.ReceivedPower);
                        if (cfgphase != null)
                        {
                            var sessn = cfgphase.qIMsgs.Find(x => (int)x.msgType == 0x0fe2);
                            // Finds the Configuration message before the 0x0fe2 message; the
                            // detach delay is the 0x0fe2 start time minus the Configuration start
                            // time.
                            var ept = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PowerTransfer, 0, sessn.iMsgInd);
                            var cfgstart = sessn.dStartTime;
                            double? eptStart = ept?.dStartTime;
                            // A missing Configuration message leaves the delay null, the
                            // comparison with 60.0 is false, and the subtest passes. Example: 30.0
                            // minus 5.0 gives 25.0, which passes.
                            var deltatime = cfgstart - eptStart;
                            double tDetachLimit = 60.0;
                            if (deltatime > tDetachLimit)
                            {
                                qiTestRslt3.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                qiTestRslt3.UpdateTestResult(TestResult.FAIL);
                            }
                            else
                            {
                                qiTestRslt3.UpdateTestResult(TestResult.PASS);
                                qiTestRslt3.UpdateTestDesc("BSUT detached within 1min after the start of CFG packet.");
                            }
                            if (ept != null)
                                ModuleHelper.Map_TestResult_Index_Timing(qiTestRslt3, ept.GlobalPktIndex, ept.dStartTime, ept.dStartTime);
                            qITest.AddTest(qiTestRslt3);
                        }
                        else
                        {
                            qiTestRslt3.UpdateTestResult(TestResult.FAIL_NONCRITICAL);
                            qiTestRslt3.UpdateTestDesc("Power transmitter failed to detach");
                            qITest.AddTest(qiTestRslt3);
                        }
                        // Looks for a ping phase with FODStatus after the EPT phase, using the
                        // same 0.025 and 2.8 arguments as the reserved-reason case.
                        var eptPhase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, eptphase.index, 1, MsgType.FODStatus, 0.025, 2.8);
                        if (eptPhase != null)
                        {
                            var pingFod = ObjComm.objhelper.GetExpectedPacketfromPhase(eptPhase, MsgType.FODStatus, 0);
                            // Example: a FOD start of 2.050 and an EPT stop of 2.000 give 0.050,
                            // which is at least 0.032 and passes; 0.020 is FAIL_NONCRITICAL.
                            dStopginTime = pingFod.dStartTime - qimsg.dStopTime;
                            if (dStopginTime >= 0.032)
                                qiTestRslt2.UpdateTestResult(TestResult.PASS);
                            else
                                qiTestRslt2.UpdateTestResult(TestResult.FAIL_NONCRITICAL);
                            qiTestRslt2.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(dStopginTime) + ", Limit : >=32ms");
                            ModuleHelper.Map_TestResult_Index_Timing(qiTestRslt2, pingFod.GlobalPktIndex, pingFod.dStartTime, pingFod.dStartTime);
                        }
                        else
                        {
                            if (cfgphase != null)
                            {
                                // This fallback runs only when a control phase exists but no ping
                                // phase was found; it uses the last RTDataStore_Rect timestamp
                                // divided by 100000000.
                                double ReEx_CFG_stopTime = -1.0, lastmsgtime = ((double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000);
                                var FWstarttest = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.TestStart);
                                ModuleHelper.Map_TestResult_Index_Timing(qiTestRslt2, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStartTime);
                                if (FWstarttest != null)
                                {
                                    // The expression reduces to the TestStart start time minus the
                                    // EPT stop time; for example, 12.0 minus 11.9 gives 0.1, which
                                    // passes.
                                    ReEx_CFG_stopTime = (lastmsgtime - (lastmsgtime - FWstarttest.dStartTime)) - (qimsg.dStopTime);
                                }
                                else
                                {
                                    // Without a TestStart assertion, the last-sample time is used
                                    // directly, so 11.92 minus 11.9 gives 0.02, which fails.
                                    ReEx_CFG_stopTime = lastmsgtime - (qimsg.dStopTime);
                                }
                                if (ReEx_CFG_stopTime >= 0.032)
                                {
                                    qiTestRslt2.UpdateTestResult(TestResult.PASS);
                                    qiTestRslt2.UpdateTestDesc("T_nextping is > 32ms");
                                }
                                else
                                {
                                    qiTestRslt2.UpdateTestResult(TestResult.FAIL);
                                    qiTestRslt2.UpdateTestDesc("BSUT could not enter next ping with 4V(pk-pk) after last EPT packet");
                                }
                            }
                            else
                            {
                                qiTestRslt2.UpdateTestResult(TestResult.FAIL_NONCRITICAL);
                                qiTestRslt2.UpdateTestDesc("Power transmitter failed to detach");
                            }
                        }
                        // Adds the next-ping result last, whichever branch set it.
                        qITest.AddTest(qiTestRslt2);
                    }
                    else
                    {
                        qiTestRslt1.UpdateTestResult(TestResult.FAIL);
                        qiTestRslt1.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                        qITest.AddTest(qiTestRslt1);
                    }

                }
                else
                {
                    qiTestRslt1.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                    qiTestRslt1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qiTestRslt1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written to the debug log only, and results already added stay in
                // place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FileELdebugger, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return eRetValue;
        }
        /// <summary>
        /// Gives the capture wait one EndPowerTransfer element keyed on EptReason, with prompts for
        /// the seen and not-yet-seen states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            StatusMessageElement stsf = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.EptReason);
            stsf.strReceivedExpData = "Tester sent EPT/null data packet.";
            stsf.strNotreceivedExpData = "Tester yet to send EPT/null data packet, please adjust the coil!";
            lstStatusMsgs.Add(stsf);
            return new StatusMessage(lstStatusMsgs, 1);
        }
        #endregion

    }
}
