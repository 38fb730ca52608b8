/*
 * Drives and grades the PCH illegal-packet case for a power transmitter coil. ExecuteTestcase
 * loads the PCH payload, starts the section, prompts the operator, waits for messages and stores
 * one QIvalidationhelper. ValidateTest then grades the first stored helper. Unlike a
 * termination-phase search, it looks for the PCH packet directly inside the power transfer phase.
 * From there it checks the identification Ext bit and T_terminate to the following detach phase.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Up to three sub-results are added to the case's result object, depending on which phases and
    /// packets are found.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_006:iTestCase
    {
        //test case
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        /// <summary>
        /// This list is written by ExecuteTestcase and read at index 0 by ValidateTest.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        //test case

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        private const string STRTC_REF = "TD_8_2_6";
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_006()
        {
            // An empty list marks the case as not captured yet.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool status = false;
            // This is paired with Stop_Service below, which always runs.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> data = new List<byte>();
                // This is the PCH payload injected by the tester.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PCH);
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTX_INBAND_ILLEGALPKT_CPL, false, true, data, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Enable5VProvider, CoilType.PTX);
                // Null is passed here where the other status-message-driven waits pass
                // AddStatusMsgs, so no operator status message is supplied during this wait.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, null);
                // Only this first capture is graded later.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return status;
        }

        public bool ValidateTest()
        {
            bool result = false;
            // Manual mode skips grading.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture was stored, so the whole case becomes INCOMPLETE.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return result;
        }
        /// <summary>
        /// Exceptions are logged, not rethrown, and earlier sub-results stay on qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult test1 = new QITestResult(STRTC_REF + " : Verify PCH packet", 1);
                QITestResult test2 = new QITestResult(STRTC_REF + " : Verify Ext bit field", 2);
                QITestResult test3 = new QITestResult(STRTC_REF + " : Measure T_terminate", 3);
                double dIdentificationEnd = 0;
                // This search passes 2 where the other searches in this class pass 1, still
                // starting from phase index 0 and requiring ReceivedPower.
                QIPhaseControl powertransphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase,
                    0, 2, MsgType.ReceivedPower);
                // If no power transfer phase is found, the flow goes straight to the termination
                // helper rather than reporting INCOMPLETE.
                if (powertransphase != null) 
                {
                    // The PowerControlHoldOff packet is taken from the power transfer phase
                    // itself.
                    QIMsg termination_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(powertransphase, MsgType.PowerControlHoldOff);
                    if (termination_msg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(test1, termination_msg.GlobalPktIndex, termination_msg.dStartTime, termination_msg.dStopTime);
                        // The PowerControlHoldTime element carries the payload that is checked.
                        QIMsgElement codeelement = ObjComm.objhelper.GetQIdecodedElement(termination_msg.iMsgElements, MsgDecodedEnum.PowerControlHoldTime);
                        // 0xA passes and other values are INCOMPLETE. In the description,
                        // ParamValue 10 is printed as "A".
                        if (codeelement.ParamValue == 0xA)
                        {
                            test1.UpdateTestResult(TestResult.PASS);
                            test1.UpdateTestDesc("Tester sent PCH data packet with payload as 0x" + ((Int32)codeelement.ParamValue).ToString("X") + "at " + ModuleHelper.FormatTime(termination_msg.dStartTime, Units.Milli_Seconds));
                            qITest.AddTest(test1);
                        }
                        else
                        {
                            test1.UpdateTestResult(TestResult.INCOMPLETE);
                            test1.UpdateTestDesc("Tester sent PCH data packet with payload as 0x" + ((Int32)codeelement.ParamValue).ToString("X"));
                            qITest.AddTest(test1);
                        }

                        // The identification packet is searched in the identification and
                        // configuration phase before the power transfer phase that holds the PCH;
                        // its Ext bit must be 1.
                        QIMsg Identmsg_end = ObjComm.objhelper.GetExpectedPacketfromPhase(ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, powertransphase.index), MsgType.Identification);
                        ObjComm.objhelper.VerifyIdentificationPacket(test2, Identmsg_end, 1);
                        qITest.AddTest(test2);
                        // The detach phase search starts after the power transfer phase, because
                        // no separate termination phase is used here.
                        QIPhaseControl tPingphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.LocalDetach,
                            powertransphase.index, 1, MsgType.ReceivedPower);
                        if (tPingphase != null)
                        {
                            QIMsg t_Ping1_meas = ObjComm.objhelper.GetExpectedPacketfromPhase(tPingphase, MsgType.PingResp);
                            // T_terminate is measured from the PCH packet to the ping response in
                            // the detach phase.
                            ObjComm.objhelper.GetT_terminate(test3, t_Ping1_meas, termination_msg);
                            qITest.AddTest(test3);
                        }
                        else
                        {
                            // With no detach phase, test3 fails with fixed text.
                            test3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            test3.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(test3);
                        }
                    }
                    else
                    {
                        // A power transfer phase exists but holds no PCH packet.
                        test1.UpdateTestResult(TestResult.INCOMPLETE);
                        test1.UpdateTestDesc("Tester unable to send PCH packet, Verify the setup and rerun");
                        qITest.AddTest(test1);
                    }
                }
                else
                {
                    // The helper decides test1 from the capture using the PowerControlHoldOff
                    // message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(test1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.PowerControlHoldOff));
                    qITest.AddTest(test1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Builds one status element for PowerControlHoldOff with operator texts for the received
        /// and not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var smList = new List<StatusMessageElement>();
            var pchMSG = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1, MsgDecodedEnum.None);
            pchMSG.strReceivedExpData = "Tester sent PCH data packet.";
            pchMSG.strNotreceivedExpData = "Tester yet to send PCH data packet, please adjust the coil!";
            smList.Add(pchMSG);            
            return new StatusMessage(smList);
        }
    }
}
