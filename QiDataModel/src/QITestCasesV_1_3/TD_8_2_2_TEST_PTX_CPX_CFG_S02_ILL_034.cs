/*
 * Checks how the system under test reacts on the PTX coil when the tester sends an ADT_66 packet
 * during configuration. ExecuteTestcase brackets the run with Start_Service and Stop_Service. It
 * sends a start command whose payload begins with byte 102, steps the user through placing and
 * removing the coil, waits for messages and stores them in qIvalidationhelpers. ValidateTest
 * grades that stored capture and, outside manual mode, writes a packet subtest and, when the
 * packet exists, a T_terminate subtest into the test case's result object. AddStatusMsgs defines
 * what the wait step expects.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_034 : iTestCase
    {
        /// <summary>
        /// The caller assigns this first; both public methods dereference it directly.
        /// </summary>
        public TestCaseDetails testCase { get; set; } = null;
        public QI_TesterCommCfg ObjComm { get; set; } = null;
        /// <summary>
        /// Empty until a selected ExecuteTestcase adds one capture; ValidateTest uses only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get; set; } = null;
        /// <summary>
        /// Overwritten by UpdatePayload before it is used.
        /// </summary>
        private List<byte> payload = new List<byte>();

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_034()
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
                // The leading byte is added once more in front of the returned bytes. If
                // UpdatePayload(102) yields p and q, the tester is sent 102, p, q.
                payload = ObjComm.objhelper.UpdatePayload(102);
                List<byte> payloadlist = new List<byte>() { 102 };
                payloadlist.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTX_Coil, SectionID.Config, false, true, payloadlist, false);
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PTX_Coil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PTX_Coil);
                // The wait starts only after the coil has been placed and removed, and it watches
                // for the ADT_66 packet named in AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the captured messages for the PTX coil with no compliance subtest, for
                // ValidateTest to grade.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retStatus;
        }

        public bool ValidateTest()
        {
            bool retStatus = false;
            // Nothing is graded in manual mode; false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list, from an unselected or never-run test, makes the result
                    // INVALID.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Produces one or two subtests. An ADT_66 packet found in the first FDT6 phase passes with
        /// its index and timing and enables the T_terminate subtest. An FDT6 phase without the
        /// packet is INVALID. With no FDT6 phase at all, ValidateIllegalPacketsTermination_ID
        /// grades the subtest using the ADT_66 length.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retValue = false;

            try
            {
                QITestResult qITestResult1 = new QITestResult("TD_8_2_2 : Verify ADT 6 Even packet", 1);
                QITestResult qITestResult2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                
                double timing = 0;
                QIPhaseControl data_prop_idPPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FDT6, 0, 0);
                if (data_prop_idPPhase != null)
                {
                    QIMsg idPProp = ObjComm.objhelper.GetExpectedPacketfromPhase(data_prop_idPPhase, MsgType.ADT_66, 0);
                    if (idPProp != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, idPProp.GlobalPktIndex, idPProp.dStartTime, idPProp.dStopTime);
                        qITestResult1.UpdateTestResult(TestResult.PASS);
                        qITestResult1.UpdateTestDesc("Tester sent ADT/6e packet at " + ModuleHelper.FormatTime(idPProp.dStartTime, Units.uSecs));
                        qITest.AddTest(qITestResult1);
                        
                        // Passes the FDT6 phase's index into the FDT7 lookup, tying the two
                        // searches together.
                        QIPhaseControl id_PPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FDT7, data_prop_idPPhase.index, 1);
                        if (id_PPhase != null)
                        {
                            QIMsg FODP_VAL = ObjComm.objhelper.GetExpectedPacketfromPhase(id_PPhase, MsgType.FODPValid, 1);
                            // The T_terminate subtest is filled from the FODPValid packet together
                            // with the ADT_66 packet.
                            ObjComm.objhelper.GetT_terminate(qITestResult2, FODP_VAL, idPProp);
                            qITest.AddTest(qITestResult2);
                        }
                        else
                        {
                            // If there is no FDT7 phase, T_terminate fails.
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
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qITestResult1, qIvalidationhelper, MsgType.ADT_66.GetMsgLengthfromEnum());
                    qITest.AddTest(qITestResult1);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the test id; subtests added before the failure are kept.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.System, this.testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retValue;
        }
        /// <summary>
        /// Returns one watch entry for waitforvalidMsgs: ADT_66 on the PTX coil, with operator
        /// texts for the received and not-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            statusMessageElements.Add(new StatusMessageElement(MsgType.ADT_66, false, (int)CoilType.PTX_Coil, MsgDecodedEnum.QiMsgMax, null)
            {
                strReceivedExpData = "Tester sent ADT/6e data packet.",
                strNotreceivedExpData = "Tester yet to send ADT/6e data packet, please adjust the coil!"
            });
            return new StatusMessage(statusMessageElements, (int)CoilType.PTX_Coil);
        }
    }
}
