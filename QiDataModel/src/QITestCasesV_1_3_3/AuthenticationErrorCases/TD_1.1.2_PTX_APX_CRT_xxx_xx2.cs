using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_2_PTX_APX_CRT_xxx_xx2 : iTestCase
    {

        #region "User defined Methods"
        //This method is to execute the TD_1.1.2_PTX_APX_CRT_xxx_xx2
        /*
        1.	Configure MFG to DE6.3.8.1 version and verify
        2.	Send Authentication Request and check whether PTx responds with Authentication Response with yy as 01,02,06,23,31,32,34,41,42,51,71,72,81
        3.	Check here authentication status is zero where the failures are related to all except 34, 41, 42, 51
        4.	Check here authentication status is 0x01 where the failures are related to 34, 41, 42, 51

        */
        public bool ExecuteTestcase()
        {
           
            bool testResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            //if test is not selected by user then skip the test execution
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // The coil is chosen before sequence 11 starts, so the sequence runs on PTx01.
                this.ObjComm.objTester.CoilSelection(CoilType.PTx01, false);
                // Sequence 11 is started with final argument 1. Its siblings with the same
                // sequence use 2 and 3.
                this.ObjComm.StartTestCase_V_1_3(11, CoilType.PTx01, SectionID.NA, false, true, null, false, -1, true, 0, false, false, 1);
                // 0x40 is 64 decimal. It must be set before the kick so the response built for the
                // device carries it.
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_3_Authentication_Response_CertStatus, 0x40); //cert status bit=01;6=1=denied
                // Caching is not switched on in this case before the kick.
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_Kick, CoilType.aFE1);
                // The 500 ms pause keeps the kick on aFE1 and the placement on PTx01 as two
                // separate events.
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_PLACE, CoilType.PTx01);
                // This waits up to the ten-minute delay with no expected elements from
                // AddStatusMsgs.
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
        public TD_1_1_2_PTX_APX_CRT_xxx_xx2()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

    }
}
