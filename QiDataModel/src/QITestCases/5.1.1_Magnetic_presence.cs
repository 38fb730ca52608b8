/// This file is part of Test Case Name ( TD_5_1_1_Magnetic_presence ) and related functionality to execute (  Magnetic_presence Test Method)
/// The test method implemeted as per the : WPC_Qi_TestDefinition_Compliance & LPD_v1_0_2_for_Bplus_and_Eplus
///
/// refer below headers for more details 
///  WPC_Qi_EtG_Definition_of_Tests_for_BPP_EPP_v1.21.pdf  : Refer Table of figure 34 
///
/// A magnetic field viewing film is placed over the active area of the BSUT and the operator reports whether the field is present.
using System;
using System.Collections.Generic;
using TeldeVio;



using Newtonsoft.Json;
using AppFrameWork;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Manual test case: the operator judges field presence with the viewing film and picks PASS or
    /// FAIL. No measurement is taken.
    /// </summary>
    public class TD_5_1_1_Magnetic_presence : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        public TD_5_1_1_Magnetic_presence()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bResult = false;
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Clears the tester's previous test case so that none of its state carries into
                // this manual check.
                ObjComm.objTester.ClearPrevTestCase();
                QITestResult qITestResult = new QITestResult("TD_5_1_1 : Test for BSUT", 1);

                WebUIMessageReply webUIMessageReply = FWAppObj.FWHost.ShowMessage("Please Place the magnetic field viewing film over the active area of BSUT.", "MagneticPresenceTestCase.png", ModuleHelper.AppName,
               new List<string>
               {
                        "PASS",
                        "FAIL"
                   });
                TestResult testResult;
                // The reply is parsed into the TestResult enum. If the text does not parse,
                // TryParse leaves testResult as the enum's default value, and that default is
                // recorded.
                Enum.TryParse(webUIMessageReply.SelectedComboBoxValue, out testResult);
                qITestResult.TestResult = testResult;
                if (qITestResult.TestResult == TestResult.PASS)
                    qITestResult.UpdateTestDesc("", -1);
                else
                    qITestResult.UpdateTestDesc("", -1);
                testCase.TestResultObject.AddTest(qITestResult);
            }

            return bResult;
        }



        /// <summary>
        /// There is nothing to validate automatically, because the result was already set from the
        /// operator's choice.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            return bResult;
        }

        public bool ValidateTest(QITestResult qITest)
        {
            bool bResult = false;

            return bResult;
        }

    }
}
