/*
 * Runs one illegal-packet compliance case on the ILC coil. The tester sends a packet made of the
 * byte 0x67 followed by a generated payload, records the traffic that follows, and then checks
 * whether the unit under test ended the link. ExecuteTestcase wraps the capture in Start_Service
 * and Stop_Service and stores the recorded messages as a QIvalidationhelper. ValidateTest later
 * reads the first stored capture, so execution must run first, and testCase must be set before
 * either call. Results go into testCase.TestResultObject as two sub-tests: one for the packet that
 * was sent and one for the measured termination time.
 */
using System;
using System.Collections.Generic;

using TeldeVio;
using TelroTra;
using AppFrameWork;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_035 : iTestCase
    {
        #region Member Variables

        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject(false). Every tester call in this
        /// class goes through it, and the public setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture here on each selected run. ValidateTest reads only
        /// element 0, so captures added later on the same instance are never validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the output of UpdatePayload. It is overwritten on each selected run and is used
        /// only to build the packet sent in ExecuteTestcase.
        /// </summary>
        private List<byte> payload = new List<byte>();

        #endregion

        #region Member Objects

        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, because both read TestId or
        /// TestResultObject from it without a null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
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
        #endregion
        #region CommonMethods
        /// <summary>
        /// Starts with an empty capture list so ValidateTest can read Count without a null guard.
        /// </summary>
        public TD_8_2_2_TEST_PTX_CPX_CFG_S02_ILL_035()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Implementation of Abstract Interface
        /// <summary>
        /// Start_Service runs before the selection check and Stop_Service runs after it, so the
        /// service is opened and closed even for an unselected case. An unselected run adds no
        /// capture, and ValidateTest then reports INCOMPLETE.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, QITestCaseTimeOut.global);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // UpdatePayload receives the same byte that is then placed in front of its output,
                // so the sent packet is 0x67 followed by the payload bytes.
                payload = ObjComm.objhelper.UpdatePayload(0x67);
                List<byte> adt = new List<byte>() { 0x67 };
                adt.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(LPEnum.ILP, AppFrameWork.CoilType.ILC, SectionID.S02_Layer3_Driver_Fail, false, true, adt,false, -1, true, 0, false, false, -1);
                // Raises the trigger, holds it for the WaitFor(500) interval and then removes it.
                // The capture wait below starts only after the trigger is cleared.
                ObjComm.Pol_UserInteractions(TestAction.TriggerDetected, CoilType.ILC);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveTriggerDetected, CoilType.ILC);
                // Waits using the criterion from AddStatusMsgs and the one-minute timing
                // parameter. The return value is ignored, so whatever Getupdatedmsgs returns next
                // is stored, whether or not the packet was seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,AppFrameWork.CoilType.ILC));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return result;
        }

        /// <summary>
        /// Does nothing in manual mode and returns false. Otherwise, if a capture exists, it runs
        /// the overload on the first capture and re-applies the overall TestResult. If there is no
        /// capture, it marks the whole case INCOMPLETE with a re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }
        /// <summary>
        /// Checks the capture in stages. If no Illegal_Packet_Phase is found,
        /// ValidateIllegalPacketsTermination_ID decides the result from the
        /// Auxiliary_Data_Transport length. If the phase is found but holds no such packet, the
        /// result is INCOMPLETE. If the packet is found, the send sub-test passes and T_terminate
        /// is then measured, or that sub-test fails when no Termination phase is found.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult TestDescription = new QITestResult("TD_8_2_2 : Verify ADT 6 Odd packet", 1);
                QITestResult TestDescription_2 = new QITestResult("TD_8_2_2 : Measure T_terminate");
                double timegap = 0;

                // A null here means no illegal-packet phase was recognised in the capture, which
                // sends control to the length-based check at the end.
                QIPhaseControl Illegal_QIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Illegal_Packet_Phase, 0, 0, MsgType.ALL);
                if (Illegal_QIPhase != null)
                {

                    QIMsg Illegal_QIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(Illegal_QIPhase, MsgType.Auxiliary_Data_Transport, 0);
                    if (Illegal_QIMsg != null)
                    {
                        // Records the packet's global index and its start and stop times on the
                        // sub-test so the report can point at it, then marks the sub-test PASS.
                        ModuleHelper.Map_TestResult_Index_Timing(TestDescription, Illegal_QIMsg.GlobalPktIndex, Illegal_QIMsg.dStartTime, Illegal_QIMsg.dStopTime);
                        TestDescription.UpdateTestResult(TestResult.PASS);
                        TestDescription.UpdateTestDesc("Tester sent ADT/6o packet at " + ModuleHelper.FormatTime(Illegal_QIMsg.dStartTime, Units.MSEC));
                        qITest.AddTest(TestDescription);

                        // Passes the index of the illegal phase just found, tying the termination
                        // search to that phase. A null result is treated as a failure to detach.
                        QIPhaseControl Terminate_QIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, Illegal_QIPhase.index, 1, MsgType.ALL);
                        if (Terminate_QIPhase != null)
                        {
                            QIMsg Terminate_QIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(Terminate_QIPhase, MsgType.Detach_Request, 1);
                            // GetT_terminate sets the result of TestDescription_2 from the
                            // Detach_Request and the illegal packet. Terminate_QIMsg is passed on
                            // exactly as the lookup returned it.
                            ObjComm.objhelper.GetT_terminate(TestDescription_2, Terminate_QIMsg, Illegal_QIMsg);
                            qITest.AddTest(TestDescription_2);
                        }
                        else
                        {
                            TestDescription_2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            TestDescription_2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(TestDescription_2);
                        }
                    }
                    else
                    {
                        TestDescription.UpdateTestResult(TestResult.INCOMPLETE);
                        TestDescription.UpdateTestDesc("Tester failed to send Auxiliary Data Transport packet,Verify the setup and rerun");
                        qITest.AddTest(TestDescription);
                    }
                }
                else
                {
                    // On this path only TestDescription is added. The helper fills it from the
                    // capture, using the expected length of an Auxiliary_Data_Transport message.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_ID(TestDescription, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.Auxiliary_Data_Transport));
                    qITest.AddTest(TestDescription);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the test id and swallows it. Sub-tests added before the
                // throw stay in qITest, and this method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Builds the single wait criterion for waitforvalidMsgs: an Auxiliary_Data_Transport
        /// packet. It also sets the operator texts shown when that packet has or has not arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsg = new List<StatusMessageElement>();
            StatusMessageElement statusmsgelement = new StatusMessageElement(MsgType.Auxiliary_Data_Transport, false, 1, MsgDecodedEnum.ALL);
            statusmsgelement.strReceivedExpData = "Tester sent ADT/6o data packet.";
            statusmsgelement.strNotreceivedExpData = "Tester yet to send ADT/6o data packet, please adjust the coil!";
            statusmsg.Add(statusmsgelement);
            return new StatusMessage(statusmsg, 1); ;
        }

        #endregion
    }
}
