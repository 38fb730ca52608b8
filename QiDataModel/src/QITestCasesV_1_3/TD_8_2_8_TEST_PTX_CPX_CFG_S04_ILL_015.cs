/*
 * Runs one tester session in which the tester, on the medium-power test coil, is set up to send an
 * ADT/2o packet, and then grades what was captured. The caller assigns testCase and calls
 * ExecuteTestcase, which stores one capture in qIvalidationhelpers. A later call to ValidateTest
 * grades only the first capture. Grading looks for a termination phase that holds the ADT/2o
 * packet, then for a detach phase after it that holds a removal message, and times the gap as the
 * T_terminate sub-result. When no termination phase is found, a shared helper grades the
 * illegal-packet case instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    // TD_8_2_8 : Test that the PTx of the BSUT detaches the SSU in reaction to a "disruptive" packet
    /// <summary>
    /// Phase 0: Attach
    /// Phase 1: Send ADT/2o packet
    /// Phase 2: Terminate
    /// </summary>
    internal class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_015 : iTestCase
    {
        /// <summary>
        /// Created in the constructor; every tester and capture call goes through it by way of
        /// ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase; it stays null until the caller assigns it, and both
        /// ExecuteTestcase and ValidateTest dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase; ValidateTest reads only the entry at index 0, so captures
        /// from later runs are ignored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// payload for the test case
        /// </summary>
        private List<byte> payload = new List<byte>();

        /// <summary>
        /// Constructor of TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_015 class
        /// </summary>
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_015()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty so that ValidateTest can tell a run that captured nothing (Count 0)
            // from one that did.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Execute test case for TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_015 class
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bresult = false;
            // The service is started before the selection check and stopped after it, so it is
            // opened and closed even for an unselected test.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {

                payload = ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_2o);

                // The packet is the message type byte followed by the payload; for example, a
                // two-byte payload gives a three-byte packet with the type byte first.
                List<byte> arrrpkt = new List<byte> { (byte)MsgType.ADT_2o };
                arrrpkt.AddRange(payload);

                ObjComm.StartTestCase_V_1_3(8, CoilType.MEDIUM_POWER_TEST_COIL_FIXTURE, SectionID.TEST_CASES, false, true, arrrpkt);
                // The attach prompt comes after the tester has been configured with the packet.
                ObjComm.Pol_UserInteractions(TestAction.ATTACH, CoilType.MEDIUM_POWER_TEST_COIL_FIXTURE);
                ObjComm.WaitFor(500, null, false, 0, null, false);

                ObjComm.Pol_UserInteractions(TestAction.STAY, CoilType.MEDIUM_POWER_TEST_COIL_FIXTURE);
                // Waits on the status list from AddStatusMsgs, with the one-minute timing
                // parameter as its limit; no outcome of this wait is checked before the capture is
                // stored.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Stores the captured messages for the later ValidateTest call.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null,false);
            // The verdict is written by ValidateTest; this return value stays false.
            return bresult;
        }
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }

        /// <summary>
        /// TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_015 ValidateTest implementation
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the result object's current TestResult back through UpdateTestResult
                    // after the sub-results have been added to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture the run cannot be judged, so it is marked NOISE with a hint
                    // to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOISE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bResult;
        }

        /// <summary>
        /// TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_015,Section : ValidateTest
        /// </summary>
        /// <param name="qITest">this is QITestResult class type</param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns>return bool type</returns>
        /// 
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bresult = false;
            try
            {
                // Sub-result 1 grades the ADT/2o packet and sub-result 2 the termination timing;
                // each is added to qITest only on a branch that fills it.
                QITestResult QSRPPkt = new QITestResult("TD_8_2_8 : Verify ADT/2o packet", 1);
                QITestResult QSTmintun = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                double dTmintun = 0;
                // Searches the RX messages from phase index 0 for a termination phase; its index
                // later bounds the detach search.
                QIPhaseControl qiPhase_Att = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, (Phase_Type)QIPhase_Type.TERMINATION, 0, phaseState: (int)Phase_MSGsType.RX_MSGs);

                if (qiPhase_Att != null)
                {
                    QIMsg qiPktEvent = ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhase_Att, MsgType.ADT_2o);
                    if (qiPktEvent != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(QSRPPkt, qiPktEvent.GlobalPktIndex, qiPktEvent.dStartTime, qiPktEvent.dStopTime);
                    
                        QSRPPkt.UpdateTestResult(TestResult.PASS);
                        QSRPPkt.UpdateTestDesc("Tester sent ADT/2o data packet at " + ModuleHelper.FormatTime(qiPktEvent.dStartTime, Units.MICROSEC));
                        // Sub-result 1 is added before the detach search, so it is reported even
                        // when the detach check fails.
                        qITest.AddTest(QSRPPkt);

                       
                        // The search starts at the termination phase's index, so only a detach
                        // phase from there on counts.
                        QIPhaseControl qiPhasedetach = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, (Phase_Type)Phase_Type.DETACH, qiPhase_Att.index, phaseState: (int)Phase_MSGsType.RX_MSGs);
                        if (qiPhasedetach != null)
                        {
                            QIMsg qiPktmintune = ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhasedetach, (MsgType)MsgType.MSG_REMOVE);
                            // GetT_terminate fills sub-result 2 from the removal message and the
                            // ADT/2o packet.
                            ObjComm.objhelper.GetT_terminate(QSTmintun, qiPktmintune, qiPktEvent);
                            qITest.AddTest(QSTmintun);
                        }
                        else
                        {
                            // With no detach phase, the timing sub-result is marked FAIL with a
                            // fixed description and no measurement.
                            QSTmintun.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            QSTmintun.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(QSTmintun);
                        }
                        
                    }
                    else
                    {
                        // The termination phase was found but held no ADT/2o packet, so sub-result
                        // 1 is NOISE and sub-result 2 is never added.
                        QSRPPkt.UpdateTestResult(TestResult.NOISE);
                        QSRPPkt.UpdateTestDesc("Tester unable to send ADT/2o packet,Verify the setup and rerun");
                        qITest.AddTest(QSRPPkt);
                    }
                }

                else
                {
                    // With no termination phase, the shared helper grades sub-result 1 using the
                    // expected ADT/2o message length; sub-result 2 is not added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(QSRPPkt, qIvalidationhelper, (int)EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_2o));
                    qITest.AddTest(QSRPPkt);
                }
            }
            catch (Exception e)
            {
                // Any exception is logged with the test id and swallowed; sub-results already
                // added remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LEVEL, this.testCase.TestId + " --> ValidateTest()" + e);
            }
            return bresult;
        }
        /// <summary>
        /// Status Messages at coil alignment
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stausmessages = new List<StatusMessageElement>();

            // A single ADT_2o element, with the texts shown to the operator once the packet is
            // received and while it is not yet received.
            StatusMessageElement element1 = new StatusMessageElement(MsgType.ADT_2o,false,1, MsgDecodedEnum.ALL_MSG_ENUM);
            element1.strReceivedExpData = "Tester sent ADT/2o data packet.";
            element1.strNotreceivedExpData = "Tester yet to send ADT/2o data packet, please adjust the coil!";
            stausmessages.Add(element1);
            // This list and the count of 1 are passed to waitforvalidMsgs in ExecuteTestcase.
            return new StatusMessage(stausmessages, 1);
        }
    }
}
