/*
 * Runs and judges a test in which the tester sends an Extended Identification (XID) packet built
 * from a custom payload, and the transmitter is expected to end power transfer. ExecuteTestcase
 * builds the payload, runs the sequence, waits for the XID packet listed by AddStatusMsgs and
 * stores the capture in a QIvalidationhelper for ValidateTest. Validation checks that the XID
 * packet was sent and hands the T_terminate measurement to objhelper.GetT_terminate. When the
 * expected phase is absent, the judgement goes to ValidateIllegalPacketsTermination_CFG instead.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using System.Collections.Generic;
    using AppFrameWork;
    using TeldeVio;
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_030 : QITestCases.iTestCase
    {
        #region Local Variables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase, one helper per run; only index 0 is validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Properties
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

        #region Constructor
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_030()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        #region Implementation of QITestCases.iTestCase

        //mentod call flow from test automatin to execution until perform the test simulation
        public bool ExecuteTestcase()
        {
            bool rvalue = false;
            // The service is opened before the selection check and closed after it, so an
            // unselected case still cycles it.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> msgPayload = new List<byte>();
                // The payload starts with the bytes that EnumDecodeV_1_3 returns for XID, followed
                // by the bytes from UpdatePayload(129); it is then passed with the start call.
                msgPayload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.XID);
                msgPayload.AddRange( ObjComm.objhelper.UpdatePayload(129));
                ObjComm.StartTestCase_V_1_3(8, CoilType.ETT, SectionID.S08_2_8, false, true, msgPayload);
                ObjComm.Pol_UserInteractions(TestAction.NONE, CoilType.ETT);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VERIFY, CoilType.ETT);
                // Blocks until the XID packet is seen or the one-minute delay ends; the capture is
                // stored either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // Always false; the result lives in TestResultObject.
            return rvalue;
        }

        //Validation method used for what criteria test case result will be "Pass" or "Fail" or "Abort"
        public bool ValidateTest()
        {
            bool rvalue = false;
            // In manual mode evaluation is skipped and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    rvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture means the case cannot be judged and is marked a tester
                    // error.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TESTER_ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return rvalue;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool rvalue = false;
            try
            {
                QITestResult qITestResult = new QITestResult("TD_8_2_8 : Verify Extended Identification packet", 1);
                QITestResult qITestResult1 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                double measuredTterminate = 0.0;

                // Unlike the hold-off cases, this search keys on MSG_40ms_QIMessageStarts, and the
                // XID packet is then looked up inside the phase it finds.
                QIPhaseControl digitalPingPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QPCINITIALDATAXFR, 0, 2, MsgType.MSG_40ms_QIMessageStarts);
                if (digitalPingPhaseControl != null)
                {
                    QIMsg eMsgExtIdentification = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalPingPhaseControl, MsgType.ExtendedIdentificationPacket, 1);
                    if (eMsgExtIdentification != null)
                    {
                        // The XID subtest passes as soon as the packet is found; its packet fields
                        // are not checked.
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult, eMsgExtIdentification.GlobalPktIndex, eMsgExtIdentification.dStartTime, eMsgExtIdentification.dStopTime);
                        qITestResult.UpdateTestResult(TestResult.PASS);
                        qITestResult.UpdateTestDesc("Tester sent XID data packet at " + ModuleHelper.FormatTime(eMsgExtIdentification.dStartTime, Units.MILLISECOND));
                        qITest.AddTest(qITestResult);

                        // The terminate search starts from the XID phase's index, tying it to that
                        // phase.
                        QIPhaseControl terminateQIphaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ExpectedTerminate, digitalPingPhaseControl.index, 1, MsgType.MSG_40ms_QIMessageStarts);
                        if (terminateQIphaseControl != null)
                        {
                            QIMsg c = ObjComm.objhelper.GetExpectedPacketfromPhase(terminateQIphaseControl, MsgType.MSG_4ms_QIMessageEnds, 1);
                            // c is passed without a null check; turning the end packet and the XID
                            // packet into a T_terminate verdict is left to GetT_terminate.
                            ObjComm.objhelper.GetT_terminate(qITestResult1, c, eMsgExtIdentification);
                            qITest.AddTest(qITestResult1);
                        }
                        else
                        {
                            // Without a terminate phase the transmitter never removed power, so
                            // T_terminate fails.
                            qITestResult1.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qITestResult1.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestResult1);
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.TESTER_ERROR);
                        qITestResult.UpdateTestDesc("Tester unable to send Extended identification packet");
                        qITest.AddTest(qITestResult);
                    }
                }
                else
                {
                    // With no matching phase, the result is judged by
                    // ValidateIllegalPacketsTermination_CFG, given the XID packet length from
                    // EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qITestResult, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ExtendedIdentificationPacket));
                    qITest.AddTest(qITestResult);
                }
            } 
            catch (Exception ex) 
            {
                // Only logged: subtests added before the throw remain in qITest and false is
                // returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ExceptionData, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return rvalue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> qITCStatBar = new List<StatusMessageElement>();

            // This single element is the only packet that waitforvalidMsgs waits for, so the count
            // given to StatusMessage is 1.
            StatusMessageElement eMsgExtIdentification = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, false, 1);
            eMsgExtIdentification.strReceivedExpData = "Tester sent XID data packet.";
            eMsgExtIdentification.strNotreceivedExpData = "Tester yet to send XID data packet, please adjust the coil!";
            qITCStatBar.Add(eMsgExtIdentification);
             
            return new StatusMessage(qITCStatBar, qITCStatBar.Count);
        }
        #endregion
    }
}
