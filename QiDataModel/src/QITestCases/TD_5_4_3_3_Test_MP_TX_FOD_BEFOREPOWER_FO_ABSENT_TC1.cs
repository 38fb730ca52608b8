/*
 * Runs and judges one FOD test for EPP base stations using the TPR_7 coil. ExecuteTestcase
 * configures the tester through the shared QI_TesterCommCfg and prompts the operator to remove and
 * then place the coil. It then captures the message log and stores it as a QIvalidationhelper in
 * qIvalidationhelpers. ValidateTest must run afterwards: it reads the first stored helper and
 * hands it to ValidateSubtest1. That method walks from the power transfer phase back to the
 * preceding negotiation phase, then checks the base station's response to the tester's FOD status
 * packet. Outcomes are written to testCase.TestResultObject as numbered subtests, not returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using TelroTra;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QiDataModel.QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Takes the shared tester communication object and starts with an empty capture list, so
        /// ValidateTest sees zero helpers until ExecuteTestcase captures a log.
        /// </summary>
        public TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// For a non-EPP profile no capture is taken, so the PASS written below is left untouched
        /// by ValidateTest, whose empty-list branch only overwrites results other than PASS. A
        /// selected EPP run adds exactly one helper; an unselected one only starts and stops the
        /// service.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;

            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                ObjComm.Start_Service(testCase.TestId, null);
                CoilType cointype = CoilType.TPR_7;//Dummy initalize
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Static flag on QIHelper; nothing here resets it, so it stays set after this
                    // test returns.
                    QIHelper.isFODWithNoLoadRamp = true;
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    cointype = CoilType.TPR_7;
                    
					// All tester configuration happens while the coil is off the base station,
					// before the operator is asked to place it; the messages exchanged after
					// placement are what waitforvalidMsgs collects.
					ObjComm.objTester.ClearPrevTestCase();
					ObjComm.objTester.CoilSelection(cointype, selectaccessorytype: true);
					ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
					ObjComm.StartTestCase(31, 1, cointype, true, false, false);
					ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 115, true);
					ObjComm.WaitFor(500);
					m_ObjComm.ShowMessage_Place_and_remove("Place TPR#7 Coil without FOD from base Station and click Ok.", ModuleHelper.AppName);
					// Waits for valid messages up to the two-minute delay, showing the status
					// texts from AddStatusMsgs meanwhile; the log is then read once with
					// Getupdatedmsgs and wrapped in the helper that ValidateTest reads as index 0.
					ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
					qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BaseStation));
                }
                // Stop_Service runs for every EPP path, selected or not, matching the
                // Start_Service above.
                ObjComm.Stop_Service(testCase.TestId, null);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return retval;
        }
        /// <summary>
        /// Function__Responsible for Overall test result
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retval = false;
            try
            {
                // An empty list means ExecuteTestcase stored nothing; a PASS already set (the
                // non-EPP case) survives, while any other result becomes ERROR.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestResult = testCase.TestResultObject;
                    // A result still NA with a capture present becomes NOT_TESTED and no subtests
                    // are added.
                    if (qITestResult.TestResult == TestResult.NA)
                        qITestResult.TestResult = TestResult.NOT_TESTED;
                    else
                        ValidateSubtest1(qITestResult, qIvalidationhelpers[0]);
                }
                else
                {
					if (testCase.TestResultObject.TestResult != TestResult.PASS)
					{
						testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
						testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
					}
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged under CommErrors and swallowed, so the test result keeps
                // whatever subtests were added before it was thrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CommErrors, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retval; 
        }
        /// <summary>
        /// FinalTest Result Validation Power transfer phase-Negotiation phase--FOD status
        /// </summary>
        /// <param name="qitest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateSubtest1(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            // Subtests are added to qitest only as far as the chain gets: a missing stage is
            // recorded as ERROR and the deeper checks are skipped, e.g. no negotiation phase
            // leaves subtest 1 PASS and subtest 2 ERROR, with no subtest 3.
            QITestResult potpower = new QITestResult("TD_5_4_3_3 : Verify Power transfer phase", 1);
            QITestResult Negotiation = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 2);
            QITestResult fodstatus = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 3);
            // Locates the power transfer phase in the captured phase list, passing the
            // configuration/power-control-holdoff packet type and the bounds 0 and 10 to the
            // helper.
            QIPhaseControl qphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase , 0, 10, (MsgType)MsgType.ConfigurationpowerControlHoldoffpacket);
            if (qphase != null)
            {
                potpower.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(potpower);
                // Searches backwards from the power transfer phase's index for the negotiation
                // phase that preceded it.
                QIPhaseControl qexphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, qphase.index);
                if (qexphase != null)
                {
                    Negotiation.UpdateTestResult(TestResult.PASS);
                    qitest.AddTest(Negotiation);

                    // The packet checked as the FOD status packet is the
                    // CommunicationSystemIDConfig message with the RP_Comm subtype inside that
                    // negotiation phase.
                    QIMsg fodstatuspkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qexphase, (QiLib.MsgType)QiLib.MsgType.CommunicationSystemIDConfig, (int)CommSubType.RP_Comm);
                    if (fodstatuspkt != null)
                    {
                        // Looks up the decoded Status response to that packet among the
                        // negotiation phase's messages only.
                        QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(qexphase.qIMsgs, fodstatuspkt, MsgDecodedEnum.Status);
                        if (qIMsg != null)
                        {
                            // Attaches the response packet's global index and start and stop times
                            // to the subtest.
                            ModuleHelper.Map_TestResult_Index_Timing(fodstatus, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                            // Only an ACK passes; any other response type fails.
                            if (qIMsg.msgType == MsgType.ACK)
                            {
                                fodstatus.UpdateTestDesc("Received response is ACK");
                                fodstatus.UpdateTestResult(TestResult.PASS);
                                qitest.AddTest(fodstatus);
                            }
                            else
                            {
                                fodstatus.UpdateTestDesc("Received response is " + qIMsg.msgType.ToString());
                                fodstatus.UpdateTestResult(TestResult.FAIL);
                                qitest.AddTest(fodstatus);
                            }
                        }
                        else
                        {
                            // ERROR rather than FAIL: the tester's packet was captured but no
                            // response to it was found.
                            fodstatus.UpdateTestResult(TestResult.ERROR);
                            fodstatus.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                            qitest.AddTest(fodstatus);
                        }
                    }
                    else
                    {
						// ERROR when the tester's own packet is absent from the negotiation phase,
						// so no response can be judged.
						fodstatus.UpdateTestResult(TestResult.ERROR);
						fodstatus.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
						qitest.AddTest(fodstatus);
                    }
                }
                else
                {
                    Negotiation.UpdateTestDesc("BSUT couldnot enter into Negotiaton phase, Verify the setup and rerun.");
                    Negotiation.UpdateTestResult(TestResult.ERROR);
                    qitest.AddTest(Negotiation);
                }
            }
            else
            {
                potpower.UpdateTestDesc("BSUT couldnot enter into Power transfer phase, Verify the setup and rerun.");
                potpower.UpdateTestResult(TestResult.ERROR);
                qitest.AddTest(potpower);
            }
            // Returns false on every path; callers read the outcome from qitest.
            return retval;
        }
        /// <summary>
        /// To Add which Msg type to capture and Status Message element when a particular msg comes display it as status msg
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> qIStatusMessageElements = new List<StatusMessageElement>();
            // One watched element: ControlError messages, with the texts shown while communication
            // is or is not yet established; the count 1 passed to StatusMessage matches the single
            // element added.
            StatusMessageElement message = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Status);
            message.strReceivedExpData = "Tester established Communication with BSUT.";
            message.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            qIStatusMessageElements.Add(message);
   
            return new StatusMessage(qIStatusMessageElements, 1);
        }
    }
}
