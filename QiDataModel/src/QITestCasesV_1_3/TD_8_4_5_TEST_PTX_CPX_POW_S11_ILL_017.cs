/*
 * Runs one compliance test case in which the tester repeats an ADT_2 data packet during power
 * transfer, then judges how the base station reacts using the captured traffic. ExecuteTestcase
 * installs the looped packet and asks the user to lift and replace the receiver. It then waits for
 * the messages listed by AddStatusMsgs and stores the capture as a QIvalidationhelper.
 * ValidateTest reads the first stored helper and fills three subtests: the Control Error packet,
 * the timing of the ADT_2 packets, and the power termination after them. The two methods share
 * only the qIvalidationhelpers list, so ExecuteTestcase has to run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using TeldeVio;
using AppFrameWork;

using System.IO;

using System.IO.Ports;

using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    //------------------ TEST_PTX_CPX_POW_S11_ILL_017----------------------------------

    internal class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_017 : iTestCase
    {

        #region internals
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds at most one capture to this list per call, and ValidateTest reads
        /// only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region public interface
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        #region Constructors
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_017()
        {
            // Every tester and helper call below goes through the object returned by this static
            // factory.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            _qivalidation = new List<QIvalidationhelper>();


        }
        #endregion

        #endregion
        #region iTestCase Implementation

        public bool ExecuteTestcase()
        {

            bool result = false;
            // Start_Service and Stop_Service wrap the run; Stop_Service is reached whether or not
            // the case is selected.
            ObjComm.Start_Service(testCase.TestId, null, false);

            // An unselected case captures nothing, so qIvalidationhelpers stays empty and
            // ValidateTest later reports it as a failure.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> responses = new List<QiPacket>();

                // Builds the single response packet the tester will repeat, using the ADT_2
                // message value.
                QiPacket packet1 = new QiPacket(5.0,
                                                   0x00,
                                                   (byte)MsgType.ADT_2 /*ADT_2*/,
                                                   0x00, false, false);

                packet1.payload = new List<byte>();
                packet1.payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_2)); //Load the proper payload from Current PRU values
                packet1.PreambleCount = 0;
                packet1.enableRandomPayload = true;
                responses.Add(packet1);

                // Clears what an earlier case left in the tester, then installs the response list
                // before StartTestCase_V_1_3 starts the run in the PT_00_100 section.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.Contract, responses);
                ObjComm.StartTestCase_V_1_3(AnalysisQIMsgIndex.PT, CoilType.Reference, SectionID.PT_00_100,false, false,bUpdate:true);
                // The user is prompted to lift the receiver, the code waits 500, and then the user
                // is prompted to put it back, so the capture follows a new placement.
                ObjComm.Pol_UserInteractions(PW_033.Pick_the_PRU(), CoilType.Reference);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(PW_034.Place_the_PRU(), CoilType.Reference);
                // Blocks until the Control Error and ADT_2 messages from AddStatusMsgs are seen,
                // with the three-minute timing parameter as its bound.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, this.AddStatusMsgs());
                // This snapshot of the captured messages becomes the one helper that ValidateTest
                // examines.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Reference));


            }

            ObjComm.Stop_Service(testCase.TestId, null);
            return result;
        }


        public bool ValidateTest()
        {

            bool result = false;
            // In manual mode nothing is evaluated, the result object is left as it is, and false
            // is returned.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is checked, which matches the single helper that
                    // ExecuteTestcase adds per run.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Re-applies the result held by the object after the subtests have been added
                    // to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means no capture was stored, for example because the case was
                    // not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool result = false;

            try
            {
                // Subtests are numbered 1 to 3. Each branch below adds only the subtests it
                // reaches, so an early failure leaves the later ones out of qITest.
                QITestResult test_obj_TestCEpkt = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult test_obj_TestADTpkt = new QITestResult("TD_8_4_5 : Verify ADT/2o packet", 2);
                QITestResult test_obj_Test_T_terminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);

                // Looks up the power-transfer phase among the captured phases. If none is found,
                // only subtest 1 is reported, and it is reported as failed.
                QIPhaseControl QI_Power_test = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Actual_phase, 0, 20, MsgType.CHPC);

                if (QI_Power_test != null)
                {
                    // Finding a Control Error is enough to pass subtest 1. Its start time is
                    // mapped as both the start and the end of the timing.
                    QIMsg CE_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(QI_Power_test, MsgType.ControlError, 1);
                    if (CE_msg != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(test_obj_TestCEpkt, CE_msg.GlobalPktIndex, CE_msg.dStartTime, CE_msg.dStartTime);
                        test_obj_TestCEpkt.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(test_obj_TestCEpkt);

                        // here find the packet with Count
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(QI_Power_test, MsgType.ADT_2, 1);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(test_obj_TestADTpkt, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // The ADT_2 packet must start strictly between 2.0 and 8.0 after the
                            // Control Error. Example: with CE at 10.0 the window is (12.0, 18.0),
                            // so 15.0 passes while 12.0 and 18.0 fail.
                            if ((Illegal_pkt.dStartTime < CE_msg.dStartTime + 8.0) && (Illegal_pkt.dStartTime > CE_msg.dStartTime + 2.0))
                                test_obj_TestADTpkt.UpdateTestResult(TestResult.PASS);
                            else
                                test_obj_TestADTpkt.UpdateTestResult(TestResult.FAIL);

                            test_obj_TestADTpkt.UpdateTestDesc("Tester sent ADT/2o packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.Timing) + " Limits[ " + ModuleHelper.FormatTime(CE_msg.dStartTime + 2.0, Units.Timing) + "~" + ModuleHelper.FormatTime(CE_msg.dStartTime + 8.0, Units.Timing) + " ]");

                            // Collects every ADT_2 message in the phase, so they can be counted
                            // and their spacing checked by ValidateConsecutivePacketTiming.
                            List<QIMsg> find_ADT_Illegal = QI_Power_test.qIMsgs.FindAll(x => (x.msgType == MsgType.ADT_2));

                            // Illegal_pkt is switched to the last ADT_2 message, so the
                            // termination search and GetT_terminate measure from the final packet
                            // and not the one used for the window.
                            if (find_ADT_Illegal.Count > 0)
                                Illegal_pkt = find_ADT_Illegal.Last();
                            else
                                Illegal_pkt = null;

                            test_obj_TestADTpkt.UpdateTestDesc("Tester sent " + find_ADT_Illegal.Count.ToString() + " consecutive ADT/2o packets.");
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(test_obj_TestADTpkt, find_ADT_Illegal);
                            qITest.AddTest(test_obj_TestADTpkt);
                            // Searches the whole capture, not only the phase, and takes the first
                            // Power_T_Terminate that starts after that last packet.
                            QIMsg T_terminate_msg = qIvalidationhelper.qIMsgs.Find(x => ((int)x.msgType == (int)MsgType.Power_T_Terminate && x.dStartTime > Illegal_pkt.dStartTime));
                            if (T_terminate_msg != null)
                            {
                                ObjComm.objhelper.GetT_terminate(test_obj_Test_T_terminate, T_terminate_msg, Illegal_pkt);
                                // Looks back from the termination for a Configuration ping
                                // response. If the gap is more than 60, subtest 3 is marked
                                // failed. If none is found, rep_start_cfg?.dStartTime is null, the
                                // lifted comparison is false, and the check is skipped.
                                QIMsg rep_start_cfg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PingTransponderResponses, 0, T_terminate_msg.iMsgInd);
                                if (T_terminate_msg.dStartTime - rep_start_cfg?.dStartTime > 60)
                                {
                                    test_obj_Test_T_terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    test_obj_Test_T_terminate.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(test_obj_Test_T_terminate);
                            }
                            else
                            {
                                // No termination after the last ADT_2 packet means subtest 3
                                // fails.
                                test_obj_Test_T_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                test_obj_Test_T_terminate.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(test_obj_Test_T_terminate);
                            }
                        }
                        else
                        {

                            // No ADT_2 was found in the phase. CE_msg is reassigned to the phase's
                            // last message and becomes the starting point for
                            // ValidateIllegalPacketsTermination_PT, and subtest 2 is never added
                            // on this path.
                            CE_msg = QI_Power_test.qIMsgs.Last();
                            // Looks for a Power_Stop phase from the power phase's index onward.
                            // Its Power_T_Terminate is then checked together with the ADT_2
                            // message length taken from EnumHelper.
                            QIPhaseControl QI_Power_Stop_pkt = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Stop, QI_Power_test.index, 1, MsgType.CHPC);
                            if (QI_Power_Stop_pkt != null)
                            {

                                QIMsg Phase_switch_to_Power_Stop = ObjComm.objhelper.GetExpectedPacketfromPhase(QI_Power_Stop_pkt, MsgType.Power_T_Terminate, 1);

                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(test_obj_Test_T_terminate, CE_msg, Phase_switch_to_Power_Stop, AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_2));
                            }
                            else
                            {

                                // If there is no Power_Stop phase, subtest 3 fails; it is added to
                                // qITest on both branches below.
                                test_obj_Test_T_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                test_obj_Test_T_terminate.UpdateTestResult(TestResult.FAIL);

                            }
                            qITest.AddTest(test_obj_Test_T_terminate);

                        }
                    }
                    else
                    {
                        test_obj_TestCEpkt.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        test_obj_TestCEpkt.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(test_obj_TestCEpkt);
                    }

                }
                else
                {
                    test_obj_TestCEpkt.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/2o,Verify the setup and re run");
                    test_obj_TestCEpkt.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(test_obj_TestCEpkt);

                }
            }
            catch (Exception ex)
            {
                // Any exception is written to the debug log file with the test id. Subtests added
                // before the exception stay in qITest, and false is returned.
                Host objHost = FWAppObj.FWHost;
                objHost.WriteToDebugLogger(DebugModeType.FILE, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return result;
        }

        #endregion 
        /// <summary>
        /// Defines what waitforvalidMsgs waits for: a Control Error and then the ADT_2 packet, each
        /// with the user text shown when it has or has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ExpPhaseNumbers = new List<StatusMessageElement>();
            ExpPhaseNumbers.Add(new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ALL)
            { strReceivedExpData = "Tester establishes Communication with BSUT.", strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!" });
            ExpPhaseNumbers.Add(new StatusMessageElement(MsgType.ADT_2,false, 2, MsgDecodedEnum.ALL)
            { strReceivedExpData = "Tester sent ADT/2o data packet.", strNotreceivedExpData = "Tester yet to send ADT/2o data packet, please adjust the coil!" });
            return new StatusMessage(ExpPhaseNumbers, 2);
        }


    }
}
