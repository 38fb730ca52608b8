/*
 * Runs one illegal-packet test on the PTX coil and then grades the captured traffic.
 * ExecuteTestcase builds a payload, starts the tester, pulses the coil, waits for messages and
 * stores one QIvalidationhelper snapshot. ValidateTest later reads the first snapshot, so
 * ExecuteTestcase must run first on the same instance. Grading looks for an Illegal_Pkt_ID_208
 * packet in a Configuration phase. It then looks for an EndPowerTransfer in a following
 * Termination phase to measure T_terminate. Outcomes are written as sub-tests into the case's
 * QITestResult.
 */
using AppFrameWork;
using TeldeVio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// CPX_CFG_TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_044
    /// 3.44 TD_8_2_2: Vendor Defined packet  during the Configuration Phase
    /// </summary>
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_044:iTestCase
    {
        /// <summary>
        /// Tester link obtained once in the constructor; every hardware call and the objhelper
        /// grading helper go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// Captured message snapshots. Each selected ExecuteTestcase run appends one, but
        /// ValidateTest only grades index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_044()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool rslt = false;
            // Start_Service and Stop_Service bracket the run under the test id, and Stop_Service
            // runs even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected case skips capture, leaving qIvalidationhelpers empty, so ValidateTest
            // takes its MANUAL branch unless manual mode is on.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payloadBytes = new List<byte>();

                // The returned list replaces the empty one created above, and the next line
                // appends to it. The payload is therefore the PROP_20 bytes followed by the bytes
                // UpdatePayload returns for 226.
                payloadBytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_20);
                payloadBytes.AddRange(ObjComm.objhelper.UpdatePayload(226));

                // Hands the payload to the tester for the Illegal_Packets section on the PTX coil;
                // the literal and flag arguments are passed through unchanged.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTX, SectionID.Illegal_Packets, false, true, payloadBytes);
                // The coil is switched on, WaitFor(500) runs, and everything is stopped before the
                // message wait begins.
                ObjComm.Pol_UserInteractions(TestAction.Turn_ON_Coil, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop_All, CoilType.PTX);
                // Blocks until the wait ends, using the one-minute delay value and the prompt from
                // AddStatusMsgs that names the packet to look for.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Snapshots the messages gathered so far; this snapshot is what ValidateTest
                // grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return rslt;
        }

        /// <summary>
        /// Grading entry point; in manual mode it changes nothing and returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool rslt = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    rslt = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result already held by TestResultObject once the sub-tests
                    // have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.MANUAL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return rslt;
        }
        /// <summary>
        /// Packet and Termination phase found gives PASS plus a measured T_terminate. Packet found
        /// without a Termination phase gives PASS plus a FAIL T_terminate. Configuration phase
        /// without the packet gives MANUAL. No Configuration phase falls back to the helper's
        /// termination check.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool rslt = false;
            try
            {
                string strQiTest1 = "TD_8_2_2 : Verify Proprietary 20 packet";
                QITestResult qiTestResult = new QITestResult(strQiTest1, 1);

                string strQiTest2 = "TD_8_2_2 : Measure T_terminate";
                QITestResult Qiterminate = new QITestResult(strQiTest2);

                // Searches the snapshot's phases for a Configuration phase tagged Illegal_packets,
                // passing 0 and 0.
                QIPhaseControl RESERVED = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 0, MsgType.Illegal_packets);

                if (RESERVED != null)
                {
                    // Only Illegal_Pkt_ID_208 is searched for, and only inside the phase found
                    // above.
                    QIMsg qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(RESERVED, MsgType.Illegal_Pkt_ID_208);
                    if (qiMsg != null)
                    {
                        // Ties the sub-result to the packet's global index and start/stop times;
                        // the description reports the start time in microseconds.
                        ModuleHelper.Map_TestResult_Index_Timing(qiTestResult, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                        qiTestResult.UpdateTestResult(TestResult.PASS);
                        qiTestResult.UpdateTestDesc("Tester sent Prop/20 packet at " + ModuleHelper.FormatTime(qiMsg.dStartTime, Units.Microseconds));
                        qITest.AddTest(qiTestResult);

                        // The Termination search is given the matched phase's index and 1,
                        // anchoring it to the phase that held the illegal packet.
                        QIPhaseControl tdPhase_TerminationRes = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, RESERVED.index, 1, MsgType.Illegal_packets);

                        if (tdPhase_TerminationRes != null)
                        {
                            QIMsg qiMsg_termination = ObjComm.objhelper.GetExpectedPacketfromPhase(tdPhase_TerminationRes, MsgType.EndPowerTransfer);
                            // GetT_terminate sets Qiterminate's outcome from the illegal packet
                            // and the EndPowerTransfer message found in that Termination phase.
                            ObjComm.objhelper.GetT_terminate(Qiterminate, qiMsg_termination, qiMsg);
                            qITest.AddTest(Qiterminate);
                        }
                        else
                        {
                            // With no Termination phase after the packet, T_terminate is graded
                            // FAIL with a fixed 28 ms description.
                            Qiterminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            Qiterminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Qiterminate);
                        }
                    }
                    else
                    {
                        // If the packet is missing, the sub-result becomes MANUAL and no
                        // T_terminate entry is added.
                        qiTestResult.UpdateTestResult(TestResult.MANUAL);
                        qiTestResult.UpdateTestDesc("Tester unable to send Proprietary packet,Verify the setup and rerun");
                        qITest.AddTest(qiTestResult);
                    }
                }
                else
                {
                    // Without a Configuration phase, grading goes to
                    // ValidateIllegalPacketsTermination_ID with the expected message length of
                    // Illegal_Pkt_ID_208.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qiTestResult, qIvalidationhelper, MsgType.Illegal_Pkt_ID_208.GetMsgLengthfromEnum());
                    qITest.AddTest(qiTestResult);
                }
            }
            catch(Exception ex)
            {
                // Exceptions are only logged at INFORMATIONAL level; sub-tests already added to
                // qITest remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return rslt;
        }

        /// <summary>
        /// Builds a one-element prompt for the message wait: the first text once an
        /// Illegal_Pkt_ID_208 is seen, the second while it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listObj = new List<StatusMessageElement>();
            StatusMessageElement buildMsg = new StatusMessageElement(MsgType.Illegal_Pkt_ID_208);
            buildMsg.strReceivedExpData = "Tester sent Prop/20 data packet.";
            buildMsg.strNotreceivedExpData = "Tester yet to send Prop/20 data packet, please adjust the coil!";
            listObj.Add(buildMsg);
            StatusMessage objStatus = new StatusMessage(listObj);
            return objStatus;
        }
    }
}
