/*
 * Runs and grades one compliance scenario on a BPP5W coil in which the tester sends a PROP packet
 * whose payload ends in twelve zero bytes, and the BSUT's reply to it is checked. ExecuteTestcase
 * drives the tester through ObjComm, waits for the ControlError and PROP messages listed by
 * AddStatusMsgs, and stores what was captured as a QIvalidationhelper. The parameterless
 * ValidateTest then passes the first stored helper to the overload, which adds numbered
 * sub-results to the test result object. ExecuteTestcase must run before ValidateTest, or
 * validation reports a capture failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase or the parameterless ValidateTest runs,
    /// since both read its TestId and TestResultObject.
    /// </summary>
    internal class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_033 : QITestCases.iTestCase
    {
        #region public member Declaration

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Tester communication object, filled by the constructor from GetTesterCommCfgObject;
        /// every tester action, wait and packet lookup in this class goes through it.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Gets one entry for each selected run of ExecuteTestcase; validation reads only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }


        #endregion

        #region private member declaration

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region public methods


        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_033()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start_Service and Stop_Service bracket the call whether or not the test is selected; an
        /// unselected test stores no helper, so a later ValidateTest marks it FAIL.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetValue = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The payload is whatever EnumDecodeV_1_3 returns for PROP_12, followed by twelve
                // 0x00 bytes; a returned list of n bytes ends up n + 12 long.
                List<byte> lstdata_trans = new List<byte>();
                lstdata_trans = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_12);
                for (int x = 0; x < 12; x++)
                    lstdata_trans.Add(0x00);
                CoilType coilType = CoilType.BPP5W;
                ObjComm.StartTestCase_V_1_3(3, coilType, SectionID.Section10, true, true, lstdata_trans);
                // Operator steps run in a fixed order: place the tester, WaitFor(500), then
                // establish communication.
                ObjComm.Pol_UserInteractions(TestAction.TX_Place, CoilType.BPP5W, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.COMM_Estb, coilType, true);
                // The wait is bounded by the two-minute timing parameter and tracks the messages
                // AddStatusMsgs describes; Getupdatedmsgs is then called whatever the wait's
                // outcome, so a helper is stored either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRetValue;
        }


        /// <summary>
        /// In manual mode nothing is graded and false is returned. Otherwise only the first stored
        /// capture is validated, and an empty list marks the whole test FAIL with a re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the overload has added its sub-results, the object's own TestResult is
                    // passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }


        /// <summary>
        /// Stages gate each other: with no power transfer phase only sub-result 1 is added; with no
        /// PROP packet, 1 and 2; otherwise 1, 2 and then, for each of four occurrences, an
        /// inserted-sequence result and possibly a response result. Exceptions are logged with the
        /// test id and swallowed, so sub-results added before the failure stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetValue = false;
            try
            {
                QITestResult qITestresult_PTX = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITestresult_PROP = new QITestResult("TD_8_4_3 : Verify Proprietary 0xA4 Packet", 2);
                QITestResult qITestresult_InsertedPkt = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITestresult_PROPResp = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0xA4 Packet", 4);

                // A null phase sends control to the FAIL branch at the end of the method.
                QIPhaseControl qIPhaseControl_ExpectedPage2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase,
                           0, 0, MsgType.SSP);
                if (qIPhaseControl_ExpectedPage2 != null)
                {
                    qITestresult_PTX.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITestresult_PTX);
                    QIMsg iMsg_PROP = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_ExpectedPage2, MsgType.PROP, 1);
                    if (iMsg_PROP != null)
                    {
                        qITestresult_PROP.UpdateTestResult(TestResult.PASS);
                        qITestresult_PROP.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(iMsg_PROP.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qITestresult_PROP, iMsg_PROP.GlobalPktIndex,
                            iMsg_PROP.dStartTime, iMsg_PROP.dStopTime);

                        qITest.AddTest(qITestresult_PROP);

                        // Expected order of the inserted packets: SetRP, then ControlError, then
                        // PROP.
                        List<MsgType> lsTemp = new List<MsgType>
                        {
                            MsgType.SetRPMsg,
                            MsgType.ControlError,
                            MsgType.PROP
                        };
                        List<MsgType> insertedSequence;

                        // j is passed to the helper as the occurrence index, so four occurrences
                        // are checked; the failure text counts from one, so j = 2 prints "for 3
                        // time."
                        for (int j = 0; j < 4; j++)
                        {

                            List<QIMsg> lPktSequence = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl_ExpectedPage2.qIMsgs,
                                                    lsTemp, out insertedSequence, j, true);
                            // Fresh objects for each occurrence, so each occurrence is reported as
                            // its own sub-result; the response result stays null unless a PROP is
                            // found in the matched sequence.
                            qITestresult_InsertedPkt = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                            qITestresult_PROPResp = null;
                            // A null list makes the ?. comparison false, as does a partial match
                            // of one or two packets, and both go to the FAIL branch.
                            if (lPktSequence?.Count == lsTemp.Count)
                            {
                                if (lPktSequence[0].msgType == MsgType.SetRPMsg)
                                {
                                    // When the first matched packet is a SetRP, its RecomendRP
                                    // value must be 0 for this check to pass.
                                    QIMsgElement iMSbyte4 = ObjComm.objhelper.GetQIdecodedElement(lPktSequence[0].iMsgElements, MsgDecodedEnum.RecomendRP);
                                    if (iMSbyte4.ParamValue == 0)
                                    {
                                        qITestresult_InsertedPkt.UpdateTestResult(TestResult.PASS);
                                        qITestresult_InsertedPkt.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(lPktSequence.First().dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITestresult_InsertedPkt, lPktSequence.First().GlobalPktIndex,
                                        lPktSequence.First().dStartTime, lPktSequence.First().dStopTime);
                                    }
                                    else
                                    {
                                        qITestresult_InsertedPkt.UpdateTestResult(TestResult.FAIL);
                                        qITestresult_InsertedPkt.UpdateTestDesc("Tester sent RP/" + iMSbyte4.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(lPktSequence.First().dStartTime));
                                    }
                                }
                                // This check runs after the RP check and sets the result and
                                // description again, so its outcome is the one the sub-result
                                // keeps.
                                if (insertedSequence.Count > 1)
                                {
                                    qITestresult_InsertedPkt.UpdateTestResult(TestResult.FAIL);
                                    qITestresult_InsertedPkt.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                }
                                else
                                {
                                    qITestresult_InsertedPkt.UpdateTestResult(TestResult.PASS);
                                    qITestresult_InsertedPkt.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP at " + ModuleHelper.FormatTime(lPktSequence.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestresult_InsertedPkt, lPktSequence.First().GlobalPktIndex,
                                        lPktSequence.First().dStartTime, lPktSequence.First().dStopTime);
                                }

                                // The PROP is found by type within the matched sequence, not at a
                                // fixed position.
                                QIMsg qIProp = lPktSequence.Find(x => x.msgType == MsgType.PROP);

                                if (qIProp != null)
                                {
                                    // Looks up the BSUT's reply to this PROP among the phase's
                                    // messages.
                                    QIMsg iMsg_PROPresponse = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl_ExpectedPage2.qIMsgs, qIProp, MsgDecodedEnum.MsgSent);
                                    qITestresult_PROPResp = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0xA4 Packet", 4);
                                    if (iMsg_PROPresponse != null)
                                    {
                                        // Identification or DSPMsg passes and ACK or NCE gives NA;
                                        // any other type keeps the result the object was
                                        // constructed with, but it still gets the description and
                                        // timing below.
                                        if (iMsg_PROPresponse.msgType == MsgType.Identification
                                                || iMsg_PROPresponse.msgType == MsgType.DSPMsg)
                                            qITestresult_PROPResp.UpdateTestResult(TestResult.PASS);
                                        else if (iMsg_PROPresponse.msgType == MsgType.ACK
                                                || iMsg_PROPresponse.msgType == MsgType.NCE)
                                            qITestresult_PROPResp.UpdateTestResult(TestResult.NA);
                                        qITestresult_PROPResp.UpdateTestDesc("BSUT generated " + iMsg_PROPresponse.msgType.ToString()
                                            + " response for PROP packet at " + ModuleHelper.FormatTime(iMsg_PROPresponse.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITestresult_PROPResp, iMsg_PROPresponse.GlobalPktIndex,
                                         iMsg_PROPresponse.dStartTime, iMsg_PROPresponse.dStopTime);

                                    }
                                    else
                                    {
                                        qITestresult_PROPResp.UpdateTestResult(TestResult.FAIL);
                                        qITestresult_PROPResp.UpdateTestDesc("No Response is observed for PROP packet at " + ModuleHelper.FormatTime(qIProp.dStartTime));
                                    }
                                }
                            }

                            else
                            {
                                qITestresult_InsertedPkt.UpdateTestResult(TestResult.FAIL);
                                qITestresult_InsertedPkt.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for " + (j + 1).ToString() + " time.");
                            }

                            // Every occurrence adds its inserted-sequence result, so a run that
                            // reaches the loop adds four of them.
                            qITest.AddTest(qITestresult_InsertedPkt);
                            // qITestresult_PROPResp is only added when a response check was
                            // made for this occurrence.
                            if (qITestresult_PROPResp != null)
                                qITest.AddTest(qITestresult_PROPResp);
                        }


                    }
                    else
                    {
                        // This path adds sub-results 1 and 2 only; the sequence loop is skipped.
                        qITestresult_PROP.UpdateTestResult(TestResult.FAIL);
                        qITestresult_PROP.UpdateTestDesc("Tester failed to send PROP packet.");
                        qITest.AddTest(qITestresult_PROP);
                    }
                }
                else
                {
                    qITestresult_PTX.UpdateTestResult(TestResult.FAIL);
                    qITestresult_PTX.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(qITestresult_PTX);

                }
            }
            catch (Exception ex)
            {
                // The error is only logged; the method still returns normally to the parameterless
                // overload.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);

            }
            return bRetValue;
        }

        /// <summary>
        /// Builds the progress entries used by waitforvalidMsgs. ControlError (numbered 1) shows
        /// that communication is up, and PROP (numbered 2) shows that the packet was sent. Each
        /// entry carries a text for the message being seen and one for it not being seen yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stats = new List<StatusMessageElement>();
            StatusMessageElement msgcomments1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            msgcomments1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            msgcomments1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stats.Add(msgcomments1);
            StatusMessageElement msgcomments2 = new StatusMessageElement(MsgType.PROP, false, 2);
            msgcomments2.strReceivedExpData = "Tester sent Prop 0xA4 data packet.";
            msgcomments2.strNotreceivedExpData = "Tester yet to send Prop 0xA4, please adjust the coil!";
            stats.Add(msgcomments2);
            return new StatusMessage(stats, 2);
        }




        #endregion

    }
}
