/*
 * Runs and grades one user-interface check on the BSUT while power transfer is in progress.
 * ExecuteTestcase drives the shared tester connection through service start, coil placement,
 * confirmation and a message wait, then stores the captured messages in a QIvalidationhelper
 * tagged Test_27. ValidateTest runs afterwards and turns that capture into subtest results: a
 * skipped run or an empty capture becomes a warning, otherwise ValidateSubtest1 checks for a power
 * transfer phase and for regulation at 4.2 V. AddStatusMsgs supplies the prompts shown during the
 * wait. ExecuteTestcase must run first, because validation reads the first stored helper.
 */
using System;
using AppFrameWork;
using System.Collections.Generic;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// TD_5_4_5_User_interface_transfer_in_progress class implementation
    /// </summary>
    public class TD_5_4_5_User_interface_transfer_in_progress : iTestCase
    {
        /// <summary>
        /// Tester connection used by every step; the constructor fills it from
        /// QI_TesterCommCfg.GetTesterCommCfgObject, and the ObjComm property can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets, one appended per ExecuteTestcase run; validation reads only index
        /// 0, so a later run in the same instance adds an entry that is not graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// gets or sets testCase
        /// </summary>
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;

            }
            set
            {
                testObj = value;
            }

        }
        /// <summary>
        /// gets or sets ObjComm
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }
        /// <summary>
        /// gets or sets qIvalidationhelpers
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// constructor
        /// </summary>
        public TD_5_4_5_User_interface_transfer_in_progress()
        {
            // Both fields are set here, so the connection and the list exist before any other
            // call; testCase still has to be assigned by the caller before ExecuteTestcase or
            // ValidateTest.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Execute the current test based on the current setting.
        /// </summary>
        /// <returns>
        /// true for success and false otherwise
        /// </returns>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Perform the test, either using device or simulation file.
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                // Only the first entry's selection flag decides whether the test runs; an empty
                // TestList or an unselected first entry leaves no capture, which ValidateTest
                // later reports as a warning.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {

                    // Start_Service comes before StartTestCase and the operator prompts, and
                    // Stop_Service ends the sequence only after the captured messages have been
                    // read.
                    ObjComm.Start_Service(testCase.TestId);
                    ObjComm.StartTestCase(35, (int)CoilType.PTXDefaultCoil, (CoilType)CoilType.PTXDefaultCoil, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.PlaceCorrectly, CoilType.PTXDefaultCoil);
                    ObjComm.Pol_UserInteractions(TestAction.Confirm, CoilType.PTXDefaultCoil);
                    // Waits for the messages listed by AddStatusMsgs, passing the three-minute
                    // delay from QITimingParameters.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, 0, AddStatusMsgs());
                    // IsSkip_testCase is a static flag read after the wait; when it is set, the
                    // first subtest is marked SKIPPED here and ValidateTest later changes that to
                    // WARNING.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // Messages are collected after the wait and the skip check, so a helper is
                    // stored even for a skipped run.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_27));

                    ObjComm.Stop_Service(testCase.TestId);


                }
            }
            return retVal;
        }

        /// <summary>
        /// Validate the current test.
        /// </summary>
        /// <returns>
        /// return true for success false otherwise
        /// </returns>
        public bool ValidateTest()
        {
            bool retVal = false;
            QITestResult eachSubtest;

            try
            {
                // Find returns null when no entry carries Test_27; the dereference below then
                // throws a NullReferenceException, which the catch logs, and no result is written.
                eachSubtest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_27);

                if (qIvalidationhelpers.Count > 0)
                {
                    // A skipped run is set straight to WARNING through the property; its
                    // description stays the skip text written during execution.
                    if (eachSubtest.TestResult == TestResult.SKIPPED)
                    {
                        eachSubtest.TestResult = TestResult.WARNING;
                    }
                    else
                    {
                        ValidateSubtest1(eachSubtest);
                    }
                }
                else
                {
                    // With no capture only this subtest is marked, and ValidateSubtest1 is not
                    // called.
                    eachSubtest.UpdateTestResult(TestResult.WARNING);
                    eachSubtest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            catch (Exception ex)
            {
                // Exceptions are logged to the host debug logger and not rethrown.
                Host objhost = FWAppObj.FWHost;
                objhost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.5: ValidateTest()" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// validate the test details
        /// </summary>
        /// <param name="testobj">
        /// current test object
        /// </param>
        /// <returns>
        /// returns true for success false otherwise
        /// </returns>
        public bool ValidateSubtest1(QITestResult testobj)
        {
            bool retVal = false;

            try
            {
                QITestResult Test5_4_5_3_1 = new QITestResult("5.4.5.4(1): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 1);

                QITestResult Test5_4_5_3_2 = new QITestResult("5.4.5.4(2): Verify Power transfer or charging indication is active while TPR_1A is regulating ", 2);


                // Searches the first capture for a power transfer phase starting from index 0,
                // with the five-second wait setting.
                QIPhaseControl qiPTC = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl,
                    Phase_Type.Power_Transfer_Phase, 0, (int)QI_TestECOSetting.Wait_5Seconds);



                // Without a power transfer phase only subtest (1) is recorded, as FAIL; with one,
                // subtest (2) passes at once because reaching the phase is what it checks, and
                // subtest (1) depends on regulation.
                if (qiPTC != null)
                {
                    Test5_4_5_3_2.UpdateTestResult(TestResult.PASS);
                    Test5_4_5_3_2.UpdateTestDesc("Power transfer phase is active");

                    // ValidateBSUT_PTC receives subtest (1) together with 4.2 V and 2; its boolean
                    // alone decides PASS or FAIL here.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(Test5_4_5_3_1, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2))
                    {
                        Test5_4_5_3_1.UpdateTestResult(TestResult.PASS);
                        testobj.AddTest(Test5_4_5_3_1);
                    }
                    else
                    {
                        Test5_4_5_3_1.UpdateTestResult(TestResult.FAIL);
                        testobj.AddTest(Test5_4_5_3_1);
                    }
                    // Subtest (1) is always added before (2), matching their order numbers 1 and
                    // 2.
                    testobj.AddTest(Test5_4_5_3_2);
                }


                else
                {
                    Test5_4_5_3_1.UpdateTestResult(TestResult.FAIL);
                    Test5_4_5_3_1.UpdateTestDesc("Tester could not enter into power transfer phase," +
                        "Verify the setup and re-run.");
                    testobj.AddTest(Test5_4_5_3_1);

                }

            }
            catch (Exception ex)
            {

                // Exceptions here are logged and swallowed, so ValidateTest's own catch never sees
                // them and any subtest not yet added is dropped.
                Host objhost = FWAppObj.FWHost;
                objhost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.5: ValidateTest()" + ex);
            }

            return retVal;

        }
        /// <summary>
        /// Gets the Status message
        /// </summary>
        /// <returns> Returns status message </returns>
		public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> QIstatusmsg = new List<StatusMessageElement>();

            // One expected message: an RxDataPacket with flag false at position 1; the two strings
            // are shown to the operator depending on whether it has arrived.
            StatusMessageElement QIstatus = new StatusMessageElement(MsgType.RxDataPacket, false, 1);
            QIstatus.strReceivedExpData = "Tester established Communication with BSUT, Monitor Charging in progress";

            QIstatus.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            QIstatusmsg.Add(QIstatus);

            // The count 1 matches the single element in the list.
            return new StatusMessage(QIstatusmsg, 1);
        }

    }


}
