/*
 * Drives a power transfer session while the tester loops an extra Power Control Hold-off packet,
 * then grades the capture. ExecuteTestcase clears the tester and queues the packet in a timed
 * loop. It then starts the test case, cycles the power signal, waits on AddStatusMsgs up to the
 * three-minute parameter and stores the capture. ValidateTest builds three numbered sub-results
 * from the first stored capture. They cover the first Control Error packet in power transfer, then
 * the hold-off packets in the following Configuration phase (their timing, count and decoded
 * value), and finally the interval to the next power up. testCase must be set and ExecuteTestcase
 * run before validation.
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
    internal class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_002 : iTestCase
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

        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_002()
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
                // The hold-off packet is built and looped after ClearPrevTestCase and before
                // StartTestCase_V_1_3, so it is configured before the power cycle.
                List<QiPacket> qiPkts = new List<QiPacket>();
                QiPacket qiIllPacket1 = new QiPacket(5, 00, (byte)(MsgType.PowerControlHoldOff), 0, false, false);

                // Payload byte 0x0A equals 10, the same number the decoded HoldOffValue is
                // compared with in ValidateTest.
                qiIllPacket1.payload = new List<byte> { 0x0A };
                qiIllPacket1.PreambleCount = 0;
                qiPkts.Add(qiIllPacket1);
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.PTx_QiV1_3, qiPkts);

                ObjComm.StartTestCase_V_1_3(51, CoilType.PRIMARY_COIL, SectionID.QiV1_2, false);
                ObjComm.Pol_UserInteractions(TestAction.RemovingPowerSignal, CoilType.PRIMARY_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ApplyingPowerSignal, CoilType.PRIMARY_COIL);
                // Waits on the two status elements, bounded by the three-minute timing parameter,
                // before the capture is collected.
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
                    // Only entry 0 is graded; an empty list means ExecuteTestcase stored nothing,
                    // and the case fails below.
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
            // Three sub-results numbered 1 to 3 (Control Error, Power Control Hold-off,
            // T-terminate), each added only on the paths that reach it.
            QITestResult qi_TestresultCE = null, qi_TestresultSS = null, qi_Testresult1 = null;
            double dblEnd_Point_Time = 0;
            QIPhaseControl qiphase = null;

            try
            {
                qi_TestresultCE = new QITestResult("TD_8_4_5 : Verify Control error packet", 1);
                qi_TestresultSS = new QITestResult("TD_8_4_5 : Verify Power Control Hold off packet", 2);
                qi_Testresult1 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);

                // Power transfer phase search with 0 and 20 passed as given. Null sends the method
                // to the final else, which fails sub-result 1.
                QIPhaseControl _pt_ph = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20);
                if (_pt_ph != null)
                {
                    // First Control Error packet of the phase; its start time anchors the window
                    // and the packet collection below.
                    QIMsg _testcnrlpkt1 = ObjComm.objhelper.GetExpectedPacketfromPhase(_pt_ph, MsgType.ControlError, 1);

                    if (_testcnrlpkt1 != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qi_TestresultCE, _testcnrlpkt1.GlobalPktIndex, _testcnrlpkt1.dStartTime, _testcnrlpkt1.dStartTime);
                        qi_TestresultCE.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(qi_TestresultCE);
                        // Searches for a Configuration phase after the power transfer phase's
                        // index. The hold-off packet is searched for there, and a missing phase
                        // leaves _BIOT null.
                        QIPhaseControl pt_id_ph = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, _pt_ph.index, 0);


                        QIMsg _BIOT = pt_id_ph != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(pt_id_ph, MsgType.PowerControlHoldOff, 1) : null;
                        if (_BIOT != null)
                        {
                            QIMsg Illegal_pkt = _BIOT;
                            ModuleHelper.Map_TestResult_Index_Timing(qi_TestresultSS, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);

                            // The hold-off packet must start strictly between the Control Error
                            // start plus 2 and plus 8. Example: Control Error at 50 gives the open
                            // window 52 to 58, so 57 passes and 52 fails.
                            if (Illegal_pkt.dStartTime < _testcnrlpkt1.dStartTime + 8 && Illegal_pkt.dStartTime > _testcnrlpkt1.dStartTime + 2)
                                qi_TestresultSS.UpdateTestResult(TestResult.PASS);
                            else
                                qi_TestresultSS.UpdateTestResult(TestResult.FAIL);

                            qi_TestresultSS.UpdateTestDesc("Power Control Hold off packet is observed at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.tms) + " Limits[ " + ModuleHelper.FormatTime(_testcnrlpkt1.dStartTime + 2, Units.tms) + "~" + ModuleHelper.FormatTime(_testcnrlpkt1.dStartTime + 8, Units.tms) + " ]");

                            List<QIMsg> BIOT_Msg = new List<QIMsg>();
                            // Reads qIvalidationhelpers[0], the helper the parameterless
                            // ValidateTest passes in. It keeps hold-off packets that start after
                            // the Control Error packet and stops at the first PWR_UP after it.
                            // Packets before the Control Error packet, PWR_UP included, are
                            // ignored.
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

                            // The last collected hold-off packet becomes the reference for the
                            // value and T-terminate checks.
                            if (BIOT_Msg.Count > 0)
                                Illegal_pkt = BIOT_Msg.Last();
                            else
                                Illegal_pkt = _BIOT;

                            qi_TestresultSS.UpdateTestDesc("Tester sent " + BIOT_Msg.Count.ToString() + " consecutive PCH packets.");

                            // The collected packets and the limits 5000 and 3000 go to the helper
                            // along with qi_TestresultSS.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qi_TestresultSS, BIOT_Msg, 5000, 3000);


                            // If no PCH packet was collected, the PCH packet found in the phase
                            // stays the reference.
                            QIMsgElement qicdmsgelmnt = ObjComm.objhelper.GetQIdecodedElement(Illegal_pkt.iMsgElements, MsgDecodedEnum.HoldOffValue);

                            // The reference packet's decoded hold-off value must be exactly 10.
                            // This sets sub-result 2 again after the window and timing checks
                            // above, and the description shows the value received.
                            if (qicdmsgelmnt.ParamValue == 10)
                            {
                                qi_TestresultSS.UpdateTestResult(TestResult.PASS);
                                qi_TestresultSS.UpdateTestDesc("Received Power Control Hold off data packet is " + qicdmsgelmnt.ParamValue);
                            }
                            else
                            {
                                qi_TestresultSS.UpdateTestResult(TestResult.FAIL);
                                qi_TestresultSS.UpdateTestDesc("Received Power Control Hold off data packet is " + qicdmsgelmnt.ParamValue);
                            }

                            qITest.AddTest(qi_TestresultSS);

                            #region T-terminate
                            // The first PWR_UP after the reference hold-off packet closes the
                            // T-terminate interval. If there is none, sub-result 3 fails.
                            QIMsg updatepkt1 = qIvalidationhelper.qIMsgs.Find(x => (int)x.msgType == (int)MsgType.PWR_UP && (x.dStartTime > Illegal_pkt.dStartTime));
                            if (updatepkt1 != null)
                            {

                                ObjComm.objhelper.GetT_terminate(qi_Testresult1, updatepkt1, Illegal_pkt);

                                // Looks back from the PWR_UP message's index for the preceding
                                // Configuration data packet.
                                QIMsg qimsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.DataPkts, 0, updatepkt1.iMsgInd);
                                dblEnd_Point_Time = updatepkt1.dStartTime;

                                // A gap over 60 between the PWR_UP and that Configuration packet
                                // fails sub-result 3. A missing Configuration packet makes the
                                // lifted comparison false, so nothing is set.
                                if (dblEnd_Point_Time - qimsg?.dStartTime>60)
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
                            // When no hold-off packet turns up in a Configuration phase, the power
                            // transfer phase's last message is used instead. It is paired with the
                            // first PWR_UP of the following Renegotiation phase and checked
                            // against the hold-off message length.
                            QIMsg updatepkt1 = _pt_ph.qIMsgs.Last();
                            qiphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Renegotiation, _pt_ph.index, 1);
                            if (qiphase != null)
                            {
                                QIMsg qimsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase, MsgType.PWR_UP, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qi_Testresult1, updatepkt1, qimsg, EnumHelper.GetMsgLengthfromEnum(MsgType.PowerControlHoldOff));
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
                        qi_TestresultSS.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        qi_TestresultSS.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qi_TestresultSS);
                    }
                }
                else
                {
                    // Without a power transfer phase, only sub-result 1 is added.
                    qi_TestresultCE.UpdateTestDesc("BSUT could not enter into power transfer with PCH packet,Verify the setup and re run");
                    qi_TestresultCE.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qi_TestresultCE);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; any sub-result not yet added is dropped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Errors, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return functionReturnValue;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMessageElementlist = new List<StatusMessageElement>();
            // First status element, index 1, on Control Error packets.
            StatusMessageElement objStatMsgDtl1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ModelName, null);
            objStatMsgDtl1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            objStatMsgDtl1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMessageElementlist.Add(objStatMsgDtl1);
            // Second element, index 2, on hold-off packets; the count 2 passed below matches the
            // list.
            StatusMessageElement objStatMsgDtl2 = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 2, MsgDecodedEnum.ModelName, null);
            objStatMsgDtl2.strReceivedExpData = "Tester sent PCH data packet.";
            objStatMsgDtl2.strNotreceivedExpData = "Tester yet to send PCH data packet, please adjust the coil!";
            StatusMessageElementlist.Add(objStatMsgDtl2);


            return new StatusMessage(StatusMessageElementlist, 2);
        }
    }
}
