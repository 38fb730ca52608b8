/*
 * Drives a configuration-phase test where the tester injects a Prop/12 proprietary packet and the
 * device's reaction is graded. Execution starts the service and, when the test is selected, does
 * several things in turn. It sends the type byte plus payload into the run and walks the user
 * through start and ADC calibration. It then waits for messages and keeps the capture in the
 * helper list. Validation reads the first captured helper and records up to three numbered
 * sub-results on the test's result object. The service is stopped whether or not the test was
 * selected. Manual mode skips validation entirely.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Validation depends on the helper list that ExecuteTestcase fills, so execution must come
    /// first.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_042 : QiDataModel.QITestCases.iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// ExecuteTestcase replaces this with the Prop/12 payload; it follows the type byte in the
        /// injected packet.
        /// </summary>
        List<byte> payload = new List<byte>();
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_042()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retvalue = false;
            // Start and stop bracket the whole method under the same test id, so an unselected
            // test still opens and closes the service.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The injected packet is the PROP12 type byte followed by this payload, e.g.
                // [PROP12, p0, p1, ...].
                payload = ObjComm.objhelper.UpdatePayload((int)MsgType.PROP12);
                List<byte> _proprietaryPkts = new List<byte>();
                _proprietaryPkts.Add((byte)MsgType.PROP12);
                _proprietaryPkts.AddRange(payload);
                // The packet list is handed to the run for section S03_Config_Packet on the BPP
                // coil; the other arguments are fixed for this test.
                ObjComm.StartTestCase_V_1_3(6, CoilType.BPP, SectionID.S03_Config_Packet, false, true, _proprietaryPkts, false, -1, true, 0, false, false);
                ObjComm.Pol_UserInteractions(TestAction.Populate_and_Start_Test, CoilType.BPP);
                ObjComm.WaitFor(500);
                // Calibration is requested only after the start prompt and a WaitFor(500) pause.
                ObjComm.Pol_UserInteractions(TestAction.ADC_Calibration, CoilType.BPP);
                // Uses the one-minute timing value and the Prop/12 status element; the outcome is
                // not checked, so the capture is stored on the next line either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only index 0 is validated, so captures from later executions on the same object
                // are not graded.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BPP));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return retvalue;
        }

        public bool ValidateTest()
        {
            bool retvalue = false;
            // Manual mode returns false and leaves the result object unchanged.
            if (!QiDataModel.ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Without a stored capture there is nothing to grade, so the test is
                    // Could_Not_Test.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Could_Not_Test);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }


            return retvalue;
        }

        /// <summary>
        /// Every path returns false; the verdict lives in the sub-results added to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retvalue = false;
            try
            {
                // Sub-results 1, 2 and 3 cover the Prop/12 check, the identification extension
                // check and the T_terminate measurement.
                QITestResult Byte1Configuration = new QITestResult("TD_8_2_6 : Verify Prop/12 packet", 1);
                QITestResult icSpecifictbytes = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult T_terminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                //Common verification
                double tterminate = 0.0;
                // Looks up the ID_Packet phase with 0 and ECHO as arguments; if none is found,
                // control goes to the illegal-packet termination check.
                QIPhaseControl _packetsequence = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID_Packet, 0, (int)MsgType.ECHO);
                if (_packetsequence != null)
                {
                    QIMsg pkt04 = ObjComm.objhelper.GetExpectedPacketfromPhase(_packetsequence, MsgType.PROP12);
                    if (pkt04 != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(Byte1Configuration, pkt04.GlobalPktIndex, pkt04.dStartTime, pkt04.dStopTime);
                        Byte1Configuration.UpdateTestResult(TestResult.PASS);
                        Byte1Configuration.UpdateTestDesc("Tester sent Prop/12 data packet at " + ModuleHelper.FormatTime(pkt04.dStartTime, Units.Miliseconds));
                        qITest.AddTest(Byte1Configuration);

                        QIMsg IDpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_packetsequence, MsgType.Identification);
                        // IDpkt is not null-checked here and is verified against the IDPkt01
                        // extension value.
                        ObjComm.objhelper.VerifyIdentificationPacket(icSpecifictbytes, IDpkt, (uint)(uint)(packetextfield.IDPkt01));
                        qITest.AddTest(icSpecifictbytes);

                        int NCDindex = _packetsequence.index;
                        // The ID phase's index is passed when looking up the detachment phase.
                        QIPhaseControl Detachment = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detachment,NCDindex);
                        if (Detachment != null)
                        {
                            QIMsg PktB0 = ObjComm.objhelper.GetExpectedPacketfromPhase(Detachment, MsgType.PKT_0XBO);
                            // Sub-result 3 is filled from the detachment phase's B0 packet and the
                            // Prop/12 packet.
                            ObjComm.objhelper.GetT_terminate(T_terminate, PktB0, pkt04);
                            qITest.AddTest(T_terminate);
                        }
                        else
                        {
                            // A missing detachment phase fails sub-result 3 directly.
                            T_terminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            T_terminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(T_terminate);
                        }
                    }
                    else
                    {
                        // Checks 2 and 3 are not recorded when the Prop/12 packet is absent.
                        Byte1Configuration.UpdateTestResult(TestResult.Could_Not_Test);
                        Byte1Configuration.UpdateTestDesc("Tester unable to send Prop/12 packet, Verify the setup and rerun");
                        qITest.AddTest(Byte1Configuration);
                    }
                }
                else
                {
                    // With no identification phase, sub-result 1 is graded with the Prop/12
                    // message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(Byte1Configuration, qIvalidationhelper, MsgType.PROP12.GetMsgLengthfromEnum());
                    qITest.AddTest(Byte1Configuration);
                }
            }
            catch (Exception ee)
            {
                // Logs with the test id and swallows the exception; sub-results added so far
                // remain on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.Default, testCase.TestId + " --> ValidateTest()" + ee);
            }
            return retvalue;
        }
        /// <summary>
        /// Builds a single PROP12 element decoded MSBtoLSB, with texts for received and not yet
        /// received (asking to adjust the coil); it is passed to waitforvalidMsgs.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _lstMsgs = new List<StatusMessageElement>();
            StatusMessageElement phasementioned;
            phasementioned = new StatusMessageElement(MsgType.PROP12, MsgDecodedEnum.MSBtoLSB);
            phasementioned.strReceivedExpData = "Tester sent Prop/12 data packet.";
            phasementioned.strNotreceivedExpData = "Tester yet to send Prop/12 data packet, please adjust the coil!";
            _lstMsgs.Add(phasementioned);
            StatusMessage stmessages = new StatusMessage(_lstMsgs);
            return stmessages;
        }

    }
}
