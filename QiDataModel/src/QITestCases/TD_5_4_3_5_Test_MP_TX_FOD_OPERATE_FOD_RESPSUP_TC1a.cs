/*
 * Runs and grades an EPP test that uses the TPR MP3 coil with the 14mm spacer and forced RPP mode.
 * Received-power offsets are picked from the potential power, and guaranteed power is negotiated
 * from it. ExecuteTestcase prompts the operator, swaps the coil, applies those settings, waits for
 * traffic and stores one capture. ValidateTest passes the first capture to ValidateSubtest, which
 * checks for a power transfer phase spanning more than 60 and for unanswered RP4 packets. It also
 * checks that the negotiation phase before that power transfer phase negotiated guaranteed power
 * to the potential power. ExecuteTestcase must run before ValidateTest.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_RESPSUP_TC1a : iTestCase
    {
        #region iTest case Elements

        /// <summary>
        /// Holds the result object every method here writes to. It must be assigned before
        /// ExecuteTestcase or ValidateTest runs.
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
        /// Each run of ExecuteTestcase appends one capture; ValidateTest reads only the first.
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

        int iFWmsgCount = 0;
        List<double> itempvalues = new List<double>();

        /// <summary>
        /// An empty capture list is created here so ValidateTest can test its Count even without a
        /// run.
        /// </summary>
        public TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_RESPSUP_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            _qivalidation = new List<QIvalidationhelper>();
        }

        #region ExecuteTestcase

        /// <summary>
        /// Returns false on every path. The result lives in testCase.TestResultObject, and the
        /// capture lives in the list.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    #region oldtest case

                    // Opens the session that Stop_Service closes once the capture is stored; every
                    // tester setting below is applied inside it.
                    ObjComm.Start_Service(testObj.TestId, null, false, 95);

                    CoilType COIL = CoilType.TPR_MP3_PWR_MP3_PRX_14mm_Spacer;

                    // Skip current test case if there is no Get_configuration message
                    ModuleHelper.IsSkip_testCase = false;

                    // Clear previous test case persistant memory
                    ObjComm.objTester.ClearPrevTestCase();

                    // Coil selection.
                    ObjComm.objTester.CoilSelection(COIL, true);

                    // Configure RefQ_FOD value Ref-Q Factor - 0.1W
                    ObjComm.objTester.ConfigureRefQ_Factor(false, 10);

                    // perform FOD with no load ramp
                    QIHelper.isFODWithNoLoadRamp = true;

                    // Force RPP mode 
                    ObjComm.objTester.ForceRPPMode(true);

                    //Start Test Case
                    ObjComm.StartTestCase(33, 6, COIL, true, false, false);

                    // The operator must confirm with OK before the coil removal step runs.
                    ObjComm.ShowMessage_Place_and_remove("Place TPR#MP3 Coil along with 1.5mm spacer without FOD on the base Station and click Ok.", ModuleHelper.AppName,
                MessageBoxButtons.OK);

                    // remove coil
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_TEST_COIL, ModuleHelper.CoilTypeToRun, false, true); // remove coil

                    // A pause of 500 between the removal and the placement of the coil.
                    ObjComm.WaitFor(500);

                    // replace coil
                    ObjComm.Pol_UserInteractions(TestAction.SET_TEST_COIL, COIL, true, true); // place coil

                    // Offsets depend on ModuleHelper.PotentialPowerValue: above 10, each of the
                    // three ranges gets -45, and otherwise -30. Example: 15 selects -45, and
                    // exactly 10 selects -30. The second list sets 0 for all three ranges.
                    if (ModuleHelper.PotentialPowerValue > 10)
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { -45, -45, -45 }, new List<double> { 0, 0, 0 });
                    else
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { -30, -30, -30 }, new List<double> { 0, 0, 0 });

                    // Guaranteed-power negotiation is switched on before the wait, so the capture
                    // taken next covers it. Sub-result 3 checks it later.
                    ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);

                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The capture is tagged with the 14mm-spacer coil held in COIL, not with a
                    // fixed coil value.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, COIL));

                    // The service is stopped only after the capture is stored, and RPP mode is
                    // released after that.
                    ObjComm.Stop_Service(testCase.TestId);

                    // Make rppmode as external device
                    ObjComm.objTester.ForceRPPMode(false);

                    #endregion oldtest case
                }
            }
            else
            {
                // Devices that are not EPP are marked PASS and get no capture, and ValidateTest
                // keeps that PASS.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");

            }
            return bRet;
        }

        #endregion ExecuteTestcase

        #region Validate test case
        /// <summary>
        /// Returns false on every path. Exceptions, such as Last or First on a power transfer phase
        /// without messages, are logged and go no further.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITest = testCase.TestResultObject;
                    // A result at NOT_RUN only moves to OPEN; anything else grades the first
                    // capture.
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

                    // With no capture, every result except PASS becomes FAIL.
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
        /// Sub-results 2 and 3 are graded only when a qualifying power transfer phase exists.
        /// Otherwise only a failing sub-result 1 is added.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;

            QITestResult QITestResult1 = new QITestResult("TD_5_4_3_5 : Verify Power Transfer Phase", 1);
            QITestResult QITestResult2 = new QITestResult("TD_5_4_3_5 : Verify Response of RP/4", 2);
            QITestResult QITestResult3 = new QITestResult("TD_5_4_3_5 : Verify Guaranteed Power is negotiated to potential power", 3);

            QIPhaseControl qIPowerTransfer = null;
            foreach (QIPhaseControl qIPhase in qIvalidationhelper.QIPhaseControl)
            {
                if (qIPhase.PhaseType == Phase_Type.Power_Transfer_Phase)
                {
                    // Picks the first power transfer phase whose last message starts more than 60
                    // after its first. Example: messages from 5.0 to 70.0 give 65.0, so the phase
                    // qualifies.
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

                List<QIMsg> qIMsgs = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPowerTransfer.qIMsgs, MsgType.ReceivedPower);

                List<QIMsg> qIMsgsRP4 = new List<QIMsg>();
                foreach (var qIMsg in qIMsgs)
                {
                    var qIMsgElemRP = m_ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RP_MSG_ELEM);
                    // Packets whose RP element is missing are skipped. The first RP4 packet with a
                    // BSP response sets sub-result 2 to FAIL, timed to that response, and ends the
                    // loop.
                    if (qIMsgElemRP != null ? (qIMsgElemRP.DecodedVal == 4) : false)
                    {
                        qIMsgsRP4.Add(qIMsg);


                        //Check whether a response was sent
                        var qIMsgRP = m_ObjComm.objhelper.GetQImessageResponse(qIPowerTransfer.qIMsgs, qIMsg, MsgDecodedEnum.BSP_PKT);
                        if (qIMsgRP != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(QITestResult2, qIMsgRP.GlobalPktIndex, qIMsgRP.dStartTime, qIMsgRP.dStopTime);
                            QITestResult2.UpdateTestResult(TestResult.FAIL);
                            QITestResult2.UpdateTestDesc("BUST sent resonce for RP4 data packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime));
                            qITest.AddTest(QITestResult2);
                            break;
                        }
                    }
                }

                // Sub-result 2 is added exactly once on this path. FAIL is added in the loop, PASS
                // here when RP4 packets exist without a response, and FAIL when no RP4 packet was
                // sent.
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

                ///GP is same as that of the RX_Default_Power in NegDCfromPotentialpower Phase
                QIPhaseControl qiphasecontrol = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.DCfromPingphase, qIPowerTransfer.index);
                // The DCfromPingphase phase is taken from before the chosen power transfer phase's
                // index. If there is none, sub-result 3 fails as a setup problem.
                if (qiphasecontrol != null)
                {
                    // The helper sets the result and text of sub-result 3 from that phase; it is
                    // added here whatever the helper decided.
                    m_ObjComm.objhelper.ValidateGuarenteedPowerNegotiatedtoPotentialPower(QITestResult3, qiphasecontrol);
                    qITest.AddTest(QITestResult3);
                }
                else
                {
                    QITestResult3.UpdateTestResult(TestResult.FAIL);
                    QITestResult3.UpdateTestDesc("BSUT failed to enter into Negotiataion phase, verify the setup and rerun.");
                    qITest.AddTest(QITestResult3);
                }
            }
            else
            {
                // Without a qualifying phase, neither the RP4 check nor the guaranteed-power check
                // is added.
                QITestResult1.UpdateTestResult(TestResult.FAIL);
                QITestResult1.UpdateTestDesc("BSUT failed to stay in Power Transfer Phase for atleast 1 min.");
                qITest.AddTest(QITestResult1);
            }

            return bRet;
        }
        #endregion
        #region StatusMessage

        /// <summary>
        /// Builds the two progress checks given to waitforvalidMsgs: a digital ping with a BSP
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
