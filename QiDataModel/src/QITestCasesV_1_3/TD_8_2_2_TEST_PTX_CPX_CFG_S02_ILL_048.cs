/*
 * Sends one randomly drawn reserved packet type on the PTX coil, but grades it inside a
 * Power_Transfer_Phase rather than a Configuration phase. ExecuteTestcase draws the type into
 * randomPacket, builds the payload, pulses the coil, waits and stores one snapshot. ValidateTest
 * reads that snapshot and randomPacket, so it needs a prior ExecuteTestcase on this instance.
 * After finding the packet, grading measures T_terminate from an EndPowerTransfer in the following
 * Termination phase. Each outcome is recorded as a sub-test of the case's QITestResult.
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
    /// CPX_CFG_TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_048
    /// 3.48 TD_8_2_2: Reserved Packets during the Main Power Transfer Phase
    /// </summary>
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_048 : iTestCase
    {
        /// <summary>
        /// Tester link from GetTesterCommCfgObject; objhelper on it performs the draw, the payload
        /// building and the phase searches.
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
        /// Snapshots appended by ExecuteTestcase; ValidateTest grades only element 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Drawn reserved type, filled only when the case is selected; First() on the empty list
        /// throws InvalidOperationException.
        /// </summary>
        List<MsgType> randomPacket = new List<MsgType>();

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_048()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool rslt = false;

            // Service start and stop bracket the run by test id, even for an unselected case.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected case captures nothing, so ValidateTest reports MANUAL outside manual
            // mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payloadBytes = new List<byte>();

                // One random reserved type is drawn; only its first element is used.
                randomPacket = ObjComm.objhelper.getRandomReservedPacket(1);
                // First payload byte is the type's value, followed by UpdatePayload's bytes for
                // it. Value N gives [N, UpdatePayload(N)...].
                payloadBytes.Add((byte)randomPacket.First());
                payloadBytes.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomPacket.First()));

                // Starts the Illegal_Packets section on the PTX coil with that payload; other
                // arguments pass through unchanged.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTX, SectionID.Illegal_Packets, false, true, payloadBytes);
                // Coil on, WaitFor(500), then everything stops before the wait.
                ObjComm.Pol_UserInteractions(TestAction.Turn_ON_Coil, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop_All, CoilType.PTX);
                // AddStatusMsgs names the drawn type since randomPacket is set by now.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This snapshot is what ValidateTest grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString());
            return rslt;
        }

        /// <summary>
        /// Changes nothing in manual mode; otherwise grades snapshot 0 or marks MANUAL when none
        /// was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool rslt = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    rslt = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies TestResultObject's result after sub-tests are attached.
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
        /// Produces a reserved-packet sub-test and, when the packet is found, a T_terminate
        /// sub-test. Possible outcomes are PASS with measured or FAIL T_terminate, MANUAL, or the
        /// helper's fallback.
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

                // Unlike the other reserved-packet cases, this search targets a
                // Power_Transfer_Phase tagged Illegal_packets, with arguments 0 and 0.
                QIPhaseControl RESERVED = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.Illegal_packets);

                if (RESERVED != null)
                {
                    // The drawn type sent during ExecuteTestcase is the search key.
                    QIMsg qiMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(RESERVED, randomPacket.First());
                    if (qiMsg != null)
                    {
                        // Records the packet's index and timing; the PASS text shows its start in
                        // microseconds.
                        ModuleHelper.Map_TestResult_Index_Timing(qiTestResult, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                        qiTestResult.UpdateTestResult(TestResult.PASS);
                        qiTestResult.UpdateTestDesc("Tester sent Reserved packet at " + ModuleHelper.FormatTime(qiMsg.dStartTime, Units.Microseconds));
                        qITest.AddTest(qiTestResult);

                        // The Termination lookup is anchored with the Power Transfer phase's index
                        // and 1.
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
                            // No Termination phase after the packet gives a FAIL with a fixed 28
                            // ms description.
                            Qiterminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            Qiterminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Qiterminate);
                        }
                    }
                    else
                    {
                        // Packet missing from the phase gives MANUAL, and T_terminate is skipped.
                        qiTestResult.UpdateTestResult(TestResult.MANUAL);
                        qiTestResult.UpdateTestDesc("Tester unable to send Reserved packet,Verify the setup and rerun");
                        qITest.AddTest(qiTestResult);
                    }
                }
                else
                {

                    // Fallback when no Power Transfer phase is found. It relies on the drawn
                    // type's length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qiTestResult, qIvalidationhelper, randomPacket.First().GetMsgLengthfromEnum());
                    // The sub-result is added with whatever outcome the helper set.
                    qITest.AddTest(qiTestResult);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged at INFORMATIONAL level; sub-tests added before the
                // failure stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return rslt;
        }

        /// <summary>
        /// Prompt naming the drawn type, shown during the message wait; needs randomPacket already
        /// filled by ExecuteTestcase.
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
