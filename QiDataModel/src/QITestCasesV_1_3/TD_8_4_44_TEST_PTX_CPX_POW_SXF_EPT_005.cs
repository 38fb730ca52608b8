/*
 * Drives one EPT test run on a tester and then grades the captured traffic. ExecuteTestcase starts
 * the service, sends a test-case start with an EPT payload, simulates entering and leaving the
 * coil, waits for packets, and stores the captured messages in qIvalidationhelpers. ValidateTest
 * reads the first stored helper and adds three sub-results to the test's result object: the EPT
 * reason, the detach time, and T_nextping. ExecuteTestcase must run before ValidateTest on the
 * same instance, because the helper list is the only state the two share.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using TeldeVio;
    using AppFrameWork;
    using QiDataModel.QITestCases;

    /// <summary>
    /// The list filled by ExecuteTestcase is the only input the validation overloads read, so one
    /// instance has to serve both steps.
    /// </summary>
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_005 : iTestCase
    {
        #region Properties
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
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

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        
        #endregion
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_005()
        {
            // Starting with an empty list means that if execution captured nothing, ValidateTest
            // sees Count 0 and reports a tester error instead of indexing into the list.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bReturn = false;
            // The service is started before the selection check, so it is started and stopped even
            // for an unselected test.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> payload = new List<byte>();
                // The payload comes from the EPT_BF enum entry through EnumDecodeV_1_3, and
                // StartTestCase_V_1_3 sends it with the start command.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_BF);
                ObjComm.StartTestCase_V_1_3(44, CoilType.TYPE_42, SectionID.PTx_CoilPositioning, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.TYPE_2_ENTER, CoilType.TYPE_42, true, true);
                // The enter and exit interactions are separated by a 500 wait.
                ObjComm.WaitFor(500, null, false, 0, null, false);
                ObjComm.Pol_UserInteractions(TestAction.TYPE_1_EXIT, CoilType.TYPE_42, true, true);
                // The wait uses the EPT expectation from AddStatusMsgs together with the current
                // firmware update count.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(10, 660, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The snapshot from Getupdatedmsgs becomes the input that ValidateTest reads back
                // as qIvalidationhelpers[0].
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TYPE_42));
            }
            // This stop is skipped only if an earlier call throws.
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bReturn;
        }
        public bool ValidateTest()
        {
            bool bReturn = false;
            // In manual mode no result is written.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is graded, even if several runs were
                    // appended. The overload adds its sub-results to the test's own result object.
                    bReturn = ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
               
            }
            return bReturn;
            
        }

        /// <summary>
        /// The return value stays false on every path, so outcomes are reported through qITest. Any
        /// exception, such as a missing packet, is logged, and the sub-results added before it are
        /// kept.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bReturn = false;
            try
            {
                QITestResult qiResult = new QITestResult("TD_8_4_44 : Verify EPT/bf packet", 1);
                QITestResult qiResult1 = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
                QITestResult qiResult2 = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
                double nextpingMeasured = 0;
                // Looks for the end-power phase that holds an EndPowerTransfer message. If no such
                // phase is found, only the first sub-result is added, marked as a tester error.
                var EPTphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ENDPOWER, 0, 0, MsgType.EndPowerTransfer);
                if (EPTphase != null)
                {
                    // The last EPT in the phase is the one graded. Last() throws on an empty
                    // match, which the catch block logs.
                    var EPTmessage = EPTphase.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer).Last();
                    if (EPTmessage != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qiResult, EPTmessage.GlobalPktIndex, EPTmessage.dStartTime, EPTmessage.dStartTime);
                        var EPTreason = ObjComm.objhelper.GetQIdecodedElement(EPTmessage.iMsgElements, MsgDecodedEnum.TYPE_11_END_POWER_TRANSFER_ERROR);
                        // The reason code must be 0x06 for a pass. Any other value is marked as a
                        // tester error rather than a fail.
                        if (EPTreason.ParamValue == 0x06)
                        {
                            qiResult.UpdateTestResult(TestResult.PASS);
                            qiResult.UpdateTestDesc("Tester sent EPT/bf data packet at " + ModuleHelper.FormatTime(EPTmessage.dStartTime, Units.ms_milliSeconds));
                        }
                        else
                        {
                            qiResult.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                            qiResult.UpdateTestDesc("Tester unable to send EPT/bf data packet");
                        }
                        qITest.AddTest(qiResult);
                        // Searches for a CE phase using the EPT phase's index. Finding one is
                        // treated as the BSUT reattaching.
                        var DetachBSUT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CE, EPTphase.index, 0, MsgType.NotDefined);
                        if (DetachBSUT != null)
                        {
                            var firstCfgMessage = DetachBSUT.qIMsgs.Find(x => x.msgType == MsgType.Configuration);
                            // Finds the extended identification packet sent from the BSUT before
                            // the phase's first Configuration message. If there is no
                            // Configuration message, reading iMsgInd throws and the catch block
                            // logs it.
                            var previousMessage = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ExtendedIdentificationPacket, MsgCategory.TYPE_1_Bsut_To_Ptx, 0, firstCfgMessage.iMsgInd);
                            double currtime = firstCfgMessage.dStartTime;
                            double? prevtime = previousMessage?.dStartTime;
                            // Example: a Configuration message at 130 with a previous packet at
                            // 100 gives 30. With no previous packet the value is null.
                            double? BSUTdetach = prevtime.HasValue ? currtime - prevtime : (double?)null;
                            var limit = 60;
                            // A lifted comparison with null is false, so a missing previous packet
                            // falls through to PASS. For example, 75 > 60 gives a tester error,
                            // while 30 gives a pass.
                            if (BSUTdetach > limit)
                            {
                                qiResult2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                qiResult2.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                            }
                            else
                            {
                                qiResult2.UpdateTestResult(TestResult.PASS);
                                qiResult2.UpdateTestDesc("BSUT detached within 1min after the start of CFG packet.");
                            }
                            if (previousMessage != null)
                                ModuleHelper.Map_TestResult_Index_Timing(qiResult2, previousMessage.GlobalPktIndex, previousMessage.dStartTime, previousMessage.dStartTime);
                            qITest.AddTest(qiResult2);
                        }
                        else
                        {
                            qiResult2.UpdateTestResult(TestResult.FAIL);
                            qiResult2.UpdateTestDesc("Power transmitter failed to detach");
                            qITest.AddTest(qiResult2);
                        }
                        // Searches for a next-ping phase after the EPT phase, with a
                        // SpecificRequest and the crossover limits 0.025 and 2.8.
                        var nextpingillphase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.NP, EPTphase.index, 1, MsgType.SpecificRequest, 0.025, 2.8);
                        if (nextpingillphase != null)
                        {
                            var nextPingSRQ = ObjComm.objhelper.GetExpectedPacketfromPhase(nextpingillphase, MsgType.SpecificRequest);
                            // The gap is measured from the end of the EPT to the start of the
                            // SpecificRequest. For example, 700 - 50 = 650, which passes the >=
                            // 600 check.
                            nextpingMeasured = nextPingSRQ.dStartTime - EPTmessage.dStopTime;
                            if (nextpingMeasured >= 600)
                                qiResult1.UpdateTestResult(TestResult.PASS);
                            else
                                qiResult1.UpdateTestResult(TestResult.FAIL);
                            qiResult1.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(nextpingMeasured, Units.ms_milliSeconds) + ", Limit : >=600s");
                            ModuleHelper.Map_TestResult_Index_Timing(qiResult1, nextPingSRQ.GlobalPktIndex, nextPingSRQ.dStartTime, nextPingSRQ.dStartTime);
                        }

                        //bsut did not enter next ping - take SCP time and measure with last EPT packet
                        else
                        {
                            if (DetachBSUT != null)
                            {
                                double TNextEndimeasured = -1;
                                // Takes the last rectifier sample's TimeStamp divided by
                                // 100000000.0 as the scan end when no next ping appeared.
                                double SCPtimestampinsec = FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000.0;
                                AssersionMsg endscan = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.STATUS_5);
                                if (endscan != null)
                                {
                                    // The SCP terms cancel, so this equals endscan.dStartTime -
                                    // EPTmessage.dStopTime. For example, 800 - 50 gives 750, which
                                    // passes.
                                    TNextEndimeasured = SCPtimestampinsec - (SCPtimestampinsec - endscan.dStartTime) - EPTmessage.dStopTime;
                                }
                                else
                                {
                                    TNextEndimeasured = SCPtimestampinsec - EPTmessage.dStopTime;
                                }
                                // Running short of 600 here is a tester error rather than a fail,
                                // because the BSUT did reattach.
                                if (TNextEndimeasured >= 600)
                                {
                                    qiResult1.UpdateTestResult(TestResult.PASS);
                                    qiResult1.UpdateTestDesc("T_nextping is > 600sec");
                                }
                                else
                                {
                                    qiResult1.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                                    qiResult1.UpdateTestDesc("BSUT could not enter next ping with 4V(pk-pk) after last EPT packet");
                                }
                            }
                            else
                            {
                                qiResult1.UpdateTestResult(TestResult.FAIL);
                                qiResult1.UpdateTestDesc("Power transmitter failed to detach");
                            }
                        }
                        qITest.AddTest(qiResult1);
                    }
                    else
                    {
                        qiResult.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                        qiResult.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                        qITest.AddTest(qiResult);
                    }
                }
                else
                {
                    qiResult.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                    qiResult.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                    qITest.AddTest(qiResult);
                }
            }
            catch (Exception ex)
            {
                // Only this test's id and the exception are logged. Results already added to
                // qITest stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STABILITY, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bReturn;
        }
        /// <summary>
        /// Builds the single EndPowerTransfer expectation that waitforvalidMsgs_8_4_44Testcases
        /// uses while waiting. The two strings are the messages shown to the operator for the
        /// received and not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var statusMessageElements = new List<StatusMessageElement>();
            var SMElements1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.END_POWER_TRANSFER);
            SMElements1.strReceivedExpData = "Tester sent EPT/bf data packet.";
            SMElements1.strNotreceivedExpData = "Tester yet to send EPT/bf data packet, please adjust the coil!";
            statusMessageElements.Add(SMElements1);
            return new StatusMessage(statusMessageElements,1);

        }
    }
}
