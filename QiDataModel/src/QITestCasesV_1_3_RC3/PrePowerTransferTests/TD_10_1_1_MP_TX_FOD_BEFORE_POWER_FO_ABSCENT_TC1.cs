/*
 * Runs a pre-power-transfer check in which the tester sends FOD status packets with no foreign
 * object present, then grades the transmitter's responses and the FOD values the tester reported.
 * ExecuteTestcase configures the tester and legacy coil, asks the operator to place the coil, and
 * waits for the messages that AddStatusMsgs lists. It then appends the capture to the validation
 * list. ValidateTest then grades the first stored capture through its two-argument overload, which
 * adds up to three sub-results to the case's result object. testCase must be assigned before
 * either method runs, and ExecuteTestcase must run before ValidateTest.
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
    /// TD_10_1_1_MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1
    /// </summary>
    public class TD_10_1_1_MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1 : iTestCase
    {
        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject and replaceable
        /// through ObjComm; every tester call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Stays null until testCase is assigned, and both ExecuteTestcase and ValidateTest
        /// dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture per run and nothing clears the list, but
        /// ValidateTest grades only the entry at index zero.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Compared against the integer value of a response packet's msgType when grading the
        /// replies to FOD packets.
        /// </summary>
        private const int ACK_RESPONSE = 65511;
        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        public TD_10_1_1_MP_TX_FOD_BEFORE_POWER_FO_ABSCENT_TC1()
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
            // Never set to true, so the method returns false on every path and the outcome is kept
            // in the test result object.
            bool result = false;
            // Applies to EPP and EPP5 products only; any other profile is marked passed with a
            // note and nothing is captured.
            if (QIHelper._dutProfile == DutProfile.EPP || QIHelper._dutProfile == DutProfile.EPP5)
            {
                //Start the service
                ObjComm.Start_Service(testCase.TestId.ToString(), null);
                // The service is started before the selection check, so it starts and stops even
                // when the case is not selected.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    //Clear the previous test case
                    ObjComm.objTester.ClearPrevTestCase();
                    //select the appropriate coil from Coil selection
                    ObjComm.objTester.CoilSelection(CoilType.SMALL_TPR_LEGACY, true); //TPR#1
                    // Resonance frequency is the value set for this case, the reverse of the QF
                    // setup in the object present case.
                    ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                    // The 10 and 2 match the 10 percent and 2 percent offsets that ValidateTest
                    // applies to the coil's expected Q factor and resonance frequency, so changing
                    // one side breaks the comparison.
                    ObjComm.objTester.ConfigureResonanse_Freq(true, 2);
                    //Start the Test Case
                    ObjComm.StartTestCase_V_1_3(1, CoilType.SMALL_TPR_LEGACY, SectionID.PING_PHASE, true);
                    DialogResult dr = FWAppObj.FWHost.ShowMessage("Place the TPR#1F coil on the BSUT and click Ok ", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    // Cancelling the prompt leaves the validation list empty, and ValidateTest
                    // then reports a test error.
                    if (dr == DialogResult.OK)
                    {
                        // The return value is not checked, so the capture is stored whether or not
                        // both required messages arrived within the wait.
                        ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // The coil type stored here matches the one selected above and the one
                        // ValidateTest uses for its expected values.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SMALL_TPR_LEGACY));
                    }
                }

                //stop the service
                ObjComm.Stop_Service(testCase.TestId.ToString());

            }
            else
            {
                // The service is never started on this path and the selection flag is not
                // consulted, so unselected cases are also marked passed.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP & EPP5 Power Transmitter Products");
            }
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is graded, the result object is left as it was, and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload also returns false; the verdict is carried by the sub-results
                    // it adds to the result object.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // This branch also runs for profiles that ExecuteTestcase marked passed,
                    // because those runs add no capture, so the earlier pass is replaced here.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return result;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                // Which sub-results are added depends on the path: only the first when no phase is
                // found, the first and second when fewer than two packets are found, and all three
                // otherwise.
                QITestResult qITest1 = new QITestResult("TD_10_1_1 : Verify Negotiation Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_10_1_1 : Verify Response of both FOD status packets", 2);
                QITestResult qITest3 = new QITestResult("TD_10_1_1 : Verify FOD packets", 3);
                // Both expected values come from the same coil type that ExecuteTestcase selects.
                double expectedQFactor = ObjComm.objhelper.updateCoilQFactor(CoilType.SMALL_TPR_LEGACY);
                double expectedResonenceFreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.SMALL_TPR_LEGACY);

                QIPhaseControl qIPhaseControl = null;

                // Finding the phase with the FOD status packet is itself the Negotiation check, so
                // a missing phase fails rather than erroring.
                qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.REGIONAL_STANDARD, MsgType.FODStatus, 1, MsgDecodedEnum.FOD_TYPE, true);
                if (qIPhaseControl != null)
                {
                    qITest1.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                    qITest.AddTest(qITest1);

                    List<QIMsg> selQIMsgList = new List<QIMsg>();
                    // Takes the last FOD status packet for FOD type value 0 and for value 1 within
                    // the found phase, so a repeated packet is graded only on its final
                    // occurrence.
                    QIMsg first = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_TYPE, 0);
                    QIMsg second = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.FOD_TYPE, 1);
                    if (first != null)
                        selQIMsgList.Add(first);
                    if (second != null)
                        selQIMsgList.Add(second);
                    // Both FOD status packet types must be present; with fewer only the count is
                    // reported and FOD values are not graded.
                    if (selQIMsgList.Count >= 2)
                    {
                        foreach (QIMsg qIMsg in selQIMsgList)
                        {
                            // The label stays "FOD" when the type is neither QF nor RF, and the
                            // third sub-result is then left untouched for that packet.
                            string FODType = "FOD";
                            QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
                            QIMsgElement FOD_Type = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.FOD_TYPE);
                            // If the FOD_TYPE element is missing, the lifted comparison is false,
                            // so neither branch runs, although the response is still checked
                            // below.
                            if (FOD_Type?.DecodedVal == (int)FODTypeEnum.QF)
                            {
                                //QF Nearest Number to the Coil Q_factor in percentage
                                int QFactor = ObjComm.objhelper.nearestNumberToDouble(expectedQFactor + (expectedQFactor * 10 / 100));
                                FODType = "FOD/QF";
                                QIMsgElement Factor = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.FOD_QF_VALUE);
                                // A missing element makes both lifted comparisons false, so it
                                // falls into the pass branch. An out-of-range value is reported as
                                // TEST_ERROR rather than FAIL.
                                if (Factor?.DecodedVal < QFactor - 1 || Factor?.DecodedVal > QFactor + 1)
                                    qITest3.UpdateTestResult(TestResult.TEST_ERROR);
                                else
                                    qITest3.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                                qITest3.UpdateTestDesc("Tester set FOD/QF value to " + Factor?.DecodedVal.ToString("#0.##"));
                            }
                            else if (FOD_Type?.DecodedVal == (int)FODTypeEnum.RF)
                            {
                                //ResonenceFreq_ERVOffset nearest number to the Coil Resonence Frequency
                                int ResonenceFreq = ObjComm.objhelper.nearestNumberToDouble(expectedResonenceFreq - (expectedResonenceFreq * 2 / 100));
                                FODType = "FOD/RF";
                                // The RF value is read from the same FOD_QF_VALUE element as the
                                // QF value.
                                QIMsgElement FreqOffset = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.FOD_QF_VALUE);
                                if (FreqOffset?.DecodedVal < ResonenceFreq - 1 || FreqOffset?.DecodedVal > ResonenceFreq + 1)
                                    qITest3.UpdateTestResult(TestResult.TEST_ERROR);
                                else
                                    qITest3.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                                // Only the RF branch maps the packet index and timing onto the
                                // third sub-result, using the packet start time as both start and
                                // stop.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest3, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStartTime);
                                qITest3.UpdateTestDesc("Tester set FOD/RF value to " + FreqOffset?.DecodedVal.ToString("#0.##"));
                            }
                            // Responses are searched across the whole capture here, not only
                            // within the FOD phase.
                            QIMsg Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg, MsgDecodedEnum.TYPE);
                            if (Response != null)
                            {
                                // The response's index is mapped with its start time used as both
                                // start and stop, before the reply type is checked.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest2, Response.GlobalPktIndex, Response.dStartTime, Response.dStartTime);
                                // With no object present every FOD packet must receive an ACK; any
                                // other reply fails.
                                if (((int)Response.msgType) == ACK_RESPONSE)
                                {
                                    qITest2.UpdateTestResult(TestResult.PASSED_AND_COMPLETED);
                                    qITest2.UpdateTestDesc(FODType + " packet observed at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MS) + ", Its response is " + Response.msgType.ToString());
                                }
                                else
                                {
                                    qITest2.UpdateTestResult(TestResult.FAIL);
                                    qITest2.UpdateTestDesc(FODType + " packet observed at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MS) + ", Its response is " + Response.msgType.ToString());
                                }

                            }
                            else
                            {
                                qITest2.UpdateTestResult(TestResult.TEST_ERROR);
                                qITest2.UpdateTestDesc("No response observed for " + FODType + " packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.MS));
                            }
                        }
                        // Results are overwritten per packet, so the reported response result
                        // reflects the last packet graded.
                        qITest.AddTest(qITest2);
                        // The third sub-result is added even when no packet matched QF or RF, in
                        // which case it keeps the state it was created with.
                        qITest.AddTest(qITest3);
                    }
                    else
                    {
                        // The count reported here is 0 or 1, and the FOD value check is not added.
                        qITest2.UpdateTestDesc("Number of FOD status packets observed " + selQIMsgList.Count.ToString());
                        qITest2.UpdateTestResult(TestResult.TEST_ERROR);
                        qITest.AddTest(qITest2);
                    }
                }
                else
                {
                    // A missing phase is graded FAIL, unlike the capture and packet-count
                    // problems, which are reported as TEST_ERROR.
                    qITest1.UpdateTestDesc("Power transmitter does not give response to FOD packets");
                    qITest1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qITest1);
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged, so sub-results added before it stay in the result
                // object and false is still returned.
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

            // Both elements, this one and the identification packet below, are passed to
            // waitforvalidMsgs. The two text fields give the messages for the received and
            // not-yet-received states.
            StatusMessageElement sme = new StatusMessageElement(MsgType.FODStatus, false, 1, MsgDecodedEnum.TYPE, null);
            sme.strReceivedExpData = "Tester sent FOD data packet.";
            sme.strNotreceivedExpData = "Tester yet to send FOD data packet, please adjust the coil";
            sl.Add(sme);

            // The identification packet is a second required message, confirming communication
            // with the transmitter before grading.
            StatusMessageElement sme1 = new StatusMessageElement(MsgType.Identification, false, 2, MsgDecodedEnum.TYPE, null);
            sme1.strReceivedExpData = "Tester established Communication with BSUT.";
            sme1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            sl.Add(sme1);

            // The count of two matches the two elements added above.
            return new StatusMessage(sl, 2);
        }
        #endregion
    }
}
