/*
 * Runs one tester scenario and grades the captured traffic in two sub-tests: whether an LPT phase
 * holds at least two RP8 packets, and whether the configuration packet before that phase has
 * NEG_start set to 1. ExecuteTestcase drives the tester and appends the captured messages to
 * qIvalidationhelpers as a QIvalidationhelper. ValidateTest later passes the first entry to
 * ValidateTest1, which writes sub-test verdicts onto the test case's result object. AddStatusMsgs
 * supplies the prompts used while waiting for messages, and the shared QIHelper._dutProfile is set
 * to UnKnown during capture and restored afterward.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;


namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_1_TEST_PTX_CPX_NEG_S07_ABT_001 : iTestCase
    {

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// testCase stays null here and must be assigned before ExecuteTestcase or ValidateTest,
        /// since both dereference it; the empty list lets ValidateTest take its no-capture branch.
        /// </summary>
        public TD_8_3_1_TEST_PTX_CPX_NEG_S07_ABT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
          
        }



        public bool ExecuteTestcase()
        {
            bool IsSuccess = false;
            // The caller's DUT profile is saved so it can be put back after the capture below
            // overrides it.
            DutProfile profile = QIHelper._dutProfile;
            // Start_Service and Stop_Service bracket the run with the same test id, and
            // Stop_Service runs even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
             
                ObjComm.StartTestCase_V_1_3(1, CoilType.DUT_4_POINT_COIL, SectionID.S09_GRQ, false, true);
                // Coil placement prompt, a WaitFor(500) pause, then a continue-power prompt on the
                // DUT coil, in that order, before the capture starts.
                ObjComm.Pol_UserInteractions(TestAction.DutCoilNonStandardDistance, CoilType.REF_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ContinuePower, CoilType.DUT_4_POINT_COIL, true, true);
                // Set to UnKnown only for the wait below; the saved profile is restored after
                // Stop_Service.
                QIHelper._dutProfile = DutProfile.UnKnown;
                // Waits for the messages described by AddStatusMsgs, bounded by the two-minute
                // timing parameter, then the messages gathered so far become the entry
                // ValidateTest grades.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.DUT_4_POINT_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            QIHelper._dutProfile = profile;
            // IsSuccess is never changed, so this returns false; the outcome is judged later from
            // the stored messages.
            return IsSuccess;
        }

        
        /// <summary>
        /// Grades only outside manual mode. With a capture, the sub-tests go onto TestResultObject
        /// and its current result is applied again; without one, the case becomes UNKNOWN unless it
        /// already reads PASS.
        /// </summary>
        public bool ValidateTest()
        {
            bool isSuccess = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    isSuccess = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNKNOWN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return isSuccess;

        }


        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool IsSuccess = false;
            try
            {
                QITestResult qiTestSec1 = new QITestResult("TD_8_3_1 : Verify Second RP8 packet", 1);
                QITestResult qiTestSec2 = new QITestResult("TD_8_3_1 : Verify Configuration packet", 2);

                // Everything below depends on whether an LPT phase containing an 8-bit received
                // power packet exists.
                QIPhaseControl pObj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.LPTPhase, 0, 0, MsgType.RECEIVED_POWER_PKT_8BIT);
                if (pObj != null)
                {
                    var listRP8s = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(pObj.qIMsgs, MsgType.RECEIVED_POWER_PKT_8BIT);
                    // With three RP8s in the phase, listRP8s[1] is the second, and its time and
                    // index go into the PASS report; with one, the result is FAIL but that
                    // packet's timing is still mapped.
                    if (listRP8s.Count >= 2)
                    {
                        qiTestSec1.UpdateTestResult(TestResult.PASS);
                        qiTestSec1.UpdateTestDesc("Tester sent second RP8 packets at " + ModuleHelper.FormatTime(listRP8s[1].dStartTime, Units.SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(qiTestSec1, listRP8s[1].GlobalPktIndex, listRP8s[1].dStartTime, listRP8s[1].dStopTime);
                        qITest.AddTest(qiTestSec1);

                    }
                    else
                    {
                        qiTestSec1.UpdateTestResult(TestResult.FAIL);
                        qiTestSec1.UpdateTestDesc("Tester unable to send atleast 2 RP8 packets,Verify the setup and rerun");
                        if (listRP8s.Count > 0)
                            ModuleHelper.Map_TestResult_Index_Timing(qiTestSec1, listRP8s.First().GlobalPktIndex, listRP8s.First().dStartTime, listRP8s.First().dStopTime);
                        qITest.AddTest(qiTestSec1);
                    }

                    // Looks back from the RP8 phase's index for the CommStartSW phase, where the
                    // CFG1 packet is read.
                    QIPhaseControl pCfgObj = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.CommStartSW, pObj.index);
                    if (pCfgObj != null)
                    {
                        var CFG = ObjComm.objhelper.GetExpectedPacketfromPhase(pCfgObj, MsgType.CFG1, 1);
                        if (CFG != null)
                        {
                            var negEle = ObjComm.objhelper.GetQIdecodedElement(CFG.iMsgElements, MsgDecodedEnum.NEG_start);
                            ModuleHelper.Map_TestResult_Index_Timing(qiTestSec2, CFG.GlobalPktIndex, CFG.dStartTime, CFG.dStopTime);
                            // A NEG_start of 1 passes; any other value gives UNKNOWN rather than
                            // FAIL, and the value read goes into the description either way.
                            if (negEle.ParamValue == 1)
                                qiTestSec2.UpdateTestResult(TestResult.PASS);
                            else
                                qiTestSec2.UpdateTestResult(TestResult.UNKNOWN);

                            qiTestSec2.UpdateTestDesc("Tester send configuration packet with NEG bit as " + negEle.ParamValue);
                            qITest.AddTest(qiTestSec2);
                        }
                        else
                        {
                            qiTestSec2.UpdateTestDesc("Tester unable to send Configuration packet,Verify the setup and rerun");
                            qiTestSec2.UpdateTestResult(TestResult.UNKNOWN);
                            qITest.AddTest(qiTestSec2);
                        }
                    }
                    else
                    {
                        qiTestSec2.UpdateTestDesc("Tester unable to send configuration packet,Verify the setup and rerun");
                        qiTestSec2.UpdateTestResult(TestResult.UNKNOWN);
                        qITest.AddTest(qiTestSec2);
                    }
                }
                else
                {
                    // No LPT phase held an RP8, so plain ReceivedPower packets are tried: finding
                    // one gives FAIL, finding none gives UNKNOWN. Sub-test 2 is not added on this
                    // path.
                    pObj = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.LPTPhase, 0, 0, MsgType.ReceivedPower);
                    if (pObj != null)
                    {
                        qiTestSec1.UpdateTestResult(TestResult.FAIL);
                        qiTestSec1.UpdateTestDesc("Tester entered PT phase and unable to send atleast 2 RP8 packets.");
                    }
                    else
                    {
                        qiTestSec1.UpdateTestResult(TestResult.UNKNOWN);
                        qiTestSec1.UpdateTestDesc("Tester unable to send first RP8 packet.");

                    }
                    qITest.AddTest(qiTestSec1);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged; sub-tests already added to qITest stay.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CreateTestCaseConsoleMessage, testCase.TestCaseEnum + " --> ValidateTest()" + ex);
            }
            return IsSuccess;

        }

        /// <summary>
        /// Prompts for CFG1 first, then RP8, each with received and not-yet-received text; the 2
        /// given to StatusMessage equals the number of elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listmsg = new List<StatusMessageElement>();

            StatusMessageElement statusMsg1 = new StatusMessageElement(MsgType.CFG1, false, 1, MsgDecodedEnum.MsgInfoStatus);
            statusMsg1.strReceivedExpData = "Tester sent configuration data packet.";
            statusMsg1.strNotreceivedExpData = "Tester yet to send configuration data packet, please adjust the coil!";
            listmsg.Add(statusMsg1);

            StatusMessageElement statusMsg2 = new StatusMessageElement(MsgType.RECEIVED_POWER_PKT_8BIT, false, 2, MsgDecodedEnum.MsgInfoStatus);
            statusMsg2.strReceivedExpData = "Tester sent packet RP8 data packet.";
            statusMsg2.strNotreceivedExpData = "Tester yet to send RP8 data packet, please adjust the coil!";
            listmsg.Add(statusMsg2);

            return new StatusMessage(listmsg, 2);

        }
    }
}
