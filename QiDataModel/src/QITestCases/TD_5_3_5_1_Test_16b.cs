/*
 * Runs and scores a power-transfer test in which the tester sends proprietary packets, checking
 * that the device under test stays in the Power Transfer Phase and the timing between those
 * packets. ExecuteTestcase starts the shared tester object and runs an advanced OCP start and stop
 * with WaitFor(500) between them. In manual mode it then shows an operator prompt; otherwise it
 * waits for the messages from AddStatusMsgs16b. Either way it stores what was captured.
 * ValidateTest must follow and uses only the first stored helper, passing it to ValidateSubtest3,
 * which adds a duration check, a packet-sequence check and a Tsilent timing check to the result
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /*To validate proprietary packets (Sub Test case 3)*/

    public class TD_5_3_5_1_Test_16b : iTestCase
    {
        /// <summary>
        /// Tester communication object from GetTesterCommCfgObject; this class reaches it through
        /// both ObjComm and m_ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        #region passing object to the QI testcase classes

        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase, which reads TestId and
        /// TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// ExecuteTestcase appends one helper per selected run, and ValidateTest reads only index
        /// 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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

        #endregion

        public TD_5_3_5_1_Test_16b()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region iQITestCases members

        public bool ExecuteTestcase()
        {
            var isabort = false;

            // There is no profile check here, and the service is started and stopped even for an
            // unselected test, which stores no helper.
            ObjComm.Start_Service(testObj.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // In manual mode the operator judges the phase from this prompt and no message
                // wait is done, yet the captured messages are still stored and validated
                // afterwards.
                var sMsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase ot not," +
                           Environment.NewLine + "Update PASS if enters. else FAIL" + Environment.NewLine;
                ObjComm.StartTestCase(21, 3, CoilType.Default, false,
                                      true, true);
                ObjComm.Pol_UserInteractions(TestAction.StartAdvancedOCPtest, CoilType.Default, true, true);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.StoppingAdvancedOCPtest, CoilType.Default, true, true);
                if (ModuleHelper.IsManualMode)
                {
                    FWAppObj.FWHost.ShowMessage(
                                                sMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK,
                                                MessageBoxIcon.Information, MessageBoxDefaultButton.Button1,
                                                MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                {
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount,
                                             AddStatusMsgs16b());
                }

                // A skip marks the result SKIPPED, but messages are still stored, so ValidateTest
                // finds a helper and converts SKIPPED to Information instead of validating.
                if (ModuleHelper.IsSkip_testCase != false)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped");
                }

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,
                                                               CoilType.Default));
            }
            ObjComm.Stop_Service(testObj.TestId);
            return isabort;
        }

        public bool ValidateTest()
        {
            var isabort = false;

            // With no stored helper the result always becomes INVALID; unlike the WPC test there
            // is no OBSERVATION exception, since this class never sets OBSERVATION on the
            // top-level result.
            if (qIvalidationhelpers.Count > 0)
            {
                var testobj = testCase.TestResultObject; //update test result

                if (testobj.TestResult == TestResult.SKIPPED)
                    testobj.TestResult = TestResult.Information;
                else
                    ValidateSubtest3(testobj, qIvalidationhelpers[0]);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                testCase.TestResultObject.UpdateTestDesc(
                                                         "Could not capture complete messages, verify setup and re-run");
            }
            return isabort;
        }

        #endregion

        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QipktData)
        {
            var isabort = false;
            try
            {
                // Constructor arguments number these sub-results 1, 2 and 4. sub1 is always added,
                // sub3 only once a phase is found, and sub5 only when three sequence messages
                // exist.
                var sub1 = new QITestResult(
                                            "TD 5_3_5_1_#16(b)(1.a) : Establish communication and continue into power transfer phase.", 1);
                var sub3 = new QITestResult(
                                            "TD 5_3_5_1_#16(b)(1.b) : Verify the Packet sequence", 2);

                var sub5 = new QITestResult(
                                            "TD 5_3_5_1_#16(b)(1.d) : Verify Tsilent", 4);

                // Looks up the Power Transfer Phase with arguments 0, 8 and MSG_GEN_REQ_33; null
                // means no matching phase, and only an INVALID sub1 is recorded.
                var qiphasecontrol = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl,
                                                                          Phase_Type.Power_Transfer_Phase,
                                                                          0, 8, MsgType.MSG_GEN_REQ_33);

                if (qiphasecontrol != null)
                {
                    var startmsg = qiphasecontrol.qIMsgs.First();
                    var endmsg = qiphasecontrol.qIMsgs.Last();
                    // Duration runs from the first message's start to the last message's stop,
                    // which the descriptions treat as seconds. For example, start 3.0 and stop
                    // 16.5 give 13.5, a PASS, while stop 14.9 gives 11.9, a FAIL.
                    var difftime = endmsg.dStopTime - startmsg.dStartTime;

                    // A duration of 12 or more gives PASS and anything shorter gives FAIL.
                    if (difftime >= 12)
                    {
                        sub1.UpdateTestResult(TestResult.PASS);
                        sub1.UpdateTestDesc("BSUT stayed in Power Transfer phase for more than 12seconds");
                    }
                    else
                    {
                        sub1.UpdateTestResult(TestResult.FAIL);
                        sub1.UpdateTestDesc(
                                            "BSUT not stayed in Power Transfer phase for atleast 12 seconds");
                    }
                    testobj.AddTest(sub1);

                    var sMsgs = new List<MsgType>();
                    // Asks for messages of types MSG_RECT_CE, MSG_PROPRIETARY and
                    // MSG_PROPRIETARY_ACK from the phase's message list; the returned list is then
                    // indexed as a sequence.
                    var sPowertranfermsgs = m_ObjComm.objhelper.GetQImsgSequencefromList(
                                                                                         qiphasecontrol.qIMsgs,
                                                                                         new List<MsgType>
                                                                                             {
                                                                                                 MsgType
                                                                                                     .MSG_RECT_CE, MsgType.MSG_PROPRIETARY
                                                                                                 ,
                                                                                                 MsgType
                                                                                                     .MSG_PROPRIETARY_ACK
                                                                                             }
                                                                                              , out sMsgs, 
                                                                                              0);

                    // Three entries are required because indices 0, 1 and 2 are read below; with
                    // fewer, sub3 is INVALID and sub5 is left out.
                    if (sPowertranfermsgs.Count >= 3)
                    {
                        sub3.UpdateTestResult(TestResult.OBSERVATION);
                        testobj.AddTest(sub3);

                        // Both timing checks write into the same sub5 result, the first pair with
                        // argument 0.03 and the second pair with 0.006, and sub5 is added once
                        // after both.
                        ObjComm.objhelper.validateTimingbetweenMsgs(sub5, sPowertranfermsgs[0], sPowertranfermsgs[1],
                                                                    0.03);
                        ObjComm.objhelper.validateTimingbetweenMsgs(sub5, sPowertranfermsgs[1], sPowertranfermsgs[2],
                                                                    0.006);
                        testobj.AddTest(sub5);
                    }
                    else
                    {
                        sub3.UpdateTestResult(TestResult.INVALID);
                        sub3.UpdateTestDesc(
                                            "Tester established connection to power transfer phase without Proprietary packets ,Verify setup and re-run again.");
                        testobj.AddTest(sub3);
                    }
                }
                else
                {
                    sub1.UpdateTestResult(TestResult.INVALID);
                    sub1.UpdateTestDesc(
                                        "Tester could not establish connection to power transfer phase with Proprietary packets ,Verify setup and re-run again.");
                    testobj.AddTest(sub1);
                }
            }
            catch (Exception)
            {
            }
            return isabort;
        }

        /// <summary>
        /// Expected messages for the automatic-mode wait only: MSG_RECT_CE for established
        /// communication, then MSG_PROPRIETARY_ACK, built with false and 2 where the WPID test used
        /// true and 2.
        /// </summary>
        public StatusMessage AddStatusMsgs16b()
        {
            var sMsgList = new List<StatusMessageElement>();
            var smsg1 = new StatusMessageElement(MsgType.MSG_RECT_CE);
            smsg1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            smsg1.strNotreceivedExpData = "Tester yet to establishes Communication with BSUT, please adjust the coil!";

            sMsgList.Add(smsg1);

            var smsg2 = new StatusMessageElement(MsgType.MSG_PROPRIETARY_ACK, false, 2);
            smsg2.strReceivedExpData = "Tester sent Proprietary 0xE2 and 0x58 messages.";
            smsg2.strNotreceivedExpData = "Tester yet to send Proprietary messages, please adjust the coil !";
            sMsgList.Add(smsg2);

            var _sMsg = new StatusMessage(sMsgList, 2);
            return _sMsg;
        }
    }
}
