/*
 * Runs and grades one tester scenario in which the tester must send proprietary packet 0x28
 * exactly 40 ms after the BSUT's digital ping, and the BSUT must then remove its signal within the
 * Tpingterm1 limit. ExecuteTestcase starts the capture service and drives the tester sequence. It
 * then waits for the 0x28 packet, or in manual mode asks the operator for a measured value, and
 * stores the captured messages as a QIvalidationhelper. ValidateSubtest1 walks those messages
 * phase by phase and appends sub-results to the test's result object. Manual runs are graded
 * inside ExecuteTestcase with the typed value; automatic runs are graded only when ValidateTest is
 * called afterwards on the stored capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_2_4_Test6 : iTestCase
    {
        /// <summary>
        /// Test description and result holder. Both ExecuteTestcase and ValidateTest read
        /// TestResultObject and TestId from it, so it must be set before either is called.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Tester communication object used to start and stop the service, drive the sequence and
        /// reach the decode helper objhelper. The constructor fills it, and the setter can replace
        /// it.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Captured message sets, one added per ExecuteTestcase run; only the entry at index 0 is
        /// ever graded.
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
        /// Starts with an empty capture list, so ValidateTest reports INCOMPLETE if ExecuteTestcase
        /// never stored a capture.
        /// </summary>
        public TD_5_3_2_4_Test6()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retVal = false;
            double bsutvalue = 0.0;      // bsut tping1 value
            try
            {
                // Start_Service is paired with the Stop_Service call after the catch block. That
                // call still runs when a step inside the try throws, because exceptions here are
                // only logged.
                ObjComm.Start_Service(testObj.TestId); // Default setup Enable PS Scope.

                string strInstruction = "Monitor Picoscope application and measure Tpingterm1 Time interval from header byte of Proprietary packet 0x28 to 50% stable value of BSUT remove signal.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
                string strResultMsg = "Update Measured Tpingterm1 Time ";

                // For an unselected test nothing is sent and no capture is stored, so a later
                // ValidateTest call finds an empty list and reports INCOMPLETE.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase(9, 1, CoilType.PriActive);       // Update QIPhase as 1 for this test case to decode all messages enum of QIphase is available in TesterScenarioEnumeration.cs
                    ObjComm.Pol_UserInteractions(TestAction.Init, CoilType.PriActive, true); //Initiate test parameters with Progress bar display and cancel enabled.
                    ObjComm.WaitFor(500);      // Introduced delay of 500ms before initiating new tester sequence.

                    // Send starts the tester sequence. A false return skips the wait and the
                    // manual prompt, but the captured messages are still stored below.
                    bool bUserChoice = ObjComm.Pol_UserInteractions(TestAction.Send, CoilType.PriActive, true);
                    if (bUserChoice == true)
                    {
                        if (ModuleHelper.IsManualMode == true)
                        {
                            FWAppObj.FWHost.ShowMessage(strInstruction, testObj.TestCaseEnum.ToString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, true);
                            // TryParse leaves bsutvalue at 0 when the operator's text is not a
                            // number, and 0 then fails the greater-than-zero check in
                            // ValidateSubtest1. The value is compared in seconds, so 35 ms must be
                            // typed as 0.035.
                            double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out bsutvalue);
                        }
                        else
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs6());   // Verify whether the BSUT entered into Power transfer.
                        // A skip flagged during the wait overrides the test result as SKIPPED.
                        // ValidateTest later turns that into NotSelected instead of grading.
                        if (ModuleHelper.IsSkip_testCase == true)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // The capture is stored even when the user declined the send, so ValidateTest
                    // still has a helper to grade.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PriActive));

                    // Manual runs are graded here with the operator's value, because ValidateTest
                    // leaves manual runs ungraded.
                    if (ModuleHelper.IsManualMode == true && bUserChoice == true)
                    {
                        QITestResult testind = testCase.TestResultObject;
                        ValidateSubtest1(testind, qIvalidationhelpers[0], bsutvalue);
                    }
                }
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ExecuteTest()" + Ex);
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

            // As in test 8d, a manual run is already graded in ExecuteTestcase, so it is not
            // graded again here.
            if (qIvalidationhelpers.Count > 0)
            {
                // SKIPPED becomes NotSelected. An automatic run is graded with the default
                // dpingterm1 of -1, which is unused because automatic mode measures the interval
                // from the capture.
                QITestResult testobj = testCase.TestResultObject;
                if (testobj.TestResult == TestResult.SKIPPED)
                    testobj.TestResult = TestResult.NotSelected;
                else if (ModuleHelper.IsManualMode == false)
                    ValidateSubtest1(testobj, qIvalidationhelpers[0]);
            }
            else
            {
                // Reached when ExecuteTestcase stored no capture, for example when the test was
                // not selected or an exception was thrown before the capture was added.
                testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
            return bret;
        }
        /// <summary>
        /// check control proprietary
        /// </summary>
        /// <param name="testObj"></param>
        /// <param name="ipacketdata"></param>
        /// <param name="dpingterm1"></param>
        public bool ValidateSubtest1(QITestResult testObj, QIvalidationhelper ipacketdata, double dpingterm1 = -1)
        {
            bool bret = false;

            // Tolerance in seconds, 0.25 ms either side of the expected gap. For 40 ms the
            // accepted window is 0.03975 s to 0.04025 s.
            double ddeltaErrorTime = 0.00025;
            try
            {
                QITestResult subtest_40 = new QITestResult("5.3.2.4(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);

                // Finds the first identification phase from the start of the capture that holds
                // any tester packet. If there is none, only 1.a is reported, as INCOMPLETE, and
                // grading stops.
                QIPhaseControl qiPhaseCtrl = m_ObjComm.objhelper.GetExpectedQIphase(ipacketdata.QIPhaseControl, Phase_Type.Identification, 0, 0, Pkt_Details.Any_Tester_Pkt);
                if (qiPhaseCtrl != null)
                {
                    // Steps back to the Selection phase just before it. Its ProprietaryA packet
                    // gives the stop time the 40 ms gap is measured from, and the start time that
                    // labels the Tpingterm1 measurement.
                    qiPhaseCtrl = m_ObjComm.objhelper.GetPreviousQIPhase(ipacketdata.QIPhaseControl, Phase_Type.Selection, qiPhaseCtrl.index);

                    QIMsg qIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhaseCtrl, MsgType.ProprietaryA, 1);

                    // Searches forward again from the Selection phase index, so the 0x28 packet is
                    // looked up in the identification phase that follows the reference packet.
                    qiPhaseCtrl = m_ObjComm.objhelper.GetExpectedQIphase(ipacketdata.QIPhaseControl, Phase_Type.Identification, qiPhaseCtrl.index, 0, Pkt_Details.Any_Tester_Pkt);

                    QITestResult subtest_42 = new QITestResult("5.3.2.4(1.c): Verify Proprietary Packet 0x28 ", 3);

                    if (qiPhaseCtrl != null)
                    {
                        // A missing 0x28 packet stops grading: only 1.c is added, as INCOMPLETE,
                        // and the timing, preamble and termination sub-results are left out.
                        QIMsg qIMsgq = ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhaseCtrl, MsgType.Proprietary1, 1);
                        if (qIMsgq != null)
                        {
                            subtest_42.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(subtest_42, qIMsgq.GlobalPktIndex, qIMsgq.dStartTime, qIMsgq.dStopTime);
                        }
                        else
                        {
                            subtest_42.UpdateTestResult(TestResult.INCOMPLETE);
                            subtest_42.UpdateTestDesc("Tester could not send Proprietary packet 0x28.", -1);
                            testObj.AddTest(subtest_42);
                            return false;
                        }

                        // Gap in seconds from the reference packet's stop to the 0x28 header
                        // start. For example, a stop at 1.2000 s and a header at 1.2401 s give
                        // 0.0401 s, which is inside the window, so 1.a passes. A gap outside the
                        // window gives INCOMPLETE rather than FAIL.
                        double ddeltatime = qIMsgq.dStartheaderTime - qIMsg.dStopTime;
                        double dexpTime = 40;       // expected Time 40ms
                        if (ddeltatime >= dexpTime * 0.001 - ddeltaErrorTime && ddeltatime <= dexpTime * 0.001 + ddeltaErrorTime) // Precision of 250us
                        {
                            subtest_40.UpdateTestResult(TestResult.PASS);
                            subtest_40.UpdateTestDesc("Tester sent proprietary packet in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(ddeltatime, Units.MS) + "Limit :" + dexpTime.ToString() + "ms.", -1);
                        }
                        else
                        {
                            subtest_40.UpdateTestResult(TestResult.INCOMPLETE);
                            subtest_40.UpdateTestDesc("Tester failed to send proprietary packet with in Tping time interval, measured time is  :" + ModuleHelper.FormatTime(ddeltatime, Units.MS) + " , Measured at: " + ModuleHelper.FormatTime(qIMsgq.dStartTime, Units.MS) +
                                "Expected is :" + dexpTime.ToString() + "ms.", -1);
                        }

                        if (qIMsgq != null)
                            ModuleHelper.Map_TestResult_Index_Timing(subtest_40, qIMsgq.GlobalPktIndex, qIMsgq.dStartTime, qIMsgq.dStopTime);

                        // Sub-results are added in the order 1.a, 1.b, 1.c, whatever order they
                        // were graded in.
                        testObj.AddTest(subtest_40);
                        QITestResult subtest_41 = new QITestResult("5.3.2.4(1.b): 11 bit Preamble checking", 2); // Create subtest release 3.4
                        // The 11-bit preamble is checked on the identification phase that holds
                        // the 0x28 packet.
                        m_ObjComm.objhelper.ValidatePreamble(subtest_41, qiPhaseCtrl, 11); // Static method to validate preamble
                        testObj.AddTest(subtest_41);
                        testObj.AddTest(subtest_42);

                        QITestResult subTestResult_5 = new QITestResult("5.3.2.4(3) : Measure  Time interval (Tpingterm1) of AC signal ", 1);
                        // Socket removal with in Ping phase
                        QIPhaseControl qiPhaseCtrl_1 = m_ObjComm.objhelper.GetExpectedQIphase(ipacketdata.QIPhaseControl, Phase_Type.Power_Loss, qiPhaseCtrl.index, 0, Pkt_Details.Any_Tester_Pkt);

                        // The BSUT's signal removal is looked for in the first Power_Loss phase
                        // after the 0x28 phase. Without that phase, section 3 is reported
                        // INCOMPLETE and no measurement is recorded.
                        if (qiPhaseCtrl_1 != null)
                        {
                            QIMsg qiPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhaseCtrl_1, MsgType.Tping, 1);

                            // Starts at -1. Manual mode takes the operator's value; automatic mode
                            // measures from the 0x28 packet to the Tping packet with
                            // Get50perStabletime.
                            double dResult = -1;
                            if (ModuleHelper.IsManualMode == true)
                                dResult = dpingterm1;
                            else
                                dResult = ObjComm.objhelper.Get50perStabletime(qIMsgq, qiPkt, true);

                            // Passing needs 0 < dResult < 0.048 s. For example, 0.030 passes,
                            // while 0.048, 0 or the untouched -1 fail.
                            if (dResult > 0 && dResult < 0.048)
                                subTestResult_5.UpdateTestResult(TestResult.PASS);
                            else
                                subTestResult_5.UpdateTestResult(TestResult.FAIL);

                            subTestResult_5.UpdateTestDesc(" Time interval (Tpingterm1) of AC signal is " + ModuleHelper.FormatTime(dResult, Units.MS) + " , Measured at: " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MS) +
                         "Limit : 48 ms.", -1);

                            // Records the interval in seconds, keyed by the reference packet's
                            // start time, in the comm object's measurement list.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tpingterm1", qIMsg.dStartTime.ToString(), dResult.ToString(), Measurement_Unit.Sec, "None"));
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_5, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                            testObj.AddTest(subTestResult_5);
                        }
                        else
                        {
                            subTestResult_5.UpdateTestResult(TestResult.INCOMPLETE);
                            subTestResult_5.UpdateTestDesc("BSUT could not terminated, verify capture and re-run if required.", -1);
                            testObj.AddTest(subTestResult_5);
                        }

                    }
                    else
                    {
                        subtest_40.UpdateTestResult(TestResult.INCOMPLETE);
                        subtest_40.UpdateTestDesc("Tester could not initiate Proprietary 0x28 packet, verify setup and re-run again.", -1);
                        testObj.AddTest(subtest_40);
                        return false;
                    }
                }

                else
                {
                    subtest_40.UpdateTestResult(TestResult.INCOMPLETE);
                    subtest_40.UpdateTestDesc("BSUT could not initiate digital ping , verify setup and re-run again..", -1);
                    testObj.AddTest(subtest_40);
                    return false;
                }
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateSubtest1 () : " + Ex);
            }
            return bret;
        }

        /// <summary>
        /// Builds the wait condition that waitforvalidMsgs uses in automatic mode: a single element
        /// watching for a Proprietary1 packet, with the texts to show before and after it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs6()
        {
            List<StatusMessageElement> lstofMsgElemnts = new List<StatusMessageElement>();

            StatusMessageElement msgelemnts = new StatusMessageElement(MsgType.Proprietary1, false, 1, MsgDecodedEnum.dTransmitPower);
            msgelemnts.strReceivedExpData = "Tester sent Proprietary 0x28 message.";
            msgelemnts.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 message, please adjust the coil !";

            lstofMsgElemnts.Add(msgelemnts);
            return new StatusMessage(lstofMsgElemnts, 3);
        }
    }
}
