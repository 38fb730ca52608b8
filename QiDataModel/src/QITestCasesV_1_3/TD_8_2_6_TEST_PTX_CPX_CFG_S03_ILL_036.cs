/*
 * Drives one tester-to-BSUT compliance case and then judges the capture. ExecuteTestcase sends a
 * packet made of header byte 0x68 followed by a payload from objhelper, prompts the operator
 * through power-up and coil positioning, waits for the expected packet type and stores the
 * captured messages as a QIvalidationhelper. ValidateTest reads the first stored capture and adds
 * sub-results to the test's result object for the tester's packet in the handshake phase, the Ext
 * bit of the Identification packet and T_terminate. ExecuteTestcase has to run first, since
 * ValidateTest only reads what it stored.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_036:iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        private List<byte> payload = new List<byte>();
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

        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_036()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty; each selected run of ExecuteTestcase appends one capture, while
            // ValidateTest only reads index 0, so a second run on the same instance is never the
            // one validated.
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString());

            // When the case is not selected, only the service start and stop happen, the capture
            // list stays empty and ValidateTest reports WRONG_SETUP outside manual mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The payload is generated from the same header byte that leads the packet, so a
                // payload of n bytes gives an n + 1 byte packet.
                payload = ObjComm.objhelper.UpdatePayload(0x68);

                List<byte> testpacket = new List<byte> { 0x68 };
                testpacket.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTx_Tester_To_BSUT, false, true, testpacket);
                ObjComm.Pol_UserInteractions(TestAction.EstablishPower_11_Members_MultipleCheck, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.CorrectPosition_2_MemberMultipleCheck, CoilType.PTX);
                // The one-minute delay and the status message from AddStatusMsgs govern this wait;
                // its result is not checked, and Getupdatedmsgs is read on the next line in every
                // case.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retResult;
        }
        public bool ValidateTest()
        {
            bool retResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                    {
                        // The overload writes its sub-results into TestResultObject; that object's
                        // own TestResult is then fed back through UpdateTestResult, and the
                        // returned value stays false.
                        retResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
                else
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.WRONG_SETUP);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
            }
            return retResult;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retResult = false;
            try
            {

                // All three sub-results exist from the start, but each is added to qITest only on
                // the branch that fills it, so either one or three entries result.
                QITestResult qiprop6 = new QITestResult("TD_8_2_6 : Verify Prop/6 packet", 1);
                QITestResult qiExtbit = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult qiTerminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                // 1. Verify Prop6 message

                QIPhaseControl phase1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_PHASE_I_HANDSHAKE, 0, 2, MsgType.QI_BSUT_POWER_TRANSFER_PHASE_RESULT);
                // A missing handshake phase does not mean wrong setup here: the else branch hands
                // qiprop6 to the illegal-packet termination check.
                if (phase1 != null)
                {
                    // Finding the tester's packet in the handshake phase records PASS with its
                    // index and timing, and fixes followPkt as the start point for T_terminate.
                    QIMsg followPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase1, MsgType.TEST_PTX_CPX_CFG_S03_ILL_036, 1);
                    if (followPkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qiprop6, followPkt.GlobalPktIndex, followPkt.dStartTime, followPkt.dStopTime);
                        qiprop6.UpdateTestResult(TestResult.PASS);
                        qiprop6.UpdateTestDesc("Tester sent Prop/6 data packet at " + ModuleHelper.FormatTime(followPkt.dStartTime, Units.MICRO));
                        qITest.AddTest(qiprop6);

                        QIMsg oIQIDMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(phase1, MsgType.Identification, 1);
                        ObjComm.objhelper.VerifyIdentificationPacket(qiExtbit, oIQIDMsg, 1);
                        qITest.AddTest(qiExtbit);

                        QIPhaseControl phase7 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_PHASE_VII_TERMINATE, phase1.index, 1, MsgType.QI_BSUT_POWER_TRANSFER_PHASE_RESULT);
                        if (phase7 != null)
                        {

                            QIMsg TerminatePkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase7, MsgType.QI_BSUT_POWER_LOSS_OR_REMOVAL, 1);
                            // GetT_terminate receives the terminate packet and followPkt and
                            // records its measurement on qiTerminate.
                            ObjComm.objhelper.GetT_terminate(qiTerminate, TerminatePkt, followPkt);
                            qITest.AddTest(qiTerminate);
                        }
                        else
                        {
                            qiTerminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qiTerminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qiTerminate);
                        }
                    }
                    else
                    {
                        // The handshake phase exists but holds no tester packet, which counts as a
                        // setup problem; the Ext bit and T_terminate checks are skipped.
                        qiprop6.UpdateTestResult(TestResult.WRONG_SETUP);
                        qiprop6.UpdateTestDesc("Tester unable to send Prop/6 packet, Verify the setup and rerun");
                        qITest.AddTest(qiprop6);
                    }
                }
                else
                {
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qiprop6, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.TEST_PTX_CPX_CFG_S03_ILL_036));
                    qITest.AddTest(qiprop6);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and not rethrown; sub-results added
                // before the failure stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retResult;
        }  
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            // One element watches for TEST_PTX_CPX_CFG_S03_ILL_036 with LEN decoding; the two
            // strings are the operator prompts for received and not yet received.
            StatusMessageElement qistatus = new StatusMessageElement(MsgType.TEST_PTX_CPX_CFG_S03_ILL_036, false, 1, MsgDecodedEnum.LEN, null);
            qistatus.strReceivedExpData = "Tester sent Prop/6 data packet.";
            qistatus.strNotreceivedExpData = "Tester yet to send Prop/6 data packet, please adjust the coil!";
            lstStatusMsgs.Add(qistatus);
            return new StatusMessage(lstStatusMsgs, 1);
        }

    }
}
