/*
 * Runs and grades an EPP test that uses the no-spacer TPR MP3 coil, forced RPP mode and a
 * received-power setting of 15 plus an offset. The capture must show a power transfer phase
 * spanning more than 60 between its first and last message, holding RP4 packets that the base
 * station does not answer. ExecuteTestcase configures the tester, has the operator swap the coil,
 * waits for traffic and stores one capture. ValidateTest then passes the first capture to
 * ValidateSubtest, which adds two sub-results to the shared test-case result. ExecuteTestcase must
 * run before ValidateTest, and a device that is not EPP is passed without a run.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_RESPSUP_TC1 : iTestCase
    {
        #region iTest case Elements

        /// <summary>
        /// Test-case record that holds the result object both ExecuteTestcase and ValidateTest
        /// write to. It must be set before either is called, since neither checks it for null.
        /// </summary>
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
        /// Filled by ExecuteTestcase, one capture per run; only index 0 is graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set
            {
                _qivalidation = value;
            }
        }

        #endregion iTest case Elements

        #region Private Variables

        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion Private Variables

        /// <summary>
        /// The capture list starts empty rather than null, so ValidateTest can always read its
        /// Count.
        /// </summary>
        public TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_RESPSUP_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            _qivalidation = new List<QIvalidationhelper>();
        }

        #region ExecuteTestcase

        /// <summary>
        /// Returns false on every path. A selected EPP device gets a capture, a device that is not
        /// EPP gets PASS, and an unselected EPP device gets neither.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    #region oldtest case
                    ObjComm.Start_Service(testObj.TestId, null, false, 95);

                    // performing no spacer case from base station
                    CoilType COIL = CoilType.TPR_MP3_PWR_MP3_PRX_NoSpacer;

                    // Clear previous test case persistant memory
                    ObjComm.objTester.ClearPrevTestCase();

                    // Skip current test case if there is no Get_configuration message
                    ModuleHelper.IsSkip_testCase = false;

                    // Coil selection.
                    ObjComm.objTester.CoilSelection(COIL, true);

                    // Configure RefQ_FOD value Ref-Q Factor - 0.1W
                    ObjComm.objTester.ConfigureRefQ_Factor(false, 10);

                    // perform FOD with no load ramp
                    QIHelper.isFODWithNoLoadRamp = true;

                    // Force RPP mode 
                    ObjComm.objTester.ForceRPPMode(true);

                    //Start Test Case
                    ObjComm.StartTestCase(33, 5, COIL, true, false, false);

                    // remove coil
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_TEST_COIL, ModuleHelper.CoilTypeToRun, true, true); // remove coil

                    // replace coil
                    ObjComm.Pol_UserInteractions(TestAction.SET_TEST_COIL, COIL, true, true); // place coil

                    // Configure Received Power as 15W + Offset
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 15, true, 0);

                    //to allow bspmp phase and some power transfer phase
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The messages are collected after waitforvalidMsgs returns and while the
                    // service is still open; Stop_Service follows only after this.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_MP3_PWR_MP3_PRX_NoSpacer));

                    // Forced RPP mode stays on until the service is stopped. The static QIHelper
                    // and ModuleHelper flags set above keep their values after this method ends.
                    ObjComm.Stop_Service(testCase.TestId);

                    // Make rppmode as external device
                    ObjComm.objTester.ForceRPPMode(false);
                    #endregion oldtest case
                }
            }
            else
            {
                // This PASS survives ValidateTest, because its no-capture branch leaves a PASS as
                // it is.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");

            }
            return bRet;
        }

        #endregion ExecuteTestcase

        #region Validate test case
        /// <summary>
        /// Returns false on every path. Exceptions are only logged, including the one Last or First
        /// throws for a power transfer phase with no messages, and any sub-results already added
        /// stay in place.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITest = testCase.TestResultObject;
                    // NOT_RUN is only promoted to OPEN without grading; any other state grades the
                    // first capture.
                    if (qITest.TestResult == TestResult.NOT_RUN)
                    {
                        qITest.TestResult = TestResult.OPEN;
                    }
                    else
                    {
                        ValidateSubtest(qITest, qIvalidationhelpers[0]);
                    }
                }
                else
                {

                    // With no capture, anything other than PASS becomes FAIL.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc(
                            "Could not capture complete messages, verify setup and re-run");
                    }
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bRet;
        }
        #endregion

        #region Validate subtest
        /// <summary>
        /// Adds sub-result 1, and sub-result 2 only when a long enough power transfer phase is
        /// found.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;

            QITestResult QITestResult1 = new QITestResult("TD_5_4_3_5 : Verify Power Transfer Phase", 1);
            QITestResult QITestResult2 = new QITestResult("TD_5_4_3_5 : Verify Response of RP/4", 2);

            QIPhaseControl qIPowerTransfer = null;
            foreach (QIPhaseControl qIPhase in qIvalidationhelper.QIPhaseControl)
            {
                if (qIPhase.PhaseType == Phase_Type.Power_Transfer_Phase)
                {
                    // A phase qualifies when its last message starts more than 60 after its first;
                    // the failure text calls this one minute. Example: a first message at 12.0 and
                    // a last at 80.5 give 68.5, so the phase is chosen. A phase of 30.0 to 85.0
                    // gives 55.0 and is skipped. Only the first qualifying phase is used.
                    if (qIPhase.qIMsgs.Last().dStartTime - qIPhase.qIMsgs.First().dStartTime > 60)
                    {
                        qIPowerTransfer = qIPhase;
                        break;
                    }
                }
            }

            if (qIPowerTransfer != null)
            {
                QITestResult1.UpdateTestResult(TestResult.PASS);
                QITestResult1.UpdateTestDesc("BSUT entered into Power Transfer Phase");
                qITest.AddTest(QITestResult1);

                // Received-power messages of the chosen phase. Those decoding to 4 are the RP4
                // packets that must get no BSP response.
                List<QIMsg> qIMsgs = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPowerTransfer.qIMsgs, MsgType.ReceivedPower);

                List<QIMsg> qIMsgsRP4 = new List<QIMsg>();
                foreach (var qIMsg in qIMsgs)
                {
                    var qIMsgElemRP = m_ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RP_MSG_ELEM);
                    // A missing RP element is not counted. On the first RP4 packet that has a BSP
                    // response, sub-result 2 is timed to that response, added as FAIL, and the
                    // loop stops.
                    if (qIMsgElemRP != null ? (qIMsgElemRP.DecodedVal == 4) : false)
                    {
                        qIMsgsRP4.Add(qIMsg);


                        //Check whether a response was sent
                        var qIMsgRP = m_ObjComm.objhelper.GetQImessageResponse(qIPowerTransfer.qIMsgs, qIMsg, MsgDecodedEnum.BSP_PKT);
                        if (qIMsgRP != null)
                        {

                            ModuleHelper.Map_TestResult_Index_Timing(QITestResult2, qIMsgRP.GlobalPktIndex, qIMsgRP.dStartTime, qIMsgRP.dStopTime);
                            QITestResult2.UpdateTestResult(TestResult.FAIL);
                            QITestResult2.UpdateTestDesc("BSUT sent response for RP4 data packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime));
                            qITest.AddTest(QITestResult2);
                            break;
                        }
                    }
                }

                // Prevents a second add of sub-result 2. A PASS is added only if RP4 packets were
                // found and no FAIL was already recorded, and an empty RP4 list is a FAIL of the
                // tester itself.
                if (qIMsgsRP4?.Count > 0)
                {
                    if (QITestResult2.TestResult != TestResult.FAIL)
                    {
                        QITestResult2.UpdateTestResult(TestResult.PASS);
                        QITestResult2.UpdateTestDesc("BSUT didnot sent any response for RP4 data packets.");
                        qITest.AddTest(QITestResult2);
                    }
                }
                else
                {
                    QITestResult2.UpdateTestResult(TestResult.FAIL);
                    QITestResult2.UpdateTestDesc("Tester failed to send RP4 data packets");
                    qITest.AddTest(QITestResult2);
                }

            }
            else
            {
                // Reached when no power transfer phase qualifies, including when the capture has
                // none at all. In that case sub-result 2 is never added.
                QITestResult1.UpdateTestResult(TestResult.FAIL);
                QITestResult1.UpdateTestDesc("BSUT failed to stay in Power Transfer Phase for atleast 1 min.");
                qITest.AddTest(QITestResult1);
            }

            return bRet;
        }
        #endregion
        #region StatusMessage

        /// <summary>
        /// Builds the two progress checks passed to waitforvalidMsgs: a digital ping with a BSP
        /// packet, then a received-power packet. Each check holds text for the received and the
        /// not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> qiMessageElements = new List<StatusMessageElement>();

            StatusMessageElement firstPck = new StatusMessageElement(MsgType.MSG_DIG_PING, false, 1, MsgDecodedEnum.BSP_PKT);
            firstPck.strReceivedExpData = "Tester established Communication with BSUT.";
            firstPck.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            qiMessageElements.Add(firstPck);

            StatusMessageElement SEcondPck = new StatusMessageElement(MsgType.ReceivedPower, false, 2);
            SEcondPck.strReceivedExpData = "Tester sent RP packet.";
            SEcondPck.strNotreceivedExpData = "Tester yet to send RP packet, please adjust the coil";
            qiMessageElements.Add(SEcondPck);

            StatusMessage QIStatMsg = new StatusMessage(qiMessageElements, 2);

            return QIStatMsg;
        }
        #endregion
    }
}
