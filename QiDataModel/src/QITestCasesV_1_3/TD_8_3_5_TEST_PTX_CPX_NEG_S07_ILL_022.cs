/*
 * Runs and judges one tester case in which the tester sends an ADT/7o packet whose bytes start
 * with 0x77 plus UpdatePayload(0x77), followed by a custom gap. ExecuteTestcase prepares the
 * tester, prompts coil placement and stores one capture in qIvalidationhelpers. ValidateTest reads
 * the first capture and uses the first Certification phase as its anchor. It then adds sub-results
 * for the ADT packet, consecutive ADT timing, T_terminate and SRQ/GP. Execution must come first,
 * or validation reports that messages could not be captured.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_022 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        #region Init

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_022()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // The capture list starts empty, so outside manual mode validation before execution
            // reports FAIL.
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Execute

        public bool ExecuteTestcase()
        {
            bool blnResult = false;
            // Stop_Service runs at the end on both paths, selected or not.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                //P(8+119d)
                List<byte> lstCFGbytes = new List<byte>() { 0x77 };
                // The payload is 0x77 followed by the bytes UpdatePayload returns for 0x77, and it
                // is passed to StartTestCase_V_1_3 as the transmitted data.
                lstCFGbytes.AddRange(ObjComm.objhelper.UpdatePayload(0x77));

                ObjComm.objTester.ClearPrevTestCase();
                // The gap after the packet is 78 minus ADT_7_Pkt_length cast to int. With the
                // 24.096 noted below, the cast truncates to 24, so 54 is set.
                ObjComm.StartTestCase_V_1_3(5, CoilType.CoilType_6_78mm, SectionID.ENCODEDTRANSPARENTDATA, false, false, lstCFGbytes, false, -1);
                
                //Change  the timing between 119 packet to it's next packet to 78ms - 7 byte Aux packets (24.096 ms) ms
                ObjComm.objTester.Configurable_PacketTOPacket_timing((78 - (int)ObjComm.QITimingParameters.ADT_7_Pkt_length));

                ObjComm.Pol_UserInteractions(TestAction.ArrangeCoilForTestCases, CoilType.CoilType_4_25mm);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.MakeCoilAndDeviceInteract, CoilType.CoilType_6_78mm);
                // The messages from Getupdatedmsgs are stored after the wait, tagged with subtest
                // NONE and the 6_78mm coil.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CoilType_6_78mm));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return blnResult;
        }

        #endregion

        #region Validate

        public bool ValidateTest()
        {
            bool blnResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first stored capture is checked. The result object's own TestResult
                    // is then re-applied.
                    blnResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return blnResult;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnResult = false;
            try
            {
                #region UITestResult

                QITestResult ObjPkt_ADT = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/7o packet", (int)TD_833_S07_ILL_022.Verify_Aux_ADT);
                QITestResult ObjTerminate = new QITestResult("TD_8_3_5 : Measure T_terminate", (int)TD_833_S07_ILL_022.Verify_Tterminate);
                QITestResult ObjSRQGP = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", (int)TD_833_S07_ILL_022.Verify_Pkt_SRQGP);
                // The timing item reuses the Verify_Pkt_PingResponse index from the enum.
                QITestResult ObjConsecutivetiming = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", (int)TD_833_S07_ILL_022.Verify_Pkt_PingResponse);

                #endregion

                double introtimi = 0.0;
                // No ping or negotiation scan is done here; the first Certification phase from
                // index 0 anchors every later lookup. Without it, only the ADT item is added, as
                // FAIL.
                QIPhaseControl objidentConfigPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Certification, 0, 0, MsgType._MC_ALL);
                if (objidentConfigPhase != null)
                {
                    // Finding a first ADT_7o packet marks the ADT item UNKNOWN, with its start
                    // time used for both ends of the mapping.
                    QIMsg qiADTPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objidentConfigPhase, MsgType.ADT_7o, 1);
                    if (qiADTPkt != null)
                    {
                        ObjPkt_ADT.UpdateTestResult(TestResult.UNKNOWN);
                        ObjPkt_ADT.UpdateTestDesc("Tester sent ADT/7o packet at " + ModuleHelper.FormatTime(qiADTPkt.dStartTime, Units.US));
                        ModuleHelper.Map_TestResult_Index_Timing(ObjPkt_ADT, qiADTPkt.GlobalPktIndex, qiADTPkt.dStartTime, qiADTPkt.dStartTime);
                        qITest.AddTest(ObjPkt_ADT);

                        // The timing item spans from the first ADT packet's start to the last
                        // one's start. qiADTPkt moves to the last packet, or to null if none are
                        // found, so T_terminate starts from it.
                        List<QIMsg> lstADT = objidentConfigPhase.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_7o);
                        if (lstADT.Count > 0)
                        {
                            qiADTPkt = lstADT.Last();
                            ModuleHelper.Map_TestResult_Index_Timing(ObjConsecutivetiming, lstADT.First().GlobalPktIndex, lstADT.First().dStartTime, lstADT.Last().dStartTime);
                        }
                        else
                            qiADTPkt = null;
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(ObjConsecutivetiming, lstADT);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(ObjConsecutivetiming, lstADT, 60, 20);
                        qITest.AddTest(ObjConsecutivetiming);



                        #region Terminate Phase
                        //Terminate Phase
                        QIPhaseControl objTerminatePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, objidentConfigPhase.index, 1, MsgType._MC_ALL);
                        // The Termination phase is searched from the Certification phase's index.
                        // Without a CHARGE_STATUS packet, T_terminate is added as NA.
                        QIMsg qiChargeStatus = ObjComm.objhelper.GetExpectedPacketfromPhase(objTerminatePhase, MsgType.CHARGE_STATUS, 1);
                        if (qiChargeStatus != null)
                        {
                            ObjComm.objhelper.GetT_terminate(ObjTerminate, qiChargeStatus, qiADTPkt);

                            // A Configuration message, not an ADT one, is the reference. For
                            // example, starts of 80 and 15 give 65, which is above 60 and fails
                            // the item. A missing reference yields a null difference, and no FAIL
                            // is written.
                            QIMsg qiDetcPhone = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.Transmitter, 0, qiChargeStatus.iMsgInd);
                            var iterminatetime = qiChargeStatus.dStartTime - qiDetcPhone?.dStartTime;
                            var maxterminalTime = 60;

                            if (iterminatetime > maxterminalTime)
                            {
                                ObjTerminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                ObjTerminate.UpdateTestResult(TestResult.FAIL);
                                ModuleHelper.Map_TestResult_Index_Timing(ObjTerminate, qiChargeStatus.GlobalPktIndex, qiChargeStatus.dStartTime, qiDetcPhone.dStartTime);
                            }
                            qITest.AddTest(ObjTerminate);
                        }
                        else
                        {
                            ObjTerminate.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            ObjTerminate.UpdateTestResult(TestResult.NA);
                            qITest.AddTest(ObjTerminate);
                        }
                        #endregion
                    }
                    else
                    {
                        // This else only adds the ADT FAIL. The SRQ/GP block below sits outside it
                        // and still runs, while the timing and T_terminate items are skipped.
                        ObjPkt_ADT.UpdateTestResult(TestResult.FAIL);
                        ObjPkt_ADT.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                        qITest.AddTest(ObjPkt_ADT);
                    }
                    #region validate Pkt_SRQGP
                    // The Digital_Ping phase before the Certification phase is scanned. The first
                    // led_object_12 packet whose led_srq_flag decodes to enablest fails the item,
                    // and no match leaves it UNKNOWN.
                    QIPhaseControl ADTPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Digital_Ping, objidentConfigPhase.index);
                    if (ADTPhase != null)
                    {
                        List<QIMsg> _lstADTPkts = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(ADTPhase.qIMsgs, MsgType.led_object_12);
                        QIMsg _QICFGPkt = null;
                        foreach (QIMsg _msg in _lstADTPkts)
                        {
                            var s_flag = ObjComm.objhelper.GetQIdecodedElement(_msg.iMsgElements, MsgDecodedEnum.led_srq_flag);
                            if (s_flag.DecodedVal == (double)TestcaseEnums.enablest)
                            {
                                _QICFGPkt = _msg;
                                ObjSRQGP.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(_QICFGPkt.dStartTime, Units.US));
                                ModuleHelper.Map_TestResult_Index_Timing(ObjSRQGP, _QICFGPkt.GlobalPktIndex, _QICFGPkt.dStartTime, _QICFGPkt.dStartTime);
                                break;
                            }
                        }
                        if(_QICFGPkt != null)
                            ObjSRQGP.UpdateTestResult(TestResult.FAIL);
                        else
                        {
                            ObjSRQGP.UpdateTestResult(TestResult.UNKNOWN);
                            ObjSRQGP.UpdateTestDesc("SRQ/GP packet is replaced with ADT packet");
                        }
                    }
                    else
                    {
                        // With no ping phase found, SRQ/GP is still added, as UNKNOWN.
                        ObjSRQGP.UpdateTestResult(TestResult.UNKNOWN);
                        ObjSRQGP.UpdateTestDesc("Tester havent send SRQ/GP data packet.");
                    }
                    qITest.AddTest(ObjSRQGP);
                    #endregion
                }
                else
                {
                    ObjPkt_ADT.UpdateTestResult(TestResult.FAIL);
                    ObjPkt_ADT.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                    qITest.AddTest(ObjPkt_ADT);
                }            
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and sub-results added so far stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Current, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return blnResult;
        }

        #endregion

        #region Helper Method

        /// <summary>
        /// The single capture expectation is an ADT_7o packet flagged ILLEGAL, with the texts shown
        /// to the operator.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            StatusMessageElement Tester_txCFGpacket = new StatusMessageElement(MsgType.ADT_7o, false, 1, MsgDecodedEnum.ILLEGAL, null);
            Tester_txCFGpacket.strReceivedExpData = "Tester sent ADT/7o data packet.";
            Tester_txCFGpacket.strNotreceivedExpData = "Tester yet to send ADT/7o data packet, please adjust the coil!";
            lstStatusMsgs.Add(Tester_txCFGpacket);
            return new StatusMessage(lstStatusMsgs, 1);
        }

        #endregion
    }
}
