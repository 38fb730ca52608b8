/*
 * Runs and grades the multiple-devices user-interface check. ExecuteTestcase follows a start,
 * placement, confirmation and wait sequence on the shared tester connection, waits with the
 * five-minute delay and stores the capture tagged Test_30. ValidateTest turns a skip into a
 * warning on the subtest, an empty capture into a warning on the whole result, and otherwise calls
 * ValidateSubtest1. That method requires a power transfer phase in the first capture, grades
 * regulation at 4.2 V from the capture, and grades the charging indication from the operator's
 * PASS or FAIL answer in a host dialog. ExecuteTestcase must run before ValidateTest, which reads
 * the stored capture.
 */
using System;
using AppFrameWork;
using System.Collections.Generic;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// TD_5_4_8_User_interface_multiple_devices class implementation
    /// </summary>
    public class TD_5_4_8_User_interface_multiple_devices : iTestCase
    {
        /// <summary>
        /// Tester connection used by every step; set in the constructor and replaceable through
        /// ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets, one per ExecuteTestcase run; ValidateSubtest1 reads only index 0.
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
        public TD_5_4_8_User_interface_multiple_devices()
        {
            // The constructor prepares the connection and list; testCase must be assigned
            // separately before either test method runs.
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
                // The first entry's selection flag alone decides whether the sequence runs;
                // otherwise no capture is stored and validation reports a warning.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    ObjComm.Start_Service(testCase.TestId);
                    // Start_Service has to come before StartTestCase and the prompts, and
                    // Stop_Service after the capture is read.
                    ObjComm.StartTestCase(38, (int)CoilType.PTXDefaultCoil, (CoilType)CoilType.PTXDefaultCoil, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.PlaceCorrectly, CoilType.PTXDefaultCoil);
                    ObjComm.Pol_UserInteractions(TestAction.Confirm, CoilType.PTXDefaultCoil);
                    // This case passes the five-minute delay rather than the three-minute one,
                    // waiting for the single data-packet prompt from AddStatusMsgs.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, 0, AddStatusMsgs());
                    // A set static skip flag marks the first subtest SKIPPED; ValidateTest
                    // converts it to WARNING.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The capture is stored even when the run was skipped.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_30));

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
                if (qIvalidationhelpers.Count > 0)
                {

                    // If no entry carries Test_30, Find returns null and the next line throws; the
                    // catch logs it and no subtest is graded.
                    eachSubtest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_30);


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
                    // An empty capture marks the whole TestResultObject, not the Test_30 subtest.
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            catch (Exception ex)
            {
                Host objhost = FWAppObj.FWHost;
                objhost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.8: ValidateTest()" + ex);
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



                // Subtest (1) has order number 1 and (3) order number 3; (1) is always added
                // before (3).
                QITestResult Test5_4_8_3_1 = new QITestResult("5.4.8.4(1): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) with TPR_1A (first)", 1);

                QITestResult Test5_4_8_3_2 = new QITestResult("5.4.8.4(2):  Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) with TPR_1A (second)", 2);

                //For BSUTTERMINATION charging indication check
                QITestResult Test5_4_8_3_3 = new QITestResult("5.4.8.4(3):  Verify charging in progress indication from BSUT", 3);

                // Searches the first capture from index 0 for a power transfer phase, passing 15
                // as the wait argument.
                QIPhaseControl qiPTC = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 15);


                // Without a power transfer phase only subtest (1) is recorded, as WARNING, and the
                // operator is not prompted.
                if (qiPTC != null)
                {
                    qiPTC = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Initial_PTX_FODPolling, qiPTC.index);

                    // Regulation is checked against 4.2 V; step (1) is added to testobj.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(Test5_4_8_3_1, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2))
                        Test5_4_8_3_1.UpdateTestResult(TestResult.PASS);
                    else
                        Test5_4_8_3_1.UpdateTestResult(TestResult.FAIL);

                    // Subtest (1) is recorded before the operator prompt, so it is kept even if
                    // the dialog call throws.
                    testobj.AddTest(Test5_4_8_3_1);




                    // Prompts the operator to check the charging indication; step (3) passes
                    // only when the operator answers PASS.
                    StatusWindow.Status = "Verify charging in progress indication from BSUT, then confirm fail / pass.";
                    // The same text goes to the status window and to a host dialog offering PASS
                    // and FAIL, under the application name from ModuleHelper.
                    WebUIMessageReply chargingReply = FWAppObj.FWHost.ShowMessage("Verify charging in progress indication from BSUT, then confirm fail / pass.", null,
                                                             ModuleHelper.AppName, new List<string> { "PASS", "FAIL" });
                    // The comparison is an exact, case-sensitive match on "PASS"; any other value,
                    // including FAIL or an empty selection, records FAIL. A null reply throws here
                    // and the catch leaves subtest (3) unadded.
                    Test5_4_8_3_3.UpdateTestResult(chargingReply.SelectedComboBoxValue == "PASS" ? TestResult.PASS : TestResult.FAIL);
                    testobj.AddTest(Test5_4_8_3_3);

                }


                else
                {
                    // The setup warning is written on subtest (1) because it is the only one
                    // recorded on this path.
                    Test5_4_8_3_1.UpdateTestResult(TestResult.WARNING);
                    Test5_4_8_3_1.UpdateTestDesc("Tester could not enter into power transfer phase , verify the setup and re-run.");
                    testobj.AddTest(Test5_4_8_3_1);

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so ValidateTest continues normally.
                Host objhost = FWAppObj.FWHost;
                objhost.WriteToDebugLogger(DebugModeType.ERROR, "5.4.8: ValidateTest()" + ex);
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

            // The only expected message: an RxDataPacket at position 1, with texts shown before
            // and after communication with the BSUT is established.
            StatusMessageElement QIstatus = new StatusMessageElement(MsgType.RxDataPacket, false, 1);
            QIstatus.strReceivedExpData = "Tester established Communication with BSUT.";
            QIstatus.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            QIstatusmsg.Add(QIstatus);


            // The count 1 matches the single element in the list.
            return new StatusMessage(QIstatusmsg, 1);

        }

    }


}
