/*
 * Runs a PTX-coil configuration test in which the tester sends a Proprietary6 packet, then judges
 * the response. ExecuteTestcase sends the start command with a payload led by byte 104, has the
 * user place and remove the coil, waits for messages and saves them as the one entry in
 * qIvalidationhelpers. The service is stopped in every case. ValidateTest must follow; outside
 * manual mode it grades that entry into a packet subtest and, when the packet is present, a
 * T_terminate subtest. AddStatusMsgs gives the wait step its expected packet.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_036 : iTestCase
    {
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, which read it without checks.
        /// </summary>
        public TestCaseDetails testCase { get; set; } = null;
        public QI_TesterCommCfg ObjComm { get; set; } = null;
        /// <summary>
        /// Holds the capture from a selected run; ValidateTest reads only the first entry.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get; set; } = null;
        private List<byte> payload = new List<byte>();

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_036()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            qIvalidationhelpers = new List<QIvalidationhelper>();
            
        }

        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            ObjComm.Start_Service(testCase.TestId, null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Byte 104 is both the argument to UpdatePayload and the first sent byte. For a
                // returned m, n, StartTestCase_V_1_3 receives 104, m, n.
                payload = ObjComm.objhelper.UpdatePayload(104);
                List<byte> payloadlist = new List<byte>() { 104 };
                payloadlist.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTX_Coil, SectionID.Config, false, true, payloadlist, false);
                // Placement, a wait and removal all come before the wait for messages.
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PTX_Coil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PTX_Coil);
                // Waits for the Proprietary6 packet described by AddStatusMsgs, with the
                // one-minute delay from QITimingParameters.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retStatus;
        }

        public bool ValidateTest()
        {
            bool retStatus = false;
            // In manual mode the method records nothing and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture means the test is marked INVALID.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Grades the capture against the first FDT4 phase. A Proprietary6 packet there gives PASS
        /// with its index and start time, and then T_terminate is checked. An FDT4 phase without
        /// the packet gives INVALID. No FDT4 phase at all sends grading to
        /// ValidateIllegalPacketsTermination_ID with the Proprietary6 length.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retValue = false;

            try
            {
                QITestResult qITestResult1 = new QITestResult("TD_8_2_2 : Verify Proprietary 6 packet", 1);
                QITestResult qITestResult2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                
                double timing = 0;
                QIPhaseControl data_prop_idPPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FDT4, 0, 0);
                if (data_prop_idPPhase != null)
                {
                    QIMsg idPProp = ObjComm.objhelper.GetExpectedPacketfromPhase(data_prop_idPPhase, MsgType.Proprietary6, 0);
                    if (idPProp != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, idPProp.GlobalPktIndex, idPProp.dStartTime, idPProp.dStopTime);
                        qITestResult1.UpdateTestResult(TestResult.PASS);
                        qITestResult1.UpdateTestDesc("Tester sent Prop/6 packet at " + ModuleHelper.FormatTime(idPProp.dStartTime, Units.uSecs));
                        qITest.AddTest(qITestResult1);
                        
                        // The FDT7 lookup starts from the found FDT4 phase's index.
                        QIPhaseControl id_PPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FDT7, data_prop_idPPhase.index, 1);
                        if (id_PPhase != null)
                        {
                            QIMsg FODP_VAL = ObjComm.objhelper.GetExpectedPacketfromPhase(id_PPhase, MsgType.FODPValid, 1);
                            // GetT_terminate computes the second subtest from the FODPValid packet
                            // and the Proprietary6 packet.
                            ObjComm.objhelper.GetT_terminate(qITestResult2, FODP_VAL, idPProp);
                            qITest.AddTest(qITestResult2);
                        }
                        else
                        {
                            // An absent FDT7 phase records T_terminate as FAIL.
                            qITestResult2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qITestResult2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestResult2);
                        }
                    }
                    else
                    {
                        qITestResult1.UpdateTestResult(TestResult.INVALID);
                        qITestResult1.UpdateTestDesc("Tester failed to send Proprietary packet,Verify the setup and rerun");
                        qITest.AddTest(qITestResult1);
                    }
                }
                else
                {
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qITestResult1, qIvalidationhelper, MsgType.Proprietary6.GetMsgLengthfromEnum());
                    qITest.AddTest(qITestResult1);
                }
            }
            catch (Exception ex)
            {
                // Only logs the exception with the test id; subtests added earlier stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.System, this.testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retValue;
        }
        /// <summary>
        /// Builds the single watch entry for the wait step: Proprietary6 on the PTX coil, with
        /// received and not-yet-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            statusMessageElements.Add(new StatusMessageElement(MsgType.Proprietary6, false, (int)CoilType.PTX_Coil, MsgDecodedEnum.QiMsgMax, null)
            {
                strReceivedExpData = "Tester sent Prop/6 data packet.",
                strNotreceivedExpData = "Tester yet to send Prop/6 data packet, please adjust the coil!"
            });
            return new StatusMessage(statusMessageElements, (int)CoilType.PTX_Coil);
        }
    }
}
