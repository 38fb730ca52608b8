/*
 * Drives one tester check on the CPX coil in section S4 where the tester payload is built from
 * UpdatePayload(22) with 22 placed in front, then grades the capture. ExecuteTestcase starts the
 * service, cycles the coil once, waits for an auxiliary data transport packet and stores one
 * QIvalidationhelper holding the captured messages. ValidateTest grades the first stored helper
 * into the TestResultObject of testCase. The graded case passes the packet check as soon as an
 * Auxiliary packet is found in the power-transfer phase, without looking at its content, then
 * measures T_terminate up to the following illegal-packet phase. testCase must be set and
 * ExecuteTestcase must run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{



    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_009: iTestCase
    {
        #region Local Variables

        /// <summary>
        /// quikly attach then detach and then check packet
        /// </summary>
       
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Null until assigned through testCase; both test methods read TestId and TestResultObject
        /// from it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry is added per selected run, and only the first is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Kept as a field but replaced on every selected run by the result of UpdatePayload.
        /// </summary>
        private List<byte> payload = new List<byte>();



        #endregion
        public TestCaseDetails testCase
        { get { return testObj; } set { testObj = value; } }
        #region Constructors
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
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_009()
        {
            // The tester communication object fetched here is used by every step of both test
            // methods.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        

        #endregion



        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // The service start comes before the selection check, so it is started and stopped
            // even for an unselected test.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            // Without selection no capture is stored, and automatic-mode validation reports
            // FAIL_EXECUTION.
            if (testCase.TestResultObject.m_IsSelected)
            {

                // UpdatePayload is called with 22, and its result becomes the tail of the list
                // sent to the tester.
                payload =ObjComm.objhelper.UpdatePayload(22);
                // 22 is placed first and the returned payload appended after it; for a returned
                // list [a, b] the tester receives [22, a, b].
                List<byte> test = new List<byte>() { 22 };
                test.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(8, CoilType.CPX, SectionID.S4, false, true, test);
                ObjComm.Pol_UserInteractions(TestAction.StartCoil, CoilType.CPX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopCoil, CoilType.CPX);
                // Waits using 10, the one-minute delay and the Auxiliary status entry from
                // AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The helper stores whatever messages had been captured when the wait returned.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CPX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            
            // bResult is never assigned, so false is returned; results travel in the stored
            // helper.
            return bResult;
        }

        /// <summary>
        /// Grades the stored capture into testCase; manual mode changes nothing and returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means nothing was captured, for example because the test was not
                // selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; TestResult is then fed back into
                    // UpdateTestResult.
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_EXECUTION);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }

            return bResult;
        }

        /// <summary>
        /// validates the test case
        /// 1. check correct sequence of packets
        /// 2.check command handling
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {




                // Sub-results for the packet check and for T_terminate; each goes into qITest only
                // where it is filled.
                QITestResult testResult = new QITestResult("TD_8_2_8 : Verify ADT/1e packet", 1);

               
                QITestResult qITestTerminate = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);



           

                // A null phase hands grading to the termination check at the end, using the
                // Auxiliary message length.
                QIPhaseControl powerTransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0);

                if (powerTransfer != null)//pass
                {

                    
                   
                    QIMsg expADTPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(powerTransfer, MsgType.Auxiliary);

                    if (expADTPacket != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(testResult, expADTPacket.GlobalPktIndex, expADTPacket.dStartTime, expADTPacket.dStopTime);
                            // Finding the packet is enough to pass; no element of it is decoded or
                            // compared.
                            testResult.UpdateTestResult(TestResult.PASS);
                            testResult.UpdateTestDesc(String.Format("Tester sent ADT/1e data packet at " + ModuleHelper.FormatTime(expADTPacket.dStartTime, Units.MILLI_SEC)), -1);

                            qITest.AddTest(testResult);

                        // The illegal-packet phase is searched through the index of the
                        // power-transfer phase, which ties it to that phase.
                        QIPhaseControl powerdisconnect = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ILLEGAL_PACKET, powerTransfer.index,1);
                        if (powerdisconnect != null)//pass
                        {
                            QIMsg expCOMM = ObjComm.objhelper.GetExpectedPacketfromPhase(powerdisconnect, MsgType.COMMUNICATIONS);
                            // Fills qITestTerminate from the illegal-packet phase's COMMUNICATIONS
                            // packet and the Auxiliary packet.
                            ObjComm.objhelper.GetT_terminate(qITestTerminate, expCOMM, expADTPacket);
                            qITest.AddTest(qITestTerminate);
                        }
                        else//fail
                        {
                            // With no illegal-packet phase there is no end point, so T_terminate
                            // is a FAIL with a fixed text.
                            qITestTerminate.UpdateTestDesc(String.Format("BSUT failed to detach, Tterminate > 28ms"), -1);
                            qITestTerminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestTerminate);
                        }

                    }
                    else
                    {

                        // A missing Auxiliary packet adds only the packet sub-result; T_terminate
                        // is not recorded.
                        testResult.UpdateTestResult(TestResult.FAIL_EXECUTION);
                        testResult.UpdateTestDesc(String.Format("Tester unable to send Auxiliary data transport packet,Verify the setup and rerun"));
                        qITest.AddTest(testResult);
                    }
                }
                else
                {
                    // The Auxiliary message length, cast to double, goes with testResult to the
                    // shared termination check.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(testResult, qIvalidationhelper,((double)EnumHelper.GetMsgLengthfromEnum(MsgType.Auxiliary)));

                    qITest.AddTest(testResult);
                }

            }
            catch (Exception err)
            {
                // Exceptions are logged with the test id and swallowed; sub-results already in
                // qITest remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Information, testCase.TestId + " --> ValidateTest()" + err);
            }
            return bResult;
        }
        /// <summary>
        /// Builds the one status entry passed to waitforvalidMsgs: a single Auxiliary packet
        /// decoded as GRQ_GENERIC, with texts for the received and not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessages = new List<StatusMessageElement>();
            StatusMessageElement STD_ADT = new StatusMessageElement(MsgType.Auxiliary, false, 1, MsgDecodedEnum.GRQ_GENERIC);
            STD_ADT.strReceivedExpData = "Tester sent ADT/1e data packet.";
            STD_ADT.strNotreceivedExpData = "Tester yet to send ADT/1e data packet, please adjust the coil!";
            StatusMessages.Add(STD_ADT);
            return new StatusMessage(StatusMessages);
        }
    }
}
