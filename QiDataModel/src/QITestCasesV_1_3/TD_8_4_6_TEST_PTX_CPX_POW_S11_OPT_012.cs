/*
 * Runs the same Qi power-transfer sub-case with a proprietary packet whose header is 0xA4
 * (Proprietary/12), sent repeatedly from the PTX coil. ExecuteTestcase configures the packet loop,
 * prompts the user, waits for traffic and appends the capture to qIvalidationhelpers. ValidateTest
 * grades only the first capture, so it depends on an earlier ExecuteTestcase call on this
 * instance. The three sub-results cover the packet's count and decoded type, a Control Error
 * reference packet, and the timing of the first 0xA4 packet against that reference. AddStatusMsgs
 * names the packets the wait watches for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_012 : QITestCases.iTestCase
    {
        #region DATA MEMBERS
        /// <summary>
        /// Obtained in the constructor; all tester, helper and wait calls use it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before either ExecuteTestcase or ValidateTest, since
        /// both dereference it directly.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Grows by one entry per selected execution, and only index 0 is ever validated.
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
        /// An empty capture list at start makes ValidateTest fail with a re-run message until a
        /// capture is stored.
        /// </summary>
        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_012()
        {
            this.ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this.qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        #endregion

        #region METHODS
        /// <summary>
        /// The service is started and stopped even when the case is not selected. Packets are sent
        /// and messages captured only for a selected case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool res = false;
            ObjComm.Start_Service(testCase.TestId, null);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<QiPacket> pktslist = new List<QiPacket>();
                // Header 0xA4 here must match MsgType.Proprietary_0xA4 and the 0xA4 check in
                // ValidateTest; change all three together.
                QiPacket pktOb = new QiPacket(5, 0, 0xA4, 0x00, false, false);
                pktOb.payload = new List<byte>();
                // The helper derives the payload from the same 0xA4 header, keeping the header and
                // the payload consistent.
                pktOb.payload.AddRange(ObjComm.objhelper.UpdatePayload(0xA4));
                pktOb.PreambleCount = 0;
                pktOb.enableRandomPayload = true;
                pktslist.Add(pktOb);

                // Clears the tester's previous test case before the single-packet list is passed
                // to LoopPacketwithTimer.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.bModeType, pktslist);

                // The loop is set up before the test case starts and before the initiate prompt.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTX_CPX_POWER_S1_1__CHARGE_S1_2, false, false);
                ObjComm.Pol_UserInteractions(TestAction.InitiateWPC, CoilType.PTX);
                // A 500 wait sits between the two user prompts.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.AddtionalAction, CoilType.PTX);
                // Waits for the Control Error and 0xA4 packets from AddStatusMsgs. The capture is
                // read only after this call returns.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the capture for the PTX coil with no compliance sub-test; ValidateTest
                // reads it back.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return res;
        }
        /// <summary>
        /// Skipped entirely in manual mode. Otherwise it validates the first capture, or marks the
        /// case FAIL when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool res = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's own TestResult once the sub-results have been
                    // added.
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
        /// Locates the power transfer phase that carries 0xA4 packets and takes its first Control
        /// Error as the timing anchor. It then grades the 0xA4 packets, the anchor, and the first
        /// 0xA4 arrival time. An exception is logged with the test id. Any sub-result not yet
        /// passed to AddTest is then lost.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Reslt = false;
            QITestResult QI_TestResult_4_6_1 = new QITestResult("TD_8_4_6 : Verify Proprietary/12 Packet", 1);
            QITestResult QI_TestResult_4_6_2 = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2);
            QITestResult QI_TestResult_4_6_3 = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);

            try
            {
                QIPhaseControl qIPhaseControl_1 = this.ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.Proprietary_0xA4);
                // Without this phase, the final else adds only sub-result 2, as FAIL.
                if (qIPhaseControl_1 != null)
                {
                    // This Control Error's start time sets the window for sub-result 3. If it is
                    // missing, only sub-result 2 is reported, as FAIL.
                    QIMsg QI_Ctrlerr_Temp = this.ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_1, MsgType.ControlError, 1);
                    if (QI_Ctrlerr_Temp != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(QI_TestResult_4_6_2, QI_Ctrlerr_Temp.GlobalPktIndex, QI_Ctrlerr_Temp.dStartTime, QI_Ctrlerr_Temp.dStartTime);
                        QI_TestResult_4_6_2.UpdateTestResult(TestResult.PASS);
                        List<QIMsg> qIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControl_1.qIMsgs, MsgType.Proprietary_0xA4);
                        // At least five 0xA4 packets pass sub-result 1, mapped to the first
                        // packet, and fewer give INCONCLUSIVE. The later decoded-type check can
                        // replace this result.
                        if (qIMsgs.Count >= 5)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(QI_TestResult_4_6_1, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStartTime);
                            QI_TestResult_4_6_1.UpdateTestResult(TestResult.PASS);
                        }
                        else QI_TestResult_4_6_1.UpdateTestResult(TestResult.INCONCLUSIVE);
                        // Records the count in every case, for example "Tester sent 7 PROP
                        // packets".
                        QI_TestResult_4_6_1.UpdateTestDesc("Tester sent " + qIMsgs.Count.ToString() + " PROP packets", -1);
                        QIMsg qiMsg_1 = this.ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_1, MsgType.Proprietary_0xA4, 1);
                        if (qiMsg_1 != null)
                        {
                            // The window is open at both ends. A Control Error at 4 accepts a
                            // first 0xA4 packet at 6.1 but rejects one at 6 or 12.
                            if (qiMsg_1.dStartTime < QI_Ctrlerr_Temp.dStartTime + 8 && qiMsg_1.dStartTime > QI_Ctrlerr_Temp.dStartTime + 2)
                                QI_TestResult_4_6_3.UpdateTestResult(TestResult.PASS);
                            else QI_TestResult_4_6_3.UpdateTestResult(TestResult.FAIL);
                            QI_TestResult_4_6_3.UpdateTestDesc("Tester sent Proprietary/12 packet at " + ModuleHelper.FormatTime(qiMsg_1.dStartTime, Units.S) + " Limits[ " +
                                ModuleHelper.FormatTime(QI_Ctrlerr_Temp.dStartTime + 2, Units.S) + "~" + ModuleHelper.FormatTime(QI_Ctrlerr_Temp.dStartTime + 8, Units.S) + " ]");

                            List<QIMsg> qIMsgsProps = qIPhaseControl_1.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_0xA4);
                            // Folds the check of spacing between consecutive 0xA4 packets into the
                            // timing sub-result, passing 5000 and 3000 to the helper.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(QI_TestResult_4_6_3, qIMsgsProps, 5000, 3000);
                            QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qiMsg_1.iMsgElements, MsgDecodedEnum.MESGTYPE);
                            // The decoded message type of the first 0xA4 packet has the final say
                            // on sub-result 1, overwriting its earlier result and text.
                            if (qIMsgElement.ParamValue == 0xA4)
                            {
                                QI_TestResult_4_6_1.UpdateTestResult(TestResult.PASS);
                                QI_TestResult_4_6_1.UpdateTestDesc("Tester sent " + qiMsg_1.msgType.ToString() + " at " + ModuleHelper.FormatTime(qiMsg_1.dStartTime, Units.S));
                            }
                            else
                            {
                                QI_TestResult_4_6_1.UpdateTestResult(TestResult.FAIL);
                                QI_TestResult_4_6_1.UpdateTestDesc("Tester unable to send Prop 0xA4 data packet");
                            }
                        }
                        else
                        {
                            // When no 0xA4 packet is found, sub-result 1 keeps the count-based
                            // result and the timing sub-result fails.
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
                    // Reached when no power transfer phase containing 0xA4 packets was found.
                    QI_TestResult_4_6_2.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Prop 0xA4 packets.");
                    QI_TestResult_4_6_2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QI_TestResult_4_6_2);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Default, testCase.TestId + " --> ValidateTest()" + ex); }
            return Reslt;
        }
        /// <summary>
        /// Defines the two packets to wait for, Control Error first and then the 0xA4 packet, with
        /// the text for the received and the not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement qIStatusObj = new StatusMessageElement(MsgType.ControlError, false, 1);
            qIStatusObj.strReceivedExpData = "Tester establishes Communication with BSUT.";
            qIStatusObj.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(qIStatusObj);
            StatusMessageElement qiStatusObj1 = new StatusMessageElement(MsgType.Proprietary_0xA4, false, 2);
            qiStatusObj1.strReceivedExpData = $"Tester sent Proprietary/12 data packet.";
            qiStatusObj1.strNotreceivedExpData = $"Tester yet to send Proprietary/12 data packet, please adjust the coil!";
            statusMessageElements.Add(qiStatusObj1);
            return new StatusMessage(statusMessageElements, 2);
        }
        #endregion
    }
}
