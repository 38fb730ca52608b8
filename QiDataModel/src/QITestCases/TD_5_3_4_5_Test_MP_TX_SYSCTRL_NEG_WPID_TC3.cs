/*
 * Runs subtest 3 of negotiation test 20 on a WPC-profile transmitter, then checks that both WPID
 * sizes appear after one general request. ExecuteTestcase chooses a coil from the potential power,
 * drives the tester through advanced OCP start and stop, waits on the three status elements from
 * AddStatusMsgs3, and stores the capture in qIvalidationhelpers. ValidateTest then grades the
 * first stored capture through ValidateSubtest3, which adds up to four sub-results: the
 * negotiation phase, the general request, the small WPID and the large WPID. The two methods share
 * only the capture list and TestResultObject, so ExecuteTestcase must run first on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Negotiation test 20, subtest 3. It checks that both the small and large WPID packets follow
    /// one general request.
    /// </summary>
    public class TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC3 : iTestCase
    {
        /// <summary>
        /// Comes from GetTesterCommCfgObject in the constructor. The ObjComm setter lets the caller
        /// swap it before any step runs.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        #region passing object to the QI testcase classes

        /// <summary>
        /// Supplies TestId and TestResultObject to both steps. It must be assigned through testCase
        /// first, because neither step checks it for null.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Holds at most one capture per ExecuteTestcase call. It is empty after construction, so
        /// calling ValidateTest alone gives INVALID unless the result is OBSERVATION.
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

        public TD_5_3_4_5_Test_MP_TX_SYSCTRL_NEG_WPID_TC3()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region iQITestCases members

        /// <summary>
        /// Never requests an abort: the return value is always false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            var isabort = false;
            // Base-profile devices get OBSERVATION without capture, and ValidateTest keeps that
            // result.
            if (QIHelper._dutProfile == DutProfile.WPC)
            {
                // Opened before the selection check and closed at the end, so an unselected test
                // still opens and closes the service.
                ObjComm.Start_Service(testObj.TestId);

                var testcoil = CoilType.LargeCoil;
                // Potential power is cast to int before the comparison, so anything below 7
                // selects the small coil.
                if ((int) ModuleHelper.potentialPower <= 6)
                    testcoil = CoilType.SmallCoil;
                // An unselected test skips the tester run and stores no capture, so ValidateTest
                // treats it as a failed capture.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.StartTestCase(20, 3, testcoil, true,
                                          true, true);
                    // Advanced OCP starts on the default coil and stops on the selected test coil.
                    ObjComm.Pol_UserInteractions(TestAction.StartAdvancedOCPtest, CoilType.Default, true, true);
                    ObjComm.Pol_UserInteractions(TestAction.StoppingAdvancedOCPtest, testcoil, true, true);
                    // The five-minute delay bounds the wait on the three status elements. The
                    // capture below is taken whatever the wait's outcome, since its return value
                    // is ignored.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount,
                                             AddStatusMsgs3());

                    // Checked after the wait, so a skip raised during it is still recorded.
                    if (ModuleHelper.IsSkip_testCase != false)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped");
                    }

                    // Added even when skipped, so that ValidateTest turns SKIPPED into Information
                    // rather than INVALID.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,
                                                                   testcoil));
                }
                ObjComm.Stop_Service(testObj.TestId);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.OBSERVATION);
                testObj.TestResultObject.UpdateTestDesc(
                                                        "Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return isabort;
        }

        /// <summary>
        /// Returns false on every path. An exception thrown while validating is written to the
        /// debug log and not rethrown, so sub-results added before it remain.
        /// </summary>
        public bool ValidateTest()
        {
            var isabort = false;
            try
            {
                // An empty list together with OBSERVATION marks the not-applicable case and is
                // left unchanged.
                if (qIvalidationhelpers.Count > 0)
                {
                    var testobj = testCase.TestResultObject; //update test result
                    // A skipped run is switched to Information by direct assignment, and no
                    // sub-results are built.
                    if (testobj.TestResult == TestResult.SKIPPED)
                        testobj.TestResult = TestResult.Information;
                    else
                        ValidateSubtest3(testobj, qIvalidationhelpers[0]);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.OBSERVATION)
                {
                    // Reached when nothing was captured and the result is not OBSERVATION, such as
                    // a WPC run that was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc(
                                                             "Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return isabort;
        }

        #endregion

        /// <summary>
        /// sub2 is added right after validation, so the failure branches add it again. On success
        /// both WPID checks use the same paired message type.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper qiPktdata)
        {
            var isabort = false;
            var sub1 = new QITestResult("5.3.4.5: Verify Negotiation Phase", 1);
            var sub2 = new QITestResult("5.3.4.5: Verify General request packet", 2);
            var sub3 = new QITestResult("5.3.4.5: Verify WPID packet (0x54)", 3);
            // Adds a fourth sub-result beyond subtests 1 and 2, so the large WPID is reported
            // separately from the small one.
            var sub4 = new QITestResult("5.3.4.5: Verify WPID packet (0x55)", 4);

            // A null phase ends validation with sub1 marked INVALID as the only sub-result.
            var qiphasecontrol = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qiPktdata.QIPhaseControl,
                                                                                     Phase_Type.Negotiation_Phase,
                                                                                     MsgType.GeneralRequest);

            if (qiphasecontrol != null)
            {
                sub1.UpdateTestResult(TestResult.OBSERVATION);
                testobj.AddTest(sub1);

                // ValidateGeneralRequest writes its verdict into sub2 before sub2 is added. The
                // shared 0x31 argument ties this check to the list fetched below.
                ObjComm.objhelper.ValidateGeneralRequest(qiphasecontrol, sub2, MsgType.CAP, 0x31);
                testobj.AddTest(sub2);

                var genrequestmsgs = ObjComm.objhelper.GetGeneralRequestmsgs(qiphasecontrol, 0x31);
                // The element at index 1 is used, so two or more general request messages are
                // required.
                if (genrequestmsgs.Count > 1)
                {
                    // A second message that is not CAP marks sub2 INVALID and skips both WPID
                    // checks.
                    if (genrequestmsgs[1].msgType == MsgType.CAP)
                    {
                        var qiMsgElement = ObjComm.objhelper.GetQIdecodedElement(genrequestmsgs[1].iMsgElements,
                                                                                 MsgDecodedEnum.BSUT);
                        // This uses the same default as subtest 1, coil parameters, whereas
                        // subtest 2 defaults to power receiver status.
                        var msgtype = MsgType.MSG_COILPARAMS;
                        // A BSUT value of 0 selects MSG_RESINTFD for both WPID checks, and any
                        // other value selects coil parameters.
                        if (qiMsgElement.ParamValue == 0)
                            msgtype = MsgType.MSG_RESINTFD;

                        // The small WPID is checked before the large one, and the sub-results are
                        // added in that order.
                        ObjComm.objhelper.ValidateWPID(qiphasecontrol, sub3, msgtype, MsgType.MSG_WPID_SMALL);
                        testobj.AddTest(sub3);

                        // Runs even when the small WPID check failed, so both WPID verdicts are
                        // always reported together once the CAP check passes.
                        ObjComm.objhelper.ValidateWPID(qiphasecontrol, sub4, msgtype, MsgType.MSG_WPID_LARGE);
                        testobj.AddTest(sub4);
                    }
                    else
                    {
                        sub2.UpdateTestResult(TestResult.INVALID);
                        sub2.UpdateTestDesc(
                                            "BSUT not responded with Power_Transmitter_Capability Message.");
                        testobj.AddTest(sub2);
                    }
                }
                else
                {
                    // With fewer than two general request messages, neither WPID sub-result is
                    // added.
                    sub2.UpdateTestResult(TestResult.INVALID);
                    sub2.UpdateTestDesc(
                                        "BSUT not responded for General request Message.");
                    testobj.AddTest(sub2);
                }
            }
            else
            {
                // On this path sub1 is the only sub-result recorded.
                sub1.UpdateTestResult(TestResult.INVALID);
                sub1.UpdateTestDesc(
                                    "BSUT could not entered into Negotiation Phase with expected messages.");
                testobj.AddTest(sub1);
            }
            return isabort;
        }

        /// <summary>
        /// Three status elements are built, the general request, WPID small and WPID large, so the
        /// count passed is 3.
        /// </summary>
        public StatusMessage AddStatusMsgs3()
        {
            var sMsgList = new List<StatusMessageElement>();
            var smsg1 =
                new StatusMessageElement(MsgType.GeneralRequest);
            smsg1.strReceivedExpData = "Tester sent General Request data packet.";
            smsg1.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";

            sMsgList.Add(smsg1);

            var smsg2 =
                new StatusMessageElement(MsgType.MSG_WPID_SMALL, true, 2);

            smsg2.strReceivedExpData = "Tester sent WPID(0x54) data packet.";
            smsg2.strNotreceivedExpData = "Tester yet to send WPID(0x54) data packet, please adjust the coil!";
            sMsgList.Add(smsg2);

            // Built with the same true and 2 arguments as the small WPID element.
            var smsg3 =
                new StatusMessageElement(MsgType.MSG_WPID_LARGE, true, 2);

            smsg3.strReceivedExpData = "Tester sent WPID(0x55) data packet.";
            smsg3.strNotreceivedExpData = "Tester yet to send WPID(0x55) data packet, please adjust the coil!";
            sMsgList.Add(smsg3);

            // The count of 3 matches the three elements added to the list.
            var _sMsg = new StatusMessage(sMsgList, 3);

            return _sMsg;
        }
    }
}
