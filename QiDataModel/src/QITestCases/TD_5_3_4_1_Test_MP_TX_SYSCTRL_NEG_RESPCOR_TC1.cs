/*
 * Runs one negotiation-phase test against a tester, and only when the DUT profile is
 * PWR_RX_BPP_BSUT. ExecuteTestcase drives the tester through its steps, waits for the status
 * packets that AddStatusMsgs describes, and stores the captured messages as a QIvalidationhelper.
 * ValidateTest runs later and reads the first stored capture. It marks a skipped run MANUAL.
 * Otherwise ValidateSubtest1 finds the expected phase and runs a fixed series of request and FOD
 * checks, adding one subtest per check to the test result. ExecuteTestcase must run before
 * ValidateTest, because an empty capture list makes ValidateTest report FAIL.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace QiDataModel.QITestCases
{
#region TD_5_3_4_1_Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC1
    public class TD_5_3_4_1_Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC1 : iTestCase
    {
        #region Fields and Properties

        /// <summary>
        /// Tester configuration object that the constructor fetches from GetTesterCommCfgObject.
        /// Every tester call and every validation helper call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one entry for each run that reached the capture step. ValidateTest reads only
        /// index 0, so any later entries are ignored.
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

        public TD_5_3_4_1_Test_MP_TX_SYSCTRL_NEG_RESPCOR_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns with the test result updated through testObj; the returned bool is not used to
        /// report the outcome. Start_Service and Stop_Service bracket all tester work. Stop_Service
        /// runs even when the test is not selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _iresult = false;
            if (QIHelper._dutProfile == DutProfile.PWR_RX_BPP_BSUT)
            {
                ObjComm.Start_Service(testObj.TestId);
                CoilType ObjDutCoilReq = CoilType.Tester_MF5W_Req;
                // The cast value must exceed 6 to switch to the HPTx request. For example, 7 picks
                // Tester_HPTx_Req, while 6 or less keeps Tester_MF5W_Req. The same coil request is
                // used both to start negotiation and to tag the capture.
                if ((int)ModuleHelper.potentialPower > 6) ObjDutCoilReq = CoilType.Tester_HPTx_Req;
                // An unselected test never drives the tester or stores a capture. ValidateTest
                // then sees an empty list and reports FAIL.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase(16, 1, ObjDutCoilReq, true, true, true);
                    ObjComm.Pol_UserInteractions(TestAction.RemoveUserAction, CoilType.DutCoil_Position1, true);
                    // Adds a pause between removing the DUT coil and asking the tester to start
                    // negotiation.
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.StartNegotiation, ObjDutCoilReq, true);
                    // Blocks while the tester reports the packets listed by AddStatusMsgs. The
                    // skip flag below is read only after this wait returns.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount,AddStatusMsgs());
                    // A skipped run is still captured on the next step. This lets ValidateTest
                    // find a non-empty list and turn SKIPPED into MANUAL instead of FAIL.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, ObjDutCoilReq));
                }
                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                // Any other profile gets NA here. ValidateTest leaves NA untouched because no
                // capture exists.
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
                // There are three outcomes. With a capture, the result becomes MANUAL if skipped,
                // otherwise the subtests run. With no capture, the result becomes FAIL, unless it
                // is already NA.
                if (qIvalidationhelpers.Count > 0)
                {
                    // The cast is needed for AddTest in ValidateSubtest1. If TestResultObject is
                    // not a QITestResult, the exception is caught and logged below.
                    QITestResult result = (QITestResult)testCase.TestResultObject;
                    // The property is set directly here rather than through UpdateTestResult, so
                    // no description is written for the MANUAL outcome.
                    if (result.TestResult == TestResult.SKIPPED)
                        result.TestResult = TestResult.MANUAL;
                    else
                        ValidateSubtest1(result, qIvalidationhelpers[0]);
                }

                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    // Reached when ExecuteTestcase stored nothing, for example when the test was
                    // not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }


            }
            catch (Exception ex)
            {
                // Any exception ends validation with only a debug log entry, and the method still
                // returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return _iresult;
        }

        #endregion

        /// <summary>
        /// Creates every subtest up front, then locates one phase in the capture and uses it for
        /// all checks. If the phase is found, Subtest1 passes and each helper call sets its
        /// subtest's result and description before AddTest appends it, so the call order is the
        /// report order. If the phase is not found, only a failed Subtest1 is added.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool _iresult = false;

            QITestResult Subtest1 = new QITestResult("5.3.4.1: Verify BSUT entered into Negotiation phase", 1);
            QITestResult Subtest3 = new QITestResult("5.3.4.1: Verify general request with Power Transmitter Identification packet ", 3);
            QITestResult Subtest4 = new QITestResult("5.3.4.1: Verify general request with Power Transmitter Capability packet", 4);
            QITestResult Subtest5 = new QITestResult("5.3.4.1: Verify general request with 0xFF", 5);
            QITestResult Subtest6 = new QITestResult("5.3.4.1: Verify specific request_Guaranteed Power(31.5w)", 6);
            QITestResult Subtest7 = new QITestResult("5.3.4.1: Verify FOD Status_mode(1)_RQF(20)", 7);
            QITestResult Subtest8 = new QITestResult("5.3.4.1: Verify specific request_maximumPower(15w)", 8);
            QITestResult Subtest9 = new QITestResult("5.3.4.1: Verify specific request_RPPheader(4)", 9);
            QITestResult Subtest10 = new QITestResult("5.3.4.1: Verify specific request_RPPheader(0x31)", 10);
            QITestResult Subtest11 = new QITestResult("5.3.4.1: Verify FOD Status_mode(0)_RQF(20)", 11);
            QITestResult Subtest12 = new QITestResult("5.3.4.1: Verify specific request_polarity(0)_Depth(1)", 12);
            QITestResult Subtest13 = new QITestResult("5.3.4.1: Verify specific request_0xEF", 13);
            QITestResult Subtest14 = new QITestResult("5.3.4.1: Verify specific request_End Ngotiation(0)", 14);
            QITestResult Subtest15 = new QITestResult("5.3.4.1: Verify specific request_proprietary packet", 15);
            QITestResult Subtest16 = new QITestResult("5.3.4.1: Verify specific request_Guaranteed Power value(31.5w)", 16);
            QITestResult Subtest17 = new QITestResult("5.3.4.1: Verify specific request_Polarity(0)_depth(1)", 17);
            QITestResult Subtest18 = new QITestResult("5.3.4.1: Verify specific request_maximumPowervalue(31.5w)", 18);
            QITestResult Subtest19 = new QITestResult("5.3.4.1: Verify specific request GuaranteedPower(5w)", 19);
            QITestResult Subtest20 = new QITestResult("5.3.4.1: Verify specific request RPP(0x31)", 20);
            QITestResult Subtest21 = new QITestResult("5.3.4.1: Verify FOD Status Mode(0) RQF(20)", 21);
            QITestResult Subtest22 = new QITestResult("5.3.4.1: Verify specific request Change Count(1)", 22);

            // The arguments to this lookup are the Stop_State type, 0, 36 and PowerControlHoldOff.
            // The phase it returns is the only source of packets for every check below.
            QIPhaseControl Neg = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Stop_State, 0, 36, MsgType.PowerControlHoldOff);
            if (Neg != null)
            {
                Subtest1.UpdateTestResult(TestResult.PASS);
                Subtest1.UpdateTestDesc("BSUT entered into Negotiation phase");
                testobj.AddTest(Subtest1);

                m_ObjComm.objhelper.ValidateGeneralRequest(Neg, Subtest3, MsgType.GeneralRequest, 48, 0, false);
                testobj.AddTest(Subtest3);
                m_ObjComm.objhelper.ValidateGeneralRequest(Neg, Subtest4, MsgType.GeneralRequest, 49, 0, true); 
                testobj.AddTest(Subtest4);
                m_ObjComm.objhelper.ValidateGeneralRequest(Neg, Subtest5, MsgType.GeneralRequest, 255, 0, false);
                testobj.AddTest(Subtest5);
                // Subtest6 accepts its value from either of the two message types in this list.
                List<MsgType> msgtype = new List<MsgType>() { MsgType.GuaranteedPower, MsgType.StartRenegotiationRequest_Optional};
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest6, msgtype, MsgDecodedEnum.GuaranteedPowerValue, 63, false);
                testobj.AddTest(Subtest6);
                m_ObjComm.objhelper.ValidateFODStatus(Neg, Subtest7, new List<MsgType>() { MsgType.FODStatus }, false, 1, 20);
                testobj.AddTest(Subtest7);
                // The same helper is reused with different decoded fields and expected values.
                // Each call checks only the message types in its own list.
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest8, new List<MsgType>() { MsgType.StartRenegotiationRequest_Optional }, MsgDecodedEnum.RequestedMaximumPower, 30, false);
                testobj.AddTest(Subtest8);
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest9, new List<MsgType>() { MsgType.GuaranteedPower }, MsgDecodedEnum.ReceivedPowerHeader, 4, false);
                testobj.AddTest(Subtest9); 
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest10, new List<MsgType>() { MsgType.StartRenegotiationRequest_Optional }, MsgDecodedEnum.ReceivedPowerHeader, 49, false);
                testobj.AddTest(Subtest10);
                m_ObjComm.objhelper.ValidateFODStatus(Neg, Subtest11, new List<MsgType>() { MsgType.StartRenegotiationRequest_Optional }, false, 0, 20);
                testobj.AddTest(Subtest11);
                // Subtest12 combines two checks on one subtest object: polarity first, then depth.
                // When the polarity check passes, its description is emptied before the depth
                // check runs on the same object.
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest12, new List<MsgType>() { MsgType.StartRenegotiationRequest_Optional}, MsgDecodedEnum.PolarityDepth, 0, false);
                if (Subtest12.TestResult == TestResult.PASS)
                    Subtest12.TestDesc = ""; 
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest12, new List<MsgType>() { MsgType.StartRenegotiationRequest_Optional}, MsgDecodedEnum.PUDepth, 1, false);
                testobj.AddTest(Subtest12);
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest13, new List<MsgType>() { MsgType.GuaranteedPower }, MsgDecodedEnum.ReservedProprietary, 239, false);
                testobj.AddTest(Subtest13);
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest14, new List<MsgType>() { MsgType.GuaranteedPower }, MsgDecodedEnum.EndNegotiation, 0, false);
                testobj.AddTest(Subtest14);
                // Subtest15 searches three message types for a manufacturer-specific field with
                // expected value 0.
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest15, new List<MsgType>() { MsgType.GuaranteedPower, MsgType.StartRenegotiationRequest_Optional, MsgType.GeneralRequest}, MsgDecodedEnum.MfrSpecific, 0,false);            
                testobj.AddTest(Subtest15);
                // This call repeats Subtest6's field and value, but limits the search to
                // GuaranteedPower and adds a final argument of 1. Subtest20 and Subtest21 pass the
                // same extra argument.
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest16, new List<MsgType>() { MsgType.GuaranteedPower }, MsgDecodedEnum.GuaranteedPowerValue, 63, false,1);
                testobj.AddTest(Subtest16);
                // Subtest17 follows the same two-step polarity-then-depth pattern as Subtest12,
                // applied to GuaranteedPower messages.
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest17, new List<MsgType>() { MsgType.GuaranteedPower}, MsgDecodedEnum.PolarityDepth, 0, false, 1);
                if (Subtest17.TestResult == TestResult.PASS)
                    Subtest17.TestDesc = "";
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest17, new List<MsgType>() { MsgType.GuaranteedPower }, MsgDecodedEnum.PUDepth, 1, false,1);
                testobj.AddTest(Subtest17);
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest18, new List<MsgType>() { MsgType.GuaranteedPower }, MsgDecodedEnum.RequestedMaximumPower, 63,false);
                testobj.AddTest(Subtest18);
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest19, new List<MsgType>() { MsgType.StartRenegotiationRequest_Optional,MsgType.GuaranteedPower }, MsgDecodedEnum.GuaranteedPowerValue,10,true);
                testobj.AddTest(Subtest19);
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest20, new List<MsgType>() { MsgType.StartRenegotiationRequest_Optional }, MsgDecodedEnum.ReceivedPowerHeader, 49,false,1);
                testobj.AddTest(Subtest20);
                m_ObjComm.objhelper.ValidateFODStatus(Neg, Subtest21, new List<MsgType>() { MsgType.GuaranteedPower }, false, 0, 20,1);
                testobj.AddTest(Subtest21);
                m_ObjComm.objhelper.ValidateSpecificRequest(Neg, Subtest22, new List<MsgType>() { MsgType.StartRenegotiationRequest_Optional }, MsgDecodedEnum.RenegotiationRequest, 1, false);
                testobj.AddTest(Subtest22);
            }
            else
            {
                // Without the phase, none of the later checks can run, so the report holds only
                // this failed subtest.
                Subtest1.UpdateTestDesc("BSUT couldnot entered into Negotiation Phase with expected packets,Verify the setup and re-run");
                Subtest1.UpdateTestResult(TestResult.FAIL);
                testobj.AddTest(Subtest1);
                return false;
            }
            return _iresult;
        }

        /// <summary>
        /// Builds the list of packets that waitforvalidMsgs watches for: General Request, Specific
        /// Request and FOD Status. They carry orders 1 to 3, and each has its own prompt for
        /// received and not-yet-received states, shown to the user during the wait.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Subtest2 = new List<StatusMessageElement>();
            StatusMessageElement MsgType7 = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.Packettype);
            MsgType7.strReceivedExpData = "Tester sent General request data packet.";
            MsgType7.strNotreceivedExpData = "Tester yet to sent General request data packet, please adjust the coil!";
            Subtest2.Add(MsgType7);
            StatusMessageElement MsgType32 = new StatusMessageElement(MsgType.SpecificRequest, true, 2, MsgDecodedEnum.Packettype);
            MsgType32.strReceivedExpData = "Tester sent Specific request data packet.";
            MsgType32.strNotreceivedExpData = "Tester yet to sent Specific request data packet, please adjust the coil!";
            Subtest2.Add(MsgType32);
            StatusMessageElement MsgType34 = new StatusMessageElement(MsgType.FODStatus, true, 3, MsgDecodedEnum.Packettype);
            MsgType34.strReceivedExpData = "Tester sent FOD status data packet.";
            MsgType34.strNotreceivedExpData = "Tester yet to sent FOD status data packet, please adjust the coil!";
            Subtest2.Add(MsgType34); 
            // The count passed here, 3, matches the three elements added above.
            StatusMessage stsmsg = new StatusMessage(Subtest2,3);
            return stsmsg;
        }
    }
    #endregion

}
