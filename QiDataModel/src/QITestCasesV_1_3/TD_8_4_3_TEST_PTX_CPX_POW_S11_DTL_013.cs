/*
 * Runs one ADT/3e compliance case on section S11 with an A11 coil, then grades the captured
 * packets the same way as its ADT/2o counterpart. ExecuteTestcase builds a packet list headed by
 * byte 54, drives a coil placement and removal, waits for the packets AddStatusMsgs names, and
 * stores the capture as one QIvalidationhelper. ValidateTest grades only the first stored helper.
 * In the overload it confirms the Power Transfer Phase and the ADT/3e packet, then checks four RP,
 * CE, ADT/3e sequences and the BSUT response to each. Results go into numbered sub-results of the
 * case's result object; neither entry point returns true on any path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using QiDataModel;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be assigned before either ExecuteTestcase or ValidateTest runs, since both
    /// read it without a null check.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_013 : iTestCase
    {

        /// <summary>
        /// Backed by testObj, initially null; it provides the id for starting and stopping the
        /// service and the result object that receives every sub-result.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Filled by the constructor; replacing it redirects the service calls and every objhelper
        /// lookup made during validation.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Gains one helper per selected run; validation uses index 0 only, so later captures are
        /// ignored.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// The tester link comes from QI_TesterCommCfg.GetTesterCommCfgObject; the empty list lets
        /// ValidateTest detect that nothing was captured.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_013()
        {
            //step 2: create czech arc tester Object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();

            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Replaced on each selected run by UpdatePayload(54); the bytes sent are the copy in
        /// strbytes with 54 in front.
        /// </summary>
        List<byte> payload = new List<byte>();
        public bool ExecuteTestcase()
        {
            bool retStat = false;
            // Started before the selection check, so an unselected case opens and closes the
            // service without sending or storing anything.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                //ADT/3e packet
                payload = ObjComm.objhelper.UpdatePayload(54);
                // A payload of n bytes gives strbytes n + 1 bytes, starting with 54.
                List<byte> strbytes = new List<byte>() { 54 };
                strbytes.AddRange(payload);

                CoilType coilsize =   CoilType.A11;

                ObjComm.StartTestCase_V_1_3(3, coilsize, SectionID.S11, true, true, strbytes, false);
                // Placement is prompted with CoilType.Default and removal with A11, half a second
                // apart.
                ObjComm.Pol_UserInteractions(TestAction.Placement, CoilType.Default);
                ObjComm.WaitFor(500);//0.5sec delay
                ObjComm.Pol_UserInteractions(TestAction.Removal, coilsize);

                // Waits under the two-minute timing parameter for the packets from AddStatusMsgs;
                // the capture is then collected with Getupdatedmsgs and tagged with
                // ComplianceSubtestEnum.NONE.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //filter updated messages
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilsize));

            }
            ObjComm.Stop_Service(testCase.TestId);
            // Always false here.
            return retStat;
        }

        /// <summary>
        /// Manual mode skips grading. An empty helper list fails the whole case with a hint to
        /// check the setup and re-run.
        /// </summary>
        public bool ValidateTest()
        {
            bool retStat = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retStat = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's own TestResult once the overload has added
                    // its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retStat;
        }

        /// <summary>
        /// Stages run in order, each only when the previous one found its packet. A missing phase
        /// gives one FAIL entry. A phase without ADT/3e gives PASS for 1 and FAIL for 2. A full run
        /// gives 1 and 2 plus four pairs of 3 and 4, ten entries. Exceptions are logged and
        /// swallowed, keeping whatever was added before.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retStatus = false;

            try
            {
                // The numbers 1 to 4 index the sub-results; new objects numbered 3 and 4 are made
                // on every loop pass.
                QITestResult VerifyPowerTransferPhase = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult VerifyADT2e = new QITestResult("TD_8_4_3 : Verify ADT/3e Packet", 2);
                QITestResult VerifySequence = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult QItestResult = new QITestResult("TD_8_4_3 : Verify Response of ADT/3e Packet", 4);

                //step-3 :Find required QIphases with expected msgs, Instruction criteria
                QIPhaseControl QIphases = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_3e);

                // The phase found here only proves a Power Transfer Phase with ADT/3e exists;
                // GetMaxPhaseMsgs then supplies the phase whose messages are searched.
                if (QIphases != null)
                {
                    //step-4 : Find Expected MOC/ADT/3e Messages according to instructions and expected criteria from expected QI MOCPhase observed phase control msgs.
                    QIphases = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_3e);

                    //step-5 : Tester must start with ADT/3e packet in the Power Transfer Phase

                    VerifyPowerTransferPhase.UpdateTestResult(TestResult.PASS);
                    // The phase check passes before the ADT/3e packet is located.
                    qITest.AddTest(VerifyPowerTransferPhase);
                    //Find ADT/3e packet in the Power Transfer Phase
                    QIMsg ADT2emsgs = ObjComm.objhelper.GetExpectedPacketfromPhase(QIphases, MsgType.ADT_3e);
                    if (ADT2emsgs != null)
                    {
                        VerifyADT2e.UpdateTestResult(TestResult.PASS);
                        VerifyADT2e.UpdateTestDesc("Tester sent ADT/3e packet at " + ModuleHelper.FormatTime(ADT2emsgs.dStartTime));
                        // Links sub-result 2 to the packet's global index and start and stop
                        // times.
                        ModuleHelper.Map_TestResult_Index_Timing(VerifyADT2e, ADT2emsgs.GlobalPktIndex, ADT2emsgs.dStartTime, ADT2emsgs.dStopTime);
                        qITest.AddTest(VerifyADT2e);

                        // step-6 : Tester must have transmitted RP set to 0, followed by CE and ADT/3e packets for at least 3 times in the Power Transfer Phase

                        //Design List of MsgTpes for expected packet sequence
                        List<MsgType> exptpackets = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADT_3e };

                        //hold the outputof sequenced packets
                        List<MsgType> obslstpkts = null;

                        // Four passes, i from 0 to 3, select the occurrence searched for; the
                        // sub-results are created before the lookup and titled with
                        // nthDescription(i + 1).
                        for (int i = 0; i < 4; i++)
                        {
                            //check for the first four packet consequetively inserted in the power transfer phase
                            VerifySequence = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            QItestResult = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/3e Packet", 4);

                            List<QIMsg> obslt = ObjComm.objhelper.GetQImsgSequencefromList(QIphases.qIMsgs, exptpackets, out obslstpkts, i, true);//expect qi packets
                            
                            // A null list compares unequal to 3 through the null-conditional, so
                            // it fails like a partial match instead of throwing.
                            if (obslt?.Count == exptpackets.Count)
                            {
                                //RP must be equal to 0
                                if (obslt[0].msgType == MsgType.ReceivedPower)
                                {
                                    // A missing RP element leaves qe null; reading ParamValue then
                                    // throws and ends validation in the catch block.
                                    QIMsgElement qe = ObjComm.objhelper.GetQIdecodedElement(obslt[0].iMsgElements, MsgDecodedEnum.RP);

                                    ModuleHelper.Map_TestResult_Index_Timing(VerifySequence, obslt[0].GlobalPktIndex, obslt[0].dStartTime, obslt[0].dStopTime);

                                    // Zero passes; any other value fails and is shown decoded, so
                                    // a DecodedVal of 7 reads RP/7.
                                    if (qe.ParamValue == 0)
                                    {
                                        VerifySequence.UpdateTestResult(TestResult.PASS);
                                        VerifySequence.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(obslt.First().dStartTime));
                                    }
                                    else
                                    {
                                        VerifySequence.UpdateTestResult(TestResult.FAIL);
                                        VerifySequence.UpdateTestDesc("Tester sent RP/" + qe.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(obslt.First().dStartTime));
                                    }

                                }

                                //since the sequence is identified then we must find if CE and ADT/3e are only one set in the list
                                if (obslstpkts.Count > 1)
                                {
                                    // obslstpkts holding more than one entry fails the sequence.
                                    // Written after the RP check, this result and description are
                                    // set on the same sub-result.
                                    VerifySequence.UpdateTestResult(TestResult.FAIL);
                                    VerifySequence.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/3e");
                                }
                                else
                                {
                                    // At most one entry counts as a single RP, CE, ADT/3e set,
                                    // with timing taken from the first matched packet.
                                    VerifySequence.UpdateTestResult(TestResult.PASS);
                                    VerifySequence.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/3e at " + ModuleHelper.FormatTime(obslt.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(VerifySequence, obslt.First().GlobalPktIndex, obslt.First().dStartTime, obslt.First().dStopTime);
                                }

                                //Determine the ADT/3e packet and get its response.
                                var QImsg = obslt.Find(x => x.msgType == MsgType.ADT_3e);

                                // The ADT/3e packet comes from the three matched packets; its
                                // response is searched in the whole phase list.
                                if (QImsg != null)
                                {

                                    var msgs = ObjComm.objhelper.GetQImessageResponse(QIphases.qIMsgs, QImsg);

                                    // ACK or EPP_ATN passes and AN or RTR is Marginal. Other types
                                    // leave the result unchanged, yet still receive a description
                                    // and timing.
                                    if (msgs != null)
                                    {
                                        //Validate ACK / RTR
                                        if (msgs.msgType == MsgType.ACK || msgs.msgType == MsgType.EPP_ATN)
                                            QItestResult.UpdateTestResult(TestResult.PASS);
                                        else if (msgs.msgType == MsgType.AN || msgs.msgType == MsgType.RTR)
                                            QItestResult.UpdateTestResult(TestResult.Marginal);

                                        QItestResult.UpdateTestDesc("BSUT generated " + msgs.msgType.ToString() + " response for ADT/3e packetat at" + ModuleHelper.FormatTime(msgs.dStartTime));

                                        ModuleHelper.Map_TestResult_Index_Timing(QItestResult, msgs.GlobalPktIndex, msgs.dStartTime, msgs.dStopTime);
                                    }
                                    else
                                    {
                                        // With no response found, sub-result 4 fails, timed from
                                        // the ADT/3e packet.
                                        QItestResult.UpdateTestResult(TestResult.FAIL);
                                        QItestResult.UpdateTestDesc("No Response is observed for ADT/3e packet at " + ModuleHelper.FormatTime(QImsg.dStartTime));
                                    }
                                }
                            }
                            else
                            {
                                // A missing or short sequence fails both sub-results; only
                                // sub-result 3 gets a description.
                                VerifySequence.UpdateTestResult(TestResult.FAIL);
                                VerifySequence.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/3e for " + ModuleHelper.nthDescription(i + 1) + " time.");
                                QItestResult.UpdateTestResult(TestResult.FAIL);
                            }
                            // Both are appended on every pass, so the loop always adds eight
                            // entries.
                            qITest.AddTest(VerifySequence);
                            qITest.AddTest(QItestResult);
                        }
                    }
                    else
                    {
                        VerifyADT2e.UpdateTestResult(TestResult.FAIL);
                        VerifyADT2e.UpdateTestDesc("Tester unable to send ADT/3e data packet.");
                        // Only sub-results 1 and 2 appear when the phase has no ADT/3e packet.
                        qITest.AddTest(VerifyADT2e);
                    }
                }
                else
                {
                    VerifyPowerTransferPhase.UpdateTestResult(TestResult.FAIL);
                    VerifyPowerTransferPhase.UpdateTestDesc("Tester unable to send ADT/3e data packet.");
                    qITest.AddTest(VerifyPowerTransferPhase);

                }
            }
            catch (Exception e)
            {
                // The exception text is logged with the test id; retStatus stays false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + e);
            }
            return retStatus;
        }

        /// <summary>
        /// Defines the two packets the waiting step tracks: ControlError first, with prompts about
        /// communication with the BSUT, and ADT/3e second, with prompts about the data packet. Each
        /// has text for arrived and for still missing. The 2 passed to StatusMessage equals the
        /// element count.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstR = new List<StatusMessageElement>();
            StatusMessageElement stsMsg_1 = new StatusMessageElement(MsgType.ControlError, false, 1);
            stsMsg_1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            stsMsg_1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstR.Add(stsMsg_1);
            StatusMessageElement stsMsg_2 = new StatusMessageElement(MsgType.ADT_3e, false, 2);
            stsMsg_2.strReceivedExpData = "Tester sent ADT/3e data packet.";
            stsMsg_2.strNotreceivedExpData = "Tester yet to send ADT/3e, please adjust the coil!";
            lstR.Add(stsMsg_2);
            return new StatusMessage(lstR, 2);
        }
    }
}
