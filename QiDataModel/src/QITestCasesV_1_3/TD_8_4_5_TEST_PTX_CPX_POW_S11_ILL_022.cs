/*
 * Runs and judges one transmitter compatibility case: the tester loops a single packet built from
 * 0x47 with a random payload, and the code then checks how the transmitter under test reacts to
 * the resulting ADT/4o packets. ExecuteTestcase wraps the run in Start_Service and Stop_Service,
 * arms the packet, starts section S11 case 51, waits for the expected messages and stores the
 * capture in qIvalidationhelpers. ValidateTest later reads only the first stored capture and adds
 * up to three sub-results to the test's result object: Control Error, ADT/4o timing and
 * termination. AddStatusMsgs supplies the two messages the capture wait watches for.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;

#endregion

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Each instance holds the comm object, the case details and the captures that ExecuteTestcase
    /// gathers for ValidateTest to read later.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_022 : iTestCase
    {

        #region member fields

        /// <summary>
        /// Both ExecuteTestcase and ValidateTest dereference this, so it must be set before either
        /// of them runs.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { this.testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { this.m_ObjComm = value; }
        }

        /// <summary>
        /// ExecuteTestcase appends one capture for each selected run, but ValidateTest reads only
        /// index 0, so any later captures are ignored.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        /// <summary>
        /// Takes the shared comm config from GetTesterCommCfgObject and starts with an empty
        /// capture list, so the Count check in ValidateTest works even before any run.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_022()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
           
        }

        /// <summary>
        /// When the case is not selected, nothing is sent or captured, but the service is still
        /// started and stopped around the check, and false is returned.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool flag_return = false;
            ObjComm.Start_Service(testCase.TestId);

            if(testCase.TestResultObject.m_IsSelected)
            {
                // update packets
                List<QiPacket> lstout = new List<QiPacket>();
                // Builds one outgoing packet with no preamble and random payload enabled;
                // UpdatePayload(0x47) supplies its starting payload bytes.
                QiPacket pkt = new QiPacket(5, 0x00, 0x47, 0x00, false, false);
                pkt.payload = new List<byte>();
                pkt.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x47));
                pkt.PreambleCount = 0;
                pkt.enableRandomPayload = true;
                lstout.Add(pkt);
                // State from the previous test case is cleared and the one-packet list is loaded
                // before StartTestCase_V_1_3, so the loop is in place when the case starts.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.NONE, lstout);

                ObjComm.StartTestCase_V_1_3(51, CoilType.Power_Transmitter, SectionID.PTx_ECCompatibilityTest_S11);
                // Start the experiment 
                ObjComm.Pol_UserInteractions(TestAction.StartExperiment, CoilType.Power_Transmitter);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopExperiment, CoilType.Power_Transmitter);
                // Waits for the two status messages from AddStatusMsgs, bounded by the
                // three-minute timing parameter; the messages are collected afterwards even if
                // neither one arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This capture is the only input to ValidateTest; when nothing is added,
                // ValidateTest records FAIL outside manual mode.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                
            }
            ObjComm.Stop_Service(testCase.TestId);
            return flag_return;
        }
        public bool ValidateTest()
        {
            bool flag_return = false;
            // In manual mode no validation runs, and the method returns false without touching the
            // result.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds the sub-results to TestResultObject; the next line then
                    // passes that object's resulting TestResult back through UpdateTestResult.
                    flag_return = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return flag_return;
        }
        /// <summary>
        /// The checks form a chain. With no Power Transfer phase or no Control Error, one failed
        /// sub-result ends it. With both, the Control Error passes and the ADT/4o and termination
        /// checks follow. With no ADT/4o, termination is judged from a Power Error Recovery phase
        /// instead.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            /*Test Steps 
             1. Coil B removed from testing proximity.
             2. Coil A places and centers on coil B on interface surface.
             3.Coil A receives Identification and Configuration packet from coil B. Wait 5s after receiving Configuration packet from coil B.
             4.Coil A transmits Control Error Packet for the following conditions: ADT/4o
                 *a.Repeat for 5s
             */
            bool flag_return = false;
            try
            {

                QITestResult CE_PKT_TR = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult AP_PKT_TR = new QITestResult("TD_8_4_5 : Verify ADT/4o packet", 2);
                QITestResult T_terminate_TR = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);


                QIPhaseControl _PowerTransfer;

                // Looks for a Power Transfer phase in the capture using the arguments 0 and 20; a
                // null result leads to the failure at the end of the method.
                _PowerTransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20);
                if (_PowerTransfer != null)
                {
                    QIMsg CE = ObjComm.objhelper.GetExpectedPacketfromPhase(_PowerTransfer, MsgType.ControlError, 1);
                    if (CE != null)
                    {
                        // Copies the Control Error's index and start time onto its sub-result;
                        // finding the packet at all is the pass condition.
                        ModuleHelper.Map_TestResult_Index_Timing(CE_PKT_TR, CE.GlobalPktIndex, CE.dStartTime, CE.dStartTime);
                        CE_PKT_TR.UpdateTestResult(TestResult.PASS);

                        qITest.AddTest(CE_PKT_TR);
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_PowerTransfer, MsgType.ADT_4o, 1);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(AP_PKT_TR, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // Applies an open window to the first ADT/4o start time: with a
                            // Control Error at 10, the check passes only for starts strictly
                            // between 12 and 18, so a start of exactly 12 or 18 fails.
                            if (Illegal_pkt.dStartTime < CE.dStartTime + 8 && Illegal_pkt.dStartTime > CE.dStartTime + 2)
                                AP_PKT_TR.UpdateTestResult(TestResult.PASS);
                            else
                                AP_PKT_TR.UpdateTestResult(TestResult.FAIL);

                            AP_PKT_TR.UpdateTestDesc("Tester sent ADT/4o packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.MSEC) + " Limits[ " + ModuleHelper.FormatTime(CE.dStartTime + 2, Units.MSEC) + "~" + ModuleHelper.FormatTime(CE.dStartTime + 8, Units.MSEC) + " ]", -1);

                            // Gathers every ADT/4o in the phase; the last one replaces the first
                            // as the reference point for the termination search below.
                            List<QIMsg> msgpackets = _PowerTransfer.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_4o);
                            if (msgpackets.Count > 0)
                                Illegal_pkt = msgpackets.Last();
                            else
                                Illegal_pkt = null;
                            // After the count is recorded, ValidateConsecutivePacketTiming judges
                            // the whole list against the limits 5000 and 3000.
                            AP_PKT_TR.UpdateTestDesc("Tester sent " + msgpackets.Count + " consecutive ADT/4o packets.", -1);
                            // Check for AP timing with first and last packets and verify with list of ADT/4o packets
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(AP_PKT_TR, msgpackets, 5 * 1000, 3 * 1000);
                            qITest.AddTest(AP_PKT_TR);


                            // Termination is the first TSTR anywhere in the capture that starts
                            // after the last ADT/4o, matched by comparing the UInt16 values of
                            // both enums.
                            QIMsg T_terminate = qIvalidationhelper.qIMsgs.Find(x => (UInt16)x.msgType == (UInt16)MsgDecodedEnum.TSTR && x.dStartTime > Illegal_pkt.dStartTime);
                            if (T_terminate != null)
                            {
                                ObjComm.objhelper.GetT_terminate(T_terminate_TR, T_terminate, Illegal_pkt);

                                /// T_Term time Validation ///
                                QIMsg PreviousMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.Receive, 0, T_terminate.iMsgInd);

                                // Measures the gap between T-terminate and the closest earlier
                                // received Configuration message before T_terminate.iMsgInd; above
                                // 60, the sub-result fails. If no Configuration message is found,
                                // the null-propagated difference is null, the comparison is false,
                                // and no failure is added.
                                if ((T_terminate.dStartTime - PreviousMsg?.dStartTime) > 60)
                                {
                                    T_terminate_TR.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                    T_terminate_TR.UpdateTestResult(TestResult.FAIL);
                                }

                                qITest.AddTest(T_terminate_TR);
                            }
                            else
                            {
                                // No TSTR after the last ADT/4o is reported as the transmitter not
                                // removing power.
                                T_terminate_TR.UpdateTestDesc("BSUT didn't removed power signal", -1);
                                T_terminate_TR.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(T_terminate_TR);
                            }
                        }
                        else
                        {
                            // With no ADT/4o, CE is reassigned to the last message of the Power
                            // Transfer phase, whatever its type. The TSTR is then taken from a
                            // Power Error Recovery phase searched from the Power Transfer phase's
                            // index.
                            CE = _PowerTransfer.qIMsgs.Last();
                            QIPhaseControl PTA;
                            PTA = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Error_Recovery, _PowerTransfer.index, 1);
                            if (PTA != null)
                            {
                                QIMsg T_terminate = ObjComm.objhelper.GetExpectedPacketfromPhase(PTA, MsgType.TSTR, 1);

                                // Judges that TSTR against the last message, using the ADT/4o
                                // message length from EnumHelper.
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(T_terminate_TR, CE, T_terminate, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_4o));
                            }
                            else
                            {
                                T_terminate_TR.UpdateTestDesc("BSUT didn't removed power signal", -1);
                                T_terminate_TR.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(T_terminate_TR);
                        }
                    }
                    else
                    {
                        CE_PKT_TR.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run", -1);
                        CE_PKT_TR.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(CE_PKT_TR);
                    }
                }
                else
                {
                    CE_PKT_TR.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/4o,Verify the setup and re run", -1);
                    CE_PKT_TR.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(CE_PKT_TR);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id; sub-results added before it stay in
                // qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return flag_return;
        }

        /// <summary>
        /// Builds the progress list for waitforvalidMsgs: Control Error as element 1 and ADT/4o as
        /// element 2, each with text for its received and not-yet-received states, plus a count of
        /// 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statuslist = new List<StatusMessageElement>();
            StatusMessageElement Statusbox1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            Statusbox1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            Statusbox1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statuslist.Add(Statusbox1);
            StatusMessageElement Statusbox2 = new StatusMessageElement(MsgType.ADT_4o, false, 2);
            Statusbox2.strReceivedExpData = "Tester sent ADT/4o data packet.";
            Statusbox2.strNotreceivedExpData = "Tester yet to send ADT/4o data packet, please adjust the coil!";
            statuslist.Add(Statusbox2);
            return new StatusMessage(statuslist, statuslist.Count);
        }

    }
}
