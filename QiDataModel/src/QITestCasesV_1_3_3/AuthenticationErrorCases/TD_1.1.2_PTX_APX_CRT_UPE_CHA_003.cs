using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_2_PTX_APX_CRT_UPE_CHA_003 : iTestCase
    {

        #region "User defined Methods"
        //This method is to execute the TD_1.1.2_PTX_APX_CRT_UPE_CHA_003
        /*
        1.	Configure MFG to DE6.3.8.1 version and verify
        2.	Configure the time authentication window
        3.	Configure to command Send PRU_Alert message every 30 secs
        4.	Send Authentication Request message
        5.	Configure AFE2 to transmit undervoltage(80) PRU_Alert message periodically and observe
        6.	Configure simultaneously both undervoltage and overvoltage alert messages
        7.	Kick PTU
        8.	Check PRU_Alert messages after every 30s
        */
        public bool ExecuteTestcase()
        {
           
            bool testResult = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            //if test is not selected by user then skip the test execution
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // The coil is chosen before the scripted sequence starts, so the sequence runs on
                // PTx01.
                this.ObjComm.objTester.CoilSelection(CoilType.PTx01, false);
                // Sequence 9 is started with final argument 3. Cases that share a sequence number
                // differ only in this final argument, so keep it unique among them.
                this.ObjComm.StartTestCase_V_1_3(9, CoilType.PTx01, SectionID.NA, false, true, null, false, -1, true, 0, false, false, 3);
                // Caching is switched on before the kick, so messages sent in reply to the kick
                // are kept for Getupdatedmsgs.
                this.ObjComm.objTester.EnableCaching(true);
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_Kick, CoilType.aFE1);
                // The 500 ms pause keeps the kick on aFE1 and the placement on PTx01 as two
                // separate events.
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.E_PTX_PLACE, CoilType.PTx01);
                // This waits up to the ten-minute delay. AddStatusMsgs supplies no expected
                // elements, so there is nothing to match early.
                this.ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //VALIDATIONS

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTx01));


                // Caching is switched off only after the cached messages have been copied into the
                // validation helper.
                this.ObjComm.objTester.EnableCaching(false);
            }
            //To stop the communication channel
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);


            return testResult;
        }

        /// <summary>
        /// This always returns false as written.
        /// </summary>
        public bool ValidateTest()
        {
            bool testResult = false;

            return testResult;
        }
        /// <summary>
        /// The list is empty, so the wait in ExecuteTestcase carries no expected message elements.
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
        public TD_1_1_2_PTX_APX_CRT_UPE_CHA_003()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

    }
}
