/*
 * Sends one randomly drawn reserved packet type on the PTX coil and checks for it in a
 * Configuration phase, then measures how the unit terminated. ExecuteTestcase draws the type,
 * builds the payload, pulses the coil, waits and keeps one message snapshot. ValidateTest grades
 * that first snapshot, so it must follow ExecuteTestcase on the same instance. Grading records a
 * packet sub-test and, when the packet is found, a T_terminate sub-test from the EndPowerTransfer
 * in a following Termination phase.
 */
using AppFrameWork;
using TeldeVio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// CPX_CFG_TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_047
    /// 3.47 TD_8_2_2: Reserved Packets during the Configuration Phase
    /// </summary>
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_047 : iTestCase
    {
        /// <summary>
        /// Tester link from the constructor; objhelper on it supplies the draw, payload and phase
        /// searches.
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
        /// Snapshots list; each selected run appends one and only index 0 is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Drawn reserved type, empty until the selected branch of ExecuteTestcase fills it;
        /// First() on it then throws InvalidOperationException.
        /// </summary>
        List<MsgType> randomPacket = new List<MsgType>();

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_047()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool rslt = false;

            // Stop_Service below runs for the same test id even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // Without selection no snapshot is taken, and ValidateTest reports MANUAL unless
            // manual mode is on.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payloadBytes = new List<byte>();

                // One random reserved type is requested; only its first element is used.
                randomPacket = ObjComm.objhelper.getRandomReservedPacket(1);
                // Payload layout: the type's value as a byte, then UpdatePayload's bytes for that
                // value. For value N this gives [N, UpdatePayload(N)...].
                payloadBytes.Add((byte)randomPacket.First());
                payloadBytes.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomPacket.First()));

                // Starts the Illegal_Packets section on the PTX coil; the other arguments are
                // passed through unchanged.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTX, SectionID.Illegal_Packets, false, true, payloadBytes);
                // Coil on, WaitFor(500), then a full stop before collecting messages.
                ObjComm.Pol_UserInteractions(TestAction.Turn_ON_Coil, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop_All, CoilType.PTX);
                // The prompt from AddStatusMsgs names the drawn type because randomPacket is
                // already set at this point.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The snapshot taken here is the only input ValidateTest grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return rslt;
        }

        /// <summary>
        /// No-op in manual mode; otherwise grades snapshot 0 or records MANUAL with a re-run hint
        /// when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool rslt = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    rslt = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies TestResultObject's result once sub-tests have been added.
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
        /// PASS plus a measured T_terminate, PASS plus a FAIL T_terminate, MANUAL when the packet
        /// is missing, or the helper's fallback when there is no Configuration phase.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool rslt = false;
            try
            {
                string strQiTest1 = "TD_8_2_2 : Verify Reserved packet";
                QITestResult qiTestResult = new QITestResult(strQiTest1, 1);

                string strQiTest2 = "TD_8_2_2 : Measure T_terminate";
                QITestResult Qiterminate = new QITestResult(strQiTest2);

                // Configuration phase search tagged Illegal_packets with arguments 0 and 0.
                QIPhaseControl RESERVED = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 0, MsgType.Illegal_packets);

                if (RESERVED != null)
                {
                    // The search key is the type drawn during ExecuteTestcase.
                    QIMsg qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(RESERVED, randomPacket.First());
                    if (qiMsg != null)
                    {
                        // Stores the packet's global index and timing; the description shows the
                        // start time in microseconds.
                        ModuleHelper.Map_TestResult_Index_Timing(qiTestResult, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                        qiTestResult.UpdateTestResult(TestResult.PASS);
                        qiTestResult.UpdateTestDesc("Tester sent Reserved packet at " + ModuleHelper.FormatTime(qiMsg.dStartTime, Units.Microseconds));
                        qITest.AddTest(qiTestResult);

                        // Uses the matched phase's index and 1 so the Termination lookup follows
                        // that phase.
                        QIPhaseControl tdPhase_TerminationRes = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, RESERVED.index, 1, MsgType.Illegal_packets);

                        if (tdPhase_TerminationRes != null)
                        {
                            QIMsg qiMsg_termination = ObjComm.objhelper.GetExpectedPacketfromPhase(tdPhase_TerminationRes, MsgType.EndPowerTransfer);
                            // GetT_terminate decides Qiterminate from the reserved packet and the
                            // EndPowerTransfer message.
                            ObjComm.objhelper.GetT_terminate(Qiterminate, qiMsg_termination, qiMsg);
                            qITest.AddTest(Qiterminate);
                        }
                        else
                        {
                            // No Termination phase found: T_terminate is FAIL with a fixed 28 ms
                            // text.
                            Qiterminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            Qiterminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Qiterminate);
                        }
                    }
                    else
                    {
                        // Packet absent from the phase yields MANUAL and no T_terminate entry.
                        qiTestResult.UpdateTestResult(TestResult.MANUAL);
                        qiTestResult.UpdateTestDesc("Tester unable to send Reserved packet,Verify the setup and rerun");
                        qITest.AddTest(qiTestResult);
                    }
                }
                else
                {

                    // Fallback without a Configuration phase uses the drawn type's message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qiTestResult, qIvalidationhelper, randomPacket.First().GetMsgLengthfromEnum());
                    qITest.AddTest(qiTestResult);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at INFORMATIONAL level; sub-tests already added remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return rslt;
        }

        /// <summary>
        /// Prompt for the message wait naming the drawn type; randomPacket must already be filled.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listObj = new List<StatusMessageElement>();
            StatusMessageElement buildMsg = new StatusMessageElement(randomPacket.First());
            buildMsg.strReceivedExpData = "Tester sent Reserved packet.";
            buildMsg.strNotreceivedExpData = "Tester yet to send Reserved packet, please adjust the coil!";
            listObj.Add(buildMsg);
            StatusMessage objStatus = new StatusMessage(listObj);
            return objStatus;
        }
    }
}
