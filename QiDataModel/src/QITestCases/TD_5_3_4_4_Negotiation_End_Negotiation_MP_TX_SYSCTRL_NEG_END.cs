/*
 * Runs an extended power profile negotiation compliance subtest and collects its capture for
 * validation. ExecuteTestcase starts the service, drives the one selected subtest, stores the
 * captured messages in a QIvalidationhelper tagged TC1, and stops the service. ValidateTest later
 * routes that helper to ValidateSubtest1 by its tag. The helper list is shared between the two
 * calls, so execution must come first; an empty list marks the whole test INCOMPLETE.
 * AddStatusMsgs defines the two prompts, Identification then Specific Request, that the wait step
 * watches for.
 */
#region Using_Directives
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
#endregion

namespace QiDataModel.QITestCases
{
    public class TD_5_3_4_4_Negotiation_End_Negotiation_MP_TX_SYSCTRL_NEG_END : iTestCase
    {
        #region #Declarations

        #region #Variables

        #region # QI_TesterCommCfg Object

        /// <summary>
        /// Tester link from the shared factory call; ObjComm exposes the same object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        #endregion # QI_TesterCommCfg Object

        #region # Test case Object

        /// <summary>
        /// Gets or sets the test case.
        /// </summary>
        /// <value>The test case.</value>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// _qivalidation
        /// </summary>        
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion # Test case Object

        #endregion #Variables

        #region #Properties

        /// <summary>
        /// Gets or sets the test case.
        /// </summary>
        /// <value>The test case.</value>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets or sets the object comm.
        /// </summary>
        /// <value>The object comm.</value>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Gets or sets the qi validationhelpers.
        /// </summary>
        /// <value>The qi validationhelpers.</value>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion #Properties

        #endregion #Declarations

        #region #Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TD_5_3_4_4_Negotiation_End_Negotiation_MP_TX_SYSCTRL_NEG_END"/> class.
        /// </summary>
        public TD_5_3_4_4_Negotiation_End_Negotiation_MP_TX_SYSCTRL_NEG_END()
        {
            // Each instance gets a fresh empty capture list, so only this instance's runs are
            // validated.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion #Constructor

        #region #Methods

        #region # Execute Test Case

        /// <summary>
        /// Executes the test case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Never set to true; results are written into the test result objects, not returned.
            bool IsSuccess = false;

            // Base power profile units skip all tester traffic and receive a single NA result.
            if (QIHelper._dutProfile == DutProfile.EXTENDED_POWER_PROFILE)
            {
                // potentialPower cast to int of 6 or less (e.g. 5) selects TPR_2; 7 or more keeps
                // the thermal 15W coil.
                CoilType coilnumber = CoilType.TPR_THERMAL_PP_15W;
                if ((int)ModuleHelper.potentialPower <= 6)
                    coilnumber = CoilType.TPR_2;
                #region Test Case 1

                // Start_Service and Stop_Service sit inside the selection check, so nothing is
                // started when TestList is empty or entry 0 is unselected.
                if (testCase.TestResultObject.TestList.Count > 0)
                {
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        ObjComm.Start_Service(testObj.TestId, null, false);
                        ObjComm.StartTestCase(19, 1, coilnumber, false, true);
                        // The 5W light load on TPR_1A is removed before the light load on the
                        // chosen coil is applied, matching the order used in the remove-power
                        // test.
                        ObjComm.Pol_UserInteractions(TestAction.Remove_5W_LightLoad, CoilType.TPR_1A, true); 
                        ObjComm.Pol_UserInteractions(TestAction.ApplyLightLoad, coilnumber, true);
                        // The wait gets the five-minute delay parameter and the two-element prompt
                        // set; the capture from Getupdatedmsgs is then tagged TC1.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_END_TC1, coilnumber));
                        ObjComm.Stop_Service(testObj.TestId, null, false);
                    }

                    #endregion Test Case 1

                }
            }
            else
            { 
                // The description names base power profile units, as the NA reason shown to the
                // user.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return IsSuccess;
        }

        #endregion # Execute Test Case


        #region # ValidateTest

        /// <summary>
        /// Validates the test().
        /// </summary>
        public bool ValidateTest()
        {
            bool isSuccess = false;

            try
            {

                #region TD_5_3_4_4_MP_TX_SYSCTRL_NEG_END_TC1 

                // No captured helpers means the run produced nothing to judge, so one INCOMPLETE
                // result is written for the whole test.
                if (qIvalidationhelpers.Count > 0)
                {
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        // Only TC1-tagged helpers are routed; helpers with any other tag are
                        // ignored here.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_END_TC1)
                        {
                            // The result entry is found by m_SubtestEnum, not by position, so list
                            // order does not matter.
                            QITestResult testActions = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_NEG_END_TC1);
                            ValidateSubtest1(testActions, qIvalidationhelpers[i]);
                        }
                    }

                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

                #endregion TD_5_3_4_4_MP_TX_SYSCTRL_NEG_END_TC1 
            }
            catch (Exception err)
            {
                // Exceptions are logged with the class name as prefix and otherwise swallowed; the
                // method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessage, "TD_5_3_4_4_Negotiation_End_Negotiation_MP_TX_SYSCTRL_NEG_END-> ValidateTest()" + err);
            }

            return isSuccess;
        }

        #endregion # ValidateTest

        #region #ValidateSubTests

        /// <summary>
        /// Validates the sub test1().
        /// </summary>
        /// <returns></returns>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool IsSuccess = false;
            QITestResult powerTransferPhase = new QITestResult("TD_5_3_4_4 : Verify Power Transfer Phase", 1);
            QITestResult negotiationPhase = new QITestResult("TD_5_3_4_4 : Verify Negotiation Phase", 2);
            QITestResult srqPacket = new QITestResult("TD_5_3_4_4 : Verify SRQ/fsk data packet", 3);

            if (qIvalidationhelper.qIMsgs.Count > 0)
            {
            }
            else
            {
            }
            return IsSuccess;
        }

        /// <summary>
        /// Builds two prompt elements in order: first Identification, for established
        /// communication, then Specific Request.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsg = new List<StatusMessageElement>();
            StatusMessageElement qiPhase = new StatusMessageElement(MsgType.Identification, false);
            qiPhase.strReceivedExpData = "Tester established Communication with BSUT.";
            qiPhase.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsg.Add(qiPhase);
            // Unlike the first element, this one is built with true and 2, and the StatusMessage
            // below also receives 2.
            StatusMessageElement qiPhase_2 = new StatusMessageElement(MsgType.SpecificRequest, true, 2);
            qiPhase_2.strReceivedExpData = "Tester sent Specific Request data packet";
            qiPhase_2.strNotreceivedExpData = "Tester yet to send Specific Request data packet, please adjust the coil!";
            statusMsg.Add(qiPhase_2);
            return new StatusMessage(statusMsg, 2);
        }

        #endregion #ValidateSubTests

        #endregion #Methods

    }
}
