/*
 * Tests the configuration section on the PTX coil with a Proprietary5 packet from the tester, then
 * checks the capture. ExecuteTestcase opens the service, starts the test with a payload headed by
 * byte 88, asks the user to place and then remove the coil, waits for messages and keeps the
 * capture in qIvalidationhelpers. ValidateTest depends on that capture and records, outside manual
 * mode, a packet subtest and possibly a T_terminate subtest on the test case's result object.
 * AddStatusMsgs supplies the packet the wait step looks for.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_033 : iTestCase
    {
        /// <summary>
        /// Needed before either public method runs; TestId and TestResultObject are read from it
        /// unchecked.
        /// </summary>
        public TestCaseDetails testCase { get; set; } = null;
        public QI_TesterCommCfg ObjComm { get; set; } = null;
        /// <summary>
        /// Gets an entry only when ExecuteTestcase runs a selected test; only the entry at index 0
        /// is graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get; set; } = null;
        private List<byte> payload = new List<byte>();

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_033()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            qIvalidationhelpers = new List<QIvalidationhelper>();
            
        }

        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            // The matching Stop_Service call is outside the selection check, so the service stops
            // even when nothing is tested.
            ObjComm.Start_Service(testCase.TestId, null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Byte 88 goes to UpdatePayload and also leads the sent list. For a returned
                // payload of x, y, StartTestCase_V_1_3 gets 88, x, y.
                payload = ObjComm.objhelper.UpdatePayload(88);
                List<byte> payloadlist = new List<byte>() { 88 };
                payloadlist.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTX_Coil, SectionID.Config, false, true, payloadlist, false);
                // The user actions run in a fixed order: place, wait, remove. Messages are
                // collected only after all three.
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.PTX_Coil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.PTX_Coil);
                // Waits on the Proprietary5 entry from AddStatusMsgs, passing the one-minute delay
                // from QITimingParameters.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retStatus;
        }

        public bool ValidateTest()
        {
            bool retStatus = false;
            // Manual mode skips all recording and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture was stored, so the whole test is INVALID with a prompt to check
                    // the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Grades the capture. A Proprietary5 packet inside the first FDT4 phase gives PASS with
        /// its index and start time. An FDT4 phase without it gives INVALID. With no FDT4 phase at
        /// all, ValidateIllegalPacketsTermination_ID grades the subtest using the Proprietary5
        /// length, and no second subtest is added. T_terminate is added only after the packet was
        /// found.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retValue = false;

            try
            {
                QITestResult qITestResult1 = new QITestResult("TD_8_2_2 : Verify Proprietary/5 packet", 1);
                QITestResult qITestResult2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                
                double timing = 0;
                QIPhaseControl data_prop_idPPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FDT4, 0, 0);
                if (data_prop_idPPhase != null)
                {
                    QIMsg idPProp = ObjComm.objhelper.GetExpectedPacketfromPhase(data_prop_idPPhase, MsgType.Proprietary5, 0);
                    if (idPProp != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, idPProp.GlobalPktIndex, idPProp.dStartTime, idPProp.dStopTime);
                        qITestResult1.UpdateTestResult(TestResult.PASS);
                        qITestResult1.UpdateTestDesc("Tester sent Prop/5 packet at " + ModuleHelper.FormatTime(idPProp.dStartTime, Units.uSecs));
                        qITest.AddTest(qITestResult1);
                        
                        // The FDT7 search uses the index of the FDT4 phase just found.
                        QIPhaseControl id_PPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FDT7, data_prop_idPPhase.index, 1);
                        if (id_PPhase != null)
                        {
                            QIMsg FODP_VAL = ObjComm.objhelper.GetExpectedPacketfromPhase(id_PPhase, MsgType.FODPValid, 1);
                            // GetT_terminate fills qITestResult2 from the FODPValid packet and the
                            // Proprietary5 packet.
                            ObjComm.objhelper.GetT_terminate(qITestResult2, FODP_VAL, idPProp);
                            qITest.AddTest(qITestResult2);
                        }
                        else
                        {
                            // A missing FDT7 phase gives a FAIL for T_terminate.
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
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(qITestResult1, qIvalidationhelper, MsgType.Proprietary5.GetMsgLengthfromEnum());
                    qITest.AddTest(qITestResult1);
                }
            }
            catch (Exception ex)
            {
                // A thrown exception is logged with the test id and not rethrown; earlier subtests
                // remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.System, this.testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retValue;
        }
        /// <summary>
        /// The single StatusMessage element asks for Proprietary5 on the PTX coil and carries the
        /// received and not-yet-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            statusMessageElements.Add(new StatusMessageElement(MsgType.Proprietary5, false, (int)CoilType.PTX_Coil, MsgDecodedEnum.QiMsgMax, null)
            {
                strReceivedExpData = "Tester sent Prop/5 data packet.",
                strNotreceivedExpData = "Tester yet to send Prop/5 data packet, please adjust the coil!"
            });
            return new StatusMessage(statusMessageElements, (int)CoilType.PTX_Coil);
        }
    }
}
