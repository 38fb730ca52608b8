/*
 * Runs and grades test case 44 of section 7, in which the tester ends power transfer with an End
 * Power Transfer packet whose reason byte comes from getEPTRandomPayload, and then checks how the
 * transmitter reacts. ExecuteTestcase programs the tester with that byte, pulses start and stop on
 * the primary coil, waits for the captured traffic and stores it as one QIvalidationhelper.
 * ValidateTest then reads the first stored helper and adds three sub-results: the EPT reason byte,
 * the detach delay after the configuration session, and the time until the next ping. The eptrand
 * field links the two calls, so validation is only meaningful after ExecuteTestcase has run on the
 * same instance.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_008 : iTestCase
    {
        #region Private Properties

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Reason byte that ExecuteTestcase sends and ValidateTest expects back; it stays 0x00 if
        /// execution is skipped because the test is not selected.
        /// </summary>
        private byte eptrand = 0x00;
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
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_008()
        {
            // Takes the comm object from GetTesterCommCfgObject; the helper list starts empty, so
            // ValidateTest reports a failure until ExecuteTestcase adds a capture.
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Always returns false; the verdict comes from ValidateTest, which works on the messages
        /// this method stores.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool eRetValue = false;
            // Start_Service and Stop_Service bracket the run, and the service is stopped even when
            // the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstRawbytes = new List<byte>();
                // The byte is kept in eptrand because the validation compares the decoded EPT
                // reason against it.
                eptrand = ObjComm.objhelper.getEPTRandomPayload();
                // The payload is two bytes, 0x02 followed by the reason byte, so it reads as 0x02,
                // eptrand.
                lstRawbytes.Add(0x02);lstRawbytes.Add(eptrand);
                // Programs test 44, section 7 on the primary coil with the payload and RETime.s630
                // cast to int.
                ObjComm.StartTestCase_V_1_3(44, CoilType.PRIMARY_COIL, SectionID.Section7,false, true, lstRawbytes,false,-1,true, (int)RETime.s630, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.TestStart, CoilType.PRIMARY_COIL);

                // The tester runs for 500 between TestStart and TestStop before the capture wait
                // begins.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.TestStop, CoilType.PRIMARY_COIL);
                // Waits for TD_8444_ExecutionTime with the value 660 and the current update count,
                // using AddStatusMsgs to know which packet to watch for.
                ObjComm.waitforvalidMsgs_8_4_44Testcases((int)TaskExecutionTime.TD_8444_ExecutionTime, 660, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the captured messages into the one helper that ValidateTest reads at
                // index 0.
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
            // In manual mode nothing is graded and false is returned; otherwise only the first
            // helper is used, and an empty list turns into an overall FAIL.
            bool eRetValue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {                   
                    eRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the parent's own TestResult after the sub-results have been added
                    // by the overload.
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
        /// Adds up to three sub-results to qITest, and always returns false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool eRetValue = false;
            try
            {
                QITestResult qiTestRslt1 = new QITestResult("TD_8_4_44 : Verify EPT/reserved packet", 1);
                QITestResult qiTestRslt2 = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
                QITestResult qiTestRslt3 = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
                double dStopginTime = 0;
                // Finds the power transfer phase that holds an EndPowerTransfer message, starting
                // from phase index 0.
                var eptphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.EndPowerTransfer);
                if (eptphase != null)
                {
                    // Takes the last EPT in that phase, so an earlier EPT sent in the same phase
                    // is not graded.
                    var qimsg = eptphase.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer).Last();
                    if (qimsg != null)
                    {
                        var qimsgdecoded = ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.EptReason);
                        ModuleHelper.Map_TestResult_Index_Timing(qiTestRslt1, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStartTime);
                                            
                        // Passes only if the decoded EptReason equals the byte sent; for example,
                        // a sent 0x5A with a decoded 0x5A gives PASS.
                        if (qimsgdecoded.ParamValue == eptrand)
                        {
                            qiTestRslt1.UpdateTestResult(TestResult.PASS);
                            qiTestRslt1.UpdateTestDesc("Tester sent EPT/reserved data packet at " + ModuleHelper.FormatTime(qimsg.dStartTime));
                        }
                        else
                        {
                            qiTestRslt1.UpdateTestResult(TestResult.FAIL);
                            qiTestRslt1.UpdateTestDesc("Tester unable to send EPT/reserved data packet");
                        }
                        qITest.AddTest(qiTestRslt1);
                        // Searches for a control phase with a ReceivedPower message after the EPT
                        // phase index, which marks a new session following the end of power.
                        var cfgphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Control_Phase, eptphase.index, 0, MsgType.ReceivedPower);
                        if (cfgphase != null)
                        {
                            // Takes the message with type code 0x0fe2 in that phase and then the
                            // Configuration message before it; the delay is the first start time
                            // minus the second.
                            var sessn = cfgphase.qIMsgs.Find(x => (int)x.msgType == 0x0fe2);
                            var ept = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PowerTransfer, 0, sessn.iMsgInd);
                            var cfgstart = sessn.dStartTime;
                            double? eptStart = ept?.dStartTime;
                            // If no earlier Configuration message is found, eptStart is null,
                            // deltatime is null, the lifted comparison is false and the subtest
                            // passes. Example: sessn at 75.0 and ept at 10.0 give 65.0, which is
                            // over 60.0 and gives FAIL.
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
                        // Searches for a ping phase after the EPT phase that holds a FODStatus
                        // message, passing the thresholds 0.025 and 2.8.
                        var eptPhase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, eptphase.index, 1,MsgType.FODStatus, 0.025, 2.8);
                        if (eptPhase != null)
                        {
                            var pingFod = ObjComm.objhelper.GetExpectedPacketfromPhase(eptPhase, MsgType.FODStatus, 0);
                            // T_nextping is the FOD start minus the EPT stop; for example, 700.0
                            // minus 50.0 gives 650.0, which is at least 600.0 and passes, while a
                            // shorter gap is only FAIL_NONCRITICAL.
                            dStopginTime = pingFod.dStartTime - qimsg.dStopTime;
                            if (dStopginTime >= 600.0)
                                qiTestRslt2.UpdateTestResult(TestResult.PASS);
                            else
                                qiTestRslt2.UpdateTestResult(TestResult.FAIL_NONCRITICAL);
                            qiTestRslt2.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(dStopginTime) + ", Limit : >=600s");
                            ModuleHelper.Map_TestResult_Index_Timing(qiTestRslt2, pingFod.GlobalPktIndex, pingFod.dStartTime, pingFod.dStartTime);
                        }
                        else
                        {
                            if (cfgphase != null)
                            {
                                // With no ping phase found but a control phase present, the time
                                // comes from the last sample timestamp in RTDataStore_Rect divided
                                // by 100000000.
                                double ReEx_CFG_stopTime = -1.0, lastmsgtime = ((double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000);
                                var FWstarttest = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.TestStart);
                                ModuleHelper.Map_TestResult_Index_Timing(qiTestRslt2, qimsg.GlobalPktIndex, qimsg.dStartTime, qimsg.dStartTime);
                                if (FWstarttest != null)
                                {
                                    // The lastmsgtime terms cancel, so this equals the TestStart
                                    // start time minus the EPT stop time; for example, 900.0 minus
                                    // 100.0 gives 800.0, which passes.
                                    ReEx_CFG_stopTime = (lastmsgtime - (lastmsgtime - FWstarttest.dStartTime)) - (qimsg.dStopTime);
                                }
                                else
                                {
                                    // Without a TestStart assertion, the gap runs from the EPT
                                    // stop to the last sample, for example 400.0 minus 100.0 gives
                                    // 300.0, which fails.
                                    ReEx_CFG_stopTime = lastmsgtime - (qimsg.dStopTime);
                                }
                                if (ReEx_CFG_stopTime >= 600.0)
                                {
                                    qiTestRslt2.UpdateTestResult(TestResult.PASS);
                                    qiTestRslt2.UpdateTestDesc("T_nextping is > 600sec");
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
                        // The T_nextping result is added on every path that reaches this point,
                        // after the shutdown-time result.
                        qITest.AddTest(qiTestRslt2);
                    }
                    else
                    {
                        qiTestRslt1.UpdateTestResult(TestResult.FAIL);
                        qiTestRslt1.UpdateTestDesc("Unable to send End power packet, Verify the setup and re run.");                       
                        qITest.AddTest(qiTestRslt1);
                    }

                }
                else
                {
                    qiTestRslt1.UpdateTestDesc("Unable to send End power packet, Verify the setup and re run.");
                    qiTestRslt1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qiTestRslt1);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged; sub-results added before the throw stay on qITest
                // and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FileELdebugger, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return eRetValue;
        }
        /// <summary>
        /// Builds the watch list for the capture wait: one EndPowerTransfer element keyed on
        /// EptReason, with the prompts shown when it is seen or still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            StatusMessageElement stsf = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.EptReason);
            stsf.strReceivedExpData = "Tester sent EPT/reserved data packet.";
            stsf.strNotreceivedExpData = "Tester yet to send EPT/reserved data packet, please adjust the coil!";
            lstStatusMsgs.Add(stsf);
            return new StatusMessage(lstStatusMsgs, 1);
        }
        #endregion

    }
}
