/*
 * Starts a test case with 4 and no payload, toggles the clear check, and waits on an
 * identification expectation with a literal 180 instead of the one-minute parameter. It then
 * stores the captured messages as a validation helper. ValidateTest finds the expected phase, then
 * the ContractPower phase before it, and measures the time from the configuration packet's start
 * to the signal strength packet's header start. That time is judged against a 63.8 to 64.0 ms
 * window. It also checks that an identification packet was sent in the expected phase. Both
 * verdicts are added as subtests to the test case's result object.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;
    using System;
    using System.Collections.Generic;

    internal class TD_8_1_4_TEST_PTX_CPX_PNG_S01_TIM_001 : iTestCase
    {
        /// <summary>
        /// Shared by ExecuteTestcase, which drives the tester, and ValidateTest, which uses its
        /// objhelper to search phases and packets.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one entry per selected run; ValidateTest checks only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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

        public TD_8_1_4_TEST_PTX_CPX_PNG_S01_TIM_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }
        
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // The session is started before the selection check and stopped at the end on both
            // paths.
            ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // Passing null as the payload means no byte list is handed over, unlike the EPT
                // and ILL cases.
                ObjComm.StartTestCase_V_1_3(4, CoilType.PRIMARY_COIL, SectionID.CommPhaseCommVerificationSection, false, true, null, false, -1, true, 0, false, false, -1);
                // The clear check is set, held for WaitFor(500), then cleared.
                ObjComm.Pol_UserInteractions(TestAction.DoCheckClear, CoilType.PRIMARY_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.DoUnCheckClear, CoilType.PRIMARY_COIL, true, true);
                // The second argument is the literal 180 here; the helper below is added
                // regardless of what the wait returns.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(this.testCase.TestId.ToString(), null);
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bret = false;
            // Manual mode skips validation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current result after the subtests were added
                    // to it.
                    this.testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return bret;
        }

        /// <summary>
        /// qITest is the test case's result object when called from ValidateTest(), so Test1 and
        /// Test2 become its subtests. If the expected phase is missing, only Test2 is added, as
        /// FAIL. Any exception is logged with the test id and swallowed.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bret = false;
            try
            {
                QITestResult Test1 = new QITestResult("TD_8_1_4 : Verify T_wake", 1);
                QITestResult Test2 = new QITestResult("TD_8_1_4 : Verify Identification packet", 2);

                // Looks up the expected phase by this message type cast; a null result skips the
                // timing check entirely and marks the ID check as FAIL.
                QIPhaseControl broadcastIDphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Expected, 0, 1, (MsgType)65331);
                if (broadcastIDphase != null)
                {
                    // Searches backwards from the found phase's index for the ContractPower phase,
                    // which holds the SS and configuration packets.
                    QIPhaseControl pingfrequencyphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.ContractPower, broadcastIDphase.index);
                    if (pingfrequencyphase != null)
                    {
                        QIMsg signalstrengthQIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(pingfrequencyphase, MsgType.SignalStrength, 1);
                        QIMsg configurationQIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(pingfrequencyphase, MsgType.Configuration, 1);
                        if (signalstrengthQIMsg != null && configurationQIMsg != null)
                        {
                            // Both packets must come from the same preceding phase; the difference
                            // is header start of SS minus start of configuration, in seconds.
                            double twake = signalstrengthQIMsg.dStartheaderTime - configurationQIMsg.dStartTime;//In seconds
                            // Rounds to four decimals (banker's rounding by default) before the
                            // inclusive range check. For example, 0.06394 becomes 0.0639 and
                            // passes, while 0.06412 becomes 0.0641 and is an ERROR, not a FAIL.
                            twake = Math.Round(twake, 4);
                            if (twake >= 0.0638 && twake <= 0.0640)
                                Test1.UpdateTestResult(TestResult.PASS);
                            else
                                Test1.UpdateTestResult(TestResult.ERROR);
                            // Links Test1 to the configuration packet's index and to the start and
                            // end times of the measured span.
                            ModuleHelper.Map_TestResult_Index_Timing(Test1, configurationQIMsg.GlobalPktIndex, configurationQIMsg.dStartTime, signalstrengthQIMsg.dStartheaderTime);
                            Test1.UpdateTestDesc("Tester set Twake as " + ModuleHelper.FormatTime(twake, Units.MS), -1);
                            qITest.AddTest(Test1);
                        }
                        else
                        {
                            // Either packet missing counts as a setup problem, so the result is
                            // ERROR rather than FAIL.
                            Test1.UpdateTestResult(TestResult.ERROR);
                            Test1.UpdateTestDesc("Tester unable to send SS or configuration packet, Verify the setup and rerun", -1);
                            qITest.AddTest(Test1);
                        }
                    }
                    else
                    {
                        // No preceding ContractPower phase is also reported as ERROR with a setup
                        // hint.
                        Test1.UpdateTestResult(TestResult.ERROR);
                        Test1.UpdateTestDesc("Tester unable to send SS packet, Verify the setup and rerun",-1);
                        qITest.AddTest(Test1);
                    }
                    // The ID check runs whenever the expected phase exists, whatever the timing
                    // check found.
                    QIMsg broadcastIDQIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(broadcastIDphase, MsgType.Identification, 1);
                    if (broadcastIDQIMsg != null)
                    {
                        Test2.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(Test2, broadcastIDQIMsg.GlobalPktIndex, broadcastIDQIMsg.dStartTime, broadcastIDQIMsg.dStopTime);
                        Test2.UpdateTestDesc("Tester sent ID data packet at " + ModuleHelper.FormatTime(broadcastIDQIMsg.dStartTime, Units.MS), -1);
                        qITest.AddTest(Test2);
                    }
                    else
                    {
                        // A missing ID packet is the receiver's failure, so this is FAIL rather
                        // than ERROR.
                        Test2.UpdateTestResult(TestResult.FAIL);
                        Test2.UpdateTestDesc("TPR fails to send ID packet.", -1);
                        qITest.AddTest(Test2);
                    }
                }
                else
                {
                    Test2.UpdateTestDesc("TPR fails to send ID packet.", -1);
                    Test2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(Test2);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bret;
        }

        /// <summary>
        /// Makes waitforvalidMsgs wait for one identification message, not captured for decoding,
        /// with texts for both states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            StatusMessageElement newstatusMessageElement = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.DontCaptureAndDecode);
            newstatusMessageElement.strReceivedExpData = "Tester sent ID packet.";
            newstatusMessageElement.strNotreceivedExpData = "Tester yet to send ID packet!";
            lstStatusMsgs.Add(newstatusMessageElement);
            return new StatusMessage(lstStatusMsgs);
        }
    }
}
