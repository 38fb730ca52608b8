/*
 * Runs and judges one tester case in which the tester sends a configuration packet built from
 * Illegal_CFG_BP, followed by a custom gap. ExecuteTestcase sets up the tester and guides the
 * operator through coil placement. It then waits on the expectation from AddStatusMsgs and stores
 * the captured messages in qIvalidationhelpers. ValidateTest reads the first stored capture, finds
 * the ping, negotiation and termination phases in it, and adds sub-results to the case's result
 * object. Those sub-results cover the CFG packet, consecutive CFG timing, T_terminate and SRQ/GP.
 * ExecuteTestcase has to run first, or validation finds no capture.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_015 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        #region Init

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_015()
        {
            // The comm configuration comes from GetTesterCommCfgObject, and the capture list
            // starts empty. Outside manual mode, validating before any execution lands in the FAIL
            // branch.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Execute

        public bool ExecuteTestcase()
        {
            bool blnResult = false;
            // Stop_Service at the end runs whether or not the case is selected, so every
            // Start_Service here is matched by a stop.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstCFGbytes = new List<byte>();
                // The decoded Illegal_CFG_BP bytes become the payload handed to
                // StartTestCase_V_1_3.
                lstCFGbytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CFG_BP);

                ObjComm.objTester.ClearPrevTestCase();
                // The gap set after this call is 78 minus CFG_Pkt_length, and the (int) cast
                // truncates the length first. For example, a length of 20.7 becomes 20, giving 58.
                ObjComm.StartTestCase_V_1_3(5, CoilType.CoilType_6_78mm, SectionID.ENCODEDTRANSPARENTDATA, false, false, lstCFGbytes, false, -1);
                
                //Change  the timing between CFG packet to it's next packet to 78ms - CFG packet length
                ObjComm.objTester.Configurable_PacketTOPacket_timing((78 - (int)ObjComm.QITimingParameters.CFG_Pkt_length));

                ObjComm.Pol_UserInteractions(TestAction.ArrangeCoilForTestCases, CoilType.CoilType_4_25mm);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.MakeCoilAndDeviceInteract, CoilType.CoilType_6_78mm);
                // Waits using the expectation from AddStatusMsgs and the _1_MinutesDelay
                // parameter. Whatever Getupdatedmsgs then returns is stored with subtest NONE and
                // the 6_78mm coil for ValidateTest.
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
                    // Only entry 0 is validated, even if several runs were stored.
                    // TestResultObject's own TestResult is then passed back to UpdateTestResult
                    // after the sub-results are added.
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

                QITestResult ObjPkt_CFG = new QITestResult("TD_8_3_5 : Verify Configuration packet", (int)TD_833_S07_ILL_015.Verify_Pkt_Config);
                QITestResult ObjTerminate = new QITestResult("TD_8_3_5 : Measure T_terminate", (int)TD_833_S07_ILL_015.Verify_Tterminate);
                QITestResult ObjSRQGP = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", (int)TD_833_S07_ILL_015.Verify_Pkt_SRQGP);
                QITestResult ObjConsecutivetiming = new QITestResult("TD_8_3_5 : Verify timing of consecutive CFG packets", 4);

                #endregion
                double introtimi = 0.0;
                QIPhaseControl objnegoPhase = null;
                // Walks the phases from the newest back to index 1, so index 0 is never examined.
                // It stops at the first NGO phase for which the previous Digital_Ping lookup
                // returns a Digital_Ping phase. objnegoPhase ends up holding that ping phase, not
                // the NGO phase, so the lookups below start from the ping's index.
                for (int i = qIvalidationhelper.QIPhaseControl.Count-1; i> 0 ; i--)
                {
                    if(qIvalidationhelper.QIPhaseControl[i].PhaseType == Phase_Type.NGO && 
                        ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Digital_Ping, qIvalidationhelper.QIPhaseControl[i].index)?.PhaseType == Phase_Type.Digital_Ping )
                    {
                        objnegoPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Digital_Ping, qIvalidationhelper.QIPhaseControl[i].index);
                        break;
                    }
                }
                if (objnegoPhase != null)
                {
                    QIPhaseControl objidentConfigPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.NGO, objnegoPhase.index, 0, MsgType._MC_ALL);
                    if (objidentConfigPhase != null)
                    {
                        // Finding a first Configuration packet marks the CFG item UNKNOWN, not
                        // PASS, and records the packet's start time and position.
                        QIMsg qiCFGPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objidentConfigPhase, MsgType.Configuration, 1);
                        if (qiCFGPkt != null)
                        {
                            ObjPkt_CFG.UpdateTestResult(TestResult.UNKNOWN);
                            ObjPkt_CFG.UpdateTestDesc("Tester sent CFG packet at " + ModuleHelper.FormatTime(qiCFGPkt.dStartTime, Units.US));
                            ModuleHelper.Map_TestResult_Index_Timing(ObjPkt_CFG, qiCFGPkt.GlobalPktIndex, qiCFGPkt.dStartTime, qiCFGPkt.dStopTime);
                            qITest.AddTest(ObjPkt_CFG);

                            // Every CFG packet in the phase feeds the consecutive-timing item,
                            // which is mapped to the first packet's start and stop. qiCFGPkt is
                            // moved to the last CFG packet, or set to null if the list is empty,
                            // so T_terminate is measured from the final one.
                            List<QIMsg> lstCFG = objidentConfigPhase.qIMsgs.FindAll(x => x.msgType == MsgType.Configuration);
                            if (lstCFG.Count > 0)
                            {
                                qiCFGPkt = lstCFG.Last();
                                ModuleHelper.Map_TestResult_Index_Timing(ObjConsecutivetiming, lstCFG.First().GlobalPktIndex, lstCFG.First().dStartTime, lstCFG.First().dStopTime);
                            }
                            else
                                qiCFGPkt = null;
                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(ObjConsecutivetiming, lstCFG);
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(ObjConsecutivetiming, lstCFG, 60, 20);
                            qITest.AddTest(ObjConsecutivetiming);



                            #region Terminate Phase
                            //Terminate Phase
                            QIPhaseControl objTerminatePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, objidentConfigPhase.index, 1, MsgType._MC_ALL);
                            // The first CHARGE_STATUS packet of the Termination phase after the
                            // identification phase marks the end point. Without it, T_terminate is
                            // added as NA.
                            QIMsg qiChargeStatus = ObjComm.objhelper.GetExpectedPacketfromPhase(objTerminatePhase, MsgType.CHARGE_STATUS, 1);
                            if (qiChargeStatus != null)
                            {
                                ObjComm.objhelper.GetT_terminate(ObjTerminate, qiChargeStatus, qiCFGPkt);

                                // Elapsed time is the CHARGE_STATUS start minus the start of the
                                // preceding transmitter Configuration message. For example, starts
                                // of 75 and 10 give 65, which exceeds 60 and fails the item. If no
                                // such message exists, the difference is null, the comparison is
                                // false and no FAIL is written.
                                QIMsg qiDetcPhone = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.Transmitter, 0,  qiChargeStatus.iMsgInd);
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


                        #region validate Pkt_SRQGP
                        // This SRQ/GP check runs only when a CFG packet was found. It scans the
                        // ping phase's led_object_12 packets, and the first one whose led_srq_flag
                        // decodes to enablest fails the item. If none match, the item stays
                        // UNKNOWN.
                        List<QIMsg> _lstNgoPkts = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objnegoPhase.qIMsgs, MsgType.led_object_12);
                        QIMsg _QICFGPkt = null;
                        foreach (QIMsg _msg in _lstNgoPkts)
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
                        if (_QICFGPkt != null)
                            ObjSRQGP.UpdateTestResult(TestResult.FAIL);
                        else
                        {
                            ObjSRQGP.UpdateTestResult(TestResult.UNKNOWN);
                            ObjSRQGP.UpdateTestDesc("SRQ/GP packet is replaced with CFG packet");
                        }
                        qITest.AddTest(ObjSRQGP);
                            #endregion
                        }
                        else
                        {
                            // With no CFG packet, only the CFG item is added, and the timing,
                            // T_terminate and SRQ/GP items are dropped.
                            ObjPkt_CFG.UpdateTestResult(TestResult.FAIL);
                            ObjPkt_CFG.UpdateTestDesc("Tester unable to send Configuration packet after negotiation phase");
                            qITest.AddTest(ObjPkt_CFG);
                        }
                    }
                    else
                    {
                        ObjPkt_CFG.UpdateTestResult(TestResult.FAIL);
                        ObjPkt_CFG.UpdateTestDesc("BSUT could not enter into Identification and configuration phase after Negotiation Phase ,Verify the setup and rerun");
                        qITest.AddTest(ObjPkt_CFG);
                    }
                }
                else
                {
                    ObjPkt_CFG.UpdateTestResult(TestResult.FAIL);
                    ObjPkt_CFG.UpdateTestDesc("BSUT could not enter into Negotiation phase,Verify the setup and rerun");
                    qITest.AddTest(ObjPkt_CFG);
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged with the test id. Sub-results already added to
                // qITest remain, and blnResult is still returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Current, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return blnResult;
        }

        #endregion

        #region Helper Method

        /// <summary>
        /// Builds the single expectation waited on during capture: a Configuration packet flagged
        /// ILLEGAL, with the operator texts for received and not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            StatusMessageElement Tester_txCFGpacket = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.ILLEGAL, null);
            Tester_txCFGpacket.strReceivedExpData = "Tester sent CFG data packet.";
            Tester_txCFGpacket.strNotreceivedExpData = "Tester yet to send CFG data packet, please adjust the coil!";
            lstStatusMsgs.Add(Tester_txCFGpacket);
            return new StatusMessage(lstStatusMsgs, 1);
        }

        #endregion
    }
}
