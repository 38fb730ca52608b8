/*
 * Arms the tester to loop one proprietary packet with header 0x78, drives a PTX power transfer,
 * captures the resulting messages and then grades them. ExecuteTestcase must run before
 * ValidateTest: it appends a QIvalidationhelper to the shared list, and ValidateTest reads only
 * the first entry. The two-argument ValidateTest finds the power transfer phase holding 0x78
 * packets. It then checks the first control error, the count and decoded type of the 0x78 packets,
 * and the start of the first one against a window after the control error. Each check becomes a
 * sub-result added to the case's result object, and AddStatusMsgs supplies the expectations the
 * capture wait uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as the other proprietary cases, but with header 0x78.
    /// </summary>
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_010 : QITestCases.iTestCase
    {
        #region DATA MEMBERS
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject(false); both the execution steps and
        /// the packet lookups in validation go through this object and its objhelper.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run and nothing here removes entries;
        /// ValidateTest reads only index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest, which both read TestId and
        /// TestResultObject from it.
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        #endregion

        #region CONSTRUCTORS
        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_010()
        {
            this.ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starting empty lets ValidateTest tell from Count alone whether a capture happened.
            this.qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Always returns false; the result comes from ValidateTest. An unselected case leaves the
        /// helper list empty and ValidateTest fails it.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool res = false;
            // The service is started even for an unselected case, and Stop_Service below pairs
            // with it on both paths.
            ObjComm.Start_Service(testCase.TestId, null);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<QiPacket> pktslist = new List<QiPacket>();
                // 0x78 must match MsgType.Proprietary_0x78 and the decoded type check in ValidateTest.
                QiPacket pktOb = new QiPacket(5, 0, 0x78, 0x00, false, false);
                pktOb.payload = new List<byte>();
                pktOb.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x78));
                pktOb.PreambleCount = 0;
                // Random payload means only the decoded message type can be validated.
                pktOb.enableRandomPayload = true;
                pktslist.Add(pktOb);

                // The earlier packet loop is cleared so this case sends only the 0x78 packet.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.bModeType, pktslist);

                // The packet loop is armed before the case is started and before the user actions,
                // so it is in place when power transfer begins.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTX_CPX_POWER_S1_1__CHARGE_S1_2, false, false);
                ObjComm.Pol_UserInteractions(TestAction.InitiateWPC, CoilType.PTX);
                // A 500 pause separates WPC initiation from the additional action.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.AddtionalAction, CoilType.PTX);
                // The captured messages are read straight after this wait, whether or not both
                // expected packets arrived.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps the captured messages with no compliance subtest and the PTX coil; this is
                // the entry ValidateTest passes to its overload.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId);
            // res is never reassigned, so false comes back on every path.
            return res;
        }
        public bool ValidateTest()
        {
            bool res = false;
            // In manual mode no result is set and false is returned.
            if (ModuleHelper.IsManualMode == false)
            {
                // True only after a selected ExecuteTestcase run has stored a capture.
                if (this.qIvalidationhelpers.Count > 0)
                {
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the overall TestResult back through UpdateTestResult once the
                    // overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return res;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never reassigned, so the overload always returns false; its verdict lives only in
            // the sub-results added to qITest.
            bool Reslt = false;
            // Sub-result 1 is the proprietary packet, 2 the control error and 3 the timing of the
            // proprietary packet.
            QITestResult QI_TestResult_4_6_1 = new QITestResult("TD_8_4_6 : Verify Proprietary/7 Packet", 1);
            QITestResult QI_TestResult_4_6_2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2);
            QITestResult QI_TestResult_4_6_3 = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);

            // An exception in any lookup is logged with the test id and swallowed, so sub-results
            // already added to qITest stay and the rest are missing.
            try
            {
                // Looks for the power transfer phase holding 0x78 packets; if it is missing, only
                // the control error sub-result is reported, as failed.
                QIPhaseControl qIPhaseControl_1 = this.ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.Proprietary_0x78);
                if (qIPhaseControl_1 != null)
                {
                    // Takes the first control error in the phase; its start time is the reference
                    // for the 2 to 8 s window below.
                    QIMsg QI_Ctrlerr_Temp = this.ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_1, MsgType.ControlError, 1);
                    if (QI_Ctrlerr_Temp != null)
                    {
                        // Start and end time are both the packet's start, marking a single point
                        // for this sub-result.
                        ModuleHelper.Map_TestResult_Index_Timing(QI_TestResult_4_6_2, QI_Ctrlerr_Temp.GlobalPktIndex, QI_Ctrlerr_Temp.dStartTime, QI_Ctrlerr_Temp.dStartTime);
                        QI_TestResult_4_6_2.UpdateTestResult(TestResult.PASS);
                        // This list only feeds the count check; the spacing check further down
                        // builds its own list with FindAll.
                        List<QIMsg> qIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControl_1.qIMsgs, MsgType.Proprietary_0x78);
                        // Below five packets gives INCONCLUSIVE; the later type check can still
                        // change the verdict.
                        if (qIMsgs.Count >= 5)
                        {
                            QI_TestResult_4_6_1.UpdateTestResult(TestResult.PASS);
                            // The first packet in the list supplies the index and time shown for
                            // the proprietary sub-result.
                            ModuleHelper.Map_TestResult_Index_Timing(QI_TestResult_4_6_1, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStartTime);
                            
                        }
                        else QI_TestResult_4_6_1.UpdateTestResult(TestResult.INCONCLUSIVE);
                        QI_TestResult_4_6_1.UpdateTestDesc("Tester sent " + qIMsgs.Count.ToString() + " PROP packets", -1);
                        // Occurrence 1 of the 0x78 packet is the one timed and type-checked below.
                        QIMsg qiMsg_1 = this.ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_1, MsgType.Proprietary_0x78, 1);
                        if (qiMsg_1 != null)
                        {
                            // Strict bounds in seconds. With the control error at 20.0 s, a first
                            // 0x78 packet at 22.0 s or 28.0 s fails, and 25.0 s passes.
                            if (qiMsg_1.dStartTime < QI_Ctrlerr_Temp.dStartTime + 8 && qiMsg_1.dStartTime > QI_Ctrlerr_Temp.dStartTime + 2)
                                QI_TestResult_4_6_3.UpdateTestResult(TestResult.PASS);
                            else QI_TestResult_4_6_3.UpdateTestResult(TestResult.FAIL);
                            // The printed limits reuse the +2 and +8 offsets of the check above,
                            // so they must change together.
                            QI_TestResult_4_6_3.UpdateTestDesc("Tester sent Proprietary/7 packet at " + ModuleHelper.FormatTime(qiMsg_1.dStartTime, Units.S) + " Limits[ " +
                                ModuleHelper.FormatTime(QI_Ctrlerr_Temp.dStartTime + 2, Units.S) + "~" + ModuleHelper.FormatTime(QI_Ctrlerr_Temp.dStartTime + 8, Units.S) + " ]");

                            // Filters the phase's messages directly on the message type, giving
                            // every 0x78 packet in the phase for the spacing check.
                            List<QIMsg> qIMsgsProps = qIPhaseControl_1.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_0x78);
                            // Spacing between consecutive 0x78 packets is judged against 5000 and
                            // 3000 on the same timing sub-result.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(QI_TestResult_4_6_3, qIMsgsProps, 5000, 3000);
                            // Reads the decoded message type element of the first 0x78 packet; its
                            // ParamValue is compared to the header byte sent in ExecuteTestcase.
                            QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qiMsg_1.iMsgElements, MsgDecodedEnum.MESGTYPE);
                            // This overrides the count verdict set above.
                            if (qIMsgElement.ParamValue == 0x78)
                            {
                                QI_TestResult_4_6_1.UpdateTestResult(TestResult.PASS);
                                QI_TestResult_4_6_1.UpdateTestDesc("Tester sent " + qiMsg_1.msgType.ToString() + " at " + ModuleHelper.FormatTime(qiMsg_1.dStartTime, Units.S));
                            }
                            else
                            {
                                QI_TestResult_4_6_1.UpdateTestResult(TestResult.FAIL);
                                QI_TestResult_4_6_1.UpdateTestDesc("Tester unable to send Prop 0x78 data packet");
                            }
                        }
                        else
                        {
                            // With no 0x78 packet, the timing result fails and the proprietary
                            // result keeps the count verdict and description set above.
                            QI_TestResult_4_6_3.UpdateTestResult(TestResult.FAIL);
                            QI_TestResult_4_6_3.UpdateTestDesc("Tester failed to send Proprietary Packet .");
                        }
                        // The proprietary and timing sub-results are reported only on this path.
                        qITest.AddTest(QI_TestResult_4_6_1);
                        qITest.AddTest(QI_TestResult_4_6_2);
                        qITest.AddTest(QI_TestResult_4_6_3);
                    }
                    else
                    {
                        // With no control error there is no time reference, so only the control
                        // error sub-result is reported.
                        QI_TestResult_4_6_2.UpdateTestResult(TestResult.FAIL);
                        QI_TestResult_4_6_2.UpdateTestDesc("Tester failed to send Control error Packet .");
                        qITest.AddTest(QI_TestResult_4_6_2);
                    }
                }
                else
                {
                    // The phase lookup found no power transfer phase with 0x78 packets, so no
                    // packet checks can run.
                    QI_TestResult_4_6_2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Prop 0x78 packets.");
                    QI_TestResult_4_6_2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QI_TestResult_4_6_2);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Default, testCase.TestId + " --> ValidateTest()" + ex); }
            return Reslt;
        }
        /// <summary>
        /// Builds a new StatusMessage on each call; ExecuteTestcase passes it to waitforvalidMsgs
        /// as the list of packets to wait for.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            // The control error is expected first (order 1), then the proprietary packet (order
            // 2); the closing 2 is the element count.
            StatusMessageElement qIStatusObj = new StatusMessageElement(MsgType.ControlError, false, 1);
            // These texts give the operator the received and not-received status for the control
            // error during the wait.
            qIStatusObj.strReceivedExpData = "Tester establishes Communication with BSUT.";
            qIStatusObj.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(qIStatusObj);
            // The proprietary element uses MsgType.Proprietary_0x78, the same type ValidateTest
            // searches for.
            StatusMessageElement qiStatusObj1 = new StatusMessageElement(MsgType.Proprietary_0x78, false, 2);
            qiStatusObj1.strReceivedExpData = $"Tester sent Proprietary/7 data packet.";
            qiStatusObj1.strNotreceivedExpData = $"Tester yet to send Proprietary/7 data packet, please adjust the coil!";
            statusMessageElements.Add(qiStatusObj1);
            return new StatusMessage(statusMessageElements, 2);
        }
        #endregion
    }
}
