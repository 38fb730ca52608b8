/*
 * Runs and grades a compliance scenario on a BPP5W coil in which the tester sends a proprietary
 * packet whose payload ends in sixteen zero bytes, and the BSUT's reply to it is checked.
 * ExecuteTestcase brackets the run with Start_Service and Stop_Service, walks the operator through
 * placement and communication, waits for the status messages from AddStatusMsgs and stores the
 * capture in qIvalidationhelpers. ValidateTest grades the first stored capture in stages, each
 * gating the next, and adds numbered sub-results to the test result object. Validation with no
 * stored capture marks the test FAIL.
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
    /// Test case like the 033 case, but the inserted proprietary packet is 16 bytes and is matched
    /// as MsgType.Proprietary_0xC4 rather than PROP.
    /// </summary>
    internal class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_034 : QITestCases.iTestCase
    {
        #region public member Declaration

        /// <summary>
        /// Must be set before ExecuteTestcase or the parameterless ValidateTest, which read its
        /// TestId and TestResultObject.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Filled in the constructor from GetTesterCommCfgObject; all tester control and packet
        /// searches below go through this object.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// ExecuteTestcase appends one helper for each selected run, and only the first one is ever
        /// validated.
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


        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_034()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// An unselected test still starts and stops the service but stores no capture, which leads
        /// ValidateTest to its FAIL branch.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetValue = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The payload is the EnumDecodeV_1_3 result for PROP_16 with sixteen 0x00 bytes
                // appended; a returned list of n bytes becomes n + 16 long.
                List<byte> lstdata_trans = new List<byte>();
                lstdata_trans =  ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_16);
                for (int x = 0; x < 16; x++)
                    lstdata_trans.Add(0x00);
                CoilType coilType = CoilType.BPP5W;
                ObjComm.StartTestCase_V_1_3(3, coilType, SectionID.Section10, true, true, lstdata_trans);
                // The prompts are ordered: tester placement, WaitFor(500), then communication
                // setup.
                ObjComm.Pol_UserInteractions(TestAction.TX_Place, CoilType.BPP5W, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.COMM_Estb, coilType, true);
                // The wait is limited by the two-minute timing parameter and follows the entries
                // from AddStatusMsgs. Getupdatedmsgs runs afterwards unconditionally, so a capture
                // is stored even if not every expected message appeared.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRetValue;
        }


        /// <summary>
        /// Returns false without grading in manual mode. Otherwise it validates
        /// qIvalidationhelpers[0] only, or marks FAIL with a re-run hint when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            if (!ModuleHelper.IsManualMode)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The object's TestResult is fed back through UpdateTestResult after the
                    // sub-results have been added.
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
        /// Sub-result 1 covers the power transfer phase, 2 the 0xC4 packet, 3 the inserted sequence
        /// and 4 the reply. A failed stage adds its own FAIL and stops there. Any exception is
        /// logged with the test id and swallowed, and sub-results added before it remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetValue = false;
            try
            {
                QITestResult qITestresult_PTX = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITestresult_PROP = new QITestResult("TD_8_4_3 : Verify Proprietary 0xC4 Packet", 2);
                QITestResult qITestresult_InsertedPkt = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITestresult_PROPResp = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0xC4Packet", 4);

                // When no power transfer phase is found, only the PTX FAIL at the end of the
                // method is added.
                QIPhaseControl qIPhaseControl_ExpectedPage2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase,
                           0, 0, MsgType.SSP);
                if (qIPhaseControl_ExpectedPage2 != null)
                {
                    qITestresult_PTX.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITestresult_PTX);
                    // Searches by MsgType.Proprietary_0xC4, the same type used in the sequence
                    // list and in AddStatusMsgs.
                    QIMsg iMsg_PROP = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_ExpectedPage2, MsgType.Proprietary_0xC4, 1);
                    if (iMsg_PROP != null)
                    {
                        qITestresult_PROP.UpdateTestResult(TestResult.PASS);
                        qITestresult_PROP.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(iMsg_PROP.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qITestresult_PROP, iMsg_PROP.GlobalPktIndex,
                            iMsg_PROP.dStartTime, iMsg_PROP.dStopTime);

                        qITest.AddTest(qITestresult_PROP);

                        // The order the inserted packets must appear in; the helper matches it
                        // against the phase's messages.
                        List<MsgType> lsTemp = new List<MsgType>
                        {
                            MsgType.SetRPMsg,
                            MsgType.ControlError,
                            MsgType.Proprietary_0xC4
                        };
                        List<MsgType> insertedSequence;

                        // The loop checks four occurrences, with j passed as the occurrence index;
                        // failure text adds one, so j = 0 reads "for 1 time."
                        for (int j = 0; j < 4; j++)
                        {
                            
                            List<QIMsg> lPktSequence = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl_ExpectedPage2.qIMsgs,
                                                    lsTemp, out insertedSequence, j, true);
                            // New objects on each pass keep one inserted-sequence result per
                            // occurrence; the response result is left null unless a 0xC4 packet is
                            // in the match.
                            qITestresult_InsertedPkt = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                            qITestresult_PROPResp = null;
                            // A null list or a match shorter than three packets fails the
                            // comparison and lands in the else branch.
                            if (lPktSequence?.Count == lsTemp.Count)
                            {
                                if (lPktSequence[0].msgType == MsgType.SetRPMsg)
                                {
                                    // The SetRP's RecomendRP value must be 0; any other value is
                                    // reported with its decoded text.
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
                                // Evaluated after the RP check, this overwrites its result and
                                // description, so the sequence check decides the final state.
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

                                // Found by type, so its position in the matched list does not
                                // matter.
                                QIMsg qIProp = lPktSequence.Find(x => x.msgType == MsgType.Proprietary_0xC4);

                                if (qIProp != null)
                                {
                                    // Finds the BSUT's reply to this packet within the phase's
                                    // messages.
                                    QIMsg iMsg_PROPresponse = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl_ExpectedPage2.qIMsgs, qIProp, MsgDecodedEnum.MsgSent);
                                    qITestresult_PROPResp = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0xC4Packet", 4);
                                    if (iMsg_PROPresponse != null)
                                    {
                                        // Identification or DSPMsg is a PASS and ACK or NCE is NA;
                                        // other reply types leave the constructed result unchanged
                                        // while still setting the description and timing.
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
                                qITestresult_InsertedPkt.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for "+(j+1).ToString()+" time.");
                            }

                            // Added once per pass, so four inserted-sequence results appear
                            // whenever the loop runs.
                            qITest.AddTest(qITestresult_InsertedPkt);
                            // qITestresult_PROPResp is only added when a response check was
                            // made for this occurrence.
                            if (qITestresult_PROPResp != null)
                                qITest.AddTest(qITestresult_PROPResp);
                        }


                    }
                    else
                    {
                        // Only sub-results 1 and 2 are added on this path; no sequence checks
                        // follow.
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
                // Logged only; control returns to the caller, which still reapplies the test
                // result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
                
            }
            return bRetValue;
        }

        /// <summary>
        /// Two progress entries for waitforvalidMsgs: ControlError, numbered 1, confirms that
        /// communication is up, and Proprietary_0xC4, numbered 2, confirms that the packet was
        /// sent. Each entry holds a text for when the message is seen and one for while it is
        /// awaited.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stats = new List<StatusMessageElement>();
            StatusMessageElement msgcomments1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            msgcomments1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            msgcomments1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stats.Add(msgcomments1);
            StatusMessageElement msgcomments2 = new StatusMessageElement(MsgType.Proprietary_0xC4, false, 2);
            msgcomments2.strReceivedExpData = "Tester sent Prop 0xC4 data packet.";
            msgcomments2.strNotreceivedExpData = "Tester yet to send Prop 0xC4, please adjust the coil!";
            stats.Add(msgcomments2);
            return new StatusMessage(stats, 2);
        }


       

        #endregion

    }
}
