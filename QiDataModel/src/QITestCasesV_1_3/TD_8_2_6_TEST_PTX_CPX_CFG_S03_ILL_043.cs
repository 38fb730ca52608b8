/*
 * Runs a configuration-phase test where the tester injects a Prop/16 proprietary packet and the
 * device's response is graded. For a selected test, ExecuteTestcase sends the type byte and
 * payload into the run and prompts start, then ADC calibration. It waits for messages and saves
 * the capture as a QIvalidationhelper. The service is opened before the selection check and closed
 * afterwards in every case. ValidateTest, skipped in manual mode, grades the first saved capture
 * into up to three numbered sub-results on the test's result object.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// ExecuteTestcase must precede ValidateTest, since validation reads only the capture list
    /// execution fills.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_043 : QiDataModel.QITestCases.iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// Replaced in ExecuteTestcase by the Prop/16 payload, which follows the type byte in the
        /// injected packet.
        /// </summary>
        List<byte> payload = new List<byte>();
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_043()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retvalue = false;
            // The service is started and stopped under the same test id around the whole method,
            // selected or not.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The packet sent is the PROP16 type byte followed by this payload, e.g. [PROP16,
                // p0, p1, ...].
                payload = ObjComm.objhelper.UpdatePayload((int)MsgType.PROP16);
                List<byte> _proprietaryPkts = new List<byte>();
                _proprietaryPkts.Add((byte)MsgType.PROP16);
                _proprietaryPkts.AddRange(payload);
                // Sends the packet list into the run for section S03_Config_Packet on the BPP
                // coil; the other arguments are fixed for this test.
                ObjComm.StartTestCase_V_1_3(6, CoilType.BPP, SectionID.S03_Config_Packet, false, true, _proprietaryPkts, false, -1, true, 0, false, false);
                ObjComm.Pol_UserInteractions(TestAction.Populate_and_Start_Test, CoilType.BPP);
                ObjComm.WaitFor(500);
                // ADC calibration follows the start prompt after a WaitFor(500) pause.
                ObjComm.Pol_UserInteractions(TestAction.ADC_Calibration, CoilType.BPP);
                // Waits with the one-minute timing value and the Prop/16 status element; its
                // outcome is unchecked, so the capture is saved regardless.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Later executions on the same object append entries that ValidateTest never
                // reads, since it uses index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BPP));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return retvalue;
        }

        public bool ValidateTest()
        {
            bool retvalue = false;
            // In manual mode nothing is recorded and false is returned.
            if (!QiDataModel.ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No saved capture means nothing to grade, so the test is marked
                    // Could_Not_Test.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Could_Not_Test);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }


            return retvalue;
        }

        /// <summary>
        /// Returns false on all paths; results are recorded as sub-results on qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retvalue = false;
            try
            {
                // Sub-results 1 to 3 are the Prop/16 check, the identification extension check and
                // the T_terminate measurement.
                QITestResult Byte1Configuration = new QITestResult("TD_8_2_6 : Verify Prop/16 packet", 1);
                QITestResult icSpecifictbytes = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult T_terminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                //Common verification
                double tterminate = 0.0;
                // The ID_Packet lookup uses 0 and ECHO as arguments; null leads to the
                // illegal-packet termination check.
                QIPhaseControl _packetsequence = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID_Packet, 0, (int)MsgType.ECHO);
                if (_packetsequence != null)
                {
                    QIMsg pkt8 = ObjComm.objhelper.GetExpectedPacketfromPhase(_packetsequence, MsgType.PROP16);
                    if (pkt8 != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(Byte1Configuration, pkt8.GlobalPktIndex, pkt8.dStartTime, pkt8.dStopTime);
                        Byte1Configuration.UpdateTestResult(TestResult.PASS);
                        Byte1Configuration.UpdateTestDesc("Tester sent Prop/16 data packet at " + ModuleHelper.FormatTime(pkt8.dStartTime, Units.Miliseconds));
                        qITest.AddTest(Byte1Configuration);

                        QIMsg IDpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_packetsequence, MsgType.Identification);
                        // Verifies IDpkt, without a null check, against the IDPkt01 extension
                        // value.
                        ObjComm.objhelper.VerifyIdentificationPacket(icSpecifictbytes, IDpkt, (uint)(uint)(packetextfield.IDPkt01));
                        qITest.AddTest(icSpecifictbytes);

                        int NCDindex = _packetsequence.index;
                        // The detachment lookup is given the ID phase's index.
                        QIPhaseControl Detachment = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detachment,NCDindex);
                        if (Detachment != null)
                        {
                            QIMsg PktB0 = ObjComm.objhelper.GetExpectedPacketfromPhase(Detachment, MsgType.PKT_0XBO);
                            // GetT_terminate uses the B0 packet from the detachment phase and the
                            // Prop/16 packet to fill sub-result 3.
                            ObjComm.objhelper.GetT_terminate(T_terminate, PktB0, pkt8);
                            qITest.AddTest(T_terminate);
                        }
                        else
                        {
                            // No detachment phase makes sub-result 3 a FAIL.
                            T_terminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            T_terminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(T_terminate);
                        }
                    }
                    else
                    {
                        // Without the Prop/16 packet, only sub-result 1 is recorded.
                        Byte1Configuration.UpdateTestResult(TestResult.Could_Not_Test);
                        Byte1Configuration.UpdateTestDesc("Tester unable to send Prop/16 packet, Verify the setup and rerun");
                        qITest.AddTest(Byte1Configuration);
                    }
                }
                else
                {
                    // Lacking an identification phase, sub-result 1 is graded by the termination
                    // check with the Prop/16 message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(Byte1Configuration, qIvalidationhelper, MsgType.PROP16.GetMsgLengthfromEnum());
                    qITest.AddTest(Byte1Configuration);
                }
            }
            catch (Exception ee)
            {
                // The exception is logged with the test id and not rethrown; sub-results already
                // added stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.Default, testCase.TestId + " --> ValidateTest()" + ee);
            }
            return retvalue;
        }
        /// <summary>
        /// Returns one PROP16 element decoded MSBtoLSB, with a received text and a not-yet-received
        /// text asking to adjust the coil, for waitforvalidMsgs.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _lstMsgs = new List<StatusMessageElement>();
            StatusMessageElement phasementioned;
            phasementioned = new StatusMessageElement(MsgType.PROP16, MsgDecodedEnum.MSBtoLSB);
            phasementioned.strReceivedExpData = "Tester sent Prop/16 data packet.";
            phasementioned.strNotreceivedExpData = "Tester yet to send Prop/16 data packet, please adjust the coil!";
            _lstMsgs.Add(phasementioned);
            StatusMessage stmessages = new StatusMessage(_lstMsgs);
            return stmessages;
        }

    }
}
