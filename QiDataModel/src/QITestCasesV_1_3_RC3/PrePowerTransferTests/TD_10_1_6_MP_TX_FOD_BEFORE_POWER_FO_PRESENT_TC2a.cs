/*
 * Runs a Qi foreign-object-detection test before power transfer: ExecuteTestcase sets up the
 * tester, has the operator place the test receiver with a foreign object, captures the resulting
 * FOD status traffic and appends it to the validation list. ValidateTest later reads the first
 * stored capture, finds the FOD status packets and the transmitter's response, and adds pass or
 * error sub-results for the response, the FOD value and the power-removal timing to the test
 * result. The two methods share the communication object, the test case details and the validation
 * list, so testCase must be set and ExecuteTestcase must run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3.PrePowerTransferTests
{
    /// <summary>
    /// TD_10_1_6_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2a
    /// </summary>
    public class TD_10_1_6_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2a : iTestCase
    {
        /// <summary>
        /// Filled from the shared tester communication object in the constructor; the ObjComm
        /// property can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Stays null until a caller sets testCase; both ExecuteTestcase and ValidateTest
        /// dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each successful run appends one capture and nothing in this class clears it, so
        /// ValidateTest only ever reads the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Compared with a response message's type cast to int to classify the transmitter's reply
        /// to a FOD packet.
        /// </summary>
        private const int ACK_RESPONSE = 65511;
        private const int NAK_RESPONSE = 65512;
        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public TD_10_1_6_MP_TX_FOD_BEFORE_POWER_FO_PRESENT_TC2a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// 
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// 
        /// </summary>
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

        #region Methods

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // The shared flag is set false at the start of every call, whether or not the test is
            // selected.
            QIHelper.IsFODTestEnabled = false;
            // An unselected test does nothing and returns false.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The cast truncates, so a potentialPower of 6.9 becomes 6 and goes to the
                // not-applicable branch, as does any non-EPP profile.
                if ((int)ModuleHelper.potentialPower >= 7 && QIHelper._dutProfile == DutProfile.EPP)
                {
                    //Start the service
                    ObjComm.Start_Service(testCase.TestId.ToString(), null);

                    //Clear the previous test case
                    ObjComm.objTester.ClearPrevTestCase();

                    //select the appropriate coil from Coil selection
                    CoilType coilType = CoilType.SMALL_TPR_EPP;

                    // The same coil type is passed to StartTestCase_V_1_3 and stored with the
                    // capture, and ValidateTest looks up expected values for SMALL_TPR_EPP, so
                    // changing the coil means changing ValidateTest too.
                    ObjComm.objTester.CoilSelection(coilType, true);

                    //Configure Resonance_freq
                    ObjComm.objTester.ConfigureResonanse_Freq(false, 2);

                    //Configure Restance_Q
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);

                    // Blocks until the operator closes the dialog; capture only happens when the
                    // result is OK.
                    DialogResult dr = FWAppObj.FWHost.ShowMessage("Place TPR#MP1B along with FO#4 , FOposition = Offset min " + Environment.NewLine +
                                                           "Change Postion TPR with FO#4 (FOposition = FOposition + 1mm), until BSUT enters into Negotiation Phase"
                                                           , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Without OK nothing is captured, the service is still stopped, and
                    // ValidateTest later sees an empty list and reports a setup error.
                    if (dr == DialogResult.OK)
                    {

                        //Start the Test Case
                        ObjComm.StartTestCase_V_1_3(6, coilType, SectionID.PING_PHASE, true);

                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 300, 500, 750 }, new List<double>() { 0.0, -1, -1 });
                        // Waits for the packet described by AddStatusMsgs, passing the
                        // communication object's current update count.
                        ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                        // The capture is tagged with no compliance subtest and the coil used, and
                        // is what ValidateTest consumes.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));

                    }
                    //stop the service
                    ObjComm.Stop_Service(testCase.TestId.ToString());

                }
                else
                {
                    // Inapplicable products are recorded as passed with an explanation;
                    // ValidateTest keeps this result because it skips the error path for
                    // PASSED_AND_COMPLETED.
                    testObj.TestResultObject.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                    testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable EPP Power Transmitter Products having a Potential Load Power of 15W or higher ");
                }
            }
            // The outcome is reported through TestResultObject; the returned value stays false.
            return result;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode no validation happens and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is checked, and the overload's return value becomes
                    // this method's result.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (!(testCase.TestResultObject.TestResult == TestResult.PASSED_AND_COMPLETED))
                {
                    // Reached when nothing was captured, for example when the dialog was not
                    // confirmed or the wait ended without messages.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return result;
        }

        /// <summary>
        /// Builds sub-results and adds them to qITest; any exception is logged and swallowed, so
        /// sub-results added before it remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                // The numbers passed with each description order the sub-results inside the parent
                // result.
                QITestResult qITest1 = new QITestResult("TD 10_1_6 : Verify the Response of FOD packets", 1);
                QITestResult qITest2 = new QITestResult("TD 10_1_6 : Verify the Timing for Removal of Power signal", 2);
                QITestResult qITest3 = new QITestResult("TD_10_1_6 : Verify FOD packets", 3);
                QITestResult qITest4 = new QITestResult("TD_10_1_6 : Measure T_terminate at RP", 4);
                // Expected values come from the same coil type that ExecuteTestcase selects.
                double expectedQFactor = ObjComm.objhelper.updateCoilQFactor(CoilType.SMALL_TPR_EPP);
                double expectedResonenceFreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.SMALL_TPR_EPP);

                // The lookup is tried with 1 first and repeated with 0 only when the first call
                // finds no phase.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.REGIONAL_STANDARD, MsgType.FODStatus, 1, MsgDecodedEnum.FOD_TYPE);
                if (qIPhaseControl == null) qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.REGIONAL_STANDARD, MsgType.FODStatus, 0, MsgDecodedEnum.FOD_TYPE);

                if (qIPhaseControl != null)
                {
                    List<QIMsg> selQIMsgList = new List<QIMsg>();
                    // Up to two FOD status messages are selected, requested with 0 and with 1;
                    // null results are dropped, and with none the loop is skipped and qITest1 and
                    // qITest3 are added in their initial state.
                    QIMsg first = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_TYPE, 0);
                    QIMsg second = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_TYPE, 1);
                    if (first != null)
                        selQIMsgList.Add(first);
                    if (second != null)
                        selQIMsgList.Add(second);
                    foreach (QIMsg qIMsg in selQIMsgList)
                    {
                        string FODType = "FOD";
                        QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
                        QIMsgElement FOD_Type = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.FOD_TYPE);
                        // If the FOD type element is missing, the lifted comparison is false,
                        // neither branch runs and the label stays "FOD".
                        if (FOD_Type?.DecodedVal == (int)FODTypeEnum.QF)
                        {
                            //QF Nearest Number to the Coil Q_factor in percentage
                            int QFactor = ObjComm.objhelper.nearestNumberToDouble(expectedQFactor - (expectedQFactor * 10 / 100));
                            FODType = "FOD/QF";
                            QIMsgElement Factor = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.FOD_QF_VALUE);
                            // The reported value must lie within one of the computed number, so 45
                            // accepts 44 to 46; a null element makes both comparisons false and
                            // takes the pass branch.
                            if (Factor?.DecodedVal < QFactor - 1 || Factor?.DecodedVal > QFactor + 1)
                                qITest3.UpdateTestResult(TestResult.TEST_ERROR);
                            else
                                qITest3.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                            // Each processed message overwrites qITest3, so the last message
                            // examined decides its result.
                            qITest3.UpdateTestDesc("Tester set FOD/QF value to " + Factor?.DecodedVal.ToString("#0.##"));
                        }
                        else if (FOD_Type?.DecodedVal == (int)FODTypeEnum.RF)
                        {
                            //ResonenceFreq_ERVOffse nearest number to the Coil Resonence Frequency
                            int ResonenceFreq = ObjComm.objhelper.nearestNumberToDouble(expectedResonenceFreq + (expectedResonenceFreq * 2 / 100));
                            FODType = "FOD/RF";
                            QIMsgElement FreqOffset = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.FOD_QF_VALUE);
                            if (FreqOffset?.DecodedVal < ResonenceFreq - 1 || FreqOffset?.DecodedVal > ResonenceFreq + 1)
                                qITest3.UpdateTestResult(TestResult.TEST_ERROR);
                            else
                                qITest3.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                            qITest3.UpdateTestDesc("Tester set FOD/RF value to " + FreqOffset?.DecodedVal.ToString("#0.##"));
                        }
                        // Looks up the transmitter's reply to this particular FOD packet by its
                        // TYPE element.
                        QIMsg Response = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, qIMsg, MsgDecodedEnum.TYPE);
                        if (Response != null)
                        {
                            // A NAK passes the response check and then triggers the power-removal
                            // timing check; the break stops the loop, so a second FOD message is
                            // not examined.
                            if (((int)Response.msgType) == NAK_RESPONSE)
                            {
                                qITest1.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                                qITest1.UpdateTestDesc("Received Response for " + FODType + " packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MS) + " is " + Response.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(qITest1, Response.GlobalPktIndex, Response.dStartTime, Response.dStartTime);
                                // The search starts from the FOD phase's index for the following
                                // ping phase carrying the proprietary message, and the
                                // end-power-transfer packet is taken from it.
                                QIPhaseControl nxtPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ProtectionAndPowerTransferPing, qIPhaseControl.index, 0, MsgType.PROPRIETARY_c8);
                                QIMsg ok = nxtPhase != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(nxtPhase, MsgType.EndPowerTransfer, 1) : null;
                                if (ok != null)
                                {
                                    // Removal time runs from the end of the NAK to the start of
                                    // the end-power-transfer packet, for example 1002.0 - 998.5 =
                                    // 3.5, which passes the limit of 5; 6 would fail.
                                    double tremoval = ok.dStartTime - Response.dStopTime;
                                    if (tremoval <= 5) qITest2.UpdateTestResult(TestResult.PASSED_AND_COMPLETED); else qITest2.UpdateTestResult(TestResult.FAIL);
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest2, Response.GlobalPktIndex, ok.dStartTime, Response.dStopTime);
                                    qITest2.UpdateTestDesc("BSUT removed the power signal at " + ModuleHelper.FormatTime(ok.dStartTime, Units.MS) + " after receiving NAK Response with Tremoval as " + ModuleHelper.FormatTime(tremoval, Units.MS));
                                    qITest.AddTest(qITest2);
                                }
                                else
                                {
                                    qITest2.UpdateTestResult(TestResult.TEST_ERROR);
                                    qITest2.UpdateTestDesc("BSUT unable to remove the power signal");
                                    qITest.AddTest(qITest2);
                                }
                                break;

                            }
                            else if (((int)Response.msgType) == ACK_RESPONSE)
                            {
                                // An ACK passes the response check but the loop continues, and no
                                // timing sub-result is added on this path.
                                qITest1.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                                qITest1.UpdateTestDesc("Received Response for " + FODType + " packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MS) + " is " + Response.msgType.ToString());
                            }
                            else
                            {
                                // Any other response type is marked as a test error.
                                qITest1.UpdateTestResult(TestResult.TEST_ERROR);
                                qITest1.UpdateTestDesc("Received Response for " + FODType + " packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MS) + " is " + Response.msgType.ToString());
                            }

                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.TEST_ERROR);
                            qITest1.UpdateTestDesc("No response for " + FODType + " packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MS));
                        }
                    }
                    // The response and FOD value sub-results are added once, after all selected
                    // messages are processed.
                    qITest.AddTest(qITest1);
                    qITest.AddTest(qITest3);
                }
                else
                {
                    // No FOD status packet was found in a regional-standard phase under either
                    // lookup.
                    qITest1.UpdateTestResult(TestResult.TEST_ERROR);
                    qITest1.UpdateTestDesc("BSUT could not able to enter into Negotiation Phase with FOD packets, Verify the setup and rerun");
                    qITest.AddTest(qITest1);
                }

            }
            catch (Exception ex)
            {
                // Only the test id, method name and exception text are logged; the result is not
                // changed here.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_WRT_FILE, testCase.TestId + "-> ValidateTest()" + ex?.ToString());
            }
            return result;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> sl = new List<StatusMessageElement>();
            // A single expectation of one FOD status packet, whose two texts are shown to the
            // operator depending on whether it has arrived.
            StatusMessageElement sme = new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.TYPE, null);
            sme.strReceivedExpData = "Tester sent FOD data packet.";
            sme.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil";
            sl.Add(sme);
            // The count passed here matches the single element in the list.
            return new StatusMessage(sl, 1);
        }
        #endregion
    }
}
