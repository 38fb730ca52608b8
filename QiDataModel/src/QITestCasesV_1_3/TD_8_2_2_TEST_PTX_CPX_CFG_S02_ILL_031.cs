/*
 * Runs one configuration-section test on the PTX coil in which the tester sends an ADT_56 packet,
 * then grades what was captured. ExecuteTestcase starts the service, sends a start command whose
 * payload is led by byte 86, has the user place and remove the coil, waits for messages and stores
 * the capture as the one entry of qIvalidationhelpers. ValidateTest must run after that. Outside
 * manual mode it reads that entry and adds a packet subtest, plus a T_terminate subtest when the
 * packet was seen, to the test case's result object. AddStatusMsgs tells the wait step which
 * packet to watch for.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_031 : iTestCase
    {
        /// <summary>
        /// Must be set by the caller before ExecuteTestcase or ValidateTest. Both read TestId and
        /// TestResultObject from it with no null check.
        /// </summary>
        public TestCaseDetails testCase { get; set; } = null;
        public QI_TesterCommCfg ObjComm { get; set; } = null;
        /// <summary>
        /// Filled only by a selected run of ExecuteTestcase. ValidateTest reads index 0 alone, so
        /// an empty list means nothing was captured.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get; set; } = null;
        private List<byte> payload = new List<byte>();

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_031()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            qIvalidationhelpers = new List<QIvalidationhelper>();
            
        }

        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            // Stop_Service below runs whether or not the test is selected, so each start is paired
            // with a stop.
            ObjComm.Start_Service(testCase.TestId, null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The byte passed to UpdatePayload also heads the list sent to the tester. If
                // UpdatePayload(86) returns bytes a and b, StartTestCase_V_1_3 receives 86, a, b.
                payload = ObjComm.objhelper.UpdatePayload(86);
                List<byte> payloadlist = new List<byte>() { 86 };
                payloadlist.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTX_Coil, SectionID.Config, false, true, payloadlist, false);
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PTX_Coil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PTX_Coil);
                // Runs only after the place, wait and remove steps. AddStatusMsgs names the
                // awaited packet, and the captured messages are read only once this call returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Marks the capture with no compliance subtest and the PTX coil; this is the entry
                // ValidateTest grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retStatus;
        }

        public bool ValidateTest()
        {
            bool retStatus = false;
            // In manual mode nothing is recorded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase was not run or the test was not selected, since
                    // only a selected run adds an entry.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Adds up to two subtests to qITest. If the first FDT6 phase holds an ADT_56 packet, the
        /// packet subtest passes with its index and timing. If the phase lacks the packet, the
        /// subtest is INVALID. If there is no FDT6 phase at all,
        /// ValidateIllegalPacketsTermination_ID grades it using the ADT_56 length. The T_terminate
        /// subtest is added only when the packet was found.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retValue = false;

            try
            {
                QITestResult qITestResult1 = new QITestResult("TD_8_2_2 : Verify ADT 5 Even packet", 1);
                QITestResult qITestResult2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                
                double timing = 0;
                QIPhaseControl data_prop_idPPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FDT6, 0, 0);
                if (data_prop_idPPhase != null)
                {
                    QIMsg idPProp = ObjComm.objhelper.GetExpectedPacketfromPhase(data_prop_idPPhase, MsgType.ADT_56, 0);
                    if (idPProp != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, idPProp.GlobalPktIndex, idPProp.dStartTime, idPProp.dStopTime);
                        qITestResult1.UpdateTestResult(TestResult.PASS);
                        qITestResult1.UpdateTestDesc("Tester sent ADT/5e packet at " + ModuleHelper.FormatTime(idPProp.dStartTime, Units.uSecs));
                        qITest.AddTest(qITestResult1);
                        
                        // The FDT7 lookup is given the found FDT6 phase's index, so its result
                        // depends on the first match.
                        QIPhaseControl id_PPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FDT7, data_prop_idPPhase.index, 1);
                        if (id_PPhase != null)
                        {
                            QIMsg FODP_VAL = ObjComm.objhelper.GetExpectedPacketfromPhase(id_PPhase, MsgType.FODPValid, 1);
                            ObjComm.objhelper.GetT_terminate(qITestResult2, FODP_VAL, idPProp);
                            qITest.AddTest(qITestResult2);
                        }
                        else
                        {
                            // Without an FDT7 phase, T_terminate is recorded as FAIL.
                            qITestResult2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qITestResult2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestResult2);
                        }
                    }
                    else
                    {
                        qITestResult1.UpdateTestResult(TestResult.INVALID);
                        qITestResult1.UpdateTestDesc("Tester failed to send Auxiliary Data Transport packet,Verify the setup and rerun");
                        qITest.AddTest(qITestResult1);
                    }
                }
                else
                {
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qITestResult1, qIvalidationhelper, MsgType.ADT_56.GetMsgLengthfromEnum());
                    qITest.AddTest(qITestResult1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged with the test id; subtests already added stay in
                // qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.System, this.testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retValue;
        }
        /// <summary>
        /// Builds a one-entry watch list for waitforvalidMsgs: the ADT_56 packet on the PTX coil,
        /// with texts for when it has and has not arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            statusMessageElements.Add(new StatusMessageElement(MsgType.ADT_56, false, (int)CoilType.PTX_Coil, MsgDecodedEnum.QiMsgMax, null)
            {
                strReceivedExpData = "Tester sent ADT/5e data packet.",
                strNotreceivedExpData = "Tester yet to send ADT/5e data packet, please adjust the coil!"
            });
            return new StatusMessage(statusMessageElements, (int)CoilType.PTX_Coil);
        }
    }
}
