/*
 * Runs one configuration-phase test and grades the captured traffic. ExecuteTestcase drives the
 * tester through the shared QI_TesterCommCfg object. It starts the service and, only if the case
 * is selected, configures the run, couples the coil, waits for the messages listed by
 * AddStatusMsgs and stores the capture as a QIvalidationhelper. ValidateTest then reads the first
 * stored helper and checks three things: that a Configuration packet was sent, that the reply is
 * ACK, and that the reply came 3 to 10 ms after the packet ended. Each step adds a sub-result to
 * the case's result object. ExecuteTestcase must run before ValidateTest; outside manual mode, an
 * empty capture list makes ValidateTest report MANUAL.
 */
using AppFrameWork;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using TeldeVio;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_2_19_TEST_PTX_CPX_CFG_S06_EPX_001 : iTestCase
    {
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        /// <summary>
        /// Obtained once in the constructor from GetTesterCommCfgObject; both ExecuteTestcase and
        /// ValidateTest go through this object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        //List to remove subtest phases or timings information if not relevant for particular subtest
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_2_19_TEST_PTX_CPX_CFG_S06_EPX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            // Stop_Service at the end runs whether or not the case is selected, so each
            // Start_Service call is paired with a stop.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(19, CoilType.WPC_CUSTOM_COIL, SectionID._8, false, true, null, false, -1, true, 0, false, false, -1);

                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Send, CoilType.WPC_STD_COIL, true, true);

                ObjComm.WaitFor(500, null, false, 0);

                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Normal_Coupling, CoilType.WPC_CUSTOM_COIL, true, true);
                // Waits for the messages named in AddStatusMsgs, bounded by the one-minute timing
                // parameter; the capture from Getupdatedmsgs is stored next and graded later by
                // ValidateTest.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Each run appends one helper, but ValidateTest grades only index 0, so a second
                // run on the same instance is not graded.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_CUSTOM_COIL));            
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bStatus;
        }

        public bool ValidateTest()
        {
            bool bStatus = false;
            // In manual mode nothing is graded here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means ExecuteTestcase stored no capture, so the case is marked
                // MANUAL with a hint to re-run.
                if(qIvalidationhelpers.Count>0)
                {
                    bStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The object's current TestResult is passed back through UpdateTestResult once
                    // the sub-tests have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.MANUAL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bStatus;
        }
        /// <summary>
        /// Walks a chain of lookups where each step needs the one before: the configuration phase,
        /// then the Configuration packet in it, then the reply to that packet. A missing phase or
        /// packet gives MANUAL on the main sub-test, a reply that is not ACK gives FAIL, and no
        /// reply gives MANUAL. Any exception is logged, and the sub-results already added stay in
        /// qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bStatus = false;
            try
            {
                QITestResult qIMainTest = new QITestResult("TD_8_2_19 : Verify Configuration packet", QITestResultLevel.SubTestLevel1);                
                QITestResult qIT_Ack = new QITestResult("TD_8_2_19 : Verify Response", QITestResultLevel.SubTestLevel2);
                QITestResult qIT_Response_Time = new QITestResult("TD_8_2_19 : Measure T_Response", QITestResultLevel.SubTestLevel3);

                // A null result means no configuration phase was found in the capture, which is
                // handled in the outer else branch.
                TeldeVio.QIPhaseControl qIphase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.CONFIGURATION, 0, 3, TeldeVio.MsgType.TERM);
                if (qIphase3 != null)
                {                   
                    // The stop time of this Configuration packet is the starting point for
                    // T_Response.
                    TeldeVio.QIMsg fr = ObjComm.objhelper.GetExpectedPacketfromPhase(qIphase3, TeldeVio.MsgType.Configuration, 1);
                    if (fr != null)
                    {
                        //To map the message index with the phases
                        ModuleHelper.Map_TestResult_Index_Timing(qIMainTest, fr.GlobalPktIndex, fr.dStartTime, fr.dStopTime);

                        qIMainTest.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(qIMainTest);

                        // Searches the full captured message list for the base station's reply to
                        // fr.
                        TeldeVio.QIMsg qieframe_delimiter = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, fr);
                        if (qieframe_delimiter != null)
                        {
                            if (qieframe_delimiter.msgType == TeldeVio.MsgType.ACK)
                            {
                                qIT_Ack.UpdateTestResult(TestResult.PASS);
                                qIT_Ack.UpdateTestDesc("Response received for CFG packet is " + qieframe_delimiter.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(qIT_Ack, qieframe_delimiter.GlobalPktIndex, qieframe_delimiter.dStartTime, qieframe_delimiter.dStopTime);
                                qITest.AddTest(qIT_Ack);

                                // T_Response is the gap from the end of the CFG packet to the
                                // start of the ACK, in seconds; for example, a CFG stop of 1.200
                                // and an ACK start of 1.206 give 0.006.
                                double tResponse = (double)qieframe_delimiter.dStartTime - (double)fr.dStopTime;
                                // The timing range for this sub-test uses the same two endpoints
                                // as tResponse.
                                ModuleHelper.Map_TestResult_Index_Timing(qIT_Response_Time, qieframe_delimiter.GlobalPktIndex, qieframe_delimiter.dStartTime, fr.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_Response", Convert.ToString(qieframe_delimiter.dStartTime), Convert.ToString(tResponse), TeldeVio.Measurement_Unit.TIME_S, "None"));
                                // The accepted window is 3 ms to 10 ms inclusive: 0.006 passes,
                                // while 0.002 or 0.012 fail. The measurement above is recorded
                                // either way.
                                if (tResponse >= 0.003 && tResponse <= 0.01)
                                {
                                    qIT_Response_Time.UpdateTestResult(TestResult.PASS);
                                    qIT_Response_Time.UpdateTestDesc("Measured T_Response is " + ModuleHelper.FormatTime( tResponse));
                                    qITest.AddTest(qIT_Response_Time);
                                }
                                else
                                {
                                    qIT_Response_Time.UpdateTestResult(TestResult.FAIL);
                                    qIT_Response_Time.UpdateTestDesc("Measured T_Response is " + ModuleHelper.FormatTime( tResponse));
                                    qITest.AddTest(qIT_Response_Time);
                                }
                            }
                            else
                            {
                                qIT_Ack.UpdateTestResult(TestResult.FAIL);
                                qIT_Ack.UpdateTestDesc("Response received for CFG packet is " + qieframe_delimiter.msgType.ToString());
                                qITest.AddTest(qIT_Ack);
                            }
                        }
                        else
                        {
                            qIT_Ack.UpdateTestResult(TestResult.MANUAL);
                            qIT_Ack.UpdateTestDesc("BSUT Failed to respond with ACK message");
                            qITest.AddTest(qIT_Ack);                        
                        }
                    }
                    else
                    {
                        qIMainTest.UpdateTestDesc("Tester unable to send Configuration packet");
                        qIMainTest.UpdateTestResult(TestResult.MANUAL);
                        qITest.AddTest(qIMainTest);
                    }
                }
                else
                {
                    qIMainTest.UpdateTestDesc("BSUT unable to enter into configuration Phase with response of CFG, Verify the setup and rerun");
                    qIMainTest.UpdateTestResult(TestResult.MANUAL);
                    qITest.AddTest(qIMainTest);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.All, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bStatus;
        }
        /// <summary>
        /// Lists what waitforvalidMsgs waits for: the tester's Configuration packet first, then the
        /// ACK. Each element carries a text for received and one for not yet received, and the
        /// count of 2 given to StatusMessage matches the two elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> qIStatusMsg = new List<StatusMessageElement>();

            StatusMessageElement cfg = new StatusMessageElement(TeldeVio.MsgType.Configuration, false, 1);
            cfg.strReceivedExpData = "Tester sent Configuration packet.";
            cfg.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            qIStatusMsg.Add(cfg);

            StatusMessageElement ack = new StatusMessageElement(TeldeVio.MsgType.ACK, false, 2);
            ack.strReceivedExpData = "BSUT sent ACK response for CFG packet.";
            ack.strNotreceivedExpData = "Tester yet to send ACK response for CFG data packet, please adjust the coil!";
            qIStatusMsg.Add(ack);
                       
            return new StatusMessage(qIStatusMsg, 2);
        }
    }
}
