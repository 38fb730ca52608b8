using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_4_PTX_APX_CRT_xxx_xx3 : iTestCase
    {

        #region "User defined Methods"
        //This method is to execute the FD_TD_1.1.4_PTX_APX_CRT_xxx_xx3
        /*
        1.	Configure version to 16
        2.	Configure ACC_REQ to 0x00 via scripting
        3.	Kick PTx and check if PTx sends PRU_Alert messages with increased authentication interval=60mins
        a.	Provide Authentication Request message with overrides with "tag_id_authentication":0
        b.	Provide Authentication Request message with overrides with "tag_id_authentication":6. Expect Authentication Response message as "status":192

        */
        public bool ExecuteTestcase()
        {
           
            bool testResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            //if test is not selected by user then skip the test execution
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                this.ObjComm.objTester.CoilSelection(CoilType.PTx01, false);
                // Sequence 13 is started with final argument 1. Its sibling with the same sequence
                // uses 2.
                this.ObjComm.StartTestCase_V_1_3(13, CoilType.PTx01, SectionID.NA, false, true, null, false, -1, true, 0, false, false, 1);
                // 0x06 is 6 decimal. Both cases on sequence 13 use the same tag id, so only the
                // status below tells them apart.
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_1_Authentication_Request_TagId, 0x06);
                // A response status of 0 is set here, while the sibling case sets 0x10, which is
                // 16.
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_3_Authentication_Response_Status, 0);
                // Both fields must be set before the kick, so the first exchange carries them.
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
        public TD_1_1_4_PTX_APX_CRT_xxx_xx3()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

    }
}
