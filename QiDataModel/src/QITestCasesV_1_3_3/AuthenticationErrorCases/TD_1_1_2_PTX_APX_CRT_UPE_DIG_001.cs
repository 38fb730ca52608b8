/*
 * Runs one capture on the mutual coil and keeps the received messages for later grading.
 * ExecuteTestcase opens the service for the test's id. If the test is selected, it selects the
 * mutual coil, starts the tester in QiSleep mode for section 6.6.2, and drives two user
 * interactions with message caching on. It then waits for messages against the expectation built
 * by AddStatusMsgs and stores the capture in qIvalidationhelpers. In every case it closes the
 * service, and both ExecuteTestcase and ValidateTest return false.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3_3.AuthenticationErrorCases
{
    public class TD_1_1_2_PTX_APX_CRT_UPE_DIG_001 : iTestCase
    {
        #region Variables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Properties

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion


        #region constructor
        public TD_1_1_2_PTX_APX_CRT_UPE_DIG_001()
        {
            // The comm object and an empty list are made here, so ExecuteTestcase can add to
            // qIvalidationhelpers at once. testCase is still null and must be assigned before
            // ExecuteTestcase reads its TestId and TestResultObject.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }



        #endregion
        #region QiValidation methods

        public bool ExecuteTestcase()
        {
            bool bTestCaseResult = false;
            // Start_Service and Stop_Service use the same TestId string and bracket the run; the
            // stop also runs when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.Mutual, false);
                ObjComm.StartTestCase_V_1_3((int)TestMode.QiSleep, CoilType.Mutual, SectionID.Sect_6_6_2, false, true,
                                        null, false, -1, true, 0,
                                        false, false, 1);
                ObjComm.Pol_UserInteractions(TestAction.TestSupport_3, CoilType.Single);
                // Caching is switched on between the two interactions, with a 500 ms pause before
                // the second, and is switched off only after the capture has been stored.
                ObjComm.objTester.EnableCaching(true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.TestSupport_2, CoilType.Mutual);
                // The wait is given the 10-minute delay parameter and the current firmware update
                // count; whatever it collected is then wrapped in one helper tagged Mutual with no
                // compliance subtest.
                ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Mutual));
                ObjComm.objTester.EnableCaching(false);
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bTestCaseResult;
        }
        public bool ValidateTest()
        {
            return false;
        }
        public StatusMessage AddStatusMsgs()
        {
            #region Expected Statusmessages
            List<StatusMessageElement> lstExpmsgs = new List<StatusMessageElement>();

            // The expected list is left empty, so the returned status message carries no message
            // types to wait for; the count argument is 1.
            StatusMessage objStatusMessage = new StatusMessage(lstExpmsgs, 1);
            #endregion
            return objStatusMessage;
        }

        #endregion
    }
}
