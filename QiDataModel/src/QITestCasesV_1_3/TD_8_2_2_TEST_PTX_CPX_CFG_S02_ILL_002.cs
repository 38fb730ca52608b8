/*
 * Checks that the tester sends a signal strength packet holding 0xE2 in place of an ID packet, and
 * how quickly the device then ends power transfer. ExecuteTestcase passes the bytes for
 * Illegal_SIG into the tester run, waits for a signal strength packet and stores the capture,
 * which ValidateTest reads afterwards. The two-argument overload finds the FOURTH
 * communication-with-wireless-control phase and its THIRD signal strength packet, then compares
 * the decoded strength with 226. It then looks for the SECOND protocol-error phase to measure
 * T_terminate. When the starting phase is missing, ValidateIllegalPacketsTermination_ID judges the
 * capture using the signal strength message length.
 */
using TeldeVio;
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows.Forms;
using TelroTra;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_002 : iTestCase
    {
        //local variables
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Only ExecuteTestcase adds to this list, so ValidateTest sees a capture only after a
        /// selected run.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_002()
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

            // An unselected case skips the run and stores no capture.
            if (testCase.TestResultObject.m_IsSelected)

            {

                List<byte> data = new List<byte>();
                // The bytes returned for Illegal_SIG become the extra data for
                // StartTestCase_V_1_3.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SIG);
                ObjComm.StartTestCase_V_1_3(2, CoilType.SUT_COIL, SectionID.ILLEGAL_PACKET_VALIDATION, false, true, data);
                ObjComm.Pol_UserInteractions(TestAction.PLACECOIL_ONSETUP, CoilType.SUT_COIL, true, true);
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.STOPPINGTESTCASE, CoilType.SUT_COIL, true, true);
                // Waits for the signal strength condition from AddStatusMsgs, bounded by the
                // one-minute delay from QITimingParameters.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The capture taken after the wait becomes the single helper that validation
                // reads.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SUT_COIL));



            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return lfRetVal;



        }


        //Method to validate test results
        public bool ValidateTest()
        {
            bool lfret = false;
            // In manual mode nothing is validated and the result object keeps its current state.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is judged, even if earlier runs added more.
                    lfret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult); //Store test result in main test station
                }
                else
                {
                    // An empty list leads to an operator-error verdict with a prompt to re-run.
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
                // the signal strength packet is found.
                QITestResult eptpkt = new QITestResult("TD_8_2_2 : Verify Illegal Signal strength packet", 1);
                QITestResult tterminate = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double dStartTime = 0;
                //Get Expected signal strength packets
                QIPhaseControl qIPhaseControlstart = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.COM_WITH_WIRELESS_CTRL, 0, PhaseCtrlIndex.FOURTH, MsgType.COIL_TEST_READY);

                // Without this phase, the fallback helper judges the capture instead.
                if (qIPhaseControlstart != null)
                {
                    // The THIRD signal strength packet of that phase is the one inspected.
                    QIMsg qimessagePart = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlstart, MsgType.SignalStrength, PktIdx.THIRD);


                    if (qimessagePart != null)
                    {
                        // Reads the decoded SIG_STRENGTH element from the packet's message
                        // elements.
                        QIMsgElement qiele = ObjComm.objhelper.GetQIdecodedElement(qimessagePart.iMsgElements, MsgDecodedEnum.SIG_STRENGTH);

                        // Timing is mapped before the value check, so both the pass and the fail
                        // verdicts carry the packet's index and times.
                        ModuleHelper.Map_TestResult_Index_Timing(eptpkt, qimessagePart.GlobalPktIndex, qimessagePart.dStartTime, qimessagePart.dStopTime);


                        // A decoded value of 226.0 passes; any other value, such as 225.0, is
                        // recorded as an operator error rather than a device failure.
                        if (qiele.DecodedVal == 226.0f)// 0xE2//Value at which WPT Occured
                        {
                            eptpkt.UpdateTestResult(TestResult.PASS);
                            // ParamValue is printed with the "X" format, so 226 appears as 0xE2.
                            eptpkt.UpdateTestDesc(string.Format("Tester sent Signal Strength data packet is 0x{0}", qiele.ParamValue.ToString("X")));
                            qITest.AddTest(eptpkt);
                        }
                        else
                        {
                            eptpkt.UpdateTestResult(TestResult.FAILED_OPERATORERROR);
                            eptpkt.UpdateTestDesc(string.Format("Tester sent Signal Strength data packet is 0x{0}, expected is 0xE2", qiele.ParamValue.ToString("X")));
                            qITest.AddTest(eptpkt);
                        }
                        //get Expected protocol error phase from the main phase for operation end

                        QIPhaseControl qiphaseID = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PROTOCOL_ERROR, qIPhaseControlstart.index, PhaseCtrlIndex.SECOND, MsgType.COIL_TEST_READY);
                      //update tterminate result
                        if (qiphaseID != null)
                        {
                            // The search uses the protocol-error phase found from the starting
                            // phase's index, and GetT_terminate fills tterminate from this packet
                            // and the signal strength packet.
                            QIMsg qimessagetterm = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphaseID, MsgType.EndPowerTransfer, PktIdx.SECOND); // Received Packet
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
                        // A missing signal strength packet is recorded as an operator error, and
                        // no T_terminate is added.
                        eptpkt.UpdateTestResult(TestResult.FAILED_OPERATORERROR);
                        eptpkt.UpdateTestDesc("Tester unable to send SS packet in place of ID packet,Verify the setup and rerun ");
                        qITest.AddTest(eptpkt);
                    }
                }

                else
                {
                    // Fallback judgement uses the signal strength message length from EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(eptpkt, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.SignalStrength));

                    qITest.AddTest(eptpkt);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged with the test id and not rethrown, so verdicts already
                // added remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, $"{testCase.TestId}" + "--> ValidateTest()" + ex);
            }
            return lfRetVal;
        }


        //method to update capture message
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ObjmsgList = new List<StatusMessageElement>();
            // A single element keyed on the signal strength type and the RECEIVED_NUM decode makes
            // up the wait condition.
            StatusMessageElement ObjmsgElement0 = new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.RECEIVED_NUM);
            ObjmsgElement0.strReceivedExpData = "Tester sent Signal strength data packet.";
            ObjmsgElement0.strNotreceivedExpData = "Tester yet to send Signal strength data packet, please adjust the coil!";
            ObjmsgList.Add(ObjmsgElement0);
            StatusMessage StatusMsg = new StatusMessage(ObjmsgList, 1);
            return StatusMsg;
        }


    }
}
