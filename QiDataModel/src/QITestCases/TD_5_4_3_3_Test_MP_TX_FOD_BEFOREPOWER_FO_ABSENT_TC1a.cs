/*
 * Runs and judges the TC1a variant of the FOD test for EPP base stations using the ExtPT coil with
 * a 1.5 mm spacer. ExecuteTestcase configures the shared tester, also turns on negotiation of
 * guaranteed power from potential power, and captures the message log into one QIvalidationhelper.
 * ValidateTest, called afterwards, hands the first helper to ValidateSubtest2. That method locates
 * the power transfer phase, the negotiation phase before it and the response to the tester's FOD
 * status packet, then verifies the negotiated guaranteed power. Results go to
 * testCase.TestResultObject as numbered subtests.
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
    public class TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1a : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QiDataModel.QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Shares the tester communication object returned by GetTesterCommCfgObject and starts
        /// with no captures, so ValidateTest treats a skipped run as having no messages.
        /// </summary>
        public TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_ABSENT_TC1a()
        {
            m_ObjComm =  QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            // For EPP the flag is set and the service started even when the test is not selected;
            // only a selected run touches the tester and adds a helper.
            bool retval = false;
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // Static flag on QIHelper; it is set here and not cleared, so it outlasts this
                // test.
                QIHelper.isFODWithNoLoadRamp = true;
                ObjComm.Start_Service(testCase.TestId, null);
                CoilType cointype = CoilType.ExtPT;
                if (testCase.TestResultObject.m_IsSelected)
                {
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    
					// Clearing, coil selection, reference Q factor, test start and received power
					// offset all run while the coil is off, so these settings are in place before
					// the operator places it.
					ObjComm.objTester.ClearPrevTestCase();
					ObjComm.objTester.CoilSelection(cointype, selectaccessorytype: true);
					ObjComm.objTester.ConfigureRefQ_Factor(false,10);
					ObjComm.StartTestCase(31, 1, cointype, true, false, false);
					ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 115, true);
					ObjComm.WaitFor(500);
                    m_ObjComm.ShowMessage_Place_and_remove("Place TPR#MP3 Coil along with 1.5mm spacer without FOD on the base Station and click Ok.", ModuleHelper.AppName);
                    // Enabled before the capture starts, so the negotiation recorded in the log is
                    // the one later judged by subtest 4 in ValidateSubtest2.
                    ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
                    // Blocks until valid messages arrive or the two-minute delay passes, showing
                    // the AddStatusMsgs texts meanwhile; the captured log becomes helper index 0.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BaseStation));
                }
                // Stop_Service runs on every EPP path, matching the Start_Service above.
                ObjComm.Stop_Service(testCase.TestId, null);
            }
            else
            {
                // Non-EPP units get PASS without any capture; ValidateTest keeps it because its
                // empty-list branch only rewrites results other than PASS.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return retval;
        }
        /// <summary>
        /// Function_Responsible for Overall Testresult
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retval = false;
            try
            {
                // Only the first helper is validated; ExecuteTestcase adds at most one.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestResult = testCase.TestResultObject;
                    if (qITestResult.TestResult == TestResult.NA) // Check IF Not Applicable
                        qITestResult.TestResult = TestResult.NOT_TESTED;
                    else
                        ValidateSubtest2(qITestResult, qIvalidationhelpers[0]);
                }
                else
                {
					// No capture and a result other than PASS is reported as ERROR.
					if (testCase.TestResultObject.TestResult != TestResult.PASS)
					{
						testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
						testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
					}
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed; subtests already added
                // stay in the result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CommErrors, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retval;
        }
        /// <summary>
        /// FinalTest Result Validation Power transfer phase-Negotiation phase--guranteed power
        /// </summary>
        /// <param name="qitest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateSubtest2(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            // Subtests 1 to 4 are appended to qitest in the order they are reached, and a failing
            // stage stops the chain; e.g. a missing power transfer phase yields only subtest 1
            // with ERROR.
            QITestResult potpower = new QITestResult("TD_5_4_3_3 : Verify Power transfer phase", 1);
            QITestResult Negotiation = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 2);
            QITestResult fodstatus = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 3);
            //Added to verify Guaranteed Power to be negotiated to Potential Power
            QITestResult guaranteepotentialrespverify = new QITestResult("TD_5_4_3_3 : Verify Guaranteed Power is negotiated to potential power", 4);
            // The power transfer phase is located with the configuration/power-control-holdoff
            // packet type and the bounds 0 and 10.
            QIPhaseControl qphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase , 0, 10, (MsgType)MsgType.ConfigurationpowerControlHoldoffpacket);
            if (qphase != null)
            {
                potpower.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(potpower);

                // The negotiation phase is the one found before the power transfer phase's index.
                QIPhaseControl Negotiationphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, qphase.index);
                if (Negotiationphase != null)
                {
                    Negotiation.UpdateTestResult(TestResult.PASS);
                    qitest.AddTest(Negotiation);

                    // The FOD status packet is taken as the CommunicationSystemIDConfig message
                    // with subtype RP_Comm inside the negotiation phase.
                    QIMsg fodstatuspkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Negotiationphase, (QiLib.MsgType)QiLib.MsgType.CommunicationSystemIDConfig, (int)CommSubType.RP_Comm);
                    if (fodstatuspkt != null)
                    {
                        // The Status response is searched for only among the negotiation phase's
                        // messages.
                        QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(Negotiationphase.qIMsgs, fodstatuspkt, MsgDecodedEnum.Status);
                        if (qIMsg != null)
                        {
                            // Records the response packet's global index and timing on subtest 3.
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
                            // ERROR rather than FAIL: the tester's packet is present but no
                            // response to it was captured.
                            fodstatus.UpdateTestResult(TestResult.ERROR);
                            fodstatus.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                            qitest.AddTest(fodstatus);
                        }
                    }
                    else
                    {
						// ERROR, not FAIL, when the tester's packet itself is missing from the
						// negotiation phase.
						fodstatus.UpdateTestResult(TestResult.ERROR);
						fodstatus.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
						qitest.AddTest(fodstatus);
                    }
                  
                    // Runs whenever the negotiation phase exists, regardless of the FOD status
                    // outcome, and is always added as subtest 4;
                    // ValidateGuarenteedPowerNegotiatedtoPotentialPower receives the subtest
                    // object and the negotiation phase.
                    ObjComm.objhelper.ValidateGuarenteedPowerNegotiatedtoPotentialPower(guaranteepotentialrespverify, Negotiationphase);
                    qitest.AddTest(guaranteepotentialrespverify);
                }
                else
                {
                    // Without a negotiation phase, neither the FOD status subtest nor the
                    // guaranteed-power subtest is added.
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
            // Returns false on every path; the outcome lives in qitest.
            return retval;
        }
        /// <summary>
        /// To Add which Msg type to capture and Status Message element when a particular msg comes display it as status msg
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> qIStatusMessageElements = new List<StatusMessageElement>();
            // Watches ControlError messages only; the count 1 given to StatusMessage equals the
            // single element in the list.
            StatusMessageElement message = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Status);
            message.strReceivedExpData = "Tester established Communication with BSUT.";
            message.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            qIStatusMessageElements.Add(message);

            return new StatusMessage(qIStatusMessageElements, 1);
        }
    }
}
