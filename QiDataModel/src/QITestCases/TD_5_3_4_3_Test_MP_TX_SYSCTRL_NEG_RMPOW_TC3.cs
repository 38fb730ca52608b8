/*
 * Runs a negotiation test for the PWR_RX_BPP_BSUT profile in the same execute-then-validate
 * pattern: ExecuteTestcase captures messages and ValidateTest checks the first capture.
 * ValidateSubtest2 first finds the phase of type NegotiationEnd, which the reports call
 * calibration, then searches back from it for the negotiation phase. That negotiation phase must
 * contain no Specific Request end-negotiation packet. The code then looks forward for a power
 * transfer phase and its End Power Transfer packet, and times it against the last negotiation
 * message. Each later check runs only if the one before it succeeded.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCases
{
    #region TD_5.3.4.3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3
    public class TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3 : iTestCase
    {
        #region Fields and Properties

        /// <summary>
        /// Shared tester configuration object, fetched in the constructor and used for every tester
        /// and helper call.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ValidateTest reads only the first entry of this list.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Gets or sets the test case details.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets or sets the object CommMgr.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        } 

        /// <summary>
        /// Gets or sets the captured messages used for validation.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        #region Constructors and Destructors

        public TD_5_3_4_3_Test_MP_TX_SYSCTRL_NEG_RMPOW_TC3()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Differs from the first test case in three ways: the coil request is chosen before
        /// Start_Service, StartTestCase gets 18 and 2, and no pause separates coil removal from the
        /// negotiation request.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _iresult = false;
            if (QIHelper._dutProfile == DutProfile.PWR_RX_BPP_BSUT)
            {
                CoilType ObjDutCoilReq = CoilType.Tester_MF5W_Req;
                // The cast value must exceed 6 to switch requests. For example, 7 selects
                // Tester_HPTx_Req and 6 keeps Tester_MF5W_Req.
                if ((int)ModuleHelper.potentialPower > 6) ObjDutCoilReq = CoilType.Tester_HPTx_Req;
                ObjComm.Start_Service(testObj.TestId);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase(18,2, ObjDutCoilReq, true, true, true);
                    ObjComm.Pol_UserInteractions(TestAction.RemoveUserAction, CoilType.DutCoil_Position1, true);
                    ObjComm.Pol_UserInteractions(TestAction.StartNegotiation, ObjDutCoilReq,true); 
                    // Waits for the single Specific Request packet described by AddStatusMsgs_2
                    // before the skip flag is read.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_2());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The capture is stored even for a skipped run, so that ValidateTest can turn
                    // SKIPPED into MANUAL.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, ObjDutCoilReq));
                }
                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }

            return _iresult;
        }

        /// <summary>
        /// Checks the test case subtests for success then sets the final result accordingly
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool _iresult = false;

            try
            {
                _iresult = false;
                // Three outcomes: MANUAL for a skipped run, subtest validation for a captured run,
                // or FAIL when nothing was captured and the result is not NA.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult result = (QITestResult)testCase.TestResultObject;
                    if (result.TestResult == TestResult.SKIPPED)
                        result.TestResult = TestResult.MANUAL;
                    else
                        ValidateSubtest2(result, qIvalidationhelpers[0]);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return _iresult;
        }
        #endregion

        /// <summary>
        /// Adds subtests in nested order: 1, then 2, then 3, then 4. Any failure adds that subtest
        /// and skips the rest.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool _iresult = false;

            QITestResult Subtest1 = new QITestResult("5.3.4.3: Verify BSUT entered into Calibration phase", 1);
            QITestResult Subtest2 = new QITestResult("5.3.4.3: Verify BSUT entered into Negotiation phase", 2);
            QITestResult Subtest3 = new QITestResult("5.3.4.3: Verify SRQ/en data packet", 3);
            QITestResult Subtest4 = new QITestResult("5.3.4.3: Verify BSUT to terminate Power", 4);

            // The search starts at 0. The index of the phase it finds anchors both the backward
            // search for negotiation and the forward search for power transfer.
            QIPhaseControl Cal = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.NegotiationEnd,0,0,MsgType.PowerControlHoldOff);
            if (Cal != null)
            {
                Subtest1.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(Subtest1);
                QIPhaseControl Nego = m_ObjComm.objhelper.GetPreviousQIPhase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase, Cal.index);
                if (Nego != null)
                {
                    Subtest2.UpdateTestResult(TestResult.PASS);
                    testobj.AddTest(Subtest2);
                    // This check is inverted. Finding an end-negotiation Specific Request fails
                    // Subtest3, and not finding one passes it.
                    QIMsg SRQ = ObjComm.objhelper.GetExpectedQIMessage(Nego.qIMsgs,MsgType.SpecificRequest, MsgDecodedEnum.EndNegotiation, 0);
                    if (SRQ == null)
                    {
                        Subtest3.UpdateTestResult(TestResult.PASS);
                        Subtest3.UpdateTestDesc("BSUT entered Calibration Phase without sending SRQ/en data packet.");
                        // Maps Subtest3 to the last negotiation message, using that message's stop
                        // time as both the start and the end.
                        ModuleHelper.Map_TestResult_Index_Timing(Subtest3, Nego.qIMsgs.Last().GlobalPktIndex, Nego.qIMsgs.Last().dStopTime, Nego.qIMsgs.Last().dStopTime);
                        testobj.AddTest(Subtest3);
                        QIPhaseControl PT = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Power_Transfer_Phase, Cal.index,0,MsgType.PowerControlHoldOff);                        
                        if (PT != null)
                        {
                            // If power transfer is found but has no end power transfer packet,
                            // subtest 4 fails as when no power transfer is found.
                            QIMsg EPT = m_ObjComm.objhelper.GetExpectedPacketfromPhase(PT, MsgType.EndPowerTransfer,1);
                            if (EPT != null)
                            {
                                // Measured from the stop of the last negotiation message to the
                                // start of End Power Transfer. For example, a stop at 10.0 and a
                                // start at 11.5 give 1.5, which passes. A start at 12.0 gives 2.0,
                                // which fails because the test is strictly less than 2.
                                double timing = EPT.dStartTime - Nego.qIMsgs.Last().dStopTime;
                                if (timing < 2)
                                    Subtest4.UpdateTestResult(TestResult.PASS);
                                else
                                    Subtest4.UpdateTestResult(TestResult.FAIL);
                                // The measured time is reported whether the subtest passed or
                                // failed.
                                Subtest4.UpdateTestDesc("BSUT removed power signal at " + ModuleHelper.FormatTime(timing, Units.millisec_units) + ", Limit is <2Sec");
                                ModuleHelper.Map_TestResult_Index_Timing(Subtest4, Nego.qIMsgs.Last().GlobalPktIndex, Nego.qIMsgs.Last().dStopTime, EPT.dStartTime);
                                testobj.AddTest(Subtest4);
                            }
                            else
                            {
                                Subtest4.UpdateTestResult(TestResult.FAIL);
                                Subtest4.UpdateTestDesc("BSUT could not terminate Power.");
                                testobj.AddTest(Subtest4);
                            }
                        }
                        else
                        {
                            Subtest4.UpdateTestResult(TestResult.FAIL);
                            Subtest4.UpdateTestDesc("BSUT could not terminate Power.");
                            testobj.AddTest(Subtest4);
                        }
                    }
                    else
                    {
                        // Once the packet is found, Subtest4 is neither evaluated nor added.
                        Subtest3.UpdateTestDesc("Tester sent SRQ/en data packet, Verify the setup and rerun.");
                        Subtest3.UpdateTestResult(TestResult.FAIL);
                        testobj.AddTest(Subtest3);
                    }
                }
                else
                {
                    Subtest2.UpdateTestDesc("BSUT couldnot enter into Negotiation phase,Verify the setup and re-run it again");
                    Subtest2.UpdateTestResult(TestResult.FAIL);
                    testobj.AddTest(Subtest2);
                }
            }
            else
            {
                // Without this phase there is no index to search from, so the method stops after
                // adding only Subtest1.
                Subtest1.UpdateTestDesc("BSUT couldnot enter into Calibration phase,Verify the setup and re-run it again");
                Subtest1.UpdateTestResult(TestResult.FAIL);
                testobj.AddTest(Subtest1);
                return false;
            }

            return _iresult;
        }
       

        /// <summary>
        /// Describes the one packet the wait in ExecuteTestcase watches for: Specific Request at
        /// order 1, with its user prompts. The count of 1 passed to StatusMessage matches the
        /// single element.
        /// </summary>
        public StatusMessage AddStatusMsgs_2()
        {
            List<StatusMessageElement> Subtest2 = new List<StatusMessageElement>();
            StatusMessageElement MsgType32 = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.Packettype);
            MsgType32.strReceivedExpData = "Tester sent Specific Request data packet.";
            MsgType32.strNotreceivedExpData = "Tester yet to sent Specific Request data packet, please adjust the coil!";
            Subtest2.Add(MsgType32);
            StatusMessage stsmsg = new StatusMessage(Subtest2, 1);
            return stsmsg;
        }
    }
    #endregion
}
