using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_3_PTX_APX_CRT_xxx_xx2 : iTestCase
    {

        #region "User defined Methods"
        //This method is to execute the TD_1.1.3_PTX_APX_CRT_xxx_xx2
        /*
        1.	Configure version to 15
        2.	Configure ACC_REQ to 1 as following through scripting
        a.	Attach AFE1 and AFE2 to both cob1 and cob2  of position and start the test
        b.	Provide Authentication Request message with overrides with "tag_id_authentication":64 validates the ID which is assigned to AFE2
        c.	Provide Authentication Request message with overrides with "tag_id_authentication":61 validates the Diagnostic tool ID
        d.	Provide an Authentication Request message and expect Authentication Response message as "status":0 

        */
        public bool ExecuteTestcase()
        {
           
            bool testResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            //if test is not selected by user then skip the test execution
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // The coil is chosen before sequence 12 starts, so the sequence runs on PTx01.
                this.ObjComm.objTester.CoilSelection(CoilType.PTx01, false);
                // The final argument is -1, the same as the sibling case that also runs sequence
                // 12.
                this.ObjComm.StartTestCase_V_1_3(12, CoilType.PTx01, SectionID.NA, false, true, null, false, -1, true, 0, false, false, -1);
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_3_Authentication_Response_CertStatus, 0x40); //cert status bit=01;6=1=denied
                // The tag id is 3 here, while the sibling case that runs sequence 12 uses 7.
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_1_Authentication_Request_TagId, 3);
                // A response status of 0 is set, while the sibling case sets 0xc0. All three
                // fields are written before the kick.
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_3_Authentication_Response_Status, 0);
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
        public TD_1_1_3_PTX_APX_CRT_xxx_xx2()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

    }
}
