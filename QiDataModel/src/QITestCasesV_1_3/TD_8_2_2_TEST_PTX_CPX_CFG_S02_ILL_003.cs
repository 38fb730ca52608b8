/*
 * Checks that the tester sends an end-power-transfer packet with reason 0, and how quickly the
 * device then ends power transfer. ExecuteTestcase passes the bytes for EPT_NULL into the tester
 * run, waits for an end-power-transfer packet and stores the capture for ValidateTest. The
 * two-argument overload finds the SECOND negotiate phase and its FIRST end-power-transfer packet
 * and requires the decoded EPT_REASON to be 0. It then looks for the SECOND protocol-error phase
 * to measure T_terminate against that packet. When no negotiate phase is found,
 * ValidateIllegalPacketsTermination_ID judges the capture using the end-power-transfer message
 * length.
 */
using TeldeVio;
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using TelroTra;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_003 : iTestCase
    {
        //local variables
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Only ExecuteTestcase adds to this list and nothing clears it, so the first capture is
        /// the one validated.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        //Method to execute test case
        public bool ExecuteTestcase()
        {
            bool lfRetVal = false;
            // The service is started and stopped on every call, selected or not.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)

            {
                List<byte> data = new List<byte>();
                // The bytes returned for EPT_NULL become the extra data for StartTestCase_V_1_3.
                data =ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL);
                ObjComm.StartTestCase_V_1_3(2, CoilType.SUT_COIL, SectionID.ILLEGAL_PACKET_VALIDATION, false, true, data);
                ObjComm.Pol_UserInteractions(TestAction.PLACECOIL_ONSETUP, CoilType.SUT_COIL, true, true);
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.STOPPINGTESTCASE, CoilType.SUT_COIL, true, true);
                // Waits for the end-power-transfer condition from AddStatusMsgs, bounded by the
                // one-minute delay.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SUT_COIL));



            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return lfRetVal;



        }


        //Method to validate test results
        public bool ValidateTest()
        {
            bool lfret = false;
            // Manual mode skips validation and leaves the result object unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                // For a case that was not selected, an empty list matches neither branch, so its
                // result object is left as it is.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first stored capture is judged.
                    lfret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult); //Store test result in main test station
                }
                else if (testCase.TestResultObject.m_IsSelected)
                {
                    // An empty helper list for a selected case means ExecuteTestcase did not
                    // capture complete messages.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAILED_OPERATORERROR);

                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");



                }
            }
            return lfret;


        }

        //Test result validation
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool lfRetVal = false;

            try
            {
                // The packet verdict is added on every path, while T_terminate is added only when
                // the end-power-transfer packet is found.
                QITestResult EPTpkt = new QITestResult("TD_8_2_2 : Verify EPT packet", 1);
                QITestResult tterminate = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double dStartTime = 0;

                // Searches from position 0 for the SECOND negotiate phase.
                QIPhaseControl qIPhaseControlstart = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.NEGOTIATE, 0, PhaseCtrlIndex.SECOND, MsgType.COIL_TEST_READY);

                if (qIPhaseControlstart != null)
                {
                    // The FIRST end-power-transfer packet in that phase is the one whose reason is
                    // checked.
                    QIMsg qimessagePart = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlstart, MsgType.EndPowerTransfer, PktIdx.FIRST);

                    if (qimessagePart != null)
                    {
                        // Reads the decoded EPT_REASON element from the packet's message elements.
                        QIMsgElement qiele = ObjComm.objhelper.GetQIdecodedElement(qimessagePart.iMsgElements, MsgDecodedEnum.EPT_REASON);

                        // Timing is mapped before the reason check, so both verdicts carry the
                        // packet's index and times.
                        ModuleHelper.Map_TestResult_Index_Timing(EPTpkt, qimessagePart.GlobalPktIndex, qimessagePart.dStartTime, qimessagePart.dStopTime);


                        // A reason of 0 passes; any other reason, such as 1, is recorded as an
                        // operator error, and its text still gives the packet's start time.
                        if (qiele.ParamValue == 0)
                        {
                            EPTpkt.UpdateTestResult(TestResult.PASS);
                            EPTpkt.UpdateTestDesc("Tester sent EPT/null data packet at " + ModuleHelper.FormatTime(qimessagePart.dStartTime, Units.SEC));
                            qITest.AddTest(EPTpkt);

                        }
                        else
                        {
                            EPTpkt.UpdateTestResult(TestResult.FAILED_OPERATORERROR);
                            EPTpkt.UpdateTestDesc("Tester unable to send EPT/null data packet at " + ModuleHelper.FormatTime(qimessagePart.dStartTime, Units.SEC));
                            qITest.AddTest(EPTpkt);

                        }
                        // The search starts from the negotiate phase's index rather than 0 and
                        // asks for the SECOND protocol-error phase.
                        QIPhaseControl qiphaseID = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PROTOCOL_ERROR, qIPhaseControlstart.index, PhaseCtrlIndex.SECOND, MsgType.COIL_TEST_READY);
                        //update tterminate result
                        if (qiphaseID != null)
                        {
                            // In that phase, the SECOND end-power-transfer packet marks the end of
                            // the measurement, while the packet checked above comes from the
                            // negotiate phase.
                            QIMsg qimessagetterm = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphaseID, MsgType.EndPowerTransfer, PktIdx.SECOND); // Received Packet
                            // GetT_terminate writes the measurement into tterminate, using the
                            // terminating packet and the tester's packet.
                            ObjComm.objhelper.GetT_terminate(tterminate, qimessagetterm, qimessagePart);
                            qITest.AddTest(tterminate);
                        }
                        else
                        {
                            // Without a protocol-error phase, T_terminate is recorded as failing
                            // the 28 ms limit.
                            tterminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");

                            tterminate.UpdateTestResult(TestResult.FAIL);

                            qITest.AddTest(tterminate);
                        }

                    }

                    else
                    {
                        // A missing end-power-transfer packet is recorded as an operator error,
                        // and no T_terminate is added.
                        EPTpkt.UpdateTestResult(TestResult.FAILED_OPERATORERROR);
                        EPTpkt.UpdateTestDesc("Tester unable to send EPT packet,Verify the setup and re run ");
                        qITest.AddTest(EPTpkt);
                    }
                }

                else
                {
                    // Fallback judgement uses the end-power-transfer message length from
                    // EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(EPTpkt, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.EndPowerTransfer));

                    qITest.AddTest(EPTpkt);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id and swallowed, so verdicts already
                // added stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, $"{testCase.TestId}" + "--> ValidateTest()" + ex);
            }
            return lfRetVal;
        }


        //method to update capture message
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ObjmsgList = new List<StatusMessageElement>();
            // A single element keyed on the end-power-transfer type and the RECEIVED_NUM decode
            // makes up the wait condition.
            StatusMessageElement ObjmsgElement0 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.RECEIVED_NUM);
            // Texts shown to the operator once the packet is seen and while it is still awaited.
            ObjmsgElement0.strReceivedExpData = "Tester sent EPT data packet.";
            ObjmsgElement0.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            ObjmsgList.Add(ObjmsgElement0);
            StatusMessage StatusMsg = new StatusMessage(ObjmsgList, 1);
            return StatusMsg;
        }


    }
}
