/*
 * Runs the same authentication error flow as its sibling case on coil PTx01, overriding the
 * request AccReq field with 3 and passing 2 as the last StartTestCase_V_1_3 argument. For a
 * selected test it configures the run, enables caching, kicks and places the PTx, waits for
 * messages, stores them in a QIvalidationhelper and disables caching. Start_Service and
 * Stop_Service bracket every call.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_3_PTX_APX_CRT_IRE_CHA_002 : iTestCase
    {

        #region "User defined Methods"
        //This method is to execute the TD_1.1.3_PTX_APX_CRT_IRE_CHA_002
        /*
        1.	Configure version to 14
        2.	Configure ACC_REQ to 3 via scripting
        3.	Check whether PTx sends PRU_Alert messages after every every 30min
        */
        public bool ExecuteTestcase()
        {
           
            bool testResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            //if test is not selected by user then skip the test execution
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                this.ObjComm.objTester.CoilSelection(CoilType.PTx01, false);
                // The first argument stays 10 as in the related case; only the last argument, 2,
                // differs.
                this.ObjComm.StartTestCase_V_1_3(10, CoilType.PTx01, SectionID.NA, false, true, null, false, -1, true, 0, false, false, 2);
                // Applied after the test start and before the kick so the PTx sees the value 3
                // when it is kicked and placed.
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_1_Authentication_Request_AccReq, 3);
                // Enabled ahead of the kick and disabled after the messages are stored, so the
                // cached window spans the whole exchange.
                this.ObjComm.objTester.EnableCaching(true);
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_Kick, CoilType.aFE1);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_PLACE, CoilType.PTx01);
                // Waits up to the ten-minute delay before Getupdatedmsgs is read.
                this.ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //VALIDATIONS

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTx01));


                this.ObjComm.objTester.EnableCaching(false);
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
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> validationmsgs = new List<StatusMessageElement> { };

            return new StatusMessage(validationmsgs);
        }
        #endregion
        #region "Properties"
        /// <summary>
        /// Must be set before ExecuteTestcase, which reads TestId and the selection flag through
        /// it.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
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
        public TD_1_1_3_PTX_APX_CRT_IRE_CHA_002()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

    }
}
