/*
 * Sends one randomly drawn reserved packet type on the PTX coil, then grades whether it appeared
 * and how the unit terminated. ExecuteTestcase draws the type into randomPacket, builds the
 * payload, pulses the coil, waits and stores one snapshot. AddStatusMsgs and both ValidateTest
 * methods read randomPacket.First(), so ExecuteTestcase must have run on the same instance first.
 * Grading searches a Configuration phase for the drawn type, then a Termination phase for
 * EndPowerTransfer to measure T_terminate. Outcomes become sub-tests of the case's QITestResult.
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
    /// CPX_CFG_TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_045
    /// 3.45 TD_8_2_2: Reserved Packets during the ID Phase
    /// </summary>
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_045 : iTestCase
    {
        /// <summary>
        /// Tester link from GetTesterCommCfgObject; its objhelper supplies the random draw, the
        /// payload and all phase searches.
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
        /// Snapshots appended by ExecuteTestcase; only element 0 is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the drawn reserved type. It starts empty and is filled only in the selected branch
        /// of ExecuteTestcase; First() on an empty list throws InvalidOperationException.
        /// </summary>
        List<MsgType> randomPacket = new List<MsgType>();

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_045()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool rslt = false;

            // Service start and the Stop_Service below bracket the run by test id whether or not
            // the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // Unselected cases store no snapshot, so ValidateTest later reports MANUAL when not in
            // manual mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payloadBytes = new List<byte>();

                // Requests one random reserved type; only its first element is used anywhere
                // below.
                randomPacket = ObjComm.objhelper.getRandomReservedPacket(1);
                // The payload begins with the type's numeric value as a byte. A type with value N
                // gives [N, followed by UpdatePayload(N)'s bytes].
                payloadBytes.Add((byte)randomPacket.First());
                payloadBytes.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomPacket.First()));

                // Starts the Illegal_Packets section on the PTX coil with that payload; the other
                // arguments are passed through unchanged.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTX, SectionID.Illegal_Packets, false, true, payloadBytes);
                // The coil is turned on, WaitFor(500) runs, then everything stops before the
                // message wait.
                ObjComm.Pol_UserInteractions(TestAction.Turn_ON_Coil, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop_All, CoilType.PTX);
                // AddStatusMsgs runs here, after randomPacket is set, so the operator prompt names
                // the drawn type.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // This snapshot of received messages is the data ValidateTest grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return rslt;
        }

        /// <summary>
        /// Does nothing in manual mode; otherwise grades the first snapshot or marks the case
        /// MANUAL when none exists.
        /// </summary>
        public bool ValidateTest()
        {
            bool rslt = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    rslt = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies TestResultObject's own result after the sub-tests are attached.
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
        /// Adds a reserved-packet sub-result and, when the packet is found, a T_terminate
        /// sub-result to qITest. PASS and measured T_terminate, PASS and FAIL T_terminate, MANUAL,
        /// or the helper's fallback are the possible outcomes.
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

                // Looks for a Configuration phase tagged Illegal_packets, passing 0 and 0.
                QIPhaseControl tdPhase_Simple_ID = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0, 0, MsgType.Illegal_packets);

                if (tdPhase_Simple_ID != null)
                {
                    // Matches against the same drawn type that was sent, so the grade depends on
                    // this instance's randomPacket.
                    QIMsg qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(tdPhase_Simple_ID, randomPacket.First());
                    if (qiMsg != null)
                    {
                        // Records the packet's global index and timing on the sub-result; the PASS
                        // text reports the start time in microseconds.
                        ModuleHelper.Map_TestResult_Index_Timing(qiTestResult, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                        qiTestResult.UpdateTestResult(TestResult.PASS);
                        qiTestResult.UpdateTestDesc("Tester sent Reserved packet at " + ModuleHelper.FormatTime(qiMsg.dStartTime, Units.Microseconds));
                        qITest.AddTest(qiTestResult);

                        // The Termination search receives the matched phase's index and 1, tying
                        // it to that phase.
                        QIPhaseControl tdPhase_TerminationRes = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, tdPhase_Simple_ID.index, 1, MsgType.Illegal_packets);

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
                            // Missing Termination phase means T_terminate is recorded as FAIL with
                            // a fixed 28 ms text.
                            Qiterminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            Qiterminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Qiterminate);
                        }
                    }
                    else
                    {
                        // Phase found but packet absent: MANUAL, and T_terminate is not added.
                        qiTestResult.UpdateTestResult(TestResult.MANUAL);
                        qiTestResult.UpdateTestDesc("Tester unable to send Reserved packet,Verify the setup and rerun");
                        qITest.AddTest(qiTestResult);
                    }
                }
                else
                {
                    // No Configuration phase: ValidateIllegalPacketsTermination_ID decides, using
                    // the drawn type's message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qiTestResult, qIvalidationhelper, randomPacket.First().GetMsgLengthfromEnum());
                    qITest.AddTest(qiTestResult);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged at INFORMATIONAL level only; earlier sub-tests stay in
                // qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return rslt;
        }

        /// <summary>
        /// One-element prompt for the drawn type; requires randomPacket to be filled, which
        /// ExecuteTestcase does before calling it.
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
