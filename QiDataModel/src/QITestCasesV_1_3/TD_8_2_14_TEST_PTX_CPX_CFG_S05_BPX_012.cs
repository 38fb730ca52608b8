/*
 * Runs and checks one Qi compliance test case. ExecuteTestcase starts the tester service, starts
 * case 14 in the power transfer phase, sends one short coil power decrease request, waits for the
 * status messages from AddStatusMsgs, and stores the captured messages as one QIvalidationhelper.
 * ValidateTest then reads the first stored helper and records three sub-results on the case's
 * QITestResult: whether a PTx phase was seen, whether it holds a second RP8 packet, and how the
 * configuration packet from the ping phase verifies. ExecuteTestcase must run before ValidateTest,
 * because the helper list starts empty and validation marks the case REVISE when nothing was
 * captured.
 */
using System;
using System.Collections.Generic;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_14_TEST_PTX_CPX_CFG_S05_BPX_012 : iTestCase
    {
        #region Property
        /// <summary>
        /// Obtained in the constructor from GetTesterCommCfgObject(false); every tester command and
        /// message helper in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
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
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }
        /// <summary>
        /// Set by the caller through testCase; ExecuteTestcase and ValidateTest dereference it
        /// directly, so it must be assigned before either is called.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one entry per run, and ValidateTest reads only the entry at index
        /// 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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
        #region ctor
        public TD_8_2_14_TEST_PTX_CPX_CFG_S05_BPX_012()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region Exposed Method
        public bool ExecuteTestcase()
        {
            bool _return = false;
            // The service is started and stopped around the whole method, even when the case is
            // not selected; only the test steps depend on m_IsSelected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(14, CoilType.Power, SectionID.Power_Transfer_Phase, false, true, null);
                // Decrease is held for 500 by WaitFor and then cleared with NA, so the decrease is
                // a single short request rather than a lasting state.
                ObjComm.Pol_UserInteractions(TestAction.Decrease, CoilType.Power);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.NA, CoilType.Power);
                // Waits for the elements from AddStatusMsgs or until the two-minute delay runs
                // out; whatever was captured is stored next, even if incomplete, and ValidateTest
                // decides how to grade it.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Power));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return _return;
        }
        public bool ValidateTest()
        {
            bool _return = false;
            // In manual mode no result is written here, and the method returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    _return = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.REVISE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return _return;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _return = false;
            try
            {
                // test3 carries id 2 and test2 carries id 3; when every branch is reached, the
                // results are added to qITest in id order: test1, test3, test2.
                QITestResult test1 = new QITestResult("TD_8_2_14 : Verify Power Transfer Phase", 1);
                QITestResult test3 = new QITestResult("TD_8_2_14 : Verify Second RP8 ", 2);
                QITestResult test2 = new QITestResult("TD_8_2_14 : Verify Configuration packet with neg bit set to 1", 3);
                // Looks for the PTx phase starting at index 0; if none is found, only test1 is
                // recorded, and it is marked REVISE.
                QIPhaseControl PTxphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PTx, 0);
                if (PTxphase != null)
                {
                    test1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(test1);
                    // Keeps RP8 packets in arrival order, so rp8list[1] is the second one. With
                    // three RP8 packets the middle one's index and timing are mapped; with only
                    // one, test3 fails.
                    List<QIMsg> rp8list = new List<QIMsg>();
                    foreach (QIMsg qimsg in PTxphase.qIMsgs)
                    {
                        if (qimsg.msgType == MsgType.RegulationProtection_8_bytes)
                            rp8list.Add(qimsg);
                    }
                    if (rp8list.Count >= 2)
                    {
                        test3.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(test3, rp8list[1].GlobalPktIndex, rp8list[1].dStartTime, rp8list[1].dStopTime);
                        qITest.AddTest(test3);
                    }
                    else
                    {
                        test3.UpdateTestResult(TestResult.FAIL);
                        test3.UpdateTestDesc("Tester unable to send second RP8 packet");
                        qITest.AddTest(test3);
                    }
                    // The configuration packet is taken from the Ping_Opportunity phase that
                    // GetPreviousQIPhase returns for the PTx phase index, not from the PTx phase
                    // itself.
                    QIPhaseControl CFGPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Opportunity, PTxphase.index);
                    QIMsg qiCFGMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase, MsgType.Configuration);
                    if (qiCFGMsg != null)
                    {
                        ObjComm.objhelper.VerifyConfigurationPacket(test2, qiCFGMsg, -1, -1, 1);
                        qITest.AddTest(test2);
                    }
                    else
                    {
                        test2.UpdateTestResult(TestResult.REVISE);
                        test2.UpdateTestDesc("Tester unable to send configuration packet ,Verify the set and rerun");
                        qITest.AddTest(test2);
                    }
                }
                else
                {
                    test1.UpdateTestResult(TestResult.REVISE);
                    test1.UpdateTestDesc("Tester unable to send CE packets, Verify the setup and rerun.");
                    qITest.AddTest(test1);
                }


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Error_highlevel, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return _return;
        }
        /// <summary>
        /// Lists the two packets that waitforvalidMsgs waits for, in order: signal strength first,
        /// then an RP8 packet, each with the text shown when it is or is not received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> elements = new List<StatusMessageElement>();
            StatusMessageElement elm1 = new StatusMessageElement(MsgType.SignalStrength, false, 1);
            elm1.strReceivedExpData = "Tester established communication with BSUT.";
            elm1.strNotreceivedExpData = "Tester yet to establish communication with BSUT, please adjust the coil!";
            elements.Add(elm1);
            StatusMessageElement elm2 = new StatusMessageElement(MsgType.RegulationProtection_8_bytes, false, 2);
            elm2.strReceivedExpData = "Tester sent RP8 packet, Monitor for second RP8 packet.";
            elm2.strNotreceivedExpData = "Tester yet to send RP8 packet, please adjust the coil!";
            elements.Add(elm2);
            return new StatusMessage(elements, 2);
        }
        #endregion
    }
}
