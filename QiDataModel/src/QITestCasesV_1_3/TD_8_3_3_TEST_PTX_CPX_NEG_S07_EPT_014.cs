/*
 * Runs a scenario in which the tester sends an EndPowerTransfer packet carrying a byte from
 * getEPTRandomPayload, and checks that the captured packet carries it. ExecuteTestcase stores the
 * byte in payload and passes it with TestValues.EPT_packet as the input list. It then runs attach,
 * wait and detach, waits for an EndPowerTransfer message and stores the capture. ValidateTest
 * finds a communication phase, compares the EPT_RESERVED64 value with payload, then grades
 * consecutive EPT timing and T-terminate from the last EPT packet. The payload field links the two
 * methods, so both must run on the same instance, in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_014 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected run adds one capture, and ValidateTest uses only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Written in ExecuteTestcase and compared in ValidateTest. It stays 0 when the test is not
        /// selected, but then there is no capture to compare against.
        /// </summary>
        private byte payload = 0;
        /// <summary>
        /// Test Case
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        /// <summary>
        /// Handle to global setting object
        /// </summary>
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Object that holds POL data for all coils for validation purpose
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_8_3_3_TEST_PTX_CPX_NEG_S07_EPT_014()
        {
            // The list starts empty, so Count == 0 in ValidateTest means nothing was captured.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool result = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The chosen byte must outlive this call because ValidateTest compares against it.
                // A second run replaces it, while the graded capture stays at index 0.
                payload = ObjComm.objhelper.getEPTRandomPayload();
                // The input list holds two bytes: TestValues.EPT_packet followed by the payload.
                List<byte> InputList = new List<byte> { (byte)TestValues.EPT_packet, payload };
                // The settings match the other EPT runs, with only the input list differing.
                ObjComm.StartTestCase_V_1_3(3, CoilType.GOOD, SectionID.SECTION_12, false, true, InputList, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.ATTACHCOIL);
                // Handling entry criteria
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.DETACHCOIL, CoilType.GOOD);
                // The second argument is QITimingParameters._1_MinutesDelay, and the status list
                // waits for an EndPowerTransfer message.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This is the only place the list grows.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE, CoilType.GOOD));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return result;
        }

        public bool ValidateTest()
        {
            bool bSuccess = false;

            if (!QiDataModel.ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are appended by the overload, then TestResult is re-applied.
                    bSuccess = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list gives UNDEFINED plus a rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNDEFINED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bSuccess;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bSuccess = false;
            try
            {
                // Test Result
                QITestResult ePT_Test = new QITestResult("TD_8_3_3 : Verify EPT/reserved packet", 1);
                // Numbered 1 to 3, the sub-results are added in the order EPT, consecutive,
                // T-terminate.
                QITestResult TerminateTest = new QITestResult("TD_8_3_3 : Verify T-terminate", 2);
                QITestResult consecutiveTest = new QITestResult("TD_8_3_3 : Verify consecutive EPT packets", 3);

                // Identify Reset Phase
                QIPhaseControl qIPhase_untilCE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.RESETPHASE, 0, 0);

                // When there is no reset phase, a direct COMMPHASE lookup with InputType_1 and Any
                // is used. Otherwise GetPreviousQIPhase is called from the reset phase's index.
                // From here the variable holds that communication phase.
                if (qIPhase_untilCE == null)
                    qIPhase_untilCE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.COMMPHASE, (int)Instance.InputType_1, (int)Instance.Any);
                else
                    qIPhase_untilCE = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.COMMPHASE, qIPhase_untilCE.index);

                if (qIPhase_untilCE != null)
                {
                    // A missing phase or missing EndPowerTransfer packet records only the EPT
                    // sub-result, as UNDEFINED.
                    var sentEPTPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase_untilCE, MsgType.EndPowerTransfer, (int)Instance.Any);
                    if (sentEPTPkt != null)
                    {
                        var QIElement = ObjComm.objhelper.GetQIdecodedElement(sentEPTPkt.iMsgElements, MsgDecodedEnum.EPT_RESERVED64);
                        // Timing is mapped before the value check, so both outcomes carry the
                        // packet's global index and times.
                        ModuleHelper.Map_TestResult_Index_Timing(ePT_Test, sentEPTPkt.GlobalPktIndex, sentEPTPkt.dStartTime, sentEPTPkt.dStopTime);
                        // Passes only if the decoded value equals the stored byte. For example,
                        // payload 200 needs a ParamValue of 200. A mismatch is UNDEFINED, not
                        // FAIL.
                        if (QIElement.ParamValue == payload)
                        {
                            ePT_Test.UpdateTestResult(TestResult.PASS);
                            ePT_Test.UpdateTestDesc("Tester sent EPT/reserved data packet at " + ModuleHelper.FormatTime(sentEPTPkt.dStartTime));
                        }
                        else
                        {
                            ePT_Test.UpdateTestResult(TestResult.UNDEFINED);
                            ePT_Test.UpdateTestDesc("Tester unable to send EPT/reserved data packet.");
                        }
                        qITest.AddTest(ePT_Test);

                        //Measure consecutive EPT Packets
                        var qIMsgs_cePtkts = qIPhase_untilCE.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer);
                        if (qIMsgs_cePtkts.Count > 0)
                            sentEPTPkt = qIMsgs_cePtkts.Last();
                        else
                            sentEPTPkt = null;

                        // Both helper calls take the same list. The consecutive sub-result is
                        // added whenever an EPT packet was found.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(consecutiveTest, qIMsgs_cePtkts);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(consecutiveTest, qIMsgs_cePtkts);
                        qITest.AddTest(consecutiveTest);

                        // Capture T_terminate Test.
                        QIPhaseControl qIPhase_terminate = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TERMINATEPHASE, qIPhase_untilCE.index, (int)TerminateInstance.DEFAULT);

                        if (qIPhase_terminate != null)
                        {
                            // GetT_terminate receives the QI_DETACHED packet with instance 1 and
                            // the last EPT packet, and fills TerminateTest.
                            var terminateType = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase_terminate, MsgType.QI_DETACHED, 1);
                            ObjComm.objhelper.GetT_terminate(TerminateTest, terminateType, sentEPTPkt);
                            qITest.AddTest(TerminateTest);
                        }
                        else
                        {
                            // A missing terminate phase gives FAIL, the only FAIL outcome in this
                            // method.
                            TerminateTest.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            TerminateTest.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(TerminateTest);
                        }
                    }
                    else
                    {
                        ePT_Test.UpdateTestResult(TestResult.UNDEFINED);
                        ePT_Test.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                        qITest.AddTest(ePT_Test);
                    }
                }
                else
                {
                    ePT_Test.UpdateTestDesc("Tester failed to send EPT packet,Verify the setup and re run");
                    ePT_Test.UpdateTestResult(TestResult.UNDEFINED);
                    qITest.AddTest(ePT_Test);
                }
            }
            catch (Exception _ex)
            {

                // Only writes the exception and test id to the file debug log, and sub-results
                // added before it remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILE, testCase.TestId.ToString() + " --> ValidateTest()" + _ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// One element is built per call, waiting for any EndPowerTransfer message and supplying
        /// the operator's received and not-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
		{
            // Specify which type of messages that will received wait for updating validation results.
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            var statusElement1 = new StatusMessageElement(MsgType.EndPowerTransfer, false);
            statusElement1.strReceivedExpData = "Tester sent EPT data packet.";
            statusElement1.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            statusMessageElements.Add(statusElement1);


            return new StatusMessage(statusMessageElements);

        }

    }
}
