/*
 * Runs one test case and checks the captured traffic for a power-transfer sub-phase holding at
 * least five RP8 packets. ExecuteTestcase opens the service and has the operator place MPP1 coils
 * on cradle and BSUT. It then waits up to three minutes for the status messages from AddStatusMsgs
 * and appends the capture to the helper list. ValidateTest judges only the first entry of that
 * list, adding a phase check and an RP8 count check as children of the test result object.
 * ExecuteTestcase must run first; otherwise the case is marked FAIL.
 */
#define Schema_AbstractTestCaseWrapper_V_1_3
using System;
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;


//Test Case Description: :TD_8_4_14_TEST_PTX_CPX_POW_S11_RP8_001 : Power Transfer Phase, POW subphase



namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_14_TEST_PTX_CPX_POW_S11_RP8_001 : iTestCase
    {
        #region Variable_Definition

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Constructors
        #endregion
        #region Property_Implementation   
        public TestCaseDetails testCase
        { get { return testObj; } set { testObj = value; } }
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


        /// <summary>
        /// Starts the capture list empty so ValidateTest can test Count directly; each
        /// ExecuteTestcase run appends one entry.
        /// </summary>
        public TD_8_4_14_TEST_PTX_CPX_POW_S11_RP8_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>(); // Creating instance

        }

        #region Executing_Testcase

        public bool ExecuteTestcase()
        {
            bool boolReturnVal = false;

            // Paired with Stop_Service below, which runs whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId, null, false);

            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // 24th Aug 2021 : v_1.3 comp changes
                ObjComm.StartTestCase_V_1_3(51, CoilType.MPP1, SetPotentialPowerVal: false);
                // User action is to place appropriate coil on Cradle.
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilOnCradle, CoilType.MPP1);

                // Give 500ms time so Cradle detects coil and sets the Flag, then send Request
                ObjComm.WaitFor(500);

                //YATG always starts with MPP1 coil!
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilOnBsut, CoilType.MPP1, true);

                // The wait's outcome is not checked, so whatever Getupdatedmsgs returns is stored,
                // complete or not.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MPP1));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);

            return boolReturnVal;

        }
        /// <summary>
        /// Skipped in manual mode. Otherwise it validates only the first capture and re-applies the
        /// resulting verdict; with no capture the case is marked FAIL.
        /// </summary>
        public bool ValidateTest()
        {
            bool boolReturnVal = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    boolReturnVal = this.ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return boolReturnVal;
        }

        /// <summary>
        /// Any exception is logged with the test id and swallowed; children already added to qITest
        /// remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool boolReturnVal = false;
            try
            {
                QITestResult qITest_2 = new QITestResult("TD_8_4_14 : Verify Power Transfer Phase", 1);
                QITestResult qITest_8 = new QITestResult("TD_8_4_14 : Verify RP8 packet", 2);
                // When no matching sub-phase is found, the phase check is INCONCLUSIVE and no RP8
                // check is added.
                QIPhaseControl QIPhase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                                   Phase_Type.POW_Subphase, 0, 35, MsgType.RPState);
                if (QIPhase2 != null)
                {
                    qITest_2.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest_2);
                    List<QIMsg> qIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QIPhase2.qIMsgs, MsgType.RECEIVED_POWER_PKT_8BIT);
                    // Counts every 8-bit received power packet in the phase: five or more pass,
                    // while four or fewer, zero included, give INCONCLUSIVE.
                    if (qIMsgs.Count > 4)
                        qITest_8.UpdateTestResult(TestResult.PASS);
                    else
                        qITest_8.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qITest_8.UpdateTestDesc("tester sent " + qIMsgs.Count.ToString() + " RP8 packets");
                    // Timing is mapped only when a packet exists, since qIMsgs[0] would throw on
                    // an empty list.
                    if (qIMsgs.Count > 0)
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_8, qIMsgs[0].GlobalPktIndex, qIMsgs[0].dStartTime, qIMsgs[0].dStopTime);
                    qITest.AddTest(qITest_8);
                }
                else
                {
                    qITest_2.UpdateTestDesc("BSUT could not withstand in Power Transfer phase with five RP8 data packets..");
                    qITest_2.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qITest.AddTest(qITest_2);
                }
            }
            catch (Exception exp)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString()
                    + "--> ValidateTest()" + exp?.ToString());
            }
            return boolReturnVal;
        }

        /// <summary>
        /// Lists the messages waitforvalidMsgs watches for, a PowerControlHoldOff message and then
        /// an RP8 packet, both decoded as PowerClassSupport, each with operator texts for seen and
        /// not yet seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1,
                MsgDecodedEnum.PowerClassSupport);
            statusMessageElement1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement1);

            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.RECEIVED_POWER_PKT_8BIT, false, 2,
                MsgDecodedEnum.PowerClassSupport);
            statusMessageElement2.strReceivedExpData = "Tester sent RP8 data packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send RP8 data packet, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement2);

            return new StatusMessage(statusMessageElements);
        }
        #endregion
    }
}
