/*
 * Runs one illegal-packet case against a power transmitter coil and then grades the captured
 * traffic. ExecuteTestcase opens the tester service, loads the RP8 illegal-packet payload, starts
 * the test section, prompts the operator, waits for messages and stores one QIvalidationhelper
 * built from them. ValidateTest must run after that. It reads the first stored helper and walks
 * the captured phases from power transfer to termination to local detach. Along the way it adds up
 * to three numbered sub-results, for payload, Ext bit and T_terminate, to the case's result
 * object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using Newtonsoft.Json;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Each numbered sub-result is added to the result object only once its outcome is known, so a
    /// sub-result that was never reached does not appear at all.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_004 : iTestCase
    {
        //test case
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        /// <summary>
        /// ExecuteTestcase appends to this list and ValidateTest reads only element 0; replacing it
        /// through the setter discards any capture already made.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        //test case

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Used as a prefix for sub-result titles, giving for example "TD_8_2_6 : Verify Received
        /// Power packet".
        /// </summary>
        private const string STRTC_REF = "TD_8_2_6";
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_004()
        {
            // The helper list starts empty so that ValidateTest can tell whether a capture
            // happened at all.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The return value carries no outcome; verdicts are produced later by ValidateTest from
        /// the stored capture.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            // Keyed on the test id and paired with the Stop_Service call below, which runs whether
            // or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected case captures nothing, so the list stays empty and an automatic-mode
            // ValidateTest then reports INCOMPLETE.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> data = new List<byte>();
                // The RP8 illegal-packet payload bytes are what the tester injects; the empty list
                // created above is replaced.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_RP8);
                // The payload is handed to the tester here, before any operator prompt, so it is
                // in place when the coil is powered.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTX_INBAND_ILLEGALPKT_CPL, false, true, data, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.PTX);
                // The coil-placement prompt comes first and the supply prompt comes after this
                // pause.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Enable5VProvider, CoilType.PTX);
                // The status message built by AddStatusMsgs tells the operator whether the RP8
                // packet has been seen while the capture runs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());            
                // Only one helper is stored per run; it wraps the captured messages for the PTX
                // coil with no compliance subtest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return status;
        }

        /// <summary>
        /// In manual mode nothing is graded and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Runs after the overload has added its sub-results to the same result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    // Reached when ExecuteTestcase stored no capture, for example because the case
                    // was not selected.
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return result;
        }

        /// <summary>
        /// Any exception is logged and swallowed; sub-results added before it stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult test1 = new QITestResult(STRTC_REF + " : Verify Received Power packet", 1);
                QITestResult test2 = new QITestResult(STRTC_REF + " : Verify Ext bit field", 2);
                QITestResult test3 = new QITestResult(STRTC_REF + " : Measure T_terminate", 3);
                double dIdentificationEnd = 0;
                // The power transfer phase is searched from phase index 0 and must hold a
                // ReceivedPower packet; if none is found, test1 alone is reported INCOMPLETE.
                QIPhaseControl powertransphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0

                , 1, MsgType.ReceivedPower);
                if (powertransphase != null)
                {
                    // The termination phase is searched only after the power transfer phase's
                    // index and must hold the 8-bit received power packet.
                    QIPhaseControl tetminatedphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination,
                        powertransphase.index, 1, MsgType.RECEIVED_POWER_PKT_8BIT);
                    if (tetminatedphase != null)
                    {
                        QIMsg termination_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(tetminatedphase, MsgType.RECEIVED_POWER_PKT_8BIT);
                        if (termination_msg != null)
                        {
                            // The SetVoltage element of the RP8 packet carries the payload that is
                            // checked.
                            QIMsgElement codeelement = ObjComm.objhelper.GetQIdecodedElement(termination_msg.iMsgElements, MsgDecodedEnum.SetVoltage);
                            // The packet index and timing are attached to test1 before its verdict
                            // is set.
                            ModuleHelper.Map_TestResult_Index_Timing(test1, termination_msg.GlobalPktIndex, termination_msg.dStartTime, termination_msg.dStopTime);
                            // Any payload other than 0x63 gives INCOMPLETE rather than FAIL. The
                            // description prints the value in hex: ParamValue 99 is cast to Int32
                            // and formatted as "63".
                            if (codeelement.ParamValue == 0x63)
                            {
                                test1.UpdateTestResult(TestResult.PASS);
                                test1.UpdateTestDesc("Tester sent RP8 data packet with payload as 0x" + ((Int32)codeelement.ParamValue).ToString("X") + "at " + ModuleHelper.FormatTime(termination_msg.dStartTime, Units.Milli_Seconds));
                                qITest.AddTest(test1);
                            }
                            else
                            {
                                test1.UpdateTestResult(TestResult.INCOMPLETE);
                                test1.UpdateTestDesc("Tester sent RP8 data packet with payload as 0x" + ((Int32)codeelement.ParamValue).ToString("X"));
                                qITest.AddTest(test1);
                            }                         
                            // The identification packet is looked up in the identification and
                            // configuration phase before the power transfer phase; its Ext bit must
                            // be 1.
                            QIMsg Identmsg_end = ObjComm.objhelper.GetExpectedPacketfromPhase(ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, powertransphase.index), MsgType.Identification);
                            ObjComm.objhelper.VerifyIdentificationPacket(test2, Identmsg_end, 1);
                            qITest.AddTest(test2);
                            // The detach phase is searched after the termination phase, so a
                            // detach that happened earlier is not counted.
                            QIPhaseControl tPingphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.LocalDetach,
                                tetminatedphase.index, 1, MsgType.ReceivedPower);
                            if (tPingphase != null)
                            {
                                QIMsg t_Ping1_meas = ObjComm.objhelper.GetExpectedPacketfromPhase(tPingphase, MsgType.PingResp);
                                // T_terminate is measured from the RP8 packet to the ping response
                                // found in the detach phase.
                                ObjComm.objhelper.GetT_terminate(test3, t_Ping1_meas, termination_msg);
                                qITest.AddTest(test3);
                            }
                            else
                            {
                                // With no detach phase at all, test3 is failed with fixed text
                                // instead of a measured time.
                                test3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                test3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(test3);
                            }
                        }
                        else
                        {
                            // A termination phase was found but held no RP8 packet, so only test1
                            // is reported.
                            test1.UpdateTestResult(TestResult.INCOMPLETE);
                            test1.UpdateTestDesc("Tester unable to send RP8 packet, Verify the setup and rerun");
                            qITest.AddTest(test1);                     
                        }
                    }
                    else
                    {                   
                        // With no termination phase, the helper judges the outcome using the RP8
                        // message length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(test1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.RECEIVED_POWER_PKT_8BIT));
                        qITest.AddTest(test1);
                    }
                }
                else
                {
                    test1.UpdateTestResult(TestResult.INCOMPLETE);
                    test1.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(test1);       
                }
            }
            catch (Exception ex)
            {
                // Only the exception is logged; the overload still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Builds the single-entry status message that ExecuteTestcase passes to waitforvalidMsgs.
        /// The two strings are shown to the operator depending on whether an 8-bit received power
        /// packet has arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var smList = new List<StatusMessageElement>();
            var rp8MSG = new StatusMessageElement(MsgType.RECEIVED_POWER_PKT_8BIT, false, 1, MsgDecodedEnum.None);
            rp8MSG.strReceivedExpData = "Tester sent RP8 data packet.";
            rp8MSG.strNotreceivedExpData = "Tester yet to send RP8 data packet, please adjust the coil!";
            smList.Add(rp8MSG);     
            return new StatusMessage(smList);
        }
    }
}
