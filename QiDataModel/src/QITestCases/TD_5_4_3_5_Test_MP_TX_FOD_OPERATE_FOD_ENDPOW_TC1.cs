/*
 * Runs and grades an EPP test that uses the no-spacer TPR MP3 coil with RPP mode forced. The
 * capture must show received-power packets with value 4 that the base station leaves unanswered,
 * and an end-power-transfer packet followed by a new digital ping. ExecuteTestcase configures the
 * tester, has the operator swap the coil, waits for traffic and stores the captured messages as
 * one QIvalidationhelper. ValidateTest later passes the first stored capture to ValidateSubtest,
 * which adds four sub-results to the test case's result object. ExecuteTestcase must run first,
 * and a device that is not EPP is passed without a run.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_ENDPOW_TC1 : iTestCase
    {
        #region iTest case Elements

        /// <summary>
        /// Test-case record whose TestResultObject receives every result written in this class.
        /// ExecuteTestcase and ValidateTest use it without a null check, so it must be assigned
        /// before either runs.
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
        /// Captures appended by ExecuteTestcase, one per run. ValidateTest grades only the element
        /// at index 0, so a second run on the same instance adds a capture that is never read.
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
        int iFWmsgCount = 0;
        List<double> itempvalues = new List<double>();
        #endregion Private Variables

        /// <summary>
        /// Fetches the tester communication object and starts with an empty capture list, so
        /// ValidateTest's Count test works even when ExecuteTestcase took no capture.
        /// </summary>
        public TD_5_4_3_5_Test_MP_TX_FOD_OPERATE_FOD_ENDPOW_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            _qivalidation = new List<QIvalidationhelper>();
        }

        #region ExecuteTestcase

        /// <summary>
        /// Returns false on every path; the outcome is carried by the test-case result and the
        /// capture list. A selected EPP device gets a capture. An unselected EPP device gets
        /// neither a capture nor a result here, and ValidateTest then turns that into FAIL unless
        /// the result is already PASS.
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
                    ObjComm.StartTestCase(33, 7, COIL, true, false, false);

                    // remove coil
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_TEST_COIL, ModuleHelper.CoilTypeToRun, true, true); // remove coil

                    // replace coil
                    ObjComm.Pol_UserInteractions(TestAction.SET_TEST_COIL, COIL, true, true); // place coil

                    // Configure Received Power as 15W + Offset
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 15, true, 0);

                    //to allow bspmp phase and some power transfer phase
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The capture is taken after waitforvalidMsgs returns and before Stop_Service
                    // ends the session. It is tagged with no compliance subtest and with the same
                    // no-spacer coil chosen above.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_MP3_PWR_MP3_PRX_NoSpacer));

                    // RPP mode is released only after the service stops, so the forced mode holds
                    // for the whole capture. The static flags QIHelper.isFODWithNoLoadRamp and
                    // ModuleHelper.IsSkip_testCase set above are not reset here.
                    ObjComm.Stop_Service(testCase.TestId);

                    // Make rppmode as external device
                    ObjComm.objTester.ForceRPPMode(false);
                    #endregion oldtest case
                }
            }
            else
            {
                // A device that is not EPP is marked PASS with a note and gets no capture.
                // ValidateTest's empty-list branch keeps a PASS, so this result stands.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");

            }
            return bRet;
        }

        #endregion ExecuteTestcase

        #region Validate test case
        /// <summary>
        /// Grades whatever ExecuteTestcase captured and returns false on every path. Any exception,
        /// including one thrown inside ValidateSubtest, is written to the debug log and goes no
        /// further; sub-results already added before the throw stay on the result object.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITest = testCase.TestResultObject;
                    // A result still at NOT_RUN is only moved to OPEN and no sub-tests are graded.
                    // Any other state grades the first capture.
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

                    // With no capture, a PASS (as set for devices that are not EPP) is kept and
                    // anything else becomes FAIL with a setup hint.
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
        /// Builds four numbered sub-results and adds each to qITest as soon as it is decided.
        /// Sub-results 2 to 4 are graded only when a matching power transfer phase is found;
        /// otherwise only sub-result 1 is added, as FAIL.
        /// </summary>
        public bool ValidateSubtest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;

            QITestResult QITestResult1 = new QITestResult("TD_5_4_3_5 : Verify Power Transfer Phase", 1);
            QITestResult QITestResult2 = new QITestResult("TD_5_4_3_5 : Verify Response of RP/4", 2);
            QITestResult QITestResult3 = new QITestResult("TD_5_4_3_5 : Verify EPT data packet", 3);
            QITestResult QITestResult4 = new QITestResult("TD_5_4_3_5 : Verify Digital Ping after sending EPT data packet", 4);

            // Only power transfer phases are searched. An empty list skips the loop and leads to
            // the FAIL branch at the end of the method.
            List<QIPhaseControl> qIPowerTransfer = qIvalidationhelper.QIPhaseControl.FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase);
            QIPhaseControl qIPowerTransfercase1 = null;
            if (qIPowerTransfer.Count > 0)
            {
                foreach (QIPhaseControl qIPhasePT in qIPowerTransfer)
                {
                    // The helper takes the whole phase list, not the loop variable, and looks for
                    // a power transfer phase holding an end-power-transfer message whose end-power
                    // element decodes to 11. That is the same value later checked as 0x0B. A
                    // non-null result ends the loop.
                    qIPowerTransfercase1 = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIPowerTransfer, Phase_Type.Power_Transfer_Phase, MsgType.EndPowerTransfer, 11, MsgDecodedEnum.ENDPWR_EP_MSG_ELEM, false);

                    if (qIPowerTransfercase1 != null)
                    {
                        break;
                    }
                }
            }

            if (qIPowerTransfercase1 != null)
            {
                QITestResult1.UpdateTestResult(TestResult.PASS);
                QITestResult1.UpdateTestDesc("BSUT entered into Power Transfer Phase");
                qITest.AddTest(QITestResult1);

                // Collects the received-power messages of the chosen phase. Those whose decoded
                // power element equals 4 are the RP4 packets, and any BSP reply to them fails
                // sub-result 2.
                List<QIMsg> qIMsgs = m_ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPowerTransfercase1.qIMsgs, MsgType.ReceivedPower);


                List<QIMsg> qIMsgsRP4 = new List<QIMsg>();
                foreach (var qIMsg in qIMsgs)
                {
                    var qIMsgElemRP = m_ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.RP_MSG_ELEM);
                    // A missing RP element counts as not RP4. Example: packets decoding to 4, 2
                    // and 4 give two RP4 entries. If the first already has a BSP response,
                    // sub-result 2 is added as FAIL and the loop stops there.
                    if (qIMsgElemRP != null ? (qIMsgElemRP.DecodedVal == 4) : false)
                    {
                        qIMsgsRP4.Add(qIMsg);


                        //Check whether a response was sent
                        var qIMsgRP = m_ObjComm.objhelper.GetQImessageResponse(qIPowerTransfercase1.qIMsgs, qIMsg, MsgDecodedEnum.BSP_PKT);
                        if (qIMsgRP != null)
                        {
                            QITestResult2.UpdateTestResult(TestResult.FAIL);
                            QITestResult2.UpdateTestDesc("BUST sent response for RP4 data packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units._time));
                            ModuleHelper.Map_TestResult_Index_Timing(QITestResult2, qIMsgRP.GlobalPktIndex, qIMsgRP.dStartTime, qIMsgRP.dStopTime);
                            qITest.AddTest(QITestResult2);
                            break;
                        }
                    }
                }

                // Sub-result 2 is added at most once. The loop adds it on FAIL; this branch adds a
                // PASS only when RP4 packets exist and none got a response. An empty RP4 list
                // means the tester never sent one.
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


                // Only the first end-power-transfer message in the phase is used, both here and in
                // the digital-ping timing of sub-result 4.
                QIMsg qIMsgEPT = qIPowerTransfercase1.qIMsgs.Find(x => x.msgType == MsgType.EndPowerTransfer);
                if (qIMsgEPT != null)
                {
                    var qIMsgEPTElemprev = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIPowerTransfercase1, MsgType.MSG_DIG_PING, 1);
                    ModuleHelper.Map_TestResult_Index_Timing(QITestResult3, qIMsgEPT.GlobalPktIndex, qIMsgEPT.dStartTime, qIMsgEPTElemprev.dStartTime);
                    // Time from the phase's digital-ping packet, as returned by the helper, to the
                    // EPT; more than 60 gives PASS. Example: a ping at 20.0 and an EPT at 95.0
                    // give 75.0, which is PASS. An EPT at 70.0 gives 50.0, which is FAIL. The
                    // payload check below updates the same sub-result again before it is added.
                    double timediff = qIMsgEPT.dStartTime - qIMsgEPTElemprev.dStartTime;
                    if (timediff > 60)
                        QITestResult3.UpdateTestResult(TestResult.PASS);
                    else
                        QITestResult3.UpdateTestResult(TestResult.FAIL);
                    QITestResult3.UpdateTestDesc("Tester sent EPT packet at " + ModuleHelper.FormatTime(timediff) + " after entering into Power Transfer phase.");
                    QITestResult3.UpdateTestDesc("Tester sent EPT packet at " + ModuleHelper.FormatTime(qIMsgEPT.dStartTime));

                    //verify packet payload has 0x0B
                    QIMsgElement qIMsgElem = m_ObjComm.objhelper.GetQIdecodedElement(qIMsgEPT.iMsgElements, MsgDecodedEnum.ENDPWR_EP_MSG_ELEM);
                    // A missing end-power element is treated like a wrong value and gives FAIL.
                    if (qIMsgElem != null ? qIMsgElem.DecodedVal == 0x0B : false)
                    {
                        QITestResult3.UpdateTestResult(TestResult.PASS);
                        QITestResult3.UpdateTestDesc("Tester sent EPT packet with 0x0B.");
                        qITest.AddTest(QITestResult3);
                    }
                    else
                    {
                        QITestResult3.UpdateTestResult(TestResult.FAIL);
                        QITestResult3.UpdateTestDesc("Tester failed to send EPT packet with 0x0B.");
                        qITest.AddTest(QITestResult3);
                    }

                }
                else
                {
                    QITestResult3.UpdateTestResult(TestResult.FAIL);
                    QITestResult3.UpdateTestDesc("Tester failed to send EPT data packets");
                    qITest.AddTest(QITestResult3);
                }

                //verifying Digital Ping
                QIPhaseControl qIDigPing = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.BSP_MP, qIPowerTransfercase1.index, 0, MsgType.MSG_DID_PING_AFTER_ENDPWR);

                if (qIDigPing != null)
                {
                    var qIMsgBSP = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIDigPing, MsgType.MSG_BSP, 1);
                    // Reply delay from the EPT start to the BSP packet start. Below 0.5 is PASS,
                    // and 0.5 or more is only WARN. Example: an EPT at 100.2 and a BSP at 100.5
                    // give 0.3, which is PASS. A BSP at 101.0 gives 0.8, which is WARN.
                    double timediff = qIMsgBSP.dStartTime - qIMsgEPT.dStartTime;
                    if (timediff < 0.5)
                    {
                        QITestResult4.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        QITestResult4.UpdateTestResult(TestResult.WARN);
                    }

                    ModuleHelper.Map_TestResult_Index_Timing(QITestResult4, qIMsgBSP.GlobalPktIndex, qIMsgBSP.dStartTime, qIMsgEPT.dStartTime);
                    QITestResult4.UpdateTestDesc("BSUT took " + ModuleHelper.FormatTime(timediff) + " for responding to digital ping");
                    qITest.AddTest(QITestResult4);
                }
                else
                {
                    QITestResult4.UpdateTestResult(TestResult.FAIL);
                    QITestResult4.UpdateTestDesc("BSUT failed to respond for Digital pings");
                    qITest.AddTest(QITestResult4);
                }

            }
            else
            {
                QITestResult1.UpdateTestResult(TestResult.FAIL);
                QITestResult1.UpdateTestDesc("Tester unable to send EPT data packet.");
                qITest.AddTest(QITestResult1);
            }

            return bRet;
        }

        #endregion
        #region StatusMessage

        /// <summary>
        /// Builds the two progress checks handed to waitforvalidMsgs: a digital ping carrying a BSP
        /// packet, then an end-power-transfer message. Each check holds text for the received and
        /// the not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> qiMessageElements = new List<StatusMessageElement>();

            StatusMessageElement firstPck = new StatusMessageElement(MsgType.MSG_DIG_PING, false, 1, MsgDecodedEnum.BSP_PKT);
            firstPck.strReceivedExpData = "Tester established Communication with BSUT.";
            firstPck.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            qiMessageElements.Add(firstPck);

            StatusMessageElement SEcondPck = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2);
            SEcondPck.strReceivedExpData = "Tester sent RP packet.";
            SEcondPck.strNotreceivedExpData = "Tester yet to send RP packet, please adjust the coil";
            qiMessageElements.Add(SEcondPck);

            StatusMessage QIStatMsg = new StatusMessage(qiMessageElements, 2);

            return QIStatMsg;
        }
        #endregion
    }
}
