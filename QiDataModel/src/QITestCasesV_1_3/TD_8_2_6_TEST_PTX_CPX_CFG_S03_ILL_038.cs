/*
 * Drives a tester-to-BSUT case where the tester sends header byte 0x76 plus a payload from
 * objhelper, and checks how the BSUT handles it. ExecuteTestcase starts the case on ObjComm,
 * prompts the operator through power-up and coil positioning, waits with a status message for
 * TEST_PTX_CPX_CFG_S03_ILL_038 and stores the capture. ValidateTest then walks three phases in
 * order: the handshake phase, phase II searched from the handshake's index, and the terminate
 * phase searched from phase II's index; it adds sub-results for the packet, the Ext bit of the
 * handshake Identification packet and T_terminate. ExecuteTestcase must run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_038: iTestCase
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

        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_038()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {


                // The payload is derived from the same header byte that leads the packet; the
                // packet is that byte followed by the payload.
                payload = ObjComm.objhelper.UpdatePayload(0x76);

                List<byte> testpacket = new List<byte> { 0x76 };
                testpacket.AddRange(payload);

                // The packet is handed over before the operator prompts below, which run as
                // power-up, WaitFor(500), then coil positioning.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTx_Tester_To_BSUT, false, true, testpacket);
                ObjComm.Pol_UserInteractions(TestAction.EstablishPower_11_Members_MultipleCheck, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.CorrectPosition_2_MemberMultipleCheck, CoilType.PTX);
                // The wait uses the one-minute delay and the status message from AddStatusMsgs;
                // Getupdatedmsgs is read afterwards regardless of what the wait saw.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Returns false on every path; the stored capture is the only output ValidateTest
            // relies on.
            return retResult;
        }
        public bool ValidateTest()
        {
            bool retResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validation reads index 0 only, so a capture appended by a later run on this
                    // instance is not checked.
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

                // qiprop6 carries the ADT/7e packet check here; one or three sub-results end up in
                // qITest depending on the branch taken.
                QITestResult qiprop6 = new QITestResult("TD_8_2_6 : Verify ADT/7e packet", 1);
                QITestResult qiExtbit = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult qiTerminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                // Without a handshake phase the case is marked WRONG_SETUP at the bottom, and the
                // illegal-packet check is not run.
                QIPhaseControl phase1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_PHASE_I_HANDSHAKE, 0, 1, MsgType.QI_BSUT_POWER_TRANSFER_PHASE_RESULT);
                if (phase1 != null)
                {
                    // Phase II is looked up from phase1.index with TEST_PTX_CPX_CFG_S03_ILL_038 as
                    // its message type; if it is missing, the illegal-packet termination check
                    // judges qiprop6 with that message's length.
                    QIPhaseControl phase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_PHASE_II_CF_AC_PROVIDER, phase1.index, 1, MsgType.TEST_PTX_CPX_CFG_S03_ILL_038);
                    if (phase2 != null)
                    {
                        QIMsg followPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase2, MsgType.TEST_PTX_CPX_CFG_S03_ILL_038, 1);
                        if (followPkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(qiprop6, followPkt.GlobalPktIndex, followPkt.dStartTime, followPkt.dStopTime);
                            qiprop6.UpdateTestResult(TestResult.PASS);
                            qiprop6.UpdateTestDesc("Tester sent ADT/7e data packet at " + ModuleHelper.FormatTime(followPkt.dStartTime, Units.MICRO));
                            qITest.AddTest(qiprop6);

                            // The Ext bit comes from the Identification packet of the handshake
                            // phase, not from phase II.
                            QIMsg oIQIDMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(phase1, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(qiExtbit, oIQIDMsg, 1);
                            qITest.AddTest(qiExtbit);

                            // The terminate phase search starts from phase2.index, the phase that
                            // held the tester's packet.
                            QIPhaseControl phase7 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_PHASE_VII_TERMINATE, phase2.index, 1, MsgType.QI_BSUT_POWER_TRANSFER_PHASE_RESULT);
                            if (phase7 != null)
                            {

                                QIMsg TerminatePkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase7, MsgType.QI_BSUT_POWER_LOSS_OR_REMOVAL, 1);
                                // GetT_terminate gets the phase 7 power-loss packet and followPkt
                                // from phase II, and records the measurement on qiTerminate.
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
                            // Phase II found without the tester's packet counts as a setup
                            // problem, and the Ext bit and T_terminate checks are skipped.
                            qiprop6.UpdateTestResult(TestResult.WRONG_SETUP);
                            qiprop6.UpdateTestDesc("Tester unable to send ADT/7e packet, Verify the setup and rerun");
                            qITest.AddTest(qiprop6);
                        }
                    }
                    else
                    {
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qiprop6, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.TEST_PTX_CPX_CFG_S03_ILL_038));
                        qITest.AddTest(qiprop6);
                    }
                }
                else
                {
                    qiprop6.UpdateTestResult(TestResult.WRONG_SETUP);
                    qiprop6.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(qiprop6);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed; earlier sub-results stay
                // on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retResult;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            // One element watches for TEST_PTX_CPX_CFG_S03_ILL_038 with LEN decoding, with
            // operator prompts for received and not yet received.
            StatusMessageElement qistatus = new StatusMessageElement(MsgType.TEST_PTX_CPX_CFG_S03_ILL_038, false, 1, MsgDecodedEnum.LEN, null);
            qistatus.strReceivedExpData = "Tester sent ADT/7e data packet.";
            qistatus.strNotreceivedExpData = "Tester yet to send ADT/7e data packet, please adjust the coil!";
            lstStatusMsgs.Add(qistatus);
            return new StatusMessage(lstStatusMsgs, 1);
        }
    }
}
