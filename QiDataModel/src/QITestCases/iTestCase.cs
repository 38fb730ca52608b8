/*
 * Contract for a test case: it is given a comm configuration, runs through ExecuteTestcase and
 * reports through ValidateTest.
 */
using System.Collections.Generic;

namespace QiDataModel.QITestCases
{
    public interface iTestCase
    {
        bool ExecuteTestcase();
        bool ValidateTest();
        QI_TesterCommCfg ObjComm { set; }
        TestCaseDetails testCase { get; set; }
        List<QIvalidationhelper> qIvalidationhelpers { get; set; }
    }
}
