/*
 * Checks that the tester sends a configuration packet, from capture through to verdict.
 * ExecuteTestcase wraps a selected run between Start_Service and Stop_Service, drives the operator
 * prompts, waits for the packet described by AddStatusMsgs and stores the captured messages as a
 * QIvalidationhelper. ValidateTest then reads the first stored helper and, outside manual mode,
 * records the verdict on the case's result object through the two-argument overload, which
 * searches the captured phases for the packet. ExecuteTestcase must run before ValidateTest, and
 * the caller must assign testCase first, because the constructor leaves it null.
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
    class TD_8_2_1_TEST_PTX_CPX_CFG_S02_IDX_002 : iTestCase
    {
        //local variables
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Only ExecuteTestcase adds to this list and nothing clears it, so a repeated run appends
        /// and validation still reads the first entry.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_2_1_TEST_PTX_CPX_CFG_S02_IDX_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        //Method to execute test case
        public bool ExecuteTestcase()
        {
            bool lfRetVal = false;
            // The service is started and stopped on every call, whether or not the case is
            // selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // An unselected case captures nothing, so the helper list stays empty.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Unlike the illegal-packet cases, this run passes no extra data bytes.
                ObjComm.StartTestCase_V_1_3(1, CoilType.SUT_COIL, SectionID.ILLEGAL_PACKET_VALIDATION, false, true);
                ObjComm.Pol_UserInteractions(TestAction.PLACECOIL_ONSETUP, CoilType.SUT_COIL, true, true);
                ObjComm.WaitFor(500, null);
                ObjComm.Pol_UserInteractions(TestAction.STOPPINGTESTCASE, CoilType.SUT_COIL, true, true);
                // Waits for the condition built by AddStatusMsgs, bounded by the one-minute delay
                // from QITimingParameters; Getupdatedmsgs then reads the capture.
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
            // In manual mode no check runs and the result object is left unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    lfret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult); //Store test result in main test station
                }
                else
                {
                    // An empty list means no capture was stored, and this is recorded as an
                    // operator error.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAILED_OPERATORERROR);

                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");



                }
            }
            return lfret;
        }


        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool lfRetVal = false;

            try
            {
                QITestResult Configpkt = new QITestResult("TD_8_2_1 : Verify Configuration packet", 1);

                // Asks for the THIRD power-transfer-ready-for-config phase, searching from
                // position 0 of the captured phases.
                QIPhaseControl qIPhaseControlstart = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER_TRANSFER_READY_FOR_CONFIG, 0, PhaseCtrlIndex.THIRD, MsgType.COIL_TEST_READY);

                if (qIPhaseControlstart != null)
                {

                    // The SECOND configuration packet in that phase is judged, and only its
                    // presence is checked, not its content.
                    QIMsg qimessagePart = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlstart, MsgType.Configuration, PktIdx.SECOND);

                    if (qimessagePart != null)
                    {
                        Configpkt.UpdateTestResult(TestResult.PASS);

                        Configpkt.UpdateTestDesc("Tester sent Configuration packet at " + ModuleHelper.FormatTime(qimessagePart.dStartTime, Units.SEC));
                        // Links the sub-result to the packet's global index and its start and stop
                        // times.
                        ModuleHelper.Map_TestResult_Index_Timing(Configpkt, qimessagePart.GlobalPktIndex, qimessagePart.dStartTime, qimessagePart.dStopTime);

                    }

                    else
                    {
                        Configpkt.UpdateTestResult(TestResult.FAIL);
                        Configpkt.UpdateTestDesc("Tester unable to send Configuration packet.");
                    }
                }

                else
                {
                    Configpkt.UpdateTestResult(TestResult.FAIL);
                    Configpkt.UpdateTestDesc("Tester unable to send Configuration packet.");


                }
                // The sub-result is added only here, so an exception before this point leaves
                // qITest without it.
                qITest.AddTest(Configpkt);
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id and not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, $"{testCase.TestId}" + "--> ValidateTest()" + ex);
            }
            return lfRetVal;
        }


        //method to update capture message
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ObjmsgList = new List<StatusMessageElement>();

            // A single element keyed on the configuration message type and the RECEIVED_NUM decode
            // makes up the whole wait condition.
            StatusMessageElement ObjmsgElement0 = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.RECEIVED_NUM);
            ObjmsgElement0.strReceivedExpData = "Tester sent Configuration data packet.";
            ObjmsgElement0.strNotreceivedExpData = "Tester yet to send Configuration data packet, please adjust the coil!";
            ObjmsgList.Add(ObjmsgElement0);
            StatusMessage StatusMsg = new StatusMessage(ObjmsgList, 1);
            return StatusMsg;
        }

    }
}
