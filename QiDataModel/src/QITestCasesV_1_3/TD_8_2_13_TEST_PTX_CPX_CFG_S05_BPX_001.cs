/*
 * Runs one transmitter test on the Tx pad and then judges whether the transmitter reached the
 * power transfer phase with at least two packets in that phase. ExecuteTestcase starts the tester
 * service and, only when the test is selected, starts the tester sequence and prompts for coil
 * placement and then removal. It then waits on the status messages built by AddStatusMsgs and
 * stores the captured messages as one QIvalidationhelper. ValidateTest must run after that:
 * outside manual mode it evaluates the first stored helper, and the two-argument overload adds its
 * subtest results to the shared TestResultObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using QiDataModel.QITestCases;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    #region TD_8_2_13_TEST_PTX_CPX_CFG_S05_BPX_001 :TEST_PTX_CPX_CFG_S05_BPX_001 specific code

    /// <summary>
    /// This validation handles repeated Control Error (CE)packet.
    /// </summary>
    class TD_8_2_13_TEST_PTX_CPX_CFG_S05_BPX_001 : iTestCase
    {
        /// <summary>
        /// Filled by the constructor from GetTesterCommCfgObject(false); every later tester call
        /// goes through ObjComm, so replacing it through the setter changes which object the test
        /// drives.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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

        /// <summary>
        /// ExecuteTestcase appends to this list on each selected run, but ValidateTest reads only
        /// index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;//List of callback validation.
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_2_13_TEST_PTX_CPX_CFG_S05_BPX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool _IsPass = false;
            // Start_Service and Stop_Service bracket the run even when the test is not selected,
            // so the service is stopped on both paths.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(13, CoilType.Tx_Pad, SectionID.Tx_section_8, false, true, null);

                ObjComm.Pol_UserInteractions(TestAction.Coil_Placement, CoilType.Tx_Pad, true);

                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Coil_Removal, CoilType.Tx_Pad, true);
                // Blocks on the single status element from AddStatusMsgs, using the two-minute
                // delay and the current firmware update count; whatever Getupdatedmsgs returns
                // afterwards is what gets validated.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Tx_Pad));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return _IsPass;
        }

        public bool ValidateTest()
        {
            bool _IsPass = false;

            // In manual mode nothing is evaluated and the result object is left as it was.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    _IsPass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase captured nothing or the test was not
                    // selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            return _IsPass;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _IsPass = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_13 : Verify Power Transfer Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_13 : Verify Second CE ", 2);

                //Step 5-7: If a second control error is required to enter the power transfer phase (e.g. PTxs that do not support BPP).  
                //Otherwise, these steps are not performed.  Verify that PTx remains in the power transfer phase until the test system 
                //creates an abrupt error condition that disables charge.


                QIPhaseControl PTxpower = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, expected_index: (int)PhaseIndex.FIRST_PHASE, expected_phaseNumber: 1);
                // A null phase means no power transfer phase matched FIRST_PHASE with phase number
                // 1; only subtest 1 is then recorded, as a complete fail, and subtest 2 is never
                // added.
                if (PTxpower != null)
                {
                    qITest1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest1);
                    // The packet count of the matched phase decides subtest 2; for example, 3
                    // packets pass it and 1 packet fails it.
                    if (PTxpower.qIMsgs.Count >= 2)
                    {
                        qITest2.UpdateTestResult(TestResult.PASS);
                        qITest2.UpdateTestDesc("BSUT entered into Power Transfer phase with more than one CE packet");
                        // Ties subtest 2 to the first packet's global index and to the span from
                        // that packet's start time to the last packet's stop time.
                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, PTxpower.qIMsgs.First().GlobalPktIndex, PTxpower.qIMsgs.First().dStartTime, PTxpower.qIMsgs.Last().dStopTime);
                        qITest.AddTest(qITest2);
                    }
                    else
                    {
                        qITest2.UpdateTestResult(TestResult.FAIL);
                        qITest2.UpdateTestDesc("BSUT unable to enter into Power Transfer phase with atleast two CE packet");
                        qITest.AddTest(qITest2);
                    }


                }
                else
                {
                    qITest1.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                    qITest1.UpdateTestDesc("BSUT unable to enter into power transfer phase,Verify the set up and rerun");
                    qITest.AddTest(qITest1);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and subtests added before the throw stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BOTH, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return _IsPass;
        }

        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> _smElements = new List<StatusMessageElement>();
            // The status waits on one element of MsgType.PT with sequence 1; its two strings are
            // shown when that message has been received or is still missing.
            StatusMessageElement _msgElement1 = new StatusMessageElement(MsgType.PT, false, 1);
            _msgElement1.strReceivedExpData = "Tester established communication with BSUT, Monitor for second CE packet.";
            _msgElement1.strNotreceivedExpData = "Tester yet to establish communication with BSUT, please adjust the coil!";
            _smElements.Add(_msgElement1);

            StatusMessage smsg = new StatusMessage(_smElements, 1);
            return smsg;
        }

    }
    #endregion
}
