/*
 * Drives a power transfer session while the tester loops an extra Signal Strength packet, then
 * grades the captured traffic. ExecuteTestcase clears the tester and loads the packet into a timed
 * loop. It then starts the test case, cycles the power signal, waits up to the three-minute
 * parameter on the two status elements from AddStatusMsgs, and stores the capture. ValidateTest
 * reads the first stored capture and builds three numbered sub-results: the first Control Error
 * packet in power transfer, the timing and count of the Signal Strength packets after it, and the
 * interval up to the next power up. testCase must be set, and ExecuteTestcase run, before
 * validation.
 */
using AppFrameWork;
using TeldeVio;
using Microsoft.Win32;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_001 : iTestCase
    {
        #region Private Variables


        private QI_TesterCommCfg m_ObjComm = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }

        }


        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region  INTERFACE METHODS


        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            ObjComm.Start_Service(testCase.TestId);

            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // The extra packet is built and looped after ClearPrevTestCase and before
                // StartTestCase_V_1_3, so it is configured before the power cycle that follows.
                List<QiPacket> qiPkts = new List<QiPacket>();
                QiPacket qiIllPacket1 = new QiPacket(5, 00, (byte)(MsgType.SignalStrength), 0, false, false);

                qiIllPacket1.payload = new List<byte> { 0xE2 };
                // The header fields and payload byte 0xE2 are passed as given, and the preamble
                // count is then set to 0.
                qiIllPacket1.PreambleCount = 0;
                qiPkts.Add(qiIllPacket1);
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.PTx_QiV1_3, qiPkts);

                ObjComm.StartTestCase_V_1_3(51, CoilType.PRIMARY_COIL, SectionID.QiV1_2, false);
                ObjComm.Pol_UserInteractions(TestAction.RemovingPowerSignal, CoilType.PRIMARY_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ApplyingPowerSignal, CoilType.PRIMARY_COIL);
                // Waits on the two status elements, bounded by the three-minute timing parameter.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return functionReturnValue;
        }

        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            // Manual mode skips validation and leaves the result object untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first stored capture is graded; the returned flag comes from the
                    // inner method, which leaves it false.
                    functionReturnValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return functionReturnValue;
        }
        #endregion

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            // Three sub-results numbered 1 to 3 (Control Error, Signal Strength, T-terminate).
            // Each path adds only the ones it reaches; for example, a missing Control Error packet
            // adds sub-result 1 alone.
            QITestResult qi_TestresultCE = null, qi_TestresultSS = null, qi_Testresult1 = null;
            double dblStart_State_Time = 0;
            QIPhaseControl qiphase = null;
            QIMsg updatepkt1 = null, updatepktSS = null, NextPwrUpstpkt = null; ;
            List<QIMsg> BIOT_Msg = new List<QIMsg>();

            try
            {
                qi_TestresultCE = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                qi_TestresultSS = new QITestResult("TD_8_4_5 : Verify Signal Strength packet", 2);
                qi_Testresult1 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);

                // Power transfer phase search with 0 and 20 passed as given. A null result fails
                // sub-result 1 at the end.
                QIPhaseControl _pt_ph = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20);
                if (_pt_ph != null)
                {
                    // First Control Error packet of that phase; its start time anchors every
                    // timing check below.
                    QIMsg _testcnrlpkt1 = ObjComm.objhelper.GetExpectedPacketfromPhase(_pt_ph, MsgType.ControlError, 1);

                    if (_testcnrlpkt1 != null)
                    {
                        qi_TestresultCE.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(qi_TestresultCE, _testcnrlpkt1.GlobalPktIndex, _testcnrlpkt1.dStartTime, _testcnrlpkt1.dStartTime);
                        qITest.AddTest(qi_TestresultCE);

                        // Searches for an Identification phase after the power transfer phase's
                        // index. The Signal Strength packet is looked for there, and a missing
                        // phase leaves _BIOT null.
                        QIPhaseControl pt_id_ph = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification, _pt_ph.index, 1);

                        QIMsg _BIOT = pt_id_ph != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(pt_id_ph, MsgType.SignalStrength, 1) : null;


                        if (_BIOT != null)
                        {
                            QIMsg Illegal_pkt = _BIOT;
                            ModuleHelper.Map_TestResult_Index_Timing(qi_TestresultSS, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);

                            // The first Signal Strength packet must start strictly between the
                            // Control Error start plus 2 and plus 8. Example: a Control Error
                            // packet at 100 gives the open window 102 to 108, so a packet at 105
                            // passes and one at exactly 108 fails.
                            if (Illegal_pkt.dStartTime < _testcnrlpkt1.dStartTime + 8 && Illegal_pkt.dStartTime > _testcnrlpkt1.dStartTime + 2)
                                qi_TestresultSS.UpdateTestResult(TestResult.PASS);
                            else
                                qi_TestresultSS.UpdateTestResult(TestResult.FAIL);

                            qi_TestresultSS.UpdateTestDesc("Signal strength packet is observed at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.tms) + " Limits[ " + ModuleHelper.FormatTime(_testcnrlpkt1.dStartTime + 2, Units.tms) + "~" + ModuleHelper.FormatTime(_testcnrlpkt1.dStartTime + 8, Units.tms) + " ]");

                            BIOT_Msg = new List<QIMsg>();
                            // Walks the whole capture of qIvalidationhelpers[0], the same helper
                            // the parameterless ValidateTest passes in. It keeps packets of the
                            // injected type that start after the Control Error packet and stops at
                            // the first PWR_UP after it. Example: CE 100, SS 104, SS 109, PWR_UP
                            // 115, SS 130 collects 104 and 109.
                            foreach (QIMsg qimsg1 in qIvalidationhelpers[0].qIMsgs)
                            {
                                if (qimsg1.dStartTime > _testcnrlpkt1.dStartTime)
                                {
                                    if (qimsg1.msgType == MsgType.PWR_UP)
                                        break;
                                    if (qimsg1.msgType == Illegal_pkt.msgType)
                                        BIOT_Msg.Add(qimsg1);
                                }
                            }

                            // The last collected packet becomes the reference for the T-terminate
                            // checks; with none collected, the packet found in the Identification
                            // phase is kept.
                            if (BIOT_Msg.Count > 0)
                                Illegal_pkt = BIOT_Msg.Last();
                            else
                                Illegal_pkt = _BIOT;


                            qi_TestresultSS.UpdateTestDesc("Tester sent " + BIOT_Msg.Count.ToString() + " consecutive SS packets.");

                            // The collected packets and the limits 5000 and 3000 go to the helper
                            // together with qi_TestresultSS. An empty list is passed through as
                            // is.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qi_TestresultSS, BIOT_Msg, 5000, 3000);
                            qITest.AddTest(qi_TestresultSS);

                            #region Verify SS message left out
                            // The first PWR_UP after the reference packet closes the interval. If
                            // there is none, the else branch fails sub-result 3.
                            updatepktSS = qIvalidationhelper.qIMsgs.Find(x => (int)x.msgType == (int)MsgType.PWR_UP && (x.dStartTime > Illegal_pkt.dStartTime));
                            if (updatepktSS != null)
                            {
                                // Both packets are handed to GetT_terminate, which receives
                                // sub-result 3 before the Configuration check below can set it to
                                // fail.
                                ObjComm.objhelper.GetT_terminate(qi_Testresult1, updatepktSS, Illegal_pkt);

                                // Finds the Configuration data packet before the PWR_UP message's
                                // index, to compare start times with.
                                QIMsg qimsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.DataPkts, 0, updatepktSS.iMsgInd);
                                dblStart_State_Time = updatepktSS.dStartTime;

                                // A gap over 60 between the PWR_UP and that Configuration packet
                                // fails sub-result 3. If no Configuration packet was found,
                                // qimsg?.dStartTime is null, the lifted subtraction gives null and
                                // the comparison is false, so no failure is set here.
                                if (dblStart_State_Time - qimsg?.dStartTime > 60)
                                {
                                    qi_Testresult1.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    qi_Testresult1.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(qi_Testresult1);
                            }
                            else
                            {
                                qi_Testresult1.UpdateTestDesc("BSUT didn't removed power signal");
                                qi_Testresult1.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qi_Testresult1);
                            }

                            #endregion
                        }
                        else
                        {
                            // When no Signal Strength packet turns up in an Identification phase,
                            // the power transfer phase's last message is used instead. It is
                            // paired with the first PWR_UP of the following Renegotiation phase
                            // and checked against the Signal Strength message length.
                            updatepkt1 = _pt_ph.qIMsgs.Last();
                            qiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Renegotiation, _pt_ph.index, 1);

                            if (qiphase != null)
                            {

                                NextPwrUpstpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase, MsgType.PWR_UP, 1);

                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qi_Testresult1, updatepkt1, NextPwrUpstpkt, EnumHelper.GetMsgLengthfromEnum(MsgType.SignalStrength));
                            }
                            else
                            {
                                qi_Testresult1.UpdateTestDesc("BSUT didn't removed power signal");
                                qi_Testresult1.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(qi_Testresult1);
                        }
                    }
                    else
                    {
                        qi_TestresultCE.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        qi_TestresultCE.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qi_TestresultCE);
                    }
                }
                else
                {
                    // Without a power transfer phase, only sub-result 1 is added.
                    qi_TestresultCE.UpdateTestDesc("BSUT unable to enter Power Transfer phase,Verify the setup and re run");
                    qi_TestresultCE.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qi_TestresultCE);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; sub-results not yet added when one is thrown are
                // dropped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Errors, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return functionReturnValue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessageElementlist = new List<StatusMessageElement>();
            // First status element, index 1, on Control Error packets, with the texts for the
            // received and not-yet-received cases.
            StatusMessageElement objStatMsgDtl1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ModelName, null);
            objStatMsgDtl1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            objStatMsgDtl1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMessageElementlist.Add(objStatMsgDtl1);
            StatusMessageElement objStatMsgDtl2 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 2, MsgDecodedEnum.ModelName, null);
            objStatMsgDtl2.strReceivedExpData = "Tester sent SS data packet.";
            objStatMsgDtl2.strNotreceivedExpData = "Tester yet to send SS data packet, please adjust the coil!";
            StatusMessageElementlist.Add(objStatMsgDtl2);


            // The count 2 matches the two elements in the list.
            return new StatusMessage(StatusMessageElementlist, 2);
        }
    }
}
