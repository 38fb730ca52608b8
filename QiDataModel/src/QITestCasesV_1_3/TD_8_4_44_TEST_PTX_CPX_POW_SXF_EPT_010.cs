/*
 * Runs one tester scenario and grades it. ExecuteTestcase has the tester send an EPT/if end-power
 * packet, powers the primary coil, waits for messages and stores the decoded log as a
 * QIvalidationhelper in the shared list. The parameterless ValidateTest reads only the first entry
 * of that list, so ExecuteTestcase must run first on the same instance. Grading adds up to three
 * sub-results to the case result. They cover the end-power code of the last EPT packet, the gap
 * between the configuration packet and the power status before it, and the time from the EPT
 * packet's end to the next signal-strength packet or a fallback marker.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    #region USING DIRECTIVES

    using System;
    using System.Collections.Generic;
    using System.Linq;


    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;
    #endregion

    /// <summary>
    /// TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_010
    /// </summary>
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_010 : iTestCase
    {
        #region PRIVATE VARIABLE.


        /// <summary>
        /// Shared by the run and grading steps; the constructor fills it from
        /// GetTesterCommCfgObject(false), and the ObjComm setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        #endregion

        #region  INTERFACE TO LOAD QI TEST LIB
        /// <summary>
        /// Supplies the TestId used for service start/stop and log lines, and the TestResultObject
        /// that holds the selection flag and receives grades; it starts null, so it must be set
        /// before either step runs.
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

        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures are appended in run order; the constructor starts the list empty, and the
        /// parameterless ValidateTest treats empty as a failed capture.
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
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        /// <summary>
        /// Returns false in every path, so the outcome is carried only by the helper it appends;
        /// Stop_Service runs even when the case is not selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bstatus = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstre4g = new List<byte>();
                // The byte payload for the EPT_IF code is built first because StartTestCase_V_1_3
                // takes it as an argument.
                lstre4g = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_IF, -1);

                ObjComm.StartTestCase_V_1_3(44, CoilType.PRIMARY, SectionID.TwoPtOne, false, true, lstre4g,
                    false, -1, true, 5, false, false, -1);
                // The primary coil gets Stop, a pause, then Power, in that order.
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Power, CoilType.PRIMARY);

                // Waits for the packets listed by AddStatusMsgs, bounded by the pass threshold and
                // waitseconds.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(passthreshold: 10, waitseconds: 60, updateCounter: ObjComm.iFWmsupdateCount, statusMessage: AddStatusMsgs());

                // Getupdatedmsgs is read after the wait, so the helper holds whatever was captured
                // by then.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return bstatus;
        }

        #region VALIDATE ENGINE.

        public bool ValidateTest()
        {
            bool bstatus = false;

            // In manual mode nothing is graded, the result is left as it was and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bstatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the overload has added its sub-results, TestResultObject's own
                    // TestResult is passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture, the case is marked ERROR instead of being graded.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bstatus;
        }


        /// <summary>
        /// Any exception is logged by the catch and leaves already-added sub-results in place. That
        /// includes Last on a phase with no EPT message or a null decoded element. Returns false in
        /// every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bstatus = false;

            try
            {
                // The three sub-results are told apart by their subsection IDs: OVERALL for the
                // packet, GENERICRESULT for the ping and WARNING for the shutdown.
                QITestResult qITestpktresult = new QITestResult("TD_8_4_44 : Verify EPT/if packet", (int)enQITestSubSectionID.OVERALL);
                QITestResult qITestPingResult = new QITestResult("TD_8_4_44 : Measure T_nextping", (int)enQITestSubSectionID.GENERICRESULT);
                QITestResult qITestShutdownResult = new QITestResult("TD_8_4_44 : Measure Shutdown time", (int)enQITestSubSectionID.WARNING);
                double Tnextping = 0.0;

                // get end power tranfer phase
                QIPhaseControl phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.EndPowerTransfer);

                if (phase != null)
                {
                    // get last end pkt
                    QIMsg cmphkt = phase.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer).Last();

                    // Last picks the latest EPT packet in the phase, and its stop time anchors
                    // both timing checks below.
                    if (cmphkt != null)
                    {

                        QIMsgElement objmsgelemt = ObjComm.objhelper.GetQIdecodedElement(cmphkt.iMsgElements, MsgDecodedEnum.End_Power_Code);

                        // The packet index and start time are mapped, with the start time also
                        // used as the stop time.
                        ModuleHelper.Map_TestResult_Index_Timing(qITestpktresult, cmphkt.GlobalPktIndex, cmphkt.dStartTime, cmphkt.dStartTime);

                        // Only an end-power code of 2 counts as the EPT/if packet; any other value
                        // gives ERROR.
                        if (objmsgelemt.ParamValue == 2)
                        {
                            qITestpktresult.UpdateTestResult(TestResult.PASS);
                            qITestpktresult.UpdateTestDesc("Tester sent EPT/if data packet at " + ModuleHelper.FormatTime(cmphkt.dStartTime, Units.MSEC), -1);

                        }
                        else
                        {
                            qITestpktresult.UpdateTestResult(TestResult.ERROR);
                            qITestpktresult.UpdateTestDesc("Tester unable to send EPT/if data packet", -1);
                        }

                        qITest.AddTest(qITestpktresult);

                        // The search begins at phase.index, so only a detach phase after the EPT
                        // phase qualifies.
                        QIPhaseControl phase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.V02toVrectMin, phase.index, 0, MsgType.NONE);

                        if (phase2 != null)
                        {
                            QIMsg qimsgShutdown = phase2.qIMsgs.Find(x => x.msgType == MsgType.Configuration);
                            // A detach phase without a CFG packet leaves qimsgShutdown null and
                            // the gap null.
                            QIMsg prevpowerststus = qimsgShutdown == null ? null : ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.POWER_STATUS, MsgCategory.RECEIVED, 0, qimsgShutdown.iMsgInd);
                            double? result = qimsgShutdown?.dStartTime;
                            double? result2 = prevpowerststus?.dStartTime;

                            // Example: power status starts at 12.0 s and CFG at 80.0 s, so the gap
                            // is 68 s, which exceeds 60 and gives ERROR. If either time is null,
                            // the gap is null and the check passes.
                            double? Tgap2 = result - result2;
                            double MAX_Tshutdowntime = 60;

                            if (Tgap2.GetValueOrDefault() > MAX_Tshutdowntime && Tgap2 != null)
                            {
                                qITestShutdownResult.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                qITestShutdownResult.UpdateTestResult(TestResult.ERROR);

                            }
                            else
                            {
                                qITestShutdownResult.UpdateTestResult(TestResult.PASS);
                                qITestShutdownResult.UpdateTestDesc("BSUT detached within 1min after the start of CFG packet.", -1);
                            }

                            // Timing is mapped only when a preceding power status packet exists.
                            if (prevpowerststus!=null)
                                ModuleHelper.Map_TestResult_Index_Timing(qITestShutdownResult, prevpowerststus.GlobalPktIndex, prevpowerststus.dStartTime, prevpowerststus.dStartTime);
                            qITest.AddTest(qITestShutdownResult);
                        }
                        else
                        {
                            // No detach phase after the EPT phase means FAIL.
                            qITestShutdownResult.UpdateTestResult(TestResult.FAIL);
                            qITestShutdownResult.UpdateTestDesc("Power transmitter failed to detach", -1);
                            qITest.AddTest(qITestShutdownResult);
                        }


                        // Verify cross over voltage
                        QIPhaseControl phasecrossover = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl,
                                                                                                                Phase_Type.CrossOverDetection, phase.index, 1,
                                                                                                                MsgType.SignalStrength, 0.025, 2.8);

                        if (phasecrossover != null)
                        {
                            // get ss pkt
                            QIMsg cmphkt2 = ObjComm.objhelper.GetExpectedPacketfromPhase(phasecrossover, MsgType.SignalStrength, 0);

                            // Example: EPT stops at 10.000 s and the signal-strength packet starts
                            // at 10.050 s, so T_nextping is 0.050 s. That meets the 0.032 s limit
                            // and passes.
                            Tnextping = cmphkt2.dStartTime - cmphkt.dStopTime;

                            if (Tnextping >= 0.032)
                                qITestPingResult.UpdateTestResult(TestResult.PASS);
                            else
                                qITestPingResult.UpdateTestResult(TestResult.FAIL);

                            qITestPingResult.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(Tnextping, Units.MSEC) + ", Limit : >=32ms", -1);

                            ModuleHelper.Map_TestResult_Index_Timing(qITestPingResult, cmphkt2.GlobalPktIndex, cmphkt2.dStartTime, cmphkt2.dStartTime);
                        }
                        else
                        {
                            // Without a crossover phase, the gap is taken from the rectifier data
                            // or an assertion, but only when a detach phase was found.
                            if (phase2 != null)
                            {
                                double Tnextpinggap = -1;
                                // The last rectifier sample's timestamp is divided by 100000000
                                // before it is compared with packet times.
                                double RTstoptime = (double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000;

                                // Find returns the first READY assertion in the list.
                                var lastasssertion = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.READY);

                                if (lastasssertion != null)
                                {
                                    // RTstoptime cancels out, so this equals the assertion start
                                    // minus the EPT stop. Example: 20.10 − 20.00 = 0.10 s, which
                                    // passes.
                                    Tnextpinggap = RTstoptime - (RTstoptime - lastasssertion.dStartTime) - cmphkt.dStopTime;
                                }
                                else
                                {
                                    // Without an assertion, the gap runs to the last rectifier
                                    // sample.
                                    Tnextpinggap = RTstoptime - cmphkt.dStopTime;
                                }

                                if (Tnextpinggap >= 0.032)
                                {
                                    qITestPingResult.UpdateTestResult(TestResult.PASS);
                                    qITestPingResult.UpdateTestDesc("T_nextping is > 32ms",-1);
                                }
                                else
                                {
                                    qITestPingResult.UpdateTestResult(TestResult.ERROR);
                                    qITestPingResult.UpdateTestDesc("BSUT could not enter next ping with 4V(pk-pk) after last EPT packet",-1);
                                }

                                // There is no signal-strength packet, so the result is mapped to
                                // the EPT packet.
                                ModuleHelper.Map_TestResult_Index_Timing(qITestPingResult, cmphkt.GlobalPktIndex, cmphkt.dStartTime, cmphkt.dStartTime);

                            }
                            else
                            {
                                qITestPingResult.UpdateTestResult(TestResult.FAIL);
                                qITestPingResult.UpdateTestDesc("Power transmitter failed to detach", -1);
                            }
                        }
                        qITest.AddTest(qITestPingResult);
                    }
                    else
                    {
                        qITestpktresult.UpdateTestResult(TestResult.ERROR);
                        qITestpktresult.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.", -1);
                        qITest.AddTest(qITestpktresult);
                    }
                }
                else
                {
                    qITestpktresult.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.", -1);
                    qITestpktresult.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(qITestpktresult);

                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the test id; the sub-results added before the throw
                // remain in qITest.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Runmode, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return bstatus;
        }


        /// <summary>
        /// Adding Status messages for TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_010
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // The only expected message is EndPowerTransfer. Its texts tell the user whether the
            // tester has sent EPT/if or the coil needs adjusting.
            List<StatusMessageElement> lststatusmsgs = new List<StatusMessageElement>();

            StatusMessageElement statusmes = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1,
                                                                      MsgDecodedEnum.NONE, null);
            statusmes.strReceivedExpData = "Tester sent EPT/if data packet.";
            statusmes.strNotreceivedExpData = "Tester yet to send EPT/if data packet, please adjust the coil!";
            lststatusmsgs.Add(statusmes);

            return new StatusMessage(lststatusmsgs, 1);
        }
        #endregion
    }
}
