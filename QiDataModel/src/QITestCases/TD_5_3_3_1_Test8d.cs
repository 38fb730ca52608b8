/*
 * Runs and grades a tester scenario in which the BSUT must pass through ping, identification with
 * a fixed run of proprietary packets, configuration, and then power transfer with a control error
 * of zero. ExecuteTestcase starts the capture service and starts scenario 10 with QIPhase 4. It
 * then waits for an EndPowerTransfer message, or in manual mode asks the operator to confirm, and
 * stores the captured messages. ValidateSubtest4 finds the power transfer phase, steps back to the
 * preceding Selection phase, and checks each phase forward from there, adding up to eight
 * sub-results in a fixed order. Manual runs are graded at the end of ExecuteTestcase; automatic
 * runs are graded only when ValidateTest is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_3_1_Test8d : iTestCase
    {
        /// <summary>
        /// Test description and result holder, read by both entry points, so it must be set before
        /// either runs.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Tester communication object used to start and stop the service, drive the sequence and
        /// reach the decode helper objhelper.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Captures stored by ExecuteTestcase. ValidateTest grades only the first one and reports
        /// INCOMPLETE when there are none.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set
            {
                _qivalidation = value;
            }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Starts with an empty capture list, so an automatic ValidateTest without a prior stored
        /// capture reports INCOMPLETE.
        /// </summary>
        public TD_5_3_3_1_Test8d()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {

            bool retVal = false;
            try
            {
                // Paired with the Stop_Service call after the catch block, which still runs when a
                // step throws, because exceptions here are only logged.
                ObjComm.Start_Service(testObj.TestId); // Default setup Enable PS Scope.

                string strInstruction = "Monitor Picoscope application and measure Rectified Voltages Vr1 and Vr2 after transmitting of stop bit of Signal strength and Configuration Packet respectively" + Environment.NewLine + "Updated Measured Values" + Environment.NewLine;
                string strvr1Msg = "Updated measured Rectified Voltages Vr1 " + Environment.NewLine;
                string strvr2Msg = "Updated measured Rectified Voltages Vr2 " + Environment.NewLine;
                double dvr1 = 0.0; double dvr2 = 0.0;

                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Once the test is selected, the operator prompt is replaced, so the dialog
                    // asks for the power transfer check instead of the voltage measurement in the
                    // initial text.
                    strInstruction = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase with Control Error Packets having value 0 ," + Environment.NewLine + "Update FAIL Either if not entered into Power Transfer Phase or Control Error Value's are 0's else PASS";
                    strvr1Msg = "FAIL if BSUT not entered into Power Transfer Phase with Atlest 3 Control Error Packets having value 0's else Pass";

                    ObjComm.WaitFor(500);      // Introduced delay of 500ms before initiating new tester sequence.
                    ObjComm.StartTestCase(10, 4, CoilType.PriActive);       // Update QIPhase as 4 for this test case to decode all messages enum of QIphase is available in TesterScenarioEnumeration.cs

                    ObjComm.Pol_UserInteractions(TestAction.Init, CoilType.PriActive, true); //Initiate test parameters with Progress bar display and cancel enabled.
                    ObjComm.WaitFor(500);      // Introduced delay of 500ms before initiating new tester sequence.

                    // Send starts the sequence. Declining skips the wait and the prompt, but the
                    // capture below is still stored.
                    bool bUserChoice = ObjComm.Pol_UserInteractions(TestAction.Send, CoilType.PriActive, true);
                    if (bUserChoice == true)
                    {
                        if (ModuleHelper.IsManualMode == true)
                        {
                            FWAppObj.FWHost.ShowMessage(strInstruction, testObj.TestCaseEnum.ToString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);
                            // In manual mode the operator's OK is recorded as a separate power
                            // transfer sub-result that carries only a description; no result value
                            // is set on it here.
                            QITestResult qiTest = new QITestResult("5.3.3.1_#8d(1.g) : Verify Power Transfer phase", 1); qiTest.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                            testCase.TestResultObject.AddTest(qiTest);
                        }
                        else
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs8d());   // Verify whether the BSUT entered into Power transfer.
                        // A skip flagged during the wait marks the whole test SKIPPED, which
                        // ValidateTest turns into NotSelected.
                        if (ModuleHelper.IsSkip_testCase == true)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // Stored even when the user declined, so an automatic ValidateTest still has a
                    // capture to grade.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PriActive));

                    // Manual runs are graded here, because ValidateTest does nothing in manual
                    // mode.
                    if (ModuleHelper.IsManualMode == true && bUserChoice == true)
                    {
                        QITestResult testind = testCase.TestResultObject;
                        ValidateSubtest4(testind, qIvalidationhelpers[0]);
                    }
                }
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ExecutetestCase" + Ex);
            }
            ObjComm.Stop_Service(testObj.TestId);

            return retVal;
        }
        /// <summary>
        /// Here we are validating complete packets
        /// </summary>
        public bool ValidateTest()
        {
            bool bret = false;

            // In manual mode this method does nothing, not even the INCOMPLETE report for a
            // missing capture; grading already happened in ExecuteTestcase.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject;
                    if (testobj.TestResult == TestResult.SKIPPED)
                        testobj.TestResult = TestResult.NotSelected;
                    else
                        ValidateSubtest4(testobj, qIvalidationhelpers[0]);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bret;
        }



        /// <summary>
        /// to validate that all Proprietary packet message bytes are 0x00
        /// </summary>
        /// <param name="qIMsg"></param>
        /// <param name="qITest"></param>
        public void ValidateProprietaryPacket(QIMsg qIMsg, QITestResult qITest)
        {
            // Every decoded element must be zero. One non-zero element gives INCOMPLETE rather
            // than FAIL (for example 0, 0, 5), and a packet with no elements passes.
            bool bPass = true;
            for (int i = 0; i < qIMsg.iMsgElements.Count; i++)
            {
                if (qIMsg.iMsgElements[i].ParamValue != 0)
                    bPass = false;
            }
            if (bPass == true)
            {
                qITest.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                qITest.UpdateTestResult(TestResult.INCOMPLETE);
                qITest.UpdateTestDesc("Tester failed to set Proprietary Packets message bytes to 0x00.", -1);
            }
        }
        /// <summary>
        /// Validate Packets
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="qiPktdata"></param>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool bret = false;

            // The second argument of each sub-result is its index, 1 to 8. Only the full success
            // path adds all eight in numeric order; an earlier failure adds only the sub-results
            // reached so far.
            QITestResult subtest_1 = new QITestResult("5.3.3.1_#8d(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult subtest_2 = new QITestResult("5.3.3.1_#8d(1.b) : 11 bit Preamble checking", 2);
            QITestResult subtest_3 = new QITestResult("5.3.3.1_#8d(1.c) : Signal strength packet as first packet", 3);
            QITestResult subtest_4 = new QITestResult("5.3.3.1_#8d(1.d) : Verify identification packet", 4);
            QITestResult subtest_5 = new QITestResult("5.3.3.1_#8d(1.e) : Verify Proprietary packets", 5);
            QITestResult subtest_6 = new QITestResult("5.3.3.1_#8d(1.f) : Verify Configuration Packet", 6);
            QITestResult subtest_7 = new QITestResult("5.3.3.1_#8d(1.g) : Verify Time Tstart", 7);
            QITestResult subtest_8 = new QITestResult("5.3.3.1_#8d(1.h) : Verify Power Transfer phase", 8);

            QIMsg qiPktTestObj = null;

            // Anchors the search on the first Power_Transfer_Phase in the capture. If none is
            // found, only 1.a is reported, as INCOMPLETE, and grading stops.
            QIPhaseControl qiPhasectrlPing = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, Pkt_Details.Any_Tester_Pkt);

            if (qiPhasectrlPing != null)
            {
                // Steps back to the Selection phase before it, where the ping timing is checked
                // against 40 ms and the first packet must be Signal Strength.
                qiPhasectrlPing = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.Selection, qiPhasectrlPing.index);
                m_ObjComm.objhelper.ValidatepingPhase(subtest_1, qiPhasectrlPing, 40);   // Check Before ping Interval time
                testobj.AddTest(subtest_1);

                qiPktTestObj = ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.SignalStrength, 1);
                // A missing Signal Strength packet marks 1.c INCOMPLETE, but grading continues
                // with the identification phase.
                if (qiPktTestObj != null)
                {
                    subtest_3.UpdateTestResult(TestResult.PASS);
                    ModuleHelper.Map_TestResult_Index_Timing(subtest_3, qiPktTestObj.GlobalPktIndex, qiPktTestObj.dStartTime, qiPktTestObj.dStopTime);
                }
                else
                {        // Tester dint sent Signal strength, so no need to verify subtest no 2             
                    subtest_3.UpdateTestResult(TestResult.INCOMPLETE);
                    subtest_3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }

                // Finds the next identification phase after the Selection phase. Without it, only
                // 1.b and 1.c are added, and 1.d to 1.h are left out.
                qiPhasectrlPing = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Identification, qiPhasectrlPing.index, 8, Pkt_Details.Any_Tester_Pkt);

                if (qiPhasectrlPing != null)
                {
                    m_ObjComm.objhelper.ValidatePreamble(subtest_2, qiPhasectrlPing, 11); // Static method to validate preamble
                    testobj.AddTest(subtest_2);
                    testobj.AddTest(subtest_3);

                    // verify identification packet ,proprietary packets , configuration packets

                    List<MsgType> lstPktTypes = new List<MsgType> {     // Note need to verify all identification packet information before comparing with next packets.
                    MsgType.Identification, MsgType.Proprietary_0x68,MsgType.Proprietary_0x78,MsgType.Proprietary_0x84,MsgType.Proprietary_0xA4,MsgType.Proprietary_0xC4,MsgType.Proprietary_0xE2,MsgType.Configuration};
                    // The packet list fixes the expected order: identification, six proprietary
                    // packets, then configuration. If this check returns false, only 1.g is added
                    // with whatever the helper wrote into it, and 1.d, 1.e, 1.f and 1.h are left
                    // out.
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(subtest_7, qiPhasectrlPing, lstPktTypes, 19, false)) // Fail subtest if proper inormation is not validated. 
                    {
                        m_ObjComm.objhelper.VerifyIdentificationPacket(subtest_4, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.Identification, 1),
                                          0); // Update inputs if dont wants to compare from interface file.  // update BSUT timing at last.

                        // Load expected data for Control packets.
                        m_ObjComm.objhelper.VerifyProprietaryPacket(subtest_5, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.Proprietary_0x68, 1));  // Passing all control packets
                        // The six proprietary packet checks all write into the single sub-result
                        // 1.e, one call per packet type, in the same order as the list above.
                        m_ObjComm.objhelper.VerifyProprietaryPacket(subtest_5, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.Proprietary_0x78, 1));  // Passing all control packets
                        m_ObjComm.objhelper.VerifyProprietaryPacket(subtest_5, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.Proprietary_0x84, 1));  // Passing all control packets
                        m_ObjComm.objhelper.VerifyProprietaryPacket(subtest_5, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.Proprietary_0xA4, 1));  // Passing all control packets
                        m_ObjComm.objhelper.VerifyProprietaryPacket(subtest_5, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.Proprietary_0xC4, 1));  // Passing all control packets
                        m_ObjComm.objhelper.VerifyProprietaryPacket(subtest_5, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.Proprietary_0xE2, 1));  // Passing all control packets

                        m_ObjComm.objhelper.VerifyConfigurationPacket(subtest_6, ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasectrlPing, MsgType.Configuration, 1)); // Passing all control values as 0 for configuration packet
                        testobj.AddTest(subtest_4);
                        testobj.AddTest(subtest_5);
                        testobj.AddTest(subtest_6);
                        testobj.AddTest(subtest_7);

                        // Looks for the power transfer phase that follows the identification
                        // phase, whose control error packets are then scanned in capture order.
                        qiPhasectrlPing = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qiPhasectrlPing.index, 5, Pkt_Details.Any_Tester_Pkt); // Get count as 5 to get first control error packet.

                        // get Power transfer phase
                        if (qiPhasectrlPing != null)
                        {
                            for (int i = 0; i < qiPhasectrlPing.qIMsgs.Count; i++)
                            {
                                QIMsg qIMsg = qiPhasectrlPing.qIMsgs[i];
                                // Packets of other types, and control error packets without a
                                // decoded control error element, are passed over. The first value
                                // of zero passes 1.h with that packet's index and timing, and the
                                // scan stops there.
                                if (qIMsg.msgType == MsgType.ControlError)
                                {
                                    QIMsgElement qIMsgElement = m_ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.dControlError);
                                    if (qIMsgElement != null)
                                    {
                                        if (qIMsgElement.ParamValue == 0)
                                        {
                                            subtest_8.UpdateTestResult(TestResult.PASS);
                                            ModuleHelper.Map_TestResult_Index_Timing(subtest_8, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // If no zero-valued control error was found, or the phase was missing, 1.h
                        // is INCOMPLETE. For example, values 3, -2, 0 pass at the third packet,
                        // while 3, -2, 1 give INCOMPLETE.
                        if (subtest_8.TestResult != TestResult.PASS)
                        {
                            subtest_8.UpdateTestResult(TestResult.INCOMPLETE);
                            subtest_8.UpdateTestDesc("BSUT not allowed to power transfer phase with control Error Value 0.", -1);
                        }

                        testobj.AddTest(subtest_8);

                    }
                    else
                    {
                        testobj.AddTest(subtest_7);
                    }
                }
                else
                {
                    subtest_2.UpdateTestResult(TestResult.INCOMPLETE);
                    subtest_2.UpdateTestDesc("BSUT could not enter into Identification Phase with required sequence of packets, verify setup and re-run", -1);
                    testobj.AddTest(subtest_2);
                    testobj.AddTest(subtest_3);
                }
            }
            else
            {
                subtest_1.UpdateTestResult(TestResult.INCOMPLETE);
                subtest_1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with atleast 3 control error packets, verify setup and re-run", -1);
                testobj.AddTest(subtest_1);
                return bret;
            }
            return bret;
        }

        /// <summary>
        /// Wait condition for automatic mode: a single element watching for an EndPowerTransfer
        /// packet, with the texts to show before and after it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs8d()
        {
            List<StatusMessageElement> lstofMsgElemnts = new List<StatusMessageElement>();

            StatusMessageElement msgelemnts = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.dTransmitPower);
            msgelemnts.strReceivedExpData = "Tester entered Power transfer phase.";
            msgelemnts.strNotreceivedExpData = "Tester yet to enter Power transfer phase, please adjust the coil !";

            lstofMsgElemnts.Add(msgelemnts);
            return new StatusMessage(lstofMsgElemnts, 3);
        }
    }
}
