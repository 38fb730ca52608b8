/*
 * Runs an illegal-packet test: the tester sends an ADT packet whose header byte is ADT_INVALID,
 * and the capture shows whether the base station ends power transfer. ExecuteTestcase builds the
 * packet bytes, hands them to StartTestCase_V_1_3, couples the coil, waits for the packet listed
 * by AddStatusMsgs and stores the capture. ValidateTest grades the first stored capture. If an
 * encrypted-session phase holding the packet is found, it checks that a terminate-session phase
 * follows and measures T_terminate; if that phase is absent, it defers to
 * ValidateIllegalPacketsTermination_CFG.
 */
using AppFrameWork;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_010 : iTestCase
    {
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        //List to remove subtest phases or timings information if not relevant for particular subtest
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Replaced in ExecuteTestcase by the result of UpdatePayload; the empty initial list is
        /// never sent.
        /// </summary>
        List<byte> payload = new List<byte>();
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload((byte)TeldeVio.MsgType.ADT_INVALID);//Invalid reserving size
                // The packet sent is the ADT_INVALID header byte followed by the payload bytes, so
                // its length is one more than payload.Count.
                List<byte> temp = new List<byte>() { (byte)TeldeVio.MsgType.ADT_INVALID };
                temp.AddRange(payload);

                // temp is handed over as the packet data for this run; the STD coil is used in
                // every call of this test.
                ObjComm.StartTestCase_V_1_3(8, CoilType.WPC_STD_COIL, TeldeVio.SectionID._8, false, true, temp, false, -1, true, 0, false, false, -1);

                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Send, CoilType.WPC_STD_COIL, true, true);

                ObjComm.WaitFor(500, null, false, 0);

                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Normal_Coupling, CoilType.WPC_STD_COIL, true, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // ValidateTest grades only index 0, so repeated runs on the same instance add
                // captures that are ignored.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_STD_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bStatus;
        }

        public bool ValidateTest()
        {
            bool bStatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no capture was stored, so the case is marked MANUAL instead
                // of being graded.
                if (qIvalidationhelpers.Count > 0)
                {
                    bStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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
        /// Gives three outcomes for the main sub-test: PASS when the ADT_INVALID packet is found in
        /// the encrypted-session phase, and MANUAL when the phase exists but holds no such packet.
        /// When the phase is not found, ValidateIllegalPacketsTermination_CFG decides. Exceptions
        /// are logged and leave the sub-results already added in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bStatus = false;
            try
            {
                QITestResult qIMainTest = new QITestResult("TD_8_2_8 : Verify ADT/1o packet", QITestResultLevel.SubTestLevel1);
                QITestResult qIT_term = new QITestResult("TD_8_2_8 : Measure T_terminate", QITestResultLevel.SubTestLevel2);
                double dT_term = 0.0;

                TeldeVio.QIPhaseControl qIphase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.ENCRYPTED_SESSION, 0, 1, TeldeVio.MsgType.TERM);
                if (qIphase3 != null)
                {
                    TeldeVio.QIMsg fr = ObjComm.objhelper.GetExpectedPacketfromPhase(qIphase3, TeldeVio.MsgType.ADT_INVALID, 1);
                    if (fr != null)
                    {
                        //To map the message index with the phases
                        ModuleHelper.Map_TestResult_Index_Timing(qIMainTest, fr.GlobalPktIndex, fr.dStartTime, fr.dStopTime);

                        qIMainTest.UpdateTestResult(TestResult.PASS);
                        qIMainTest.UpdateTestDesc("Tester sent ADT/1o data packet at " + ModuleHelper.FormatTime(fr.dStartTime));
                        qITest.AddTest(qIMainTest);

                        // Passing qIphase3.index ties the terminate-session lookup to the phase
                        // that held the illegal packet.
                        TeldeVio.QIPhaseControl qIphase4 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.TERMINATE_SESSION, qIphase3.index, 1,TeldeVio.MsgType.TERM);
                        if (qIphase4 != null)
                        {
                            TeldeVio.QIMsg fr1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qIphase4, TeldeVio.MsgType.EndPowerTransfer, 1);

                            // GetT_terminate fills qIT_term from the EndPowerTransfer packet and
                            // the illegal packet; fr1 is passed as found, including null, and that
                            // case is left to GetT_terminate.
                            ObjComm.objhelper.GetT_terminate(qIT_term, fr1, fr);
                            qITest.AddTest(qIT_term);
                        }
                        else
                        {
                            // Finding no terminate-session phase after the packet counts as FAIL,
                            // not MANUAL.
                            qIT_term.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            qIT_term.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qIT_term);
                        }
                    }
                    else
                    {
                        qIMainTest.UpdateTestResult(TestResult.MANUAL);
                        qIMainTest.UpdateTestDesc("Tester unable to send Auxiliary data transport packet,Verify the setup and rerun");
                        qITest.AddTest(qIMainTest);
                    }
                }
                else
                {
                    // With no encrypted-session phase, the result comes from
                    // ValidateIllegalPacketsTermination_CFG, which is given the expected
                    // ADT_INVALID message length from EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(qIMainTest, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum((Enum)TeldeVio.MsgType.ADT_INVALID));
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
        /// Only the tester's ADT_INVALID packet is listed, so waitforvalidMsgs waits for that one
        /// element, and the count of 1 matches it.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> qIStatusMsg = new List<StatusMessageElement>();

            StatusMessageElement aDT_Invalid = new StatusMessageElement(TeldeVio.MsgType.ADT_INVALID, false, 1);
            aDT_Invalid.strReceivedExpData = "Tester sent ADT/1o data packet.";
            aDT_Invalid.strNotreceivedExpData = "Tester yet to send ADT/1o data packet, please adjust the coil!";
            qIStatusMsg.Add(aDT_Invalid);

            return new StatusMessage(qIStatusMsg, 1);
        }
    }
}
