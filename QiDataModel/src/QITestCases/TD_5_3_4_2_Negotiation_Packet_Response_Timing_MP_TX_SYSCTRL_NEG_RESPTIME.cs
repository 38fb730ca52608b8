/*
 * Runs one timing sub-test against a transmitter and grades how soon its negotiation responses
 * follow the tester's requests. When the profile is not Base Power and the first result entry is
 * selected, ExecuteTestcase starts the tester service and moves the coil from alignment to test
 * position. It then waits for the packets listed by AddStatusMsgs, stores the capture tagged TC1
 * and stops the service. ValidateTest must run afterwards: it pairs the capture with the result
 * entry carrying the same tag and passes both to ValidateSubtest1, which adds one graded line per
 * request type. The capture list is the only state the two phases share, and nothing in this class
 * clears it.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Timing test: each negotiation response must arrive between 3 ms and 10 ms after its request.
    /// </summary>
    public class TD_5_3_4_2_Negotiation_Packet_Response_Timing_MP_TX_SYSCTRL_NEG_RESPTIME:iTestCase
    {
        /// <summary>
        /// Tester link used for every step. The constructor fills it, and the ObjComm property can
        /// replace it before execution.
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
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures from ExecuteTestcase, read by ValidateTest. An empty list at validation time is
        /// reported as NOT_EXECUTED unless the case is already NA.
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
        public TD_5_3_4_2_Negotiation_Packet_Response_Timing_MP_TX_SYSCTRL_NEG_RESPTIME()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            // A Base Power profile gets NA, the same as in 5.3.4.1.
            if (QIHelper._dutProfile != DutProfile.BASE_POWER)
            {
                // Only TestList[0] is read below, so a non-empty list is enough for this test
                // case.
                if (testCase.TestResultObject.TestList.Count > 0)
                {
                    // A potential power of 15 W or less selects the Base Power test coil; anything
                    // higher keeps the Power coil.
                    CoilType testcoil = CoilType.TEST_POWER;
                    if (ModuleHelper.potentialPower <= PotentialPower.Power15W)
                        testcoil = CoilType.TEST_BPP;

                    // Start and Stop of the service both sit inside the selection check, so an
                    // unselected or NA run never touches the service.
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        ObjComm.Start_Service(testObj.TestId, null, false, 95);

                        // Each selected run starts a fresh tester sequence on the chosen coil
                        // before any user interaction is polled.
                        ObjComm.StartTestCase(17, 1, testcoil, false, true);
                        // There is no 500 ms wait between alignment and shift here, unlike
                        // 5.3.4.1.
                        ObjComm.Pol_UserInteractions( TestAction.EXECUTE, CoilType.ALIGNMENT_POWER, true);
                        ObjComm.Pol_UserInteractions( TestAction.SHIFT, testcoil, true);
                        // The capture is read on the next line whether or not the three status
                        // packets arrived within five minutes. A timed-out run still stores
                        // whatever was collected.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPTIME_TC1, testcoil));

                        // Reached only after Start_Service, so each start is paired with exactly
                        // one stop.
                        ObjComm.Stop_Service(testObj.TestId, null, false);
                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            // Always false; outcomes are written to the result objects instead.
            return functionReturnValue;
        }
        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            bool blnResult;
            try
            {
                blnResult = false;
                // A non-empty list is graded entry by entry; the NOT_EXECUTED branch runs only
                // when nothing was captured.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the TC1 tag is recognized; a capture with any other tag is ignored.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        #region ValidateSubtest1
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPTIME_TC1)
                        {
                            // A missing result entry gives null, and AddTest then throws into the
                            // catch below.
                            QITestResult testobj = testCase.TestResultObject.TestList.Find(delegate (QITestResult x)
                            {
                                return x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_RESPTIME_TC1;
                            });
                            // ValidateSubtest1 appends lines to the found entry rather than
                            // setting its overall result directly.
                            ValidateSubtest1(testobj, qIvalidationhelpers[i]);
                        }
                        #endregion
                    }
                }
                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    // An NA result set during execution is left untouched, so a Base Power run
                    // keeps its NA description.
                    testCase.TestResultObject.UpdateTestResult( TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
                return blnResult;
            }
            catch (Exception ex)
            {
                // Any exception, including a null result entry, is logged with the class and
                // method name, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION
                    , "TD_5_3_4_2_Negotiation_Packet_Response_Timing_MP_TX_SYSCTRL_NEG_RESPTIME-> ValidateTest()" + ex);
            }
            return functionReturnValue;
        }
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool functionReturnValue = false;

            QITestResult Subtest1 = new QITestResult("Check BSUT entered into Negotiation phase", 1);
            QITestResult VerifygrptID = new QITestResult("Check general request (Power Transmitter Identificaiton Packet)", 3);
            QITestResult VerifygrptCap = new QITestResult("Check general request (Power Transmitter Capability Packet)", 4);
            QITestResult VerifyspcgpPktSent = new QITestResult("Check Specific request Guaranteed Power", 5);
            QITestResult VerifyspcrppPktsent = new QITestResult("Check specific request RPP type", 6);
            QITestResult VerifyspcfodModeRqf = new QITestResult("Check FOD Status Mode(0) RQF(20)", 7);
            QITestResult VerifyspcendPktSent = new QITestResult("Check specific request End Negotiation", 8);

            QIPhaseControl objcontrolSAPwrTx = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0);

            if (objcontrolSAPwrTx != null)
            {
                Subtest1.UpdateTestResult(TestResult.PASS);
                Subtest1.UpdateTestDesc("BSUT entered into Negotiation phase");
                testobj.AddTest(Subtest1);

                // Window limits are in seconds: 0.003 is 3 ms and 0.010 is 10 ms. The same window
                // applies to every check below.
                m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetGeneralRequestmsgs(objcontrolSAPwrTx, 48), VerifygrptID, 0.003, 0.010);
                // Each check selects the matching requests from the phase first, then judges their
                // response times against the window. The line is added whether it passed or
                // failed.
                testobj.AddTest(VerifygrptID);

                m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetGeneralRequestmsgs(objcontrolSAPwrTx, 49), VerifygrptCap, 0.003, 0.010);
                testobj.AddTest(VerifygrptCap);

                // Selects guaranteed power requests with value 10 only.
                m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetSpecificRequestMsgs(objcontrolSAPwrTx, MsgDecodedEnum.GPOWER, 10), VerifyspcgpPktSent, 0.003, 0.010);
                testobj.AddTest(VerifyspcgpPktSent);

                m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetSpecificRequestMsgs(objcontrolSAPwrTx, MsgDecodedEnum.RPPHEADER, 49), VerifyspcrppPktsent, 0.003, 0.010);
                testobj.AddTest(VerifyspcrppPktsent);

                // Selects FOD status packets with mode 0 and RQF 20, matching this line's label.
                m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetFODStatustMsgs(objcontrolSAPwrTx, 0, 20), VerifyspcfodModeRqf, 0.003, 0.010);
                testobj.AddTest(VerifyspcfodModeRqf);

                // Selects end-negotiation requests with value 1.
                m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetSpecificRequestMsgs(objcontrolSAPwrTx, MsgDecodedEnum.ENDOFNEGOTIATION, 1), VerifyspcendPktSent, 0.003, 0.010);
                testobj.AddTest(VerifyspcendPktSent);

            }
            else
            {
                // A missing negotiation phase leaves only this NOT_EXECUTED line. None of the
                // timing lines are added, so the setup can be checked before re-running.
                Subtest1.UpdateTestDesc("BSUT couldnot entered into Negotiation Phase,Verify the setup and re-run");
                Subtest1.UpdateTestResult(TestResult.NOT_EXECUTED);
                testobj.AddTest(Subtest1);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Builds the three packets the tester must send before the capture is accepted: general
        /// request, specific request and FOD status. They are listed in that order with positions 1
        /// to 3. The general request alone carries false as its flag.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> objlstMsg = new List<StatusMessageElement>();
            StatusMessageElement m_sme_Genreq = new StatusMessageElement(MsgType.GeneralRequest, false, 1);
            m_sme_Genreq.strReceivedExpData = "Tester sent General request data packet.";
            m_sme_Genreq.strNotreceivedExpData = "Tester yet to sent General request data packet, please adjust the coil!";
            objlstMsg.Add(m_sme_Genreq);


            StatusMessageElement m_sme_spcreq = new StatusMessageElement(MsgType.SPECEXTAPA, true, 2);
            m_sme_spcreq.strReceivedExpData = "Tester sent Specific request data packet.";
            m_sme_spcreq.strNotreceivedExpData = "Tester yet to sent Specific request data packet, please adjust the coil!";
            objlstMsg.Add(m_sme_spcreq);


            StatusMessageElement m_sme_FOD = new StatusMessageElement(MsgType.FODStatus, true, 3);
            m_sme_FOD.strReceivedExpData = "Tester sent FOD status data packet.";
            m_sme_FOD.strNotreceivedExpData = "Tester yet to sent FOD status data packet, please adjust the coil!";
            objlstMsg.Add(m_sme_FOD);
            // The count of 3 matches the elements added above. Adding a packet to the list means
            // raising this number too.
            return (new StatusMessage(objlstMsg, 3));
        }
    }
}
