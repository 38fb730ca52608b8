/*
 * Runs the EPT test with a random reason byte and checks that the tester echoed it.
 * ExecuteTestcase asks objhelper for a random EPT payload byte, stores it in EPTrand, and sends it
 * after 0x02 in the start payload. It then simulates entering and leaving the coil, waits for
 * packets, and keeps the captured messages. ValidateTest grades the first captured helper: the EPT
 * reason must equal the stored EPTrand, and then the detach time and T_nextping are measured. Both
 * the helper list and EPTrand are carried on the instance, so execution must come first on the
 * same object.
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
    /// Execution and validation share state through the instance fields, so one instance has to
    /// handle a whole run.
    /// </summary>
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_007 : iTestCase
    {
        #region Properties
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Set only by ExecuteTestcase. If validation runs on a fresh instance, the comparison is
        /// made against 0.
        /// </summary>
        private byte EPTrand = 0;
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
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_007()
        {
            // An empty list lets ValidateTest detect a run that captured nothing and report a
            // tester error.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bReturn = false;
            // Start_Service and Stop_Service wrap the run whether or not the test is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
               // A new byte is drawn on each execution, so a rerun overwrites the value that
               // validation checks.
               EPTrand = ObjComm.objhelper.getEPTRandomPayload();
               // The payload is two bytes: 0x02 followed by the random byte.
               List<byte> payload = new List<byte> { 0x02, EPTrand };
                ObjComm.StartTestCase_V_1_3(44, CoilType.TYPE_42, SectionID.PTx_CoilPositioning, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.TYPE_2_ENTER, CoilType.TYPE_42, true, true);
                // A 500 wait separates the simulated coil enter and exit.
                ObjComm.WaitFor(500, null, false, 0, null, false);
                ObjComm.Pol_UserInteractions(TestAction.TYPE_1_EXIT, CoilType.TYPE_42, true, true);
                // Blocks on the EndPowerTransfer expectation built by AddStatusMsgs, with the
                // current firmware update count.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(10, 660, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured snapshot is appended, and validation later reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TYPE_42));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bReturn;
        }
        public bool ValidateTest()
        {
            bool bReturn = false;
            // Manual mode leaves the result untouched.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Grades the first helper, then passes the result object's own TestResult back
                    // through UpdateTestResult.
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
        /// Always returns false, because results are recorded in qITest. Exceptions are logged, and
        /// any sub-results added before the throw are kept.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bReturn = false;
            try
            {
                QITestResult qiResult = new QITestResult("TD_8_4_44 : Verify EPT/reserved packet", 1);
                QITestResult qiResult1 = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
                QITestResult qiResult2 = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
                double nextpingMeasured = 0;
                // With no end-power phase, only the EPT sub-result is added, marked as a tester
                // error.
                var EPTphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ENDPOWER, 0, 0, MsgType.EndPowerTransfer);
                if (EPTphase != null)
                {
                    // Grades the final EPT in the phase. An empty match makes Last() throw into
                    // the catch block.
                    var EPTmessage = EPTphase.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer).Last();
                    if (EPTmessage != null)
                    {
                        var EPTreason = ObjComm.objhelper.GetQIdecodedElement(EPTmessage.iMsgElements, MsgDecodedEnum.TYPE_11_END_POWER_TRANSFER_ERROR);
                        ModuleHelper.Map_TestResult_Index_Timing(qiResult, EPTmessage.GlobalPktIndex, EPTmessage.dStartTime, EPTmessage.dStartTime);
                        // A pass needs the decoded reason to equal the byte sent in the payload.
                        // For example, if 0x3A was sent, only 0x3A passes.
                        if (EPTreason.ParamValue == EPTrand)
                        {
                            qiResult.UpdateTestResult(TestResult.PASS);
                            qiResult.UpdateTestDesc("Tester sent EPT/reserved data packet at " + ModuleHelper.FormatTime(EPTmessage.dStartTime, Units.ms_milliSeconds));
                        }
                        else
                        {
                            qiResult.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                            qiResult.UpdateTestDesc("Tester unable to send EPT/reserved data packet");
                        }
                        qITest.AddTest(qiResult);
                        // A CE phase found from the EPT phase's index is taken as the BSUT
                        // reattaching. Not finding one is a fail.
                        var DetachBSUT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CE, EPTphase.index, 0, MsgType.NotDefined);
                        if (DetachBSUT != null)
                        {
                            var firstCfgMessage = DetachBSUT.qIMsgs.Find(x => x.msgType == MsgType.Configuration);
                            // Finds the BSUT-to-PTx extended identification packet before the
                            // first Configuration message. A missing Configuration message throws
                            // when iMsgInd is read.
                            var previousMessage = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ExtendedIdentificationPacket, MsgCategory.TYPE_1_Bsut_To_Ptx, 0, firstCfgMessage.iMsgInd);
                            double currtime = firstCfgMessage.dStartTime;
                            double? prevtime = previousMessage?.dStartTime;
                            // Example: Configuration at 95 with the previous packet at 40 gives
                            // 55. With no earlier packet the value is null.
                            double? BSUTdetach = prevtime.HasValue ? currtime - prevtime : (double?)null;
                            var limit = 60;
                            // Null compares false, so the no-packet case counts as a pass. For
                            // example, 55 passes, and 61 gives a tester error.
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
                            // The result is pinned to the previous packet only when one exists.
                            if (previousMessage != null)
                                ModuleHelper.Map_TestResult_Index_Timing(qiResult2, previousMessage.GlobalPktIndex, previousMessage.dStartTime, previousMessage.dStartTime);
                            qITest.AddTest(qiResult2);
                        }
                        else
                        {
                            qiResult2.UpdateTestResult(TestResult.FAIL);
                            qiResult2.UpdateTestDesc("BSUT failed to detach");
                            qITest.AddTest(qiResult2);
                        }
                        // Looks for a next-ping phase after the EPT phase, with a SpecificRequest
                        // and the crossover limits 0.025 and 2.8.
                        var nextpingillphase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.NP, EPTphase.index, 1, MsgType.SpecificRequest, 0.025, 2.8);
                        if (nextpingillphase != null)
                        {
                            var nextPingSRQ = ObjComm.objhelper.GetExpectedPacketfromPhase(nextpingillphase, MsgType.SpecificRequest);
                            // The gap is measured from the EPT stop to the SpecificRequest start.
                            // For example, 620 - 10 = 610, which passes; 500 - 10 = 490 fails.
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
                                // Without a next ping, the last rectifier sample's TimeStamp
                                // divided by 100000000.0 is used as the end reference.
                                double SCPtimestampinsec = FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000.0;
                                AssersionMsg endscan = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.STATUS_5);
                                if (endscan != null)
                                {
                                    // The subtraction reduces to endscan.dStartTime -
                                    // EPTmessage.dStopTime, so the rectifier time only matters
                                    // when no STATUS_5 message exists.
                                    TNextEndimeasured = SCPtimestampinsec - (SCPtimestampinsec - endscan.dStartTime) - EPTmessage.dStopTime;
                                }
                                else
                                {
                                    TNextEndimeasured = SCPtimestampinsec - EPTmessage.dStopTime;
                                }
                                // A BSUT that reattached but fell short of 600 gets a tester
                                // error, not a fail.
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
                                qiResult1.UpdateTestDesc("BSUT failed to detach");
                            }
                        }
                        qITest.AddTest(qiResult1);
                    }
                    else
                    {
                        qiResult.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                        qiResult.UpdateTestDesc("Unable to send End power packet, Verify the setup and re run.");
                        qITest.AddTest(qiResult);
                    }
                }
                else
                {
                    qiResult.UpdateTestDesc("Unable to send End power packet, Verify the setup and re run.");
                    qiResult.UpdateTestResult(TestResult.TYPE_1_11_TESTER_ERROR);
                    qITest.AddTest(qiResult);
                }
            }
            catch (Exception ex)
            {
                // The log entry carries the test id and the exception text.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STABILITY, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bReturn;
        }

        /// <summary>
        /// Supplies the one EndPowerTransfer expectation for the wait loop, with the operator
        /// messages for the received and not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var statusMessageElements = new List<StatusMessageElement>();
            var SMElements1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.END_POWER_TRANSFER);
            SMElements1.strReceivedExpData = "Tester sent EPT/reserved data packet.";
            SMElements1.strNotreceivedExpData = "Tester yet to send EPT/reserved data packet, please adjust the coil!";
            statusMessageElements.Add(SMElements1);
            return new StatusMessage(statusMessageElements,1);

        }
    }
}
