/*
 * Drives one tester run and grades the captured traffic for the Control Error count in power
 * transfer. ExecuteTestcase starts the service. If the case is selected, it starts the test case,
 * removes the power signal, waits 500, reapplies it and waits on the status message from
 * AddStatusMsgs. It then stores the captured messages as one helper in qIvalidationhelpers.
 * ValidateTest reads only the first stored helper and adds a single sub-result to the test's
 * result object. testCase must be assigned before either call, and ExecuteTestcase must run first
 * or validation records a failure.
 */
using AppFrameWork;
using TeldeVio;
using Microsoft.Win32;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_4_2_TEST_PTX_CPX_POW_S11_CEX_002 : iTestCase
    {
        #region Private Variables


        /// <summary>
        /// Comm config obtained from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor;
        /// every tester call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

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


        private TestCaseDetails testObj = null;
        /// <summary>
        /// Capture store: ExecuteTestcase appends one entry per run, but ValidateTest only reads
        /// entry 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        public TD_8_4_2_TEST_PTX_CPX_POW_S11_CEX_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region  INTERFACE METHODS


        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            ObjComm.Start_Service(testCase.TestId);

            // An unselected case still starts and stops the service but stores nothing, so the
            // parameterless ValidateTest later finds an empty list and fails the case.
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY_COIL, SectionID.QiV1_2, false, true);
                ObjComm.Pol_UserInteractions(TestAction.RemovingPowerSignal, CoilType.PRIMARY_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ApplyingPowerSignal, CoilType.PRIMARY_COIL);
                // Waits on the status element from AddStatusMsgs, bounded by the one-minute timing
                // parameter, before Getupdatedmsgs collects the capture.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return functionReturnValue;
        }

        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            // In manual mode nothing is validated and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The outcome is carried by the sub-results added to TestResultObject; the
                    // inner method returns false on every path.
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return functionReturnValue;
        }
        #endregion

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            QITestResult qi_Testresult1;


            try
            {
                qi_Testresult1 = new QITestResult("TD_8_4_2 : Verify Power Transfer Phase", 1);

                // A null phase means no power transfer phase was captured, and the sub-result
                // fails in the else branch.
                QIPhaseControl _pt_ph = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0);
                if (_pt_ph != null)
                {
                    // Swaps in the power transfer phase holding the most Control Error packets, so
                    // the count below comes from that phase rather than the first one found.
                    _pt_ph = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ControlError);
                    if (_pt_ph.qIMsgs.FindAll(x => x.msgType == MsgType.ControlError).Count > 1)
                    {
                        // More than one CE packet fails the sub-result.
                        qi_Testresult1.UpdateTestResult(TestResult.FAIL);
                        qi_Testresult1.UpdateTestDesc("Tester sent second Control error packets");
                    }
                    else
                    {
                        // A phase with zero Control Error packets also lands here and passes.
                        qi_Testresult1.UpdateTestResult(TestResult.PASS);
                        qi_Testresult1.UpdateTestDesc("Tester unable to send 2 Control error packet");
                    }
                    qITest.AddTest(qi_Testresult1);
                }
                else
                {
                    qi_Testresult1.UpdateTestResult(TestResult.FAIL);
                    qi_Testresult1.UpdateTestDesc("BSUT couldnot enter Power Transfer Phase.");
                    qITest.AddTest(qi_Testresult1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; a sub-result not yet added when one is thrown is
                // dropped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Errors, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return functionReturnValue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessageElementlist = new List<StatusMessageElement>();
            StatusMessageElement objStatMsgDtl1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ModelName, null);
            objStatMsgDtl1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            objStatMsgDtl1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMessageElementlist.Add(objStatMsgDtl1);


            // The count 1 matches the single element in the list.
            return new StatusMessage(StatusMessageElementlist, 1);
        }
    }
}
