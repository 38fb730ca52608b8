/*
 * Checks that the tester sends an illegal control error packet and that the device then ends power
 * transfer in time. ExecuteTestcase passes the bytes EnumDecodeV_1_3 returns for Illegal_CE into
 * the tester run, waits for a control error packet and stores the capture as a QIvalidationhelper
 * for ValidateTest. The two-argument overload finds the FIRST negotiate phase and its FIRST
 * control error packet and passes it. It then measures T_terminate from that packet to the SECOND
 * end-power-transfer packet of the SECOND protocol-error phase. When no negotiate phase is found,
 * the whole judgement goes to ValidateIllegalPacketsTermination_ID.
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
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_001 : iTestCase
    {
        //local variables
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Only ExecuteTestcase adds to this list and nothing clears it, so validation always reads
        /// the first capture.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        //Method to execute test case
        public bool ExecuteTestcase()
        {
            bool lfRetVal = false;
            // Start_Service and Stop_Service wrap every call, selected or not.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)

            {
                List<byte> data = new List<byte>();
                // The bytes EnumDecodeV_1_3 returns for Illegal_CE become the extra data that
                // StartTestCase_V_1_3 receives.
                data =ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CE);
                // Passes 2 plus the data bytes, where the configuration-packet case passes 1 and
                // no data.
                ObjComm.StartTestCase_V_1_3(2, CoilType.SUT_COIL, SectionID.ILLEGAL_PACKET_VALIDATION, false, true, data);
                ObjComm.Pol_UserInteractions(TestAction.PLACECOIL_ONSETUP, CoilType.SUT_COIL, true, true);
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.STOPPINGTESTCASE, CoilType.SUT_COIL, true, true);
                // Waits for the control error packet condition from AddStatusMsgs, bounded by the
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
            // Manual mode skips validation entirely and leaves the result object unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first stored capture is validated.
                    lfret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult); //Store test result in main test station
                }
                else
                {
                    // With no capture, the case is recorded as an operator error so the setup gets
                    // checked.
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
                QITestResult CEpkt = new QITestResult("TD_8_2_2 : Verify Control error packet", 1);
                // This sub-result is recorded only when the control error packet is found; the
                // other paths add only CEpkt.
                QITestResult tterminate = new QITestResult("TD_8_2_2 : Measure T_terminate", 2);
                double dStartTime = 0;

                // Searches from position 0 for the FIRST negotiate phase.
                QIPhaseControl qIPhaseControlstart = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.NEGOTIATE, 0, PhaseCtrlIndex.FIRST, MsgType.COIL_TEST_READY);

                if (qIPhaseControlstart != null)
                {
                    QIMsg qimessagePart = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlstart, MsgType.ControlError, PktIdx.FIRST);

                    if (qimessagePart != null)
                    {
                        // The packet's presence alone is enough to pass; its content is not
                        // decoded.
                        CEpkt.UpdateTestResult(TestResult.PASS);

                        ModuleHelper.Map_TestResult_Index_Timing(CEpkt, qimessagePart.GlobalPktIndex, qimessagePart.dStartTime, qimessagePart.dStopTime);

                        // CEpkt is added before the T_terminate steps, so an exception during
                        // those steps still keeps this verdict in qITest.
                        qITest.AddTest(CEpkt);

                        // Unlike the search above, which starts at 0, this one is given the
                        // negotiate phase's index as its starting point.
                        QIPhaseControl qiphaseID = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PROTOCOL_ERROR, qIPhaseControlstart.index, PhaseCtrlIndex.SECOND, MsgType.COIL_TEST_READY);
                        //update tterminate result
                        QIMsg qimessagetterm = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphaseID, MsgType.EndPowerTransfer, PktIdx.SECOND); // Received Packet
                        if (qimessagetterm != null)
                        {
                            // GetT_terminate writes the measurement into tterminate, using the
                            // end-power-transfer packet and the control error packet that
                            // triggered it.
                            ObjComm.objhelper.GetT_terminate(tterminate, qimessagetterm, qimessagePart);
                            qITest.AddTest(tterminate);
                        }
                        else
                        {
                            // No protocol-error phase, or none with an end-power-transfer packet,
                            // means the device did not end power transfer, recorded as a failure
                            // against the 28 ms limit.
                            tterminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");

                            tterminate.UpdateTestResult(TestResult.FAIL);

                            qITest.AddTest(tterminate);
                        }

                    }


                    else
                    {
                        // A missing control error packet is recorded as an operator error, not as
                        // a device failure.
                        CEpkt.UpdateTestResult(TestResult.FAILED_OPERATORERROR);
                        CEpkt.UpdateTestDesc("Tester unable to send CE packet ,Verify the setup and rerun");
                        qITest.AddTest(CEpkt);
                    }
                }

                else
                {
                    // Without a negotiate phase, the helper judges the capture using the control
                    // error message length from EnumHelper, and no T_terminate is recorded on this
                    // path.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(CEpkt, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ControlError));

                    qITest.AddTest(CEpkt);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id and swallowed, so sub-results already
                // added stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, $"{testCase.TestId}" + "--> ValidateTest()" + ex);
            }
            return lfRetVal;
        }


        //method to update capture message
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ObjmsgList = new List<StatusMessageElement>();

            // The wait is keyed on the control error packet the texts name.
            StatusMessageElement ObjmsgElement0 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.RECEIVED_NUM);
            // Texts shown to the operator once the packet is seen and while it is still awaited.
            ObjmsgElement0.strReceivedExpData = "Tester sent Control Error packet.";
            ObjmsgElement0.strNotreceivedExpData = "Tester yet to send Control Error packet, please adjust the coil!";
            ObjmsgList.Add(ObjmsgElement0);
            StatusMessage StatusMsg = new StatusMessage(ObjmsgList, 1);
            return StatusMsg;
        }


    }
}
