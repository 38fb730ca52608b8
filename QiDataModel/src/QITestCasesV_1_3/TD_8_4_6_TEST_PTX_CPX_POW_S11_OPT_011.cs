/*
 * Runs a Qi sub-case in which the tester, on the PTX coil, keeps sending a proprietary packet with
 * header 0x84 during power transfer, then grades the captured traffic. ExecuteTestcase drives the
 * tester and the user prompts, and appends the captured messages to qIvalidationhelpers.
 * ValidateTest later reads the first entry of that list, so ExecuteTestcase must run first on the
 * same instance. Validation produces up to three sub-results: the packet's count and decoded type,
 * a Control Error reference packet, and the timing of the first 0x84 packet against that
 * reference. AddStatusMsgs supplies the packets that the capture wait watches for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_011 : QITestCases.iTestCase
    {
        #region DATA MEMBERS
        /// <summary>
        /// Comes from the constructor; every tester, helper and wait call goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set through testCase before ExecuteTestcase or ValidateTest runs, since both
        /// read it without a null check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected ExecuteTestcase run appends one entry, and validation reads only index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region PROPERTIES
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
        /// <summary>
        /// Starts with an empty capture list, so ValidateTest reports FAIL and asks for a re-run if
        /// no capture has been stored.
        /// </summary>
        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_011()
        {
            this.ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this.qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Start_Service and Stop_Service bracket the run whether or not the case is selected. Only
        /// a selected case sends packets and stores a capture.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool res = false;
            ObjComm.Start_Service(testCase.TestId, null);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<QiPacket> pktslist = new List<QiPacket>();
                // Header 0x84 must stay in step with MsgType.Proprietary_0x84 and the 0x84 check in
                // ValidateTest.
                QiPacket pktOb = new QiPacket(5, 0, 0x84, 0x00, false, false);
                pktOb.payload = new List<byte>();
                // The helper builds the payload for the same 0x84 header, so the header and the
                // payload agree.
                pktOb.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x84));
                pktOb.PreambleCount = 0;
                pktOb.enableRandomPayload = true;
                pktslist.Add(pktOb);

                // Clears the tester's previous test case before the one-packet list is handed to
                // LoopPacketwithTimer.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.bModeType, pktslist);

                // The packet loop is configured before the test case starts and before the user is
                // asked to initiate wireless power.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTX_CPX_POWER_S1_1__CHARGE_S1_2, false, false);
                ObjComm.Pol_UserInteractions(TestAction.InitiateWPC, CoilType.PTX);
                // A 500 wait separates the initiate prompt from the additional-action prompt.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.AddtionalAction, CoilType.PTX);
                // Waits for the Control Error and 0x84 packets listed by AddStatusMsgs. The
                // messages are read only after this returns.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps the captured messages for the PTX coil with no compliance sub-test. This
                // is the entry that ValidateTest consumes.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return res;
        }
        /// <summary>
        /// Does nothing in manual mode and leaves the result object untouched. With at least one
        /// capture it validates only the first one. With none it marks the whole case FAIL.
        /// </summary>
        public bool ValidateTest()
        {
            bool res = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current TestResult after the sub-results have
                    // been added to it.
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
        /// <summary>
        /// Finds the power transfer phase that holds 0x84 packets and uses its first Control Error
        /// as the time reference. It then grades the 0x84 packets (sub-result 1), the reference
        /// itself (2), and the arrival of the first 0x84 packet (3). An exception is logged with
        /// the test id. Because AddTest runs only at the end of each branch, an exception drops
        /// every sub-result not yet added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Reslt = false;
            QITestResult QI_TestResult_4_6_1 = new QITestResult("TD_8_4_6 : Verify Proprietary/8 Packet", 1);
            QITestResult QI_TestResult_4_6_2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2);
            QITestResult QI_TestResult_4_6_3 = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);

            try
            {
                QIPhaseControl qIPhaseControl_1 = this.ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.Proprietary_0x84);
                // A null phase leads to the final else, which adds only sub-result 2, as FAIL.
                if (qIPhaseControl_1 != null)
                {
                    // The start time of this first Control Error anchors the timing window below.
                    // Without it, only sub-result 2 is added, as FAIL.
                    QIMsg QI_Ctrlerr_Temp = this.ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_1, MsgType.ControlError, 1);
                    if (QI_Ctrlerr_Temp != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(QI_TestResult_4_6_2, QI_Ctrlerr_Temp.GlobalPktIndex, QI_Ctrlerr_Temp.dStartTime, QI_Ctrlerr_Temp.dStartTime);
                        QI_TestResult_4_6_2.UpdateTestResult(TestResult.PASS);
                        List<QIMsg> qIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControl_1.qIMsgs, MsgType.Proprietary_0x84);
                        // Five or more 0x84 packets pass sub-result 1 at the first packet, and
                        // fewer give INCONCLUSIVE. The decoded-type check further down can
                        // overwrite this result.
                        if (qIMsgs.Count >= 5)
                        {
                            QI_TestResult_4_6_1.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(QI_TestResult_4_6_1, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStartTime);
                            
                        }
                        else QI_TestResult_4_6_1.UpdateTestResult(TestResult.INCONCLUSIVE);
                        // The count is written whatever the outcome, for example "Tester sent 3
                        // PROP packets".
                        QI_TestResult_4_6_1.UpdateTestDesc("Tester sent " + qIMsgs.Count.ToString() + " PROP packets", -1);
                        QIMsg qiMsg_1 = this.ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_1, MsgType.Proprietary_0x84, 1);
                        if (qiMsg_1 != null)
                        {
                            // Both bounds are strict. With a Control Error at 10, a first 0x84
                            // packet at 12.5 passes, but one at exactly 12 or 18 fails.
                            if (qiMsg_1.dStartTime < QI_Ctrlerr_Temp.dStartTime + 8 && qiMsg_1.dStartTime > QI_Ctrlerr_Temp.dStartTime + 2)
                                QI_TestResult_4_6_3.UpdateTestResult(TestResult.PASS);
                            else QI_TestResult_4_6_3.UpdateTestResult(TestResult.FAIL);
                            QI_TestResult_4_6_3.UpdateTestDesc("Tester sent Proprietary/8 packet at " + ModuleHelper.FormatTime(qiMsg_1.dStartTime, Units.S) + " Limits[ " +
                                 ModuleHelper.FormatTime(QI_Ctrlerr_Temp.dStartTime + 2, Units.S) + "~" + ModuleHelper.FormatTime(QI_Ctrlerr_Temp.dStartTime + 8, Units.S) + " ]");

                            List<QIMsg> qIMsgsProps = qIPhaseControl_1.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_0x84);
                            // Adds the spacing check between successive 0x84 packets to the same
                            // timing sub-result, passing 5000 and 3000 to the helper.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(QI_TestResult_4_6_3, qIMsgsProps, 5000,3000);
                            QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qiMsg_1.iMsgElements, MsgDecodedEnum.MESGTYPE);
                            // The decoded message-type field of the first 0x84 packet decides
                            // sub-result 1 last, replacing the count-based result and description.
                            if (qIMsgElement.ParamValue == 0x84)
                            {
                                QI_TestResult_4_6_1.UpdateTestResult(TestResult.PASS);
                                QI_TestResult_4_6_1.UpdateTestDesc("Tester sent " + qiMsg_1.msgType.ToString() + " at " + ModuleHelper.FormatTime(qiMsg_1.dStartTime, Units.S));
                            }
                            else
                            {
                                QI_TestResult_4_6_1.UpdateTestResult(TestResult.FAIL);
                                QI_TestResult_4_6_1.UpdateTestDesc("Tester unable to send Prop 0x84 data packet");
                            }
                        }
                        else
                        {
                            // With no 0x84 packet found, sub-result 1 keeps its count-based result
                            // while the timing sub-result fails.
                            QI_TestResult_4_6_3.UpdateTestResult(TestResult.FAIL);
                            QI_TestResult_4_6_3.UpdateTestDesc("Tester failed to send Proprietary Packet .");
                        }
                        // Only this path adds all three sub-results, in the order 1, 2, 3.
                        qITest.AddTest(QI_TestResult_4_6_1);
                        qITest.AddTest(QI_TestResult_4_6_2);
                        qITest.AddTest(QI_TestResult_4_6_3);
                    }
                    else
                    {
                        QI_TestResult_4_6_2.UpdateTestResult(TestResult.FAIL);
                        QI_TestResult_4_6_2.UpdateTestDesc("Tester failed to send Control error Packet .");
                        qITest.AddTest(QI_TestResult_4_6_2);
                    }
                }
                else
                {
                    // Reached when no power transfer phase with 0x84 packets was found.
                    QI_TestResult_4_6_2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Prop 0x84 packets.");
                    QI_TestResult_4_6_2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QI_TestResult_4_6_2);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Default, testCase.TestId + " --> ValidateTest()" + ex); }
            return Reslt;
        }
        /// <summary>
        /// Lists what the capture wait looks for: Control Error first, then the 0x84 packet. Each
        /// entry carries the text for the received and the not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement qIStatusObj = new StatusMessageElement(MsgType.ControlError, false, 1);
            qIStatusObj.strReceivedExpData = "Tester establishes Communication with BSUT.";
            qIStatusObj.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(qIStatusObj);
            StatusMessageElement qiStatusObj1 = new StatusMessageElement(MsgType.Proprietary_0x84, false, 2);
            qiStatusObj1.strReceivedExpData = $"Tester sent Proprietary/8 data packet.";
            qiStatusObj1.strNotreceivedExpData = $"Tester yet to send Proprietary/8 data packet, please adjust the coil!";
            statusMessageElements.Add(qiStatusObj1);
            return new StatusMessage(statusMessageElements, 2);
        }
        #endregion
    }
}
