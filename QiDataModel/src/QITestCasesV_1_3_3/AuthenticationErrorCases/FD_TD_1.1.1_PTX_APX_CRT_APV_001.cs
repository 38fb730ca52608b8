using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_1_PTX_APX_CRT_APV_001 : iTestCase
    {

        #region "User defined Methods"
        //This method is to execute the FD_TD_1.1.1_PTX_APX_CRT_APV_001
        /*
        1.	Configure MFG to DE6.3.8.1 versions
        2.	Provide Authentication Request with measurement error as disable
        3.	Check whether PTx sends PRU_Alert messages when value(80) is out of window
        4.	Now change the test to send overvoltage alert messages(96)
        5.	Check whether PTx sends PRU_Alert messages when value(96) is out of window
        */
        public bool ExecuteTestcase()
        {
           
            bool testResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            //if test is not selected by user then skip the test execution
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // The coil is chosen before sequence 1 starts, so the sequence runs on PTx01.
                this.ObjComm.objTester.CoilSelection(CoilType.PTx01, false);
                // The final argument is -1 here, while the other cases pass a positive value.
                this.ObjComm.StartTestCase_V_1_3(1, CoilType.PTx01, SectionID.NA, false, true, null, false, -1, true, 0, false, false, -1);

                // No authentication field is set and caching is never switched on in this case.
                // Only messages gathered by the default path reach Getupdatedmsgs.
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_Kick, CoilType.aFE1);
                // The 500 ms pause keeps the kick on aFE1 and the placement on PTx01 as two
                // separate events.
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_PLACE, CoilType.PTx01);
                // This waits up to the ten-minute delay. AddStatusMsgs gives no expected elements.
                this.ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //VALIDATIONS

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTx01));


            
            }
            //To stop the communication channel
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);


            return testResult;
        }

        public bool ValidateTest()
        {
            bool testResult = false;

            return testResult;
        }
        /// <summary>
        /// The list is empty, so no expected elements are passed to the wait.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> validationmsgs = new List<StatusMessageElement> { };

            return new StatusMessage(validationmsgs);
        }
        #endregion
        #region "Properties"
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// The setter accepts null, and a null list makes the Add in ExecuteTestcase throw.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion
        #region "Private Data Members"
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;


        #endregion
        #region "Constructor"
        /// <summary>
        /// This initializes the private data members
        /// </summary>
        public TD_1_1_1_PTX_APX_CRT_APV_001()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

    }
}
