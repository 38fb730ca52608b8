/*
 * Runs one test case on the TX coil. It starts a tester sequence chosen by
 * AdditionalTestcasesEnum_V_1_3.EPT_RST, waits for an EndPowerTransfer message, keeps the captured
 * messages, and later checks them with Validate812. ExecuteTestcase has to run before
 * ValidateTest, because it fills qIvalidationhelpers and ValidateTest reads only the first entry.
 * Both public methods return false on every path, so the verdict is read from
 * testCase.TestResultObject.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_010 : iTestCase
    {
        #region Properties


        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set { m_ObjComm = value; }

        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }



        #endregion

        public TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_010()
        {
            // Because the list starts empty, ValidateTest on a fresh instance reports ERROR until
            // ExecuteTestcase has captured a run.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        #region Methods



        public Boolean ExecuteTestcase()
        {
            Boolean Retvalue;
            Retvalue = false;

            // Start_Service and Stop_Service bracket the run with the same TestId string, and both
            // are called even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> rc;
                // The bytes decoded from EPT_RST reach StartTestCase_V_1_3 as rc; every other
                // argument there is a fixed literal.
                rc = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_RST);

                ObjComm.StartTestCase_V_1_3(1, CoilType.TX, SectionID.EPT_SUCCESS, false, true, rc, false);

                // sync with the other controls
                ObjComm.Pol_UserInteractions(TestAction.ApplyLoad, CoilType.TX, true, true);
                ObjComm.WaitFor(500, null, false, 0);
                ObjComm.Pol_UserInteractions(TestAction.Undefined, CoilType.TX, true, true);

                //wait for the final msgs
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());


                // Wraps the messages gathered during the wait with subtest NONE and the TX coil. A
                // repeat run on this instance appends a second entry, which ValidateTest does not
                // read.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return Retvalue;
        }

        public Boolean ValidateTest()
        {
            Boolean Retvalue;
            Retvalue = false;

            // In manual mode nothing is evaluated, the result object is left as it is, and false
            // is returned.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    Retvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when no run was captured, for example because the case was
                    // unselected, so the result becomes ERROR with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }

            return Retvalue;
        }

        public Boolean ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            Boolean Retvalue;
            Retvalue = false;
            try
            {

                QITestResult qiresultds = new QITestResult("TD_8_1_1 : Verify EPT/rst packet");

                QITestResult qiresulttterm = new QITestResult("TD_8_1_1 : Verify T-terminate", 1);

                // Validate812 is given the shared testCase.TestResultObject, and the caller then
                // re-applies that object's TestResult; 11 and SignalStrength are passed as given.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.EndPowerTransfer, 11, MsgDecodedEnum.SignalStrength);
            }

            catch (Exception e)
            {
                // The exception is logged with the TestId and not rethrown, so the caller still
                // re-applies whatever result the object holds.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.TraceDebug, testCase.TestId + " --> ValidateTest()" + e.ToString());
            }
            return Retvalue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SortedmsgList;
            SortedmsgList = new List<StatusMessageElement>();
            // This is the only expected message: an EndPowerTransfer with SignalStrength, with one
            // text for sent and one for not yet sent; waitforvalidMsgs receives it.
            StatusMessageElement item = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.SignalStrength, null);
            item.strReceivedExpData = "Tester sent EPT packet.";
            item.strNotreceivedExpData = "Tester yet to send EPT packet!";
            SortedmsgList.Add(item);
            return new StatusMessage(SortedmsgList, 1);
        }
        #endregion
    }

}
