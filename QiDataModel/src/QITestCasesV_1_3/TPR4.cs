/*
 * Runs the TPR4 sequence on the PRMA_A2 coil and asks the operator whether EPT packets were seen.
 * ExecuteTestcase starts the service and, only when the first sub-test is selected, clears the
 * previous test case, selects the coil, runs the sequence, waits for messages and stores them in
 * qIvalidationhelpers. ValidateTest reads that list, so it must run after ExecuteTestcase on the
 * same instance. The verdict is the operator's Yes/No answer, not the decoded messages.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    class TPR4 : QITestCases.iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;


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
       
        public TPR4()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool IsTestSucceded = false;
            // Started before the selection check, so Stop_Service below runs whether or not the
            // sub-test was selected.
            ObjComm.Start_Service("TPR4", null, false, 95);
            //if selected, run the test with PRMA coil
            if (testCase.TestResultObject.TestList[0].m_IsSelected)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.WaitFor(1000);
                //select PRMA coil
                ObjComm.objTester.CoilSelection(CoilType.PRMA_A2, true);
                ObjComm.WaitFor(1000);
                //run sequence.
                ObjComm.objTester.TPR4_Sequence();
                //Wait for messages, this will take ~1 minute, From initial power-up to BSUT stops,
                //as preconfigured validation phase has 40 Seconds.
                ObjComm.waitforvalidMsgs(10, 60, ObjComm.iFWmsupdateCount);
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.TPR4_SUB, CoilType.PRMA_A2));
            }
            ObjComm.Stop_Service("TPR4");
            return IsTestSucceded;
        }

        public bool ValidateTest()
        {
            bool IsTestSucceded = false;
            // Skipped entirely in manual mode. Otherwise the overall result is copied from the
            // first sub-test after it is graded.
            if (!ModuleHelper.IsManualMode)
            {
                IsTestSucceded = ValidateTest(testCase.TestResultObject.TestList[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestList[0].TestResult);
            }
            return IsTestSucceded;
        }

        public bool ValidateTest(QITestResult qITest)
        {
            bool IsTestSucceded = false;
            try
            {
                QITestResult testResult = new QITestResult("TPR4 : Testing", 1);
                // A non-empty list only means ExecuteTestcase captured a run. The messages
                // themselves are not inspected.
                if (qIvalidationhelpers.Count > 0)
                {
                    DialogResult d = FWAppObj.FWHost.ShowMessage("Have Tester sent EPT packets ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                    if (d == DialogResult.Yes)
                    {
                        testResult.UpdateTestDesc("EPT packets are observed");
                        testResult.UpdateTestResult(TestResult.PASS);
                    }
                    if (d == DialogResult.No)
                    {
                        testResult.UpdateTestDesc("EPT packets are not observed");
                        testResult.UpdateTestResult(TestResult.FAIL);
                    }
                    qITest.AddTest(testResult);
                }
                else
                {
                    // With no capture, the parent is marked FAIL and the empty "TPR4 : Testing"
                    // entry is still added, so the sub-test shows up in the results.
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("could not capture complete messages, verify the setup and rerun");
                    qITest.AddTest(testResult);                   

                }

            }
            catch (Exception tpr4)
            {
                // Exceptions are only logged, and ValidateTest still returns its default value.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "TPR4 --> ValidateTest()" + tpr4);
            }
            return IsTestSucceded;
        }



    }
}
