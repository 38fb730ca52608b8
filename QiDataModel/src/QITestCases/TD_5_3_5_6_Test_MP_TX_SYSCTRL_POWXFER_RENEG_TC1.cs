/*
 * Runs and scores one renegotiation compliance case for MP-profile units. ExecuteTestcase starts
 * the tester service and a test case, prompts the user to add a coil and start evaluation, and
 * waits until the conditions from AddStatusMsgsTC are met. It then stores the captured messages as
 * one QIvalidationhelper and stops the service. The parameterless ValidateTest must run after
 * that: it reads the first stored helper, looks for the renegotiation phase and records up to four
 * sub-results on the case's result object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_5_6_Test_MP_TX_SYSCTRL_POWXFER_RENEG_TC1 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Filled by ExecuteTestcase with one entry per run; the parameterless ValidateTest reads
        /// only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

 

        /// <summary>
        /// Takes the tester communication object from GetTesterCommCfgObject(false) and starts with
        /// an empty helper list, so ValidateTest has nothing to read until ExecuteTestcase has run.
        /// </summary>
        public TD_5_3_5_6_Test_MP_TX_SYSCTRL_POWXFER_RENEG_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Profile is checked before selection, so a non-MP unit is marked PASS as not applicable
        /// even when the case is not selected. Every path returns false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;

            if (QIHelper._dutProfile == AppFrameWork.DutProfile.MP)
            {
                //check if to run the test
                if (testCase.TestResultObject.m_IsSelected)
                {
                    //start the service
                    m_ObjComm.Start_Service(testObj.TestId, null,false, 95);

                    // A potentialPower that casts to an int above 6, for example 7, selects ValA9;
                    // 6 or less keeps ValA2. The chosen coil goes to StartTestCase, the
                    // start-evaluation prompt and the stored helper.
                    CoilType selectedCoiltype = CoilType.ValA2;
                    if ((int)ModuleHelper.potentialPower>6)
                    {
                        selectedCoiltype = CoilType.ValA9;
                    }
                    
                    m_ObjComm.StartTestCase(26, 1,selectedCoiltype, true, true, true);

                    //user needed events
                    m_ObjComm.Pol_UserInteractions(TestAction.ClickButton_AddCoil, CoilType.Val5V, true, true);
                    // The added coil is always Val5V, while evaluation starts with the selected
                    // coil.
                    m_ObjComm.Pol_UserInteractions(TestAction.ClickButton_StartEval, selectedCoiltype, true, true);

                    // wait for valid messages according to test case                
                    m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgsTC());

                    //check if testcase is skipped
                    if (ModuleHelper.IsSkip_testCase == true)
                    {
                        // After a skip the helper below is still added and the service still
                        // stopped; ValidateTest later turns NOT_RUN into SKIPPED.
                        testCase.TestResultObject.UpdateTestResult(TestResult.NOT_RUN);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);

                    }

                    qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, selectedCoiltype));

                    m_ObjComm.Stop_Service(testObj.TestId, null, false);
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);

            }
            return ret;
        }


        public bool ValidateTest()
        {
            bool ret = false;
            try
            {
                // In manual mode nothing is validated and the result stays as ExecuteTestcase left
                // it.
                if (!ModuleHelper.IsManualMode)
                {
                    QITestResult qiResult = testCase.TestResultObject;
                    if (qiResult.TestResult == TestResult.NOT_RUN)
                        qiResult.TestResult = TestResult.SKIPPED;                    
                    else
                    {
                        // If ExecuteTestcase never added a helper, index 0 throws
                        // ArgumentOutOfRangeException, which the catch below only logs.
                        ValidateTest(qiResult, qIvalidationhelpers[0]);
                        testCase.TestResultObject.UpdateTestResult(qiResult.TestResult);

                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Each later check depends on the earlier one. With no renegotiation phase only subResult1
        /// is added, as INCOMPLETE. If the renegotiation check does not pass, the two
        /// specific-request checks are neither run nor added.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;            

            QITestResult subResult1 = new QITestResult("5.3.5.6: Verify Power Transfer Phase", 1);
            QITestResult subResult2 = new QITestResult("5.3.5.6: Verify Renegotiation packet", 2);
            QITestResult subResult3 = new QITestResult("5.3.5.6: Verify Specific request_maximumPower(14w)", 3);
            QITestResult subResult4 = new QITestResult("5.3.5.6: Verify Specific request_Change Count(1)", 4);

            QIPhaseControl qiPhasectrl = null;
            // Searches the stored phase data for a Renegotiation phase holding a NEGO message with
            // a decoded QI version; null means none was captured.
            qiPhasectrl = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Renegotiation, MsgType.NEGO, -1, MsgDecodedEnum.MsgDecoded_QIVersion, false);

            if (qiPhasectrl != null)
            {
                subResult1.UpdateTestResult(TestResult.PASS);
                subResult1.UpdateTestDesc("BSUT entered into Renegotiation phase", -1);
                testobj.AddTest(subResult1);

                m_ObjComm.objhelper.ValidateRenegotiationPhase(qiPhasectrl, subResult2, new List<MsgType>() { MsgType.SPP });
                testobj.AddTest(subResult2);

                // Both specific-request checks expect SPP as the response type and compare one
                // decoded field against the given expected value.
                if (subResult2.TestResult == TestResult.PASS)
                {
                    m_ObjComm.objhelper.ValidateSpecificRequest(qiPhasectrl, subResult3, new List<MsgType>() { MsgType.SPP }, MsgDecodedEnum.MsgDecoded_MaxPower, 28, false);
                    testobj.AddTest(subResult3);
                    m_ObjComm.objhelper.ValidateSpecificRequest(qiPhasectrl, subResult4, new List<MsgType>() { MsgType.SPP }, MsgDecodedEnum.MsgDecoded_CC_FWcount, 1, false);
                    testobj.AddTest(subResult4);

                }
            }
            else
            {
                subResult1.UpdateTestDesc("BSUT couldnot enter into Renegotiation phase,Verify the setup and re-run it again.", -1);
                subResult1.UpdateTestResult(TestResult.INCOMPLETE);
                testobj.AddTest(subResult1);
            }

            return ret;
        }

        /// <summary>
        /// Builds the conditions waitforvalidMsgs tracks: element 1 waits for a control error
        /// packet, element 2 for a NEGO packet, each with the text shown while missing and once
        /// received.
        /// </summary>
        public StatusMessage AddStatusMsgsTC()
        {
            List<StatusMessageElement> statusmsgs = new List<StatusMessageElement>();
            StatusMessageElement stsmsObj = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MsgDecoded_QIVersion);
            stsmsObj.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            stsmsObj.strReceivedExpData = "Tester entered Power Transfer Phase";

            statusmsgs.Add(stsmsObj);
            StatusMessageElement stsmsObj1 = new StatusMessageElement(MsgType.NEGO, false, 2, MsgDecodedEnum.MsgDecoded_QIVersion);
            stsmsObj1.strNotreceivedExpData = "Tester Yet to receive Renotiation packet.";
            stsmsObj1.strReceivedExpData = "Tester Received ReNegotiation packet.";
            statusmsgs.Add(stsmsObj1);

            return new StatusMessage(statusmsgs, 4);
        }


    }
}
