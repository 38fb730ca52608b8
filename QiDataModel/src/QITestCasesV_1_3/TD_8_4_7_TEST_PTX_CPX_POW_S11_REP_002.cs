/*
 * Drives a tester session on the MFP_TX_S11_NO_SHORTING_PNTS_3 coil and then grades the captured
 * message trace in up to six numbered sub-results. ExecuteTestcase configures the tester's request
 * fields and looped packet, applies and removes power, waits for the three messages described by
 * AddStatusMsgs, and stores the captured phases and messages in qIvalidationhelpers. ValidateTest
 * reads the first stored helper and records results on testCase.TestResultObject. ExecuteTestcase
 * must therefore run before ValidateTest, and both go through the same ObjComm object that the
 * constructor obtains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

using static QiDataModel.ModuleHelper;


namespace QiDataModel.QITestCasesV_1_3
{
   //QIWPC Test Spec TD_8_4_7
    class TD_8_4_7_TEST_PTX_CPX_POW_S11_REP_002 : QITestCases.iTestCase
    {

        /// <summary>
        /// Exposes the field set after construction; the test runner is expected to assign it
        /// before either entry method runs, because both read TestId and TestResultObject from it.
        /// </summary>
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        /// <summary>
        /// Filled by ExecuteTestcase and read by ValidateTest, which only uses element 0, so
        /// running the capture twice without clearing leaves the first capture as the one graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_7_TEST_PTX_CPX_POW_S11_REP_002()
        {
            // Every call path here, including the helper lookups in validation through
            // ObjComm.objhelper, goes through this one communication object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The Start_Service and Stop_Service pair always brackets the run, even when the test is
        /// not selected and nothing is captured. In that case qIvalidationhelpers stays empty and
        /// ValidateTest reports ERROR.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool returnValue = false;
            //INITIALIZATION
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> List_EnablePropIEs = new List<Byte>();
                // The list returned for SRQ is replaced, not merged, so the empty list created
                // just above is discarded.
                List_EnablePropIEs = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);

                // These two appended values are the ones validation later requires: ReceiverSTAT
                // must decode to 5 and the SRQ element to 62 for the SRQ/rep check to pass.
                List_EnablePropIEs.Add(5);
                List_EnablePropIEs.Add(62);

                List<QiPacket> Dat_PTX = new List<QiPacket>();

                // Builds the single packet the tester keeps sending in its loop; its payload is
                // the one byte 12.
                QiPacket sendData = new QiPacket(5, 0, 2, 0, false, false);
                sendData.payload = new List<byte>() { 12 };
                sendData.PreambleCount = 0;//To disable preamble.
                Dat_PTX.Add(sendData);
                // Clears the previous test's tester state before the packet loop and test start
                // are configured, so stale settings are not carried into this run.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.Output_Voltage, Dat_PTX);
                ObjComm.StartTestCase_V_1_3(7, CoilType.MFP_TX_S11_NO_SHORTING_PNTS_3, SectionID.ID_10, true, false, List_EnablePropIEs, false, -1, true);

                // Power is applied on the S11 coil, held 500 ms, then removed from the S11 coil
                // before waiting for the expected status messages.
                ObjComm.Pol_UserInteractions(TestAction.SetPower, CoilType.MFP_TX_S11_NO_SHORTING_PNTS_3, true);
                // Power stays on the coil for 500 ms between the set and remove calls.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemovePower, CoilType.MFP_TX_S11_NO_SHORTING_PNTS_3, true);
                // Blocks until the expected messages from AddStatusMsgs have been seen or the wait
                // gives up, using the arguments 10 and 180 and the current iFWmsupdateCount as the
                // starting point.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Captures whatever messages exist at this point, whether or not the wait above
                // saw all expected ones. Validation then sorts out what is missing.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MFP_TX_S11_NO_SHORTING_PNTS_3));

            }

            ObjComm.Stop_Service(testCase.TestId);

            return returnValue;
        }
        public bool ValidateTest()
        {
            bool returnValue = false;

            // In manual mode nothing is graded and false is returned, leaving the result object
            // untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    returnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the object's current TestResult after the overload below has
                    // added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Grades one capture by locating a Negotiation phase that holds an EndPowerTransfer
        /// message. If one is found, it checks the Exit phase before it for SRQ/rep, its response
        /// and SRQ/en, then checks the EPT packet and its timing, and finally the time until the
        /// next attach. Without such a phase, it falls back to finding out why no EPT was sent. Any
        /// exception is logged and the method returns isPass unchanged.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool isPass = false;
            try
            {

                // The second constructor argument numbers the sub-results 1 to 6 in the order they
                // are meant to appear.
                QITestResult PhasePingStatus = new QITestResult("TD_8_4_7 : Verify EPT packet", 1);
                QITestResult SRQ_rep = new QITestResult("TD_8_4_7 : Verify SRQ/rep packet", 2);
                QITestResult SRQ_rep_response = new QITestResult("TD_8_4_7 : Verify response of SRQ/rep packet", 3);
                QITestResult SRQ_enResult = new QITestResult("TD_8_4_7 : Verify SRQ/en packet", 4);
                QITestResult EPT_rep = new QITestResult("TD_8_4_7 : Verify EPT/rep packet", 5);
                 QITestResult ResultT_NextPing = new QITestResult("TD_8_4_7 : Measure T_nextping", 6);
                QIPhaseControl negPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.EndPowerTransfer);

                if (negPhase != null)
                {
                    PhasePingStatus.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(PhasePingStatus);


                    QIMsg ePT = ObjComm.objhelper.GetExpectedPacketfromPhase(negPhase, MsgType.ControlError, 1);

                    // Looks backwards from the negotiation phase's index for the Exit phase in
                    // which the SRQ packets are expected.
                    QIPhaseControl exitPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.EXIT, negPhase.index);
                    if (exitPhase != null)
                    {

                        QIMsg srqRpm = null, srqRpl = null, srqEnm = null, ackm = null;

                        // Only when a SpecificRequest/ReceiverSTAT message is found with argument
                        // 2 does the check go on to search for the last such message with argument
                        // 5, which is the one AddStatusMsgs also waits for.
                        srqRpm = ObjComm.objhelper.GetExpectedQIMessage(exitPhase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.ReceiverSTAT, 2);
                        if (srqRpm != null)
                        {
                            srqRpl = ObjComm.objhelper.GetExpectedLastQIMessage(exitPhase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.ReceiverSTAT, 5);
                            if (srqRpl != null)
                            {
                                QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(srqRpl.iMsgElements, MsgDecodedEnum.ReceiverSTAT);
                                QIMsgElement rePing = ObjComm.objhelper.GetQIdecodedElement(srqRpl.iMsgElements, MsgDecodedEnum.SRQ);

                                // Timing is mapped before grading, so the result points at the
                                // packet even when it is marked ERROR, which happens with no
                                // description.
                                ModuleHelper.Map_TestResult_Index_Timing(SRQ_rep, srqRpl.GlobalPktIndex, srqRpl.dStartTime,srqRpl.dStartTime);
                                if (qIMsgElement != null && qIMsgElement.DecodedVal == 5 && rePing != null && rePing.DecodedVal == 62)
                                {
                                    SRQ_rep.UpdateTestResult(TestResult.PASS);
                                    SRQ_rep.UpdateTestDesc("Tester sent SRQ/rep data packet request is " + qIMsgElement.ParamValue + " with re-ping value " + rePing.ParamValue + " at " + ModuleHelper.FormatTime(srqRpl.dStartTime));
                                }
                                else
                                {
                                    SRQ_rep.UpdateTestResult(TestResult.ERROR);

                                }
                                qITest.AddTest(SRQ_rep);

                                // The response is searched in the whole capture, not just the Exit
                                // phase. An ACK_65511 counts as PASS, any other response type as
                                // FAIL, and no response as ERROR.
                                ackm = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srqRpl, MsgDecodedEnum.R_STAT);
                                if (ackm != null)
                                {
                                    if (ackm.msgType != MsgType.ACK_65511)
                                        SRQ_rep_response.UpdateTestResult(TestResult.FAIL);
                                    else
                                        SRQ_rep_response.UpdateTestResult(TestResult.PASS);
                                    ModuleHelper.Map_TestResult_Index_Timing(SRQ_rep_response, ackm.GlobalPktIndex, ackm.dStartTime, ackm.dStartTime);
                                    SRQ_rep_response.UpdateTestDesc("Response generated for SRQ/rep is " + ackm.msgType.ToString());
                                }
                                else
                                {
                                    SRQ_rep_response.UpdateTestResult(TestResult.ERROR);
                                    SRQ_rep_response.UpdateTestDesc("No response is observed for SRQ/rep data packet");

                                }
                                qITest.AddTest(SRQ_rep_response);
                            }
                            else
                            {
                                SRQ_rep.UpdateTestResult(TestResult.ERROR);
                                SRQ_rep.UpdateTestDesc("Tester failed to send SRQ/rep packet.");
                                qITest.AddTest(SRQ_rep);

                            }
                        }
                        else
                        {
                            SRQ_rep.UpdateTestResult(TestResult.ERROR);
                            SRQ_rep.UpdateTestDesc("Tester unable to send SRQ/rep packet.");
                            qITest.AddTest(SRQ_rep);
                        }

                        // SRQ/en is checked whether or not the SRQ/rep checks above passed.
                        srqEnm = ObjComm.objhelper.GetExpectedQIMessage(exitPhase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.EndNegotiation, 2);
                        if (srqEnm != null)
                        {
                            SRQ_enResult.UpdateTestResult(TestResult.PASS);
                            SRQ_enResult.UpdateTestDesc("Tester sent SRQ/en data packet , observed at " + ModuleHelper.FormatTime(srqEnm.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(SRQ_enResult, srqEnm.GlobalPktIndex, srqEnm.dStartTime, srqEnm.dStartTime);

                        }
                        else
                        {
                            SRQ_enResult.UpdateTestResult(TestResult.ERROR);
                            SRQ_enResult.UpdateTestDesc("Tester unable to send SRQ/en packet with end negotiation value as 2.");


                        }
                        qITest.AddTest(SRQ_enResult);

                        QIMsg EPT = ObjComm.objhelper.GetExpectedPacketfromPhase(negPhase, MsgType.EndPowerTransfer, 1);
                        if (EPT != null)
                        {

                            QIMsgElement ept = ObjComm.objhelper.GetQIdecodedElement(EPT.iMsgElements, MsgDecodedEnum.ID);
                            ModuleHelper.Map_TestResult_Index_Timing(EPT_rep, EPT.GlobalPktIndex, EPT.dStartTime, EPT.dStartTime);

                            // The null-conditional makes a missing ID element compare unequal, so
                            // it grades ERROR instead of throwing. The value 0x0C is the same one
                            // AddStatusMsgs expects on the EPT ID element.
                            if (ept?.ParamValue == 0x0C)
                            {
                                EPT_rep.UpdateTestResult(TestResult.PASS);
                                EPT_rep.UpdateTestDesc("Tester sent EPT/rep data packet at " + ModuleHelper.FormatTime(EPT.dStartTime));

                            }
                            else 
                            {
                                EPT_rep.UpdateTestResult(TestResult.ERROR);
                                EPT_rep.UpdateTestDesc("Tester unable to send EPT/rep data packet at " + ModuleHelper.FormatTime(EPT.dStartTime));
                            }
                            QIPhaseControl qIPhaseCal = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, negPhase.index);
                            // Takes the first ControlError in the Power Transfer phase that
                            // precedes the negotiation phase; the EPT time is measured from it.
                            QIMsg PTX_CAL = qIPhaseCal.qIMsgs.Find(x => x.msgType== MsgType.ControlError);
                            // Both bounds are strict, and this result replaces the one set by the
                            // ID check above. For example, a first CE at 10.0 and an EPT at 15.2
                            // give a difference of 5.2, which lies inside (2, 8), so the result is
                            // PASS. An EPT at 18.0 gives 8.0 and is graded ERROR.
                            if (EPT.dStartTime < PTX_CAL.dStartTime + 8 && EPT.dStartTime > PTX_CAL.dStartTime + 2)
                                EPT_rep.UpdateTestResult(TestResult.PASS);
                            else
                                EPT_rep.UpdateTestResult(TestResult.ERROR);
                            double diff = EPT.dStartTime - PTX_CAL.dStartTime;
                            EPT_rep.UpdateTestDesc("Tester sent EPT/rep packet at " + ModuleHelper.FormatTime(EPT.dStartTime) + " and " + ModuleHelper.FormatTime(diff) + " after first CE data packet, Limit is [5 ± 3]Sec");

                            // The window for repeated EPT packets runs from the first message of
                            // the Power Transfer phase up to the first PCH_PING_END after it. If
                            // no such end exists, the window runs to the last captured message,
                            // which itself then falls outside because the upper bound is
                            // exclusive.
                            QIMsg stopMsg = qIvalidationhelper.qIMsgs.Find(x => x.dStartTime > qIPhaseCal.qIMsgs.First().dStartTime && x.msgType == MsgType.PCH_PING_END);
                            if (stopMsg == null)
                            {
                                stopMsg = qIvalidationhelper.qIMsgs.Last();
                            }
                            List<QIMsg> ReqMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qIPhaseCal.qIMsgs.First().dStartTime && x.dStartTime < stopMsg?.dStartTime);

                            List<QIMsg> continuousMsgs = ReqMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer);
                            // EPT is reassigned to the last repeated EPT in the window, so the
                            // later T_nextping measurement starts from that packet rather than the
                            // one checked above.
                            if (continuousMsgs.Count > 0) EPT = continuousMsgs.Last();
                            else EPT = null;

                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(EPT_rep, continuousMsgs);
                            // Hands all repeated EPT packets to the helper, with 5000 and 3000, to
                            // grade their spacing into the same EPT_rep result.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(EPT_rep, continuousMsgs, 5000, 3000);

                            qITest.AddTest(EPT_rep);

                            double power = 0;
                            // Searches after the negotiation phase's index for a TPING phase
                            // containing an ATTACH_REQ, passing the helper's two voltage-related
                            // arguments 0.025 and 2.8.
                            QIPhaseControl tpingPhase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.TPING, negPhase.index, 1, MsgType.ATTACH_REQ, 0.025, 2.8);
                            if (tpingPhase != null)
                            {
                                QIMsg attachreq = ObjComm.objhelper.GetExpectedPacketfromPhase(tpingPhase, MsgType.ATTACH_REQ, 1);
                                if (attachreq != null)
                                {
                                    //get the stop msg
                                    QIMsg funcMsg =  qIvalidationhelper.qIMsgs.Find(x =>  x.msgType== MsgType.PCH_PING_END && x.dStartTime > EPT.dStartTime);
                                    // Despite its name, power holds a time: the ATTACH_REQ start
                                    // minus the stop of the first PCH_PING_END after the last EPT.
                                    // For example, a ping end stopping at 20.0 and an attach at
                                    // 32.5 give 12.5, which lies inside the inclusive range 9.9 to
                                    // 14.9, so the result is PASS.
                                    power = attachreq.dStartTime-funcMsg.dStopTime;
                                    if (power >= 9.9 && power <= 14.9)
                                        ResultT_NextPing.UpdateTestResult(TestResult.PASS);
                                    else
                                        ResultT_NextPing.UpdateTestResult(TestResult.FAIL);
                                    ModuleHelper.Map_TestResult_Index_Timing(ResultT_NextPing, attachreq.GlobalPktIndex, attachreq.dStartTime, attachreq.dStartTime);
                                    ResultT_NextPing.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(power) + " Limts[9.9 Sec ~ 14.9 Sec]");
                                }
                                else
                                { 
                                    ResultT_NextPing.UpdateTestResult(TestResult.ERROR);
                                    ResultT_NextPing.UpdateTestDesc("BSUT could not attach after EPT packet.");
                                }
                            }
                            else
                            {
                                ResultT_NextPing.UpdateTestResult(TestResult.ERROR);
                                ResultT_NextPing.UpdateTestDesc("BSUT could not enter into ping phase after EPT packet.");

                            }
                            qITest.AddTest(ResultT_NextPing);
                        }
                        else
                        {
                            EPT_rep.UpdateTestResult(TestResult.ERROR);
                            EPT_rep.UpdateTestDesc("Tester unable to send EPT packet..");
                            qITest.AddTest(EPT_rep);
                        }

                    }
                    else
                    {
                        PhasePingStatus.UpdateTestDesc("BSUT could not enter into Negotiation phase..");
                        PhasePingStatus.UpdateTestResult(TestResult.ERROR);
                        qITest.AddTest(PhasePingStatus);
                    }
                }
                else
                {
                    // Reached when no negotiation phase with an EPT exists. Each pass asks for an
                    // Exit phase with a SpecificRequest after index temp and stops at the first
                    // phase where the last SRQ/rep message gets an ACK-category response.
                    // Otherwise temp advances to that phase's index, bounded by the phase count.
                    int temp = 0;
                    QIMsg srqRpl = null;
                    QIMsg ackm = null;
                    for (int i = 0; i < qIvalidationhelper.QIPhaseControl.Count; i++)
                    {
                        negPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.EXIT, temp, 0, MsgType.SpecificRequest);
                        if (negPhase != null)
                        {
                            srqRpl = ObjComm.objhelper.GetExpectedLastQIMessage(negPhase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.ReceiverSTAT, 5);
                            if (srqRpl != null)
                            {
                                ackm = ObjComm.objhelper.GetImmediateQImsg(negPhase.qIMsgs, srqRpl, false, MsgDecodedEnum.R_STAT);
                                if (ackm != null && ackm.msgCategory == MsgCategory.ACK)
                                {
                                    break;
                                }
                                else
                                    temp = negPhase.index;

                            }
                            else
                                temp = negPhase.index;

                        }
                    }
                    // srqRpl and ackm hold the values from the last phase examined, so ackm may be
                    // a non-ACK response here. Any response type other than ACK_65511 is blamed on
                    // the transmitter as FAIL, while an ACK_65511 with no EPT is graded ERROR.
                    if (srqRpl != null && ackm != null)
                    {
                        if (ackm.msgType != MsgType.ACK_65511)
                        {
                            PhasePingStatus.UpdateTestDesc("Transmitter sent " + ackm.msgType + " response for SRQ/rep data packet.");
                            PhasePingStatus.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(PhasePingStatus);
                        } 
                        else
                        {
                            PhasePingStatus.UpdateTestDesc("Tester unable to send EPT/rep data packet with SRQ/Rep - ACK response.");
                            PhasePingStatus.UpdateTestResult(TestResult.ERROR);
                            qITest.AddTest(PhasePingStatus);
                        }

                    }
                    else
                    {
                        PhasePingStatus.UpdateTestDesc("Tester unable to send EPT/rep data packet..");
                        PhasePingStatus.UpdateTestResult(TestResult.ERROR);
                        qITest.AddTest(PhasePingStatus);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text is logged with the test id. Sub-results already added to
                // qITest stay in place, and the method returns normally.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e);
            }
            return isPass;
        }

        /// <summary>
        /// Lists the three messages the capture wait watches for, in order 1 to 3: a ControlError
        /// with R_STAT, a SpecificRequest whose ReceiverSTAT equals 5, and an EndPowerTransfer
        /// whose ID equals 0x0C. Each entry carries the operator text for the received and
        /// not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stat = new List<StatusMessageElement>();
            StatusMessageElement msgsValidat;
            msgsValidat = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.R_STAT);
            msgsValidat.strReceivedExpData = "Tester establishes Communication with BSUT.";
            msgsValidat.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stat.Add(msgsValidat);

            msgsValidat = new StatusMessageElement(MsgType.SpecificRequest, false, 2, MsgDecodedEnum.ReceiverSTAT, 5);
            msgsValidat.strReceivedExpData = "Tester sent SRQ/rep data packet.";
            msgsValidat.strNotreceivedExpData = "Tester yet to send SRQ/rep data packet, please adjust the coil!";
            stat.Add(msgsValidat);

            msgsValidat = new StatusMessageElement(MsgType.EndPowerTransfer, false, 3, MsgDecodedEnum.ID, 0x0C);
            msgsValidat.strReceivedExpData = "Tester sent EPT/rep data packet.";
            msgsValidat.strNotreceivedExpData = "Tester yet to send EPT/rep data packet, please adjust the coil!";
            stat.Add(msgsValidat);

            
            
            // The count 3 passed with the list equals the number of elements added above.
            return new StatusMessage(stat, 3);
        }
    }
}
