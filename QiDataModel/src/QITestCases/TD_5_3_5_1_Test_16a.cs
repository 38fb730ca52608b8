/*
 * Runs a tester session on COIL_5_35 in which proprietary packets are placed between Control Error
 * packets. It then checks that the BSUT reaches power transfer and that each listed proprietary
 * type is followed directly by a Control Error. ExecuteTestcase wraps the run in Start_Service and
 * Stop_Service, waits for the operator or for the two status elements from AddStatusMsgs16a, and
 * appends the capture to qIvalidationhelpers. ValidateTest passes the first capture to
 * ValidateSubtest2. ValidateSubtest2 finds the power transfer phase and calls
 * validatePropPacketwithControlError on its messages, and ValidatepropMessages performs the check
 * for each type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// 5.3.5.1 TD_Test_16-a- Tester sends proprietary packets between successive Control Error packets
    /// while BSUT stays in Power Transfer phase
    /// </summary>
    public class TD_5_3_5_1_Test_16a : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase; ValidateTest reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg  ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_5_3_5_1_Test_16a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // Runs before the selection check, so Stop_Service at the end is always paired with
            // it.
            ObjComm.Start_Service(testObj.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                string strHostMsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase ot not,"
                    + Environment.NewLine + "Update PASS if enters. else FAIL" + Environment.NewLine + "";

                //Initialize the test.
                ObjComm.StartTestCase(21, 2, CoilType.COIL_5_35, false, true, true);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.COIL_5_35, true, true);
                ObjComm.WaitFor(500);
                // The Stop call's return value is ignored, so the prompt or the wait below always
                // follows.
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.COIL_5_35, true, true);
                // In manual mode the operator judges power transfer from the prompt. Otherwise
                // waitforvalidMsgs waits for the ControlError and Proprietary_0x18 elements from
                // AddStatusMsgs16a.
                if (ModuleHelper.IsManualMode) AppFrameWork.FWAppObj.FWHost.ShowMessage(strHostMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                else ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs16a());
                // A skip marks the result WARNING, which ValidateTest turns into NOT_TESTED.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }
                // A capture is appended every time a selected test runs, including after a skip.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_5_35));
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bRes;
        }
        /// <summary>
        /// Verify BSUT continues into power transfer phase,
        /// And verify a Control Error message follows each proprietary packet sent by the tester
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRes = false;
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult qitestobj = testCase.TestResultObject;
                // A WARNING from the skip path becomes NOT_TESTED, and no subtests are added.
                if (qitestobj.TestResult == TestResult.WARNING)
                    qitestobj.TestResult = TestResult.NOT_TESTED;
                else
                    ValidateSubtest2(qitestobj, qIvalidationhelpers[0]);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.Blank);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
            return bRes;
        }

        /// <summary>
        /// The sub-results added to testobj are qitest1, which records reaching power transfer, and
        /// qitest3, which holds the proprietary checks.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bRes = false;
            QITestResult qitest1 = new QITestResult("TD 5_3_5_1_#16(a)(1.a) : Establish communication and continue into power transfer phase.", 1);
            QITestResult qitest2 = new QITestResult("TD 5_3_5_1_#16(a)(1.b) : Send T = 250ms between successive control error packets", 2);
            QITestResult qitest3 = new QITestResult("TD 5_3_5_1_#16(a)(1.c) : sending proprietary packet between successive conrol error packets", 3);

            // Looks for the Power_Transfer_Phase carrying IDTPKT_0x40. When it is null,
            // communication never reached power transfer: qitest1 is Blank and no proprietary
            // checks run.
            QIPhaseControl qIPhase2 = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 26, MsgType.IDTPKT_0x40);
            if (qIPhase2 != null)
            {
                qitest1.UpdateTestResult(TestResult.Compliance);
                testobj.AddTest(qitest1);
                // The proprietary checks only read messages inside this power transfer phase,
                // through its qIMsgs list.
                validatePropPacketwithControlError(qitest3, qIPhase2);
                testobj.AddTest(qitest3);
            }
            else
            {
                qitest1.UpdateTestResult(TestResult.Blank);
                qitest1.UpdateTestDesc("Tester failed to sustain communication to power transfer phase with Proprietary packets,Verify setup and re-run again." , -1);
                testobj.AddTest(qitest1);
            }
            return bRes;
        }

        /// <summary>
        /// Runs the check for thirteen proprietary types against the phase's message list. Every
        /// call reports into the same qITest, so its final state depends on the whole sequence of
        /// updates, in the order the types are listed.
        /// </summary>
        private bool validatePropPacketwithControlError(QITestResult qITest,QIPhaseControl qIPhase)
        {
            bool bRes = false;
            bool chequeexists = false;
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x18);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x19);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x28);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x29);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x38);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x48);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x58);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x68);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x78);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0x84);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0xA4);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0xC4);
            ValidatepropMessages(qITest, qIPhase.qIMsgs, MsgType.Proprietary_0xE2);

            return bRes;
        }
        /// <summary>
        /// Finds a GeneralQi message of propType, then takes the message right after it; Compliance
        /// needs that message to be a ControlError. For example, Proprietary_0x29 followed by a
        /// ControlError gives Compliance. If any other type follows, or nothing does, the result is
        /// Blank, and a missing proprietary packet also gives Blank, each with its own description.
        /// </summary>
        private void ValidatepropMessages(QITestResult qITest, List<QIMsg> qimsgs, MsgType propType)
        {
            QIMsg proppkt = ObjComm.objhelper.GetQImessage(qimsgs, false,propType, MsgCategory.GeneralQi);
            if (proppkt != null)
            {
               // The message right after the proprietary packet must be a Control Error.
               QIMsg controlerror = ObjComm.objhelper.GetImmediateQImsg(qimsgs, proppkt, true, MsgDecodedEnum.ExpectedMSg);
                // The null check comes first because a proprietary packet at the end of the
                // capture has no following message.
                if (controlerror != null && controlerror.msgType == MsgType.ControlError)
                {
                    qITest.UpdateTestResult(TestResult.Compliance);
                }
                else {
                    qITest.UpdateTestResult(TestResult.Blank);
                    qITest.UpdateTestDesc("Tester unable to send Control Error message, verfy capture and confirm failure" , -1);
                }
            }
            else
            {
                qITest.UpdateTestResult(TestResult.Blank);
                qITest.UpdateTestDesc("Tester unable to send Proprietary message, verfy capture and confirm failure" , -1);
            }
        }
        /// <summary>
        /// Two numbered elements: the ControlError that shows communication started, then
        /// Proprietary_0x18 standing in for the proprietary traffic. Only 0x18 is watched here,
        /// although validation checks all thirteen types.
        /// </summary>
        public StatusMessage AddStatusMsgs16a()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElement3 = new StatusMessageElement(MsgType.ControlError, false, 1)
            {
                strReceivedExpData = "Tester establishes Communication with BSUT.",
                strNotreceivedExpData = "Tester yet to establishes Communication with BSUT, please adjust the coil!"
            };
            statusMsgElements.Add(statusMsgElement3);

            StatusMessageElement statusMsgElem24 = new StatusMessageElement(MsgType.Proprietary_0x18, false, 2)
            {
                strReceivedExpData = "Tester sent Proprietary messages between Control Error messages.",
                strNotreceivedExpData = "Tester yet to send Proprietary messages, please adjust the coil !"
            };
            statusMsgElements.Add(statusMsgElem24);

            // The count passed here matches the two elements added above.
            return new StatusMessage(statusMsgElements, 2);
        }
    }
}
