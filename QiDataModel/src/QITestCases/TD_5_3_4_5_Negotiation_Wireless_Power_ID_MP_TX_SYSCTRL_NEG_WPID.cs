/*
 * Runs a five-part compliance check of how a base station under test handles WPID packets sent by
 * the tester during the Negotiation phase, and only for EPP-profile DUTs. ExecuteTestcase runs
 * each selected subtest: it starts the tester scenario, has the operator swap coils, and waits for
 * the message set built by the matching AddStatusMsgs method. It then stores the captured
 * messages, tagged with the subtest enum, in qIvalidationhelpers. ValidateTest later walks that
 * list and hands each capture to the matching ValidateSubtest method, which adds pass or fail
 * child results to the matching subtest entry. ExecuteTestcase must run before ValidateTest,
 * because only it fills the list that validation reads.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
namespace QiDataModel.QITestCases
{
    /// <summary>
    /// BSUT should handle Wireless Power ID packet with different conditions during Negotiation phase
    /// </summary>
    public class TD_5_3_4_5_Negotiation_Wireless_Power_ID_MP_TX_SYSCTRL_NEG_WPID : iTestCase
    {
        #region "Global variables"
        /// <summary>
        /// Tester communication object fetched in the constructor; it drives the hardware in
        /// ExecuteTestcase and, through objhelper, decodes and checks captured packets in the
        /// ValidateSubtest methods.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Test descriptor, assigned from outside through testCase; ExecuteTestcase reads TestId
        /// and TestList from it, so it must be set before a run.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One capture per executed subtest, appended in run order and read by ValidateTest;
        /// nothing in this class removes entries.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region "class Specific data members"

        #endregion
        #region "Properties"
        /// <summary>
        /// Plain accessors over the fields above; the methods below use the field and property
        /// forms interchangeably.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion
        #region "Constructor"
        /// <summary>
        /// Obtains the shared tester comm object with a false argument and starts with an empty
        /// capture list, so ValidateTest sees zero entries until a subtest has run.
        /// </summary>
        public TD_5_3_4_5_Negotiation_Wireless_Power_ID_MP_TX_SYSCTRL_NEG_WPID()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region "Public Members"
        /// <summary>
        /// For each selected subtest the steps run in a fixed order: StartTestCase, remove the
        /// SS_A56 coil, place the chosen coil, wait for the expected messages, then snapshot them.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;

            // Any profile other than EPP skips the hardware entirely and marks the whole test NA
            // with an explanatory description.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // Start_Service and Stop_Service bracket all five subtests with the same TestId;
                // they run even when no subtest is selected.
                ObjComm.Start_Service(testObj.TestId);

                // Chooses the test coil from ModuleHelper.potentialPower. The value is cast to int
                // before the comparison, so 6 selects the 5 W coil while 7 or 15 keep the 15 W
                // coil.
                CoilType enCoiltype = CoilType.EPP_15W_CoilA12_REV_1p;
                if ((int)ModuleHelper.potentialPower <= 6)
                    enCoiltype = CoilType.EPP_5W_Coil12_REV_1p2;
                // Indices 0 through 4 are read below, so at least five entries are required; with
                // four or fewer, no subtest runs and no capture is stored.
                if (testCase.TestResultObject.TestList.Count > 4)
                {
                    // Selection is by position: TestList[0] drives subtest 1. Validation later
                    // looks entries up by m_SubtestEnum, so the list order must match the TC1 to
                    // TC5 enums.
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        // The second argument is the subtest number, 1 here and 2 to 5 in the
                        // blocks below; the first argument and the coil are the same for every
                        // subtest.
                        ObjComm.StartTestCase(20, 1, enCoiltype);
                        // The removal must come before placing the chosen coil, so the capture
                        // that follows reflects a fresh placement of that coil.
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.SS_A56, true);
                        ObjComm.Pol_UserInteractions(TestAction.PLACE, enCoiltype, true);
                        // Blocks for up to the five-minute timing parameter until the messages
                        // listed by AddStatusMsgs1 are seen, that is, a General Request followed
                        // by the 0x54 WPID packet.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay,ObjComm.iFWmsupdateCount, AddStatusMsgs1());
                        // Getupdatedmsgs snapshots what was captured; tagging it with TC1 and the
                        // coil lets ValidateTest route it to ValidateSubtest1.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC1, enCoiltype));
                    }
                    if (testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        // Subtest 2 follows the same steps but waits for a General Request
                        // followed by the 0x55 WPID packet only.
                        ObjComm.StartTestCase(20, 2, enCoiltype);
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.SS_A56, true);
                        ObjComm.Pol_UserInteractions(TestAction.PLACE, enCoiltype, true);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs2());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC2, enCoiltype));
                    }
                    if (testCase.TestResultObject.TestList[2].m_IsSelected)
                    {
                        // Subtest 3 waits for both WPID packets, with 0x54 listed before 0x55.
                        ObjComm.StartTestCase(20, 3, enCoiltype);
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.SS_A56, true);
                        ObjComm.Pol_UserInteractions(TestAction.PLACE, enCoiltype, true);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs3());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC3, enCoiltype));
                    }
                    if (testCase.TestResultObject.TestList[3].m_IsSelected)
                    {
                        // Subtest 4 waits for both WPID packets in the reverse order, with 0x55
                        // listed before 0x54.
                        ObjComm.StartTestCase(20, 4, enCoiltype);
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.SS_A56, true);
                        ObjComm.Pol_UserInteractions(TestAction.PLACE, enCoiltype, true);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs4());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC4, enCoiltype));
                    }
                    if (testCase.TestResultObject.TestList[4].m_IsSelected)
                    {
                        // Subtest 5 waits for 0x54, then FOD status, then 0x55.
                        ObjComm.StartTestCase(20, 5, enCoiltype);
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.SS_A56, true);
                        ObjComm.Pol_UserInteractions(TestAction.PLACE, enCoiltype, true);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs5());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC5, enCoiltype));
                    }

                }
                // Ends the service session started above, whether or not any subtest ran.
                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                // No service session is opened on this path, and qIvalidationhelpers stays empty.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }

            return bRetVal;
        }

        /// <summary>
        /// Routes each stored capture to its validator by its subtest enum, so only subtests that
        /// actually ran get child results. Any exception is logged and the method then returns its
        /// default false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            try
            {
                bool validestatus = false;
                // An empty list, for example when no subtest was selected or TestList had fewer
                // than five entries, marks the whole test INCOMPLETE.
                if (qIvalidationhelpers.Count > 0)
                { 
                    // Each capture carries one enum, so at most one of the five branches below
                    // matches per iteration.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC1)
                        {
                            // Locates the result entry by enum rather than by index; List.Find
                            // returns null when no entry has that enum.
                            QITestResult Tc1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC1);
                            ValidateSubtest1(Tc1, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC2)
                        {
                            QITestResult Tc2 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC2);
                            ValidateSubtest2(Tc2, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC3)
                        {
                            QITestResult Tc3 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC3);
                            ValidateSubtest3(Tc3, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC4)
                        {
                            QITestResult Tc4 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC4);
                            ValidateSubtest4(Tc4, qIvalidationhelpers[i]);
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC5)
                        {
                            QITestResult Tc5 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_WPID_TC5);
                            ValidateSubtest5(Tc5, qIvalidationhelpers[i]);
                        }
                    }
                   
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
                bRetVal = validestatus;
            }
            catch (Exception ex)
            {
                // The log message names this class and method so the exception can be traced in
                // the debug log.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "TD_5_3_4_5_Negotiation_Wireless_Power_ID_MP_TX_SYSCTRL_NEG_WPID-> ValidateTest()" + ex);
            }
            return bRetVal;
           
        }
        /// <summary>
        /// Subtest 1 check. It needs the Negotiation phase in the capture, a capability reply to
        /// the General Request, and a correct reply to the 0x54 WPID packet, which the code sends
        /// as MsgType.Configuration. Child results are numbered 1 to 3 in that order.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool bRetVal = false;
            QITestResult _qiphaseresult = new QITestResult("Verify Negotiation Phase", 1);
            QITestResult General_request = new QITestResult("Verify General request packet", 2);
            QITestResult _WPIDresult = new QITestResult("Verify WPID packet (0x54)", 3);

            // Looks for a Negotiation_Phase segment in the capture; null means the base station
            // never reached negotiation, and the later checks are skipped.
            QIPhaseControl qiphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase,0);
            if (qiphase != null)
            {
                _qiphaseresult.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(_qiphaseresult);

                // Records the General Request check, using the 0x31 argument and expecting a CAP
                // reply, into General_request before it is attached.
                m_ObjComm.objhelper.ValidateGeneralRequest(qiphase, General_request, MsgType.CAP, 0x31,0);
                testobj.AddTest(General_request);

                // Index 1 is read as the base station's reply to the General Request, so fewer
                // than two messages counts as no response.
                List<QIMsg> General_Reqmsgs = m_ObjComm.objhelper.GetGeneralRequestmsgs(qiphase, 0x31);
                if (General_Reqmsgs.Count > 1)
                {
                    if (General_Reqmsgs[1].msgType == MsgType.CAP)
                    {
                        // Chooses the expected WPID reply from the POWER_TX field of the
                        // capability message. A value of 0 expects the BPP 5 W reply; any other
                        // value, such as 5, expects the CE 13 W reply.
                        QIMsgElement fod = m_ObjComm.objhelper.GetQIdecodedElement(General_Reqmsgs[1].iMsgElements, MsgDecodedEnum.POWER_TX);
                        MsgType WPIDrequest = MsgType.WPID_Reason_Reply_CE_13Watts;
                        if (fod.ParamValue == 0)
                            WPIDrequest = MsgType.WPID_Reason_Reply_BPP_5Watts;
                        // Checks that the Configuration packet, labelled 0x54 in this test, drew
                        // the expected reply within the negotiation phase.
                        m_ObjComm.objhelper.ValidateWPID(qiphase, _WPIDresult, WPIDrequest, MsgType.Configuration, 0);
                        testobj.AddTest(_WPIDresult);
                    }
                    else
                    {
                        // The second message exists but is not a capability message, so the
                        // General Request step fails with that reason.
                        General_request.UpdateTestResult(TestResult.FAIL);
                        General_request.UpdateTestDesc("BSUT not responded with Power_Transmitter_Capability Message.");
                        testobj.AddTest(General_request);
                    }
                }
                else
                {
                    // Fewer than two messages were returned for the General Request, so that step
                    // fails and no WPID check is recorded.
                    General_request.UpdateTestResult(TestResult.FAIL);
                    General_request.UpdateTestDesc("BSUT not responded for General request Message.");
                    testobj.AddTest(General_request);
                }
            }
            else
            {
                // Without a negotiation phase, only child result 1 is added, marked FAIL.
                _qiphaseresult.UpdateTestResult(TestResult.FAIL);
                _qiphaseresult.UpdateTestDesc("BSUT could not entered into Negotiation Phase.");
                testobj.AddTest(_qiphaseresult);
            }
            return bRetVal;

        }
        /// <summary>
        /// Subtest 2 check. It runs the same phase and General Request steps as subtest 1, but
        /// expects the reply to the 0x55 WPID packet, which the code sends as
        /// ExtendedIdentificationPacket.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool bRetVal = false;
            QITestResult _qiphaseresult = new QITestResult("Verify Negotiation Phase", 1);
            QITestResult General_request = new QITestResult("Verify General request packet", 2);
            QITestResult _WPIDresult = new QITestResult("Verify WPID packet (0x55)", 3);

            QIPhaseControl qiphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase, 0);
            if (qiphase != null)
            {
                _qiphaseresult.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(_qiphaseresult);

                m_ObjComm.objhelper.ValidateGeneralRequest(qiphase, General_request, MsgType.CAP, 0x31, 0);
                testobj.AddTest(General_request);

                List<QIMsg> General_Reqmsgs = m_ObjComm.objhelper.GetGeneralRequestmsgs(qiphase, 0x31);
                if (General_Reqmsgs.Count > 1)
                {
                    if (General_Reqmsgs[1].msgType == MsgType.CAP)
                    {
                        // Same reply selection as subtest 1: a POWER_TX value of 0 means the BPP 5
                        // W reply is expected, and otherwise the CE 13 W reply.
                        QIMsgElement fod = m_ObjComm.objhelper.GetQIdecodedElement(General_Reqmsgs[1].iMsgElements, MsgDecodedEnum.POWER_TX);
                        MsgType WPIDrequest = MsgType.WPID_Reason_Reply_CE_13Watts;
                        if (fod.ParamValue == 0)
                            WPIDrequest = MsgType.WPID_Reason_Reply_BPP_5Watts;
                        // Only the ExtendedIdentificationPacket (0x55) is checked here, matching
                        // the message set from AddStatusMsgs2.
                        m_ObjComm.objhelper.ValidateWPID(qiphase, _WPIDresult, WPIDrequest, MsgType.ExtendedIdentificationPacket, 0);
                        testobj.AddTest(_WPIDresult);
                    }
                    else
                    {
                        General_request.UpdateTestResult(TestResult.FAIL);
                        General_request.UpdateTestDesc("BSUT not responded with Power_Transmitter_Capability Message.");
                        testobj.AddTest(General_request);
                    }
                }
                else
                {
                    General_request.UpdateTestResult(TestResult.FAIL);
                    General_request.UpdateTestDesc("BSUT not responded for General request Message.");
                    testobj.AddTest(General_request);
                }
            }
            else
            {
                _qiphaseresult.UpdateTestResult(TestResult.FAIL);
                _qiphaseresult.UpdateTestDesc("BSUT could not entered into Negotiation Phase.");
                testobj.AddTest(_qiphaseresult);
            }
            return bRetVal;

        }
        /// <summary>
        /// Subtest 3 check. Both WPID packets are checked against the same expected reply type,
        /// 0x54 as step 3 and 0x55 as step 4, in the order AddStatusMsgs3 expects them.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool bRetVal = false;
            QITestResult _qiphaseresult = new QITestResult("Verify Negotiation Phase", 1);
            QITestResult General_request = new QITestResult("Verify General request packet", 2);
            QITestResult _WPIDresult = new QITestResult("Verify WPID packet (0x54)", 3);
            QITestResult _WPIDresult2 = new QITestResult("Verify WPID packet (0x55)", 4);

            QIPhaseControl qiphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase, 0);
            if (qiphase != null)
            {
                _qiphaseresult.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(_qiphaseresult);

                m_ObjComm.objhelper.ValidateGeneralRequest(qiphase, General_request, MsgType.CAP, 0x31, 0);
                testobj.AddTest(General_request);

                List<QIMsg> General_Reqmsgs = m_ObjComm.objhelper.GetGeneralRequestmsgs(qiphase, 0x31);
                if (General_Reqmsgs.Count > 1)
                {
                    if (General_Reqmsgs[1].msgType == MsgType.CAP)
                    {
                        QIMsgElement fod = m_ObjComm.objhelper.GetQIdecodedElement(General_Reqmsgs[1].iMsgElements, MsgDecodedEnum.POWER_TX);
                        MsgType WPIDrequest = MsgType.WPID_Reason_Reply_CE_13Watts;
                        if (fod.ParamValue == 0)
                            WPIDrequest = MsgType.WPID_Reason_Reply_BPP_5Watts;
                        // Both ValidateWPID calls share one expected reply type, derived once from
                        // the POWER_TX field above.
                        m_ObjComm.objhelper.ValidateWPID(qiphase, _WPIDresult, WPIDrequest, MsgType.Configuration, 0);
                        testobj.AddTest(_WPIDresult);
                        m_ObjComm.objhelper.ValidateWPID(qiphase, _WPIDresult2, WPIDrequest, MsgType.ExtendedIdentificationPacket, 0);
                        testobj.AddTest(_WPIDresult2);
                    }
                    else
                    {
                        General_request.UpdateTestResult(TestResult.FAIL);
                        General_request.UpdateTestDesc("BSUT not responded with Power_Transmitter_Capability Message.");
                        testobj.AddTest(General_request);
                    }
                }
                else
                {
                    General_request.UpdateTestResult(TestResult.FAIL);
                    General_request.UpdateTestDesc("BSUT not responded for General request Message.");
                    testobj.AddTest(General_request);
                }
            }
            else
            {
                _qiphaseresult.UpdateTestResult(TestResult.FAIL);
                _qiphaseresult.UpdateTestDesc("BSUT could not entered into Negotiation Phase.");
                testobj.AddTest(_qiphaseresult);
            }
            return bRetVal;

        }
        /// <summary>
        /// Subtest 4 check. It mirrors subtest 3 with the order reversed: 0x55 is child result 3
        /// and 0x54 is child result 4, matching AddStatusMsgs4.
        /// </summary>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool bRetVal = false;
            QITestResult _qiphaseresult = new QITestResult("Verify Negotiation Phase", 1);
            QITestResult General_request = new QITestResult("Verify General request packet", 2);
            QITestResult _WPIDresult = new QITestResult("Verify WPID packet (0x55)", 3);
            QITestResult _WPIDresult2 = new QITestResult("Verify WPID packet (0x54)", 4);


            QIPhaseControl qiphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase, 0);
            if (qiphase != null)
            {
                _qiphaseresult.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(_qiphaseresult);

                m_ObjComm.objhelper.ValidateGeneralRequest(qiphase, General_request, MsgType.CAP, 0x31, 0);
                testobj.AddTest(General_request);

                List<QIMsg> General_Reqmsgs = m_ObjComm.objhelper.GetGeneralRequestmsgs(qiphase, 0x31);
                if (General_Reqmsgs.Count > 1)
                {
                    if (General_Reqmsgs[1].msgType == MsgType.CAP)
                    {
                        QIMsgElement fod = m_ObjComm.objhelper.GetQIdecodedElement(General_Reqmsgs[1].iMsgElements, MsgDecodedEnum.POWER_TX);
                        MsgType WPIDrequest = MsgType.WPID_Reason_Reply_CE_13Watts;
                        if (fod.ParamValue == 0)
                            WPIDrequest = MsgType.WPID_Reason_Reply_BPP_5Watts;
                        // The order of these two calls sets the order of the child results added
                        // to testobj.
                        m_ObjComm.objhelper.ValidateWPID(qiphase, _WPIDresult, WPIDrequest, MsgType.ExtendedIdentificationPacket,0);
                        testobj.AddTest(_WPIDresult);
                        m_ObjComm.objhelper.ValidateWPID(qiphase, _WPIDresult2, WPIDrequest, MsgType.Configuration, 0);
                        testobj.AddTest(_WPIDresult2);
                    }
                    else
                    {
                        // On this failure path General_request is only updated, not added again.
                        General_request.UpdateTestResult(TestResult.FAIL);
                        General_request.UpdateTestDesc("BSUT not responded with Power_Transmitter_Capability Message.");
                    }
                }
                else
                {
                    General_request.UpdateTestResult(TestResult.FAIL);
                    General_request.UpdateTestDesc("BSUT not responded for General request Message.");
                }
            }
            else
            {
                _qiphaseresult.UpdateTestResult(TestResult.FAIL);
                _qiphaseresult.UpdateTestDesc("BSUT could not entered into Negotiation Phase.");
                testobj.AddTest(_qiphaseresult);
            }
            return bRetVal;

        }
        /// <summary>
        /// Subtest 5 check. It runs both WPID checks as in subtest 3 and then a FOD status check.
        /// The FOD result entry is created with number 2 but is added last.
        /// </summary>
        public bool ValidateSubtest5(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            bool bRetVal = false;
            QITestResult _qiphaseresult = new QITestResult("Verify Negotiation Phase", 1);
            QITestResult General_request = new QITestResult("Verify General request packet", 2);
            QITestResult _WPIDresult = new QITestResult("Verify WPID packet (0x54)", 3);
            QITestResult _fodresult = new QITestResult("Verify FOD status packet", 2);
            QITestResult _WPIDresult2 = new QITestResult("Verify WPID packet (0x55)", 4);

            QIPhaseControl qiphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl, Phase_Type.Negotiation_Phase, 0);
            if (qiphase != null)
            {
                _qiphaseresult.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(_qiphaseresult);

                m_ObjComm.objhelper.ValidateGeneralRequest(qiphase, General_request, MsgType.CAP, 0x31, 0);
                testobj.AddTest(General_request);

                List<QIMsg> General_Reqmsgs = m_ObjComm.objhelper.GetGeneralRequestmsgs(qiphase, 0x31);
                if (General_Reqmsgs.Count > 1)
                {
                    if (General_Reqmsgs[1].msgType == MsgType.CAP)
                    {
                        QIMsgElement fod = m_ObjComm.objhelper.GetQIdecodedElement(General_Reqmsgs[1].iMsgElements, MsgDecodedEnum.POWER_TX);
                        MsgType WPIDrequest = MsgType.WPID_Reason_Reply_CE_13Watts;
                        if (fod.ParamValue == 0)
                            WPIDrequest = MsgType.WPID_Reason_Reply_BPP_5Watts;
                        m_ObjComm.objhelper.ValidateWPID(qiphase, _WPIDresult, WPIDrequest, MsgType.Configuration, 0);
                        testobj.AddTest(_WPIDresult);
                        m_ObjComm.objhelper.ValidateWPID(qiphase, _WPIDresult2, WPIDrequest, MsgType.ExtendedIdentificationPacket, 0);
                        testobj.AddTest(_WPIDresult2);

                        // Any of these three reply types is accepted for the FOD status check,
                        // regardless of the reply type derived from POWER_TX for the WPID checks.
                        List<MsgType> powerpacket = new List<MsgType>() { MsgType.WPID_Reason_Reply_CE_13Watts, MsgType.WPID_Reason_Reply_EPP_15Watts, MsgType.WPID_Reason_Reply_BPP_5Watts };
                        // Checks FOD status within the negotiation phase against the accepted
                        // reply list, passing the 0x22 argument along with the fixed flags.
                        m_ObjComm.objhelper.ValidateFODStatus(qiphase, _fodresult, powerpacket, true, 0, 0x22, 0);
                        // The FOD result is attached only when a capability reply was found;
                        // otherwise only the phase and General Request results are present.
                        testobj.AddTest(_fodresult);
                    }
                    else
                    {
                        General_request.UpdateTestResult(TestResult.FAIL);
                        General_request.UpdateTestDesc("BSUT not responded with Power_Transmitter_Capability Message.");
                        testobj.AddTest(General_request);
                    }
                }
                else
                {
                    General_request.UpdateTestResult(TestResult.FAIL);
                    General_request.UpdateTestDesc("BSUT not responded for General request Message.");
                    testobj.AddTest(General_request);
                }
            }
            else
            {
                _qiphaseresult.UpdateTestResult(TestResult.FAIL);
                _qiphaseresult.UpdateTestDesc("BSUT could not entered into Negotiation Phase.");
                testobj.AddTest(_qiphaseresult);
            }
            return bRetVal;

        }


        /// <summary>
        /// Builds the wait condition for subtest 1: a General Request followed by the Configuration
        /// (0x54) packet. The count passed to StatusMessage equals the number of elements, 2.
        /// </summary>
        public StatusMessage AddStatusMsgs1()
        {
            List<StatusMessageElement> statusList = new List<StatusMessageElement>();

            // The General Request element is built with false and index 1, while the WPID elements
            // use true and index 2; every set in this class keeps that pattern.
            StatusMessageElement statusElement = new StatusMessageElement(MsgType.GeneralRequest, false, 1);           
            // The received text is shown once the packet is seen; the not-received text prompts
            // the operator to adjust the coil while waiting.
            statusElement.strReceivedExpData = "Tester sent General Request data packet.";
            statusElement.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            statusList.Add(statusElement);
            
            StatusMessageElement statusElement2 = new StatusMessageElement(MsgType.Configuration, true, 2);
            statusElement2.strReceivedExpData = "Tester sent WPID(0x54) data packet.";
            statusElement2.strNotreceivedExpData = "Tester yet to send WPID(0x54) data packet, please adjust the coil!";
            statusList.Add(statusElement2);
            
            return new StatusMessage(statusList,2);
        }
        /// <summary>
        /// Wait condition for subtest 2: a General Request followed by only the
        /// ExtendedIdentificationPacket (0x55), with a count of 2.
        /// </summary>
        public StatusMessage AddStatusMsgs2()
        {
            List<StatusMessageElement> statusList = new List<StatusMessageElement>();

            StatusMessageElement statusElement = new StatusMessageElement(MsgType.GeneralRequest, false, 1);           
            statusElement.strReceivedExpData = "Tester sent General Request data packet.";
            statusElement.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            statusList.Add(statusElement);
           
            StatusMessageElement statusElement2 = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, true, 2);            
            statusElement2.strReceivedExpData = "Tester sent WPID(0x55) data packet.";
            statusElement2.strNotreceivedExpData = "Tester yet to send WPID(0x55) data packet, please adjust the coil!";
            statusList.Add(statusElement2);
          
            return new StatusMessage(statusList, 2);
        }
        /// <summary>
        /// Wait condition for subtest 3: General Request, then 0x54, then 0x55, with a count of 3.
        /// This list order matches the order in which ValidateSubtest3 checks them.
        /// </summary>
        public StatusMessage AddStatusMsgs3()
        {
            List<StatusMessageElement> statusList = new List<StatusMessageElement>();

            StatusMessageElement statusElement = new StatusMessageElement(MsgType.GeneralRequest, false, 1);           
            statusElement.strReceivedExpData = "Tester sent General Request data packet.";
            statusElement.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            statusList.Add(statusElement);
            
            StatusMessageElement statusElement2 = new StatusMessageElement(MsgType.Configuration, true, 2);           
            statusElement2.strReceivedExpData = "Tester sent WPID(0x54) data packet.";
            statusElement2.strNotreceivedExpData = "Tester yet to send WPID(0x54) data packet, please adjust the coil!";
            statusList.Add(statusElement2);
            
            StatusMessageElement statusElement3 = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, true, 2);            
            statusElement3.strReceivedExpData = "Tester sent WPID(0x55) data packet.";
            statusElement3.strNotreceivedExpData = "Tester yet to send WPID(0x55) data packet, please adjust the coil!";
            statusList.Add(statusElement3);
            
            return new StatusMessage(statusList, 3);
        }
        /// <summary>
        /// Wait condition for subtest 4. The list is the same as in subtest 3 but with 0x55 placed
        /// before 0x54, matching ValidateSubtest4; the count is 3.
        /// </summary>
        public StatusMessage AddStatusMsgs4()
        { 
            List<StatusMessageElement> statusList = new List<StatusMessageElement>();

            StatusMessageElement statusElement = new StatusMessageElement(MsgType.GeneralRequest, false, 1);            
            statusElement.strReceivedExpData = "Tester sent General Request data packet.";
            statusElement.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            statusList.Add(statusElement);
            
            StatusMessageElement statusElement3 = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, true, 2);            
            statusElement3.strReceivedExpData = "Tester sent WPID(0x55) data packet.";
            statusElement3.strNotreceivedExpData = "Tester yet to send WPID(0x55) data packet, please adjust the coil!";
            statusList.Add(statusElement3);
           
            StatusMessageElement statusElement2 = new StatusMessageElement(MsgType.Configuration, true, 2);            
            statusElement2.strReceivedExpData = "Tester sent WPID(0x54) data packet.";
            statusElement2.strNotreceivedExpData = "Tester yet to send WPID(0x54) data packet, please adjust the coil!";
            statusList.Add(statusElement2);
            
            return new StatusMessage(statusList, 3);
        }
        /// <summary>
        /// Wait condition for subtest 5: General Request, 0x54, FOD status, then 0x55, with a count
        /// of 4 to match its four elements.
        /// </summary>
        public StatusMessage AddStatusMsgs5()
        {
            List<StatusMessageElement> statusList = new List<StatusMessageElement>();

            StatusMessageElement statusElement = new StatusMessageElement(MsgType.GeneralRequest, false, 1);            
            statusElement.strReceivedExpData = "Tester sent General Request data packet.";
            statusElement.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            statusList.Add(statusElement); 
            
            StatusMessageElement statusElement2 = new StatusMessageElement(MsgType.Configuration, true, 2);            
            statusElement2.strReceivedExpData = "Tester sent WPID(0x54) data packet.";
            statusElement2.strNotreceivedExpData = "Tester yet to send WPID(0x54) data packet, please adjust the coil!";
            statusList.Add(statusElement2);
            
            // The FOD status element sits between the two WPID packets in this list, and
            // ValidateSubtest5 checks the FOD status after both WPID replies.
            StatusMessageElement statusElement4 = new StatusMessageElement(MsgType.FODStatus, true, 2);           
            statusElement4.strReceivedExpData = "Tester sent FOD status data packet.";
            statusElement4.strNotreceivedExpData = "Tester yet to send FOD status data packet, please adjust the coil!";
            statusList.Add(statusElement4);
           
            StatusMessageElement statusElement3 = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, true, 2);            
            statusElement3.strReceivedExpData = "Tester sent WPID(0x55) data packet.";
            statusElement3.strNotreceivedExpData = "Tester yet to send WPID(0x55) data packet, please adjust the coil!";
            statusList.Add(statusElement3);
            
            return new StatusMessage(statusList, 4);
        }
        #endregion
    }

}
