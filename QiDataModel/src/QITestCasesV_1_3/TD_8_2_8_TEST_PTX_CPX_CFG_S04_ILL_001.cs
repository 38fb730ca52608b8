/*
 * Sends a Control Error packet built from 0x03 and one random byte as the illegal packet in test 8
 * of section 8, then grades the capture. ExecuteTestcase starts the service, runs the illegal-data
 * and response interactions, waits for the CE packet and stores the capture as one
 * QIvalidationhelper. ValidateTest() reads the helper at index 0, and the overload records whether
 * the CE packet was sent and passes it, with a LOC packet from a later power-transfer phase, to
 * GetT_terminate. ExecuteTestcase must run before ValidateTest; with no helper stored, the result
 * is INVALID.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Control error variant: the illegal CE packet is sent with no configuration-packet check, so
    /// only two subresults are produced.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_001 : QITestCases.iTestCase
    {
        /// <summary>
        /// Must be set before either public method runs, since both read TestId and
        /// TestResultObject from it.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// The field is overwritten on each run; the random data is regenerated every time.
        /// </summary>
        private List<byte> payload = new List<byte>();

        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // Start_Service runs even for an unselected case, and it is paired with the
            // Stop_Service call at the end.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload is 0x03 followed by one random byte, so each run sends a different
                // value.
                payload = ObjComm.objhelper.getrandomData(1);
                // For a random byte of 0x5A, the payload sent is {0x03, 0x5A}; 0x03 always stays
                // first because the random data is appended after it.
                List<byte> temp = new List<byte>() { 0x03 };
                temp.AddRange(payload);
                // The number 8 and Section_8 match the TD_8_2_8 labels used in the subresults.
                ObjComm.StartTestCase_V_1_3(8, CoilType.PTX_V1_3, SectionID.Section_8, false, true, temp);
                ObjComm.Pol_UserInteractions(TestAction.IllegalData1, CoilType.PTX_V1_3, true, true);
                // The 500 ms pause separates the illegal-data interaction from the response
                // interaction.
                ObjComm.WaitFor(500); 
                ObjComm.Pol_UserInteractions(TestAction.Response, CoilType.PTX_V1_3, true, true);
                // Only the single CE element from AddStatusMsgs is awaited, within the one-minute
                // delay parameter.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // One helper is added per selected run, and only index 0 is validated.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_V1_3));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bResult;
        }
        public bool ValidateTest()
        {
            bool bResult = false;

            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload always returns false, so the outcome is only on the result
                    // object.
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overall result is read back after the subresults are added and applied
                    // again.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bResult;
        }

        /// <summary>
        /// Always returns false; results go into qITest. Exceptions are logged and swallowed.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {
                // Either one subresult is recorded (illegal phase or CE packet missing) or both,
                // when the CE packet is found.
                QITestResult TestCaserslt = new QITestResult("TD_8_2_8 : Verify Control Error packet", 1);
                QITestResult TestCaserslt1 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                QIPhaseControl qIPhaseControl_ = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.illegalpacket1, 0, 1);
                if (qIPhaseControl_ != null)
                {
                    QIMsg qiMessage = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_, MsgType.ControlError, 1);
                    if (qiMessage != null)
                    {
                        // Timing is mapped from the CE packet itself, because no adjacency to a
                        // configuration packet is checked.
                        ModuleHelper.Map_TestResult_Index_Timing(TestCaserslt, qiMessage.GlobalPktIndex, qiMessage.dStartTime, qiMessage.dStopTime);
                        // This PASS is final, because no later step rewrites subresult 1.
                        TestCaserslt.UpdateTestResult(TestResult.PASS);
                        TestCaserslt.UpdateTestDesc("Tester sent CE data packet at " + ModuleHelper.FormatTime(qiMessage.dStartTime, Units.microsecond));
                        qITest.AddTest(TestCaserslt);
                        // The power-transfer phase is searched for from the illegal phase's index
                        // onward.
                        QIPhaseControl qiphasetemp = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qIPhaseControl_.index, 1);
                        if (qiphasetemp != null)
                        {
                            // May be null when no LOC packet is present, and it is passed to
                            // GetT_terminate unchecked.
                            QIMsg dummyMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphasetemp, MsgType.LOC, 1);
                            ObjComm.objhelper.GetT_terminate(TestCaserslt1, dummyMsg, qiMessage);
                            qITest.AddTest(TestCaserslt1);
                        }
                        else
                        {
                            // With no power-transfer phase after the illegal phase, subresult 2
                            // fails with the fixed text and no measurement.
                            TestCaserslt1.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            TestCaserslt1.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(TestCaserslt1);
                        }
                    }
                    else
                    {
                        TestCaserslt.UpdateTestResult(TestResult.INVALID);
                        TestCaserslt.UpdateTestDesc("Tester unable to send CE packet,Verify the setup and rerun");
                        qITest.AddTest(TestCaserslt);
                    }
                }
                else
                {
                    // This uses the CFG variant of the termination check, unlike the _Neg variant
                    // in the DSR and NEGO cases.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(TestCaserslt, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ControlError));
                    qITest.AddTest(TestCaserslt);
                }
            }
            catch (Exception ex)
            {
                // Subresults added before the exception remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bResult;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lsmsg = new List<StatusMessageElement>();
            // The element names the packet that waitforvalidMsgs waits for; its two strings are
            // the texts for received and not yet received.
            StatusMessageElement ste_One = new StatusMessageElement(MsgType.ControlError, false, 1) { strReceivedExpData = "Tester sent CE data packet.", strNotreceivedExpData = "Tester yet to send CE data packet, please adjust the coil!" };
            lsmsg.Add(ste_One);
            // Only one status element is expected, so the count is 1.
            StatusMessage sm = new StatusMessage(lsmsg, 1);
            return sm;
        }
    }
}
