/*
 * Runs one authentication error scenario on coil PTx01 through the tester communication object and
 * keeps the captured messages for later validation. The service is opened and closed on every
 * call, while the coil setup, field overrides, kick, place and message wait run only for a
 * selected test. testCase must be assigned before ExecuteTestcase, since its TestId and selection
 * flag are read first.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_2_PTX_XXX_YYY_ZZZ_002 : iTestCase
    {

        #region "User defined Methods"
        //This method is to execute the FD_TD_1.1.2_PTX_XXX_YYY_ZZZ_002
        /*
        1.	Configure MFG to DE6.3.8.1 version and verify
        2.	Provide Authentication Request message with hwc_type=0x00
        3.	Provide Authentication Request message with Reserved Bits
        4.	Check that PTx responds with Authentication Response message
        */
        public bool ExecuteTestcase()
        {
           
            bool testResult = false;
            // Opened before the selection check, so this call and the matching Stop_Service run
            // even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            //if test is not selected by user then skip the test execution
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                this.ObjComm.objTester.CoilSelection(CoilType.PTx01, false);
                // The coil is selected before the test starts so the run targets PTx01; this case
                // passes 11 as the first argument and 2 as the last.
                this.ObjComm.StartTestCase_V_1_3(11, CoilType.PTx01, SectionID.NA, false, true, null, false, -1, true, 0, false, false, 2);
                
                // Both overrides are set after the test start and before the kick, so they are in
                // place when the PTx is kicked and placed: the request measurement error field is
                // set to 0 and the response cert status to 0x10.
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_1_Authentication_Request_MeasurementError, 0);
                this.ObjComm.objTester.AuthenticationFieldsConfiguration(MsgDecodedEnum.DE6_4_2_3_Authentication_Response_CertStatus, 0x10);
              
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_Kick, CoilType.aFE1);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_PLACE, CoilType.PTx01);
                // Blocks for up to the ten-minute delay while collecting messages, after which
                // Getupdatedmsgs supplies what was gathered.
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
        /// Builds the StatusMessage passed to waitforvalidMsgs, here from an empty element list.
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
        public TD_1_1_2_PTX_XXX_YYY_ZZZ_002()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Created here so the Add in ExecuteTestcase has a list to append to; each selected
            // run appends one helper.
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

    }
}
