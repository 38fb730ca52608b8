/*
 * Runs one power transfer test case against the BSUT and grades what was captured. ExecuteTestcase
 * builds a payload with a random reserved header and starts the tester. It then has the operator
 * remove and place the coil, waits for the messages listed by AddStatusMsgs, and stores the
 * capture as a QIvalidationhelper. ValidateTest must follow. It takes the first stored capture and
 * records sub-results for the power transfer phase, the ADC/reserved packet, and four RP/0 CE ADC
 * sequences together with the BSUT reply to each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Implements iTestCase with three pieces of state: test details in testObj, the tester object
    /// from QI_TesterCommCfg.GetTesterCommCfgObject() in m_ObjComm, and the capture list in
    /// _qivalidation, filled by ExecuteTestcase and read by ValidateTest.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_008 : iTestCase
    {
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

        /// <summary>
        /// One capture is appended per selected run of ExecuteTestcase; ValidateTest grades only
        /// index 0.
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
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        //List of validation Helper classes to verify the validation
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Keeps the random reserved value of the latest run; only its first element goes into the
        /// header byte.
        /// </summary>
        private List<byte> adcReservedHeader = new List<byte>();
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_008()
        {
            // The tester object is taken at construction and is shared by both ExecuteTestcase and
            // ValidateTest unless ObjComm is reassigned.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started and stopped around the run even when the test is not selected;
        /// the bool stays false, and results flow through qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool testReturn = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Requests one random reserved value; its first element is used just below.
                adcReservedHeader = ObjComm.objhelper.getrandomADCReserved(1);
                List<byte> ch_data = new List<byte>(new byte[] { 0x25 });
                // The reserved value is shifted three bits left, and OR with 0 keeps the low three
                // bits clear; for example 5 << 3 = 40 (0x28). The byte cast drops higher bits, so
                // 33 << 3 = 264 becomes 8.
                byte header = (byte)((adcReservedHeader.First() << 3) | 0);
                List<byte> data = ObjComm.objhelper.getrandomData(1);
                ch_data.Add(header);
                // The payload is 0x25, then the header byte, then the random data bytes, given to
                // StartTestCase_V_1_3 for the power transfer test in the DTL section.
                ch_data.AddRange(data);
                CoilType coiltype = CoilType.Tester_Default_Coil;
                ObjComm.StartTestCase_V_1_3(TestMode_Type.Power_Transfer_Test, coiltype, SectionID.DTL, true, true, ch_data);
                // The operator removes the coil, the code pauses with WaitFor(500), and the tester
                // default coil is placed again before capture.
                ObjComm.Pol_UserInteractions(TestAction.Remove_Coil, CoilType.Manual_Coil, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Place_Coil, coiltype, true, true);
                // Waits, with the two-minute timing parameter, for the messages that AddStatusMsgs
                // describes; 10 and the update count are passed as given.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the messages from Getupdatedmsgs() with no compliance subtest and the
                // coil type used; each selected run adds one entry.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coiltype));
            }
            ObjComm.Stop_Service(testCase.TestId);

            return testReturn;
        }
        /// <summary>
        /// <see cref="ValidateTest()"/>
        /// Determines the testcase instance based on the criteria and invokes appropriate validation logic
        /// </summary>
        /// <returns>true/false</returns>

        public bool ValidateTest()
        {
            // Grading is skipped in manual mode, where false is returned. Without any capture the
            // overall result becomes FAIL with a hint to verify the setup.
            bool returnResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    returnResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the sub-results exist, the object's current TestResult is fed back into
                    // UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return returnResult;
        }
        /// <summary>
        /// Test Validation TD_8_4_3
        /// this method verifies the power transfer phase, the ADC/reserved packet,
        /// the inserted RP/0 CE ADC packet sequences and the response of the BSUT to each ADC packet
        /// </summary>
        /// <param name="qITest">QITestResult</param>
        /// <param name="qIvalidationhelper"> QIvalidationhelper</param>
        /// <returns>bool</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Each stage is checked only when the previous one found its message, and each adds
            // its own QITestResult to qITest. The bool returned stays false; the outcome is in the
            // sub-results.
            bool returnResult = false;
            try
            {
                QITestResult qIResult = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qIResult2 = new QITestResult("TD_8_4_3 : Verify ADC/reserved Packet", 2);
                QITestResult qIResult3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qIResult4 = new QITestResult("TD_8_4_3 : Verify Response of ADC/reserved Packet", 4);
                // Used only to test whether a power transfer phase containing an
                // AuxiliaryDataControl message exists. If so, it is replaced by GetMaxPhaseMsgs,
                // whose qIMsgs are searched from here on.
                QIPhaseControl qIPowerTransferPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.AuxiliaryDataControl);
                if (qIPowerTransferPhase != null)
                {
                    qIPowerTransferPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.AuxiliaryDataControl);
                    qIResult.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIResult);
                    // Without an AuxiliaryDataControl packet in the phase, only qIResult2 is
                    // added, as FAIL, and the sequence loop is skipped.
                    QIMsg adc_reserved = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPowerTransferPhase, MsgType.AuxiliaryDataControl);
                    if (adc_reserved != null)
                    {
                        qIResult2.UpdateTestResult(TestResult.PASS);
                        qIResult2.UpdateTestDesc("Tester sent ADC/reserved packet at " + ModuleHelper.FormatTime(adc_reserved.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qIResult2, adc_reserved.GlobalPktIndex, adc_reserved.dStartTime, adc_reserved.dStopTime);
                        qITest.AddTest(qIResult2);
                        // The sequence each pass looks for, in order: RP, CE, ADC.
                        List<MsgType> requiredmessages = new List<MsgType>() { MsgType.ADC_Rpt_ID, MsgType.ControlError, MsgType.AuxiliaryDataControl };

                        List<MsgType> missingmessages = null;
                        // Four passes, with i sent to the lookup and i + 1 to nthDescription for
                        // the labels. Every pass adds a new qIResult3 and qIResult4, so a full
                        // loop adds eight sub-results.
                        for (int i = 0; i < 4; i++)
                        {
                            List<QIMsg> adc_rp_ept_adc = ObjComm.objhelper.GetQImsgSequencefromList(qIPowerTransferPhase.qIMsgs, requiredmessages, out missingmessages, i, true);
                            qIResult3 = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            qIResult4 = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADC Packet", 4);
                            // A null list fails this comparison through the null-conditional, so
                            // absent or short sequences go to the FAIL branch.
                            if (adc_rp_ept_adc?.Count == requiredmessages.Count)
                            {
                                // With the reporter message first, an ADC_Reporter_ID value of 0
                                // (RP/0) gives PASS, and any other value gives FAIL showing the
                                // decoded value. The next check then sets result and description
                                // once more.
                                if (adc_rp_ept_adc[0].msgType == MsgType.ADC_Rpt_ID)
                                {
                                    QIMsgElement adc_rp = ObjComm.objhelper.GetQIdecodedElement(adc_rp_ept_adc[0].iMsgElements, MsgDecodedEnum.ADC_Reporter_ID);
                                    ModuleHelper.Map_TestResult_Index_Timing(qIResult3, adc_rp_ept_adc[0].GlobalPktIndex, adc_rp_ept_adc[0].dStartTime, adc_rp_ept_adc[0].dStopTime);
                                    if (adc_rp.ParamValue == 0)
                                    {
                                        qIResult3.UpdateTestResult(TestResult.PASS);
                                        qIResult3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(adc_rp_ept_adc.First().dStartTime));

                                    }
                                    else
                                    {
                                        qIResult3.UpdateTestResult(TestResult.FAIL);
                                        qIResult3.UpdateTestDesc("Tester sent RP/" + adc_rp.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(adc_rp_ept_adc.First().dStartTime));

                                    }

                                }
                                // FAIL when more than one required type is missing; with zero or
                                // one missing it is PASS, timed from the sequence's first message.
                                if (missingmessages.Count > 1)
                                {
                                    qIResult3.UpdateTestResult(TestResult.FAIL);
                                    qIResult3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC");
                                }
                                else
                                {
                                    qIResult3.UpdateTestResult(TestResult.PASS);
                                    qIResult3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADC at " + ModuleHelper.FormatTime(adc_rp_ept_adc.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qIResult3, adc_rp_ept_adc.First().GlobalPktIndex, adc_rp_ept_adc.First().dStartTime, adc_rp_ept_adc.First().dStopTime);
                                }
                                // The reply is looked up for this pass's AuxiliaryDataControl
                                // message; if there is none, qIResult4 is added with no result set
                                // here.
                                var adc_recvd = adc_rp_ept_adc.Find(x => x.msgType == MsgType.AuxiliaryDataControl);
                                if (adc_recvd != null)
                                {
                                    // The BSUT replying ACK or NAK gives PASS, another reply type
                                    // gives WARNING, and no reply gives FAIL citing the ADC
                                    // packet's time.
                                    var expqimsg = ObjComm.objhelper.GetQImessageResponse(qIPowerTransferPhase.qIMsgs, adc_recvd);
                                    if (expqimsg != null)
                                    {
                                        if (expqimsg.msgType == MsgType.NAK || expqimsg.msgType == MsgType.ACK)
                                            qIResult4.UpdateTestResult(TestResult.PASS);
                                        else
                                            qIResult4.UpdateTestResult(TestResult.WARNING);
                                        qIResult4.UpdateTestDesc("BSUT generated " + expqimsg.msgType.ToString() + " response for ADC packet at " + ModuleHelper.FormatTime(expqimsg.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(qIResult4, expqimsg.GlobalPktIndex, expqimsg.dStartTime, expqimsg.dStopTime);
                                    }
                                    else
                                    {
                                        qIResult4.UpdateTestResult(TestResult.FAIL);
                                        qIResult4.UpdateTestDesc("No Response is observed for ADC packet at " + ModuleHelper.FormatTime(adc_recvd.dStartTime));
                                    }
                                }

                            }
                            else
                            {
                                // No complete sequence for this pass, so both sub-results are FAIL
                                // and the next pass still runs.
                                qIResult3.UpdateTestResult(TestResult.FAIL);
                                qIResult3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC for "
                                    + ModuleHelper.nthDescription(i + 1) + " time.");
                                qIResult4.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(qIResult3);
                            qITest.AddTest(qIResult4);
                        }

                    }
                    else
                    {
                        qIResult2.UpdateTestResult(TestResult.FAIL);
                        qIResult2.UpdateTestDesc("Tester unable to send ADC/reserved data packet.");
                        qITest.AddTest(qIResult2);
                    }
                }
                else
                {
                    // No matching phase: qIResult alone is added as FAIL, and nothing further is
                    // checked.
                    qIResult.UpdateTestResult(TestResult.FAIL);
                    qIResult.UpdateTestDesc("Tester unable to send ADC/reserved data packet.");
                    qITest.AddTest(qIResult);
                }

            }

            catch (Exception e)
            {
                // An exception stops validation and writes a console log line with the test id;
                // sub-results added before it remain, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CONSOLE, testCase.TestId + "--> ValidateTest()" + e);
            }

            return returnResult;
        }
        /// <summary>
        /// Adds set of Messages required for this test case to be checked for
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Lists what ExecuteTestcase waits for: a ControlError entry and an
            // AuxiliaryDataControl entry, each carrying texts for the received and not-received
            // cases, the latter asking the operator to adjust the coil.
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement status_SigQual = new StatusMessageElement(TeldeVio.MsgType.ControlError, false, 1);
            status_SigQual.strReceivedExpData = "Tester establishes Communication with BSUT.";
            status_SigQual.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            status.Add(status_SigQual);
            StatusMessageElement status_TX_RP = new StatusMessageElement(TeldeVio.MsgType.AuxiliaryDataControl, false, 2);
            status_TX_RP.strReceivedExpData = "Tester sent ADC data packet.";
            status_TX_RP.strNotreceivedExpData = "Tester yet to send ADC, please adjust the coil!";
            status.Add(status_TX_RP);
            return new StatusMessage(status, 2);
        }
    }
}
