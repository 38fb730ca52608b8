/*
 * Drives a tester-to-BSUT case in which the tester sends an eight-byte packet: two fixed leading
 * bytes, a random two-byte code kept in mancode, and four random bytes. ExecuteTestcase starts the
 * case on ObjComm, prompts the operator through power-up and coil positioning, waits with a status
 * message that watches for Identification packets and stores the capture. ValidateTest reads the
 * first capture, takes the last Identification packet of the handshake phase and adds sub-results
 * for that packet, the Ext bit and T_terminate; when no such packet or phase is found, an
 * illegal-packet termination check decides instead. ExecuteTestcase must run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_037: iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Set from GetRandomPRMC on each selected run and kept afterwards; only its low 16 bits
        /// reach the packet.
        /// </summary>
        uint mancode = 0;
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

        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_037()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected case leaves mancode and the capture list untouched, so ValidateTest
            // later finds no capture.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> testpacket = new List<byte> { 0x71,0x13 };                 
                mancode = ModuleHelper.GetRandomPRMC();
                // The code goes out high byte first: for mancode 0x1234 the bytes are 0x12 then
                // 0x34, and for 0x12345 they are 0x23 then 0x45, because each byte is masked to
                // 0xFF.
                testpacket.Add((byte)((mancode >> 8) & 0xFF));
                testpacket.Add((byte)(mancode & 0xFF));
                testpacket.AddRange(ObjComm.objhelper.getrandomData(4));
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTx_Tester_To_BSUT, false, true, testpacket);
                ObjComm.Pol_UserInteractions(TestAction.EstablishPower_11_Members_MultipleCheck, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.CorrectPosition_2_MemberMultipleCheck, CoilType.PTX);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always returns false; the capture stored in qIvalidationhelpers is what ValidateTest
            // works from.
            return retResult;
        }
        public bool ValidateTest()
        {
            bool retResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated, and TestResultObject's own TestResult
                    // is then passed back through UpdateTestResult.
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

                // Sub-results are added only on the branches that fill them, giving one entry on
                // the fallback paths and three when the packet is found.
                QITestResult qiIdentificationpkt = new QITestResult("TD_8_2_6 : Verify Identification packet", 1);
                QITestResult qiExtbit = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult qiTerminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);

                QIPhaseControl phase1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_PHASE_I_HANDSHAKE, 0, 2, MsgType.QI_BSUT_POWER_TRANSFER_PHASE_RESULT);
                if (phase1 != null)
                {
                    QIMsg followPkt = null;
                    // The loop body runs at most once and takes data.Last(), so followPkt is the
                    // last Identification packet of phase 1, or null when the list is empty.
                    List<QIMsg> data = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(phase1.qIMsgs, MsgType.Identification);
                    foreach (var qimsg in data)
                    {
                        followPkt = data.Last();
                        break;
                    }
                    if (followPkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qiIdentificationpkt, followPkt.GlobalPktIndex, followPkt.dStartTime, followPkt.dStopTime);
                        qiIdentificationpkt.UpdateTestResult(TestResult.PASS);
                        qiIdentificationpkt.UpdateTestDesc("Tester sent ID data packet at "+ ModuleHelper.FormatTime(followPkt.dStartTime, Units.MICRO));
                        // This second check on the same packet runs after PASS and its description
                        // are set, passing -1, 3 and 1 through to VerifyIdentificationPacket.
                        ObjComm.objhelper.VerifyIdentificationPacket(qiIdentificationpkt, followPkt, -1, 3, 1);
                        qITest.AddTest(qiIdentificationpkt);
                          
                        // The Ext bit check uses a separate lookup of an Identification packet in
                        // phase 1 rather than followPkt.
                        QIMsg oIQIDMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(phase1, MsgType.Identification, 1);
                        ObjComm.objhelper.VerifyIdentificationPacket(qiExtbit, oIQIDMsg, 1);
                        qITest.AddTest(qiExtbit);

                        QIPhaseControl phase7 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_PHASE_VII_TERMINATE, phase1.index, 1, MsgType.QI_BSUT_POWER_TRANSFER_PHASE_RESULT);
                        if (phase7 != null)
                        {

                            QIMsg TerminatePkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase7, MsgType.QI_BSUT_POWER_LOSS_OR_REMOVAL, 1);
                            // T_terminate is measured from followPkt, the last Identification
                            // packet of the handshake phase.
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
                        // No Identification packet in phase 1 and no phase 1 at all lead to the
                        // same result: the illegal-packet termination check, given the
                        // Identification message length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qiIdentificationpkt, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.Identification));
                        qITest.AddTest(qiIdentificationpkt);  
                    }
                }
                else
                {
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qiIdentificationpkt, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.Identification));
                    qITest.AddTest(qiIdentificationpkt);                  
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed; sub-results already added
                // remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retResult;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            // The operator prompts refer to identification data, matching the Identification type
            // this element watches for with LEN decoding.
            StatusMessageElement qistatus = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.LEN, null);
            qistatus.strReceivedExpData = "Tester sent identification data packet.";
            qistatus.strNotreceivedExpData = "Tester yet to send identification data packet, please adjust the coil!";
            lstStatusMsgs.Add(qistatus);
            return new StatusMessage(lstStatusMsgs, 1);
        }

    }
}
