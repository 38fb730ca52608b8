/*
 * Runs and grades a power transfer renegotiation test that applies only when QIHelper._dutProfile
 * is exPP; other profiles mark the whole test NA_WARNING. ExecuteTestcase starts test 26 with an
 * EXTENDED_7_13_1 coil, prompts the user to place and then remove a coil, and waits for messages.
 * It then stores the capture tagged Test_MP_TX_SYSCTRL_POWXFER_RENEG_TC1 together with the coil
 * type. ValidateTest does nothing in manual mode. Otherwise it passes each matching capture to its
 * two-argument overload and then copies that row's result onto the whole test.
 */
using System;
using AppFrameWork;
using TeldeVio;
using System.Collections.Generic;
namespace QiDataModel.QITestCases
{
    public class TD_5_3_5_6_Power_transfer_renegotiation_MP_TX_SYSCTRL_POWXFER_RENEG : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;        
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_5_3_5_6_Power_transfer_renegotiation_MP_TX_SYSCTRL_POWXFER_RENEG()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool result = false;
            // The profile is checked before the selection, so a non-exPP BSUT gets NA_WARNING on
            // the whole test even when its first row is unselected.
            if (QIHelper._dutProfile == DutProfile.exPP)
            {
                if (testCase.TestResultObject.TestList.Count > 0)
                {
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        ObjComm.Start_Service(testObj.TestId, null, false, 95);
                        CoilType ctype = CoilType.EXTENDED_7_13_1;
                        if ((int)ModuleHelper.potentialPower <= 6)
                            ctype = CoilType.EXTENDED_7_13_1;
                        ObjComm.StartTestCase(26, 1, ctype, false, true);
                        // The place prompt uses a non-specific coil, while the remove prompt uses
                        // the coil type chosen above.
                        ObjComm.Pol_UserInteractions(TestAction.PLACE_NEW_COIL, CoilType.NONSPECIFIC, true);
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, ctype, true);
                        // No status messages are passed here, so the wait relies only on the count
                        // and the five-minute delay.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount);
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                        }
                        // The coil type travels with the capture, alongside the subtest tag used
                        // for matching in ValidateTest.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_RENEG_TC1,ctype));
                        ObjComm.Stop_Service(testObj.TestId, null, false);
                    }
                }  
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA_WARNING);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return result;
        }
        public bool ValidateTest()
        {
            bool result = false;

            try
            {
                // In manual mode no validation runs, and the rows keep whatever results
                // ExecuteTestcase set.
                if (!ModuleHelper.IsManualMode)
                {
                    for (int idx = 0; idx < qIvalidationhelpers.Count; idx++)
                    {
                        if (qIvalidationhelpers[idx].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_RENEG_TC1)
                        {
                            QITestResult testobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_RENEG_TC1);
                            // A skipped run becomes a WARNING without sub-checks, and the whole
                            // test's result is not updated from it.
                            if (testobj.TestResult == TestResult.SKIPPED)
                                testobj.TestResult = TestResult.WARNING;
                            else
                            {
                                ValidateTest(testobj, qIvalidationhelpers[idx]);
                                // The whole test's result is updated from this row only after the
                                // overload has added and graded its sub-rows.
                                testCase.TestResultObject.UpdateTestResult(testobj.TestResult);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during validation is only logged, and the rows keep whatever
                // results were recorded before it was thrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_3_5_6_Power_transfer_renegotiation_MP_TX_SYSCTRL_POWXFER_RENEG -> ValidateTest()" + ex);                
            }
            return result;
        }
        /// <summary>
        /// Finds the power transfer phase from index 0 and, if it exists, checks renegotiation and
        /// two specific requests within it, adding rows 1 to 4 in order. If the phase is missing,
        /// only row 1 is added, as a WARNING.
        /// </summary>
        public bool ValidateTest(QITestResult testobj,QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            QITestResult tr_1 = new QITestResult("Verify Power Transfer Phase", 1);
            QITestResult tr_2 = new QITestResult("Verify Renegotiation packet", 2);
            QITestResult tr_3 = new QITestResult("Verify Specific request_maximumPower(14w)", 3);
            QITestResult tr_4 = new QITestResult("Verify Specific request_Change Count(1)", 4);
            
            QIPhaseControl objphasehelper = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 6);
            if (objphasehelper != null)
            {
                tr_1.UpdateTestResult(TestResult.PASS);
                tr_1.UpdateTestDesc("BSUT entered into Negotiation phase");
                testobj.AddTest(tr_1);
                // The renegotiation check looks for NEGO packets in the power transfer phase that
                // was found.
                m_ObjComm.objhelper.ValidateRenegotiationPhase(objphasehelper, tr_2, new List<MsgType>() { MsgType.NEGO });
                testobj.AddTest(tr_2);
                // The MAXIMUM_POWER specific request is checked against the value 28.
                m_ObjComm.objhelper.ValidateSpecificRequest(objphasehelper, tr_3, new List<MsgType>() { MsgType.SpecificRequest }, MsgDecodedEnum.MAXIMUM_POWER, 28);
                testobj.AddTest(tr_3);
                // The RENEGOTIATE specific request is checked against 1, the change count named in
                // tr_4.
                m_ObjComm.objhelper.ValidateSpecificRequest(objphasehelper, tr_4, new List<MsgType>() { MsgType.SpecificRequest },MsgDecodedEnum.RENEGOTIATE, 1);
                testobj.AddTest(tr_4);
            }
            else
            {
                tr_1.UpdateTestDesc("BSUT couldnot enter into power transfer phase,Verify the setup and re-run it again.");
                tr_1.UpdateTestResult(TestResult.WARNING);
                testobj.AddTest(tr_1);
            }
            return result;
        }
    }
}
