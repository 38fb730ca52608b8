/*
 * Runs one illegal-ADC scenario in two stages that share the three properties. ExecuteTestcase
 * starts the service and, only when the case is selected, sends the Illegal_ADC_AUTH payload,
 * starts and stops the timer around a wait, waits for one ADC packet and appends the capture as a
 * QIvalidationhelper. It then stops the service whether or not the case was selected. ValidateTest
 * grades only the first stored capture, through Validate812, and skips grading in manual mode, so
 * ExecuteTestcase must run first.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using QiDataModel.QITestCases;
using TeldeVio;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that sends an illegal ADC/auth packet and leaves grading to the shared Validate812
    /// routine.
    /// </summary>
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_014 : iTestCase
    {
        /// <summary>
        /// Must be set before either stage runs, since both read TestId and TestResultObject from
        /// it without a null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #region iTestCase Members
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_014()
        {
            // Each instance gets its comm object here, and the setter below can replace it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
         }
        public bool ExecuteTestcase()
        {
            bool b_RetVal = false;
            // Started before the selection check and stopped at the end on both paths, so an
            // unselected case still opens and closes the service.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> templist = new List<byte>();
                // Payload bytes come entirely from the Illegal_ADC_AUTH decode; the new list above
                // is discarded.
                templist = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_ADC_AUTH, -1);
                ObjComm.StartTestCase_V_1_3(2, CoilType.Run, SectionID.section7, false, true, templist);
                ObjComm.Pol_UserInteractions(TestAction.StartTimer, CoilType.Run, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopTimer, CoilType.Run, true, true);
                // Blocks until the single ADC element from AddStatusMsgs is met or the one-minute
                // delay parameter runs out, polling at 10.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Each run appends a capture, but ValidateTest reads only index 0, so a later run
                // on the same instance is not graded.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Run));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // b_RetVal is never assigned, so this returns false on every path.
            return b_RetVal;
        }
        public bool ValidateTest()
        {
            bool b_RetVal = false;
            // In manual mode no grading happens and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    b_RetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result Validate812 left on the result object, so the
                    // top-level status matches it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Information);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }

            }
            return b_RetVal;
        }
        /// <summary>
        /// Results are written by Validate812 directly into the case's result object; qITest and
        /// the local results here are not used.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool b_RetVal = false;
            try
            {
                QITestResult adctest = new QITestResult("TD_8_1_2 : Verify ADC packet");
                QITestResult tterm = new QITestResult("TD_8_1_2 : Verify T-terminate",1);
                double t_temp = 0;
                // Uses subtype 2 decoded as Authenticated; a thrown exception is only logged,
                // leaving the result as Validate812 left it.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.AuxiliaryDataControl, 2, MsgDecodedEnum.Authenticated);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MsgCategory, testCase.TestId + " --> ValidateTest()" + ex);
            }
            // Returns false whether Validate812 succeeds or throws.
            return (b_RetVal);
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> objStatusMessageElementlist = new List<StatusMessageElement>();

            // The single wait condition expects one AuxiliaryDataControl message decoded by
            // Reason, with texts for the received and not-yet-received states.
            StatusMessageElement ADC = new StatusMessageElement(MsgType.AuxiliaryDataControl, false, 1, MsgDecodedEnum.Reason);
            ADC.strReceivedExpData = "Tester sent ADC packet.";
            ADC.strNotreceivedExpData = "Tester yet to send ADC packet!";
            objStatusMessageElementlist.Add(ADC);

            return new StatusMessage(objStatusMessageElementlist, 1);
        }
        #endregion
    }
}
